/*
 * Plays one video into a RawImage through a VideoPlayer component, showing a downloaded preview
 * image until frames arrive, and drives an ItemUI for loading, progress and controls. Engine
 * callbacks, subscribed in Awake and removed in OnDestroy, update the UI and the
 * isVideoLoadStarted and isPlaying flags, while the UI calls Play, Pause, SeekTo and FullScreen.
 * The first Play initialises the engine with VideoUri and registers this player with
 * MediaPlayerManager, which resets the previously active one. Once 40% of the video has played, a
 * view is reported for the item's model.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace LanmeRo
{
namespace MediaPlayer
{

	public class Player : MonoBehaviour
	{
		public RawImage OutputSurface;
		public string VideoUri;
		public string PreviewImageUri;
		public LanmeRo.JDTV.ItemUI ItemUI;

		private VideoPlayer engine;       
		/// <summary>
		/// While false, engine position updates are ignored; Play sets it and Freeze clears it.
		/// </summary>
		private bool tmpFixEnginePlaying = false;
		private bool isVideoLoadStarted = false;
		private bool isInFullScreen = false;
		private bool isPlaying = false;

		private bool isLoadingPreviewImage = false;
		private WWW previewWWW = null;
		/// <summary>
		/// Video length in milliseconds from metadata; it stays 0 until known, which keeps view
		/// reporting off.
		/// </summary>
		private int videoDuration = 0;

		private void Awake()
		{
			engine = GetComponent<VideoPlayer>();
			engine.OnLoadedMetadata += OnLoadedMetadata;
			engine.OnBufferingStarted += OnBufferingStarted;
			engine.OnBufferingStopped += OnBufferingStopped;
			engine.OnPositionUpdate += OnPositionUpdate;
			engine.OnPlaybackFinished += OnPlaybackFinished;
			engine.OnError += OnError;
		}

		private void Start()
		{
			ShowPreviewImage();
		}

		private void OnDestroy()
		{
			MediaPlayerManager.Instance.OnPlayerDestroyed(this);

			engine.OnLoadedMetadata -= OnLoadedMetadata;
			engine.OnBufferingStarted -= OnBufferingStarted;
			engine.OnBufferingStopped -= OnBufferingStopped;
			engine.OnPositionUpdate -= OnPositionUpdate;
			engine.OnPlaybackFinished -= OnPlaybackFinished;
			engine.OnError -= OnError;
		}
            
		private void OnBufferingStarted()
		{           
			ItemUI.ShowLoading(true);
			ItemUI.FadeBottomBar(true);
		}

		private void OnBufferingStopped()
		{  
			// The engine's texture replaces the preview image once buffering ends.
			OutputSurface.texture = engine.texture;
			ItemUI.EnableAutoHideControls(true);
			ItemUI.ShowLoading(false);
		}
        
		private void OnLoadedMetadata(int width, int height, float duration)
		{
			// Seconds to milliseconds, the unit of the progress slider; for example, 75.5 s gives
			// 75500.
			videoDuration = (int)(duration * 1000);
			ItemUI.SetDuration(videoDuration);
		}
        
		private void OnPositionUpdate(float currentPosition)
		{
			// Fix: once playing, engine send progress update without stopping to seek
			if (tmpFixEnginePlaying)
			{
				ItemUI.ChangeProgress((int)(currentPosition * 1000));

				// Progress.value is in ms, so for a 60000 ms video the view counts once progress
				// passes 24000.
				if(videoDuration > 0 && 
					ItemUI.Progress.value > 0.4 * videoDuration)
				{
					LanmeRo.JDTV.JDTVModel model = ItemUI.JdtvModel;

					// A model already marked as viewed stops here, so each playback reports at
					// most one view.
					if(model.Viewed)
						return;
					
					// Update view
					model.Viewed = true;
					OnlineEngine.Ugc.View(model.UgcId).Then( () =>
					{
						Debug.Log("Sent view for UGC");
						// The session count is added to the server's ViewsNumber to show the new
						// total.
						model.SessionViewCount++;
						// Update views text
						ItemUI.Views.transform.Find("ViewsNumber").GetComponent<UnityEngine.UI.Text>().text = (model.ViewsNumber + model.SessionViewCount).ToString();
						// Update model
						LanmeRo.JDTV.JDTVScreenController.Instance.CategoryNeedsRefresh();
						Statistics.JdtvInteraction("Play", model.UgcId);
					}).Fail( () =>
					{
						Debug.Log("Failed to send view for UGC");
						model.Viewed = false;
					});
				}
			}
		}

		private void OnPlaybackFinished()
		{
			// Leaving full screen first puts the surface back under its item before the UI resets.
			if (isInFullScreen)
				FullScreen(false);
			
			ItemUI.OnVideoEnd();
			// Clearing Viewed lets a replay report another view.
			ItemUI.JdtvModel.Viewed = false;
			isVideoLoadStarted = false;
			isPlaying = false;
		}

		private void OnError()
		{
			// Cleared so the next Play initialises the engine again.
			isVideoLoadStarted = false;
			isPlaying = false;
			ItemUI.SwitchToPlay();
			ItemUI.ShowLoading(false);
			ItemUI.SetLoadingErrorState(true);
		}

		public void SetPreviewImageUri(string uri)
		{
			PreviewImageUri = uri;
		}

		public void ShowPreviewImage()
		{
			// No new download starts while one is running, and an existing WWW's texture is reused
			// instead of downloading again.
			if(PreviewImageUri != string.Empty && isLoadingPreviewImage == false)
			{
				if (previewWWW != null)
				{
					OutputSurface.texture = previewWWW.texture;
				}
				else
				{
					StartCoroutine(AsyncDisplayPreview(PreviewImageUri));
				}
			}
		}

		public void SetVideoURI(string uri)
		{
			VideoUri = uri;
		}

		public void Play()
		{
			ItemUI.SwitchToPause();

			// Fix: once playing, engine send progress update without stopping to seek
			tmpFixEnginePlaying = true;

			isPlaying = true;

			ItemUI.EnableAutoHideControls(true);

			// Check if we have to start video download or just player.Play
			if (isVideoLoadStarted)
				engine.Play();
			else
			{
				// The preview stays on the surface while the video loads.
				ShowPreviewImage();
                
				// Display Loading hud feedback
				ItemUI.FadeBottomBar(true);

				// Start loading then play when ready
				isVideoLoadStarted = true;
				engine.Initialize(VideoUri);
				engine.Play();

				// Add callback in manager to make sure that this player will close if an another player start.
				MediaPlayerManager.Instance.SetActivePlayer(this);
			}
		}

		public void Pause()
		{
			// Fix: Freeze or frame will continue to increase after the pause
			Freeze();

			isPlaying = false;

			ItemUI.SwitchToPlay();
			ItemUI.ShowLoading(false);

			ItemUI.EnableAutoHideControls(false);
		}

		public void Freeze()
		{
			// Fix: Freeze the fake progress fix
			tmpFixEnginePlaying = false;
			engine.Pause();
		}

		public void SeekTo(int position)
		{
			// The slider gives milliseconds and the engine takes seconds, so 24000 becomes 24.
			engine.Seek(position / 1000f);
		}

		public void FullScreen(bool active)
		{
			// The controller is spawned by MediaPlayerManager.Awake, so full screen needs that
			// manager in the scene.
			if (FullScreenController.Instance == null)
			{
				Debug.LogError("MediaPlayer.FullScreen.Instance is NULL. Maybe the MediaPlayerManager is not spawn/active on the scene");
				return;
			}

			if (active)
			{
				// Show FullScreen GUI
				FullScreenController.Instance.Show(this);
				ItemUI.ShowExitFullScreen();
			}
			else
			{
				// Hide FullScreen GUI
				FullScreenController.Instance.Hide(this);
				ItemUI.ShowFullScreen();
			}

			// Fix bottom bar that fadein at the wrong time
			ItemUI.RestartAutoHideControls();

			// store state
			isInFullScreen = active;
		}

		public bool IsInFullScreen()
		{
			return isInFullScreen;
		}

		public bool IsPlaying()
		{
			return isPlaying;
		}

		public void OnSurfaceClicked()
		{
			ItemUI.OnSurfaceClicked();
		}

		public void Reset()
		{
			// After Shutdown, clearing isVideoLoadStarted makes the next Play initialise the
			// engine again from VideoUri.
			engine.Shutdown();
			ItemUI.OnReset();
			isVideoLoadStarted = false;
			ShowPreviewImage();
		}

		public Transform GetSurfaceTranform()
		{
			return OutputSurface.transform;
		}

        public Transform GetTransform()
        {
            return transform;
        }

		private IEnumerator AsyncDisplayPreview(string uri)
		{
			isLoadingPreviewImage = true;
			// previewWWW is assigned before the wait, which is what ShowPreviewImage later checks;
			// isLoadingPreviewImage is cleared only on success.
			previewWWW = new WWW(uri);

			// Wait for download to complete
			yield return previewWWW;
			//Update OutputSurface
			if(string.IsNullOrEmpty(previewWWW.error))
			{
				OutputSurface.texture = previewWWW.texture;
				isLoadingPreviewImage = false;
			}
			else
			{
				Debug.Log("Error preview !!! " + previewWWW.error);
			}
		}

		private void CancelPreviewImageLoading()
		{
			if(isLoadingPreviewImage)
			{
				StopCoroutine("AsyncDisplayPreview");
				previewWWW = null;
				isLoadingPreviewImage = false;
			}
		}
	}

}
}
