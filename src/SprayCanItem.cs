/*
 * A pooled UI tile that shows one skin as a spray can. Setup picks the can sprite from the skin's
 * livery bits and tints a per-tile material with the skin's colours. SetState switches the
 * selected, available and locked roots and the "new" marker.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class SprayCanItem : MonoBehaviour, com.torvinex.utils.IPoolableGameObject
{
	[System.Serializable]
	internal class LiverySprite
	{
		[SerializeField]
		internal com.torvinex.pangolin.config.LiverySlot slot;
		[SerializeField]
		internal Sprite sprite;
	}

	[SerializeField]
	private Text name;
	[SerializeField]
	private GameObject selectedRoot;
	[SerializeField]
	private GameObject availableRoot;
	[SerializeField]
	private GameObject lockedRoot;
	public ButtonSymbol Button;

	[SerializeField]
	private Image sprayCanImage;
	[SerializeField]
	private Texture2D specular;
	[SerializeField]
	private Texture2D mask;
	[SerializeField]
	private LiverySprite[] paintCanSprites;

	[SerializeField]
	private RoosterSymbol isNewRooster;

	public com.torvinex.pangolin.config.SkinConfig Skin { get; private set; }
	public com.torvinex.utils.PooledGameObject PooledObject { get; private set; }

	void Awake()
	{
		PooledObject = gameObject.AddMissingComponent<com.torvinex.utils.PooledGameObject>();
		// Each tile tints its own copy, so setting colours on one tile does not change other
		// images that share the original material.
		sprayCanImage.material = Instantiate(sprayCanImage.material);
	}

	public void OnPoolAwake()
	{
	}

	public void OnPoolSleep()
	{
	}

	public void Setup(com.torvinex.pangolin.config.SkinConfig skin)
	{
		Skin = skin;

		if (name && skin.name != null)
		{
			name.text = Lang.Tran(skin.name);
		}

		if (paintCanSprites != null)
		{
			int liveries = skin.liveries;
			foreach (var item in paintCanSprites)
			{
				// The first entry in array order whose slot bit is set wins: with liveries 0b101
				// and slot 2 listed first, slot 2's sprite is used; with no match the sprite is
				// left unchanged.
				if ((liveries & (1 << (int)item.slot)) != 0)
				{
					sprayCanImage.sprite = item.sprite;
					break;
				}
			}
		}
		// Missing colours fall back to the primary: a single colour fills all three, and two
		// colours set detail while trim stays primary.
		var primary = skin.colours.ElementAtOrDefault(0);
		var detail = primary;
		var trim = primary;
		if (skin.colours.Length >= 2) detail = skin.colours[1];
		if (skin.colours.Length >= 3) trim = skin.colours[2];

		VehicleSpriteUtil.SetupColours(sprayCanImage.material, mask, specular, primary, trim, detail, skin.brightness);
	}

	public enum State
	{
		Locked,
		Available,
		Selected,
		NewlyAvailable,
		NewAndSelected,
	}

	/// <summary>
	/// Selected and NewAndSelected show the selected root, Available and NewlyAvailable show the
	/// available root, and the two "new" states also turn on the marker.
	/// </summary>
	public void SetState(State state)
	{
		GameObjectUtils.SetActiveIfExists(selectedRoot, state == State.Selected || state == State.NewAndSelected);
		GameObjectUtils.SetActiveIfExists(availableRoot, state == State.Available || state == State.NewlyAvailable);
		GameObjectUtils.SetActiveIfExists(lockedRoot, state == State.Locked);
		if (isNewRooster)
		{
			isNewRooster.Setup(state == State.NewlyAvailable || state == State.NewAndSelected, 0);
		}
	}

	/// <summary>
	/// Explicit interface member that returns the component's own gameObject.
	/// </summary>
	GameObject com.torvinex.utils.IPoolableGameObject.gameObject { get { return gameObject; } }
}
