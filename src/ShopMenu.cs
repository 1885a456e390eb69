/*
 * A shop dialog that passes the traffic source on to its item list, refreshes the list when
 * brought to the top without a transition, and allows closing with Escape.
 */
using UnityEngine;

public class ShopMenu : BaseDialog
{
	[SerializeField]
	private ShopItemList shopItemList;

	public void SetTrafficSource(string trafficSource)
	{
		if (shopItemList)
		{
			shopItemList.SetTrafficSource(trafficSource);
		}
	}

	public override void MovedDialogToTop(bool playTransition = true)
	{
		base.MovedDialogToTop(playTransition);
		if (!playTransition && shopItemList)
		{
			shopItemList.Refresh();
		}
	}

	protected override bool CanCloseFromEscKey
	{
		get { return true; }
	}
}
