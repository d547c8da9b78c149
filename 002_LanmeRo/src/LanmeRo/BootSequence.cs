/*
 * Plays an intro movie from streaming assets into this object's RawImage, then hands control back
 * through the static OnCloseBootSequence event. A small state machine drives it: Start picks the
 * first state, Update starts the video once and then waits, and the player's playback-finished
 * callback moves to State_End. Handling State_End calls CloseBootSequence every frame until a
 * handler is subscribed, then parks in State_Max, where Update does nothing. On a first launch, or
 * when DEBUG_ForceTuto is set, the end of the movie also shows the welcome popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanmeRo
{
	[RequireComponent(typeof(VideoPlayer))]
	public class BootSequence : MonoBehaviour
	{
		public string movieName;
		public bool DEBUG_SkipBoot;
		public bool DEBUG_ForceTuto;

		public delegate void CloseBootSequenceHandler();
		public static CloseBootSequenceHandler OnCloseBootSequence;
		public delegate void OpenTutorialHandler();
		public static OpenTutorialHandler OnOpenTutorial;

		private VideoPlayer _videoPlayer;
		private StateBootSequence _stateBootSequence;

		private enum StateBootSequence
		{
			State_Start_Logo,
			State_Wait_Ending_Logo,
			State_End,
			State_Max
		}

		private void Awake()
		{
			_videoPlayer = GetComponent<VideoPlayer>();
			_videoPlayer.OnLoadedMetadata += OnLoadedMetadata;
			_videoPlayer.OnPlaybackFinished += OnPlaybackFinished;
		}

		private void OnDestroy()
		{
			_videoPlayer.OnLoadedMetadata -= OnLoadedMetadata;
			_videoPlayer.OnPlaybackFinished -= OnPlaybackFinished;
		}

		private void OnLoadedMetadata(int width, int height, float duration)
		{

		}

		private void OnPlaybackFinished()
		{
			// The PlayerPrefs key records that the welcome popup was already shown, so it appears
			// only once per install unless DEBUG_ForceTuto is set.
			if (!PlayerPrefs.HasKey("NotAFirstLaunch") || DEBUG_ForceTuto)
			{
				GameObject welcomScreen = UIBuilderScript.Instance.BuildWelcomScreen();
				UIManagerScript.Instance.DisplayAppPopupScreen(welcomScreen, 0f, false);

				PlayerPrefs.SetInt("NotAFirstLaunch", 1);
				PlayerPrefs.Save();
			}

			_stateBootSequence = StateBootSequence.State_End;
		}

		void Start()
		{
			// Skipping the boot jumps straight to State_End, so the movie never plays and the
			// welcome popup is not shown on that run.
			_stateBootSequence = (DEBUG_SkipBoot) ? StateBootSequence.State_End : StateBootSequence.State_Start_Logo;
		}

		void Update()
		{
			switch (_stateBootSequence)
			{
				case StateBootSequence.State_Start_Logo:
					{
						// The image is set fully opaque white so the video texture is drawn
						// without tint.
						RawImage ri = GetComponent<RawImage>();
						ri.color = new Color(1f, 1f, 1f, 1f);
						ri.texture = _videoPlayer.texture;

						_videoPlayer.Initialize("streamingassets://" + movieName);
						_videoPlayer.Play();

						_stateBootSequence = StateBootSequence.State_Wait_Ending_Logo;
					}
					break;
				case StateBootSequence.State_Wait_Ending_Logo:
					break;
				case StateBootSequence.State_End:
					CloseBootSequence();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// The state changes to State_Max only after a handler has run; with none subscribed,
		/// State_End stays and Update retries on each frame.
		/// </summary>
		public void CloseBootSequence()
		{
			if (OnCloseBootSequence != null)
			{
				OnCloseBootSequence();
				_stateBootSequence = StateBootSequence.State_Max;
			}
		}
	}
}
