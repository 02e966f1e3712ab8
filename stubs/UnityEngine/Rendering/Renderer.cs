// Stand-in for UnityEngine.Renderer (not the real engine): materials (per-renderer copies on first access, as Unity makes them), bounds from the mesh, sorting order.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        Material[] _materials = new Material[0];

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = (Material[])value.Clone(); }
        }

        public Material material
        {
            get { Instance(0); return sharedMaterial; }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < _materials.Length; i++) Instance(i); return sharedMaterials; }
            set { sharedMaterials = value; }
        }

        void Instance(int i)
        {
            if (i >= _materials.Length || _materials[i] == null || _materials[i]._owner == this) return;
            _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
            _materials[i]._owner = this;
        }

        internal virtual Mesh BoundsMesh()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            return f == null ? null : f.sharedMesh;
        }

        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh();
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 lo = m.bounds.min, hi = m.bounds.max;
                Bounds b = new Bounds(transform.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
