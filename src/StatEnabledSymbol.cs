/*
 * Turns Target on or off by comparing the player's global value of Stat against Amount using
 * Equality. It checks on Awake, and callers can check again through CheckTest.
 */
using com.torvinex.pangolin.config;
using com.torvinex.unityui;
using UnityEngine;

public class StatEnabledSymbol : MonoBehaviour, UISymbolic
{
	[UISymbolField] public StatType Stat;
	[UISymbolField] public EqualityType Equality;
	[UISymbolField] public float Amount;

	public GameObject Target;
	
	public void Awake()
	{
		CheckTest();
	}

	public void CheckTest()
	{
		var val = App.Instance.Profile.Stats.Get(Stat, StatScopeType.Global);
		bool flag = false;
		// An Equality value not listed here leaves flag false, so Target is hidden.
		switch (Equality)
		{
			case EqualityType.EqualTo:
				flag = val == Amount;
				break;
			case EqualityType.LessThan:
				flag = val < Amount;
				break;
			case EqualityType.GreaterThan:
				flag = val > Amount;
				break;
			case EqualityType.LessThanOrEqual:
				flag = val <= Amount;
				break;
			case EqualityType.GreaterThanOrEqual:
				flag = val >= Amount;
				break;
			case EqualityType.NotEqual:
				flag = val != Amount;
				break;
		}

		Target.SetActive(flag);
	}
}
