/*
 * Handles the start menu's buttons and routes each to a UIManagerScript screen, the session
 * service or an external URL. Switching accounts runs a short chain: refresh the session,
 * optionally ask for confirmation, log out, refresh the dancer profile, then return to the landing
 * screen. The feedback action also waits on a session refresh before it opens its survey URL.
 */
using LanmeRo;
using LanmeRo.ConsoleConnection;
using LanmeRo.DancerProfile;
using LanmeRo.Localization;
using static OnlineEngine;
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo.Start
{
    public class TutorialController : MonoBehaviour
    {
        public void OpenTutorial()
        {
            UIManagerScript.Instance.ShowTutorial();
        }

        public void CloseTutorial()
        {
            UIManagerScript.Instance.DisplayLanding();
        }

        public void SendToVallaraWebpage()
        {
            Application.OpenURL("http://publisher.example");
        }

        public void ShowManualIp()
        {
            Statistics.LaunchWizardSession("HelpManualIPButton");
            ConnectionManager.Instance.ShowManualIPScreen(false);
        }

        /// <summary>
        /// A successful refresh means a player is signed in, so a confirmation popup is shown
        /// before logging out. If the refresh fails, the switch starts directly without asking.
        /// </summary>
        public void SwitchAccount()
        {
            Session.Refresh().Then((SessionService.PlayerCredentials credentials) =>
            {
                var message = LocalizationManager.Instance.GetLocalizedString(13854);
                var popup = UIBuilderScript.Instance.BuildErrorPopup(message);
                popup.GetComponent<ErrorPopupController>().setConfirmationHandler((bool validation) =>
                {
                    // Passing null dismisses the popup whatever the answer, and only a true
                    // validation goes on to the logout.
                    UIManagerScript.Instance.DisplayAppPopupScreen(null);
                    if(validation)
                    {
                        StartSwitchFlow();
                    }
                });
                UIManagerScript.Instance.DisplayAppPopupScreen(popup);
            }).Fail(() =>
            {
                StartSwitchFlow();
            });
        }

        private void StartSwitchFlow()
        {
            Session.Logout().Then(() =>
            {
                // After logout the profile info is refreshed with the SwitchAccount gate, and
                // Finally shows the landing screen whether that refresh succeeds or fails.
                DancerProfileManager.Instance.DancerInfo.Refresh(DancerProfileInfo.GateType.SwitchAccount).Finally(() =>
                {
                    UIManagerScript.Instance.DisplayLanding();
                });
            }).Fail(() =>
            {
                // If logout fails, a network error popup is shown, with 3f passed to
                // DisplayAppPopupScreen, and the landing screen is still displayed.
                var popup = UIBuilderScript.Instance.BuildNetworkErrorPopup();
                UIManagerScript.Instance.DisplayAppPopupScreen(popup, 3f);
                UIManagerScript.Instance.DisplayLanding();
            });
        }

        public void ShowLicenses()
        {
            UIManagerScript.Instance.ShowLicenses();
        }

        public void GiveFeedback()
        {
            // The transition starts before the asynchronous refresh, and Finally brings back the
            // tutorial screen whichever branch opened the URL.
            UIManagerScript.Instance.PrepareScreenTransition();
            var baseUrl = "https://www.research.net/r/GD7HSC6";
            Session.Refresh().Then((SessionService.PlayerCredentials credentials) =>
            {
                // The profile id is added as a query parameter only when the refresh yields
                // credentials. On failure the bare base URL is opened.
                Application.OpenURL(baseUrl + "?UplayID=" + credentials.ProfileId);
            }).Fail(() =>
            {
                Application.OpenURL(baseUrl);
            }).Finally(() =>
            {
                UIManagerScript.Instance.ShowTutorial();
            });
        }
    }
}
