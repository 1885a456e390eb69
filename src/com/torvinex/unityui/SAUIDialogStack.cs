using System.Collections.Generic;

namespace com.torvinex.unityui
{
    /// <summary>
    /// The dialogs added through SARootUI.AddDialogPrefab, newest on top. A dialog leaves the stack
    /// when it closes or is destroyed; the dialog it uncovers is then told it is on top again,
    /// without a transition.
    /// </summary>
    public class SAUIDialogStack
    {
        private readonly List<BaseDialog> dialogs = new List<BaseDialog>();

        /// <summary>The top dialog, or null when none is open.</summary>
        public BaseDialog CurrentDialog
        {
            get
            {
                dialogs.RemoveAll(d => d == null);
                return dialogs.Count > 0 ? dialogs[dialogs.Count - 1] : null;
            }
        }

        internal void Push(BaseDialog dialog)
        {
            dialogs.Remove(dialog);
            dialogs.Add(dialog);
            dialog.Stack = this;
        }

        internal void Remove(BaseDialog dialog)
        {
            int index = dialogs.IndexOf(dialog);
            if (index < 0)
            {
                return;
            }
            bool wasTop = index == dialogs.Count - 1;
            dialogs.RemoveAt(index);
            dialog.Stack = null;

            BaseDialog top = CurrentDialog;
            if (wasTop && top != null)
            {
                top.MovedDialogToTop(false);
            }
        }
    }
}
