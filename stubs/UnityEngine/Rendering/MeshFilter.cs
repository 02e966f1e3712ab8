// Stand-in for UnityEngine.MeshFilter (not the real engine): shared mesh, and its per-filter copy on first access of mesh, as Unity does.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            get
            {
                if (sharedMesh != null && sharedMesh._owner != this) { sharedMesh = sharedMesh.Copy(); sharedMesh._owner = this; }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }
}
