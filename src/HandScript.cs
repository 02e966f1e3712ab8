using System.Collections;
using UnityEngine;

/// <summary>
/// The player's two hands. Each hand goes home (its start pose under this object) or follows its
/// move target, arriving over the time given with its state. The right hand also holds a pose, a
/// twist (spin), a finger tremble (keiren) and a stroking swing (naderi).
/// </summary>
public class HandScript : MonoBehaviour {

    public enum HandState { home, movetarget }
    public enum RHandPose { none, release, pick, nigiri, goo, naderi, dekopin01, dekopin02, dekopin03, spin }

    [SerializeField]
    Transform _RightHand;
    [SerializeField]
    Transform _LeftHand;
    [SerializeField]
    js5HangTargetMover _Mover;
    [SerializeField]
    RHandPose _RHandPose;
    // The finger snap of the flick comes this long after the dekopin03 pose.
    [SerializeField]
    float _SnapTime = 0.1f;
    [SerializeField]
    float _KeirenWidth = 0.003f;
    [SerializeField]
    float _NaderiWidth = 0.03f;
    [SerializeField]
    float _NaderiSpeed = 8f;

    private class Hand
    {
        public Transform t;
        public HandState state;
        public float time;
        public float elapsed;
        public GameObject target;
        public Vector3 homePos;
        public Quaternion homeRot;
        public Vector3 pos;
        public Quaternion rot;
    }
    private Hand _R;
    private Hand _L;

    private float _Spin;
    private float _SpinFrom;
    private float _SpinTo;
    private float _SpinTime;
    private float _SpinElapsed;
    private bool _Keiren;
    private bool _Naderi;
    private float _NaderiStart;

    void Start()
    {
        _R = NewHand(_RightHand);
        _L = NewHand(_LeftHand);
    }

    private Hand NewHand(Transform t)
    {
        Hand h = new Hand();
        h.t = t;
        h.homePos = transform.InverseTransformPoint(t.position);
        h.homeRot = Quaternion.Inverse(transform.rotation) * t.rotation;
        h.pos = t.position;
        h.rot = t.rotation;
        return h;
    }

    void Update()
    {
        MoveHand(_L);
        MoveHand(_R);

        if (_SpinElapsed < _SpinTime)
        {
            _SpinElapsed += Time.deltaTime;
            _Spin = Mathf.Lerp(_SpinFrom, _SpinTo, _SpinElapsed / _SpinTime);
        }
        Vector3 offset = Vector3.zero;
        if (_Keiren)
        {
            offset += transform.up * Mathf.Sin(Time.time * 90f) * _KeirenWidth;
        }
        offset += transform.right * GetNaderiDir() * _NaderiWidth;
        _R.t.position = _R.pos + offset;
        _R.t.rotation = _R.rot * Quaternion.AngleAxis(_Spin, Vector3.forward);
        _L.t.position = _L.pos;
        _L.t.rotation = _L.rot;
    }

    /// <summary>
    /// Moves the hand the share of its remaining way that this frame takes of its remaining time,
    /// so it arrives when the time is up (at once for 0) and then keeps with a moving goal.
    /// </summary>
    private void MoveHand(Hand h)
    {
        Vector3 goalPos;
        Quaternion goalRot;
        if (h.state == HandState.home)
        {
            goalPos = transform.TransformPoint(h.homePos);
            goalRot = transform.rotation * h.homeRot;
        }
        else if (h.target != null)
        {
            goalPos = h.target.transform.position;
            goalRot = h.target.transform.rotation;
        }
        else
        {
            return;
        }
        float rest = h.time - h.elapsed;
        h.elapsed += Time.deltaTime;
        float k = rest <= Time.deltaTime ? 1f : Time.deltaTime / rest;
        h.pos = Vector3.Lerp(h.pos, goalPos, k);
        h.rot = Quaternion.Slerp(h.rot, goalRot, k);
    }

    public void SetRightHandState(HandState state, float time)
    {
        SetState(_R, state, time);
    }

    public void SetLeftHandState(HandState state, float time)
    {
        SetState(_L, state, time);
    }

    private void SetState(Hand h, HandState state, float time)
    {
        h.state = state;
        h.time = time;
        h.elapsed = 0f;
    }

    public void SetRightHandMoveTarget(GameObject target)
    {
        _R.target = target;
    }

    public void SetLeftHandMoveTarget(GameObject target)
    {
        _L.target = target;
    }

    public void SetRightHandPose(RHandPose pose)
    {
        _RHandPose = pose;
        if (pose == RHandPose.dekopin03)
        {
            StartCoroutine(cxSnap());
        }
    }

    private IEnumerator cxSnap()
    {
        yield return new WaitForSeconds(_SnapTime);
        _Mover.FireDekopin();
    }

    /// <summary>
    /// The direction the player faces, for the flick.
    /// </summary>
    public Vector3 GetForward()
    {
        return transform.forward;
    }

    /// <summary>
    /// The stroke's swing from -1 to 1 while stroking, 0 otherwise.
    /// </summary>
    public float GetNaderiDir()
    {
        if (!_Naderi)
        {
            return 0f;
        }
        return Mathf.Sin((Time.time - _NaderiStart) * _NaderiSpeed);
    }

    public void ResetSpin()
    {
        _Spin = _SpinFrom = _SpinTo = 0f;
        _SpinTime = _SpinElapsed = 0f;
    }

    public void SetAddSpin(float from, float to, float time)
    {
        _Spin = _SpinFrom = from;
        _SpinTo = to;
        _SpinTime = time;
        _SpinElapsed = 0f;
    }

    public void StartKeiren()
    {
        _Keiren = true;
    }

    public void StopKeiren()
    {
        _Keiren = false;
    }

    public void StartNaderi()
    {
        _Naderi = true;
        _NaderiStart = Time.time;
    }

    public void StopNaderi()
    {
        _Naderi = false;
    }
}
