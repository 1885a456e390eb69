/*
 * Fills in the alert for a drone that was unlocked or ranked up. Set picks the title by unlock
 * type, shows the drone's translated name and wires the OK button to Close. Any field left
 * unassigned is skipped.
 */
using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The alert for a drone that was unlocked or ranked up; closes on OK.</summary>
public class DroneUnlockedDialog : BaseDialog
{
    public enum UnlockTypes
    {
        Unlocked,
        RankedUp
    }

    [SerializeField]
    private Text titleText;

    [SerializeField]
    private Text droneName;

    [SerializeField]
    private ButtonSymbol okButton;

    public void Set(DroneTemplate drone, UnlockTypes unlockType)
    {
        if (titleText != null)
        {
            titleText.text = unlockType == UnlockTypes.RankedUp ?
                Lang.Tran("drone-rankedup", "Drone ranked up!") :
                Lang.Tran("drone-unlocked", "Drone unlocked!");
        }
        if (drone != null && droneName != null)
        {
            droneName.text = Lang.Tran(drone.name, drone.name);
        }
        if (okButton != null)
        {
            // SetOnClick replaces the handler set before, so calling Set again does not add a
            // second Close.
            okButton.SetOnClick(Close);
        }
    }
}
