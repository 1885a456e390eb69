/*
 * Toggles a rooster icon and, while it is shown, switches between a layout with a count label and
 * one without. A count of 0 picks the text-less root. Any other count picks the text root and
 * writes the count with thousands separators. When showRooster is false, only RoosterObject is
 * hidden and both roots keep their previous state.
 */
using UnityEngine;
using UnityEngine.UI;
using com.torvinex.unityui;

public class RoosterSymbol : MonoBehaviour, UISymbolic
{
	[SerializeField] private GameObject RoosterObject;
	[SerializeField] private GameObject withTextRoot;
	[SerializeField] private GameObject withoutTextRoot;
	[SerializeField] private Text TextObject;
	
	public void Setup(bool showRooster, int count = 0)
	{
		if (RoosterObject != null)
		{
			RoosterObject.SetActive(showRooster);
		}
		
		if (showRooster)
		{
			GameObjectUtils.SetActiveIfExists(withTextRoot, count != 0);
			GameObjectUtils.SetActiveIfExists(withoutTextRoot, count == 0);

			if (TextObject != null)
			{
				TextObject.text = StringUtils.AddCommasToNumber(count);
			}
		}

	}
}
