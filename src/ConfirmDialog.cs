using System;
using System.Collections;
using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A question with a confirm and a cancel button, shown as a step of App's SequenceRunner. Either
/// button runs its action, if any, and closes the dialog.
/// </summary>
public class ConfirmDialog : BaseDialog
{
    public const string DefaultPrefab = "UIPrefabs/ConfirmDialog";

    /// <summary>Empty texts keep the prefab's own; a null prefab is DefaultPrefab.</summary>
    public class Parameters
    {
        public readonly string Message;
        public readonly string Button;
        public readonly Action OnConfirm;
        public readonly Action OnCancel;
        public readonly string Prefab;
        public readonly string DebugName;

        public Parameters(string message, string button, Action onConfirm, Action onCancel, string prefab = null, string debugName = null)
        {
            Message = message;
            Button = button;
            OnConfirm = onConfirm;
            OnCancel = onCancel;
            Prefab = prefab ?? DefaultPrefab;
            DebugName = debugName;
        }
    }

    [SerializeField]
    private Text messageText;

    [SerializeField]
    private ButtonSymbol confirmButton;

    [SerializeField]
    private ButtonSymbol cancelButton;

    private Parameters parameters;
    private bool answered;

    public static void AppendSequence(Parameters parameters)
    {
        App.Instance.SequenceRunner.QueueAppend<Parameters>(ShowSequence, parameters);
    }

    /// <summary>Asks to confirm a purchase for the given cost, shown on the confirm button.</summary>
    public static void DoConfirm(Resource cost, Action onConfirm, Action onCancel, string title = null)
    {
        string label = cost == null ? "" :
            string.Format("{0} {1}", cost.amount, GameConfigHandler.Instance.GetResourceName(cost.type));
        DoConfirm(label, onConfirm, onCancel, title);
    }

    /// <summary>Asks to confirm with the given label (a price, "Buy") on the confirm button.</summary>
    public static void DoConfirm(string button, Action onConfirm, Action onCancel, string title = null)
    {
        AppendSequence(new Parameters(title ?? "", button, onConfirm, onCancel));
    }

    /// <summary>A missing prefab is a content error: it is logged and the step ends.</summary>
    private static IEnumerator ShowSequence(Parameters parameters)
    {
        return ShowUntilClosed<ConfirmDialog>(parameters.Prefab, parameters.Message, dialog => dialog.Setup(parameters));
    }

    private void Setup(Parameters dialogParameters)
    {
        parameters = dialogParameters;
        if (!string.IsNullOrEmpty(parameters.DebugName))
        {
            DebugName = parameters.DebugName;
        }

        if (messageText != null && !string.IsNullOrEmpty(parameters.Message))
        {
            messageText.text = parameters.Message;
        }

        if (confirmButton != null)
        {
            if (!string.IsNullOrEmpty(parameters.Button))
            {
                Text label = confirmButton.GetComponentInChildren<Text>(true);
                if (label != null)
                {
                    label.text = parameters.Button;
                }
            }
            confirmButton.SetOnClick(OnConfirm);
        }

        if (cancelButton != null)
        {
            cancelButton.SetOnClick(OnCancel);
        }
    }

    private void OnConfirm()
    {
        Answer(parameters != null ? parameters.OnConfirm : null);
    }

    private void OnCancel()
    {
        Answer(parameters != null ? parameters.OnCancel : null);
    }

    private void Answer(Action action)
    {
        if (answered)
        {
            return;
        }
        answered = true;
        if (action != null)
        {
            action();
        }
        Close();
    }
}
