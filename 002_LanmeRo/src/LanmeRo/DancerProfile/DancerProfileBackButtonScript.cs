using UnityEngine;

namespace LanmeRo.DancerProfile
{
	/// <summary>
	/// A MonoBehaviour to set above on a back button pressed event in the DancerProfile scene.
	/// </summary>
	public class DancerProfileBackButtonScript : MonoBehaviour
	{
		public void OnBackPressed()
		{
			// Wired to the back button's event in the scene; it only forwards the press to the
			// manager.
			DancerProfileManager.Instance.OnBack();
		}
	}
}
