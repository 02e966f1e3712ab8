// Stand-in for UnityEngine.ParticleSystem (not the real engine): emits nothing, keeps whether it plays.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool _playing;

        public bool isPlaying { get { return _playing; } }
        public void Play() { _playing = true; }
        public void Stop() { _playing = false; }
    }
}
