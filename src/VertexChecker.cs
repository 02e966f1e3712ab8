/*
 * Logs, once at start, the mesh and render settings of the SkinnedMeshRenderer on this object and
 * the current quality settings.
 */
using UnityEngine;

public class VertexChecker : MonoBehaviour
{
  void Start()
  {
    SkinnedMeshRenderer skinnerMeshRenderer = GetComponent<SkinnedMeshRenderer>();
    // The logged count is the length of the triangle index array, three entries per triangle.
    Debug.Log("[VertexChecker](" + gameObject.name + ") " +
      "Vertex num=" + skinnerMeshRenderer.sharedMesh.triangles.Length);
    Debug.Log("[VertexChecker](" + gameObject.name + ") " +
      "Quality=" + skinnerMeshRenderer.quality);
    Debug.Log("[VertexChecker](" + gameObject.name + ") " +
      "MotionVectors=" + skinnerMeshRenderer.skinnedMotionVectors);
    Debug.Log("[VertexChecker](" + gameObject.name + ") " +
      "SortingOrder=" + skinnerMeshRenderer.sortingOrder);
      Debug.Log("[VertexChecker](PlayerSettings) " + "BlendWeights=" + QualitySettings.blendWeights);
    Debug.Log("[VertexChecker](PlayerSettings) " + "QualityLevel=" + QualitySettings.GetQualityLevel());
  }
}
