// Stand-in for UnityEngine.Camera (not the real engine): view settings as data; main is the first enabled camera on an active object tagged MainCamera.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public int cullingMask = -1;

        public static Camera main
        {
            get
            {
                foreach (Camera c in EngineLoop.Components<Camera>())
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
    }
}
