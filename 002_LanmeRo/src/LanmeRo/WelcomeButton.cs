/*
 * Hides the welcome popup by passing null to the same popup display that BootSequence uses to show
 * it.
 */
using UnityEngine;

namespace LanmeRo
{
	public class WelcomeButton : MonoBehaviour
	{
		public void HideWelcomeScreen()
		{
			UIManagerScript.Instance.DisplayAppPopupScreen(null);
		}
	}
}
