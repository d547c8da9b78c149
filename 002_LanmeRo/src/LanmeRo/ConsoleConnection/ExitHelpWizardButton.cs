using UnityEngine;

namespace LanmeRo.ConsoleConnection
{
	public class ExitHelpWizardButton : MonoBehaviour
	{
		public bool LaunchedFromHelp;

		/// <summary>
		/// Clears the wizard state, so the next attempt starts from platform detection.
		/// </summary>
		public void ExitHelpWizard()
		{
			ConnectionManager.Instance.ResetWizardValues();
			Statistics.CloseWizardSession("CloseButton", false);

			// Hide popup only if user launch wizard from help screen
			if (LaunchedFromHelp)
			{
				UIManagerScript.Instance.ShowTutorial();
			}
			else
			{
				ConnectionManager.Instance.DisplayLandingScreen();
			}
		}
	}
}
