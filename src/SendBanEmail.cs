/*
 * Opens a mail draft asking about a suspended account. The subject fills only the Clide
 * placeholder. The body fills the profile name, Clide, device model, build version, language and
 * league tier. Lang.Tran uses the given English text, with its bracketed keys, when the
 * translation key is missing.
 */
using System.Collections.Generic;
using UnityEngine;

public class SendBanEmail : MonoBehaviour
{
    public void QueryAccountSuspension() {
        PlayerProfile profile = App.Instance.Profile;
        Dictionary<string, string> dictionary = new Dictionary<string, string> { { "Clide", profile.GetServerOrLocalClide() } };
        Dictionary<string, string> locals = new Dictionary<string, string> {
            { "ProfileName", profile.Name },
            { "Clide", profile.GetServerOrLocalClide() },
            { "Device", SystemInfo.deviceModel },
            { "Version", BuildConfig.Version},
            { "Language", DeviceSettings.Language },
            { "League", profile.LeagueTier.ToString() }
        };
        OptionsDialog.SendMail(Lang.Tran("email-ban-subject", dictionary, "Account suspension query: [Clide]"), Lang.Tran("email-ban-body", locals, "Hi! \nI have a query about a suspended account:\n\nSincerely, \n[ProfileName]. \n\nPlease do not write below this line \n________________________________________________________________________ \nClide: [Clide]\nDevice: [Device]\nVersion: [Version]\nLanguage: [Language]\nLeague: [League]\n"));
    }
}
