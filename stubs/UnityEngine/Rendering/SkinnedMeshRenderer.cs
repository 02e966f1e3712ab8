// Stand-in for UnityEngine.SkinnedMeshRenderer (not the real engine): mesh, blend shape weights by index and skinning settings as data.
using System.Collections.Generic;

namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public SkinQuality quality;
        public bool skinnedMotionVectors = true;
        List<float> _weights = new List<float>();

        public float GetBlendShapeWeight(int index) { return index < _weights.Count ? _weights[index] : 0f; }

        public void SetBlendShapeWeight(int index, float value)
        {
            while (_weights.Count <= index) _weights.Add(0f);
            _weights[index] = value;
        }

        internal override Mesh BoundsMesh() { return sharedMesh; }
    }
}
