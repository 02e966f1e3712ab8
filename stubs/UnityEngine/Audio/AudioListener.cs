// Stand-in for UnityEngine.AudioListener (not the real engine): holds the global volume and pause.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }
}
