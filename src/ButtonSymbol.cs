using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A button's click as the code sees it: OnClick for listeners that add up, SetOnClick for the
/// one handler that owns the button. Works on the Button of its own GameObject (one is added if
/// there is none).
/// </summary>
public class ButtonSymbol : MonoBehaviour
{
    public UnityEvent OnClick = new UnityEvent();

    private UnityAction clickHandler;
    private Button button;

    private void Awake()
    {
        EnsureButton();
    }

    /// <summary>Replaces the handler set before; null clears it. OnClick listeners are kept.</summary>
    public void SetOnClick(UnityAction action)
    {
        EnsureButton();
        clickHandler = action;
    }

    private void EnsureButton()
    {
        if (button != null)
        {
            return;
        }
        button = gameObject.AddMissingComponent<Button>();
        button.onClick.AddListener(HandleClick);
    }

    private void HandleClick()
    {
        OnClick.Invoke();
        if (clickHandler != null)
        {
            clickHandler();
        }
    }
}
