// Stand-in for UnityEngine.ParticleSystem (not the real engine): emits nothing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public void Play() { }
    }
}
