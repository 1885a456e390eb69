using System;
using System.Collections;
using com.torvinex.pangolin.config;
using com.torvinex.unityui;
using UnityEngine;

/// <summary>
/// A screen or popup of the UI. TransitionIn plays as the dialog appears (a UIAnimSequence plays
/// when enabled); Close plays TransitionOut, if any, and then destroys the dialog. A dialog on top
/// of the root's dialog stack sets the root's ActiveUIState to its own uiState.
/// </summary>
public class BaseDialog : MonoBehaviour
{
    [SerializeField]
    private UIStates uiState;

    [SerializeField]
    private UIAnimSequence transitionIn;

    [SerializeField]
    private UIAnimSequence transitionOut;

    private CanvasGroup canvasGroup;
    private string debugName;
    private bool closing;

    internal SAUIDialogStack Stack;

    public RootUI RootUI { get; private set; }

    public UIAnimSequence TransitionIn
    {
        get { return transitionIn; }
    }

    public UIAnimSequence TransitionOut
    {
        get { return transitionOut; }
    }

    /// <summary>True once the dialog has finished closing (or was destroyed).</summary>
    public bool IsClosed { get; private set; }

    /// <summary>True while TransitionIn plays or the dialog is closing.</summary>
    public bool IsTransitioning
    {
        get { return closing || (transitionIn != null && transitionIn.IsPlaying()); }
    }

    /// <summary>The dialog's CanvasGroup; one is added if the prefab has none.</summary>
    public CanvasGroup CanvasGroup
    {
        get
        {
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddMissingComponent<CanvasGroup>();
            }
            return canvasGroup;
        }
    }

    /// <summary>A name to find the dialog by in logs and checks; the GameObject's name by default.</summary>
    public string DebugName
    {
        get { return string.IsNullOrEmpty(debugName) ? name : debugName; }
        set { debugName = value; }
    }

    protected virtual bool CanCloseFromEscKey
    {
        get { return false; }
    }

    private bool IsTopDialog
    {
        get { return Stack != null && Stack.CurrentDialog == this; }
    }

    /// <summary>
    /// A step of App's SequenceRunner: adds the dialog prefab at prefabPath, hands it to setup and
    /// ends once it has closed. A missing prefab is a content error: it is logged, with the message
    /// the dialog was to show, and the step ends.
    /// </summary>
    protected static IEnumerator ShowUntilClosed<T>(string prefabPath, string message, Action<T> setup) where T : BaseDialog
    {
        T prefab = Resources.Load<T>(prefabPath);
        if (prefab == null)
        {
            Logger.ErrorCh("ui", typeof(T).Name + ": no dialog prefab at", prefabPath, "for message", message);
            yield break;
        }

        T dialog = App.Instance.RootUI.AddDialogPrefab<T>(prefab);
        setup(dialog);

        while (!dialog.IsClosed)
        {
            yield return null;
        }
    }

    public void Init(RootUI rootUI)
    {
        RootUI = rootUI;
        if (IsTopDialog)
        {
            ApplyUIState();
        }
    }

    /// <summary>Called after Init for a dialog added to a layer outside the dialog stack.</summary>
    public virtual void DialogShown()
    {
    }

    /// <summary>
    /// Called when this dialog becomes the top one again. With playTransition, TransitionIn plays
    /// again from its start.
    /// </summary>
    public virtual void MovedDialogToTop(bool playTransition = true)
    {
        ApplyUIState();
        if (playTransition && transitionIn != null)
        {
            transitionIn.Reset();
            transitionIn.OnTriggerSequence();
        }
    }

    /// <summary>
    /// A second call while closing does nothing. An inactive dialog, or one without TransitionOut,
    /// closes at once.
    /// </summary>
    public virtual void Close()
    {
        if (closing || IsClosed)
        {
            return;
        }
        closing = true;

        if (transitionIn != null && transitionIn.IsPlaying())
        {
            transitionIn.Skip();
        }

        if (transitionOut != null && isActiveAndEnabled)
        {
            if (!transitionOut.gameObject.activeSelf)
            {
                // Enabling plays it.
                transitionOut.gameObject.SetActive(true);
            }
            if (!transitionOut.IsPlaying())
            {
                transitionOut.OnTriggerSequence();
            }
        }
        else
        {
            FinishClose();
        }
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        if (closing)
        {
            if (transitionOut == null || !transitionOut.IsPlaying())
            {
                FinishClose();
            }
            return;
        }

        if (CanCloseFromEscKey && IsTopDialog && !IsTransitioning && Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
        }
    }

    protected virtual void OnDestroy()
    {
        IsClosed = true;
        closing = false;
        LeaveStack();
    }

    private void FinishClose()
    {
        closing = false;
        IsClosed = true;
        LeaveStack();
        Destroy(gameObject);
    }

    private void LeaveStack()
    {
        if (Stack == null)
        {
            return;
        }
        Stack.Remove(this);
        if (RootUI != null && RootUI.Dialogs.CurrentDialog == null)
        {
            RootUI.ActiveUIState = UIStates.None;
        }
    }

    private void ApplyUIState()
    {
        if (RootUI != null)
        {
            RootUI.ActiveUIState = uiState;
        }
    }
}
