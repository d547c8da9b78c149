/*
 * Shows whether the device is on a local network, with an icon and a localized label. It checks
 * reachability once per second, starting after one second, and updates the UI only when the value
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

using LanmeRo.Localization;

namespace LanmeRo.Start
{
	public class WifiStatus : MonoBehaviour
	{
		public Texture okImage;
		public Texture koImage;

		public RawImage wifiImage;
		public Text statusText;

		void Start()
		{
			InvokeRepeating("CheckWifiConnection", 1, 1f);
		}

		private void CheckWifiConnection()
		{
			// The stored value starts as null, so the first check always differs and sets the
			// initial icon and text.
			if (Application.internetReachability != _lastReachability)
			{
				_lastReachability = Application.internetReachability;

				// Only local area network reachability counts as connected; carrier data shows the
				// disconnected state.
				SetWifiIconAndText(_lastReachability == NetworkReachability.ReachableViaLocalAreaNetwork);
			}
		}

		private void SetWifiIconAndText(bool connected)
		{
			wifiImage.texture = (connected) ? okImage : koImage;

			int key = (connected) ? CONNECTION_WIFI_OK_TID : CONNECTION_WIFI_KO_TID;

			// The label is optional, and the two constants are the localized string keys.
			if (statusText != null)
				statusText.text = LocalizationManager.Instance.GetLocalizedString(key);
		}

		private const int CONNECTION_WIFI_OK_TID = 12504;
		private const int CONNECTION_WIFI_KO_TID = 12508;

		private NetworkReachability? _lastReachability = null;
	}
}
