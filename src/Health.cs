using UnityEngine;

/// <summary>
/// Hit points of a race model. The creator sets MaxHealth before Init; Init fills the model up
/// and brings it to life, and it dies when damage takes it to zero.
/// </summary>
public class Health
{
	public Buffable Buffs { get; private set; }

	public float MaxHealth { get; set; }
	public float Current { get; private set; }
	public bool IsAlive { get; private set; }

	public void Init(Buffable buffs)
	{
		Buffs = buffs;
		Current = MaxHealth;
		IsAlive = true;
	}

	public void Damage(float amount)
	{
		if (!IsAlive || amount <= 0f)
		{
			return;
		}

		Current = Mathf.Max(0f, Current - amount);
		if (Current <= 0f)
		{
			IsAlive = false;
		}
	}
}
