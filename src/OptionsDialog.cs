using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The options screen (UIPrefabs/OptionsDialog, opened from the main menu): account recovery by
/// code and restoring purchases. SendMail opens a prefilled support mail to the support address.
/// </summary>
public class OptionsDialog : BaseDialog
{
    /// <summary>Where the player types the recovery code of the account to move to this device.</summary>
    public InputField RecoveryCodeInput;

    private NetworkManager network;

    protected override bool CanCloseFromEscKey
    {
        get { return true; }
    }

    protected override void Start()
    {
        base.Start();
        network = App.Instance.Network;
        network.OnRecoverLogin += OnRecoverLogin;
    }

    protected override void OnDestroy()
    {
        if (network != null)
        {
            network.OnRecoverLogin -= OnRecoverLogin;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// The Recover button. A code the server accepts restarts the app into the recovered account;
    /// NetworkManager or the recovery call itself tells of a failed connection.
    /// </summary>
    public void OnRecoverPressed()
    {
        App.Instance.CoroutineRunner.StartProfiledCoroutine("RecoverAccount", App.Instance.Network.RecoverAccount(RecoveryCodeInput.text.Trim()));
    }

    /// <summary>The Restore purchases button: the store hands back what the player owns, behind a spinner.</summary>
    public void OnRestorePurchasesPressed()
    {
        PangolinIAP.RestorePurchases();
    }

    /// <summary>Null when no connection was made or the call failed (the player was told); empty when the server refused the code.</summary>
    private void OnRecoverLogin(string cinta)
    {
        if (cinta != null && cinta.Length == 0)
        {
            BasicDialog.AppendSequence(Lang.Tran("help-recoverycodes-invalid", "That recovery code is not valid."), true);
        }
    }

    /// <summary>
    /// Subject and body go into the query of a mailto link, opened by the platform's mail handler;
    /// spaces are written as %20, since '+' is not a space in mailto links.
    /// </summary>
    public static void SendMail(string subject, string body)
    {
        string url = "mailto:" + GameConfigHandler.Instance.Data.SystemConfig.CCSEmailAddress + "?" +
            UrlPart("subject=", subject) + UrlPart("&body=", body);
        Debug.Log(url);
        Application.OpenURL(url);
    }

    private static string UrlPart(string prefix, string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        return prefix + WWW.EscapeURL(text).Replace("+", "%20");
    }
}
