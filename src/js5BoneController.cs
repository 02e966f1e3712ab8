using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Timed rotations of the rig's bones by name, laid over the animation in LateUpdate (set its
/// execution order after js5Ghost, whose LateUpdate copies the ragdoll pose onto the rig).
/// A rotation blends from the bone's present pose to its target over the given seconds and then
/// holds it until ReturnToRotation hands the bone back to the animation. A new call on a bone
/// replaces the running one. refBone is the frame the rotation is given in: the target of
/// RotateBoneLocal is the bone's rest pose relative to refBone turned by the Euler angles about
/// the bone's own axes; RotateBoneWorld turns that rest pose from refBone's facing toward the
/// target.
/// </summary>
public class js5BoneController : MonoBehaviour
{
	enum Mode { local, world, back }

	class BoneRotation
	{
		public Mode			mode;
		public Transform	tr;
		public Transform	refTr;
		public Vector3		euler;
		public GameObject	target;
		public bool			limit;
		public Quaternion	from;		//開始時のlocalRotation
		public float		startTime;
		public float		seconds;
		public UnityAction	done;
		public Quaternion	anim;		//アニメーションの姿勢
		public Quaternion	written;	//最後に書いたlocalRotation
	}

	js5Root									_root;
	Dictionary<string, BoneRotation>		_Rotations = new Dictionary<string, BoneRotation>();
	Dictionary<Transform, Quaternion>		_RestRotation = new Dictionary<Transform, Quaternion>();	//rootから見た初期姿勢

	void Awake()
	{
		_root = GetComponent<js5Root>();
		foreach (Transform t in GetComponentsInChildren<Transform>(true)) {
			_RestRotation[t] = Quaternion.Inverse(transform.rotation) * t.rotation;
		}
	}

	public void RotateBoneLocal(string bone, Vector3 euler, float seconds, string refBone, UnityAction done = null)
	{
		BoneRotation r = Begin(bone, Mode.local, seconds, refBone, done);
		if (r != null) { r.euler = euler; }
	}

	public void RotateBoneWorld(string bone, GameObject target, float seconds, string refBone, bool limit, UnityAction done = null)
	{
		BoneRotation r = Begin(bone, Mode.world, seconds, refBone, done);
		if (r != null) { r.target = target; r.limit = limit; }
	}

	public void ReturnToRotation(string bone, float seconds, string refBone)
	{
		if (!_Rotations.ContainsKey(bone)) { return; }
		Begin(bone, Mode.back, seconds, refBone, null);
	}

	/// <summary>
	/// Drops the bone's rotation at once and gives the bone its animation pose back.
	/// </summary>
	public void DequeRotate(string bone)
	{
		BoneRotation r;
		if (!_Rotations.TryGetValue(bone, out r)) { return; }
		_Rotations.Remove(bone);
		_root._Bone.RotateLocal(bone, r.anim);
	}

	BoneRotation Begin(string bone, Mode mode, float seconds, string refBone, UnityAction done)
	{
		js5Bone.JSBonePart part = _root._Bone.GetBone(bone);
		if (part.go == null) { return null; }
		BoneRotation old;
		BoneRotation r = new BoneRotation();
		if (_Rotations.TryGetValue(bone, out old)) {
			r.anim		= old.anim;
			r.written	= old.written;
			r.from		= old.written;
		} else {
			r.anim = r.written = r.from = part.tr.localRotation;
		}
		r.mode		= mode;
		r.tr		= part.tr;
		r.refTr		= _root._Bone.GetBone(refBone).tr;
		r.startTime	= Time.time;
		r.seconds	= seconds;
		r.done		= done;
		_Rotations[bone] = r;
		return r;
	}

	void LateUpdate()
	{
		foreach (string bone in new List<string>(_Rotations.Keys)) {
			BoneRotation r = _Rotations[bone];
			// The animation wrote the bone this frame unless it still holds what was written last.
			if (r.tr.localRotation != r.written) { r.anim = r.tr.localRotation; }

			float t = r.seconds > 0f ? Mathf.Clamp01((Time.time - r.startTime) / r.seconds) : 1f;
			Quaternion q = Quaternion.Slerp(r.from, Target(r, bone), t);
			_root._Bone.RotateLocal(bone, q);
			r.written = r.tr.localRotation;

			if (t < 1f) { continue; }
			if (r.mode == Mode.back) {
				_Rotations.Remove(bone);
			} else if (r.done != null) {
				UnityAction done = r.done;
				r.done = null;
				done();
			}
		}
	}

	/// <summary>
	/// The target localRotation of the bone this frame.
	/// </summary>
	Quaternion Target(BoneRotation r, string bone)
	{
		if (r.mode == Mode.back || (r.mode == Mode.world && !r.target)) { return r.anim; }

		Transform refTr = r.refTr;
		Quaternion rest = refTr.rotation * Quaternion.Inverse(_RestRotation[refTr]) * _RestRotation[r.tr];
		Quaternion world;
		if (r.mode == Mode.local) {
			world = rest * Quaternion.Euler(r.euler);
		} else {
			Vector3 facing = refTr.rotation * (Quaternion.Inverse(_RestRotation[refTr]) * Vector3.forward);
			world = Quaternion.FromToRotation(facing, r.target.transform.position - r.tr.position) * rest;
		}
		Quaternion local = Quaternion.Inverse(r.tr.parent.rotation) * world;
		if (r.limit) {
			local = Quaternion.Euler(_root._Bone.GetBoneConstrain(bone, local.eulerAngles));
		}
		return local;
	}
}
