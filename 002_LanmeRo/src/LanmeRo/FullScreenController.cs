/*
 * Singleton panel that takes a Player's output surface for full-screen viewing. Awake records the
 * instance and deactivates the panel. Show remembers the surface's parent and the screen
 * orientation, reparents the surface here, forces landscape and notifies OnFullScreenCallBack, and
 * Hide reverses these steps. Hide uses the parent stored by the last Show, so the two calls must
 * be paired.
 */
using UnityEngine;

namespace LanmeRo
{
namespace MediaPlayer
{
	public class FullScreenController : MonoBehaviour
	{
		// External API
		public static FullScreenController Instance = null; // Singleton
		public delegate void OnFullScreen(bool show, Player player);
		public event OnFullScreen OnFullScreenCallBack;

		// internal references
		private ScreenOrientation _initialOrientation;
		private Transform originalAutoDanceItem;

		void Awake()
		{
			if (Instance != null)
				Debug.LogError("FullScreen should be instantiate once");

			Instance = this;
			gameObject.SetActive(false);

			_initialOrientation = Screen.orientation;
		}

		public void Show(Player player)
		{
			_initialOrientation = Screen.orientation;
			gameObject.SetActive(true);

			originalAutoDanceItem = player.GetSurfaceTranform().parent;

			// Put the player surface under the fullscreen panel
			player.GetSurfaceTranform().SetParent(transform, false);

			Screen.orientation = ScreenOrientation.LandscapeLeft;

			if (OnFullScreenCallBack != null)
				OnFullScreenCallBack(true, player);
		}

		public void Hide(Player player)
		{
			if (player.GetSurfaceTranform() != null)
				player.GetSurfaceTranform().SetParent(originalAutoDanceItem, false);

			Screen.orientation = _initialOrientation;
			gameObject.SetActive(false);

			if (OnFullScreenCallBack != null)
				OnFullScreenCallBack(false, player);
		}
	}
}
}
