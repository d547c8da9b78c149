/*
 * Opens dancer card editing from a button. The dancer info is refreshed for the DancerCard gate
 * first; on success the edit session is logged and the edit name screen shown, and on failure the
 * landing screen is shown instead.
 */
using UnityEngine;

using LanmeRo.DancerProfile;

namespace LanmeRo.Start
{
	public class DancerProfileButton : MonoBehaviour
	{
		public void OpenDancerProfile()
		{
			DancerProfileManager.Instance.DancerInfo.Refresh(DancerProfileInfo.GateType.DancerCard).Then(() => 
			{
				DancerProfileInfo info = DancerProfileManager.Instance.DancerInfo;
				Statistics.LaunchEditDancerCardSession("edit", info.UserNickname, info.SkinId, info.AvatarId);

				UIManagerScript.Instance.DancerCardScreenOpened = true;

				DancerProfileManager.Instance.DisplayEditNameScreen();
			}).Fail(() =>
			{
				GameObject landingScreen = UIBuilderScript.Instance.BuildLandingScreen();
				UIManagerScript.Instance.DisplayUIScreen(landingScreen);
			});
		}
	}
}
