/*
 * Opens a mail draft about an unexpected account recovery. Its subject and body placeholders match
 * the suspension query, but it uses the email-account translation keys. Lang.Tran falls back to
 * the English template, whose bracketed keys are filled from the dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;

public class SendRecoveryEmail : MonoBehaviour
{
    public void QueryAccountMigration() {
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
        OptionsDialog.SendMail(Lang.Tran("email-account-subject", dictionary, "Account recovery query: [Clide]"), Lang.Tran("email-account-body", locals, "Hi! \nI have a query about an unexpected account recovery:\n\nSincerely, \n[ProfileName]. \n\nPlease do not write below this line \n________________________________________________________________________ \nClide: [Clide]\nDevice: [Device]\nVersion: [Version]\nLanguage: [Language]\nLeague: [League]\n"));
    }
}
