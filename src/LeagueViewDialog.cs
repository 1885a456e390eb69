/*
 * Wires the close button at Start and replays the intro animation sequences whenever PlayAnims is
 * called.
 */
using UnityEngine;

/// <summary>The league screen; PlayAnims plays its intro animations. Closes on its close button.</summary>
public class LeagueViewDialog : BaseDialog
{
    [SerializeField]
    private UIAnimSequence[] anims;

    [SerializeField]
    private ButtonSymbol closeButton;

    protected override void Start()
    {
        // Base dialog setup runs first.
        base.Start();
        if (closeButton != null)
        {
            closeButton.SetOnClick(Close);
        }
    }

    public void PlayAnims()
    {
        if (anims == null)
        {
            return;
        }
        foreach (UIAnimSequence anim in anims)
        {
            // Empty array slots are skipped, so unassigned prefab entries cause no error.
            if (anim != null)
            {
                anim.Reset();
                anim.OnTriggerSequence();
            }
        }
    }
}
