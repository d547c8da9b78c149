using UnityEngine;

namespace LanmeRo.ConsoleConnection
{
    public class BasicBackButton : MonoBehaviour
    {
        /// <summary>
        /// Any open popups are left as they are.
        /// </summary>
        public void ExitToLanding()
        {
			// Go back to landing screen ignoring the opened popups.
			ConnectionManager.Instance.DisplayLandingScreen ();
        }
    }
}
