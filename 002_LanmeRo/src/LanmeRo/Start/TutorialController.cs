using System;
using LanmeRo;
using LanmeRo.ConsoleConnection;
using LanmeRo.DancerProfile;
using LanmeRo.Localization;
using static OnlineEngine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace LanmeRo.Start
{
    public class TutorialController : MonoBehaviour
    {
        public TutorialController()
        {
        }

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
        /// If the session refresh succeeds, the user is asked to confirm first; if it fails, the
        /// switch starts without asking.
        /// </summary>
        public void SwitchAccount()
        {
            Session.Refresh().Then(new Action<SessionService.PlayerCredentials>((SessionService.PlayerCredentials credentials) =>
            {
                var message = LocalizationManager.Instance.GetLocalizedString(13854, null);
                var popup = UIBuilderScript.Instance.BuildErrorPopup(message);
                popup.GetComponent<ErrorPopupController>().setConfirmationHandler(new UnityAction<bool>((bool validation) =>
                {
                    // The popup is closed whatever the answer; only a confirmation starts the
                    // switch.
                    UIManagerScript.Instance.DisplayAppPopupScreen(null, 0f, false);
                    if(validation)
                    {
                        StartSwitchFlow();
                    }
                }));
                UIManagerScript.Instance.DisplayAppPopupScreen(popup, 0f, false);
            })).Fail(new Action(() =>
            {
                StartSwitchFlow();
            }));
        }

        private void StartSwitchFlow()
        {
            // On logout success the landing screen waits until the profile refresh has finished,
            // whether it succeeds or fails.
            Session.Logout().Then(new Action(() =>
            {
                DancerProfileManager.Instance.DancerInfo.Refresh(DancerProfileInfo.GateType.SwitchAccount).Finally(new Action(() =>
                {
                    UIManagerScript.Instance.DisplayLanding();
                }));
            })).Fail(new Action(() =>
            {
                // On logout failure a network error shows for 3 seconds and the landing screen
                // still appears.
                var popup = UIBuilderScript.Instance.BuildNetworkErrorPopup();
                UIManagerScript.Instance.DisplayAppPopupScreen(popup, 3f, false);
                UIManagerScript.Instance.DisplayLanding();
            }));
        }

        public void ShowLicenses()
        {
            UIManagerScript.Instance.ShowLicenses();
        }

        public void GiveFeedback()
        {
            // The transition starts before the asynchronous refresh, and the tutorial is shown in
            // Finally whatever the outcome.
            UIManagerScript.Instance.PrepareScreenTransition();
            var baseUrl = "https://www.research.net/r/GD7HSC6";
            // The profile id is added to the survey link only when the session refresh succeeds;
            // otherwise the plain link opens.
            Session.Refresh().Then(new Action<SessionService.PlayerCredentials>((SessionService.PlayerCredentials credentials) =>
            {
                Application.OpenURL(string.Concat(string.Concat(baseUrl, "?UplayID="), credentials.ProfileId));
            })).Fail(new Action(() =>
            {
                Application.OpenURL(baseUrl);
            })).Finally(new Action(() =>
            {
                UIManagerScript.Instance.ShowTutorial();
            }));
        }
    }
}
