// Stand-in for the video renderer component (VideoPlayer): plain stand-in that plays a blank clip of fixed size and length.
using System;
using UnityEngine;

public class VideoPlayer : MonoBehaviour
{
    private const int Width = 320;
    private const int Height = 180;
    private const float Duration = 2f;

    public event Action<int, int, float> OnLoadedMetadata;
    public event Action OnBufferingStarted;
    public event Action OnBufferingStopped;
    public event Action<float> OnPositionUpdate;
    public event Action OnPlaybackFinished;
    public event Action OnError;

    private bool _loading;
    private bool _playing;
    private float _position;

    // The same texture for the whole life of the player, so it can be shown before playback starts.
    public Texture2D texture { get; private set; }

    private void Awake() { texture = new Texture2D(Width, Height); }

    // Buffering starts now; the clip's metadata come at the next update, and buffering stops. A clip needs a uri.
    public void Initialize(string uri)
    {
        _position = 0f;
        _playing = false;
        if (string.IsNullOrEmpty(uri))
        {
            OnError?.Invoke();
            return;
        }
        _loading = true;
        Debug.Log("VideoPlayer: " + uri + " (" + Width + "x" + Height + ", " + Duration + " s)");
        OnBufferingStarted?.Invoke();
    }

    public void Play() { _playing = true; }

    public void Pause() { _playing = false; }

    public void Seek(float position) { _position = Math.Clamp(position, 0f, Duration); }

    public void Shutdown()
    {
        _loading = false;
        _playing = false;
        _position = 0f;
    }

    // While playing, the position advances with the frame time until the clip ends.
    private void Update()
    {
        if (_loading)
        {
            _loading = false;
            OnLoadedMetadata?.Invoke(Width, Height, Duration);
            OnBufferingStopped?.Invoke();
            return;
        }
        if (!_playing)
            return;
        _position = Math.Min(_position + Time.deltaTime, Duration);
        OnPositionUpdate?.Invoke(_position);
        if (_position >= Duration)
        {
            _playing = false;
            Debug.Log("VideoPlayer: playback finished");
            OnPlaybackFinished?.Invoke();
        }
    }
}
