using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A character's prompt for a tutorial; its text is the tutorial's translation by id. Closes on OK.</summary>
public class TutorialPromptDialog : BaseDialog
{
    [SerializeField]
    private Text bubbleText;

    [SerializeField]
    private ButtonSymbol okButton;

    public void Show(TutorialTemplate tutorial)
    {
        if (tutorial != null && bubbleText != null)
        {
            bubbleText.text = Lang.Tran(tutorial.id);
        }
        if (okButton != null)
        {
            okButton.SetOnClick(Close);
        }
    }
}
