using raksha;

namespace com.torvinex.pangolin.commands
{
	/// <summary>
	/// Tells the server the player's profile restore is complete.
	/// </summary>
	public class CompleteRestoreAudit : ProtoItem
	{
	}
}
