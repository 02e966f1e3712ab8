// Stand-in for UnityEngine.AudioClip (not the real engine): a blank clip with a name and a length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        int _samples, _channels, _frequency;

        public float length { get { return _frequency > 0 ? (float)_samples / _frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _samples = lengthSamples, _channels = channels, _frequency = frequency };
        }
    }
}
