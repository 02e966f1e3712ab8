/*
 * Binds player actions to keyboard and mouse handlers on the js5PlayerInput component of the
 * GameWorld object, and carries those actions out. The actions are a power gauge toggle, a kick, a
 * call, a lock-on toggle and a wheel zoom. A kick runs as a coroutine that steps through IFStat
 * states once per frame and swings the foot hinge with iTween. Each tween's completion calls
 * FootWait, which lets the coroutine move to its next state. While the gauge or a kick is active,
 * its key is held as a primary key on the input component, and Update turns the body and camera
 * toward the lock-on target stored in js5World.
 */
using UnityEngine;
using System.Collections;
using UnityStandardAssets.CrossPlatformInput;
using UnityStandardAssets.Characters.FirstPerson;

public class js5Player : MonoBehaviour
{
	/// <summary>
	/// Shared world state read and written here: the current JS, the lock-on target, the CallJS
	/// cooldown time and the kick counter.
	/// </summary>
	js5World _World;
	js5PlayerInput _Input;
	FirstPersonController _FPSC;
	js5Sound _Sound;
	GageScript _PowerGage;

	Transform _Transform;					// 自分の位置
	Transform _CameraTransform;				// カメラの位置
	Camera _MainCamera;						// view

	[SerializeField] GameObject _FootHinge;
	[SerializeField] GameObject _Foot;
	/// <summary>
	/// True from a C press until czCallJS finishes, so presses in between are dropped.
	/// </summary>
	bool _CallJS;
	/// <summary>
	/// True while cxDoKick runs; a kick requested during that time ends at once.
	/// </summary>
	[SerializeField] bool _Kick;
	[SerializeField] IFStat _FootStat;
	/// <summary>
	/// True while a foot tween runs; FootWait clears it when iTween reports completion.
	/// </summary>
	[SerializeField] bool _FootWait;
	js5ForceTrigger _FootForceTrigger;

	void Start ()
	{
		_World = GameObject.Find("GameWorld").GetComponent<js5World>();
		_Input = GameObject.Find("GameWorld").GetComponent<js5PlayerInput>();
		_FPSC = GetComponent<FirstPersonController>();
		_Sound = GetComponent<js5Sound>();
		_FootForceTrigger = _Foot.GetComponent<js5ForceTrigger>();
		// The foot stays hidden and its trigger stays off until a kick reaches the Begin state.
		_FootForceTrigger.Enable = false;
		_Foot.SetActive(false);

		_PowerGage = GetComponent<GageScript>();
		_Transform = this.transform;
		// Takes the first Camera found on this object or its children; its transform gets the
		// pitch during lock-on.
		_CameraTransform = GetComponentInChildren<Camera>().transform;
		_MainCamera = Camera.main;

		// filling
		_Input.AddKeyDownMap(
			KeyCode.P,
			new UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput>(DisplayPowerGage));

		// kick
		_Input.AddKeyDownMap(
			KeyCode.K,
			new UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput>(KickOn));

		// ネコJS呼ぶ
		_Input.AddKeyDownMap(
			KeyCode.C,
			new UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput>(CallJS));

		// 右クリックでKick
		_Input.AddMouseButtonEvent(
			js5PlayerInput.MouseBtn.right,
			new UnityEngine.Events.UnityAction<int>(MouseDown),
			new UnityEngine.Events.UnityAction<int>(MouseUp));


		// JSにロックオン
		_Input.AddKeyDownMap(
			KeyCode.Tab,
			new UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput>(LockOnJS));

		// カメラズーム
		_Input.AddMouseWheelEvent(new UnityEngine.Events.UnityAction<float>(CameraZoom));
	}

	// ============================================================
	//	Mouse Button Event
	// ------------------------------------------------------------
	void MouseDown(int btn)
	{
		// Mouse buttons do nothing unless the FPS controller reports the cursor as locked.
		if (!_FPSC.GetCursorLock()) {
			return;
		}
		// Button 1 is the right button, so a right press goes down the same KickOn path as a K
		// press; KickOn ignores the release.
		if (btn == 1) {
			// Hold
			KickOn(js5PlayerInput.KeyType.down, KeyCode.K, _Input);
		}
	}

	void MouseUp(int btn)
	{
		if (!_FPSC.GetCursorLock()) {
			return;
		}
		if (btn == 1) {
			// Release
			KickOn(js5PlayerInput.KeyType.up, KeyCode.K, _Input);
		}
	}

	// ============================================================
	//	Mouse Wheel Event
	// ------------------------------------------------------------
	void CameraZoom(float value)
	{
		if (!_FPSC.MenuOn) {
			// Each wheel unit changes the FOV by 20 degrees: a value of 0.1 at FOV 60 gives 58.
			// The result is clamped between 25 and the controller's TargetFOV. Nothing happens
			// while the menu is on.
			_MainCamera.fieldOfView = Mathf.Clamp(
				_MainCamera.fieldOfView - value * 20.0f,
				25.0f,
				_FPSC.TargetFOV);
		}
	}

	// ============================================================
	//	普通の動作系処理
	// ------------------------------------------------------------
	void DisplayPowerGage(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
	{
		// On press, P becomes a primary key, so other non-free keys are ignored until the release
		// call removes it.
		if (type == js5PlayerInput.KeyType.down) {
			_PowerGage.GageEnabled = true;
			input.SetPrimaryKeyCode(key);
		}
		else {
			_PowerGage.GageEnabled = false;
			input.UnsetPrimaryKeyCode(key);
		}
	}

	void LockOnJS(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
	{
		if (type == js5PlayerInput.KeyType.down) {
			// Tab toggles the lock: it locks on only when the world has a current JS and root and
			// no target yet; otherwise it clears an existing target. MouseLock is always set
			// together with the target.
			if (_World.GetCurrentJSGo() != null &&
				_World.GetCurrentJSRoot() != null &&
				_World.LockonTargetJS == null) {
				_FPSC.MouseLock = true;
				_World.LockonTargetJS = _World.GetCurrentJSGo();
			}
			else if (_World.LockonTargetJS != null) {
				_World.LockonTargetJS = null;
				_FPSC.MouseLock = false;
			}
		}
	}

	/// <summary>
	/// Only presses act. The primary key is set before the coroutine starts and released by it. The
	/// kick count rises on every press, including presses rejected because a kick is running.
	/// </summary>
	void KickOn(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
	{
		if (type == js5PlayerInput.KeyType.down) {
			input.SetPrimaryKeyCode(key);
			StartCoroutine(cxDoKick(key, input));

			_World.GR_KickCnt++;
		}

	}

	void CallJS(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
	{
		// Two guards: a call is already pending, or the world's cooldown time has not yet passed.
		if (_CallJS) {
			return;
		}
		if (_World.CallJS >= Time.time) {
			return;
		}

		if (type == js5PlayerInput.KeyType.down) {
			_CallJS = true;
			// The value PlayEffect returns is used as a delay in seconds before the cooldown
			// starts.
			StartCoroutine(czCallJS(_Sound.PlayEffect(0, js5SndMap.EffectMap.SE00_step, 0f, 0f)));
		}
	}

	IEnumerator czCallJS(float wt)
	{
		yield return new WaitForSeconds(wt+Random.Range(0.2f, 0.4f));
		// Starts a 5 second cooldown: a call finishing at time 10 blocks new calls until 15.
		_World.CallJS = Time.time + 5.0f;
		
		_CallJS = false;
	}

	// ============================================================
	//	ロープロセッシング
	// ------------------------------------------------------------
	void Update ()
	{
		// PLAYERをJSの方にロックオン
		if (_World.LockonTargetJS) {
			// Aims from the camera to the target. The yaw goes to the body and the pitch to the
			// camera. A Slerp factor of 5 × deltaTime at 60 fps closes about 8% of the remaining
			// angle each frame.
			Quaternion targetRot = Quaternion.LookRotation(_World.LockonTargetJS.transform.position - _CameraTransform.position);

			Vector3 r = targetRot.eulerAngles;
			_Transform.localRotation = Quaternion.Slerp(_Transform.localRotation, Quaternion.Euler(0, r.y,0), 5.0f * Time.deltaTime);
			_CameraTransform.localRotation = Quaternion.Slerp(_CameraTransform.localRotation, Quaternion.Euler(r.x, 0, 0), 5.0f * Time.deltaTime);
		}
	}

	public Transform GetPlayerTransform() { return _Transform; }
	public Transform GetCameraTransform() { return _CameraTransform; }

	// ============================================================
	//	蹴る
	// ------------------------------------------------------------
	IEnumerator cxDoKick(KeyCode key, js5PlayerInput input)
	{
		// A second request only removes the primary key that KickOn just set.
		if (_Kick) {
			input.UnsetPrimaryKeyCode(key);
			yield break;
		}
		_Kick = true;

		while (true) {
			// Waits one frame before each check, so the state changes at most once per frame.
			yield return null;

			if (_FootWait) {
				continue;
			}

			switch (_FootStat) {
			// Begin: shows the foot, resets and enables its force trigger, and swings the hinge
			// out over 0.15 s.
			case IFStat.Begin:	// Kick Channel ON
				_Foot.SetActive(true);
				_FootForceTrigger.ResetForce();
				_FootForceTrigger.Enable = true;
				iTween.RotateTo(_FootHinge, iTween.Hash(
					"islocal", true,
					"x", 70,
					"y", -180,
					"z", 20,
					"time", 0.15f,
					"easetype", iTween.EaseType.easeInOutExpo,
					"oncomplete", "FootWait",
					"oncompletetarget", this.gameObject
				));
				_FootStat = IFStat.Arrive;
				_FootWait = true;
				break;
			case IFStat.Arrive:
				// Arrive: turns the trigger off before the return swing, so force is applied only
				// on the way out; the swing back takes 0.3 s after a 0.05 s delay.
				_FootForceTrigger.Enable = false;
				iTween.RotateTo(_FootHinge, iTween.Hash(
					"islocal", true,
					"x", 0,
					"y", -180,
					"z", 0,
					"time", 0.3f,
					"delay", 0.05f,
					"easetype", iTween.EaseType.easeInOutCirc,
					"oncomplete", "FootWait",
					"oncompletetarget", this.gameObject
				));
				_FootStat = IFStat.Terminate;
				_FootWait = true;
				break;
			// Stay and Back do nothing; the loop keeps waiting frame by frame while _FootStat
			// holds either.
			case IFStat.Stay:
				break;
			case IFStat.Back:
				break;
			case IFStat.Terminate:
				// Resets to Begin so the next kick starts over, then clears _Kick and releases the
				// key.
				_Foot.SetActive(false);
				_FootStat = IFStat.Begin;
				_Kick = false;
				input.UnsetPrimaryKeyCode(key);
				yield break;
			}
		}

	}

	/// <summary>
	/// iTween calls this by its name "FootWait" on this object, so renaming it stops kicks from
	/// advancing.
	/// </summary>
	void FootWait()
	{
		_FootWait = false;
	}

	/// <summary>
	/// Kick states in the order cxDoKick uses them: Begin, then Arrive, then Terminate, then back
	/// to Begin.
	/// </summary>
	public enum IFStat
	{
		  Begin
		, Arrive
		, Stay
		, Back
		, Terminate
	}
}
