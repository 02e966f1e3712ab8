/*
 * Poses a character's face: eye and mouth morph weights, teeth, tongue and ear bones, a fading
 * hoho part, tear textures and face material blend values. Start caches bones, rest rotations and
 * renderers through the js5Root on the same object, so setters that reach _root or _Mesh need
 * Start to have run first. Teeth, tongue, ear and mouth setters only store targets, which
 * LateUpdate eases toward or pushes to the mesh. The other setters change the model at once,
 * except HohoAka, which fades in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class js5Emotion : MonoBehaviour {
	private js5Root _root;

	public EyeType _Type;
	/// <summary>
	/// MouseUpdate sends these to the morph component times 100, so 1 becomes 100. Being public,
	/// they can also be set directly and are picked up the next LateUpdate.
	/// </summary>
	public float _UpOpen;
	public float _DnOpen;
	public float _UpClose;
	public float _DnClose;
	/// <summary>
	/// Each member's integer value is its row in targetValue, so the order here must match the row
	/// order there.
	/// </summary>
	public enum EyeType
	{
		普通, ニコ, 閉じ, 怒り, オドロキ, 悲しみ, 痛み, ウィンク左, ウィンク右, グフフ, 半閉じ
	};

	/// <summary>
	/// InitEars, InitTongue and InitTeeth take each bone's local rotation at this moment as its
	/// rest pose, so every later pose builds on whatever rotation the bones hold when Start runs.
	/// </summary>
	void Start() {
		_root = GetComponent<js5Root> ();

		InitEars ();
		InitTongue ();
		InitTeeth ();
		InitNamida ();
		InitHohoAka ();
		InitMouse ();
	}

	/// <summary>
	/// These are the columns of targetValue, whose rows are indexed by (int)EyeType; SetEyeType
	/// scales each 0–1 entry to 0–100.
	/// </summary>
	private string[] _EyeMorphNames = new string[] { "eye_Close.L", "eye_Close.R", "eye_Wink.L", "eye_Wink.R", "eye_Angry", "eye_Sad", "eye_Afraid", "eye_Pain" };
	// 普通・ニコ・閉じ・怒り・オドロキ・悲しみ・痛み・ウィンク左・ウィンク右・グフフ・半閉じ
	private float[,] targetValue = new float[,]{
		{ 0f, 0f, 0f, 0f, 0f, 0f, 0f, 0f },
		{ 0f, 0f, 1f, 1f, 0f, 0f, 0f, 0f },
		{ 1f, 1f, 0f, 0f, 0f, 0f, 0f, 0f },
		{ 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f },
		{ 0f, 0f, 0f, 0f, 0f, 0f, 1f, 0f },
		{ 0f, 0f, 0f, 0f, 0f, 1f, 0f, 0f },
		{ 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f },
		{ 0f, 0f, 1f, 0f, 0f, 0f, 0f, 0f },
		{ 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f },
		{ 0f, 0f, 0.5f, 0.5f, 0f, 0f, 0f, 0f },
		{ 0.3f, 0.3f, 0f, 0f, 0f, 0f, 0f, 0f }
	};

	/// <summary>
	/// Passes 100 to MabatakiMax for 普通, 90 for 怒り and 悲しみ, 50 for グフフ and 0 for the rest. It then
	/// writes all eight eye weights as entry × 100 × targetBias, so the previous type's weights are
	/// replaced at once, with no easing. Example: 半閉じ with bias 0.5 gives both eye_Close weights
	/// 0.3 × 100 × 0.5 = 15 and every other eye morph 0.
	/// </summary>
	public void SetEyeType(EyeType type, float targetBias = 1f) {
		if (type == EyeType.普通) {
			_root._Live.MabatakiMax(100f);
		}
		else if (type == EyeType.怒り || type == EyeType.悲しみ) {
			_root._Live.MabatakiMax(90f);
		}
		else if (type == EyeType.グフフ) {
			_root._Live.MabatakiMax(50f);
		}
		else {
			_root._Live.MabatakiMax(0f);
		}
			
		for (int a = 0; a < _EyeMorphNames.Length; a++) {
			_root._Morph.SetMorphTarget("body", _EyeMorphNames[a], targetValue[(int)type, a] * 100f * targetBias);
		}
	}

	private string[] _MouseMorphNames = new string[] { "mo_up_Open", "mo_up_Close", "mo_dn_Open", "mo_dn_Close" };
	private void InitMouse() {
		// -1 differs from the default 0 weights, so the first MouseUpdate sends all four.
		_UpOpenSave = _DnOpenSave = _UpCloseSave = _DnCloseSave = -1f;
	}

	/// <summary>
	/// Stores the weights unclamped; the argument order (upOpen, upClose, dnOpen, dnClose) differs
	/// from the field order. MouseUpdate applies them in the next LateUpdate.
	/// </summary>
	public void SetMouse(float upOpen, float upClose, float dnOpen, float dnClose = 1f) {
		_UpOpen = upOpen;
		_UpClose = upClose;
		_DnOpen = dnOpen;
		_DnClose = dnClose;
	}
	private float _UpOpenSave, _DnOpenSave, _UpCloseSave, _DnCloseSave;
	/// <summary>
	/// Sends a weight only when it differs from the last one sent, so a steady mouth makes no morph
	/// calls.
	/// </summary>
	private void MouseUpdate() {
		if (_UpOpenSave != _UpOpen) {
			_root._Morph.SetMorphTarget("body", _MouseMorphNames[0], _UpOpen * 100f);
			_UpOpenSave = _UpOpen;
		}

		if (_UpCloseSave != _UpClose) {
			_root._Morph.SetMorphTarget("body", _MouseMorphNames[1], _UpClose * 100f);
			_UpCloseSave = _UpClose;
		}

		if (_DnOpenSave != _DnOpen) {
			_root._Morph.SetMorphTarget("body", _MouseMorphNames[2], _DnOpen * 100f);
			_DnOpenSave = _DnOpen;
		}

		if (_DnCloseSave != _DnClose) {
			_root._Morph.SetMorphTarget("body", _MouseMorphNames[3], _DnClose * 100f);
			_DnCloseSave = _DnClose;
		}
	}

	private SkinnedMeshRenderer _HohoMesh;
	private bool _HohoAka = false;
	private float _OffAlpha = 0f;
	private float _OnAlpha = 0.5f;

	/// <summary>
	/// The part starts hidden, matching _HohoAka = false, and its renderer is cached for the fade.
	/// </summary>
	private void InitHohoAka() {
		js5Parts.ModelObject mo;
		_root._Parts.GetModelObject ("hoho", out mo);

		_HohoMesh = mo.go.GetComponent<SkinnedMeshRenderer> ();
		_root._Parts.SetActive ("hoho", false);
	}

	public void HohoAka(bool sw) {
		StartCoroutine (cxHohoAka (sw));
	}

	/// <summary>
	/// This fade position is shared by all cxHohoAka runs. Each run resets it to 0 or 1 before its
	/// loop, so reversing mid-fade restarts from the far end, not from the alpha on screen. At 60
	/// fps each frame moves it by about 0.05.
	/// </summary>
	private float _tValue = 0f;
	/// <summary>
	/// Fades the cheek blush alpha over about a third of a second (rate 3 per second). A repeated
	/// request for the current state returns at once. _HohoAka takes the request at once, so a
	/// request during a fade is seen, and the older fade stops when the flag turns.
	/// </summary>
	IEnumerator cxHohoAka(bool sw) {
		if (_HohoAka == sw) {
			yield break;
		}
		_HohoAka = sw;

		Color col = _HohoMesh.material.GetColor ("_Color");

		if (sw) {
			_root._Parts.SetActive ("hoho", true);
			_tValue = 0f;
			while (_tValue < 1f && _HohoAka) {
				_tValue = Mathf.Clamp01 (_tValue + Time.deltaTime * 3f);
				col.a = Mathf.Lerp (_OffAlpha, _OnAlpha, _tValue);
				_HohoMesh.material.SetColor ("_Color", col);
				yield return null;
			}
		}

		if (!sw) {
			_tValue = 1f;
			while (_tValue > 0f && !_HohoAka) {
				_tValue = Mathf.Clamp01 (_tValue - Time.deltaTime * 3f);
				col.a = Mathf.Lerp (_OffAlpha, _OnAlpha, _tValue);
				_HohoMesh.material.SetColor ("_Color", col);
				yield return null;
			}
			// Skipped if an on request came during the fade, since that run keeps the part shown.
			if (!_HohoAka) { _root._Parts.SetActive ("hoho", false); }
		}
	}

	/// <summary>
	/// Sets four blend floats on the first tex_face2 material of _Mesh, passing the values through
	/// unclamped. The array is assigned back because Renderer.materials returns a copy of the
	/// array.
	/// </summary>
	public void FaceAza(float eyeDL, float eyeDR, float cheekDL, float cheekDR) {
		Material[] mats = _Mesh.materials;
		for (int a = 0; a < mats.Length; a++) {
			if (mats[a].name.StartsWith ("tex_face2")) {
				mats [a].SetFloat ("_Blend02", eyeDL);
				mats [a].SetFloat ("_Blend03", eyeDR);
				mats [a].SetFloat ("_Blend04", cheekDL);
				mats [a].SetFloat ("_Blend05", cheekDR);
				break;
			}
		}
		_Mesh.materials = mats;
	}

	/// <summary>
	/// Nothing in this class clears this flag, so the material swap happens at most once.
	/// </summary>
	private bool _DeathEye = false;
	[SerializeField] private Material _LeftDeathEye;
	[SerializeField] private Material _RightDeathEye;
	[SerializeField] private GameObject _MyEye;
	/// <summary>
	/// Slot 0's name decides the layout: if it starts with lefteye_nh, the left material goes to
	/// slot 0, otherwise to slot 1. Needs at least two materials on _MyEye's renderer.
	/// </summary>
	public void SetDeathEye() {
		if (_DeathEye) {
			return;
		}

		SkinnedMeshRenderer smr = _MyEye.GetComponent<SkinnedMeshRenderer> ();
		Material[] mats = smr.materials;

		if (mats[0].name.StartsWith("lefteye_nh")) {
			mats [0] = _LeftDeathEye;
			mats [1] = _RightDeathEye;
		} else {
			mats [1] = _LeftDeathEye;
			mats [0] = _RightDeathEye;
		}
		smr.materials = mats;
		_DeathEye = true;
	}
	 

	// 涙
	[SerializeField] private Texture _NamidaTex;
	[SerializeField] private Texture _MajiNamidaTex;
	/// <summary>
	/// This is the child renderer named body that holds a tex_face2 material. FaceAza and both tear
	/// switches use it, and it stays null if no renderer matched.
	/// </summary>
	private SkinnedMeshRenderer _Mesh;
	private bool _Namida = false;
	private bool _MajiNamida = false;
	/// <summary>
	/// Stops at the first match. GetComponentsInChildren without arguments skips inactive objects,
	/// so a hidden body is not found.
	/// </summary>
	private void InitNamida() {
		SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer> ();
		for (int a = 0; a < smrs.Length; a++) {
			if (smrs[a].name == "body") {
				for (int b = 0; b < smrs[a].materials.Length; b++) {
					if (smrs [a].materials [b].name.StartsWith ("tex_face2")) {
						_Mesh = smrs [a];
						break;
					}
				}
			}
			if (_Mesh != null) {
				break;
			}
		}
	}

	/// <summary>
	/// Sets _BlendTex01 on the tex_face2 material, or clears it with null. A repeated state returns
	/// early and MajiNamida clears _Namida, so Namida(false) leaves a showing MajiNamida texture in
	/// place.
	/// </summary>
	public void Namida(bool sw) {
		if (_Namida == sw) {
			return;
		}
		_Namida = sw;
		// The two tear modes share one texture slot, so either change leaves the other off.
		_MajiNamida = false;

		Texture namida = null;
		if (_Namida) {
			namida = _NamidaTex;
		}

		Material[] mats = _Mesh.materials;
		for (int a = 0; a < mats.Length; a++) {
			if (mats[a].name.StartsWith ("tex_face2")) {
				mats [a].SetTexture ("_BlendTex01", namida);
				break;
			}
		}
		_Mesh.materials = mats;
	}

	/// <summary>
	/// Mirrors Namida; calling either one with true replaces whatever tear texture fills the shared
	/// slot.
	/// </summary>
	public void MajiNamida(bool sw) {
		if (_MajiNamida == sw) {
			return;
		}
		_MajiNamida = sw;
		_Namida = false;

		Texture namida = null;
		if (_MajiNamida) {
			namida = _MajiNamidaTex;
		}

		Material[] mats = _Mesh.materials;
		for (int a = 0; a < mats.Length; a++) {
			if (mats[a].name.StartsWith ("tex_face2")) {
				mats [a].SetTexture ("_BlendTex01", namida);
				break;
			}
		}
		_Mesh.materials = mats;
	}

	#region teethOpenClose 上下歯の開閉

	/// <summary>
	/// The open and closed poses are the rest rotation pre-rotated about X: upper -2° open and 17°
	/// closed, lower 8° open and -10° closed. Value 0 means open and 1 means closed.
	/// </summary>
	private void InitTeeth() {
		_OpenUpper = Quaternion.AngleAxis(-2f, Vector3.right) * _root._Bone.GetBone("teeth_up").tr.localRotation;
		_CloseUpper = Quaternion.AngleAxis(17f, Vector3.right) * _root._Bone.GetBone("teeth_up").tr.localRotation;

		_CloseLower= Quaternion.AngleAxis(-10f, Vector3.right) * _root._Bone.GetBone("teeth_down").tr.localRotation;
		_OpenLower = Quaternion.AngleAxis(8f, Vector3.right) * _root._Bone.GetBone("teeth_down").tr.localRotation;
	}

	private Quaternion _OpenLower;
	private Quaternion _CloseLower;
	private Quaternion _OpenUpper;
	private Quaternion _CloseUpper;
	/// <summary>
	/// The current values start at 0, so the first LateUpdate poses both rows of teeth open, not at
	/// rest.
	/// </summary>
	private float _LowerTeeth = 0f;
	private float _LowerTeethTarget = 0f;
	private float _UpperTeeth = 0f;
	private float _UpperTeethTarget = 0f;

	/// <summary>
	/// Halves each gap per frame and snaps once it is under 0.01. From 0 to 1 the value goes 0.5,
	/// 0.75, 0.875…, snapping on the seventh frame when the gap is 1/128. Speed depends on frame
	/// rate.
	/// </summary>
	private void TeethMoving() {
		_UpperTeeth = Mathf.Lerp (_UpperTeeth, _UpperTeethTarget, 0.5f);
		if (Mathf.Abs(_UpperTeeth - _UpperTeethTarget) < 0.01f) {
			_UpperTeeth = _UpperTeethTarget;
		}
		_root._Bone.GetBone ("teeth_up").tr.localRotation = Quaternion.Lerp (_OpenUpper, _CloseUpper, _UpperTeeth);

		_LowerTeeth = Mathf.Lerp (_LowerTeeth, _LowerTeethTarget, 0.5f);
		if (Mathf.Abs (_LowerTeeth - _LowerTeethTarget) < 0.01f) {
			_LowerTeeth = _LowerTeethTarget;
		}
		_root._Bone.GetBone ("teeth_down").tr.localRotation = Quaternion.Lerp (_OpenLower, _CloseLower, _LowerTeeth);
	}

	public void TeethOpenClose(float value) {
		UpperTeech(value);
		LowerTeeth(value);
	}

	public void UpperTeech(float value) {
		_UpperTeethTarget = Mathf.Clamp01(value);
	}

	public void LowerTeeth(float value) {
		_LowerTeethTarget = Mathf.Clamp01 (value);
	}
	#endregion

	#region tongue

	/// <summary>
	/// The rest rotations of bero01 to bero04 are what TongueMoving rebuilds from on every pass.
	/// </summary>
	private void InitTongue() {
		_Tongue = new Transform[4];
		_Tongue[0] = _root._Bone.GetBone("bero01").tr;
		_Tongue[1] = _root._Bone.GetBone("bero02").tr;
		_Tongue[2] = _root._Bone.GetBone("bero03").tr;
		_Tongue[3] = _root._Bone.GetBone("bero04").tr;

		_InitRotate = new Quaternion[4];
		_InitRotate[0] = _Tongue[0].localRotation;
		_InitRotate[1] = _Tongue[1].localRotation;
		_InitRotate[2] = _Tongue[2].localRotation;
		_InitRotate[3] = _Tongue[3].localRotation;

		_HeadTr = _root._Bone.GetBone ("head").tr;
	}

	private Transform[] _Tongue;
	private Quaternion[] _InitRotate;
	private Transform _HeadTr;

	/// <summary>
	/// Start values differ from targets, so the tongue eases at startup: in/out 0 to 1, length 1 to
	/// 0, up/down and left/right 0 to 0.5.
	/// </summary>
	private float _TonInOut = 0f;
	private float _TonInOutTarget = 1f;
	private float _TonLen = 1f;
	private float _TonLenTarget = 0f;
	private float _TonUpDown = 0f;
	private float _TonUpDownTarget = 0.5f;
	private float _TonLR = 0f;
	private float _TonLRTarget = 0.5f;

	/// <summary>
	/// In/out eases 20% a frame and shrinks segment 0's Y scale toward 0.5 as it nears 1. Length
	/// eases 25% a frame and stretches segments 1–3 toward 1.2. Each writes only while unsettled.
	/// </summary>
	private void TongueMoving() {
		if (_TonInOut != _TonInOutTarget) {
			_TonInOut = Mathf.Lerp (_TonInOut, _TonInOutTarget, 0.2f);
			if (Mathf.Abs (_TonInOut - _TonInOutTarget) < 0.01f) {
				_TonInOut = _TonInOutTarget;
			}
			_Tongue[0].localScale = Vector3.Lerp (Vector3.one, new Vector3(1f, 0.5f, 1f), _TonInOut);
		}
		if (_TonLen != _TonLenTarget) {
			_TonLen = Mathf.Lerp (_TonLen, _TonLenTarget, 0.25f);
			if (Mathf.Abs (_TonLen - _TonLenTarget) < 0.01f) {
				_TonLen = _TonLenTarget;
			}
			Vector3 lenScale = new Vector3 (1f, 1.2f, 1f);
			_Tongue [1].localScale = Vector3.Lerp (Vector3.one, lenScale, _TonLen);
			_Tongue [2].localScale = Vector3.Lerp (Vector3.one, lenScale, _TonLen);
			_Tongue [3].localScale = Vector3.Lerp (Vector3.one, lenScale, _TonLen);
		}

		// RotateStock;
		Quaternion[] qs = new Quaternion[4];
		qs[0] = _InitRotate [0];
		qs[1] = _InitRotate [1];
		qs[2] = _InitRotate [2];
		qs[3] = _InitRotate [3];

		// Up/down tilts segments 0–3 about the head's right axis, between ±10, ±20, ±30 and ±40
		// degrees, with 0.5 landing on the rest rotation. Left/right then turns segments 1–3 about
		// the head's forward axis, segment 3 the opposite way. Once both values settle, the bones
		// keep their last rotation.
		if (_TonUpDown != _TonUpDownTarget || _TonLR != _TonLRTarget) {
			_TonUpDown = Mathf.Lerp (_TonUpDown, _TonUpDownTarget, 0.25f);
			if (Mathf.Abs (_TonUpDown - _TonUpDownTarget) < 0.01f) {
				_TonUpDown = _TonUpDownTarget;
			}
			_Tongue[0].localRotation =qs[0] = Quaternion.Lerp (Quaternion.AngleAxis (10f, _HeadTr.right) * qs[0], Quaternion.AngleAxis (-10f, _HeadTr.right) * qs[0], _TonUpDown);
			_Tongue[1].localRotation =qs[1] = Quaternion.Lerp (Quaternion.AngleAxis (20f, _HeadTr.right) * qs[1], Quaternion.AngleAxis (-20f, _HeadTr.right) * qs[1], _TonUpDown);
			_Tongue[2].localRotation =qs[2] = Quaternion.Lerp (Quaternion.AngleAxis (30f, _HeadTr.right) * qs[2], Quaternion.AngleAxis (-30f, _HeadTr.right) * qs[2], _TonUpDown);
			_Tongue[3].localRotation = qs[3] = Quaternion.Lerp (Quaternion.AngleAxis (40f, _HeadTr.right) * qs[3], Quaternion.AngleAxis (-40f, _HeadTr.right) * qs[3], _TonUpDown);

			_TonLR = Mathf.Lerp (_TonLR, _TonLRTarget, 0.25f);
			if (Mathf.Abs (_TonLR - _TonLRTarget) < 0.01f) {
				_TonLR = _TonLRTarget;
			}
			_Tongue[1].localRotation = Quaternion.Lerp (Quaternion.AngleAxis (30f, _HeadTr.forward) * _Tongue[1].localRotation, Quaternion.AngleAxis (-30f, _HeadTr.forward) * _Tongue[1].localRotation, _TonLR);
			_Tongue[2].localRotation = Quaternion.Lerp (Quaternion.AngleAxis (20f, _HeadTr.forward) * _Tongue[2].localRotation, Quaternion.AngleAxis (-20f, _HeadTr.forward) * _Tongue[2].localRotation, _TonLR);
			_Tongue[3].localRotation = Quaternion.Lerp (Quaternion.AngleAxis (-10f, _HeadTr.forward) * _Tongue[3].localRotation, Quaternion.AngleAxis (10f, _HeadTr.forward) * _Tongue[3].localRotation, _TonLR);
		}
	}

	public void TongInOut(float value) {
		_TonInOutTarget = Mathf.Clamp01(value);
	}

	public void TongLen(float value) {
		_TonLenTarget = Mathf.Clamp01(value);
	}

	public void TongUpDown(float value) {
		_TonUpDownTarget = Mathf.Clamp01(value);
	}

	public void TongLR(float value) {
		_TonLRTarget = Mathf.Clamp01(value);
	}
	#endregion

	#region EarAngle
	private void InitEars() {
		_EarLeftAngleOpen = _root._Bone.GetBone("ear.L").tr.localRotation;
		_EarRightAngleOpen = _root._Bone.GetBone("ear.R").tr.localRotation;

		_EarLeftAngleClose = Quaternion.AngleAxis (90f, Vector3.up) * _EarLeftAngleOpen;
		_EarRightAngleClose = Quaternion.AngleAxis(-90f, Vector3.up) * _EarRightAngleOpen;
	}

	private Quaternion _EarRightAngleOpen;
	private Quaternion _EarLeftAngleOpen;
	private Quaternion _EarRightAngleClose;
	private Quaternion _EarLeftAngleClose;

	/// <summary>
	/// 0 is the rest pose and 1 the turned one. With target 1 and current 0, the ears turn from the
	/// first frame unless a setter changes the target.
	/// </summary>
	private float _EarRightTarget = 1f;
	private float _EarLeftTarget = 1f;
	private float _EarRight = 0f;
	private float _EarLeft = 0f;

	/// <summary>
	/// Eases 20% of the gap each frame; from 0 to 1 the gap is 0.8ⁿ, which first drops below 0.01
	/// at n = 21.
	/// </summary>
	private void EarMoving() {
		_EarLeft = Mathf.Lerp (_EarLeft, _EarLeftTarget, 0.2f);
		if (Mathf.Abs (_EarLeft - _EarLeftTarget) < 0.01f) {
			_EarLeft = _EarLeftTarget;
		}

		_EarRight = Mathf.Lerp (_EarRight, _EarRightTarget, 0.2f);
		if (Mathf.Abs (_EarRight - _EarRightTarget) < 0.01f) {
			_EarRight = _EarRightTarget;
		}
		_root._Bone.GetBone ("ear.L").tr.localRotation = Quaternion.Lerp (_EarLeftAngleOpen, _EarLeftAngleClose, _EarLeft);
		_root._Bone.GetBone ("ear.R").tr.localRotation = Quaternion.Lerp (_EarRightAngleOpen, _EarRightAngleClose, _EarRight);
	}

	/// <summary>
	/// angle is a clamped 0–1 fraction, not degrees.
	/// </summary>
	public void LeftEarAngle(float angle) {
		_EarLeftTarget = Mathf.Clamp01 (angle);
	}

	public void RightEarAngle(float angle) {
		_EarRightTarget = Mathf.Clamp01 (angle);
	}

	public void EarAngle(float angle) {
		LeftEarAngle (angle);
		RightEarAngle (angle);
	}
	#endregion

	/// <summary>
	/// Runs after every Update, so targets that js5Face sets in Update apply in the same frame.
	/// </summary>
	void LateUpdate() {
		EarMoving ();
		TongueMoving ();
		TeethMoving ();
		MouseUpdate ();
	}
}
