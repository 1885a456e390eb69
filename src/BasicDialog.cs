using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message with buttons, shown as a step of App's SequenceRunner so that messages open one
/// after another. A closable dialog shows its close button and may close from the back key; each
/// Button runs its Action and, with IsClose, closes the dialog.
/// </summary>
public class BasicDialog : BaseDialog
{
    public const string DefaultPrefab = "UIPrefabs/BasicDialog";

    public class Button
    {
        public string Text;
        public bool IsClose;
        public Action Action;
    }

    private class Request
    {
        public string Message;
        public bool Closable;
        public string PrefabPath;
        public Button[] Buttons;
        public Action<BasicDialog> OnShown;
    }

    [SerializeField]
    private Text messageText;

    [SerializeField]
    private ButtonSymbol closeButton;

    /// <summary>Copied once for each Button, next to itself; the template itself stays hidden.</summary>
    [SerializeField]
    private ButtonSymbol buttonTemplate;

    private bool closable;

    protected override bool CanCloseFromEscKey
    {
        get { return closable; }
    }

    public static void AppendSequence(string message)
    {
        AppendSequence(message, true);
    }

    public static void AppendSequence(string message, bool closable, params Button[] buttons)
    {
        Append(new Request { Message = message, Closable = closable, PrefabPath = DefaultPrefab, Buttons = buttons });
    }

    /// <summary>onShown receives the dialog as soon as it is shown, before any tap.</summary>
    public static void AppendSequence(string message, bool closable, string prefabPath, Action<BasicDialog> onShown)
    {
        Append(new Request { Message = message, Closable = closable, PrefabPath = prefabPath, Buttons = new Button[0], OnShown = onShown });
    }

    private static void Append(Request request)
    {
        App.Instance.SequenceRunner.QueueAppend<Request>(ShowSequence, request);
    }

    /// <summary>A missing prefab is a content error: it is logged and the step ends.</summary>
    private static IEnumerator ShowSequence(Request request)
    {
        return ShowUntilClosed<BasicDialog>(request.PrefabPath, request.Message, dialog =>
        {
            dialog.Setup(request.Message, request.Closable, request.Buttons);
            if (request.OnShown != null)
            {
                request.OnShown(dialog);
            }
        });
    }

    /// <summary>An empty message keeps the prefab's own text.</summary>
    private void Setup(string message, bool isClosable, Button[] buttons)
    {
        closable = isClosable;

        if (messageText != null && !string.IsNullOrEmpty(message))
        {
            messageText.text = message;
        }

        if (closeButton != null)
        {
            closeButton.gameObject.SetActive(closable);
            closeButton.SetOnClick(Close);
        }

        if (buttonTemplate == null)
        {
            return;
        }
        buttonTemplate.gameObject.SetActive(false);
        foreach (Button button in buttons ?? new Button[0])
        {
            ButtonSymbol instance = Instantiate(buttonTemplate, buttonTemplate.transform.parent, false);
            instance.gameObject.SetActive(true);
            Text label = instance.GetComponentInChildren<Text>(true);
            if (label != null && button.Text != null)
            {
                label.text = button.Text;
            }
            Button captured = button;
            instance.SetOnClick(() => OnButtonClicked(captured));
        }
    }

    private void OnButtonClicked(Button button)
    {
        if (button.Action != null)
        {
            button.Action();
        }
        if (button.IsClose)
        {
            Close();
        }
    }
}
