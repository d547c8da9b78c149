/*
 * Holds a registry of configured sounds keyed by integer id and plays them on request, either
 * directly or when the network manager raises its sound event. Clip scripts register their models
 * through AddSource during Start, after Awake has created the registry and set the static
 * Instance. Play picks the clip according to each model's play mode and keeps per-model shuffle
 * and sequence state between calls. It can also vibrate the handheld after playing.
 */
namespace LanmeRo.Audio {

	using UnityEngine;
	using UnityEngine.Audio;
	using System.Linq;
	using System.Collections.Generic;
	
	public class AudioManagerScript : MonoBehaviour {

		Dictionary<int, AudioModel> audioSources;

		public AudioMixer JdAudioMixer;

		public string newAssetName;

		#region AudioSource IDs

		public enum AudioBUSEnum {
			UI,
			MUSIC,
			VOICE,
			VIDEO
		}

		public enum PlayMode {
			First,
			Random,
			Shuffle,
			Sequence
		}
		
		#endregion

		#region Public Methods

		public void ClearAssetName() {
			newAssetName = string.Empty;
		}


		/// <summary>
		/// Unknown ids and models with no clips return silently, before any vibration. A single
		/// clip or First mode always plays clip 0.
		/// </summary>
		public void Play(int soundId) {

			if (!audioSources.ContainsKey (soundId)) {
				return;
			}

			AudioModel audioModel = audioSources[soundId];

			if (audioModel._clips.Count == 0) {
				return;
			}

			if (audioModel._playMode == PlayMode.First || audioModel._clips.Count == 1) {
				audioModel._source.clip = audioModel._clips[0];
				audioModel._source.Play();
			}

			else {
				List<AudioClip> audioClips = audioModel._clips; 

				switch (audioModel._playMode) {
                case PlayMode.Random:
                    audioModel._source.clip = audioClips[Random.Range(0, audioClips.Count)];
                    audioModel._source.Play();
                    break;
                case PlayMode.Shuffle:
                    // Shuffle draws without replacement from a working copy that is refilled once
                    // it is empty, so with clips A, B and C each plays once in random order before
                    // any repeats.
                    if (audioModel._clipsShuffle.Count == 0) {
                        for (int i = 0; i < audioClips.Count; i++) {
                            audioModel._clipsShuffle.Add(audioClips.ElementAt(i));
                        }
                    }
                    int index = Random.Range(0, audioModel._clipsShuffle.Count);
                    audioModel._source.clip = audioModel._clipsShuffle[index];
                    audioModel._source.Play();
                    audioModel._clipsShuffle.RemoveAt(index);
                    break;
                case PlayMode.Sequence:
                    // Sequence wraps the stored index back to 0 once it reaches the count, so with
                    // three clips successive calls play 0, 1, 2, 0.
                    if (audioModel._clipIndex == audioModel._clips.Count) {
                        audioModel._clipIndex = 0;
                    }
                    audioModel._source.clip = audioClips[audioModel._clipIndex];
                    audioModel._source.Play();
                    audioModel._clipIndex++;
                    break;
                default:
                    break;

				}
			}

			// Vibration runs after the clip has started, whatever the play mode.
			if (audioModel._vibrate) {
				Handheld.Vibrate ();
			}
        }
		
		#endregion

		#region Singleton

		public static AudioManagerScript Instance { get; private set; }

		/// <summary>
		/// A second instance logs an error but still replaces Instance, and the registry is rebuilt
		/// empty, so sources must register after this runs.
		/// </summary>
		void Awake() {
			if (Instance != null) {
				Debug.LogError("Hey you instanciated a singleton twice! The fuck dude?!");
			}
			Instance = this;

			if (audioSources != null) {
				audioSources.Clear();
			}
			audioSources = new Dictionary<int, AudioModel>();
    }
		
		#endregion
		
		#region Unity Methods
		
		void Start() {
			LanmeRo.Network.WSManagerScript.Instance.OnPhoneShouldPlaySound += this.Play;
		}

		/// <summary>
		/// Dictionary.Add throws if soundId is already registered, so each id can be added only
		/// once per registry.
		/// </summary>
		public void AddSource (int soundId, AudioModel audioModel) {
			audioSources.Add(soundId, audioModel);
		}

		void OnDestroy() {
			//Remove EventListener
			LanmeRo.Network.WSManagerScript.Instance.OnPhoneShouldPlaySound -= this.Play;

		}
		#endregion
	}
}
