/*
 * Drives the overlay of one video item: a loading indicator, a play/pause layer and a bottom bar
 * with slider, full screen button and time labels, each faded through its own FadeGameObject.
 * Every fade first activates InteractionStopper to block input, and the end event of any of the
 * three fades removes it. Controls hide two seconds after the last RestartAutoHideControls call,
 * through a coroutine started by name. Button and slider handlers forward to the Player, which
 * calls back into the public methods for loading, progress and end of video. Times are in
 * milliseconds throughout.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo
{
namespace MediaPlayer
{

	public class UIControls : MonoBehaviour
	{
		// External references
		public GameObject LoadingGameObject;
		public GameObject BottomBarGameObject;
		public GameObject PlayPauseGameObject;
		public UIFullScreenButton FullScreenButton;
        public GameObject InteractionStopper;

		// External API
		public Slider Progress;
		public Text Position;
		public Text Duration;
		public Player Player;

		// Internal/FadeManagement members
		protected FadeGameObject _bottomBarFade;
		private FadeGameObject _loadingFade;
		private FadeGameObject _playPauseFade;
		private UIPlayPause _uiPlayPause;

		/// <summary>
		/// Seconds the controls stay visible after the last restart before Show(false) fades them
		/// out.
		/// </summary>
		private static float DELAY_BEFORE_HIDE = 2.0f;
		public static float SHOW_FADE_DURATION = 0.2f;

		private void Awake()
		{
			// Each referenced object must carry these components; all three fades share one end
			// handler.
			_uiPlayPause = PlayPauseGameObject.GetComponent<UIPlayPause>();
            _loadingFade = LoadingGameObject.GetComponent<FadeGameObject>();
			_playPauseFade = PlayPauseGameObject.GetComponent<FadeGameObject>();
			_bottomBarFade = BottomBarGameObject.GetComponent<FadeGameObject>();

			_bottomBarFade.OnFinishedEvent += OnFadeAnimFinished;
			_loadingFade.OnFinishedEvent += OnFadeAnimFinished;
			_playPauseFade.OnFinishedEvent += OnFadeAnimFinished;
		}

		private void OnDestroy()
		{
			_bottomBarFade.OnFinishedEvent -= OnFadeAnimFinished;
			_loadingFade.OnFinishedEvent -= OnFadeAnimFinished;
			_playPauseFade.OnFinishedEvent -= OnFadeAnimFinished;
		}

		protected void Start()
		{
			ShowInitialDisplay();
		}

		/// <summary>
		/// Start and end-of-video state: loading and bottom bar hidden without fading, play icon
		/// shown, input allowed, no auto-hide.
		/// </summary>
		protected virtual void ShowInitialDisplay()
		{
            _loadingFade.Show(false);
			_bottomBarFade.Show(false);
			SwitchToPlay();
            AllowInteraction(true);
			EnableAutoHideControls(false);
		}

		/// <summary>
		/// Started and stopped by name so a running instance can be cancelled.
		/// </summary>
		private IEnumerator StartDelayBeforeHide()
		{
			// Wait before hide
			yield return new WaitForSeconds(DELAY_BEFORE_HIDE);
			// Hide screen
			Show(false);
		}

        protected void AllowInteraction(bool allow)
        {
            // An active stopper blocks input while a fade runs.
            InteractionStopper.SetActive(!allow);
        }

		private void OnFadeAnimFinished(bool show)
		{
			AllowInteraction(true);
		}

		private void FadePlayOrPauseButton(bool show)
		{
            AllowInteraction(false);
			_playPauseFade.Fade(show, SHOW_FADE_DURATION);
		}

		/// <summary>
		/// Splits milliseconds into hours, minutes and seconds: 65000 gives 01:05, and 3725000
		/// gives 1:02:05, with the hour shown only when it is not zero.
		/// </summary>
		private string FormatDuration(int duration)
		{
			int d = duration / 1000;
			int min = d / 60;
			int hour = min / 60;
			min = min - (hour * 60);
			int sec = d - (hour * 3600) - (min * 60);

			string dur = min.ToString("D2") + ":" + sec.ToString("D2");
			if (hour != 0)
				dur = hour + ":" + dur;
			return dur;
		}

		public void EnableAutoHideControls(bool activate)
		{
			if (activate)
				RestartAutoHideControls();
			else
				StopCoroutine("StartDelayBeforeHide");
		}

		/// <summary>
		/// Stopping first means the hide delay always counts from the latest call.
		/// </summary>
		public void RestartAutoHideControls()
		{
			StopCoroutine("StartDelayBeforeHide");
			StartCoroutine("StartDelayBeforeHide");
		}

		public void ChangeProgress(int progress)
		{
			// The slider value and the label both use milliseconds; SetDuration sets the slider's
			// maximum.
			Progress.value = progress;
			Position.text = FormatDuration(progress);
		}

		public void ShowLoading(bool show)
		{
			// Loading replaces the play/pause layer at once; auto-hide pauses while loading is
			// shown and resumes when it hides.
			if (show)
				ShowPlayOrPauseLayer(false);
			
			EnableAutoHideControls(!show);
			_loadingFade.Fade(show, SHOW_FADE_DURATION);
		}

		public void ShowPlayOrPauseLayer(bool show)
		{
			if (show)
				_loadingFade.Show(false);

			_playPauseFade.Show(show);
			_uiPlayPause.Show(show);
		}

		public void SwitchToPlay()
		{
			ShowPlayOrPauseLayer(true);
			_uiPlayPause.ShowPlay();
		}

		public void SwitchToPause()
		{
			ShowPlayOrPauseLayer(true);
			_uiPlayPause.ShowPause();
		}

		public virtual void ShowFullScreen()
		{
			FullScreenButton.ShowFullScreen();
		}

		public virtual void ShowExitFullScreen()
		{
			FullScreenButton.ShowExitFullScreen();
		}

		public void FadeBottomBar(bool show)
		{
            AllowInteraction(false);
			_bottomBarFade.Fade(show, SHOW_FADE_DURATION);
		}

		public void SetDuration(int duration)
		{
			Progress.maxValue = duration;
			Duration.text = FormatDuration(duration);
		}

		/// <summary>
		/// Fades both the play/pause layer and the bottom bar; auto-hide calls it with false,
		/// surface taps with true.
		/// </summary>
		public virtual void Show(bool show)
		{
			FadePlayOrPauseButton(show);
			FadeBottomBar(show);
		}

		public virtual void OnPlayButtonClicked()
		{
            // Clicks are ignored unless the play/pause layer is displayed, and IsDisplayed turns
            // false as soon as a fade-out starts.
            if (!_playPauseFade.IsDisplayed)
                return;

			RestartAutoHideControls();
			Player.Play();
		}

		public void OnPauseButtonClicked()
		{
            if (!_playPauseFade.IsDisplayed)
                return;

			EnableAutoHideControls(false);
			Player.Pause();
		}

		public void OnMuteButtonClicked()
		{
		}

		public void OnFullScreenButtonClicked()
		{
            // Bottom bar controls respond only while the bar is displayed.
            if (!_bottomBarFade.IsDisplayed)
                return;

			RestartAutoHideControls();
			Player.FullScreen(true);
		}

		public void OnExitFullScreenButtonClicked()
		{
            if (!_bottomBarFade.IsDisplayed)
                return;

			RestartAutoHideControls();
			Player.FullScreen(false);
		}

		public void OnSliderInteractionStart()
		{
            if (!_bottomBarFade.IsDisplayed)
                return;

			// Freeze pauses the engine and stops position updates from overwriting the dragged
			// slider value.
			EnableAutoHideControls(false);
			Player.Freeze();
		}

		public void OnSliderInteractionDrag()
		{
			ChangeProgress((int)Progress.value);
		}

		public void OnSliderInteractionStop()
		{
            if (!_bottomBarFade.IsDisplayed)
                return;

			RestartAutoHideControls();
			ChangeProgress((int)Progress.value);
			// The slider value is in ms, and SeekTo converts it to seconds before Play resumes.
			Player.SeekTo((int)Progress.value);
			Player.Play();
		}

		public void OnSurfaceClicked()
		{
			// Zero progress means playback hasn't started or was rewound by OnVideoEnd, so a tap
			// plays; otherwise it reveals the controls.
			if(Progress.value == 0.0f)
			{
				// If the video is the first time played, play it directly when clicking on it
				OnPlayButtonClicked();
			}
			else
			{
				EnableAutoHideControls(true);
				Show(true);
			}
		}

		public void OnVideoEnd()
		{
			// Returns the overlay and surface to the preview state and rewinds the progress
			// display to 00:00.
			ShowInitialDisplay();
			Player.ShowPreviewImage();
			ChangeProgress(0);
		}

		public void OnReset()
		{
			OnVideoEnd();
		}

		public void SetLoadingErrorState(bool active)
		{
			LoadingGameObject.SetActive(active);

			// Inactive children are included so a hidden RawImage is found and toggled with the
			// error state.
			LoadingGameObject.GetComponentInChildren<RawImage>(true).gameObject.SetActive(active);

			// Only the error case sets the text; turning the state off leaves it as it was.
			if(active)
				LoadingGameObject.GetComponentInChildren<Text>().text = Localization.LocalizationManager.Instance.GetLocalizedString(13855, null);

		}
	}

}
}
