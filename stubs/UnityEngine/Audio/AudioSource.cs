// Stand-in for UnityEngine.AudioSource (not the real engine): plays nothing, but is playing for the clip's length; can print each clip that starts.
using System;
using System.Globalization;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        // Host switch: when true, each clip that starts prints "[sound] <object>: <clip> vol <volume>".
        public static bool PrintSounds;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float time;
        bool _playing, _paused, _awoken;

        public bool isPlaying { get { return _playing && !_paused; } }

        public void Play()
        {
            _awoken = true;
            time = 0f;
            _paused = false;
            _playing = clip != null;
            if (_playing) Print(clip, volume);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) Print(clip, volume * volumeScale);
        }

        public void Stop() { _playing = false; _paused = false; time = 0f; }
        public void Pause() { _paused = true; }
        public void UnPause() { _paused = false; }

        void Print(AudioClip c, float v)
        {
            if (PrintSounds) Console.WriteLine("[sound] " + gameObject.name + ": " + c.name + " vol " + v.ToString("0.###", CultureInfo.InvariantCulture));
        }

        internal override void EngineUpdate()
        {
            if (!_awoken) { _awoken = true; if (playOnAwake && clip != null) Play(); }
            if (!isPlaying || AudioListener.pause) return;
            time += Time.deltaTime * Math.Abs(pitch);
            if (time < clip.length) return;
            if (loop && clip.length > 0f) time %= clip.length;
            else Stop();
        }
    }
}
