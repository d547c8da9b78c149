/*
 * Starts play from the landing screen: the first press in an install shows the controller
 * tutorial, and later presses launch the console connection flow.
 */
using LanmeRo.ConsoleConnection;

using UnityEngine;

namespace LanmeRo.Start
{
	public class PlayButton : MonoBehaviour
	{
		public void OpenStart()
		{
			Statistics.LaunchWizardSession("PlayButton");

			// The first press only shows the tutorial and does not start the connection flow.
			if (!PlayerPrefs.HasKey("PlayModeAlreadyLaunched"))
			{
				UIManagerScript.Instance.ShowControllerTutorial();

				PlayerPrefs.SetInt("PlayModeAlreadyLaunched", 1);
				PlayerPrefs.Save();
			}
			else
			{
				ConnectionManager.Instance.LaunchConnectionFlow();
			}
		}
	}
}
