/*
 * A dialog for an unlocked vehicle transformation. Set shows the translated vehicle name and loads
 * the sprite from "Transformations/" plus the id; a null template changes nothing.
 */
using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.UI;

public class TransformUnlockedDialog : BaseDialog
{
	public Text TransformationTitle;

	public Image TransformationSprite;

	public void Set(VehicleTemplate vehicleTemplate)
	{
		if (vehicleTemplate != null)
		{
			TransformationTitle.text = Lang.Tran(vehicleTemplate.name);

			ResourceCache.LoadSpriteIntoImage("Transformations/" + vehicleTemplate.id, TransformationSprite);
		}
	}
}
