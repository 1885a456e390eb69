/*
 * Opens the legal URLs from the global config; they are read again on each click.
 */
using UnityEngine;

namespace com.torvinex.pangolin.ui {

    public class ExternalLink : MonoBehaviour {
	
	    public void OpenTermsAndConditions() {
		    Application.OpenURL(GameConfigHandler.Instance.Data.GlobalConfig.TermsAndConditionsUrl);
	    }

	    public void OpenPrivacyPolicy() {
		    Application.OpenURL(GameConfigHandler.Instance.Data.GlobalConfig.PrivacyPolicyUrl);
	    }
    }

}
