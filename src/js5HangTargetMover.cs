/*
 * Drives an invisible hand target that the player's hand follows: the target flies to a point on a
 * character or object, runs an action there and flies back, and on the way it lifts, pinches,
 * flicks, punches or strokes the character or picks up and throws an object. Start registers every
 * key and the left mouse button with CommandBranch, which routes input to OperateLifting,
 * OperateJSCommand or OperateObjectCommand. Those handlers call MoveToTarget with an arrival
 * callback, and Update then walks MovingAction through the MoverStat phases home, moveto,
 * beforewait, action, afterwait and getback. Arrival callbacks attach a kinematic Rigidbody,
 * sometimes with a CharacterJoint, and start coroutines that animate bones, face and voice. Those
 * coroutines poll shared flags (_Lift, _PluckHairFront, _PluckHairBack, _NaderiHead, _SpinHead,
 * the danger flags) that the input handlers set and clear. While a character is held, FixedUpdate
 * drags its body along with this object.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.Events;
using UnityStandardAssets.CrossPlatformInput;
using UnityStandardAssets.Characters.FirstPerson;

/// <summary>
/// The component's own transform is the moving point; the hands are told to follow this.gameObject,
/// so moving _transform moves the hand.
/// </summary>
public class js5HangTargetMover : MonoBehaviour {
	private Transform _transform;
	private Rigidbody _rigidbody;
	/// <summary>
	/// Found in Start through the "GameWorld" object; it supplies the current character, the
	/// player, fields and the HUD, and takes the statistic counters.
	/// </summary>
	private js5World _World;											//ゲームワールド
	/// <summary>
	/// Taken from the player's children; collision checks are switched off while something is being
	/// grabbed and switched back on by Update once _NextSensorActiveTime has passed.
	/// </summary>
	private js5PlayerSensor _Sensor;

	[SerializeField] private GameObject _Home;							//退避位置
	[SerializeField] private HandScript _Hands;
	[SerializeField] private js5Sound _Sound;							//プレイヤのサウンド
	/// <summary>
	/// Current phase of the move cycle; MovingAction advances it each frame, and FixedUpdate only
	/// drags a held body while it is home or getback.
	/// </summary>
	[SerializeField] private MoverStat _MoveStat;						//対象への移動状態
	/// <summary>
	/// Non-null for the whole move cycle: MoveToTarget refuses a new move while it is set, and the
	/// getback phase clears it once the mover is back at _EndTransform.
	/// </summary>
	[SerializeField] private GameObject _TargetGO;						//対象のウェイポイント
	/// <summary>
	/// Non-null while a character is held; CommandBranch treats that as "character mode",
	/// OperateJSCommand uses it to choose between grab and release, and FixedUpdate moves it.
	/// </summary>
	private Rigidbody _TargetJSRigidBody;								//対象のリジッド
	[SerializeField] private js5Root _TargetRoot;						//対象のルート
	/// <summary>
	/// Per-frame Lerp factor used in the home phase; at 0.1 the mover covers 10% of the remaining
	/// gap each frame, at 1.0 it snaps onto the home point.
	/// </summary>
	[SerializeField] private float _ChaseDelay = 0.1f;					//追従移動時の減速スピード
	/// <summary>
	/// Clamped to 0..1 by MoveToTarget and used as the per-frame Lerp factor of the moveto phase;
	/// 0.3 closes 30% of the remaining gap per frame.
	/// </summary>
	private	float _ToSpeed;												//対象への移動時のスピード
	/// <summary>
	/// Clamped to 0..1 and used both for the position Lerp and the rotation Slerp of the getback
	/// phase.
	/// </summary>
	private	float _BackSpeed;											//対象から離れるときのスピード
	private float _BeforeWait;											//対象に到着してからアクションを開始するまで間隔
	private float _AfterWait;											//対象がアクションが終了してから離れるまで間隔
	/// <summary>
	/// Absolute Time.time deadline for the beforewait and afterwait phases.
	/// </summary>
	private float _MoveWaitTime;										//次の行動に移る時間
	/// <summary>
	/// Called every frame of the action phase until it returns true; DekopinJS returns false to
	/// hold the mover at the target while the flick plays out.
	/// </summary>
	private Func<bool> _ActionArrived;									//対象到着時のアクション
	/// <summary>
	/// Optional callback run once, when getback reaches the end point.
	/// </summary>
	private Action _ActionTerminated;									//動作終了後のアクション
	/// <summary>
	/// Target position captured when the action finishes; afterwait holds the mover here instead of
	/// following the target when _ChaseTarget is false.
	/// </summary>
	private Vector3  _NoChasePosition;                                  //追従しないモードで静止する位置
	private bool _ChaseTarget;											//突入中に対象を追いかける
	/// <summary>
	/// Set only when a CharacterJoint was added by this class (LiftUpJS, or JoinJS without a body);
	/// SeparateJS uses it to decide whether the Rigidbody was added too and must be destroyed.
	/// </summary>
	private CharacterJoint _Joint;                                      //対象にジョイントして移動したりする
	/// <summary>
	/// Records what is held; BreakJoint maps pickup to an E press and lift to a Q press.
	/// </summary>
	[SerializeField] private HandsType _HandsType;

	/// <summary>
	/// Runs 1 to 4 while G is held (DekopinJS advances it), reset to 0 on release.
	/// </summary>
	private int _DekopinStep;											//でこぴんの状態(0:何かしてる 1:後退 2:耳を開く 3:タメ 4:打つ)
	/// <summary>
	/// Time.time before which DekopinJS does nothing and returns false.
	/// </summary>
	private float _NextDekopinTime;										//でこぴんの動作を遅延したい
	/// <summary>
	/// True once the wind-up reached step 3; only then does a G release arm a flick instead of
	/// cancelling.
	/// </summary>
	private bool _DekopinStandby;										//でこぴん発射待機中
	/// <summary>
	/// Set by DekopinJS on a charged release and consumed by FireDekopin, which clears it whether
	/// or not it fires.
	/// </summary>
	private js5Root _DekopinTargetRoot;                                 //でこぴん実行中はここにnullじゃない
	/// <summary>
	/// Set by CommandBranch when G is released during a flick; DekopinJS sees it on its next frame.
	/// </summary>
	private bool _DekopinFire;											//でこぴん発射
	/// <summary>
	/// Index into _parts and _visibleParts, 0..6, chosen by GetPartIdx; 6 is the hair entry and
	/// 0..3 choose which limbs stop swinging in czHanginAnimation.
	/// </summary>
	[SerializeField] private int _partNo;								//つまむ部位の番号
	
	/// <summary>
	/// Set to 1.5 s after MoveToTarget; a moveto phase that has not arrived by then goes straight
	/// to getback and the arrival callback never runs.
	/// </summary>
	private float _ActionTimeout;                                       //アクションのタイムアウト

	/// <summary>
	/// Written onto the target's localRotation each frame of the action and afterwait phases, so
	/// the mover copies a fixed orientation instead of whatever the ragdoll has.
	/// </summary>
	private Quaternion _InitRotation;									//動画に合わせたいときはここに
	
	//操作系
	private js5PlayerInput _Input;
	private FirstPersonController _FPSC;
	[SerializeField] private js5HUDPanel _HUDPanel;						//HUDのパネル
	[SerializeField] private Sprite[] _MenuImage;						//おさわり候補のプルダウン
	/// <summary>
	/// Index of the pie menu choice, used for the HUD icon and by GetPartIdx.
	/// </summary>
	private int _SelectedIdx;											//選択されたカテゴリのインデックス
	/// <summary>
	/// While true, CommandBranch ignores everything except E release, which closes the menu.
	/// </summary>
	private bool _PieMenuOpen;											//おさわりメニュー開いてるよ
	/// <summary>
	/// Held-key flags for Z and X during a lift; czLiftingAnimation starts czPluckHair when one is
	/// set, and czPluckHair keeps pulling only while one stays set.
	/// </summary>
	private bool _PluckHairFront;										//前髪プチーンできるよ
	private bool _PluckHairBack;										//後髪プチーンできるよ
	/// <summary>
	/// Held-key flag for V; czNaderiHead loops while it is true.
	/// </summary>
	private bool _NaderiHead;											//頭ナデナデできるよ
	/// <summary>
	/// Held-key flag for H; czSpinHead loops while it is true.
	/// </summary>
	private bool _SpinHead;												//首コキャできるよ
	
	//道具系
	private js5ObjectPositioner _HoldObjectPositioner;					//持ってるオブジェクトのポジショナー
	/// <summary>
	/// Gauge level 0..1; Update adds Time.deltaTime, so a full charge takes one second of holding
	/// Space.
	/// </summary>
	private float _PowerGageLevel;										//パワーゲージの値
	private bool _PowerGageStart;										//パワーゲージスタートフラグ
	/// <summary>
	/// Makes Update swap the home and end points to the throw positions only once per charge.
	/// </summary>
	private bool _PositionHome;											//高さがHomeの位置か
	[SerializeField] private GageScript _PowerGage;						//パワーゲージ
	[SerializeField] private GameObject _ThorwFirstPos;					//始動位置（ボーリング用）
	[SerializeField] private GameObject _ThrowEndPos;					//終了位置（ボーリング用）
	[SerializeField] private AnimationCurve _PowerCurve;				//ゲージ量のカーブ（ボーリング用）

	//たかいたかい系
	private bool _Lift;                                                 //もちあげられてる
	/// <summary>
	/// Point the mover follows in the home phase.
	/// </summary>
	private Transform _HomeTransform;                                   //攻撃前のホーム位置
	/// <summary>
	/// Point the getback phase returns to; it differs from _HomeTransform only after a charged
	/// throw.
	/// </summary>
	private Transform _EndTransform;                                    //攻撃後のホーム位置
	[SerializeField] private GameObject _HangUpperTarget;				//ホーム位置のオブジェット
	[SerializeField] private GameObject _HairFrontDummy;				//前髪のダミー
	[SerializeField] private GameObject _HairBackDummy;					//後髪のダミー
	[SerializeField] private GameObject _RightHandObject;				//右手のオブジェクト

	/// <summary>
	/// Set by czPluckHair after a pluck and cleared by czNaderiHead; czLiftingAnimation switches
	/// to, and stays in, its danger loop while it is set.
	/// </summary>
	private bool _SetLiftDangerMode;									//抜け毛でゆうきモリモリ
	private IEnumerator _PluckAnimation;								//プチーンアニメ
	private IEnumerator _LiftingAnimation;								//たかいたかいＡｎｉｍコルーチン
	/// <summary>
	/// Chooses between the calm and the danger loop of czLiftingAnimation and suppresses the blush
	/// effect.
	/// </summary>
	private bool _LiftDangerMode;										//たかいたかい危険モード

	private IEnumerator _HangingAnimation;								//たかいたかいＡｎｉｍコルーチン

	//下のパーツが見えないやつ用
	[SerializeField] private string[] _parts = {"shin.L", "shin.R", "forearm.L", "forearm.R", "EarPickerL", "EarPickerR", "HairPicker"};
	/// <summary>
	/// Visible bone the right hand moves to for each _partNo below 6, parallel to _parts.
	/// </summary>
	[SerializeField] private string[] _visibleParts = {"shin.L", "shin.R", "forearm.L", "forearm.R", "earTop.L", "earTop.R", "back_hair04.L"};
	/// <summary>
	/// One-shot timer: Update re-enables the sensor once Time.time passes it and then sets it to
	/// infinity; starting at 2.0 delays the first enable about two seconds.
	/// </summary>
	private float _NextSensorActiveTime = 2.0f;						    //センサーを有効にする時間
	private string _LiftPartName = "hipsLiftPoint"; 					// 持ち上げ時の対象のポイント

	/// <summary>
	/// Toggles the home-phase Lerp factor between 0.1 (smoothed follow) and 1.0 (snap).
	/// </summary>
	public void ChaseDelayEnabled(bool sw) {                               //手の追従を有効にする（手が震えるのを防ぐ）
		if (sw) {
			_ChaseDelay = 0.1f;
		} else {
			_ChaseDelay = 1.0f;
		}
	}
	
	/// <summary>
	/// Lets other code drop whatever is held by replaying the release key through CommandBranch;
	/// returns false when nothing is held.
	/// </summary>
	public bool BreakJoint() {                                             //対象がバイバイしたい
		if (_HandsType == HandsType.pickup) {
			CommandBranch(js5PlayerInput.KeyType.down, KeyCode.E, _Input);
			return true;
		}
		if (_HandsType == HandsType.lift) {
			CommandBranch(js5PlayerInput.KeyType.down, KeyCode.Q, _Input);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Holds a character at one of its bones. With a body given (PickUpJS passes the ghost bone's
	/// own Rigidbody) that body is made kinematic and FixedUpdate drives it directly; with null, a
	/// kinematic Rigidbody and a CharacterJoint with all limits zero are added to the target object
	/// and tied to the parent of the chosen bone.
	/// </summary>
	private void JoinJS(Rigidbody rb) { //対象にジョイントする
		_HandsType = HandsType.pickup;

		if (rb != null) {
			_TargetJSRigidBody = rb;
			_TargetJSRigidBody.isKinematic = true;
		} else {
			_TargetJSRigidBody = _TargetGO.AddComponent<Rigidbody>();
			_TargetJSRigidBody.isKinematic = true;
			_Joint = _TargetGO.AddComponent<CharacterJoint>();
			_Joint.connectedBody = _TargetRoot._Ghostbone.GetBoneParent(_parts[_partNo]).rigidbody;
			_Joint.axis = Vector3.right;
			_Joint.swingAxis = Vector3.forward;
			_Joint.swing2Limit = _Joint.swing1Limit = _Joint.highTwistLimit = _Joint.lowTwistLimit =  new SoftJointLimit() { limit = 0.0f };
		}

		// Parts 0..5 move the right hand onto the matching visible bone; the hair part instead
		// hands the back-hair IK target to this object.
		if (_partNo < 6) {
			_Hands.SetRightHandMoveTarget(_TargetRoot._Bone.GetBone(_visibleParts[_partNo]).go);
		}
		if (_parts[_partNo] == "HairPicker") {
			_TargetRoot._Hair.SetBackHairIKTarget(this.gameObject, this.gameObject, true, false);
		}
		_TargetRoot._Hair.SetBackHairRootSpring(true);
		_World.HandedJS = _TargetRoot;
	}
	
	/// <summary>
	/// Undoes JoinJS and lets the character fall. The squared speed is read before isKinematic is
	/// cleared and is passed to cxThrowJS, which picks the scream from it.
	/// </summary>
	private void SeparateJS() { //対象と連結してたら切り離す
		_HandsType = HandsType.none;
		_World.HandedJS = null;
		float jointSpeed = _TargetJSRigidBody.velocity.sqrMagnitude;
		_TargetJSRigidBody.isKinematic = false;
		// With a joint, both components came from JoinJS and are destroyed; without one, the
		// Rigidbody belongs to the ghost bone and only the reference is dropped.
		if (_Joint != null) {
			Destroy(_Joint);
			Destroy(_TargetJSRigidBody);
			_Joint = null;
		} else {
			_TargetJSRigidBody = null;
		}
		_Hands.SetRightHandMoveTarget(this.gameObject);
		_TargetRoot._Ghost.SetFlying(false); //離したら人形オブジェクトも戻す
		// A height of 10 makes cxThrowJS take its high-release branch unless the field's height is
		// above 9.5.
		StartCoroutine(cxThrowJS(_TargetRoot, jointSpeed, 10.0f));
		if (_parts[_partNo] == "HairPicker") {
			_TargetRoot._Hair.SetBackHairIKTarget(null, null, false, true);
		}
		_TargetRoot._Hair.SetBackHairRootSpring(false);
		// After this the mover no longer knows a character; the next action takes one again from
		// MoveToTarget.
		_TargetRoot = null;
		_Input.UnsetPrimaryKeyCode(KeyCode.E);
		_Input.MouseLeftLock = false;
		_Input.MouseRightLock = false;
	}
	
	public Vector3 GetTargetPosition() { //攻撃時に使う。
		return _transform.position;
	}
	
	/// <summary>
	/// Only exact forward, up or right vectors are recognised; any other direction yields
	/// Vector3.zero.
	/// </summary>
	public Vector3 GetTargetVector(Vector3 direction) {
		if (direction == Vector3.forward) {
			return _transform.forward;
		}
		if (direction == Vector3.up) {
			return _transform.up;
		}
		if (direction == Vector3.right) {
			return _transform.right;
		}
		return Vector3.zero;
	}

	//ターゲットへの移動開始
	public bool MoveToTarget(GameObject TargetGo, Quaternion addRotation, float toSpeed, float beforewait, bool chase, float afterwait, float backSpeed, Func<bool> actionArrived, Action actionTerminated = null) {
		if (TargetGo == null) { //target指定ない
			return false;
		}
		if (_TargetGO != null) { //対象への移動中
			return false;
		}
		
		_TargetGO = TargetGo;
		_TargetRoot = _World.GetCurrentJSRoot();
		_ToSpeed = Mathf.Clamp01(toSpeed);
		_BackSpeed = Mathf.Clamp01(backSpeed);
		_BeforeWait = beforewait;
		_AfterWait = afterwait;
		_ChaseTarget = chase;
		// A null callback becomes ActionNull, so the action phase finishes on its first frame.
		if (actionArrived == null) {
			_ActionArrived = ActionNull;
		} else {
			_ActionArrived = actionArrived;
		}
		
		_MoveStat = MoverStat.moveto;
		_ActionTerminated = actionTerminated;

		_ActionTimeout = Time.time + 1.5f;
		return true;
	}

	private bool ActionNull() {
		return true;
	}

	/// <summary>
	/// Arrival callback of the Q lift. Always returns true, so the action phase ends at once; with
	/// no character it does nothing. It ragdolls the character, ties its lift-point bone's parent
	/// to a new zero-limit joint on the target, and keeps the started coroutine in
	/// _LiftingAnimation so OperateLifting can stop it.
	/// </summary>
	private bool LiftUpJS() { //たかいたかいする
		
		//対象に持ち上げ可能対象でなかったり、対象ないときはキャンセル
		if (!_TargetRoot) {
			return true;
		}

		_HandsType = HandsType.lift;
		_TargetRoot.SetDeathType = js5Root.DeathType.normal;
		_TargetRoot._Ghost.Ragdoll(true, false);
		_TargetRoot._Ghost.SetFlying(true);
		
		_TargetJSRigidBody = _TargetGO.AddComponent<Rigidbody>();
		_TargetJSRigidBody.isKinematic = true;
		_Joint = _TargetGO.AddComponent<CharacterJoint>();
		_Joint.connectedBody = _TargetRoot._Ghostbone.GetBoneParent(_LiftPartName).rigidbody;
		_Joint.axis = Vector3.right;
		_Joint.swingAxis = Vector3.forward;
		_Joint.swing2Limit = _Joint.swing1Limit = _Joint.highTwistLimit = _Joint.lowTwistLimit = new SoftJointLimit() { limit = 0.0f };

		_LiftingAnimation = czLiftingAnimation(_TargetRoot);
		StartCoroutine(_LiftingAnimation);
		_World.HandedJS = _TargetRoot;
		return true;
	}

	/// <summary>
	/// Ends a lift. jointSpeed stays 1.0 when no body is attached, which cxThrowJS treats as the
	/// mildest case; the mover's own height is passed so a release close to the floor takes the low
	/// branch in cxThrowJS.
	/// </summary>
	private void PutDownJS() { //たかいたかい解除する
		_HandsType = HandsType.none;
		_World.HandedJS = null;

		float jointSpeed = 1.0f;
		
		if (_TargetJSRigidBody != null) {
			jointSpeed = _TargetJSRigidBody.velocity.sqrMagnitude;
			_TargetJSRigidBody.isKinematic = false;
			Destroy(_Joint);
			Destroy(_TargetJSRigidBody); //再ジョイント時はまた追加
		}
		_Joint = null;
		
		_Hands.SetLeftHandMoveTarget(this.gameObject);

		_TargetRoot._Ghost.SetFlying(false); //離したら人形オブジェクトも戻す
		StartCoroutine(cxThrowJS(_TargetRoot, jointSpeed, _transform.position.y));
	}
	
	/// <summary>
	/// Arrival callback of the E pinch. Locks both mouse buttons and marks E as a primary key,
	/// ragdolls the character, holds it by the chosen ghost bone without an added joint, and starts
	/// the dangling animation, kept in _HangingAnimation for the release branch.
	/// </summary>
	private bool PickUpJS() { //ムニュ

        //対象に持ち上げ可能対象でなかったり、対象ないときはキャンセル
        if (!_TargetRoot) {
			return true;
		}
		_TargetRoot.SetDeathType = js5Root.DeathType.normal;
		_Input.SetPrimaryKeyCode(KeyCode.E);
		_Input.MouseLeftLock = true;
		_Input.MouseRightLock = true;
		_Hands.SetRightHandPose(HandScript.RHandPose.pick);
		
		_TargetRoot._Ghost.Ragdoll(true, false);
		_TargetRoot._Ghost.SetFlying(true);
		JoinJS(_TargetRoot._Ghostbone.GetBone(_parts[_partNo]).rigidbody);
		_HangingAnimation = czHanginAnimation(_TargetRoot);
		StartCoroutine(_HangingAnimation);

		return true;
	}
	
	/// <summary>
	/// Arrival callback of the punch: a one-shot hit on the head along the player's forward scaled
	/// by 3, then the hand goes home; always returns true.
	/// </summary>
	private bool PunchJS() { //愛の手
		//対象に持ち上げ可能対象でなかったり、対象ないときはキャンセル
		if (!_TargetRoot) {
			return true;
		}
		
		_TargetRoot.SetDeathType = js5Root.DeathType.normal;
		_Sound.PlayEffect(0, js5SndMap.EffectMap.SE00_step, 0f, 0f);
		_TargetRoot._Ghost.AttackJS("head", _World.GetPlayer().transform.forward * 3.0f, 5.0f, js5SndMap.VoiceMap.HY24_デホッ);
		_Hands.SetRightHandState(HandScript.HandState.home, 0.4f);
		_Input.UnsetPrimaryKeyCode(KeyCode.R);

		return true;
	}

	/// <summary>
	/// Fires a flick armed by DekopinJS; acts only when one is armed and the character is not
	/// ragdolled. The target is cleared either way, so a second call does nothing.
	/// </summary>
	public void FireDekopin() {												//第二ステップでデコピン指を引くよ
		if (_DekopinTargetRoot != null && !_DekopinTargetRoot._Ghost.IsRagdoll()) {
			_DekopinTargetRoot.SetDeathType = js5Root.DeathType.normal;
			_Sound.PlayEffect(0, js5SndMap.EffectMap.SE01_eat1, 0f, 0f);
			_DekopinTargetRoot._Ghost.AttackJS("head", _Hands.GetForward() + Vector3.up, 5.0f, js5SndMap.VoiceMap.HY17_テスッe_弱);
			StartCoroutine(cxDekopinEnd());
			_World.GR_DekopinCnt++;
		}
		_DekopinTargetRoot = null;
	}

	/// <summary>
	/// Returns the right hand home half a second after the flick hit.
	/// </summary>
	private IEnumerator cxDekopinEnd() {
		yield return new WaitForSeconds(0.5f);
		_Hands.SetRightHandState(HandScript.HandState.home, 0f);
	}
	
	/// <summary>
	/// Arrival callback for G, called each frame of the action phase; false keeps the mover at the
	/// forehead. Steps: 1 waits 0.5 s; 2 pauses the character, lets it look at the hand when awake
	/// and calm, and sets the open pose; 3 starts the trembling and sets standby; 4 just re-waits 1
	/// s while G stays held. Example: arriving at time t, standby is set at about t+1.5, so
	/// releasing G earlier resumes the character without a flick.
	/// </summary>
	private bool DekopinJS() { //デコピン
		//対象に持ち上げ可能対象でなかったり、対象ないときはキャンセル
		if (!_TargetRoot) {
			return true;
		}
		
		// Release path: a charged release arms FireDekopin with the strike pose, an early release
		// resumes the character, and a ragdolled character only resets the head look; every path
		// ends the action by returning true.
		if (_DekopinFire) {
			_Hands.StopKeiren();
			if (!_TargetRoot._Ghost.IsRagdoll()) {
				if (_DekopinStandby) {
					_DekopinTargetRoot = _TargetRoot;
					_Hands.SetRightHandPose(HandScript.RHandPose.dekopin03);
				} else {
					_TargetRoot.ResumeCurrentCo();
					_TargetRoot._HLC.SetTarget(null, 0.5f, 0.1f);
					_Hands.SetRightHandState(HandScript.HandState.home, 0f);
				}
			} else {
				_TargetRoot._HLC.SetTarget(null, 0f, 0.1f);
				_Hands.SetRightHandState(HandScript.HandState.home, 0f);
			}
			_DekopinStandby = false;
			_DekopinStep = 0;
			_Input.UnsetPrimaryKeyCode(KeyCode.G);
			return true;
		}

		if (_NextDekopinTime >= Time.time) {
			return false;
		}

		switch (_DekopinStep) {
		case 1:													//手をおでこまで移動
			_NextDekopinTime = Time.time + 0.5f;
			_DekopinStep++;
			return false;
		
		case 2:													//でこぴんで打つ（でこぴんの指は広げてるよ）
			_TargetRoot.PauseCurrentCo();
			//おどしたり普通だったら隙間をあけて見てくるよ
			if (_TargetRoot._Live.LiveStatValue == js5LiveMgr.LiveStat.awake) {
				if (_TargetRoot._Think.DLevel == js5Think.JSDangerLegel.none || _TargetRoot._Think.DLevel == js5Think.JSDangerLegel.low) {
					_TargetRoot._HLC.SetTarget(this.gameObject, 0f, 0.1f);
					_TargetRoot._Sound.PlayVoice(js5SndMap.VoiceMap.TCA01_テチャq, 0f, 0f, false);
				}
			}
			_Hands.SetRightHandPose(HandScript.RHandPose.dekopin02);
			_NextDekopinTime = Time.time + 1.0f;
			_DekopinStep++;
			return false;
		
		case 3:													//ためためー
			_Hands.StartKeiren();
			_DekopinStandby = true;
			_DekopinStep++;
			_NextDekopinTime = Time.time + 1.0f;
			return false;
		case 4:													//タメを維持
			_NextDekopinTime = Time.time + 1.0f;
			return false;
		}

		
		// Reached only with a step outside 1..4, which ends the action at once.
		_TargetRoot._Anim.ResetSpeed();
		_Input.UnsetPrimaryKeyCode(KeyCode.G);
		return true;
	}
	
	/// <summary>
	/// Arrival callback for picking up an object; without a js5ObjectPositioner on the target only
	/// the input locks are set and nothing is attached.
	/// </summary>
	private bool PickupObject() {
		_Input.SetPrimaryKeyCode(KeyCode.E);
		_Input.SetPrimaryKeyCode(KeyCode.Space);
		_Input.MouseLeftLock = true;
		_Input.MouseRightLock = true;
		_HoldObjectPositioner = _TargetGO.GetComponent<js5ObjectPositioner>();
		if (_HoldObjectPositioner != null) {
			_Hands.SetRightHandPose(_HoldObjectPositioner.PickupRHandPose);
			_HoldObjectPositioner.AttachObject(this.gameObject, null, null);
			_HoldObjectPositioner.PlayerKeeping = true;
		}
		return true;
	}

	/// <summary>
	/// Called only from the branch where an object is held, so _HoldObjectPositioner is non-null
	/// here.
	/// </summary>
	private void ReleaseObject() {
		_Input.UnsetPrimaryKeyCode(KeyCode.E);
		_Input.UnsetPrimaryKeyCode(KeyCode.Space);
		_Input.MouseLeftLock = false;
		_Input.MouseRightLock = false;
		_HoldObjectPositioner.PlayerKeeping = false;
		_HoldObjectPositioner.ReleaseObject();
		_HoldObjectPositioner = null;
	}

	/// <summary>
	/// Arrival callback of the throw: the object gets forward × curve(gauge) × 30; with a full
	/// gauge and a curve value of 1 that is 30 units along the mover's forward. The sensor comes
	/// back one second later.
	/// </summary>
	private bool ThrowObject() {
		if (_HoldObjectPositioner != null) {
			_Hands.SetRightHandPose(HandScript.RHandPose.release);
			_HoldObjectPositioner.PlayerKeeping = false;
			_HoldObjectPositioner.ReleaseObject(_transform.forward * _PowerCurve.Evaluate(_PowerGageLevel) * 30.0f);
			_PowerGageLevel = 0.0f;
			_HoldObjectPositioner = null;
			_NextSensorActiveTime = Time.time + 1.0f;
		}
		return true;
	}

	/// <summary>
	/// Runs when the mover returns after a throw and restores _Home as both home and end point,
	/// undoing the swap made in Update.
	/// </summary>
	private void ThrowAfterObject() {
		SetMovingPoint();
		_Hands.SetRightHandState(HandScript.HandState.home, 0.5f);
	}
	
	/// <summary>
	/// _World must be found first because the sensor, controller and input all come from it;
	/// SetMovingPoint runs before the first Update so the home phase has transforms to follow.
	/// </summary>
	private void Start () {
		_transform = this.transform;
		_rigidbody = GetComponent<Rigidbody>();
		_World = GameObject.Find("GameWorld").GetComponent<js5World>();
		_Sensor = _World.GetPlayer().GetComponentInChildren<js5PlayerSensor>();
		//退避位置に到着した
		SetMovingPoint();
		
		//操作系読込
		_FPSC = _World.GetPlayer().GetComponent<FirstPersonController>();
		_Input = GameObject.Find("GameWorld").GetComponent<js5PlayerInput>();
		_Input.AddKeyDownMap(KeyCode.E, CommandBranch);
		_Input.AddKeyDownMap(KeyCode.Space, CommandBranch);
		_Input.AddKeyDownMap(KeyCode.R, CommandBranch);
		// Left mouse button presses and releases are turned into R presses and releases by
		// MouseDown and MouseUp.
		_Input.AddMouseButtonEvent(js5PlayerInput.MouseBtn.left, MouseDown, MouseUp);
		_Input.AddKeyDownMap(KeyCode.G, CommandBranch); //でこぴん
		_Input.AddKeyDownMap(KeyCode.Q, CommandBranch); //たかいたかい
		_Input.AddKeyDownMap(KeyCode.Alpha2, CommandBranch); //装備変更　頭
		_Input.AddKeyDownMap(KeyCode.Alpha3, CommandBranch); //装備変更　服
		_Input.AddKeyDownMap(KeyCode.Alpha4, CommandBranch); //装備変更　足
		_Input.AddKeyDownMap(KeyCode.Alpha5, CommandBranch); //装備変更　パンツ
		_Input.AddKeyDownMap(KeyCode.Alpha6, CommandBranch); //装備変更　リボン
		_Input.AddKeyDownMap(KeyCode.Alpha7, CommandBranch); //装備変更　カバン
		_Input.AddKeyDownMap(KeyCode.T, CommandBranch); //スカートまくり
		_Input.AddKeyDownMap(KeyCode.N, CommandBranch); //名前プリントモード変更
		_Input.AddKeyDownMap(KeyCode.Z, CommandBranch); //前髪引き抜く
		_Input.AddKeyDownMap(KeyCode.X, CommandBranch); //後髪引き抜く
		_Input.AddKeyDownMap(KeyCode.V, CommandBranch); //頭撫で撫で
		_Input.AddKeyDownMap(KeyCode.H, CommandBranch); //首コキャ
		
		//アイコンのパネルに利用する初期アイコンの適用
		_HUDPanel.SetSelectedIcon(0, _MenuImage[_SelectedIdx]);
	}

	/// <summary>
	/// Ignored unless the first-person controller reports the cursor locked; button 0 behaves as R
	/// down.
	/// </summary>
	private void MouseDown(int btn) {
		if (!_FPSC.GetCursorLock()) {//カーソルがロック状態じゃないよ
			return;
		}
		if (btn == 0) {
			CommandBranch(js5PlayerInput.KeyType.down, KeyCode.R, _Input);
		}
	}
	private void MouseUp(int btn) {
		if (!_FPSC.GetCursorLock()) {//カーソルがロック状態じゃないよ
			return;
		}
		if (btn == 0) {
			CommandBranch(js5PlayerInput.KeyType.up, KeyCode.R, _Input);
		}
	}
	
	
	/// <summary>
	/// Charging the gauge in the home phase moves the mover to the throw start point once per
	/// charge. MovingAction returns true in every phase except home, so the sensor timer is only
	/// checked while the mover is home.
	/// </summary>
	private void Update() {
		if (_PowerGage.GageEnabled && _PowerGageStart) {
			_PowerGageLevel = Mathf.Clamp01(_PowerGageLevel + Time.deltaTime);
			_PowerGage.SetColorGage(_PowerGageLevel);
			if (!_PositionHome && _MoveStat == MoverStat.home) {
				SetMovingPoint(_ThorwFirstPos.transform, _ThrowEndPos.transform);
				_PositionHome = true;
			}
		}
		if (MovingAction()) {
			return;
		}

		if (_NextSensorActiveTime < Time.time) {
			_Sensor.CheckCollision = true;
			_NextSensorActiveTime = float.PositiveInfinity;
			return;
		}
	}
	
	/// <summary>
	/// Single entry for all bound input. Order matters: a lift takes everything; during a flick, G
	/// release only sets _DekopinFire; with the menu closed a present or held character wins over
	/// objects, and E with nothing around opens the pie menu; with the menu open only E release
	/// does anything, storing the chosen index.
	/// </summary>
	private void CommandBranch(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input) {                    //アクションをするよ
		//たかいたかい中の操作
		if (_Lift) {
			OperateLifting(type, key);
			return;
		}
		if (_DekopinStep > 0 && !_DekopinFire) {
			//デコピン終了のコールバック
			if (type == js5PlayerInput.KeyType.up && key == KeyCode.G) {
				_DekopinFire = true;
				return;
			}
		}
		if (!_PieMenuOpen) {
			//道具系持ってないときの操作
			if ((_World.GetCurrentJSGo() != null && _World.GetCurrentJSRoot() != null) || _TargetJSRigidBody != null) {
				OperateJSCommand(type, key);
				//道具系持ってるときの操作
			} else if (_World.GetCurrentObjectGO() != null || _HoldObjectPositioner != null) {
				OperateObjectCommand(type, key);
			} else if (_HoldObjectPositioner == null && _TargetJSRigidBody == null && type == js5PlayerInput.KeyType.down && key == KeyCode.E) {
				_HUDPanel.OpenPieMenu2(_MenuImage, input);
				_PieMenuOpen = true;
			}
		} else {
			if (type == js5PlayerInput.KeyType.up && key == KeyCode.E) {
				_SelectedIdx = _HUDPanel.ClosePieMenu2(input);
				_HUDPanel.SetSelectedIcon(0, _MenuImage[_SelectedIdx]);
				_PieMenuOpen = false;
			}
		}
	}

	/// <summary>
	/// Maps the menu choice to a _parts index, for example choice 3 gives 2, which is "forearm.L".
	/// Choice 1 gives the hair part only when back hair remains; that case and all unlisted choices
	/// fall back to a random index, 0..5 without back hair or 0..6 with it, since Random.Range with
	/// ints excludes the upper bound.
	/// </summary>
	private int GetPartIdx() {
		int hairBack = _World.GetCurrentJSRoot()._Live.HairBack;
		switch (_SelectedIdx) {
		case 1:
			if (hairBack > 0) {
				return 6;
			}
			break;
		case 2:
			return 4;
		case 3:
			return 2;
		case 4:
			return 0;
		case 6:
			return 1;
		case 7:
			return 3;
		case 8:
			return 5;
		}
		return UnityEngine.Random.Range(0, hairBack == 0 ? 6 : 7);
	}
	
	/// <summary>
	/// Input while lifting. Z and X set the pluck flags only while the matching hair remains, and
	/// while either is held all other keys are ignored; V and H set the stroke and head-spin flags
	/// the same way. Q down ends the lift; other releases are ignored, and a dead character accepts
	/// nothing else.
	/// </summary>
	private void OperateLifting(js5PlayerInput.KeyType type, KeyCode key) {
		if (_TargetRoot == null) {
			return;
		}
		// While the name dialog is open every key is swallowed here.
		if (_HUDPanel._OpenNameDialog) {
			return;
		}
		
		// 前後髪引き抜きボタン
		if (key == KeyCode.Z) {
			if (type == js5PlayerInput.KeyType.down) {
				if (_TargetRoot._Live.HairFront != 0) { // 抜け前髪
					_PluckHairFront = true;
					_TargetRoot._Live.HohoAka = false;
				}
			}
			if (type == js5PlayerInput.KeyType.up) {
				_PluckHairFront = false;
				// On releasing a pluck key the blush comes back only when the skirt is up and
				// neither danger flag is set.
				if (_TargetRoot._ItemAnim.IsSkirtUP() && !_LiftDangerMode && !_SetLiftDangerMode) {
					_TargetRoot._Live.HohoAka = true;
				}
			}			
		}
		if (key == KeyCode.X) {
			if (type == js5PlayerInput.KeyType.down) {
				if (_TargetRoot._Live.HairBack != 0) {  // 抜け後髪
					_PluckHairBack = true;
					_TargetRoot._Live.HohoAka = false;
				}
			}
			if (type == js5PlayerInput.KeyType.up) {
				_PluckHairBack = false;
				if (_TargetRoot._ItemAnim.IsSkirtUP() && !_LiftDangerMode && !_SetLiftDangerMode) {
					_TargetRoot._Live.HohoAka = true;
				}
			}	
		}
		// 引き抜き動作中はアクションを受け付けない
		if (_PluckHairFront || _PluckHairBack) {
			return;
		}

		// 頭撫でなで
		if (key == KeyCode.V) {
			if (type == js5PlayerInput.KeyType.down) {
				if (_NaderiHead) {
					return;
				}
				_NaderiHead = true;
			}
			if (type == js5PlayerInput.KeyType.up) {
				_NaderiHead = false;
			}
		}								
		// 撫で撫で中はアクションを受け付けない
		if (_NaderiHead) {
			return;
		}

		// 首コキャ
		if (key == KeyCode.H) {
			if (type == js5PlayerInput.KeyType.down) {
				if (_SpinHead) {
					return;
				}
				_SpinHead = true;
			}
			if (type == js5PlayerInput.KeyType.up) {
				_SpinHead = false;
			}
		}
		// 首コキャ中はアクションを受け付けない
		if (_SpinHead) {
			return;
		}

		// Order of the release: stop the lifting coroutine, stop any pluck and park the dummy
		// hair, detach through PutDownJS (which keeps _TargetRoot, so the following lines can
		// still use it), then undo the clothing, blush and input locks set in OperateJSCommand.
		if (type == js5PlayerInput.KeyType.down && key == KeyCode.Q) {
			//たかいたかい解除
			if (_LiftingAnimation != null) {
				StopCoroutine(_LiftingAnimation);
				ResetHairParts();
				_Hands.SetRightHandMoveTarget(_HangUpperTarget);
				_Hands.SetRightHandState(HandScript.HandState.home, 0.5f);
				_LiftingAnimation = null;
				_World.GetHUD().PrintLiftText(false, false, false, false);
			}
			//引き抜き動作中に離したら引き抜き停止する
			if (_TargetRoot) {
				StopPluckAnimation(_TargetRoot);
				ResetHairParts();
				_Hands.SetRightHandMoveTarget(_HangUpperTarget);
				_Hands.SetRightHandState(HandScript.HandState.home, 0.5f);
			}
			PutDownJS();
			_Lift = false;

			//裾もとに戻すよ
			_TargetRoot._ItemAnim.SkirtReset();
			_TargetRoot._ItemAnim.EpronReset();

			_TargetRoot._Live.HohoAka = false;
			_Hands.SetLeftHandState(HandScript.HandState.home, 0.5f);

			// The sensor returns one second after the release.
			_NextSensorActiveTime = Time.time + 1.0f;

			//操作系解除
			_Input.UnsetPrimaryKeyCode(KeyCode.Q);
			_Input.UnsetPrimaryKeyCode(KeyCode.V);
			_Input.UnsetPrimaryKeyCode(KeyCode.H);
			_Input.UnsetPrimaryKeyCode(KeyCode.Z);
			_Input.UnsetPrimaryKeyCode(KeyCode.X);
			_Input.UnsetPrimaryKeyCode(KeyCode.N);
			_Input.UnsetPrimaryKeyCode(KeyCode.Alpha2);
			_Input.UnsetPrimaryKeyCode(KeyCode.Alpha3);
			_Input.UnsetPrimaryKeyCode(KeyCode.Alpha4);
			_Input.UnsetPrimaryKeyCode(KeyCode.Alpha5);
			_Input.UnsetPrimaryKeyCode(KeyCode.Alpha6);
			_Input.UnsetPrimaryKeyCode(KeyCode.Alpha7);
			_Input.UnsetPrimaryKeyCode(KeyCode.T);
			_Input.MouseLeftLock = false;
			_Input.MouseRightLock = false;
			return;
			
		} else {
			if (type == js5PlayerInput.KeyType.up) {
				return;
			}
			//死んでたら何もしない
			if (_TargetRoot._Live.LiveStatValue == js5LiveMgr.LiveStat.dead) {
				return;
			}
			
			// Alpha2 to Alpha7 each update one outfit value of the character through
			// ValueLib.cycric and return.
			if (key == KeyCode.Alpha2) {
				_TargetRoot._Live.ZukinSet = ValueLib.cycric(_TargetRoot._Live.ZukinSet, 1, 0, 2);
				return;
			}
			if (key == KeyCode.Alpha3) {
				_TargetRoot._Live.FukuSet = ValueLib.cycric(_TargetRoot._Live.FukuSet, 1, 0, 2);
				return;
			}
			if (key == KeyCode.Alpha4) {
				_TargetRoot._Live.KutsuSet = ValueLib.cycric(_TargetRoot._Live.KutsuSet, 1, 0, 2);
				return;
			}
			if (key == KeyCode.Alpha5) {
				_TargetRoot._Live.PantsSet = ValueLib.cycric(_TargetRoot._Live.PantsSet, 1, 0, 1);
				return;
			}
			if (key == KeyCode.Alpha6) {
				_TargetRoot._Live.RibbonSet = ValueLib.cycric(_TargetRoot._Live.RibbonSet, 1, 0, 2);
				return;
			}
			if (key == KeyCode.Alpha7) {
				_TargetRoot._Live.BagSet = ValueLib.cycric(_TargetRoot._Live.BagSet, 1, 0, 2);
				return;
			}
			// T toggles skirt and apron together; the blush is only turned on outside the danger
			// mode.
			if (key == KeyCode.T) {
				if (_TargetRoot._ItemAnim.IsSkirtUP()) {
					_TargetRoot._ItemAnim.SkirtReset();
					_TargetRoot._ItemAnim.EpronReset();
					_TargetRoot._Live.HohoAka = false;
				} else {
					_TargetRoot._ItemAnim.SkirtUp();
					_TargetRoot._ItemAnim.EpronUP();
					if (!_LiftDangerMode) {
						_TargetRoot._Live.HohoAka = true;		//ほほあか
					}
				}
			}						
			// Opens the name dialog; until it closes, the check at the top of this method blocks
			// all lift input.
			if (key == KeyCode.N) {
				_HUDPanel.PrintNameDialog(true, _TargetRoot);
			}			
		}
	}
	
	/// <summary>
	/// Object input. For a held toy, Space down starts the gauge and Space up throws it: the mover
	/// is sent to _Home at 0.7 with ThrowObject on arrival and ThrowAfterObject on return, and the
	/// locks are released only if that move was accepted.
	/// </summary>
	private void OperateObjectCommand(js5PlayerInput.KeyType type, KeyCode key) {							//道具系の操作
		if (_HoldObjectPositioner != null && _HoldObjectPositioner.ObjectType == js5World.JSObjectType.toy) //持ち運べるオブジェクトだとボーリングみたいなことできる
		{
			if (type == js5PlayerInput.KeyType.down && key == KeyCode.Space) {
				_PowerGageStart = true;
				_PositionHome = false;
			}
			if (type == js5PlayerInput.KeyType.up && key == KeyCode.Space && _PowerGageStart) {
				_PowerGageStart = false;
				_PowerGage.GageEnabled = false;
				if (MoveToTarget(_Home, Quaternion.identity, 0.7f, 0f, true, 0.0f, 0.7f, ThrowObject, ThrowAfterObject)) {
					_InitRotation = _Home.transform.localRotation;
					_Input.UnsetPrimaryKeyCode(KeyCode.E);
					_Input.UnsetPrimaryKeyCode(KeyCode.Space);
					_Input.MouseLeftLock = false;
					_Input.MouseRightLock = false;
				}
			}
		}										
		
		// E with nothing held walks the mover to the current object and picks it up; E while
		// holding releases it and switches the gauge off.
		if (type == js5PlayerInput.KeyType.down && key == KeyCode.E) { //物体を拾う
			if (_HoldObjectPositioner == null) { //何も持ってねぇよ
				SetMovingPoint();
				if (MoveToTarget(_World.GetCurrentObjectGO(), Quaternion.identity, 0.3f, 0f, true, 0.1f, 0.1f, PickupObject)) {
					_InitRotation = _World.GetCurrentObjectGO().transform.localRotation;
					_Hands.SetRightHandMoveTarget(this.gameObject);
					_Hands.SetRightHandState(HandScript.HandState.movetarget, 0f);
					_Hands.SetRightHandPose(HandScript.RHandPose.none);
					_Sensor.CheckCollision = false;
					_NextSensorActiveTime = float.PositiveInfinity;

					// The gauge is only enabled for objects whose name starts with "ball".
					if (!_PowerGage.GageEnabled && _World.GetCurrentObjectGO().name.StartsWith("ball")) {
						_PowerGage.ResetGageValue();
						_PowerGage.GageEnabled = true;
						_PowerGageLevel = 0.0f;
					}
				}
			} else {//何か持ってる;離す
				_Hands.SetRightHandPose(HandScript.RHandPose.release);
				ReleaseObject();
				_Hands.SetRightHandState(HandScript.HandState.home, 0.5f);
				_NextSensorActiveTime = Time.time + 1.0f;
				if (_PowerGage.GageEnabled) {
					_PowerGage.GageEnabled = false;
				}
			}	
		}
	}
	
	/// <summary>
	/// Character input. Q starts a lift, G a flick, R a punch, E a pinch or, when already holding,
	/// the release; each grab uses MoveToTarget, and hand setup and input locks happen only when
	/// the move was accepted.
	/// </summary>
	private void OperateJSCommand(js5PlayerInput.KeyType type, KeyCode key) { //JS系の操作
		// Lifting is refused while a character is already held.
		if (type == js5PlayerInput.KeyType.down && key == KeyCode.Q && _TargetJSRigidBody == null) { //たかいたかい
			js5Bone.JSBonePart target = _World.GetCurrentJSRoot()._Ghostbone.GetBone(_LiftPartName);
			_InitRotation = target.init_local_rot;
			SetMovingPoint();
			if (MoveToTarget(target.go, Quaternion.LookRotation(_World.GetCurrentJSGo().transform.forward), 0.3f, 0f, true, 0.1f, 0.1f, LiftUpJS)) {
				_Hands.SetLeftHandMoveTarget(this.gameObject);
				_Hands.SetLeftHandState(HandScript.HandState.movetarget, 0f);
				_Sensor.CheckCollision = false;
				_NextSensorActiveTime = float.PositiveInfinity;
				// _Lift is set as soon as the move starts, so OperateLifting receives input
				// already during the approach, with _TargetRoot set by MoveToTarget.
				_Lift = true;
				
				_Input.SetPrimaryKeyCode(KeyCode.Q);
				_Input.SetPrimaryKeyCode(KeyCode.V);
				_Input.SetPrimaryKeyCode(KeyCode.H);
				_Input.SetPrimaryKeyCode(KeyCode.Z);
				_Input.SetPrimaryKeyCode(KeyCode.X);
				_Input.SetPrimaryKeyCode(KeyCode.N);
				_Input.SetPrimaryKeyCode(KeyCode.T);
				_Input.SetPrimaryKeyCode(KeyCode.Alpha2);
				_Input.SetPrimaryKeyCode(KeyCode.Alpha3);
				_Input.SetPrimaryKeyCode(KeyCode.Alpha4);
				_Input.SetPrimaryKeyCode(KeyCode.Alpha5);
				_Input.SetPrimaryKeyCode(KeyCode.Alpha6);
				_Input.SetPrimaryKeyCode(KeyCode.Alpha7);
				_Input.MouseLeftLock = true;
				_Input.MouseRightLock = true;
			}
		}

		if (type == js5PlayerInput.KeyType.down && key == KeyCode.G) { //デコピン
			if (_TargetJSRigidBody == null) {
				_DekopinFire = false;
				js5Bone.JSBonePart dekopin = _World.GetCurrentJSRoot()._Bone.GetBone("Dekopin");
				js5Bone.JSBonePart head = _World.GetCurrentJSRoot()._Bone.GetBone("head");
				// The flick point is placed 0.25 from the head toward the player's eye, then
				// raised 0.15 along the head's up and shifted 0.1 along the eye's right; with the
				// eye straight ahead of the head, it sits just in front of and above the forehead.
				Vector3 pos = (_World.GetPlayerEye().transform.position - head.go.transform.position).normalized * 0.25f;
				pos += head.go.transform.position + head.go.transform.up * 0.15f + _World.GetPlayerEye().transform.right * 0.1f;
				dekopin.go.transform.position = pos;
				_DekopinStep = 1;
				SetMovingPoint();
				// No chase: after the action the mover stays where the forehead point was.
				if (MoveToTarget(dekopin.go, Quaternion.identity, 0.8f, 0.01f, false, 0.2f, 0.25f, DekopinJS)) {
					_InitRotation = dekopin.init_local_rot;
					_Hands.SetRightHandMoveTarget(this.gameObject);
					_Hands.SetRightHandState(HandScript.HandState.movetarget, 0.0f);
					_Hands.SetRightHandPose(HandScript.RHandPose.dekopin01);
					_Input.SetPrimaryKeyCode(KeyCode.G);
				}
			}
			return;
		}
		if (type == js5PlayerInput.KeyType.down && key == KeyCode.R) { //愛の手
			js5Bone.JSBonePart target = _World.GetCurrentJSRoot()._Ghostbone.GetBone("head");
			SetMovingPoint();
			if (MoveToTarget(target.go, Quaternion.identity, 0.8f, 0.01f, false, 0.2f, 0.25f, PunchJS)) {
				_InitRotation = target.init_local_rot;
				_Hands.SetRightHandMoveTarget(this.gameObject);
				_Hands.SetRightHandState(HandScript.HandState.movetarget, 0f);
				_Hands.SetRightHandPose(HandScript.RHandPose.goo);
				_Input.SetPrimaryKeyCode(KeyCode.R);
				_World.GR_PunchCnt++;
			}
			return;
		}
		if (type == js5PlayerInput.KeyType.down && key == KeyCode.E) { //拾う(つまむを押したそう)
			if (_TargetJSRigidBody == null) { //未所持
				_partNo = GetPartIdx();
				js5Bone.JSBonePart target = _World.GetCurrentJSRoot()._Ghostbone.GetBone(_parts[_partNo]);
				_InitRotation = target.init_local_rot;

				SetMovingPoint();
				if (MoveToTarget(target.go, Quaternion.LookRotation(_World.GetCurrentJSGo().transform.forward), 0.3f, 0f, true, 0.1f, 0.1f, PickUpJS)) {
					_Hands.SetRightHandMoveTarget(this.gameObject);
					_Hands.SetRightHandState(HandScript.HandState.movetarget, 0.0f);
					_Hands.SetRightHandPose(HandScript.RHandPose.none);
					_Sensor.CheckCollision = false;
					_NextSensorActiveTime = float.PositiveInfinity;
					Quaternion looker = _World.GetCurrentJSRoot()._transform.rotation;
					if (_partNo == 6) {
						looker = Quaternion.Inverse(looker);
					}
					_World.GR_PickupCnt++;
				}
			} else { //追従中にキーを押したので離す
				if (_HangingAnimation != null) {
					StopCoroutine(_HangingAnimation);
				}
				_HangingAnimation = null;

				_Hands.SetRightHandPose(HandScript.RHandPose.release);
				SeparateJS();
				_Hands.SetRightHandState(HandScript.HandState.home, 0.5f);
				_NextSensorActiveTime = Time.time + 1.0f;
			}
			return;
		}
	}
	
	//手がひもをひっぱってるときは人形をひきよせないといけないのに、人形がいってしまうので
	private void FixedUpdate () {
		if (_TargetJSRigidBody != null) {
			if (_MoveStat == MoverStat.home || _MoveStat == MoverStat.getback) {		//だめじゃん、ひもひっぱるならつかみに行かないと
				_TargetJSRigidBody.MovePosition(_transform.position);

				Quaternion lookToPlayerEye = Quaternion.LookRotation(_World.GetPlayerEye().transform.position - _transform.position);
				if (_Lift) {
					_TargetJSRigidBody.MoveRotation(lookToPlayerEye);
				} else {
					if (_partNo < 2) {
						_TargetJSRigidBody.MoveRotation(_transform.rotation);
					} else {
						_TargetJSRigidBody.MoveRotation(lookToPlayerEye);
					}
				}
			}
		}
	}

	/// <summary>
	/// Either argument left null falls back to _Home, so calling it with no arguments restores the
	/// default.
	/// </summary>
	public void SetMovingPoint(
			Transform home = null, //home位置を使いたい場合に
			Transform end = null) //end位置を使いたい場合に
	{
		if (home == null) {
			_HomeTransform = _Home.transform;
		} else {
			_HomeTransform = home;
		}
		
		if (end == null) {
			_EndTransform = _Home.transform;
		} else {
			_EndTransform = end;
		}
	}
	
	/// <summary>
	/// Advances the move cycle one frame; returns false only in the home phase.
	/// </summary>
	private bool MovingAction() {
		//ホーム位置に戻ってくるだけ
		if (_MoveStat == MoverStat.home) {
			js5World.GameField gf = _World.GetField(_transform.position);
			// Floor clamp: with a field height of 1.0 on an ordinary field the minimum is 1.25, so
			// a home point at y 1.1 is followed at y 1.25; "TANK_BASE" gets 0.3 instead of 0.25.
			float floorHeight = gf.height + (gf.name == "TANK_BASE" ? 0.3f : 0.25f);
			Vector3 currentPlayerPos = _HomeTransform.position;
			if (currentPlayerPos.y < floorHeight) {
				currentPlayerPos.y = floorHeight;
			}
			_transform.position = Vector3.Lerp(_transform.position, currentPlayerPos, _ChaseDelay);
			_transform.rotation = _HomeTransform.rotation;
			return false;
		}
		//対象の位置に突入する
		if (_MoveStat == MoverStat.moveto) {
			_transform.position = Vector3.Lerp(_transform.position, _TargetGO.transform.position, _ToSpeed);
			// Arrival means within 0.1 units, since 0.01 is the squared distance.
			if ((_transform.position - _TargetGO.transform.position).sqrMagnitude < 0.01f) {
				_MoveStat = MoverStat.beforewait;
				_MoveWaitTime = Time.time + _BeforeWait;
			
			} else if (_ActionTimeout < Time.time) { //まともに動いていないときはアクションタイムアウト
				_MoveStat = MoverStat.getback;
			}
            return true;
		}
		//停止したまま次の行動まで待つ
		if (_MoveStat == MoverStat.beforewait) {
			_transform.position = _TargetGO.transform.position;
			if (_MoveWaitTime < Time.time) {
				_MoveStat = MoverStat.action;
			}
		}
		//アクションを実行する
		else if (_MoveStat == MoverStat.action) {
			// The target's local rotation is forced to _InitRotation before the mover copies its
			// world rotation, so the hand orientation stays fixed while the action runs.
			_transform.position = _TargetGO.transform.position;
			_TargetGO.transform.localRotation = _InitRotation;
			_transform.rotation = _TargetGO.transform.rotation;
			if (_ActionArrived()) {
				_MoveStat = MoverStat.afterwait;
				_MoveWaitTime = Time.time + _AfterWait;
				_NoChasePosition = _TargetGO.transform.position;
			}
		}
		//アクションを終了して、次の動きを停止したまま待つ
		else if (_MoveStat == MoverStat.afterwait) {
			if (_ChaseTarget) {
				_transform.position = _TargetGO.transform.position;
			} else {
				_transform.position = _NoChasePosition;
			}
			_TargetGO.transform.localRotation = _InitRotation;
			_transform.rotation = _TargetGO.transform.rotation;
			if (_MoveWaitTime < Time.time) {
				_MoveStat = MoverStat.getback;
			}
		}
		//もとの位置に戻る
		else if (_MoveStat == MoverStat.getback) {
			_transform.position = Vector3.Lerp(_transform.position, _EndTransform.position, _BackSpeed);
			_transform.rotation = Quaternion.Slerp(_transform.rotation, _EndTransform.rotation, _BackSpeed);
			// Within 0.1 units the cycle ends: rotation snaps, _TargetGO clears so MoveToTarget
			// accepts a new move, and the terminate callback runs last.
			if ((_transform.position - _EndTransform.position).sqrMagnitude < 0.01f) {
				_MoveStat = MoverStat.home;
				_transform.rotation = _EndTransform.rotation;
				_TargetGO = null;
				if (_ActionTerminated != null) {
					_ActionTerminated();
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Head stroking while V is held. Step 0 moves the hand to the front hair, 1 starts stroking, 2
	/// sets the calm pose and clears both danger flags, and 3 repeats every 0.05 s. Step 3 plays
	/// one voice every 2 s, raising Happy by 10 and lowering Danger by 10 each time. Releasing V
	/// ends the loop and runs the cleanup at the bottom.
	/// </summary>
	private IEnumerator czNaderiHead(js5Root root) {                    // 頭撫でなでアニメ
		float nextNaderiTime = 0f;
		float nextHeadTime = 0f;
		float furufuruChest = 1.5f;

		float happyStart = 0f;
		int naderiStep = 0;
		int happyStep = 0;
		while (_NaderiHead) {
			yield return null;
			
			// naderi時間のチェック
			if (nextNaderiTime >= Time.time) {
				continue;
			}

			switch (naderiStep) {
			case 0:
				_Hands.SetRightHandMoveTarget(root._Bone.GetBone("front_hair01").go);
				_Hands.SetRightHandState(HandScript.HandState.movetarget, 0f);
				_Hands.SetRightHandPose(HandScript.RHandPose.naderi);
				naderiStep++;
				nextNaderiTime = Time.time + 0.25f;
				break;
			
			case 1:
				_Hands.StartNaderi();
				naderiStep++;
				nextNaderiTime = Time.time + 0.1f;
				break;

			case 2:
				root._Sound.PlayVoice(js5SndMap.VoiceMap.C06_ちゃーあq, 1.0f, 0.0f, false);
				root._Face.SetFaceType(js5Face.JsFacePreset.半目寝ぼけ);
				root._BC.RotateBoneLocal("upper_arm.L", new Vector3(90f, 0f, 0f), 0.1f, "chest", null);
				root._BC.RotateBoneLocal("upper_arm.R", new Vector3(90f, 0f, 0f), 0.1f, "chest", null);
				root._BC.RotateBoneLocal("forearm.L", new Vector3(0f, -30f, -50f), 0.2f, "upper_arm.L", null);
				root._BC.RotateBoneLocal("forearm.R", new Vector3(0f, 30f, 50f), 0.2f, "upper_arm.R", null);
				root._BC.RotateBoneLocal("thigh.L", new Vector3(150f, 0f, 20f), 0.1f, "hips", null);
				root._BC.RotateBoneLocal("thigh.R", new Vector3(150f, 0f, -20f), 0.1f, "hips", null);
				naderiStep++;
				// Example: if step 2 runs at time T, the first happy voice comes between T+2.5 and
				// T+4, and each later one 2 s after the previous.
				nextNaderiTime = happyStart = Time.time + UnityEngine.Random.Range(0.5f, 2.0f);
				happyStep = 0;
				_LiftDangerMode = false;
				// Reaching this step is the only place that clears both danger flags.
				_SetLiftDangerMode = false; //LifeDangerに到達したらモードを戻す
				break;

			case 3:
				//笑った音が1，2回なったらもう十分だろう・・・・・後半はアニメが進行していくよ
				if (happyStart + 2 < Time.time) {
					if (happyStep == 0) {
						root._Sound.PlayVoice(js5SndMap.VoiceMap.C04_茶亜qu, 1.0f, 0.0f, false);
					}
					if (happyStep == 1) {
						root._Sound.PlayVoice(js5SndMap.VoiceMap.TCH09_手っ地ーq, 1.0f, 0.0f, false);
					}
					if (happyStep == 2) {
						root._Sound.PlayVoice(js5SndMap.VoiceMap.TCU05_テチュゥq, 1.0f, 0.0f, false);
					}
					if (happyStep >= 3) {
						root._Sound.PlayVoice(js5SndMap.VoiceMap.TH02_テ火q, 1.0f, 0.0f, false);
					}
					if (happyStep >= 4) {
						root._Sound.PlayVoiceRandom(new js5SndMap.VoiceMap[] { js5SndMap.VoiceMap.TE07_てっr, js5SndMap.VoiceMap.none, js5SndMap.VoiceMap.none}, null, 0f, false);
					}
					happyStep++;
					happyStart = Time.time;

					root._Live.Happy += 10f;
					root._Live.Danger -= 10f;
				}
				//無表情になったよ？
				if (nextHeadTime < Time.time) {
					// For the mukanjou_breath behaviour the head stops turning from happyStep 2
					// on.
					if (root._Live.JSBEhav != js5LiveMgr.JSBehavType.mukanjou_breath || happyStep < 2) {
						root._BC.RotateBoneLocal("head", new Vector3(UnityEngine.Random.Range(-15f, 0f), 10f * _Hands.GetNaderiDir(), UnityEngine.Random.Range(-5f, 5f)), 0.25f, "neck", null);
					}
					nextHeadTime = Time.time + 0.3f;
				}
				if (happyStep == 0) {
					root._Face.SetFaceType(js5Face.JsFacePreset.笑顔中);
				}
				if (happyStep == 1) {
					root._Face.SetFaceType(js5Face.JsFacePreset.笑顔大);
					root._BC.RotateBoneLocal("chest", new Vector3(0, furufuruChest, 0), 0.1f, "hips", null);
					furufuruChest *= -1;
				}
				if (happyStep >= 2) {
					root._Face.SetFaceType(js5Face.JsFacePreset.恍惚);
					root._BC.RotateBoneLocal("chest", new Vector3(0, furufuruChest, 0), 0.05f, "hips", null);
					furufuruChest *= -1;
				}
				if ((happyStep == 3) && (root._Live.JSBEhav == js5LiveMgr.JSBehavType.mukanjou_breath)) {
					root._Emotion.Namida(true);
				}
				//糞虫ちゃんのたまったもんが出てくる？
				if ((happyStep == 4) && (root._Live.JSBEhav == js5LiveMgr.JSBehavType.糞蟲)) {
					root._Live.UnkoTankValue = 200;
				}
				//巨人化が進行しきったので昇天するぞ
				if ((happyStep == 4) && (root._Live.JSBEhav == js5LiveMgr.JSBehavType.mukanjou_breath)) {
					naderiStep = 99;
				}
				nextNaderiTime = Time.time + 0.05f;
				
				break;
			// The death sequence runs inside one loop iteration with its own waits, so releasing V
			// no longer stops it; it ends with yield break and skips the cleanup below.
			case 99:
				//パキン音で巨人化が終わるよ
				root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE29_Pakin, 0.0f, 0.0f);
				//死亡状態にも変えていくの
				root._Ghost.AutoRecover = false;
				root._Emotion.Namida(true);                             // 泣き出すよ？
				root._Anim.SetLayerWeight(1, 0f);
				root._Live.LiveStatValue = js5LiveMgr.LiveStat.dead;
				_Hands.SetRightHandState(HandScript.HandState.home, 0.0f);
				//巨人化アニメが終わったのでしずかになるよ
				yield return new WaitForSeconds(2.0f);
				root._BC.ReturnToRotation("head", 0.1f, "neck");
				root._BC.ReturnToRotation("chest", 0.1f, "hips");
				root._BC.ReturnToRotation("upper_arm.L", 0.15f, "chest");
				root._BC.ReturnToRotation("upper_arm.R", 0.15f, "chest");
				root._BC.ReturnToRotation("forearm.L", 0.2f, "upper_arm.L");
				root._BC.ReturnToRotation("forearm.R", 0.2f, "upper_arm.R");
				root._BC.ReturnToRotation("thigh.R", 0.25f, "hips");
				root._BC.ReturnToRotation("thigh.L", 0.25f, "hips");
				//たかいたかいしてあるHUD出していると煩いので消す
				_World.GetHUD().PrintLiftText(false, false, false, false);
						
				yield return new WaitForSeconds (2.0f);
				root._Live.UnkoTankValue = 200f;
				root._UM.OmoraFire();
				
				yield return new WaitForSeconds(2.0f);
				root._Live.UnkoTankValue = 200f;
				root._UM.OmoraFire();
				//情報取集とかコレクション埋めする
                if (root._World.GR_MinLivingJSTime > root._Live.LifeTime) {
                    root._World.GR_MinLivingJSTime = root._Live.LifeTime;
                }
				//情報表示
				string infoText = root._Live.MyName;
				// An empty name becomes a fixed placeholder, and names over 7 characters are cut
				// to 7.
				if (infoText == string.Empty) {
					infoText = "名無し";
				} else if (infoText.Length > 7) {
					infoText = infoText.Substring(0, 7);
				}
				infoText += " ちゃんが【昇天】しました。\n飼育期間：" + root._Live.LifeTimePrint();
				_Hands.StopNaderi();
				root._World.PrintInfo(infoText);
				yield break;

			}
		}
		// Cleanup after V is released: tears and blush off, hand home, arms eased back.
		root._Emotion.Namida(false);

		_Hands.StopNaderi();
  		_Hands.SetRightHandState(HandScript.HandState.home, 0.1f);
		root._Emotion.HohoAka(false);
		root._BC.ReturnToRotation("upper_arm.L", 0.1f, "chest");
		root._BC.ReturnToRotation("upper_arm.R", 0.1f, "chest");
		root._BC.ReturnToRotation("forearm.L", 0.1f, "upper_arm.L");
		root._BC.ReturnToRotation("forearm.R", 0.1f, "upper_arm.R");
		
	}
	
	// 頭をブチブチ
	private enum HairType { //抜ける髪の種類
		Front, //前髪
		Back	//後髪
	}

	public enum HandsType {
		none,
		pickup,
		lift
	}

	/// <summary>
	/// Phases of the move cycle in the order MovingAction walks them.
	/// </summary>
	public enum MoverStat {
		home,
		moveto,
		beforewait,
		action,
		afterwait,
		getback
	}
	

	/// <summary>
	/// Hair plucking while Z or X is held. The first loop keeps a dummy head copied onto the
	/// character's pose and steps through grab, surprise and struggle until the hair snaps;
	/// releasing the key first leaves that loop with mushiri false and goes straight to the
	/// cleanup. After the snap the second loop plays the aftermath from step 4 or 8, and pressing
	/// the other hair key aborts it.
	/// </summary>
	private IEnumerator czPluckHair(HairType type, js5Root root) {
		
		float footL = 150;
		float footR = -150;
		float armL = 40;
		float armR = 40;
		float head = 2.5f;
		
		int pluckStep = 0;
		int pullStep = 0;
		float nextDoStep = 0.0f;
		float jitaBata = 0.2f;
		float jitaBataStartTime = 0.0f;
		float oroOroStartTime = 0.0f;
		bool mushiri = false;
		GameObject targetPluckHair = null;
		
		Transform dmHips = null, dmSpine = null, dmChest = null, dmNeck = null, dmHead = null;
		Transform dmFront1 = null, dmFront2 = null;
		Transform dmBackL1 = null, dmBackL2 = null, dmBackL3 = null, dmBackL4 = null;
		Transform dmBackR1 = null, dmBackR2 = null, dmBackR3 = null, dmBackR4 = null;

		//JSBoneのトランスフォームをキャッシュしておく
		Transform rtHips = root._Bone.GetBone("hips").tr, rtSpine = root._Bone.GetBone("spine").tr, rtChest = root._Bone.GetBone("chest").tr, rtNeck = root._Bone.GetBone("neck").tr, rtHead = root._Bone.GetBone("head").tr;
		Transform rtFront1 = root._Bone.GetBone("front_hair01").tr, rtFront2 = root._Bone.GetBone("front_hair02").tr;
		Transform rtBackL1 = root._Bone.GetBone("back_hair01.L").tr, rtBackL2 = root._Bone.GetBone("back_hair02.L").tr, rtBackL3 = root._Bone.GetBone("back_hair03.L").tr, rtBackL4 = root._Bone.GetBone("back_hair04.L").tr;
		Transform rtBackR1 = root._Bone.GetBone("back_hair01.R").tr, rtBackR2 = root._Bone.GetBone("back_hair02.R").tr, rtBackR3 = root._Bone.GetBone("back_hair03.R").tr, rtBackR4 = root._Bone.GetBone("back_hair04.R").tr;

		//抜ける前に決めぽず
		while ((_PluckHairFront || _PluckHairBack) && !mushiri) {
			// The dummy matching the hair type is chosen and its bones cached on the first pass
			// only.
			if (targetPluckHair == null) {
				if (type == HairType.Front) {
					targetPluckHair = _HairFrontDummy;
				} else {
					targetPluckHair = _HairBackDummy;
				}

				js5Bone dummyHairBone = targetPluckHair.GetComponent<js5Bone>();
				dmHips = dummyHairBone.GetBone("hips").tr;
				dmSpine = dummyHairBone.GetBone("spine").tr;
				dmChest = dummyHairBone.GetBone("chest").tr;
				dmNeck = dummyHairBone.GetBone("neck").tr;
				dmHead = dummyHairBone.GetBone("head").tr;
				dmFront1 = dummyHairBone.GetBone("front_hair01").tr;
				dmFront2 = dummyHairBone.GetBone("front_hair02").tr;
				dmBackL1 = dummyHairBone.GetBone("back_hair01.L").tr;
				dmBackL2 = dummyHairBone.GetBone("back_hair02.L").tr;
				dmBackL3 = dummyHairBone.GetBone("back_hair03.L").tr;
				dmBackL4 = dummyHairBone.GetBone("back_hair04.L").tr;
				dmBackR1 = dummyHairBone.GetBone("back_hair01.R").tr;
				dmBackR2 = dummyHairBone.GetBone("back_hair02.R").tr;
				dmBackR3 = dummyHairBone.GetBone("back_hair03.R").tr;
				dmBackR4 = dummyHairBone.GetBone("back_hair04.R").tr;
			}
			yield return null;
			
			//決定した引き抜く対象(ダミー人形)が制御する対象(実際の人形)と位置をあわせる
			targetPluckHair.transform.position = root._transform.position;
			dmHips.position = rtHips.position;
			dmSpine.position = rtSpine.position;
			dmChest.position = rtChest.position;

			dmHips.rotation = rtHips.rotation;
			dmSpine.rotation = rtSpine.rotation;
			dmChest.rotation = rtChest.rotation;

			dmNeck.position = rtNeck.position;
			dmHead.position = rtHead.position;
			dmNeck.rotation = rtNeck.rotation;
			dmHead.rotation = rtHead.rotation;
			if (type == HairType.Front) {
				dmFront1.position = rtFront1.position;
				dmFront2.position = rtFront2.position;

				dmFront1.rotation = rtFront1.rotation;
				dmFront2.rotation = rtFront2.rotation;
			} else {
				dmBackL1.position = rtBackL1.position;
				dmBackL2.position = rtBackL2.position;
				dmBackL3.position = rtBackL3.position;
				dmBackL4.position = rtBackL4.position;
				
				dmBackL1.rotation = rtBackL1.rotation;
				dmBackL2.rotation = rtBackL2.rotation;
				dmBackL3.rotation = rtBackL3.rotation;
				dmBackL4.rotation = rtBackL4.rotation;

				dmBackR1.position = rtBackR1.position;
				dmBackR2.position = rtBackR2.position;
				dmBackR3.position = rtBackR3.position;
				dmBackR4.position = rtBackR4.position;
				
				dmBackR1.rotation = rtBackR1.rotation;
				dmBackR2.rotation = rtBackR2.rotation;
				dmBackR3.rotation = rtBackR3.rotation;
				dmBackR4.rotation = rtBackR4.rotation;
			}
			if (nextDoStep >= Time.time) {
				continue;
			}
			
			//実際の人形にアニメーションを適応する
			switch (pluckStep) {
			case 0:
				//つまんでひっぱる

				//髪の毛をつまんだ角度に回転させます
				if (type == HairType.Front) {
					root._BC.RotateBoneLocal("front_hair02", new Vector3(-60f, 0, 0), 0.15f, "head", null);
					_Hands.SetRightHandMoveTarget(root._Bone.GetBone("front_hair03").go);
					_Hands.SetRightHandState(HandScript.HandState.movetarget, 0f);
				    _Hands.SetRightHandPose(HandScript.RHandPose.pick);
				} else {
					root._BC.RotateBoneLocal("back_hair01.L", new Vector3(-20f, 0, 0), 0.15f, "head", null);
					root._BC.RotateBoneLocal("back_hair01.R", new Vector3(-20f, 0, 0), 0.15f, "head", null);
					_Hands.SetRightHandMoveTarget(root._Bone.GetBone("back_hair04.R").go);
					_Hands.SetRightHandState(HandScript.HandState.movetarget, 0f);
					_Hands.SetRightHandPose(HandScript.RHandPose.nigiri);
				}
				root._Face.SetFaceType(js5Face.JsFacePreset.笑顔中);
				pluckStep++;
				break;
				
			case 1:
				//むしょぶしょってなる
				float voiceLength = root._Sound.PlayVoiceRandom(new js5SndMap.VoiceMap[]{js5SndMap.VoiceMap.TE06_てーq, js5SndMap.VoiceMap.TCA09_手u茶q}, new float[]{0.5f, 0.5f}, 0f, false);
				if (type == HairType.Front) {
					root._BC.RotateBoneLocal("head", new Vector3(-40, 0, 0), 0.25f + voiceLength, "neck", null);
				} else {
					root._BC.RotateBoneLocal("head", new Vector3(10, 0, 0), 0.5f + voiceLength, "neck", null);
				}
				root._Face.SetFaceType(js5Face.JsFacePreset.オドロキ);
				// The next step waits for the voice; the struggle timing also counts from its end.
				nextDoStep = Time.time + voiceLength;
				pluckStep++;
				jitaBataStartTime = Time.time + voiceLength;
				break;

			case 2:
				//抜け毛でじたばたしながらひっぱってやるんだから

				//じたばたアニメ
				if (pullStep > 0) {
					if (type == HairType.Front) {
						root._BC.RotateBoneLocal("head", new Vector3(-40f, head,	0f), jitaBata, "neck", null);
					} else {
						root._BC.RotateBoneLocal("head", new Vector3(10f, head,	0f), jitaBata, "neck", null);
					}
				}
				root._BC.RotateBoneLocal("upper_arm.L", 	new Vector3(60, 0, armL), 	jitaBata, "chest", null);
				root._BC.RotateBoneLocal("upper_arm.R", 	new Vector3(60, 0, armR), 	jitaBata, "chest", null);
				root._BC.RotateBoneLocal("thigh.L",			new Vector3(footL, 0, 0),	jitaBata, "hips", null);
				root._BC.RotateBoneLocal("thigh.R",			new Vector3(footR, 0, 0),	jitaBata, "hips", null);
				head  *= -1;
				footL *= -1;
				footR *= -1;
				armL  *= -1;
				armR  *= -1;

				// Limb targets flip sign each beat; with jitaBata 0.2 a beat comes every 0.18 s,
				// and after the switch to 0.1 every 0.08 s.
				nextDoStep = Time.time + jitaBata - 0.02f; //秒後

				//引っ張ってるアニメのシーケンス
				if (pullStep == 2 && jitaBataStartTime + 3 < Time.time) {
					pluckStep++;
				}
				if (pullStep == 1 && jitaBataStartTime + 1.2f < Time.time) {
					root._Face.SetFaceType(js5Face.JsFacePreset.苦痛中);
					root._Sound.PlayVoice(js5SndMap.VoiceMap.HY15_テギャーーーq, 0.8f, 0f, false);
					root._Emotion.Namida(true);
					jitaBata = 0.1f;
					pullStep++;
				}
				if (pullStep == 0 ) {
					root._Face.SetFaceType(js5Face.JsFacePreset.苦痛小);
					root._Sound.PlayVoice(js5SndMap.VoiceMap.HY07_チャーe_驚, 0.8f, 0f, false);
					pullStep++;
				}
				break;

			case 3:
				//プチーんと髪の毛がはずれたつながったままだけど
				targetPluckHair.transform.parent = _RightHandObject.transform;
				if (type == HairType.Front) {
					dmHead.position -= new Vector3(0f, 0.05f, 0f);
					dmFront1.position += new Vector3(0f, 0.03f, 0f);
					dmFront2.position += new Vector3(0f, 0.03f, 0f);
				} else {
					dmHead.position += new Vector3(0f, 0.1f, 0f);
				}
				// Each pluck adds 50 Danger, sets the matching hair value to 0, and counts in the
				// world statistics.
				root._Live.Danger += 50; 
				root._Face.SetFaceType(js5Face.JsFacePreset.苦痛大);
				root._Sound.PlayVoice(js5SndMap.VoiceMap.HY17_テスッe_弱, 0.8f, 0f, false);
				root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE36_SNAPPING, 1.0f, 0.0f);
				if (type == HairType.Front) {
					root._Live.HairFrontSet = 0;
					root._BC.RotateBoneLocal("head", new Vector3(-80, 0, 0), 0.05f, "neck", null);
					_World.GR_HairFrontPluckCnt++;
				} else {
					root._Live.HairBackSet = 0;
					root._BC.RotateBoneLocal("head", new Vector3(80, 0, 0), 0.05f, "neck", null);
					_World.GR_HairBackPluckCnt++;
				}
				// The HUD is refreshed with the new hair state so the plucked option disappears.
				_World.GetHUD().PrintLiftText(true, root._Live.HairFront == 1, root._Live.HairBack == 1, root._Live.MyName != string.Empty);
				_Hands.SetRightHandMoveTarget(_HangUpperTarget);
				root._BC.RotateBoneLocal("upper_arm.L",		new Vector3(90, 0, 0), 0.05f, "chest", null);
				root._BC.RotateBoneLocal("upper_arm.R",		new Vector3(90, 0, 0), 0.05f, "chest", null);
				root._BC.RotateBoneLocal("thigh.L",			new Vector3(150, 0, 0), 0.05f, "hips", null);
				root._BC.RotateBoneLocal("thigh.R",			new Vector3(150, 0, 0), 0.05f, "hips", null);
				root._Face.SetFaceType(js5Face.JsFacePreset.怒り小);
				nextDoStep = Time.time + 0.05f;
				// The first pluck continues at step 4, the second jumps to step 8.
				if (root._Live.HairPluckCnt == 0) {
					pluckStep++;
				}
				if (root._Live.HairPluckCnt == 1) {
					pluckStep = 8;
				}

				// Setting _SetLiftDangerMode here makes czLiftingAnimation switch to its danger
				// loop when this coroutine returns.
				mushiri = true; //抜けた後のモデルが変わるまでの一連のアニメーション開始フラグ
				_SetLiftDangerMode = true; //LifeDangerに移行するよ
				root._Live.HairPluckCnt++;
				break;
			}
		}

		//抜けた後のアニメーション
		while (mushiri) {
			yield return null;

			//別の髪を抜こうとしたら中断
			if ((_PluckHairFront && type == HairType.Back) || (_PluckHairBack && type == HairType.Front)) {
				ResetHairParts();
				yield break;
			}
			if (nextDoStep >= Time.time) {
				continue;
			}

			switch (pluckStep) {
			case 4:
				if (type == HairType.Front) {
					root._BC.RotateBoneLocal("head", new Vector3(30, 0, 0), 0.05f, "neck", null);
				} else {
					root._BC.RotateBoneLocal("head", new Vector3(-30, 0, 0), 0.05f, "neck", null);
				}
				nextDoStep = Time.time + 0.05f;
				pluckStep++;
				break;

			case 5:
				root._BC.RotateBoneLocal("head",			new Vector3(0, 0, 0), 0.05f, "neck", null);
				nextDoStep = Time.time + 2.0f;
				pluckStep++;
				oroOroStartTime = Time.time;
				// Steps 5 and 6 swing the head between +30 and −30 once per second for about four
				// seconds.
				head = 30f;
				break;
			case 6:
				//おろおろするあにめ
				root._BC.RotateBoneLocal("head",			new Vector3(0, head, 0), 1.0f, "neck", null);
				root._Face.SetFaceType(js5Face.JsFacePreset.none);
				if (pullStep == 3) {
					root._Sound.PlayVoice(js5SndMap.VoiceMap.TE03_テq, 0.5f, 0f, false);
					pullStep++;
				}
				head  *= -1;
				nextDoStep = Time.time + 1.0f;
				if (oroOroStartTime + 4 < Time.time) {
					pluckStep++;
				}
				break;

			case 7:
				//はわわあにめ
				root._BC.RotateBoneWorld("head", _World.GetPlayerEye(), 0.2f, "neck", true, null);
				root._Sound.PlayVoice(js5SndMap.VoiceMap.TE06_てーq, 0.5f, 0f, false);
				nextDoStep = Time.time + 2f;
				pluckStep++;
				break;

			case 8:
				//バランスととるあにめ
				root._Face.SetFaceType(js5Face.JsFacePreset.苦痛大);
				root._Sound.PlayVoice(js5SndMap.VoiceMap.HY20_テチャァァァァァァq, 0.8f, 0f, false);
				root._BC.RotateBoneLocal("forearm.L", new Vector3(0f, -30f, -80f), 0.05f, "upper_arm.L", null);
				root._BC.RotateBoneLocal("forearm.R", new Vector3(0f, 30f, 80f), 0.05f, "upper_arm.R", null);
				root._BC.RotateBoneLocal("thigh.L",			new Vector3(90, 0, 0), 0.05f, "hips", null);
				root._BC.RotateBoneLocal("thigh.R",			new Vector3(90, 0, 0), 0.05f, "hips", null);
				pluckStep++;
				oroOroStartTime = Time.time;
				// Step 9 shakes the head ±5 every 0.05 s for two seconds, then step 10 ends the
				// loop.
				head = 5;
				break;

			case 9:
				//あわわあにめえんど
				root._BC.RotateBoneLocal("head", new Vector3(-30, head, 0), 0.05f, "neck", null);
				head  *= -1;
				nextDoStep = Time.time + 0.05f;
				if (oroOroStartTime + 2 < Time.time) {
					pluckStep++;
				}
				break;
			case 10:
				mushiri = false;
				break;
			}
		}

		//終了処理
		ResetHairParts();
		root._BC.ReturnToRotation("front_hair02", 0.0f, "head");
		root._BC.ReturnToRotation("back_hair01.L", 0.0f, "head");
		root._BC.ReturnToRotation("back_hair01.R", 0.0f, "head");
		root._BC.DequeRotate("chest");
		root._BC.DequeRotate("forearm.L");
		root._BC.DequeRotate("forearm.R");
		root._Emotion.Namida(false);
		_Hands.SetRightHandMoveTarget(_HangUpperTarget);
		_Hands.SetRightHandState(HandScript.HandState.home, 0.5f);
	}
	
	/// <summary>
	/// Unparents both dummy heads and parks them at a fixed point, so neither follows the hand any
	/// more.
	/// </summary>
	private void ResetHairParts() {
		_HairBackDummy.transform.parent = null;
		_HairBackDummy.transform.position = new Vector3(0f, -10f, 0f);
		_HairBackDummy.transform.rotation = Quaternion.identity;
		_HairFrontDummy.transform.parent = null;
		_HairFrontDummy.transform.position = new Vector3(0f, -10f, 0f);
		_HairFrontDummy.transform.rotation = Quaternion.identity;		
	}
	
	/// <summary>
	/// Stopping the coroutine from outside skips the lines in czLiftingAnimation that re-enable the
	/// hair springs, so both are re-enabled here.
	/// </summary>
	private void StopPluckAnimation(js5Root root) {
		if (_PluckAnimation != null) {
			StopCoroutine(_PluckAnimation);
		}
		root._Hair.EnableFrontHairSpring(true);
		root._Hair.EnableBackHairSpring(true);
		_PluckAnimation = null;
	}
	
	/// <summary>
	/// Swinging while lifted, until death (yield break) or StopCoroutine from OperateLifting. The
	/// outer loop alternates a calm loop, which looks at the player, and a danger loop, which
	/// swings the head; the start mode follows the character's danger level. Pluck, stroke and
	/// head-spin coroutines are awaited with yield return, so the swinging pauses while they run.
	/// </summary>
	private IEnumerator czLiftingAnimation(js5Root root) { //たかいたかい（ぶらぶら）Anim
		if (root._Live.LiveStatValue == js5LiveMgr.LiveStat.dead) {
			yield break;
		}
		
		_World.GetHUD().PrintLiftText(true, root._Live.HairFront == 1, root._Live.HairBack == 1, root._Live.MyName != string.Empty);
		
		_LiftDangerMode = false;
		//たかいたかい開始時に不愉快状態だとラフィングモードで開始
		if (root._Think.DLevel != js5Think.JSDangerLegel.low && root._Think.DLevel != js5Think.JSDangerLegel.none) {
			_LiftDangerMode = true;
		}

		if (_LiftDangerMode) {
			root._Sound.PlayVoice(js5SndMap.VoiceMap.HY19_テチャァq_驚, 0.5f, 0f, false);
		} else {
			root._Sound.PlayVoice(js5SndMap.VoiceMap.TCH06_手ちq, 0.5f, 0f, false);
		}
		yield return new WaitForSeconds(0.1f);
		
		string myName = root._Live.MyName;
		
		//色々な場合（ユニークラフィング・ヘアラフィング・ダンザイのち通常）
		while (true) {
			// Timers and swing directions are reset each time the loop switches mode.
			int loopCnt = 0;
			float headDir = 30f, FLDir = 150, FRDir = -150f, ALDir = 30f, ARDir = 30f, CHDir = 5f;
			float headDelta = 0f, CHDelta = 0f, FLDelta = 0f, FRDelta = 0f, ALDelta = 0f, ARDelta = 0f;
			float nextVoiceTime = 0f;
			float nextExpressionTime = 0f;

			//危険ならない場合(基本ここを実行します)
			if (!_LiftDangerMode) {
				float moveSec = 0.2f;
				float FLSec = moveSec + 0.04f, FRSec = moveSec + 0.08f, ALSec = moveSec + 0.02f, ARSec = moveSec + 0.06f, CHSec = moveSec;
				ALDir = ARDir = 5f;

				while (true) {
					//プレイヤを見る
					root._BC.RotateBoneWorld("head", _World.GetPlayerEye(), 0.2f, "neck", true, null);
					if (CHDelta > CHSec) {
						root._BC.RotateBoneLocal("chest", new Vector3(UnityEngine.Random.Range(-15f, 0f), 0f, CHDir), CHSec * 2, "hips", null);
						CHDelta = 0;
						CHDir *= -1;
					}
					if (ALDelta > ALSec) {
						//腕ぶんぶん
						root._BC.RotateBoneLocal("upper_arm.L", new Vector3(UnityEngine.Random.Range(-20f, 20f), 0f, 40), ALSec, "chest", null);
						ALDelta = 0f;
						ALDir *= -1;
					}
					if (ARDelta > ARSec) {
						root._BC.RotateBoneLocal("upper_arm.R", new Vector3(UnityEngine.Random.Range(-20f, 20f), 0f, -40), ARSec, "chest", null);
						ARDelta = 0f;
						ARDir *= -1;
					}
					//足ぶんぶん
					if (FLDelta > FLSec) {
						root._BC.RotateBoneLocal("thigh.L", new Vector3(FLDir, 0f, UnityEngine.Random.Range(-5f, 5f)), FLSec, "hips", null);
						FLDelta = 0;
						FLDir *= -1;
					}
					if (FRDelta > FRSec) {
						root._BC.RotateBoneLocal("thigh.R", new Vector3(FRDir, 0f, UnityEngine.Random.Range(-5f, 5f)), FRSec, "hips", null);
						FRDelta = 0;
						FRDir *= -1;
					}
					// Each pass adds Time.deltaTime plus 0.18; with 0.016 s frames that is about
					// 0.196, so the thighs (limits 0.24 and 0.28) flip every second pass and the
					// chest, counting half, every third.
					headDelta += Time.deltaTime + moveSec - 0.02f;
					CHDelta += (Time.deltaTime + moveSec - 0.02f) / 2f;
					FLDelta += Time.deltaTime + moveSec - 0.02f;
					FRDelta += Time.deltaTime + moveSec - 0.02f;
					ALDelta += Time.deltaTime + moveSec - 0.02f;
					ARDelta += Time.deltaTime + moveSec - 0.02f;

					if (nextVoiceTime < Time.time) {
						//しゃべるよ
						root._Face.SetFaceType(js5Face.JsFacePreset.笑顔中);
						float voiceLength = root._Sound.PlayVoiceRandom(new js5SndMap.VoiceMap[] {
							js5SndMap.VoiceMap.TCH01_テちぃ,
							js5SndMap.VoiceMap.TCU03_テチュqu_短,
							js5SndMap.VoiceMap.C05_ちゃーd,
							js5SndMap.VoiceMap.none,
							js5SndMap.VoiceMap.none,
							js5SndMap.VoiceMap.none
						}, new float[] {
							0.5f,
							0.5f,
							0.5f,
							0.0f,
							0.0f,
							0.0f
						}, 0f, false);
						nextVoiceTime = Time.time + UnityEngine.Random.Range(2.5f, 3.5f);
						nextExpressionTime = Time.time + voiceLength + 0.1f;
					}
					if (nextExpressionTime < Time.time) {
						//ひょうじょうえりあ
						root._Face.SetFaceType(js5Face.JsFacePreset.普通明るい);

						//作り込んだ時は一回だけやる
						nextExpressionTime = float.PositiveInfinity;
					}

					if (_PluckHairFront || _PluckHairBack) {
						if (_PluckHairFront) {
							root._Hair.EnableFrontHairSpring(false);
							_PluckAnimation = czPluckHair(HairType.Front, root);
							yield return StartCoroutine(_PluckAnimation);
							_PluckAnimation = null;
							root._Hair.EnableFrontHairSpring(true);
						}
						if (_PluckHairBack) {
							root._Hair.EnableBackHairSpring(false);
							_PluckAnimation = czPluckHair(HairType.Back, root);
							yield return StartCoroutine(_PluckAnimation);
							_PluckAnimation = null;
							root._Hair.EnableBackHairSpring(true);
						}
						// After a pluck that set the flag, the calm loop breaks and the outer loop
						// restarts in danger mode.
						if (_SetLiftDangerMode) {
							_LiftDangerMode = true;
							break;
						}
					}
					
					if (_NaderiHead) {
						yield return StartCoroutine(czNaderiHead(root));
					}

					if (_SpinHead) {
						yield return StartCoroutine(czSpinHead(root));
					}
					
					if (myName != root._Live.MyName) {
						_World.GetHUD().PrintLiftText(true, root._Live.HairFront == 1, root._Live.HairBack == 1, root._Live.MyName != string.Empty);
						myName = root._Live.MyName;
					}

					// One pass per 0.18 s; the death check after it ends the coroutine.
					yield return new WaitForSeconds(moveSec - 0.02f);
					loopCnt++;
					

					//死んでたらブラブラやめなさい
					if (root._Live.LiveStatValue == js5LiveMgr.LiveStat.dead) {
						yield break;
					}
				}
			//危険モードのときはこっち
			} else {
				// Danger loop: faster beats (moveSec 0.1) and the head swinging on its own 0.3 s
				// timer.
				float moveSec = 0.1f;
				float headSec = 0.3f;
				float FLSec = moveSec + 0.04f;
				float FRSec = moveSec + 0.08f;
				float ALSec = moveSec + 0.02f;
				float ARSec = moveSec + 0.06f;
				float CHSec = moveSec + 0.05f;

				while (true) {
					if (headDelta > headSec) {
						//頭ぶんぶん
						root._BC.RotateBoneLocal("head", new Vector3(UnityEngine.Random.Range(-20f, 20f), headDir, 0f), headSec, "neck", null);
						headDelta = 0.0f;
						headDir *= -1.0f;
					}
					if (CHDelta > CHSec) {
						root._BC.RotateBoneLocal("chest", new Vector3(UnityEngine.Random.Range(-15f, 0f), 0f, CHDir), CHSec * 2.0f, "hips", null);
						CHDelta = 0.0f;
						CHDir *= -1.0f;
					}
					if (FLDelta > FLSec) {
						//足ぶんぶん
						root._BC.RotateBoneLocal("thigh.L", new Vector3(FLDir, 0f, UnityEngine.Random.Range(-10f, 10f)), FLSec, "hips", null);
						FLDelta = 0.0f;
						FLDir *= -1.0f;
					}
					if (FRDelta > FRSec) {
						//足ぶんぶん
						root._BC.RotateBoneLocal("thigh.R", new Vector3(FRDir, 0f, UnityEngine.Random.Range(-10f, 10f)), FRSec, "hips", null);
						FRDelta = 0.0f;
						FRDir *= -1.0f;
					}
					if (ALDelta > ALSec) {
						//腕ぶんぶん
						root._BC.RotateBoneLocal("upper_arm.L",
						                         new Vector3(UnityEngine.Random.Range(-20f, 20f)
						            , 0.0f, ALDir)
						                         , ALSec, "chest", null);
						ALDelta = 0.0f;
						ALDir *= -1.0f;
					}
					if (ARDelta > ARSec) {
						root._BC.RotateBoneLocal("upper_arm.R", new Vector3(UnityEngine.Random.Range(-20f, 20f), 0.0f, ARDir), ARSec, "chest", null);
						ARDelta = 0.0f;
						ARDir *= -1.0f;
					}
					headDelta += Time.deltaTime + moveSec - 0.02f;
					CHDelta += (Time.deltaTime + moveSec - 0.02f) / 2f;
					FLDelta += Time.deltaTime + moveSec - 0.02f;
					FRDelta += Time.deltaTime + moveSec - 0.02f;
					ALDelta += Time.deltaTime + moveSec - 0.02f;
					ARDelta += Time.deltaTime + moveSec - 0.02f;
					//しゃべるよ
					if (nextVoiceTime < Time.time) {
						root._Face.SetFaceType(js5Face.JsFacePreset.苦痛大);
						float voiceLength = root._Sound.PlayVoiceRandom(new js5SndMap.VoiceMap[] {
						                                                                          js5SndMap.VoiceMap.HY14_テーーんq_泣,
							js5SndMap.VoiceMap.HY26_チュワーq,
							js5SndMap.VoiceMap.HY27_テチャーーーq
						}, new float[] {
							0.5f,
							0.5f,
							0.5f
						}, 0f, false);
						nextVoiceTime = Time.time + UnityEngine.Random.Range(2.5f, 3.5f);
						nextExpressionTime = Time.time + voiceLength + 0.1f;
					}
					//ひょうじょうえりあ
					if (nextExpressionTime < Time.time) {
						root._Face.SetFaceType(js5Face.JsFacePreset.普通暗い);
						nextExpressionTime = float.PositiveInfinity;
					}
					if (_PluckHairFront || _PluckHairBack) {
						if (_PluckHairFront) {
							root._Hair.EnableFrontHairSpring(false);
							_PluckAnimation = czPluckHair(HairType.Front, root);
							yield return StartCoroutine(_PluckAnimation);
							_PluckAnimation = null;
							root._Hair.EnableFrontHairSpring(true);
						}
						if (_PluckHairBack) {
							root._Hair.EnableBackHairSpring(false);
							_PluckAnimation = czPluckHair(HairType.Back, root);
							yield return StartCoroutine(_PluckAnimation);
							_PluckAnimation = null;
							root._Hair.EnableBackHairSpring(true);
						}
					}
					if (_NaderiHead) {
						yield return StartCoroutine(czNaderiHead(root));
					}
					
					if (_SpinHead) {
						yield return StartCoroutine(czSpinHead(root));
					}
					if (myName != root._Live.MyName) {
						_World.GetHUD().PrintLiftText(true, root._Live.HairFront == 1, root._Live.HairBack == 1, root._Live.MyName != string.Empty);
						myName = root._Live.MyName;
					}
					yield return new WaitForSeconds(moveSec - 0.02f);
					loopCnt++;
					//死んでたらブラブラやめなさい
					if (root._Live.LiveStatValue == js5LiveMgr.LiveStat.dead) {
						yield break;
					}
					//危険値になってないと私はラフィングをやめます
					if (!_LiftDangerMode && !_SetLiftDangerMode) {
						root._BC.ReturnToRotation("upper_arm.L", 0.0f, "chest");
						root._BC.ReturnToRotation("upper_arm.R", 0.0f, "chest");
						root._BC.ReturnToRotation("chest", 0.0f, "hips");
						root._BC.ReturnToRotation("head", 0.0f, "neck");
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Dangling while pinched; it never ends by itself and is stopped through _HangingAnimation by
	/// the E release. Each pass adds about 0.08 s plus the frame time to every timer, so limbs flip
	/// every two or three passes.
	/// </summary>
	private IEnumerator czHanginAnimation(js5Root root) { //つままれている状態の　振動アニメ
		if (root._Live.LiveStatValue == js5LiveMgr.LiveStat.dead) {
			yield break;
		}
		root._Sound.PlayVoice(js5SndMap.VoiceMap.HY19_テチャァq_驚, 0.5f, 0f, false);
		root._Live.Namida = true;
		yield return new WaitForSeconds(1.3f);
		
		int loopCnt = 0;
		float moveSec = 0.1f;
		float headSec = 0.3f;
		float FLSec = moveSec + 0.04f, FRSec = moveSec + 0.08f, ALSec = moveSec + 0.02f, ARSec = moveSec + 0.06f;
		float headDir = 30f, FLDir = 150, FRDir = -150f, ALDir = 30f, ARDir = 30f;
		float headDelta = 0, FLDelta = 0, FRDelta = 0, ALDelta = 0, ARDelta = 0;
		
		float nextVoiceTime = 0f;
		float nextExpressionTime = 0f;
		
		while (true) {
			// The limb at the pinched part does not swing: part 0 freezes the left thigh, 1 the
			// right thigh, 2 the left arm, 3 the right arm; the head swings only for parts 0..3.
			if (_partNo < 4) {
				if (headDelta > headSec) {
					//頭ぶんぶん
					root._BC.RotateBoneLocal("head", new Vector3(UnityEngine.Random.Range(-20f, 20f), headDir, 0.0f), headSec, "neck", null);
					headDelta = 0.0f;
					headDir = (headDir * -1.0f);
				}
			}
			if (_partNo != 0 && FLDelta > FLSec) {
				//足ぶんぶん
				root._BC.RotateBoneLocal("thigh.L", new Vector3(FLDir, 0.0f, UnityEngine.Random.Range(-10f, 10f)), FLSec, "hips", null);
				FLDelta = 0.0f;
				FLDir *= -1.0f;
			}
			if (_partNo != 1 && FRDelta > FRSec) {
				//足ぶんぶん
				root._BC.RotateBoneLocal("thigh.R", new Vector3(FRDir, 0.0f, UnityEngine.Random.Range(-10f, 10f)), FRSec, "hips", null);
				FRDelta = 0.0f;
				FRDir *= -1.0f;
			}
			if (_partNo != 2 && ALDelta > ALSec) {
				//腕ぶんぶん
				root._BC.RotateBoneLocal("upper_arm.L",
				                         new Vector3(UnityEngine.Random.Range(-20f, 20f), 0.0f, ALDir),
				                         ALSec, "chest", null);
				ALDelta = 0.0f;
				ALDir *= -1.0f;
			}
			if (_partNo != 3 && ARDelta > ARSec) {
				root._BC.RotateBoneLocal("upper_arm.R", new Vector3(UnityEngine.Random.Range(-20f, 20f), 0.0f, ARDir), ARSec, "chest", null);
				ARDelta = 0.0f;
				ARDir *= -1.0f;
			}
			headDelta += Time.deltaTime + moveSec - 0.02f;
			FLDelta += Time.deltaTime + moveSec - 0.02f;
			FRDelta += Time.deltaTime + moveSec - 0.02f;
			ALDelta += Time.deltaTime + moveSec - 0.02f;
			ARDelta += Time.deltaTime + moveSec - 0.02f;
			
			//しゃべるよ
			if (nextVoiceTime < Time.time) {
				root._Face.SetFaceType(js5Face.JsFacePreset.苦痛大);
				float voiceLength = root._Sound.PlayVoiceRandom(new js5SndMap.VoiceMap[] {
				                                                                          js5SndMap.VoiceMap.HY14_テーーんq_泣,
					js5SndMap.VoiceMap.HY26_チュワーq,
					js5SndMap.VoiceMap.HY27_テチャーーーq
				}, new float[] {
					0.5f,
					0.5f,
					0.5f
				}, 0f, false);
				nextVoiceTime = Time.time + UnityEngine.Random.Range(2.5f, 3.5f);
				nextExpressionTime = Time.time + voiceLength + 0.1f;
			}
			//ひょうじょうえりあ
			if (nextExpressionTime < Time.time) {
				root._Face.SetFaceType(js5Face.JsFacePreset.普通暗い);
				nextExpressionTime = float.PositiveInfinity;
			}

			yield return new WaitForSeconds(moveSec - 0.02f);
			loopCnt++;
		}
	}
	
	/// <summary>
	/// Reaction after release. Dead characters get nothing. Bone rotations are returned and queued
	/// rotations dropped so the drop starts from a rest pose.
	/// </summary>
	private IEnumerator cxThrowJS(js5Root root, float jointSpeed, float hight) { //投げ捨て時のJS落下処理
		//死んでたら何もしない
		if (root._Live.LiveStatValue == js5LiveMgr.LiveStat.dead) {
			yield break;
		}
		
		//腕振りを解除してリラックス
		root._BC.ReturnToRotation("front_hair02", 0.0f, "head");
		root._BC.ReturnToRotation("back_hair01.L", 0.0f, "head");
		root._BC.ReturnToRotation("back_hair01.R", 0.0f, "head");
		root._BC.ReturnToRotation("chest", 0.0f, "hips");
		root._BC.ReturnToRotation("forearm.L", 0.0f, "upper_arm.L");
		root._BC.ReturnToRotation("forearm.R", 0.0f, "upper_arm.R");
		
		//たかいたかい解除時の勢いのある自鳴しから人形本体を守る。
		root._BC.DequeRotate("head");
		root._BC.DequeRotate("thigh.R");
		root._BC.DequeRotate("thigh.L");
		root._BC.DequeRotate("upper_arm.L");
		root._BC.DequeRotate("upper_arm.R");

		//低い位置で離した場合
		js5World.GameField gf = _World.GetField(_transform.position);
		// Releasing less than 0.5 above the field takes the calm branch.
		if (hight < gf.height + 0.5f) {
			root._Ghost.Ragdoll(false, true);
			root._Face.SetFaceType(js5Face.JsFacePreset.笑顔中);
			root._Sound.PlayVoiceRandom(new js5SndMap.VoiceMap[] {
			                                                      js5SndMap.VoiceMap.C01_ちゃっr
			}, new float[] {
				0.5f
			}, 0f, false);
		}
		//通常時
		else {
			//1フレームまってから悲鳴きっても勢いが引き継がれない
			//慣性の影響を大きく受けてピンということうごいてます
			yield return null;
			//実行時の速度に応じてビックリする。
			if (jointSpeed > 15.0f) {
				//ぴよよよよよ
				root._Sound.PlayVoice(js5SndMap.VoiceMap.HY20_テチャァァァァァァq, 0.8f, 0f, false);
			} else if (jointSpeed > 10) {
				//ぴよよよ
				root._Sound.PlayVoice(js5SndMap.VoiceMap.HY19_テチャァq_驚, 0.8f, 0f, false);
			} else {
				//びっくり
				root._Sound.PlayVoice(js5SndMap.VoiceMap.HY13_テーq_驚, 0.8f, 0f, false);
			}
		}
	}
	
	/// <summary>
	/// Head twisting while H is held: step 0 brings the hand to the head (1 s), step 1 struggles
	/// for 2 s, step 2 for 1 s with faster beats, step 3 snaps and sets kokya, then 0.5 s later the
	/// loop ends. Releasing H before the snap only returns the bones; holding through, about 4.5 s,
	/// loosens the head joint and runs the death sequence.
	/// </summary>
	private IEnumerator czSpinHead(js5Root root) { //首コキャ animation
		
		float footL = 150;
		float footR = -150;
		float armL = 40;
		float armR = 40;
		float head = 2.5f;
		int SpinStep = 0;
		float nextDoStep = 0.0f;
		float addSpeed = 0.0f;
		float jitaBata = 0.1f;
		float stepStartTime = 0.0f;

		//JSBoneのトランスフォームをキャッシュしておく
		Transform dmHips = null, dmSpine = null, dmChest = null, dmNeck = null, dmHead = null;
		Transform rtHips = root._Bone.GetBone("hips").tr, rtSpine = root._Bone.GetBone("spine").tr, rtChest = root._Bone.GetBone("chest").tr, rtNeck = root._Bone.GetBone("neck").tr, rtHead = root._Bone.GetBone("head").tr;

		bool   stepFirst = false;
		bool kokya = false;
		//キーを押している間に行われるモーションは以下のフローチャート
		while (_SpinHead) {
			yield return null;
			if (nextDoStep >= Time.time) {
				continue;
			}

			if (SpinStep == 0) {
				//手を顔に近づけて
				_Hands.SetRightHandMoveTarget(root._Bone.GetBone("head").go);
				_Hands.SetRightHandState(HandScript.HandState.movetarget, 0f);
                _Hands.SetRightHandPose(HandScript.RHandPose.spin);
				_Hands.ResetSpin();
				//ちょんちょんにあわせて頭をふる
				root._Face.SetFaceType(js5Face.JsFacePreset.笑顔中);
				root._BC.RotateBoneLocal("head", new Vector3(0f, 40, 0), 0.5f, "neck", null);
				root._Sound.PlayVoice(js5SndMap.VoiceMap.TCH06_手ちq, 1f, 0f, false);
				// Each step passes its start and end spin angles to the hand so the hand turns
				// with the head.
				_Hands.SetAddSpin(0f, 40f, 0.5f);
				root._BC.RotateBoneLocal("upper_arm.L", new Vector3(60, 0, 0), 0.5f, "chest", null);
				root._BC.RotateBoneLocal("upper_arm.R", new Vector3(60, 0, 0), 0.45f, "chest", null);
				root._BC.RotateBoneLocal("thigh.L", new Vector3(90, 0, 0), 0.55f, "hips", null);
				root._BC.RotateBoneLocal("thigh.R", new Vector3(90, 0, 0), 0.6f, "hips", null);
				nextDoStep = Time.time + 1f;
				SpinStep++;
				stepFirst = false;
			} else if (SpinStep == 1) {
				//あへへモードであるく
				if (!stepFirst) {
					root._Face.SetFaceType(js5Face.JsFacePreset.オドロキ);
					root._BC.RotateBoneLocal("head", new Vector3(0f, 80, 0), 1.0f, "neck", null);
					root._Sound.PlayVoice(js5SndMap.VoiceMap.HY19_テチャァq_驚, 1f, 0f, false);
					_Hands.SetAddSpin(40f, 80f, 1.0f);
					stepStartTime = Time.time;
					stepFirst = true;
					jitaBata = 0.2f;
				}
				// Beats slow from 0.2 s to 0.1 s after the first second of step 1, and step 2
				// moves on after 2 s.
				if (stepStartTime + 1 < Time.time) {
					jitaBata = 0.1f;
				}
				if (stepStartTime + 2 < Time.time) {
					SpinStep++;
					stepFirst = false;
				} else {
					root._BC.RotateBoneLocal("upper_arm.L", 	new Vector3(60, 0, armL), 	jitaBata, "chest", null);
					root._BC.RotateBoneLocal("upper_arm.R", 	new Vector3(60, 0, armR), 	jitaBata, "chest", null);
					root._BC.RotateBoneLocal("thigh.L",			new Vector3(footL, 0, 0),	jitaBata, "hips", null);
					root._BC.RotateBoneLocal("thigh.R",			new Vector3(footR, 0, 0),	jitaBata, "hips", null);
					head  *= -1;
					footL *= -1;
					footR *= -1;
					armL  *= -1;
					armR  *= -1;
					nextDoStep = Time.time + jitaBata; //秒後
				}
			} else if (SpinStep == 2) {
				// 振り返り
				if (!stepFirst) {
					root._Face.SetFaceType(js5Face.JsFacePreset.苦痛大);
					root._BC.RotateBoneLocal("head", new Vector3(0f, 90f, 0f), 1.0f, "neck", null);
					root._Sound.PlayVoice(js5SndMap.VoiceMap.HY20_テチャァァァァァァq, 1f, 0f, false);
					_Hands.SetAddSpin(80f, 90f, 1.0f);
					stepStartTime = Time.time;
					stepFirst = true;
					jitaBata = 0.05f;
				}
				if (stepStartTime + 1 < Time.time) {
					SpinStep++;
					stepFirst = false;
				} else {
					root._BC.RotateBoneLocal("upper_arm.L", 	new Vector3(60, 0, armL), 	jitaBata, "chest", null);
					root._BC.RotateBoneLocal("upper_arm.R", 	new Vector3(60, 0, armR), 	jitaBata, "chest", null);
					root._BC.RotateBoneLocal("thigh.L",			new Vector3(footL, 0, 0),	jitaBata, "hips", null);
					root._BC.RotateBoneLocal("thigh.R",			new Vector3(footR, 0, 0),	jitaBata, "hips", null);
					head  *= -1;
					footL *= -1;
					footR *= -1;
					armL  *= -1;
					armR  *= -1;
					nextDoStep = Time.time + jitaBata; //秒後
				}
			} else if (SpinStep == 3) {
				// えんだー
				if (!stepFirst) {
					root._Face.SetFaceType(js5Face.JsFacePreset.デス);
					root._BC.RotateBoneLocal("head", new Vector3(0f, 140f, 0f), 0.1f, "neck", null);
					_Hands.SetAddSpin(90f, 110f, 0.1f);
					root._Sound.StopVoice();
					root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE37_首コキャ, 1f, 0f);
					stepStartTime = Time.time;
					stepFirst = true;
					kokya = true;
				}
				if (stepStartTime + 0.5f < Time.time) {
					//首が回りっぱなし、両手を前に
					root._BC.RotateBoneLocal("upper_arm.L", 	new Vector3(90, 0, 0), 	0.05f, "chest", null);
					root._BC.RotateBoneLocal("upper_arm.R", 	new Vector3(90, 0, 0),	0.05f, "chest", null);
					root._BC.RotateBoneLocal("thigh.L",			new Vector3(150, 0, 0), 0.05f, "hips", null);
					root._BC.RotateBoneLocal("thigh.R",			new Vector3(150, 0, 0),	0.05f, "hips", null);
					break;
				}
			}
		}
		// The head ghost bone's joint gets wider twist and swing limits (−40, 65, 45), which is
		// what lets the ragdoll head hang turned.
		if (kokya) {
			CharacterJoint neck = root._Ghostbone.GetBone("head").go.GetComponent<CharacterJoint>();
			SoftJointLimit limit = neck.lowTwistLimit;
			limit.limit = -40f;
			neck.lowTwistLimit = limit;
			limit = neck.highTwistLimit;
			limit.limit = 65f;
			neck.highTwistLimit = limit;
			limit = neck.swing1Limit;
			limit.limit = 45f;
			neck.swing1Limit = limit;
		}
		// Runs on both endings, so the pose is eased back whether or not the snap happened.
		root._BC.ReturnToRotation("head", 0.1f, "neck");
		root._BC.ReturnToRotation("chest", 0.1f, "hips");
		root._BC.ReturnToRotation("upper_arm.L", 0.15f, "chest");
		root._BC.ReturnToRotation("upper_arm.R", 0.15f, "chest");
		root._BC.ReturnToRotation("forearm.L", 0.2f, "upper_arm.L");	
		root._BC.ReturnToRotation("forearm.R", 0.2f, "upper_arm.R");
		root._BC.ReturnToRotation("thigh.R", 0.25f, "hips");
		root._BC.ReturnToRotation("thigh.L", 0.25f, "hips");
		_Hands.SetRightHandState(HandScript.HandState.home, 0.0f);
		// After the snap the lift HUD is cleared, auto recovery is turned off and the character is
		// marked dead, which makes czLiftingAnimation stop on its next death check.
		if (kokya) {
			_World.GetHUD().PrintLiftText(false, false, false, false);
			root._Ghost.AutoRecover = false;
			root._Emotion.MajiNamida(true);
			root._Anim.SetLayerWeight(1, 0f);
			root._Live.LiveStatValue = js5LiveMgr.LiveStat.dead;
			yield return new WaitForSeconds(2.0f);
			//昇天すると自動的にうんこ垂れ流す
			root._Live.UnkoTankValue = 200f;
			root._UM.OmoraFire();
			//情報取集とかコレクション埋めする
            if (root._World.GR_MinLivingJSTime > root._Live.LifeTime) {
                root._World.GR_MinLivingJSTime = root._Live.LifeTime;
            }
			//情報表示
			string infoText = root._Live.MyName;
			// Same name handling as in czNaderiHead: placeholder for empty, cut to 7 characters.
			if (infoText == string.Empty) {
				infoText = "名無し";
			} else if (infoText.Length > 7) {
				infoText = infoText.Substring(0, 7);
			}
			infoText += " ちゃんを【首コキャ】しました。\n飼育期間：" + root._Live.LifeTimePrint();
			_Hands.StopNaderi();
			root._World.PrintInfo(infoText);
		}
	}

}
