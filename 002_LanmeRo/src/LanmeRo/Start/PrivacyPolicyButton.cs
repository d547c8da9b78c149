/*
 * Opens the privacy policy page that matches the device language. It appends a per-language page
 * code to the base URL and opens the result in the system browser.
 */
using UnityEngine;

namespace LanmeRo.Start
{
	public class PrivacyPolicyButton : MonoBehaviour
	{
		private string baseUrl = "http://privacy-links.example/?a=";

		public void OpenLink()
		{
			string languageCode = string.Empty;
			switch (Application.systemLanguage) {
			case SystemLanguage.ChineseSimplified:
				languageCode = "PrivacyPolicyCN";
				break;
			case SystemLanguage.Danish:
				languageCode = "PrivacyPolicyDK";
				break;
			case SystemLanguage.Dutch:
				languageCode = "PrivacyPolicyNL";
				break;
			case SystemLanguage.English:
				languageCode = "PrivacyPolicyUS";
				break;
			case SystemLanguage.Finnish:
				languageCode = "PrivacyPolicyFI";
				break;
			case SystemLanguage.French:
				languageCode = "PrivacyPolicyFR";
				break;
			case SystemLanguage.German:
				languageCode = "PrivacyPolicyDE";
				break;
			case SystemLanguage.Italian:
				languageCode = "PrivacyPolicyIT";
				break;
			case SystemLanguage.Japanese:
				languageCode = "PrivacyPolicyJPN";
				break;
			case SystemLanguage.Norwegian:
				languageCode = "PrivacyPolicyNO";
				break;
			case SystemLanguage.Polish:
				languageCode = "PrivacyPolicyPL";
				break;
			case SystemLanguage.Spanish:
				languageCode = "PrivacyPolicyES";
				break;
			case SystemLanguage.Swedish:
				languageCode = "PrivacyPolicySE";
				break;
			default:
				// Any language not listed falls back to the same code as English.
				languageCode = "PrivacyPolicyUS";
				break;
			}
			Application.OpenURL(baseUrl + languageCode);
		}
	}
}
