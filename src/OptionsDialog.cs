using UnityEngine;

/// <summary>The options screen. SendMail opens a prefilled support mail to the support address.</summary>
public class OptionsDialog : BaseDialog
{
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
