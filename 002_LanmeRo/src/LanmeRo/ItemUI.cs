/*
 * Drives one list entry: a video player from UIControls plus a user or official info panel, a
 * details panel, and like, share and report actions. ItemListController sets Model and calls
 * Refresh, which copies it into JdtvModel; Start runs later, sizes the item and shows the panel
 * that matches the video type. Opening the details slides the panel up and pauses playback,
 * remembering whether the video was playing so that closing can resume it. Models of type
 * "valdemexVideos" get the official panel and lose the share and report buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

using LanmeRo;
using LanmeRo.MediaPlayer;
using LanmeRo.Localization;

namespace LanmeRo
{
namespace JDTV
{

public class ItemUI : UIControls {

	public float ShowDetailsDuration = 0.2f;
	public GameObject DetailsContainer;
	public GameObject DetailsContainerOfficial;
	public JDTVModel JdtvModel;
	public UserUI UserUi;
	public OfficialInfoUI OfficialInfoUi;
	private DetailsContentUI detailsContentUi;
	public FadeGameObject ExtraLayerFade;
	public ItemDetailsButton DetailsButton;
	public GameObject Views;
	public Text LikeNumber;
	public RawImage LikeImage;
	public GameObject ShareButton;
	public GameObject ReportButton;

	public float DetailsUpMargin;
	public float DetailsDownMargin;

	public string LikedTextColor = "#FF1859";

	float _detailsDownPosition {
		get { return -height + DetailsDownMargin; }
	}

	private float userBaseYPosition;
	private float width;
	private float height;
	private static float VIDEO_RATIO = 16.0f/9.0f;
	private bool isVideoPlayingBeforeOpenDetails;
	private LayoutElement layoutElement;
	public JDTVModel Model;

	public void OnShareClicked()
	{
		if (Model.ShareUrl != string.Empty)
		{
			Statistics.ShareAction("video", JdtvModel.UgcId, "JDTV");
			NativeShare.Share(Model.ShareUrl);
		}
	}

	/// <summary>
	/// Runs after CreateItem has called Refresh, so JdtvModel is already set when the panel for the
	/// video type is chosen here.
	/// </summary>
	void Start () {
		base.Start();
		width = JDTVScreenController.Instance.ScreenWidth;
		// A 16:9 row of the screen width: a width of 1080 gives a height of 607.5, which the
		// LayoutElement passes to JDTVLayoutGroup as the row height.
		height = width / VIDEO_RATIO;

		layoutElement = GetComponent<LayoutElement>();
		layoutElement.preferredWidth = width;
		layoutElement.preferredHeight = height;

		RectTransform userRect = JdtvModel.VideoType == "valdemexVideos" ? OfficialInfoUi.GetComponent<RectTransform>() : UserUi.GetComponent<RectTransform>();
		userRect.anchoredPosition = new Vector2(userRect.anchoredPosition.x, userRect.anchoredPosition.y);

		DetailsContainerOfficial.SetActive(false);
		DetailsContainer.SetActive(false);

		if (JdtvModel.VideoType == "valdemexVideos")
		{
			OfficialInfoUi.gameObject.SetActive(true);
			UserUi.gameObject.SetActive(false);
		}
		else
		{
			UserUi.gameObject.SetActive(true);
			OfficialInfoUi.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the item to its resting look: no remembered playback, the extra layer shown, and the
	/// panel sliding back to y 0.
	/// </summary>
	protected override void ShowInitialDisplay() {
		base.ShowInitialDisplay();
		isVideoPlayingBeforeOpenDetails = false;
		ExtraLayerFade.Show(true);
		UserResetPosition();
	}

	/// <summary>
	/// Loads the video and preview into the player and fills whichever panels the video type uses;
	/// the DetailsContentUI is taken from the same container that DetailsMoveAnim later shows for
	/// that type.
	/// </summary>
	public void Refresh()
	{
		Player.SetVideoURI(Model.VideoUrl);
		Player.SetPreviewImageUri(Model.PreviewImageUrl);
		JdtvModel = Model;

		detailsContentUi = JdtvModel.VideoType == "valdemexVideos" ? DetailsContainerOfficial.GetComponentInChildren<DetailsContentUI>() : DetailsContainer.GetComponentInChildren<DetailsContentUI>();

		if (JdtvModel.VideoType == "valdemexVideos")
		{
			OfficialInfoUi.OfficialInfo = JdtvModel.OfficialInfo;
			OfficialInfoUi.Refresh();
			Views.gameObject.SetActive(false);
		}
		else
		{
			UserUi.User = JdtvModel.User;
			UserUi.Refresh();
			Views.gameObject.SetActive(true);
			Views.transform.Find("ViewsNumber").GetComponent<Text>().text = JdtvModel.ViewsNumber.ToString();
		}

		detailsContentUi.JdtvModel = JdtvModel;
		detailsContentUi.Refresh();

		if (JdtvModel.Liked)
		{
			SetLikedStatus();
		}

		LikeNumber.text = JdtvModel.LikeNumber.ToString();

		ShareButton.SetActive(JdtvModel.VideoType != "valdemexVideos");
		ReportButton.SetActive(JdtvModel.VideoType != "valdemexVideos");
	}

	/// <summary>
	/// Closing hides both containers at once, then either resumes playback that was running when
	/// the details opened or fades out a visible bottom bar; the slide runs in both cases, and
	/// opening shows its container only when the slide ends.
	/// </summary>
	public void ShowDetails(bool show)
	{
		if (!show)
		{
			DetailsContainerOfficial.SetActive(false);
			DetailsContainer.SetActive(false);
			if (isVideoPlayingBeforeOpenDetails)
			{
				Player.Play();
			}
			else if (_bottomBarFade.IsDisplayed)
			{
				FadeBottomBar(false);
			}
			DetailsButton.ShowOpen();
		}
		StartCoroutine(DetailsMoveAnim(show));
	}

	/// <summary>
	/// Slides the panel over ShowDetailsDuration with interaction blocked, either to height minus
	/// the panel's height (607.5 - 200 = 407.5) or back to userBaseYPosition. Vector2.Lerp clamps
	/// progress, so the last frame lands exactly on the end point.
	/// </summary>
	IEnumerator DetailsMoveAnim(bool show)
	{
		AllowInteraction(false);
		RectTransform userRect = JdtvModel.VideoType == "valdemexVideos" ? OfficialInfoUi.GetComponent<RectTransform>() : UserUi.GetComponent<RectTransform>();

		float scrollStartTime = Time.time;
		float progress = 0;

		Vector2 userStartPoint = userRect.anchoredPosition;
		Vector2 userEndPoint = new Vector2(userRect.anchoredPosition.x, show ? height - userRect.sizeDelta.y : userBaseYPosition);

		while (progress < 1)
		{
			progress = (Time.time - scrollStartTime) / ShowDetailsDuration;

			userRect.anchoredPosition = Vector2.Lerp(userStartPoint, userEndPoint, progress);
			yield return null;
		}

		if (show)
		{
			bool ubiVideoActive = JdtvModel.VideoType == "valdemexVideos";

			DetailsContainer.SetActive(!ubiVideoActive);
			DetailsContainerOfficial.SetActive(ubiVideoActive);
			isVideoPlayingBeforeOpenDetails = Player.IsPlaying();

			if (isVideoPlayingBeforeOpenDetails)
			{
				Player.Pause();
			}

			DetailsButton.ShowClose();
			FadeBottomBar(true);
		}
		AllowInteraction(true);
	}

	public override void OnPlayButtonClicked()
	{
		ChangeUserBasePosition();
		ShowDetails(false);
		base.OnPlayButtonClicked();
	}

	/// <summary>
	/// Lifts the panel base above the bottom bar; it animates here only from the resting y 0, and
	/// the close slide that ShowDetails(false) starts next also targets this new base.
	/// </summary>
	void ChangeUserBasePosition()
	{
		RectTransform userRect = JdtvModel.VideoType == "valdemexVideos" ? OfficialInfoUi.GetComponent<RectTransform>() : UserUi.GetComponent<RectTransform>();

		userBaseYPosition = BottomBarGameObject.GetComponent<RectTransform>().sizeDelta.y;
		if (userRect.anchoredPosition.y == 0)
		{
			StartCoroutine(UserPlayMoveAnim(true));
		}
	}

	public void UserResetPosition()
	{
		userBaseYPosition = 0;
		StartCoroutine(UserPlayMoveAnim(true));
	}

	/// <summary>
	/// The same slide to userBaseYPosition at half speed, because progress is divided by 2: the
	/// default duration of 0.2 s takes 0.4 s.
	/// </summary>
	IEnumerator UserPlayMoveAnim(bool show)
	{
		AllowInteraction(false);
		RectTransform userRect = JdtvModel.VideoType == "valdemexVideos" ? OfficialInfoUi.GetComponent<RectTransform>() : UserUi.GetComponent<RectTransform>();

		float scrollStartTime = Time.time;
		float progress = 0;

		Vector2 userStartPoint = userRect.anchoredPosition;
		Vector2 userEndPoint = new Vector2(userRect.anchoredPosition.x, userBaseYPosition);

		while (progress < 1)
		{
			progress = (Time.time - scrollStartTime) / ShowDetailsDuration / 2;

			userRect.anchoredPosition = Vector2.Lerp(userStartPoint, userEndPoint, progress);
			yield return null;
		}

		AllowInteraction(true);
	}

	public override void Show(bool show)
	{
		base.Show(show);
		if (!Player.IsInFullScreen())
		{
			ExtraLayerFade.Fade(show, SHOW_FADE_DURATION);
		}
	}

	public void OnDetailsButtonClicked(bool show)
	{
		ShowDetails(show);
		// The play or pause layer is hidden while the details are open.
		ShowPlayOrPauseLayer(!show);
	}


	public override void ShowFullScreen()
	{
		base.ShowFullScreen();
		ExtraLayerFade.Show(true);
	}

	public override void ShowExitFullScreen()
	{
		base.ShowExitFullScreen();
		ExtraLayerFade.Show(false);
	}

	public void OnLikeClicked()
	{
		// A like cannot be undone and is sent only once: it counts as liked while it is sent.
		if (JdtvModel.Liked)
		{
			return;
		}

		JdtvModel.Liked = true;
		// On success the shown count becomes LikeNumber + 1 and the category is flagged for
		// refresh; on failure Liked goes back to false so that another tap can retry.
		OnlineEngine.Ugc.Like(JdtvModel.UgcId).Then(() =>
		{
			IncrementLikeCounter();
			JDTVScreenController.Instance.CategoryNeedsRefresh();
			Statistics.JdtvInteraction("Like", JdtvModel.UgcId);
		}).Fail(() =>
		{
			JdtvModel.Liked = false;
			Debug.Log("Failed to like UGC");
		});
	}

	/// <summary>
	/// Shows the model's LikeNumber plus one without changing the model, so repeated calls show the
	/// same value.
	/// </summary>
	void IncrementLikeCounter()
	{
		Debug.Log("ugc liked");
		LikeNumber.text = (JdtvModel.LikeNumber + 1).ToString();
		SetLikedStatus();
	}

	/// <summary>
	/// Asks for confirmation in an error-style popup; the report and its statistic are sent only
	/// when the user confirms, and the popup screen is cleared by passing null in either case.
	/// </summary>
	public void OnReportClicked()
	{
		GameObject popup = UIBuilderScript.Instance.BuildErrorPopup(LocalizationManager.Instance.GetLocalizedString(12569));
		ErrorPopupController errorCtrl = popup.GetComponent<ErrorPopupController>();
		errorCtrl.setConfirmationHandler((bool validation) =>
		{
			if (validation)
			{
				Statistics.JdtvInteraction("Report", JdtvModel.UgcId);
				OnlineEngine.Ugc.Report(JdtvModel.UgcId).Then(() =>
				{
					Debug.Log("UGC reported");
				}).Fail(() =>
				{
					Debug.Log("Failed to report UGC");
				});
			}
			UIManagerScript.Instance.DisplayAppPopupScreen(null);
		});
		UIManagerScript.Instance.DisplayAppPopupScreen(popup);
	}

	/// <summary>
	/// Colours the counter with LikedTextColor and swaps in the red like icon from Resources.
	/// </summary>
	void SetLikedStatus()
	{
		Color color = new Color();
		ColorUtility.TryParseHtmlString(LikedTextColor, out color);
		LikeNumber.color = color;
		LikeImage.texture = (Texture)UnityEngine.Resources.Load("JDTV/JDTV_Player_Icon_LikesRed") as Texture2D;
	}
}

}

}
