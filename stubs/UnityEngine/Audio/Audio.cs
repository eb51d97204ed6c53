// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (Unity engine): nothing is heard; a source
// records what it plays (AudioSource.History) and counts as playing until its clip's length has passed (a looping
// source, or a clip of length 0 that loops, plays until Stop). playOnAwake plays the clip when the source is enabled.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip() { }

        public AudioClip(string name, float length) { this.name = name; _length = length; }

        float _length;
        public float length { get { return _length; } }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        public struct PlayRecord
        {
            public AudioSource source;
            public AudioClip clip;
            public bool oneShot;
            public float volume;
            public float time;
        }

        // Every Play / PlayOneShot since the last Clear.
        public static readonly List<PlayRecord> History = new List<PlayRecord>();

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float time;

        [System.NonSerialized] bool _playing, _paused;

        void OnEnable() { if (playOnAwake && clip != null) Play(); }

        public bool isPlaying { get { return _playing && !_paused; } }

        public void Play()
        {
            _playing = true; _paused = false; time = 0f;
            History.Add(new PlayRecord { source = this, clip = clip, volume = volume, time = Time.time });
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            History.Add(new PlayRecord { source = this, clip = clip, oneShot = true, volume = volume * volumeScale, time = Time.time });
        }

        public void Stop() { _playing = false; _paused = false; time = 0f; }

        public void Pause() { _paused = true; }

        public void UnPause() { _paused = false; }

        protected internal override void EngineUpdate()
        {
            if (!_playing || _paused || AudioListener.pause) return;
            time += Time.deltaTime * Mathf.Abs(pitch);
            float len = clip != null ? clip.length : 0f;
            if (len > 0f && time >= len) { if (loop) time %= len; else Stop(); }
            else if (len <= 0f && !loop) Stop();
        }
    }
}
