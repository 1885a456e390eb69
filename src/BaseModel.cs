using System.Collections.Generic;

/// <summary>
/// A race model: its config or profile record (Definition), the controller that applies its game
/// rules, and the parts it is built from. The creator sets Definition and Controller before the
/// subclass's Init, which adds the parts to Components again on every Init.
/// </summary>
public abstract class BaseModel<TDefinition, TController>
{
	protected readonly List<object> Components = new List<object>();

	public TDefinition Definition { get; set; }
	public TController Controller { get; set; }

	/// <summary>
	/// Drops the parts, so that the model can be initialised again.
	/// </summary>
	public virtual void CleanUp()
	{
		Components.Clear();
	}
}
