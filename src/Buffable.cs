using System.Collections.Generic;
using com.torvinex.pangolin.config;

/// <summary>
/// The in-race buffs on a model. SpeedBonus is the sum of the active buffs' speedBonus and
/// SpeedModifier the product of their speedModifier (0 and 1 with no buff). Timed buffs run out
/// as the model is ticked; the others stay until Init.
/// </summary>
public class Buffable : ITickable
{
	private class ActiveBuff
	{
		public BuffTemplate Template;
		public float SecondsLeft;
	}

	private readonly List<ActiveBuff> _activeBuffs = new List<ActiveBuff>();

	public Health Health { get; private set; }

	public float SpeedBonus { get; private set; }
	public float SpeedModifier { get; private set; } = 1f;

	public void Init(Health health)
	{
		Health = health;
		_activeBuffs.Clear();
		UpdateTotals();
	}

	public void AddBuff(BuffTemplate buff)
	{
		if (buff == null)
		{
			return;
		}

		_activeBuffs.Add(new ActiveBuff { Template = buff, SecondsLeft = buff.duration });
		UpdateTotals();
	}

	public void Tick(float deltaTime)
	{
		bool expired = false;
		for (int i = _activeBuffs.Count - 1; i >= 0; i--)
		{
			ActiveBuff buff = _activeBuffs[i];
			if (buff.Template.lifetimeType != BuffLifetimeType.Timed)
			{
				continue;
			}

			buff.SecondsLeft -= deltaTime;
			if (buff.SecondsLeft <= 0f)
			{
				_activeBuffs.RemoveAt(i);
				expired = true;
			}
		}

		if (expired)
		{
			UpdateTotals();
		}
	}

	private void UpdateTotals()
	{
		float bonus = 0f;
		float modifier = 1f;
		foreach (ActiveBuff buff in _activeBuffs)
		{
			bonus += buff.Template.speedBonus;
			modifier *= buff.Template.speedModifier;
		}

		SpeedBonus = bonus;
		SpeedModifier = modifier;
	}
}
