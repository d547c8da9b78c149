// Stand-in for the Unity engine API (UnityEngine.AudioSource, AudioClip, Audio.AudioMixer, AudioMixerGroup): a plain device that logs what it plays.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public bool playOnAwake { get; set; } = true;
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public void Play()
        {
            Debug.Log("[AudioSource] play " + (clip != null ? clip.name : "nothing"));
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    // Every path names one group of that name.
    public class AudioMixer : Object
    {
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return new[] { new AudioMixerGroup { name = subPath } };
        }
    }
}
