using UnityEngine;

/// <summary>
/// Arrow cursor over the pointed creature or object. It keeps above its target each frame and
/// hides while the target is null.
/// </summary>
public class ArrowCursor : MonoBehaviour {

    public GameObject _TargetObject;

    [SerializeField]
    Vector3 _Offset = new Vector3(0f, 0.3f, 0f);

    void LateUpdate()
    {
        if (_TargetObject == null)
        {
            CursorRenderer(false);
            return;
        }
        transform.position = _TargetObject.transform.position + _Offset;
    }

    public void CursorRenderer(bool visible)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = visible;
        }
    }
}
