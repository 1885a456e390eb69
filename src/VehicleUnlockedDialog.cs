using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The alert for a player vehicle that became available; closes on OK.</summary>
public class VehicleUnlockedDialog : BaseDialog
{
    [SerializeField]
    private Text vehicleName;

    [SerializeField]
    private ButtonSymbol okButton;

    public void Set(VehicleTemplate vehicleTemplate)
    {
        if (vehicleTemplate != null && vehicleName != null)
        {
            vehicleName.text = Lang.Tran(vehicleTemplate.name);
        }
        if (okButton != null)
        {
            okButton.SetOnClick(Close);
        }
    }
}
