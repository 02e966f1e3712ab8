/*
 * A dropping that registers with the world and starts at 10% of its scale. While it falls, it
 * stretches along z toward 4× its initial depth. Once its positioner reports ground, it points
 * forward up and becomes fixed. It then eases toward a target scale set by _Enagy, clamping its
 * mesh vertices inside the field, and finally makes its positioner kinematic.
 */
using UnityEngine;

public class UnkoController : MonoBehaviour {

    private js5World _world;
    
    public bool _Fixed = false;

    public float _Enagy;
    public float _UpperEnagy;

    public float _CurrentSize = 0.1f;

    public float _UpperCurrent = 1f;

    private Vector3 _InitScale;
    private Quaternion _InitRotation;
    private js5ObjectPositioner _MyPositioner;

    private MeshFilter _MeshFilter;
    private Vector3[] _Vertices;

    private Vector3 _RepaireRotation;
    private Vector3 _TargetScale;


    // Use this for initialization
    void Start () {

        // A zero energy means none was set, so it gets a random value from 0.5 to 1.5.
        if (_Enagy == 0)
        {
            _Enagy = Random.Range(0.5f, 1.5f);
        }

        _world = GameObject.Find("GameWorld").GetComponent<js5World>();

        _MyPositioner = GetComponent<js5ObjectPositioner>();

        _MyPositioner.ObjectType = js5World.JSObjectType.unko;

        _InitScale = _MyPositioner.Transform.localScale;
        _InitRotation = _MyPositioner.Transform.localRotation;

        _MyPositioner.Transform.localScale
            = new Vector3(_InitScale.x * 0.1f, _InitScale.y * 0.1f, _InitScale.z * 0.1f);

        // x and y scale with the energy. Above 1, z uses 2 − energy, so 1.3 gives a z of 0.7×,
        // making big pieces flatter. At 1 or below, z uses the energy too, so 0.8 gives 0.8× on
        // all axes.
        _TargetScale.x = _InitScale.x * _Enagy;
        _TargetScale.y = _InitScale.y * _Enagy;

        if (_Enagy > 1f)
        {
            _TargetScale.z = _InitScale.z * (2f - _Enagy);
        }

        if(_Enagy <= 1f)
        {
            _TargetScale.z = _InitScale.z * _Enagy;
        }

        _MeshFilter = GetComponent<MeshFilter>();

        _world.AddUnkoObject(this.gameObject);
    }

    /// <summary>
    /// The vertices are copied once and the cached array is edited each call. Each vertex goes to
    /// world space, is clamped to 0.01 inside the field rect on x and z (the rect's y holds world
    /// z), and goes back to local space. MeshFilter.mesh gives this object its own mesh instance.
    /// </summary>
    private void AddMeshTransform()
    {
        if(_Vertices == null)
        {
            _Vertices = _MeshFilter.mesh.vertices;
        }

        js5World.GameField field = _world.GetField(_MyPositioner.Transform.position);
        Rect fieldRect = field.rect;

        for (int i = 0; i < _Vertices.Length; i++)
        {
            Vector3 wV = _MyPositioner.Transform.TransformPoint(_Vertices[i]);

            if (wV.x < fieldRect.xMin + 0.01f) wV.x = fieldRect.xMin + 0.01f;
            if (wV.x > fieldRect.xMax - 0.01f) wV.x = fieldRect.xMax - 0.01f;
            if (wV.z < fieldRect.yMin + 0.01f) wV.z = fieldRect.yMin + 0.01f;
            if (wV.z > fieldRect.yMax - 0.01f) wV.z = fieldRect.yMax - 0.01f;

            _Vertices[i] = _MyPositioner.Transform.InverseTransformPoint(wV);
        }

        _MeshFilter.mesh.vertices = _Vertices;
    }


	// Update is called once per frame
	void Update () {

        if (_Fixed == false)
        {
            if (_MyPositioner.ObjectOnGround)
            {
                // Landing fixes the object for good, and later frames skip the fall branch.
                _MyPositioner.Transform.forward = Vector3.up;
                _Fixed = true;
            }
            else
            {
                // The lerp factor is deltaTime × 2, so the stretch toward 4× depth follows frame
                // time.
                Vector3 fallScale = _MyPositioner.Transform.localScale;
                fallScale.z = _InitScale.z * 4f;

                _MyPositioner.Transform.localScale =
                Vector3.Lerp(
                    _MyPositioner.Transform.localScale,
                    fallScale,
                    Time.deltaTime * 2f
                );

            }
            return;
        }

        // Each frame closes 10% of the remaining gap. When the squared magnitudes differ by less
        // than 0.01, the scale snaps to the target, so this comparison finally reports equal and
        // the mesh stops being reclamped.
        if(_MyPositioner.Transform.localScale != _TargetScale)
        {
            _MyPositioner.Transform.forward = Vector3.up;

            _MyPositioner.Transform.localScale =
                Vector3.Lerp(
                    _MyPositioner.Transform.localScale,
                    _TargetScale,
                    0.1f
                );

            if (Mathf.Abs(_MyPositioner.Transform.localScale.sqrMagnitude - _TargetScale.sqrMagnitude) < 0.01f)
            {

                _MyPositioner.Transform.localScale = _TargetScale;
            }

            AddMeshTransform();
        }
        else
        {
            // Once the target is reached, the positioner is set kinematic, and only once.
            if (!_MyPositioner.IsKinematic)
            {
                _MyPositioner.IsKinematic = true;
            }
        }
    }
}
