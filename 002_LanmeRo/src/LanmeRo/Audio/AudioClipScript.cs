/*
 * Sets up one sound on its GameObject at start: it adds and configures an AudioSource routed to
 * the mixer group named after its bus, then registers it with the shared manager under soundID so
 * Play can trigger it.
 */
namespace LanmeRo.Audio {
	using UnityEngine;
	using UnityEngine.Audio;
	using System.Collections.Generic;

	public class AudioClipScript : MonoBehaviour {
		AudioSource m_source;
		public int soundID;
		public bool isRandom;
		public bool vibrate = true;
		public AudioManagerScript.PlayMode playMode;
		[Range(-80f, 0f)]
		public int volume;
		public AudioManagerScript.AudioBUSEnum audioBus;
		
		public List<AudioClip> audioClipList;

		void Start() {
			CreateAudioSource();

			AudioModel model = new AudioModel (m_source, audioClipList, vibrate, playMode);

			AudioManagerScript.Instance.AddSource(soundID, model);
		}


		void CreateAudioSource() {
			//Create the source
			m_source = gameObject.AddComponent<AudioSource>();
			// Maps the slider's -80..0 range linearly onto 0..1: -80 gives 0, -40 gives 0.5 and 0
			// gives 1.
			m_source.volume = (80 + volume) / 80f;
			int index = 0;
			if (isRandom) {
				index = Random.Range(0, audioClipList.Count);
			}
			m_source.clip = audioClipList[index];
			m_source.outputAudioMixerGroup = AudioManagerScript.Instance.JdAudioMixer.FindMatchingGroups (audioBus.ToString())[0];
			m_source.pitch = 1;
			m_source.priority = 128;
			m_source.playOnAwake = false;

		}
	}
}
