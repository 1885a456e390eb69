using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>A drone's card: name, star level and count, selected and locked marks, and a tap action.</summary>
public class DroneItem : MonoBehaviour
{
    [SerializeField]
    private Text nameText;

    [SerializeField]
    private Text levelText;

    [SerializeField]
    private Text countText;

    [SerializeField]
    private GameObject selectedRoot;

    [SerializeField]
    private GameObject lockedRoot;

    [SerializeField]
    private ButtonSymbol button;

    public DroneTemplate Drone { get; private set; }

    /// <summary>A null onClick leaves the card without a tap action.</summary>
    public void Setup(DroneTemplate drone, int starLevel, int count, bool selected, bool locked, UnityAction onClick)
    {
        Drone = drone;
        if (nameText != null && drone != null)
        {
            nameText.text = Lang.Tran(drone.name, drone.name);
        }
        if (levelText != null)
        {
            levelText.text = starLevel.ToString();
        }
        if (countText != null)
        {
            countText.text = count > 1 ? "x" + count : "";
        }
        GameObjectUtils.SetActiveIfExists(selectedRoot, selected);
        GameObjectUtils.SetActiveIfExists(lockedRoot, locked);
        if (button != null)
        {
            button.SetOnClick(onClick);
        }
    }
}
