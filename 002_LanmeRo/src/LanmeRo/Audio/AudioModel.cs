namespace LanmeRo.Audio {
	using UnityEngine;
	using System.Collections.Generic;

	/// <summary>
	/// The clips of one sound id and the state AudioManagerScript keeps to pick among them.
	/// </summary>
	public class AudioModel {
		public AudioSource _source;
		public List<AudioClip> _clips;
		public bool _vibrate;
		public AudioManagerScript.PlayMode _playMode;

		// Shuffle: the clips not played yet in this round.
		public List<AudioClip> _clipsShuffle = new List<AudioClip>();
		// Sequence: index of the next clip.
		public int _clipIndex;

		public AudioModel(AudioSource source, List<AudioClip> clips, bool vibrate, AudioManagerScript.PlayMode playMode) {
			_source = source;
			_clips = clips;
			_vibrate = vibrate;
			_playMode = playMode;
		}
	}
}
