/*
 * Raises the static OnOpenHome event from a UI action, if any handler is subscribed.
 */
using UnityEngine;

namespace LanmeRo.Start
{
	public class HomeButton : MonoBehaviour
	{
		public void OpenHome()
		{
			if (OnOpenHome != null)
				OnOpenHome();
		}

		public delegate void OpenHomeHandler();
		public static OpenHomeHandler OnOpenHome;
	}
}
