/*
 * Opens the JDTV screen after two asynchronous steps run in order: a refresh of the dancer info
 * for the JDTV gate, then initialization of the song database. A database failure shows a network
 * error popup and the landing screen. A refresh failure shows only the landing screen.
 */
using UnityEngine;

using LanmeRo.DancerProfile;

namespace LanmeRo.Start
{
	public class JDTVButton : MonoBehaviour
	{
		public void OpenJDTV()
		{
			DancerProfileManager.Instance.DancerInfo.Refresh(DancerProfileInfo.GateType.JDTV).Then(() =>
			{
				JDTV.SongDatabase.Instance.Initialize().Then(() =>
				{
					GameObject jdtvScreen = UIBuilderScript.Instance.BuildJDTVScreen();
					UIManagerScript.Instance._jdtvScreenOpened = true;
					UIManagerScript.Instance.DisplayUIScreen(jdtvScreen);
				}).Fail(() =>
				{
					GameObject networkErrorScreen = UIBuilderScript.Instance.BuildNetworkErrorPopup();
					// The second argument of 3 is passed to the popup display with the network
					// error screen.
					UIManagerScript.Instance.DisplayAppPopupScreen(networkErrorScreen, 3f);

					GameObject landingScreen = UIBuilderScript.Instance.BuildLandingScreen();
					UIManagerScript.Instance.DisplayUIScreen(landingScreen);
				});
			}).Fail(() =>
			{
				GameObject landingScreen = UIBuilderScript.Instance.BuildLandingScreen();
				UIManagerScript.Instance.DisplayUIScreen(landingScreen);
			});
		}
	}
}
