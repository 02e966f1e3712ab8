// Stand-in for UnityEngine.Mesh (not the real engine): vertices, triangles, bounds and blend shape names as data.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        int[] _triangles = new int[0];
        List<string> _blendShapes = new List<string>();
        internal MeshFilter _owner;

        public Bounds bounds;

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])value.Clone(); } }

        public int blendShapeCount { get { return _blendShapes.Count; } }
        public string GetBlendShapeName(int shapeIndex) { return _blendShapes[shapeIndex]; }
        public int GetBlendShapeIndex(string blendShapeName) { return _blendShapes.IndexOf(blendShapeName); }

        // Only the shape's name is kept; the frame's weight and deltas are not used by anything.
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (!_blendShapes.Contains(shapeName)) _blendShapes.Add(shapeName);
        }

        internal Mesh Copy()
        {
            return new Mesh { name = name + " Instance", _vertices = _vertices, _triangles = _triangles, _blendShapes = new List<string>(_blendShapes), bounds = bounds };
        }
    }
}
