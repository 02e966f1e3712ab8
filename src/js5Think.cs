/*
 * Runs one creature's decisions each frame as a Unity component. Update calls JSMainLoop on
 * alternate frames, and the loop tests states in a fixed priority order: death, ragdoll, toilet,
 * danger, balcony, being called, then food, appeals, toys, droppings, sleep and random walking.
 * Most branches start a long behaviour coroutine through _root.StartCo, each with a rollback
 * method. While _root reports a running coroutine, the loop only handles the player leaving ROOM
 * and otherwise returns, so the behaviour holds the creature until it calls EndOfCo, AbotOfCo or
 * ContinueOfCo. All walking goes through SetMoveTarget and the shared moveMarker. The DataList
 * callbacks fill target lists, and the lock-target fields are shared by the food and toy
 * sequences.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class js5Think : MonoBehaviour
{
	/// <summary>
	/// Set in Start from the same GameObject. Every behaviour reaches stats, world, animation,
	/// sound and movement through it.
	/// </summary>
	private js5Root _root;

	/// <summary>
	/// Shared walk destination. SetMoveTarget places it and hands its transform to _AIC, and
	/// cxRandomPosing and cPlayingToy also move it to use as a turn target. Start unparents it, so
	/// it stays fixed in world space while the creature moves.
	/// </summary>
	public GameObject moveMarker;
	/// <summary>
	/// Only moves the marker and does not start walking. Walking needs SetMoveTarget.
	/// </summary>
	public Transform SetMoveMarker(Vector3 point){
		moveMarker.transform.position = point;
		return moveMarker.transform;
	}	
	public GameObject MoveMaker
	{
		get{return moveMarker;}
	}

	/// <summary>
	/// Number of random walk legs left before _Waking flips. SetMoveTargetRandom uses one leg per
	/// call.
	/// </summary>
	private int _ContinuousMoving;
	/// <summary>
	/// Picks the speed band of random walks: base 0.5 when true and base 1.0 when false, each
	/// before clamping.
	/// </summary>
	private bool _Waking;
	/// <summary>
	/// Time of the last accepted SetMoveTarget. Non-immediate requests are throttled against it.
	/// </summary>
	private float _LastMovingRequest;
	
	private Vector3 _LastMovingTargetPos = new Vector3(999f,999f,999f);
	private float _LastMovingSpeed = 1f;
	private float _LastStopping = 0.1f;
	
	/// <summary>
	/// Accepts a walk request only when _AIC allows walking, Moving is both the registered and the
	/// current animation state, and, for non-immediate calls, 0.1 s have passed since the last
	/// accepted request. Any other case returns false, and callers retry in a loop. When the
	/// registered state is not Moving, the call requests that transition and still fails, so a
	/// retry loop first switches the animation and succeeds a frame or more later. On success it
	/// places moveMarker and sets _AIC speed, stopping distance and target.
	/// </summary>
	public bool SetMoveTarget(Vector3 targetPos, float speed, bool immediate, bool hlcReset = true,float stopping = 0.1f)
	{
		if ( !_root._AIC.CanWalking() ) { return false; }
		
		if ( _root._Anim.GetCurrentRegistStateName()!="rig|Moving" ) {
			_root._Anim.MakeTransition("rig|Moving", 0);
			return false;
		}
		if ( _root._Anim.GetCurrentStateName()!="rig|Moving" ){
			return false;
		}
		// Example: after a request accepted at t=3.00, a non-immediate call at 3.05 fails because
		// 3.10 > 3.05, and one at 3.11 passes. Immediate calls skip this test.
		if ( _LastMovingRequest+0.1f > Time.time && !immediate ) { return false; }
		
		_LastMovingTargetPos = targetPos;
		_LastMovingSpeed = speed;	
		_LastStopping = stopping;
		_LastMovingRequest = Time.time;
		
		SetMoveMarker(targetPos);
		// The food and toy sequences pass false so the head target they set on the item survives
		// the walk.
		if ( hlcReset ) {
			_root._HLC.SetTarget(null);	
		}
		_root._AIC.SetAgentSpeed(speed);
		_root._AIC.SetStoppingDistance(stopping);
		_root._AIC.SetTarget(moveMarker.transform);	
		
		return true;
	}
	/// <summary>
	/// Chooses a random destination in the current field and derives the stopping distance and a
	/// speed cap from its distance. It alternates between runs of slower and faster legs, then
	/// submits the move as immediate with the head target reset. moveMarker is moved even when the
	/// submission fails.
	/// </summary>
	public bool SetMoveTargetRandom()
	{
		js5World.GameField gf = _root._World.GetField(_root._transform.position);
		SetMoveMarker(GetMoveTargetDistination(gf));

		// Only the field named FLOOR_BASE uses a stopping distance of 0.2 instead of 0.1.
		bool justAngel = false;
		if ( gf.name=="FLOOR_BASE" ){
			justAngel = true;
		}
		float speedMax = 0.5f;
		float stopping = justAngel ? 0.2f : 0.1f;
		// The thresholds are squared radii, which avoids a square root. The cap is 1.2 at 2.5
		// units or more, 0.85 from 1.5, 0.65 from 1.0 and 0.5 below 1.0.
		float distSqr = (moveMarker.transform.position - _root._transform.position).sqrMagnitude;
		if ( distSqr>=2.5f*2.5f ){
			speedMax = 1.2f;
		} else if ( distSqr>=1.5f*1.5f ){
			speedMax = 0.85f;
		} else if ( distSqr>=1.0f ){
			speedMax = 0.65f;
		}
		
		// When the count reaches zero, _Waking flips and a new run length is drawn. The integer
		// Random.Range excludes its upper bound, so a run is 1 to 5 legs when _Waking is true and
		// 1 to 2 legs when false.
		_ContinuousMoving--;
		if ( _ContinuousMoving<=0 ){
			_Waking = !_Waking;
			_ContinuousMoving = UnityEngine.Random.Range(1, _Waking ? 6 : 3);
		}
		// Personality bias on speed for three behaviour types; other types keep 0.
		// PersonalityValue is a Lerp weight, and Mathf.Lerp clamps it to 0..1.
		float spdOffset = 0f;
		if ( _root._Live.JSBEhav == js5LiveMgr.JSBehavType.優良 ) {
			spdOffset = Mathf.Lerp(0.5f,0.8f,_root._Live.PersonalityValue);
		}
		if ( _root._Live.JSBEhav == js5LiveMgr.JSBehavType.親 ) {
			spdOffset = Mathf.Lerp(-0.1f,0.1f,_root._Live.PersonalityValue);
		}
		if ( _root._Live.JSBEhav == js5LiveMgr.JSBehavType.糞蟲 ) {
			spdOffset = Mathf.Lerp(0f,1f,_root._Live.PersonalityValue);
		}
		
		// Example: _Waking is true, the type is 優良 and PersonalityValue is 0.5. The offset is
		// 0.65, so the value is 0.5+0.65=1.15. At 2 units (distSqr 4) speedMax is 0.85, so the
		// clamp to [0.4, 0.85] gives 0.85.
		float speed;
		if ( _Waking ) {
			speed = Mathf.Clamp(0.5f + spdOffset, 0.4f, speedMax);
		} else {
			speed = Mathf.Clamp(1.0f + spdOffset, 0.5f, speedMax);
		}		
		// Immediate, so the 0.1 s throttle never blocks it. It still fails while walking is not
		// allowed or Moving is not the current state.
		return SetMoveTarget(moveMarker.transform.position, speed, true, true, stopping);
	}
	
	/// <summary>
	/// Works on the XZ plane. It takes a random point in the unit circle and flips it so it lies
	/// ahead of the facing direction in 7 of 10 draws and behind otherwise. It then scales the
	/// point by the field's maxRange times a random factor from 1 to 3, adds the current position,
	/// sets y to 0 and clamps the result into the field with FixOutOfArea. Example: at (0,0) facing
	/// +Z, with ahead drawn, offset (0.3,-0.4) has a negative dot and becomes (-0.3,0.4). With
	/// maxRange 1 and factor 2 the point is (-0.6,0.8).
	/// </summary>
	private Vector3 GetMoveTargetDistination(js5World.GameField gf)
	{
		Vector2 thisPos = new Vector2(_root._transform.position.x, _root._transform.position.z);
		Vector2 offset = UnityEngine.Random.insideUnitCircle;
		
		int forwardSign = -1;
		if ( UnityEngine.Random.Range(0, 10)<7 ) { forwardSign = 1; }
		
		Vector2 fwd = new Vector2(_root._transform.forward.x, _root._transform.forward.z);
		if ( forwardSign==1 && Vector2.Dot(fwd.normalized, offset.normalized)<0f )  {
			offset = -offset;
		}
		if ( forwardSign==-1 && Vector2.Dot(fwd.normalized, offset.normalized)>0f ) {
			offset = -offset;
		}
		
		offset = thisPos + offset * gf.maxRange * UnityEngine.Random.Range(1f, 3f);
		Vector3 mp = _root._World.FixOutOfArea(gf.name, new Vector3(offset.x, 0f, offset.y));
		return mp;
	}

	/// <summary>
	/// What the main loop last chose. Other creatures read it too; WalkingCheckFriends tests
	/// whether a neighbour is Walking.
	/// </summary>
	public enum ThinkMode
	{
		none,ragdoll,eatFood,doUnko,atSleep,Walking,inRest,Posing,Dead,ChaseFood,danger,inBenki,loveApp,playToy,PreWalking,inBalcony,Callme
	}

	/// <summary>
	/// Kind of the current lock target. cTakeFood and cTakeToy take their stopping distance from
	/// it, and cTakeFood2 takes its eating sound from it.
	/// </summary>
	public enum MyTargetType
	{
		none,random,ningen,food,konpeito,toy,unko,otomodachi
	}

	public enum NingensensorZone
	{
		none,near,wide
	}

	[SerializeField]
	private ThinkMode _Mode;
	public ThinkMode Mode
	{
		set{ _Mode = value; }
		get{ return _Mode; }
	}
	
	/// <summary>
	/// near wins over wide. The DataListNingenSensor methods fill both fields with the player eye
	/// or clear them, so only a null test is needed here.
	/// </summary>
	public NingensensorZone CheckNingen()
	{
		if ( _NingenSensor!=null ) {
			return NingensensorZone.near;
		}
		if ( _NingenSensorWide!=null ) {
			return NingensensorZone.wide;
		}
		return NingensensorZone.none;
	}	
	
	[SerializeField]
	private MyTargetType _MyTargetType;
	[SerializeField]
	private GameObject _Ningen;
	[SerializeField]
	private GameObject _NingenSensor;
	[SerializeField]
	private GameObject _NingenSensorWide;
	
	[SerializeField]
	private GameObject _LockTargetObject;
	[SerializeField]
	private js5ObjectPositioner _LockTargetPositioner;
	[SerializeField]
	private js5ItemObject _LockTargetIO;
	[SerializeField]
	private ToyController _ToyController;
	
	/// <summary>
	/// Hard stop for outside callers. It gives up aim and ownership of the locked item and drops it
	/// if it is held. It then stops animation and agent, resets arm type and head rotation, and
	/// forgets the target. The positioner calls must come before ClearLockTarget, which nulls the
	/// reference they use.
	/// </summary>
	public void CancelAllDoing()
	{
		if ( _LockTargetPositioner ){
			_LockTargetPositioner.DelTargetAim();
			_LockTargetPositioner.ReleaseOwner(_root._go);
			if ( _CatchObject ){ _LockTargetPositioner.ReleaseObject(); }
		}
		_root._HLC.SetTarget(null);
		_root._Anim.Stop();
		_root._AIC.AgentStop();
		_root._Anim.SetInt("UdeType",0);
		_root._BC.ReturnToRotation("head", 0.1f, "neck");
		ClearLockTarget();
	}
	/// <summary>
	/// Forgets the target without touching the positioner, so a caller that holds a claim must
	/// release it first.
	/// </summary>
	private void ClearLockTarget()
	{
		_MyTargetType = MyTargetType.none;
		_LockTargetObject = null;
		_LockTargetIO = null;
		_LockTargetPositioner = null;
		_ToyController = null;
	}
	
	private const bool LOG_VIEW = false;
	
	private float _NextExecMainLoop;
	[SerializeField]
	private bool _ExecMainLoop = true;
	/// <summary>
	/// Earliest time for the next idle walking voice. It is pushed 1 to 5 s ahead after each voice.
	/// </summary>
	private float _NextRandomVoice;

	/// <summary>
	/// Counts Update calls while not paused, including the passes the parity test skips.
	/// </summary>
	private int _FrameCnt;	
	/// <summary>
	/// The loop does not consult IsArrived until _FrameCnt reaches this value. It is set two counts
	/// past the pass that started a random walk.
	/// </summary>
	private int _NavMeshWaitCnt;
	/// <summary>
	/// Set when SetMoveTargetRandom fails. While set, an arrived creature skips the pose roll and
	/// retries walking.
	/// </summary>
	private bool _MoveTargetWait;

	/// <summary>
	/// True only during cxRandomPosing's pose loop; it gates PoseVoice. Some poses clear it after
	/// one voice so they speak once.
	/// </summary>
	private bool _RandomPoseEvent;
	/// <summary>
	/// Order matters. cxRandomPosing gives the first six entries a pose count of 1 to 3 and the
	/// last one a count of 3 to 6, and compares the count with the state time.
	/// </summary>
	private string[] _RandomPose ={
		"rig|Loop"
		,"rig|KyoroKyoro"
		,"rig|idle002"
		,"rig|idle003"
		,"rig|idle004"
		,"rig|Techu003"
		,"rig|Osuwari"
	};
	
	/// <summary>
	/// Filled by the DataList callbacks. Destroyed objects compare equal to null in Unity and stay
	/// in the list until ListCleanup or a scan skips or removes them.
	/// </summary>
	[SerializeField]
	private List<GameObject> _Food = new List<GameObject>();
	[SerializeField]
	private List<GameObject> _Konpeito = new List<GameObject>();
	[SerializeField]
	private List<GameObject> _Unko = new List<GameObject>();	
	[SerializeField]
	private List<GameObject> _Otomodachi = new List<GameObject>();	
	[SerializeField]
	private List<GameObject> _Toys = new List<GameObject>();
	/// <summary>
	/// Creatures currently touching this one. WalkingCheckFriends also drops entries farther than
	/// 0.3 units.
	/// </summary>
	[SerializeField]
	private List<GameObject> _ColOtomodachi = new List<GameObject>();
	
	/// <summary>
	/// Selects which list ListCleanup sweeps next, cycling 0..5. Start seeds it from JSID.
	/// </summary>
	private int _LoopTerm;
	/// <summary>
	/// Next time the costlier dead-creature test may run: index 0 is for _Otomodachi and index 1
	/// for _ColOtomodachi.
	/// </summary>
	private float[] _NextSlowAPI = new float[2];

	private CapsuleCollider _CapColl;

	/// <summary>
	/// Update dereferences _root, so this must run first. The exit and link points are found by
	/// scene object name. _LinkPoints must already be a serialized array with at least three slots,
	/// because indices 0 to 2 are assigned here.
	/// </summary>
	private void Start()
	{
		_root = GetComponent<js5Root>();
		_CapColl = GetComponent<CapsuleCollider>();
		moveMarker.transform.parent = null;
		_LoopTerm = (_root._Live.JSID%4);	//最初はフレームごとに同期がズレると良い

		_ExitPoint = GameObject.Find("amzDrop_03");
		_LinkPoints[0] = GameObject.Find("Bal_OML01");
		_LinkPoints[1] = GameObject.Find("Bal_OML02");
		_LinkPoints[2] = GameObject.Find("Bal_OML03");
	}
	/// <summary>
	/// Pausing skips everything, including the frame counter.
	/// </summary>
	private void Update()
	{
		if ( _root.RootPause )	{ return; }
		JSMainLoop();
	}

	/// <summary>
	/// Returns at the first branch that claims the creature, so the order of the tests is the
	/// priority. DoBenkiAction, DangerBehavior, CheckBalcony and CheckCallMe come before the
	/// running-coroutine check because each keeps returning true while its own coroutine runs.
	/// </summary>
	private void JSMainLoop()
	{
		//##状態取得系
		_FrameCnt++;
		// Each creature works on every other call, and the parity of JSID splits creatures between
		// even and odd passes. Example: JSID 3 returns on odd counts and runs on even ones.
		if ( _FrameCnt % 2 == _root._Live.JSID % 2 ) { return; }
		
		if ( _root._Live.LiveStatValue==js5LiveMgr.LiveStat.freeze ) { return; }
		if ( _root._Live.LiveStatValue==js5LiveMgr.LiveStat.dead ) { return; }
		// Non-positive HitPoints start the farewell. SayonaraAction does nothing once
		// _SayonaraStep has left none, and the dead state later stops the loop above.
		if ( _root._Live.HitPoints<=0f ){
			SayonaraAction();
			Mode = ThinkMode.Dead;
			return;
		}
		
		//#ターゲットリストのお掃除
		ListCleanup();

		//うんち量が一定以上ならーーー

		if ( _root._Live.JSBEhav!=js5LiveMgr.JSBehavType.優良 
		    	&& _root._Live.UnkoTankValue>200 ) {
			// Types other than 優良 call OmoraFire whenever the tank exceeds 200. This runs on every
			// processed pass before any branch, so it also fires while the creature is ragdolled
			// or inside a behaviour.
			_root._UM.OmoraFire();
		}
		
		//##処理分岐
		if ( _root._Ghost.IsRagdoll() ){
			Mode = ThinkMode.ragdoll;
			return;
		}	
		if ( DoBenkiAction() ){
			Mode = js5Think.ThinkMode.inBenki;
			return;
		}
		
		js5World.GameField area = _root._Live.GetMyField(false);	//PPoint使わない
		bool sameArea = _root._World.IsPlayerSameRoom(area);				//プレイヤーと同じエリアか
		// DangerBehavior is evaluated first and may start its coroutine. When the player is in
		// another area the branch is skipped, and the running coroutine then holds the loop at the
		// IsRunningCoID check.
		if ( DangerBehavior() && sameArea ) {
			Mode = js5Think.ThinkMode.danger;
			return;
		}	
		if ( CheckBalcony(area,sameArea) ){
			Mode = js5Think.ThinkMode.inBalcony;
			return;
		}
		//呼ばれているとき
		if ( CheckCallMe() ){
			Mode = ThinkMode.Callme;
			return;
		}
		
		// While any behaviour coroutine runs, the loop does nothing else. It only stops a love
		// appeal, or a player-catch toy game, once the player's area is no longer ROOM.
		if ( _root.IsRunningCoID()>=0 ) {
			if ( _root._World.PlayerArea!="ROOM" ) {
				if ( Mode==js5Think.ThinkMode.loveApp ) {
					_root.StopCo(_root.IsRunningCoID());
				}
				if ( Mode==js5Think.ThinkMode.playToy && _PlayToyMode==js5Think.PlayToyMode.playerCatch ) {
					_root.StopCo(_root.IsRunningCoID());
				}
			}
			return;
		}

		SetEmotionByStatus();
		
		// Set by CheckDanger when an unowned konpeito cancelled the danger. Food is tried first,
		// and the flag clears only when no food action started.
		if ( _KonpeitoReset ){
			if ( FoodLoop(false) ) { return; }
			_KonpeitoReset = false;
		}
		
		// 優良 relieves itself above a tank of 80 before anything else. Other types do so only above
		// 100, after food, appeals and toys.
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.優良 ){
			if ( UnkoLoop(80f) ) { return; }
			if ( FoodLoop(false) ) { return; }

			if ( LoveAppeal() ) {
				Mode = js5Think.ThinkMode.loveApp;
				return;
			}
			if ( TakeToyAction(false) ) {
				Mode = js5Think.ThinkMode.playToy;
				return;
			}
		} else {
			if ( FoodLoop(false) ) { return; }
			if ( LoveAppeal() ) {
				Mode = js5Think.ThinkMode.loveApp;
				return;
			}
			if ( TakeToyAction(false) ) {
				Mode = js5Think.ThinkMode.playToy;
				return;
			}
			if ( UnkoLoop(100f) ) { return; }
		}
		// At Tired 100 or more. cSleepAction lowers Tired while asleep.
		if ( _root._Live.Tired>=100f ) {
			Mode = ThinkMode.atSleep;
			SleepAction();
			return;
		}
		if ( _FrameCnt<_NavMeshWaitCnt ) { return; }		//NavMeshの更新を待つ
		// Range(0, Length+10) gives 17 outcomes, so 7 in 17 rolls start a random pose and the rest
		// walk on. A pending failed walk request always walks instead.
		if ( _root._AIC.IsArrived() ) {
			int poseIdx = UnityEngine.Random.Range(0, _RandomPose.Length+10);
			if ( poseIdx<_RandomPose.Length && !_MoveTargetWait ){
				_root._AIC.AgentStop();
				Mode = ThinkMode.Posing;
				_root._HLC.SetTarget(null);					//へちまごの頭向けは強制リセット
				_root.StartCo(cxRandomPosing(poseIdx), RandomPosingRollback);
				return;
			}
			
			// If SetMoveTargetRandom fails the mode stays PreWalking, and the next arrived pass
			// retries without a pose roll.
			Mode = ThinkMode.PreWalking;
			if ( !SetMoveTargetRandom() ) {
				_MoveTargetWait = true;
				return;
			}
			Mode = ThinkMode.Walking;
			_MoveTargetWait = false;
			_NavMeshWaitCnt = _FrameCnt+2;
		} else {
			// While walking, a head-on meeting with a touching creature comes before the idle
			// voice.
			if ( WalkingCheckFriends() ) {
				return;
			}			
			if ( _NextRandomVoice<Time.time ) {
				js5SndMap.VoiceMap[] candidate = {
					js5SndMap.VoiceMap.none
					,js5SndMap.VoiceMap.C04_茶亜qu
					,js5SndMap.VoiceMap.TCA06_手っ茶ー
					,js5SndMap.VoiceMap.TCU02_テチュr_短
					,js5SndMap.VoiceMap.TCH05_手ちっ
					,js5SndMap.VoiceMap.none
				};
				_root._Sound.PlayVoiceRandom(candidate);
				// Idle voices come 1 to 5 s apart.
				_NextRandomVoice = Time.time+UnityEngine.Random.Range(1.0f, 5.0f);
			}
		}
	}
	
	/// <summary>
	/// Sums a HitPoints band score (0..30 gives 1, up to 180..200 giving 6) and a Happy band score
	/// (-100..-50 gives -2, up to 50..100 giving +2). It clamps the sum to 0..7 and maps it to a
	/// face; tears show only at 0 and blush only at 7. Values outside every band add nothing, so
	/// HitPoints 210 scores 0 for that part. Example: HitPoints 120 scores 4 and Happy 60 adds 2,
	/// giving 6 and 笑顔大 without blush.
	/// </summary>
	private void SetEmotionByStatus()
	{
		int faceCode = 0;
		if ( _root._Live.HitPoints>=0 && _root._Live.HitPoints<30 ) {
			faceCode += 1;
		}
		if ( _root._Live.HitPoints>=30 && _root._Live.HitPoints<60 ) {
			faceCode += 2;
		}		
		if ( _root._Live.HitPoints>=60 && _root._Live.HitPoints<100 ) {
			faceCode += 3;
		}		
		if ( _root._Live.HitPoints>=100 && _root._Live.HitPoints<150 ) {
			faceCode += 4;
		}		
		if ( _root._Live.HitPoints>=150 && _root._Live.HitPoints<180 ) {
			faceCode += 5;
		}		
		if ( _root._Live.HitPoints>=180 && _root._Live.HitPoints<200 ) {
			faceCode += 6;
		}
		if ( _root._Live.Happy>=-100 && _root._Live.Happy<-50 ){
			faceCode -= 2;
		}
		if ( _root._Live.Happy>=-50 && _root._Live.Happy<0 ){
			faceCode -= 1;
		}
		if ( _root._Live.Happy>=0 && _root._Live.Happy<50 ) {
			faceCode += 1;
		}
		if ( _root._Live.Happy>=50 && _root._Live.Happy<100 ) {
			faceCode += 2;
		}
		// Example: HitPoints 10 scores 1 and Happy -80 adds -2, so -1 clamps to 0.
		faceCode = Mathf.Clamp(faceCode, 0, 7);
		switch(faceCode){
			case 0:
				_root._Face.SetFaceType(js5Face.JsFacePreset.泣き);
				_root._Emotion.HohoAka(false);
				_root._Emotion.Namida(true);
				break;
			case 1:
				_root._Face.SetFaceType(js5Face.JsFacePreset.普通暗い);
				_root._Emotion.HohoAka(false);
				_root._Emotion.Namida(false);
				break;
			case 2:
				_root._Face.SetFaceType(js5Face.JsFacePreset.普通);
				_root._Emotion.HohoAka(false);
				_root._Emotion.Namida(false);
				break;
			case 3:
				_root._Face.SetFaceType(js5Face.JsFacePreset.普通明るい);
				_root._Emotion.HohoAka(false);
				_root._Emotion.Namida(false);
				break;
			case 4:
				_root._Face.SetFaceType(js5Face.JsFacePreset.笑顔小);
				_root._Emotion.HohoAka(false);
				_root._Emotion.Namida(false);
				break;
			case 5:
				_root._Face.SetFaceType(js5Face.JsFacePreset.笑顔中);
				_root._Emotion.HohoAka(false);
				_root._Emotion.Namida(false);
				break;
			case 6:
				_root._Face.SetFaceType(js5Face.JsFacePreset.笑顔大);
				_root._Emotion.HohoAka(false);
				_root._Emotion.Namida(false);
				break;
			case 7:
				_root._Face.SetFaceType(js5Face.JsFacePreset.笑顔大);
				_root._Emotion.HohoAka(true);
				_root._Emotion.Namida(false);
				break;
		}
	}

	//すれ違い回避系

	private bool WalkingCheckFriends()
	{
		//モードが[Walking]で、反対方向の[Walking]中の友達に出会ったとき、
		//対面している場合はアニメーションで動きを止める
		
		if ( _ColOtomodachi.Count>0 ) {
			// Runs backwards so RemoveAt does not skip the next entry. Destroyed entries, and
			// entries farther than 0.3 (0.09 squared), are dropped.
			for ( int i=_ColOtomodachi.Count-1;i>=0;i-- ) {
				if ( _ColOtomodachi[i]==null ) {
					_ColOtomodachi.RemoveAt(i);
					continue;
				}
				if ( (_ColOtomodachi[i].transform.position - _root._transform.position).sqrMagnitude>0.3*0.3 ) {
					_ColOtomodachi.RemoveAt(i);
					continue;
				}
				
				// Only a neighbour inside this creature's 60-degree forward cone matters. A
				// neighbour that is not Walking makes this one back off by 180 degrees. If the two
				// face each other they greet and step aside by 90 degrees; otherwise this one
				// turns back by 180. Returning true ends the main loop's pass.
				if ( IsInfront(_root._transform,_ColOtomodachi[i].transform.position,60f) ) {
					_root._AIC.AgentStop();
					js5Root r = _root._World.GetJSRoot(_ColOtomodachi[i]);
					if ( r!=null && r._Think.Mode!=ThinkMode.Walking )	{
						//まず相手の状態をチェック、動いてなかったら、こっちがよける
						_root.StartCo(cxAvoidanceOtomodachi(false,180f),null);
						return true;
					}
					if ( IsInfront(_ColOtomodachi[i].transform,_root._transform.position,60f) ) {
						_root.StartCo(cxAvoidanceOtomodachi(true,90f), null);
					} else {
						_root.StartCo(cxAvoidanceOtomodachi(false,180f), null);
					}
					return true;
				}		
			}
		}
		return false;
	}
	
	/// <summary>
	/// With hellow, it plays a greeting and waits 0.1 to 0.5 s scaled by personality. It then
	/// targets a point 0.3 units ahead rotated by turnAngle around up; 180 gives a point straight
	/// behind. The request is non-immediate, so it retries each frame through the throttle. After
	/// two more frames it calls EndOfCo without waiting to arrive.
	/// </summary>
	private IEnumerator cxAvoidanceOtomodachi(bool hellow, float turnAngle)
	{
		if ( hellow ) {
			_root._Anim.MakeTransition("rig|Techu002", 0);
			yield return new WaitForSeconds(Mathf.Lerp(0.1f,0.5f,_root._Live.PersonalityValue));
		}
		
		Vector3 newPos = _root._transform.position + (Quaternion.AngleAxis(turnAngle, Vector3.up)*(_root._transform.forward*0.3f));
		while( !SetMoveTarget(newPos, 0.8f, false, true, 0.1f) ) {
			yield return null;
		}
		yield return null;
		yield return null;
		_root.EndOfCo();
	}

	/// <summary>
	/// True when otherPos lies within the cone of the given angle, in degrees, round the forward
	/// direction of checkObj, at any distance.
	/// </summary>
	private bool IsInfront(Transform checkObj, Vector3 otherPos, float angle)
	{
		// Compares the cosine of the angle from forward with cos(angle/2). With angle 60 the limit
		// is about 0.866, so a point 40 degrees off forward (about 0.766) is outside. When
		// otherPos equals the position, normalized gives a zero vector and a dot of 0, which
		// passes only at angle 180 or more.
		Vector3 dist = otherPos - checkObj.position;
		float dot = Vector3.Dot(checkObj.forward, dist.normalized);
		if ( dot>=Mathf.Cos(angle/2f*Mathf.Deg2Rad) ) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Facing a wall, it first turns toward a point one unit behind and 0.5 up, using moveMarker,
	/// and gives up after 1.5 s. It then requests the pose every frame. It stops when that state is
	/// current and its state time reaches the pose count minus 0.1, or when 5 s pass.
	/// </summary>
	private IEnumerator cxRandomPosing(int poseIdx)
	{	//立ち止まりポーズの時は hlc reset
		float timeoutTime = Time.time + 1.5f;
		if ( _root._Sensor.Wall ) {
			moveMarker.transform.position = _root._transform.position - _root._transform.forward + new Vector3(0f,0.5f,0f);
			_root._SoptTurn.SetTurnLookAt(moveMarker.transform);
			while ( !_root._SoptTurn.IsTurnEnd() ) { 
				if ( timeoutTime<=Time.time ) { break; }
				yield return null;
			}
		}
		
		_RandomPoseEvent = true;
		int posingCnt = poseIdx<6 ? Random.Range(1, 4) : Random.Range(3, 7);
		timeoutTime = Time.time + 5f;
		while(true) {
			_root._Anim.MakeTransition(_RandomPose[poseIdx], 0);
			yield return null;
			if ( _root._Anim.GetCurrentStateName()==_RandomPose[poseIdx]
			     	&& _root._Anim.GetCurrentStateTime()>=posingCnt-0.1f ) { break; }

			if ( timeoutTime<Time.time ) { break; }
		}
		_RandomPoseEvent = false;
		_root.EndOfCo();
	}
	/// <summary>
	/// Rollback given to StartCo with cxRandomPosing. The pose holds no claims, so only the voice
	/// gate needs clearing.
	/// </summary>
	private void RandomPosingRollback()
	{
		_RandomPoseEvent = false;
	}
	/// <summary>
	/// Takes a pose name without the rig| prefix and is ignored outside a random pose. Loop,
	/// idle002 and idle004 may speak on every call. idle001, idle003, Techu003 and Osuwari close
	/// the gate after one voice. Names without a case, such as KyoroKyoro, stay silent.
	/// </summary>
	public void PoseVoice(string pose)
	{
		if ( !_RandomPoseEvent ) { return; }
		switch(pose) {
			case "Loop":
				js5SndMap.VoiceMap[] c0 = {
					js5SndMap.VoiceMap.none
					,js5SndMap.VoiceMap.TCU08_テ注q
					,js5SndMap.VoiceMap.TCU09_テ注ー
					,js5SndMap.VoiceMap.TCU10_テ注ーq
				};
				_root._Sound.PlayVoiceRandom(c0);
				break;
			case "idle001":
				js5SndMap.VoiceMap[] c1 = {
					js5SndMap.VoiceMap.none
					,js5SndMap.VoiceMap.TE08_手ーd
				};
				_root._Sound.PlayVoiceRandom(c1);
				_RandomPoseEvent = false;
				break;
			case "idle002":
				js5SndMap.VoiceMap[] c2 = {
					js5SndMap.VoiceMap.none
					,js5SndMap.VoiceMap.TH02_テ火q
				};	
				_root._Sound.PlayVoiceRandom(c2);
				break;
			case "idle003":
				js5SndMap.VoiceMap[] c3 = {
					js5SndMap.VoiceMap.none
					,js5SndMap.VoiceMap.TH03_テ火ーq
				};
				_root._Sound.PlayVoiceRandom(c3);
				_RandomPoseEvent = false;
				break;
			case "idle004":
				js5SndMap.VoiceMap[] c4 = {
					js5SndMap.VoiceMap.none
					,js5SndMap.VoiceMap.TES01_てすっ
				};
				_root._Sound.PlayVoiceRandom(c4);
				break;
			case "Techu003":
				js5SndMap.VoiceMap[] c5 = {
					js5SndMap.VoiceMap.none
					,js5SndMap.VoiceMap.TCA07_手っ茶ーq
				};
				_root._Sound.PlayVoiceRandom(c5);
				_RandomPoseEvent = false;
				break;
			case "Osuwari":
				js5SndMap.VoiceMap[] c6 = {
					js5SndMap.VoiceMap.none
					,js5SndMap.VoiceMap.TE01_テ
				};
				_root._Sound.PlayVoiceRandom(c6);
				_RandomPoseEvent = false;
				break;
		}
	}
	
	/// <summary>
	/// The second test catches a lock target that the konpeito or food check left set while
	/// returning false because the player holds that item. In that case begging starts instead of
	/// eating.
	/// </summary>
	private bool FoodLoop(bool NoReservedOnly)
	{
		if ( TakeFoodAction(NoReservedOnly) ) { 	//コルーチンの呼び出しを兼ねている
			Mode = ThinkMode.eatFood;
			return true;
		}
		if ( _LockTargetObject!=null && _LockTargetPositioner!=null ) {
			if ( _LockTargetPositioner.PlayerKeeping ) {
				KurekureAction();
				Mode = ThinkMode.ChaseFood;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// limit is exclusive: a tank exactly at limit does not fire.
	/// </summary>
	private bool UnkoLoop(float limit)
	{
		if ( _root._Live.UnkoTankValue>limit ) {
			_root._UM.Fire();
			Mode = ThinkMode.doUnko;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Sweeps one list per call in rotation, so each list is checked every sixth processed pass.
	/// The two creature lists also drop dead creatures, but only once their _NextSlowAPI time has
	/// passed. That time is then pushed 1 + PersonalityValue seconds ahead.
	/// </summary>
	private void ListCleanup()
	{
		switch ( _LoopTerm ) {
			case 0:	//食べ物消却チェック
				for ( int i=_Food.Count-1; i>=0; i-- ) {
					if ( _Food[i]==null ) {
						_Food.RemoveAt(i);
					}
				}
				break;
			case 1:	//コンペイトウ消去チェック
				for ( int i=_Konpeito.Count-1; i>=0; i-- ) {
					if ( _Konpeito[i]==null ) {
						_Konpeito.RemoveAt(i);
					}
				}
				break;
			case 2: //皿うんち消失チェック
				for ( int i=_Unko.Count-1; i>=0; i-- ) {
					if ( _Unko[i]==null ) {
						_Unko.RemoveAt(i);
					}
				}
				break;
			case 3: //隣JS消去チェック
				for ( int i=_Otomodachi.Count-1; i>=0; i-- ) {
					if ( _Otomodachi[i]==null ) {
						_Otomodachi.RemoveAt(i);
					} else if ( _NextSlowAPI[0]<Time.time ) {
						// Assumes every entry carries a js5LiveMgr.
						if ( _Otomodachi[i].GetComponent<js5LiveMgr>().LiveStatValue==js5LiveMgr.LiveStat.dead ) {
							_Otomodachi.RemoveAt(i);
						}
					}
				}
				if ( _NextSlowAPI[0]<Time.time ) { _NextSlowAPI[0] = Time.time + 1f + _root._Live.PersonalityValue; }
				break;
			case 4:	//コリジョンJS消去チェック
				for ( int i=_ColOtomodachi.Count-1; i>=0; i-- ) {
					if ( _ColOtomodachi[i]==null ) {
						_ColOtomodachi.RemoveAt(i);
					} else if ( _NextSlowAPI[1]<Time.time ) {
						if ( _ColOtomodachi[i].GetComponent<js5LiveMgr>().LiveStatValue==js5LiveMgr.LiveStat.dead ) {
							_ColOtomodachi.RemoveAt(i);
						}
					}
				}
				if ( _NextSlowAPI[1]<Time.time ) { _NextSlowAPI[1] = Time.time + 1f + _root._Live.PersonalityValue; }
				break;
			case 5:	//おもちゃ消失チェック
				for ( int i=_Toys.Count-1; i>=0; i-- ) {
					if ( _Toys[i]==null ) {
						_Toys.RemoveAt(i);
					}
				}
				break;
		}
		_LoopTerm++;
		if ( _LoopTerm>5 ) { _LoopTerm = 0; }
	}
	
	//バルコニー系
	
	[SerializeField]
	private bool _InBalcony;
	/// <summary>
	/// Set once the creature has spotted the player from outside the balcony area. A later
	/// same-area sighting then sends it to the exit.
	/// </summary>
	[SerializeField]
	private bool _IntoRoomAppeal;
	/// <summary>
	/// Set when the exit walk starts; see the first test in CheckBalcony.
	/// </summary>
	[SerializeField]
	private bool _SassiDash;
	[SerializeField]
	private GameObject _ExitPoint;
	[SerializeField]
	private GameObject[] _LinkPoints;
	/// <summary>
	/// Step of the machine in cxBalconyAction, 0 to 7.
	/// </summary>
	[SerializeField]
	private int _AppealStep;
	
	/// <summary>
	/// Off the field named BAL_BASE, it resets _InBalcony and claims nothing. On it, a player in
	/// the same area is ignored unless the creature had appealed. Otherwise it starts
	/// cxBalconyAction once and claims every pass while _InBalcony stays true.
	/// </summary>
	private bool CheckBalcony(js5World.GameField area, bool sameArea)
	{	//バルコニー演出
		
		if ( area.name!="BAL_BASE" ){
			_InBalcony = false;
			return false;
		}
		
		// Before arrival, the first pass clears the flag and still claims the loop. After arrival
		// the branch returns false.
		if ( _SassiDash ){
			if ( _root._AIC.IsArrived() ){	//目的地に着いた
				return false;
			} 
			_SassiDash = false;
			return true;
		}
		if( sameArea && !_IntoRoomAppeal ) { return false; }
		
		if ( _InBalcony ){
			return true;
		}
		
		_InBalcony = true;
		_AppealStep = 0;
		_root.StartCo(cxBalconyAction(), BalconyActionRollback);
		return true;
	}
	private void BalconyActionRollback()
	{
		_InBalcony = false;
		_IntoRoomAppeal = false;
		_SassiDash = false;
	}
	/// <summary>
	/// Runs one step per frame while _InBalcony is set. If the player is in another area and no
	/// appeal is active, it looks at the player, pauses, and restarts the steps at 0. Once the
	/// player shares the area during an appeal, it walks to _ExitPoint and ends; speed is 5 by
	/// default, 2 for 優良 and 0.8 for 親. The steps are: 0 walk to a link point; 1 wait for arrival
	/// or 5 s, then turn to the player; 2 wait for the turn or 1.5 s; 3 act by type; 4 wait; 5
	/// change face and pose; 6 wait, then loop; 7 applies to 親 only.
	/// </summary>
	private IEnumerator cxBalconyAction()
	{
		int targetLinkPoint = 0;
		float timeout = 0f;
		
		// 親 cries standing for the first 20 s of this coroutine and sitting afterwards.
		float appelaTime = Time.time;
		while (_InBalcony) {
			js5World.GameField area = _root._Live.GetMyField(false);
			bool isSamaArea = _root._World.IsPlayerSameRoom(area);
			// Unlike the main loop's check, this one also applies to 優良.
			if ( _root._Live.UnkoTankValue>200f ) {
				_root._UM.OmoraFire();
			}

			if ( isSamaArea && _IntoRoomAppeal ) {
				//立ち去る演出
				float speed = 5f;
				if ( _root._Live.JSBEhav == js5LiveMgr.JSBehavType.優良 ) {
					speed = 2f;
				}
				if ( _root._Live.JSBEhav == js5LiveMgr.JSBehavType.親 ) {
					speed = 0.8f;
				}
				
				while( !SetMoveTarget(_ExitPoint.transform.position, speed, true, true, 0.1f) ) {
					yield return null;
				}
				_IntoRoomAppeal = false;
				_SassiDash = true;
				_InBalcony = false;	//ユーザーが戻ってきたら[InBalcony]の演出が再度発生
				_root.EndOfCo();
				yield break;
			} else if ( !isSamaArea && !_IntoRoomAppeal ) {
				//発見演出
				_root._HLC.SetTarget(_root._World.GetPlayerEye());
				yield return new WaitForSeconds(Mathf.Lerp(0.1f,0.8f,_root._Live.PersonalityValue));
				_IntoRoomAppeal = true;
				_AppealStep = 0;
			}
			
			switch( _AppealStep ) {
				case 0:	//ランダムにリンクポイントへ移動
					// Any of the three link points. The step advances only when the move is
					// accepted; otherwise it retries next frame.
					targetLinkPoint = UnityEngine.Random.Range(0, _LinkPoints.Length);
					if ( SetMoveTarget(_LinkPoints[targetLinkPoint].transform.position, 1f, true, true, 0.1f) ) {
						_AppealStep++;
						timeout = Time.time + 5f;
					}
					break;
				case 1:	//移動中 と 正面方向に　顔 or Eyeを向ける
					if( _root._AIC.IsArrived() || timeout<Time.time ) {
						_root._SoptTurn.SetTurnLookAt(_root._World.GetPlayer().transform, _root._World.GetPlayerEye());
						_AppealStep++;
						timeout = Time.time + 1.5f;
					}
					break;
				case 2:	//完了まで待つ
					if( _root._SoptTurn.IsTurnEnd() || timeout<Time.time ) {
						_AppealStep += 1;
					}
					break;
				case 3:	//状態によるアクション
					if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.優良 ){
						_root._HLC.SetTarget(_root._World.GetPlayerEye());
						_root._Face.SetFaceType(js5Face.JsFacePreset.普通暗い);
						_root._Anim.MakeTransition("Kaechitee",0);
					}
					if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ){
						_root._HLC.SetTarget(null);
						_root._Face.SetFaceType(js5Face.JsFacePreset.泣き);
						_root._Emotion.Namida(true);
						if ( appelaTime+20f>Time.time ) {
							_root._Anim.MakeTransition("NakiStand",0);
						} else {
							_root._Anim.MakeTransition("NakiSuwari",0);
						}
					}
					if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.糞蟲 ){
						_root._HLC.SetTarget(_root._World.GetPlayerEye());
						_root._Face.SetFaceType(js5Face.JsFacePreset.媚);
						_root._Anim.MakeTransition("Techu001b",0);
					}
					timeout = Time.time + Random.Range(1f, 5f);
					_AppealStep += 1;
					break;
				case 4:	//待ち
					if( timeout<Time.time ) {
						_AppealStep += 1;
					}
					break;
				case 5:	//顔を戻す　立ち状態を戻し
					if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.優良 ) {
						_root._HLC.SetTarget(null);
						_root._Face.SetFaceType(js5Face.JsFacePreset.普通暗い);
						if ( UnityEngine.Random.Range(0,10)<3 ) {
							_root._Anim.MakeTransition("KyoroKyoro",0);
						} else {
							_root._Anim.MakeTransition("idle001",0);
						}
					}
					if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ){
						if ( appelaTime+20f>Time.time ) {
							_root._HLC.SetTarget(_root._World.GetPlayerEye()); //まだ視て欲しい！
							_root._Face.SetFaceType(js5Face.JsFacePreset.苦痛小);
						} else {
							_root._HLC.SetTarget(null);
							_root._Face.SetFaceType(js5Face.JsFacePreset.泣き);
						}
					}
					if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.糞蟲 ){
						_root._HLC.SetTarget(_root._World.GetPlayerEye());
						_root._Face.SetFaceType(js5Face.JsFacePreset.怒り大);
						_root._Anim.MakeTransition("idle003",0);
					}
					timeout = Time.time + Random.Range(1f, 5f);
					_AppealStep += 1;
					break;
				case 6:	//待ちして繰り返し演出か終了か最初に戻る
					if( timeout<Time.time ) {
						// For types other than 親, 3 in 10 draws turn back to the player and repeat
						// from step 2, and the rest restart at step 0. For 親, 3 in 10 go to step
						// 1, 5 in 10 go to step 3, and 2 in 10 go on to step 7.
						int reg = UnityEngine.Random.Range(0, 10);
						if ( _root._Live.JSBEhav!=js5LiveMgr.JSBehavType.親 ) {
							if ( reg<3 ) {	//見つめ直して繰り返し
								_root._SoptTurn.SetTurnLookAt(_root._World.GetPlayer().transform, _root._World.GetPlayerEye());
								_AppealStep = 2;
								timeout = Time.time + 1.5f;
							} 
							if ( reg>=3 ) {
								_AppealStep = 0;
							}
						} else {
							if ( reg<3 ) {
								_AppealStep = 1;
							}
							if ( reg>=3 && reg<8 ) {
								_AppealStep = 3;
							}
							if ( reg>=8 ) {
								_AppealStep += 1;
							}
						}
					}
					break;
				case 7: //親用コケ処理
					// HitPoints 0 makes the main loop start the farewell on its next pass.
					if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ) {
						_root._Live.HitPoints = 0f;
						_IntoRoomAppeal = false;
						_InBalcony = false;
						_root.EndOfCo();
						yield break;
					}
					_AppealStep = 0;
					break;
			}

			yield return null;
		}
		// Reached when _InBalcony is cleared from outside, as CheckBalcony does once the field is
		// no longer BAL_BASE.
		_IntoRoomAppeal = false;
		_root.EndOfCo();
		yield break;
	}
	
	//ベンキ処理へ通知先へ
	
	private Benki.BenkiStep _BenkiStep;
	/// <summary>
	/// Last toilet step that cDoBenkiAction acted on. _BenkiStep is the step announced from
	/// outside, which lands after a delay.
	/// </summary>
	private Benki.BenkiStep _MyBenkiStep;
	
	public Benki.BenkiStep GetBenkiStep
	{
		get{ return _BenkiStep; }
	}
	
	private float _BenkiActionTime;
	private bool _DoBenkiAction;
	
	private Vector3 _BenkiFallPos;
	
	/// <summary>
	/// Only awake creatures react. SetBenkiStep applies the step after PersonalityValue plus up to
	/// 0.25 s.
	/// </summary>
	public void SendBenkiActionMsg(Benki.BenkiStep step, float minTime, float maxTime){
		if ( _root._Live.LiveStatValue==js5LiveMgr.LiveStat.awake ) {
			StartCoroutine(SetBenkiStep(step));
		_BenkiActionTime = Time.time+Random.Range(minTime,maxTime);
		}
	}
	private IEnumerator SetBenkiStep(Benki.BenkiStep step)
	{	//個体差で反応が早かったり遅かったりする
		yield return new WaitForSeconds(_root._Live.PersonalityValue + Random.Range(0f, 0.25f));
		_BenkiStep = step;
	}

 	/// <summary>
 	/// Claims the loop while the toilet coroutine runs, and otherwise starts it when _Live.InBenki
 	/// is set. The fall position is looked up by scene name and is first used at the Flush step.
 	/// </summary>
 	private bool DoBenkiAction()
	{	//DangerBehaviorの前に入って下さい
		if ( _DoBenkiAction ){ return true; }
		if ( _root._Live.InBenki ){
			_MyBenkiStep = Benki.BenkiStep.none;
			_root.StartCo(cDoBenkiAction(), DoBenkiActionRollback);
			_BenkiFallPos = GameObject.Find("BENKI_FALL_POS").transform.position;
			return true;
		}
		return false;
	}
	
	private void DoBenkiActionRollback()
	{
		_root._Sound.StopVoice();
		_DoBenkiAction = false;
		_root._Ghost.AutoRecover = true;
		_root._Live.Namida = false;
	}
	
	/// <summary>
	/// Guards against a second run with _DoBenkiAction. If the creature is below the toilet point
	/// and at a greater z, it slides onto the point. It waits for idle001, turns to the player eye,
	/// and sets a face, pose and voice by type. It then polls _BenkiStep with a personality-scaled
	/// delay and acts once per new step until Terminate. After 5 more seconds it restores
	/// AutoRecover and ends.
	/// </summary>
	private IEnumerator cDoBenkiAction()
	{
		if ( _DoBenkiAction ){ yield break; }
		_DoBenkiAction = true;
	
		if ( _root._transform.position.y<_root._World.GetBenkiPoint().transform.position.y ) {
			if ( _root._transform.position.z>_root._World.GetBenkiPoint().transform.position.z ) {
				Vector3 dropPos = _root._transform.position;
				float t = 0f;
				// t grows by deltaTime after each frame, so the slide lasts about one second. The
				// assignment after the loop lands exactly on the point.
				while( t<1f ){
					_root._transform.position = Vector3.Lerp(dropPos, 
						_root._World.GetBenkiPoint().transform.position, t);
					yield return null;
					t = t + Time.deltaTime;
				}
				_root._transform.position = _root._World.GetBenkiPoint().transform.position;
			}
		}
		
		while(true){
			_root._Anim.MakeTransition("rig|idle001",0);
			yield return null;
			if ( _root._Anim.GetCurrentStateName()=="rig|idle001" ) { break; }
		}
		_root._SoptTurn.SetTurnLookAt(_root._World.GetPlayerEye().transform, null);
		while(true){
			yield return null;
			if ( _root._SoptTurn.IsTurnEnd() ) { break; }
		}
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.優良 ) {
			_root._Face.SetFaceType(js5Face.JsFacePreset.普通暗い);
			_root._Anim.MakeTransition("rig|Kaechitee",0);
			_root._Sound.PlayVoiceLoop(0, new js5SndMap.VoiceMap[1]{js5SndMap.VoiceMap.TCH04_て_地}, new float[1]{0.5f}
				, new float[1]{1f+_root._Live.PersonalityValue});

			_root._SoptTurn.SetTurnLookAt(_root._World.GetPlayer().transform, _root._World.GetPlayerEye());
			_root._HLC.SetTarget(_root._World.GetPlayerEye());
			_root._Live.Namida = true;
		}
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ) {
			_root._Face.SetFaceType(js5Face.JsFacePreset.泣き);
			_root._Anim.MakeTransition("rig|NakiStand",0);	//根本が固まるのはこのタイミング
			_root._HLC.SetTarget(null);
			_root._Live.Namida = true;
		}
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.糞蟲 ) {
			_root._Face.SetFaceType(js5Face.JsFacePreset.おあいそ);
			_root._Anim.MakeTransition("rig|Techu001b",0);	//根本が固まるのはこのタイミング
			_root._Sound.PlayVoiceLoop(1, new js5SndMap.VoiceMap[1] {js5SndMap.VoiceMap.TCU08_テ注q}, new float[1]{0f}
				, new float[1]{1f+_root._Live.PersonalityValue});
			_root._SoptTurn.SetTurnLookAt(_root._World.GetPlayer().transform, _root._World.GetPlayerEye());
			_root._HLC.SetTarget(_root._World.GetPlayerEye());
			_root._Live.Namida = false;
		}
		yield return new WaitForSeconds(0.5f);
		
		bool movingZ = false;
		float standLen = 0f;
		while( true ){
			yield return new WaitForSeconds(Mathf.Lerp(0f,0.1f,_root._Live.PersonalityValue));
			
			// Once Flush has set movingZ, each poll moves the body toward -z by one frame's
			// deltaTime times standLen/2. Example: standLen 0.6 with deltaTime 0.02 moves 0.006
			// per poll.
			if ( movingZ ){
				Vector3 v = _root._transform.position;
				v.z = v.z - (Time.deltaTime*(standLen/2f));
				_root._transform.position = v;
			}

			// A repeated step does nothing, so the voice is stopped only when the step changes.
			if ( _BenkiStep==_MyBenkiStep ){ continue; }
			if ( _BenkiStep==Benki.BenkiStep.Terminate ){ break; }

			_root._Sound.StopVoice();
			switch ( _BenkiStep ){
				case Benki.BenkiStep.Begin:
					_root._Anim.MakeTransition("rig|Kaechitee",0);
					_MyBenkiStep = _BenkiStep;
					break;
				//OroOro
				case Benki.BenkiStep.OroOro:
					_root._Anim.MakeTransition("rig|idle001",0);
					_MyBenkiStep = _BenkiStep;
					break;
				//Funbari
				case Benki.BenkiStep.Funbari:
					_root._Anim.MakeTransition(new string[]{"KamePP"},new int[]{0});
					_root._Sound.PlayVoice(js5SndMap.VoiceMap.HY15_テギャーーーq,0.8f,0f,false);
					_root._Live.Namida = true;
					_MyBenkiStep = _BenkiStep;
					break;
				//Flush：流されないように、思いっきり地面を踏ん張って
				case Benki.BenkiStep.Flush:
					_root._Anim.MakeTransition(new string[]{"KameJitabata"},new int[]{0});
					_root._Sound.PlayVoice(js5SndMap.VoiceMap.HY09_チャァァァァァァq,0.8f,0f,false);
					_root._Ghost.AutoRecover = false;
					_root._HLC.SetTarget(_root._World.GetPlayerEye());
					// The fall position is flattened to the current height, so standLen is a
					// horizontal distance.
					_BenkiFallPos.y = _root._transform.position.y;
					standLen = (_BenkiFallPos - _root._transform.position).magnitude;
					_root.SetDeathType = js5Root.DeathType.benki;
					movingZ = true;
					_MyBenkiStep = _BenkiStep;
					break;
				case Benki.BenkiStep.Sayonara:
					_MyBenkiStep = _BenkiStep;
					break;
				default:
					break;
			}
		}
		yield return new WaitForSeconds(5f);
		_DoBenkiAction = false;
		_root._Ghost.AutoRecover = true;
		_root.EndOfCo();
	}
	

	//おいでよ!告知系

	private bool CheckCallMe()
	{
		// Claims the loop while czCallingJS runs. Otherwise an awake creature answers while
		// _World.CallJS is still at or after the current time, except 糞蟲 with Happy under 30.
		if ( _Calling ) { return true; }
		if ( _root._Live.LiveStatValue!=js5LiveMgr.LiveStat.awake ) { return false; }
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.糞蟲 ) {
			if ( _root._Live.Happy<30f ) { return false; }
		}
		if ( _root._World.CallJS>=Time.time ) {
			_root.StartCo(czCallingJS(), CallingJSRollback);
			return true;
		}
		return false;
	}
	
	[SerializeField]
	private bool _Calling;
	private void CallingJSRollback()
	{
		_Calling = false;
	}
	
	/// <summary>
	/// Looks at the player and speaks. After a 0.8 to 1.2 s personality wait, lengthened by a
	/// random amount for 親 and 糞蟲, it sets a face by type and walks toward the player. It then
	/// turns to the player eye, looks at it, waits PersonalityValue seconds, and holds until the
	/// call time has passed before clearing _Calling.
	/// </summary>
	private IEnumerator czCallingJS()
	{
		if ( _Calling ) { yield break; }	//最初にこれを入れないと、二重処理で落ちます
		_Calling = true;
		
		_root._HLC.SetTarget(_root._World.GetPlayerEye());
		float waitTime = Mathf.Lerp(0.8f,1.2f,_root._Live.PersonalityValue);
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ) {
			waitTime += UnityEngine.Random.Range(0.8f, 1.2f);
		}
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.糞蟲 ) {
			waitTime += UnityEngine.Random.Range(1.6f, 2.5f);
		}
		js5SndMap.VoiceMap[] candidate = {
			js5SndMap.VoiceMap.TCA03_て茶q
			,js5SndMap.VoiceMap.TCH05_手ちっ
			,js5SndMap.VoiceMap.TCU01_テチュq_短
			,js5SndMap.VoiceMap.TE03_テq
		};
		_root._Sound.PlayVoiceRandom(candidate);

		//ちょっと歩く、短い割合はよらないので、徐々に歩き出す。
		if ( _root._Anim.GetCurrentStance()<=js5Anim.StanceStep.walkScore4 ) {	//歩みモード
			_root._Anim.MakeTransition("Moving", 0);
		} else {
			_root._Anim.MakeTransition("Osuwari", 0);
		}
		yield return new WaitForSeconds(waitTime);
		
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.優良 ) {
			if ( _root._Live.Happy<0f ) {
				_root._Face.SetFaceType(js5Face.JsFacePreset.普通);
			} else if ( _root._Live.Happy<50f ) {
				_root._Face.SetFaceType(js5Face.JsFacePreset.普通明るい);
			} else {
				_root._Face.SetFaceType(js5Face.JsFacePreset.笑顔小); //笑顔中もいける
			}
		}
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ) {
			_root._Face.SetFaceType(js5Face.JsFacePreset.普通暗い);
		}
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.糞蟲 ) {
			_root._Face.SetFaceType(js5Face.JsFacePreset.テチチ);
		}
		
		// The default speed is 1.5 to 2 by personality. 親 draws a random speed from 0.8 to 1, and
		// 糞蟲 from 0.5 to 1.2.
		float speed = Mathf.Lerp(1.5f,2f,_root._Live.PersonalityValue);
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ) {
			speed = UnityEngine.Random.Range(0.8f, 1f);
		}
		if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.糞蟲 ) {
			speed = UnityEngine.Random.Range(0.5f, 1.2f);
		}
		bool arrived = false;
		while(true){
			yield return null;
			NingensensorZone zone = CheckNingen();
			// It walks only while no player sensor fires; a near or wide hit goes straight to
			// facing the player. The target is one unit in front of the player. A leg ends on
			// arrival, after 10 s, or when a touching creature is ahead. A timed-out leg without
			// arrival retargets the player's current position.
			if ( zone==NingensensorZone.none ) {
				//到着していなかったら、到着してから止まり直す
				Vector3 target = _root._World.GetPlayer().transform.position;
				target += _root._World.GetPlayer().transform.forward;
				
				while( !SetMoveTarget(target, speed, false, true, 0.1f) ) {
					yield return new WaitForSeconds(0.1f);
				}
				yield return null;
				yield return null;

				float timeout = Time.time + 10f;
				while(true){
					if ( _root._AIC.IsArrived() ) { 
						arrived = true; 
						break; 
					}
					if ( timeout<Time.time ) { 
						break; 
					}
					if ( _ColOtomodachi.Count>0 ) {
						for ( int i=0;i<_ColOtomodachi.Count;i++ ) {
							if ( _ColOtomodachi[i]==null ) { continue; }
							if ( !IsInfront(_root._transform,_ColOtomodachi[i].transform.position,60f) ) { continue; }
							
							_root._AIC.AgentStop();
							arrived = true; 
							break;
						}
						if ( arrived ) { break; }
					}					
					yield return null;
				}
				if ( arrived ) { break; }
			} else {
				//先に近くに居る場合は、ここを抜ける
				break;
			}
		}
		//前を向かせる
		_root._SoptTurn.SetTurnLookAt(_root._World.GetPlayerEye().transform);
		while ( !_root._SoptTurn.IsTurnEnd() ) { yield return null; }
		
		//プレイヤーを視る
		_root._HLC.SetTarget(_root._World.GetPlayerEye());

		//ちょっとだけ間があって、近くに到着する
		yield return new WaitForSeconds(_root._Live.PersonalityValue);
		
		//呼び出しが終わるのを待つ
		while(_root._World.CallJS>=Time.time) {
			yield return null;
		}

		_Calling = false;
		_root.EndOfCo();
	}

////////////////////脅威反応に関するもの

	public enum JSDangerLegel
	{
		none,low,middle,high,veryHigh
	}
	
	public JSDangerLegel DLevel
	{
		set{_DLevel = value;}
		get{return _DLevel;}
	}
	
	private JSDangerLegel _DLevel;
	
	/// <summary>
	/// Maps _Live.Danger to a level: below 5 is none, 5..10 low, 11..50 middle, 51..80 high, and 81
	/// up veryHigh. Danger is a float and the bounds are whole numbers, so a value such as 10.5
	/// matches no band and gives none. A running food appeal forces none.
	/// </summary>
	private JSDangerLegel CalcDangerLevel()
	{
		_DLevel = JSDangerLegel.none;
		if ( _root._Live.Danger>=5 && _root._Live.Danger<=10 ) {
			_DLevel = JSDangerLegel.low;
		}
		if ( _root._Live.Danger>=11 && _root._Live.Danger<=50 ) {
			_DLevel = JSDangerLegel.middle;
		}
		if ( _root._Live.Danger>=51 && _root._Live.Danger<=80 ) {
			_DLevel = JSDangerLegel.high;
		}
		if ( _root._Live.Danger>=81 ) {
			_DLevel = JSDangerLegel.veryHigh;
		}
		if ( IsRunningLoveAppeal() ) {
			_DLevel = JSDangerLegel.none;
		}
		return _DLevel;
	}
	
	/// <summary>
	/// Finds the nearest unowned konpeito under a squared distance of 100 (10 units) and turns the
	/// head to it. A true result lets CheckDanger cancel the danger.
	/// </summary>
	public bool CheckKonpeitoAtDanger()
	{
		GameObject goo = null;
		js5ItemObject refItemObj = null;
		float range = 100f;
		for ( int i=0; i<_Konpeito.Count; i++ ) {
			if ( _Konpeito[i]==null ) { continue; }
			
			float rng = (_Konpeito[i].transform.position - _root._transform.position).sqrMagnitude;
			if ( range>rng ) {
				refItemObj = _Konpeito[i].GetComponent<js5ItemObject>();
				if ( refItemObj.GetPositioner().CheckOwner() ) { continue; }
				
				range = rng;
				goo = _Konpeito[i];
			}
		}
		if ( goo!=null ) {
			_root._HLC.SetTarget(goo);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// _BeforeRagdoll chooses the get-up-and-cower branch in cxDangerRunning. _DangerScream is
	/// reset so one scream plays per danger episode.
	/// </summary>
	private bool DangerBehavior()
	{
		if ( _DangerMode ) { return true; }
		
		_BeforeRagdoll = false;
		if ( Mode==ThinkMode.ragdoll ){
			_BeforeRagdoll = true;
		}
		
		if ( !CheckDanger() ) { return false; }
		
		_DangerMode = true;		
		_DangerScream = false;
		_DengerBehaviorCoroutine = _root.StartCo(cxDangerRunning(), DangerRollback);
		return true;
	}
	
	private void DangerRollback()
	{
		_DangerMode = false; 
		_root._HLC.SetTarget(null);	//強制的にリセットされるから注視を解除
		_WallHitCnt = 0;
	}
	
	/// <summary>
	/// True from DangerBehavior until the danger coroutine ends or DangerRollback runs. While set,
	/// DangerBehavior keeps claiming the loop.
	/// </summary>
	[SerializeField]
	private bool _DangerMode;
	private int _DengerBehaviorCoroutine;
	private bool _DangerScream;
	private bool _BeforeRagdoll;
	private bool _KonpeitoReset;
	/// <summary>
	/// During fleeing, wall hits within 1 s of the previous hit raise _WallHitCnt. Above 4, the
	/// next round gives up fleeing and cowers.
	/// </summary>
	private float _WallHitTime;
	private int _WallHitCnt;
	
	/// <summary>
	/// True only for middle or higher danger, an awake creature, no unowned konpeito in range, a
	/// player sensor hit and the player in ROOM. A konpeito in range also zeroes Danger and sets
	/// _KonpeitoReset so the main loop tries food next.
	/// </summary>
	private bool CheckDanger()
	{
		CalcDangerLevel();
		if ( DLevel==JSDangerLegel.none ) { return false; }
		if ( DLevel==JSDangerLegel.low ) { return false; }
		if ( _root._Live.LiveStatValue!=js5LiveMgr.LiveStat.awake ) { return false; }
		
		_KonpeitoReset = false;
		if ( CheckKonpeitoAtDanger() ) {	//コンペイトウ余裕モード：一瞥すらせんよ
			_root._Live.Danger = 0f;
			DLevel = JSDangerLegel.none;
			_KonpeitoReset = true;
			return false;
		}
		
		NingensensorZone zone = CheckNingen();
		if ( zone==NingensensorZone.none ) { return false; }
		
		//ルーム移動中、バルコニー中の時も外す
		if ( _root._World.PlayerArea!="ROOM" ) { return false; }
		return true;
	}	

	/////危険コルーチン（シーケンス）↓
	private IEnumerator cxDangerRunning()
	{
		while( _DangerMode ) {
			//ウン消しシーン等で止まるはめになり、脅威がなくなる場合がある
			if ( !CheckDanger() ) { _DangerMode = false; _root.EndOfCo(); yield break; }
			
			if ( !_BeforeRagdoll ) {
				//プレイヤー方向を視る
				_root._HLC.SetTarget(_root._World.GetPlayerEye());
				_root._AIC.AgentStop();
				float dist = 0f;
				switch(DLevel) {
					case JSDangerLegel.middle: dist = 2f; break;
					case JSDangerLegel.high: dist = 4f; break;
					case JSDangerLegel.veryHigh: dist = 6f; break;
				}
				//プレイヤーの後ろに向かって走る
				Quaternion rot = Quaternion.AngleAxis(UnityEngine.Random.Range(-30f, 30f), Vector3.up);
				// The player's forward is rotated by up to 30 degrees either way and added to this
				// creature's own position. Example: level high, the player facing +Z, angle 0,
				// standing at (1,0,1) gives (1,0,5). Touching a wall, it flees straight backward
				// instead.
				Vector3 dir = (rot * _root._World.GetPlayer().transform.forward) * dist + _root._transform.position;	//現在位置をオフセットする
				if ( _root._Sensor.Wall ) {
					dir = (_root._transform.forward * -dist) + _root._transform.position;
				}
				
				if ( _WallHitCnt>4 ) {//壁に当たり続けていたら、狂乱状態と判断して、振り返り、へたり込む
					_root._SoptTurn.SetTurnLookAt(_root._World.GetPlayer().transform, _root._World.GetPlayerEye());
					while(true){
						yield return null;
						if ( _root._SoptTurn.IsTurnEnd() ) { 
							break;
						}
					}

					string nextClip = "rig|Techu001";
					if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ){
						nextClip = "rig|NakiStand";
					}
					_root._Anim.MakeTransition(nextClip, 0);
					while(true){
						yield return null;
						if ( _root._Anim.GetCurrentStateName()==nextClip
						     	&& _root._Anim.GetCurrentStateTime()>1f ) {
							break;
						}
					}
					
					if ( _root._Live.JSBEhav!=js5LiveMgr.JSBehavType.親 ){
						_root._HLC.SetTarget(_root._World.GetPlayerEye());
						_root._Sound.PlayVoice(js5SndMap.VoiceMap.TCA04_て茶亜q, 0.2f);
						_root._Face.SetFaceType(js5Face.JsFacePreset.テチチ);
					}
					
					yield return new WaitForSeconds(3f);
					_root._HLC.SetTarget(null);
					_root._Face.SetFaceType(js5Face.JsFacePreset.オドロキ);
					_WallHitCnt = 0;

				} else {

					js5World.GameField gf = _root._World.GetField(_root._transform.position);
					// The destination is flattened to y 0 and clamped into the current field
					// before use.
					dir = _root._World.FixOutOfArea(gf.name, new Vector3(dir.x, 0f, dir.z));
					while(true){
						yield return null;
						if ( SetMoveTarget(dir, 1f, true, true, 0.1f) ) {break; }
					}
					if ( !_DangerScream ) {
						_root._Sound.PlayVoice(js5SndMap.VoiceMap.HY08_チャーーーq,0.5f,0f,false);
						_DangerScream = true;
					}
					yield return null;
					yield return null;

					while(true){
						if ( _root._Sensor.Wall ) {
							// Example: hits at 2.0, 2.6, 3.1, 3.9, 4.5 and 5.2 give counts 0, 1,
							// 2, 3, 4 and 5, so the next round cowers. The first is 0 because the
							// previous hit time was 0.
							if ( _WallHitTime+1f>Time.time ) {
								_WallHitCnt += 1;
							} else {
								_WallHitCnt = 0;
							}
							_WallHitTime = Time.time;
							break;
						}
						if ( _root._AIC.IsArrived() ) {
							_root._HLC.SetTarget(null);
							break;
						}
						yield return null;
					}
				}
			} else {
				string currentState = _root._Anim.GetCurrentStateName();
				string[] nextState = new string[] {"rig|NakiSuwari"};
				
				// DownFace leads to KamePP, DownBack to AomukeKamePP, and any other state to
				// NakiSuwari.
				if ( currentState=="rig|DownFace" ) {
					nextState[0] = "rig|KamePP";
				} else if ( currentState=="rig|DownBack" ) {
					nextState[0] = "rig|AomukeKamePP";
				}

				_root._Anim.MakeTransition(nextState, new int[]{0});
				while( true ) {
					yield return null;
					if ( _root._Anim.GetCurrentStateName()==nextState[0]
					    	&& _root._Anim.GetCurrentStateTime()>1f ) {
						break;
					}
				}
				while(true) {
					yield return new WaitForSeconds(3f+Random.Range(0f,3f));

					_root._HLC.SetTarget(_root._World.GetPlayerEye());
					yield return new WaitForSeconds(1f);
					_root._HLC.SetTarget(null);					
					if ( !CheckDanger() ) { _DangerMode = false; _root.EndOfCo(); yield break; }
				}
			}
		}
	}
	
	
	
	//おさよなら用のもの
	
	private bool _StartSayonaraAction;
	
	private static Dictionary<string, int> db;
	
	/// <summary>
	/// Starts the farewell coroutine once, then updates world records. GR_PakinJS is incremented,
	/// and GR_MinLivingJSTime keeps the smallest LifeTime, with 0 taken as unset.
	/// </summary>
	private void SayonaraAction()
	{
		if ( _SayonaraStep!=SayonaraStep.none ) { return; }
		_StartSayonaraAction = true;
		_root.StartCo(cSayonaraAction(), SayonaraActionAfterExec);
		
		_root._World.GR_PakinJS++;
		if ( _root._World.GR_MinLivingJSTime==0f ){
			_root._World.GR_MinLivingJSTime = _root._Live.LifeTime;
		} else {
			if ( _root._World.GR_MinLivingJSTime>_root._Live.LifeTime ) {
				_root._World.GR_MinLivingJSTime = _root._Live.LifeTime;
			}
		}
	}
	/// <summary>
	/// Rollback of cSayonaraAction. It starts the follow-up with Unity's StartCoroutine, outside
	/// the StartCo bookkeeping.
	/// </summary>
	private void SayonaraActionAfterExec()
	{
		StartCoroutine(cSayonaraActionAfterExec());
	}
	/// <summary>
	/// If the farewell stopped at lastWalk, hizadachi or pakin, it plays the effect and moves to
	/// theEnd. At theEnd it ragdolls with the death face. The dead state is set last, after the
	/// visual changes. After 2 s it forces a full tank and OmoraFire, refreshes the lifetime
	/// record, and prints a notice. The name is cut to its first 7 characters, and a fixed
	/// placeholder replaces an empty name.
	/// </summary>
	private IEnumerator cSayonaraActionAfterExec()
	{
		if ( _SayonaraStep==SayonaraStep.lastWalk 
		    	|| _SayonaraStep==SayonaraStep.hizadachi
		    	|| _SayonaraStep==SayonaraStep.pakin ) {
			_root._Ghost.AutoRecover = false;
			_root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE29_Pakin);
			_SayonaraStep = SayonaraStep.theEnd;
		}
		
		if ( _SayonaraStep==SayonaraStep.theEnd ) {
			_root._Ghost.Ragdoll(true, false);
			_root._Face.SetFaceType(js5Face.JsFacePreset.デス);
		}
		_root._Emotion.Namida(true);
		_root._Anim.SetLayerWeight(1, 0f);
		_root._Live.LiveStatValue = js5LiveMgr.LiveStat.dead;	//最後に決めるのが、重複に対するタイミングとして最大

		yield return new WaitForSeconds(2f);
		_root._Live.UnkoTankValue = 200f;
		_root._UM.OmoraFire();
		
		//生存記録
		if ( _root._World.GR_MinLivingJSTime>_root._Live.LifeTime ) {
			_root._World.GR_MinLivingJSTime = _root._Live.LifeTime;
		}
		
		string infoText = _root._Live.MyName;
		if ( infoText==string.Empty ) {
			infoText = "名無し";
		} else if ( infoText.Length>7 ){
			infoText = infoText.Substring(0, 7);
		}
		infoText = infoText + " ちゃんが【パキン】しました。\n飼育期間：" + _root._Live.LifeTimePrint();
		_root._World.PrintInfo(infoText);
	}

	private SayonaraStep _SayonaraStep;
	/// <summary>
	/// Progress of the farewell. Any value other than none blocks another SayonaraAction.
	/// </summary>
	private enum SayonaraStep
	{
		none,lastWalk,hizadachi,pakin,theEnd,terminate
	}

	/// <summary>
	/// Waits one frame. If awake, it walks 0.2 units ahead at speed 0.1, retrying every 0.1 s until
	/// accepted, then kneels, tilts the head and says a line. Otherwise it goes straight to the
	/// effect. An awake body is then struck at the head from behind. A non-awake body goes ragdoll
	/// and ends at terminate.
	/// </summary>
	private IEnumerator cSayonaraAction()
	{
		yield return null;
		if ( _root._Live.LiveStatValue==js5LiveMgr.LiveStat.awake ) {
			_SayonaraStep = SayonaraStep.lastWalk;
			Vector3 targetPos = _root._transform.position + (_root._transform.forward * 0.2f);
			while( !_root._Think.SetMoveTarget(targetPos, 0.1f, true, true, 0.1f) ) {
				yield return new WaitForSeconds(0.1f);
			}
			yield return null;
			yield return null;
			while(true) {
				if ( _root._AIC.IsArrived() ) {
					_SayonaraStep = SayonaraStep.hizadachi;
					break;
				}
				yield return null;
			}
			_root._Anim.MakeTransition("rig|Hizadachi", 0);
			_SayonaraStep = SayonaraStep.pakin;
			yield return new WaitForSeconds(1f);
			_root._BC.RotateBoneLocal("head", new Vector3(-60,0,0), 1f, "neck");
			_root._Face.SetFaceType(js5Face.JsFacePreset.普通暗い);
			_root._Sound.PlayVoice(js5SndMap.VoiceMap.C05_ちゃーd);
			_root._Ghost.AutoRecover = false;
			yield return new WaitForSeconds(1f);
		} else {
			_SayonaraStep = SayonaraStep.pakin;
			_root._Ghost.AutoRecover = false;
		}
		_root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE29_Pakin);
		_SayonaraStep = SayonaraStep.theEnd;
		yield return null;
		if ( _root._Live.LiveStatValue==js5LiveMgr.LiveStat.awake ) {
			_root._Ghost.AttackJS("head", _root._transform.forward * -0.2f, 0f, js5SndMap.VoiceMap.none);
		} else {
			_SayonaraStep = SayonaraStep.terminate;
			_root._Ghost.Ragdoll(true, false);
		}
		yield break;
	}	

	//ごはん処理
	public void CatchFood()
	{
		_CatchObject = false;
		if ( _LockTargetPositioner ){
			GameObject hand_L = _root._Bone.GetBone("hand.L").go;
			GameObject hand_R = _root._Bone.GetBone("hand.R").go;
			_LockTargetPositioner.AttachObject(hand_L, hand_R);
			_CatchObject = true;
			_root.ContinueOfCo();
			_root.StartCo(cTakeFood2(), TakeFood2Rollback);
			return;
		}
		_root._Anim.MakeTransition("rig|Moving", 0);
	}
	public void CatchFoodEnd()
	{
		_root._HLC.SetTarget(null);
	}
	
	/// <summary>
	/// True while a grabbed item is attached. The rollbacks call ReleaseObject only when it is set.
	/// </summary>
	private bool _CatchObject;	//ごはんを持つ
	
	/// <summary>
	/// An available konpeito always wins. Other food is sought only by 糞蟲, or when HitPoints are at
	/// most Lerp(100, 200, PersonalityValue). Example: PersonalityValue 0.3 gives 130, so a
	/// creature at 140 ignores food.
	/// </summary>
	public bool TakeFoodAction(bool NoReservedOnly)
	{	//コンペイトウの方が近い時はコンペイトウを優先
		if ( !CheckKonpeito(NoReservedOnly) ) {	//HitPointsが少ないもしくはJSBEhavType.糞蟲
			if (_root._Live.JSBEhav!=js5LiveMgr.JSBehavType.糞蟲 
			    && _root._Live.HitPoints>Mathf.Lerp(100f,200f,_root._Live.PersonalityValue) ) { return false; } 
			if ( !CheckFood(NoReservedOnly) ) { return false; }
		}
		_root.StartCo(cTakeFood(NoReservedOnly), TakeFoodRollback);	//ご飯を目指す
		
		return true;
	}
	
	private void TakeFoodRollback()
	{
		if ( _LockTargetPositioner ){
			_LockTargetPositioner.DelTargetAim();
			_LockTargetPositioner.ReleaseOwner(_root._go);
			if ( _CatchObject ){ _LockTargetPositioner.ReleaseObject(); }
		}
		_root._HLC.SetTarget(null);
	}
	
	private bool _ReservedFood;
	
	/// <summary>
	/// After a 0.033 to 0.33 s personality delay, it walks toward the locked item, re-sending the
	/// target every 0.1 s until it arrives. It aborts if the item is destroyed or lies in another
	/// field. Within reach it claims the item with GetOwner: a negative result aborts, 0 grants it,
	/// and other values retry after 0.1 s. The next round then turns to the item, waits 0.2 s and
	/// plays OsuwariCatch.
	/// </summary>
	private IEnumerator cTakeFood(bool NoReservedOnly)
	{
		yield return null;
		yield return new WaitForSeconds(Mathf.Lerp(0.033f,0.33f,_root._Live.PersonalityValue));
		if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
		_root._HLC.SetTarget(_LockTargetObject);
		float stoppingLen = 0f;
		switch( _MyTargetType ) {
			case MyTargetType.food:
				stoppingLen = 0.25f;
				break;
			case MyTargetType.konpeito:
				stoppingLen = 0.25f;
				break;
			case MyTargetType.toy:
				stoppingLen = 0.4f;
				break;
		}

		//なんちゃって経路探索
		SetMoveTarget(_LockTargetObject.transform.position, 1f, false, false, stoppingLen);
		yield return null;
		_ReservedFood = false;
		while(true) {	//予約有り云々はこっちに持ってきます
			if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
			_root._HLC.SetTarget(_LockTargetObject);
			Vector3 targetProjectionPos = _LockTargetObject.transform.position;
			targetProjectionPos.y = _root._transform.position.y;
			// Height is ignored by projecting the item to the creature's y.
			float dist = (_root._transform.position - targetProjectionPos).sqrMagnitude;
			if ( dist>stoppingLen*stoppingLen ) {
				yield return new WaitForSeconds(0.1f);
				while(true){
					while(true){
						if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
						_root._HLC.SetTarget(_LockTargetObject);
						if ( SetMoveTarget(_LockTargetObject.transform.position, 1f, false, false, stoppingLen) ){ break; }
						yield return new WaitForSeconds(0.1f);
					}
					yield return null;
					yield return null;
					if ( _root._AIC.IsArrived() ) { break; }
					
					//経路が切れたりしてアウトやったら、終わらせる
					if ( _root._World.GetField(_root._transform.position).name!=_root._World.GetField(_LockTargetObject.transform.position).name ){
						_root.AbotOfCo(); yield break;
					}
				}
			} else {
				if ( _ReservedFood ) { 
					_root._SoptTurn.SetTurnLookAt(_LockTargetObject.transform);
					yield return new WaitForSeconds(0.2f); //持ち上げる瞬間にめりこむ気がする
					break;
				} else {
					if ( _LockTargetObject==null || _LockTargetIO==null || _LockTargetPositioner==null ) {
						_root.AbotOfCo(); yield break;
					}
					while(true) {
						int ret = _LockTargetPositioner.GetOwner(_root._go);
						if ( ret<0 ) { _root.AbotOfCo(); yield break; }
						if ( ret==0 ) { break; }
						yield return new WaitForSeconds(0.1f);
					}
					_ReservedFood = true;
				}
			}
		}
		_root._Anim.MakeTransition("rig|OsuwariCatch", 0);
	} 

	/// <summary>
	/// Waits until the catch state time reaches 1, then switches to eating and plays the sound for
	/// the target type. Each bite adds heal to both HitPoints and the tank, and adds happy and
	/// ddnp. The bite that returns false from EatFood is counted before the loop ends. Afterwards
	/// it counts down DDNP if positive, burps at HitPoints 150 or more, clears the target and ends.
	/// </summary>
	private IEnumerator cTakeFood2()
	{
		while (true) {
			yield return null;
			if ( _root._Anim.GetCurrentStateTime()>=1f ){ break; }
		}
		_root._Anim.MakeTransition("rig|OsuwariEat", 0);
		float soundLen = 0f;
		switch(_MyTargetType){	//即座に鳴らします
			case MyTargetType.food:
				soundLen = _root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE01_eat1);
				break;
			case MyTargetType.konpeito:
				soundLen = _root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE02_eat_konpeito);
				break;
		}
		// Ten bites per sound length. Example: a 2 s sound gives a bite every 0.2 s.
		float loopInterval = soundLen/10f;
		
			while(true) {
				if ( _LockTargetObject==null || _LockTargetIO==null ) {
					_root.AbotOfCo(); yield break;				
				}

				float heal = 0f;
				float happy = 0f;
				float ddnp = 0f;
				
				if ( !_LockTargetIO.EatFood(ref heal, ref happy, ref ddnp) ){	//[EatFood]の中で破壊処理が入る
					_root._Live.HitPoints += heal;
					_root._Live.UnkoTankValue += heal;
					_root._Live.Happy += happy;
					_root._Live.DDNPTimer += ddnp;
					break;
				}
				_root._Live.HitPoints += heal;
				_root._Live.UnkoTankValue += heal;
				_root._Live.Happy += happy;
				_root._Live.DDNPTimer += ddnp;
				
				yield return new WaitForSeconds(loopInterval);
			}
		if ( _root._Live.DDNPTimer>0f ) {
			_root._Live.CountdownDDNPTimer();
		}

		_root._Sound.StopEffect(0);
		_root._Anim.MakeTransition("rig|Moving", 0);
		if ( _root._Live.HitPoints>=150 ) {
			_root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE05_gepu, 0f, 1f);	//満腹ゲップ
		}
		ClearLockTarget();
		_root.EndOfCo();
	}
	private void TakeFood2Rollback()
	{
		if ( _LockTargetPositioner ){
			_LockTargetPositioner.DelTargetAim();
			_LockTargetPositioner.ReleaseOwner(_root._go);
			if ( _CatchObject ){ _LockTargetPositioner.ReleaseObject(); }
		}
		_root._Sound.StopEffect(0);
		_root._HLC.SetTarget(null);
	}

	
	/// <summary>
	/// Picks the nearest konpeito under a squared distance of 100, skipping owned ones when
	/// NoReservedOnly is set. The pick is locked even if the player holds it, but then the result
	/// is false. A refused AddTargetAim clears the lock. Success sets the type, head target and a
	/// voice.
	/// </summary>
	public bool CheckKonpeito(bool NoReservedOnly)
	{
		GameObject goo = null;
		js5ItemObject refItemObj = null;
		float range = 100f;
		for ( int i=0; i<_Konpeito.Count; i++ ) {
			if ( _Konpeito[i]==null ) { continue; }
			
			float rng = (_Konpeito[i].transform.position - _root._transform.position).sqrMagnitude;
			if ( range>rng ) {
				if ( NoReservedOnly ) {
					refItemObj = _Konpeito[i].GetComponent<js5ItemObject>();
					if ( refItemObj.GetPositioner().CheckOwner() ) { continue; }
				}
				range = rng;
				goo = _Konpeito[i];
			}
		}
		if ( goo!=null ) {
			_LockTargetObject = goo;
			if ( refItemObj==null ) {
				_LockTargetIO = _LockTargetObject.GetComponent<js5ItemObject>();
			} else {
				_LockTargetIO = refItemObj;
			}
			_LockTargetPositioner = _LockTargetObject.GetComponent<js5ObjectPositioner>();
			if ( _LockTargetPositioner.PlayerKeeping ) { return false; }
			if ( !_LockTargetPositioner.AddTargetAim(_root._transform.position) ) {
				ClearLockTarget();
				return false; 
			}
			
			_MyTargetType = MyTargetType.konpeito;
			_root._HLC.SetTarget(_LockTargetObject);
			_root._Sound.PlayVoice(js5SndMap.VoiceMap.TCH03_テっちぃqu, 0.8f);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Same selection and locking rules as CheckKonpeito, applied to _Food, with type food and its
	/// own voice.
	/// </summary>
	public bool CheckFood(bool NoReservedOnly)
	{
		GameObject goo = null;
		js5ItemObject refItemObj = null;
		float range = 100f;
		for ( int i=0; i<_Food.Count; i++ ) {
			if ( _Food[i]==null ) { continue; }
			
			float rng = (_Food[i].transform.position - _root._transform.position).sqrMagnitude;
			if ( range>rng ) {
				if ( NoReservedOnly ) {
					refItemObj = _Food[i].GetComponent<js5ItemObject>();
					if ( refItemObj.GetPositioner().CheckOwner() ) { continue; }
				}
				range = rng;
				goo = _Food[i];
			}
		}
		
		if ( goo!=null ) {
			_LockTargetObject = goo;
			if ( refItemObj==null ) {
				_LockTargetIO = _LockTargetObject.GetComponent<js5ItemObject>();
			} else {
				_LockTargetIO = refItemObj;
			}
			_LockTargetPositioner = _LockTargetObject.GetComponent<js5ObjectPositioner>();
			
			if ( _LockTargetPositioner.PlayerKeeping ) { return false; }
			if ( !_LockTargetPositioner.AddTargetAim(_root._transform.position) ) {
				ClearLockTarget(); return false;
			}

			_MyTargetType = MyTargetType.food;
			_root._HLC.SetTarget(_LockTargetObject);
			_root._Sound.PlayVoice(js5SndMap.VoiceMap.TCA04_て茶亜q);
			return true;
		}
		return false;
	}
	
	private void KurekureAction()
	{
		_root.StartCo(cKurekureAction(), KurekureActionRollback);
	}
	
	private void KurekureActionRollback()
	{
		ClearLockTarget();
		_root._AIC.AgentStop();
		_root._HLC.SetTarget(null, 0.2f);
		_root._Anim.MakeTransition("rig|Moving", 0);
	}
	/// <summary>
	/// Begs while the player holds the item. The inner loop turns toward the item for up to 0.25 s
	/// when it is outside a 10-degree cone and farther than 0.5. If the item is still farther than
	/// 0.5, it walks until it arrives; within reach it leaves the loop. The outer part ends
	/// normally once the player lets go. It aborts if the item is gone or more than 2 units away (4
	/// squared). Otherwise it plays Kaechitee and waits 1 s before the next check.
	/// </summary>
	private IEnumerator cKurekureAction()
	{
		yield return null;
		_root._HLC.SetTarget(_LockTargetObject);
		yield return new WaitForSeconds(Mathf.Lerp(0.033f,0.33f,_root._Live.PersonalityValue));
		if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
		_root._HLC.SetTarget(_LockTargetObject);
		float stoppingLen = 0.5f;
		bool isArrived = false;
		float kurePosing = 0f;
		while( true ) {
			while( true ) {
				yield return new WaitForSeconds(kurePosing);
				if ( !_LockTargetPositioner.PlayerKeeping ) { 
					break; 
				}
				kurePosing = 0f;
				
				Vector3 targetProjectionPos = _LockTargetObject.transform.position;
				targetProjectionPos.y = _root._transform.position.y;
				if ( isArrived ) {
					isArrived = false;
					break;
				}
				if ( !IsInfront(_root._transform, targetProjectionPos, 10f) ) {
					if ( (_root._transform.position - targetProjectionPos).sqrMagnitude>stoppingLen*stoppingLen ) {
						float timeout = Time.time+0.25f;
						_root._SoptTurn.SetTurnLookAt(_LockTargetObject.transform);
						while( !_root._SoptTurn.IsTurnEnd() && timeout>Time.time ) {
							yield return null;
						}
						yield return null;
						continue;
					}
				}
				if ( (_root._transform.position - targetProjectionPos).sqrMagnitude>stoppingLen*stoppingLen ) {
					//クレ先を見失った
					yield return new WaitForSeconds(0.1f);
					while(true) {
						if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
						_root._HLC.SetTarget(_LockTargetObject);
						while ( !SetMoveTarget(_LockTargetObject.transform.position, 1f, true, false, stoppingLen) ) {
							yield return new WaitForSeconds(0.1f);
						}
						yield return null;
						yield return null;

						if ( _root._AIC.IsArrived() ) {
							isArrived = true;
							break;
						}
					}
				} else {
					isArrived = true;
				}
				yield return null;
			}
			if ( _LockTargetObject!=null && _LockTargetPositioner!=null ) {
				Vector3 targetProjectionPos = _LockTargetObject.transform.position;
				targetProjectionPos.y = _root._transform.position.y;
				if ( !_LockTargetPositioner.PlayerKeeping ) { break; } 
				if ( (_root._transform.position - targetProjectionPos).sqrMagnitude>4f ) {
					_root.AbotOfCo(); //にげられた
					yield break;
				}
				_root._Anim.MakeTransition("rig|Kaechitee", 0);
				yield return null;
				kurePosing = 1f;
			} else {
				_root.AbotOfCo();
				yield break;
			}
		}
		_root.EndOfCo();
	}
	

	//UI用のチェックや状態取得
	
	public void DataListNingen(GameObject go, bool addList)
	{
		if ( addList ) {
			_Ningen = go;
		}
		else {
			// A removal report for the current lock target keeps the reference; the two sensor
			// methods below use the same rule.
			if ( _LockTargetObject!=go ){
				_Ningen = null;
			}
		}
	}
		
	/// <summary>
	/// Adding stores the player eye, not the reporting object.
	/// </summary>
	public void DataListNingenSensor(GameObject go, bool addList)
	{
		if ( addList ) {
			_NingenSensor = _root._World.GetPlayerEye();
		}
		else {
			if ( _LockTargetObject!=go ){
				_NingenSensor = null;
			}
		}
	}
	
	public void DataListNingenSensorWide(GameObject go, bool addList)
	{
		if ( addList ) {
			_NingenSensorWide = _root._World.GetPlayerEye();
		}
		else {
			if ( _LockTargetObject!=go ){
				_NingenSensorWide = null;
			}
		}
	}	
	
	/// <summary>
	/// Adds without duplicates and removes only if present; the other list methods below follow the
	/// same rule.
	/// </summary>
	public void DataListFood(GameObject go, bool addList)
	{
		int i = _Food.IndexOf(go);
		if ( addList ) {
			if ( i>=0 ) { return; }
			_Food.Add(go);
		} else {
			if ( i>=0 ) {
				_Food.RemoveAt(i);
			}
		}
	}
	public void DataListKonpeito(GameObject go, bool addList)
	{
		int i = _Konpeito.IndexOf(go);
		if ( addList ) {
			if ( i>=0 ) { return; }
			_Konpeito.Add(go);
		} else {
			if ( i>=0 ) {
				_Konpeito.RemoveAt(i);
			}
		}
	}
	public void DataListUnko(GameObject go, bool addList)
	{
		int i = _Unko.IndexOf(go);
		if ( addList ) {
			if ( i>=0 ) { return; }
			_Unko.Add(go);
		} else {
			if ( i>=0 ) {
				_Unko.RemoveAt(i);
			}
		}
	}
	public void DataListOtomodachi(GameObject go, bool addList)
	{
		int i = _Otomodachi.IndexOf(go);
		if ( addList ) {
			if ( i>=0 ) { return; }
			_Otomodachi.Add(go);
		} else {
			if ( i>=0 ) {
				_Otomodachi.RemoveAt(i);
			}
		}
	}
	public void DataListCollsionOtomodachi(GameObject go, bool addList)
	{
		int i = _ColOtomodachi.IndexOf(go);
		if ( addList ) {
			if ( i>=0 ) { return; }
			_ColOtomodachi.Add(go);
		} else {
			if ( i>=0 ) {
				_ColOtomodachi.RemoveAt(i);
			}
		}
	}
	public void DataListToy(GameObject go, bool addList)
	{
		int i = _Toys.IndexOf(go);
		if ( addList ) {
			if ( i>=0 ) { return; }
			_Toys.Add(go);
		} else {
			if ( i>=0 ) {
				_Toys.RemoveAt(i);
			}
		}
	}
	
	//おねだり系
	
	private float _NextAppealTime;
	private bool _RunningLoveAppeal;
	/// <summary>
	/// True for a food-begging appeal; CalcDangerLevel treats that as no danger.
	/// </summary>
	private bool _AppealForFood;
	
	public bool IsRunningLoveAppeal()
	{
		return _AppealForFood;
	}
	
	/// <summary>
	/// Only in ROOM and after the cooldown. HitPoints of 40 or less start a food appeal; at
	/// veryHigh danger the limit is under 20. Otherwise, at none or low danger, 2 in 5 passes start
	/// a greeting whose kind depends on type. Returns true while an appeal runs.
	/// </summary>
	public bool LoveAppeal()
	{
		//ルーム移動中、バルコニー中の時も外す
		if ( _root._World.PlayerArea!="ROOM" ) { return false; }
		if ( _NextAppealTime>=Time.time ) { return false; }
		if ( _RunningLoveAppeal ) { return true; }
		//ごはんアピール
		_AppealForFood = false;

		bool overDanger = false;
		if ( (DLevel!=JSDangerLegel.veryHigh && _root._Live.HitPoints<=40f)
		    	|| (DLevel==JSDangerLegel.veryHigh && _root._Live.HitPoints<20f) ) {
			overDanger = true;
		}
		
		if (overDanger) {
			_RunningLoveAppeal = true;
			_AppealForFood = true;
			_root._AIC.AgentStop();
			_root.StartCo(cxLoveAppeal(AppealType.ゴハンください), LoveAppealRollback);
			return true;
		}
		//挨拶系　Dangerレベルが低い時
		if ( DLevel==JSDangerLegel.none || DLevel==JSDangerLegel.low ) {
			if ( UnityEngine.Random.Range(0, 5)<2 ) {
				AppealType at = AppealType.ごあいさつ;
				if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ) {
					at = AppealType.ちょっと見;
				}
				if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.糞蟲 ) {
					at = AppealType.媚び;
				}
				_RunningLoveAppeal = true;
				_root._AIC.AgentStop();
				_root.StartCo(cxLoveAppeal(at), LoveAppealRollback);
				return true;
			}
		}
		return false;
	}
	private void LoveAppealRollback()
	{
		_root._HLC.SetTarget(null);	//注視は入る時も出る時も入れたり切ったり必要
		_RunningLoveAppeal = false;
	}
	
	/// <summary>
	/// Except for ちょっと見, it approaches the player as czCallingJS does, at speed 1, and turns to the
	/// eye. It then looks at the player and waits PersonalityValue seconds. For the other types it
	/// holds a random pose, face and voice for 1 + 2×PersonalityValue seconds; 0.5 gives 2 s.
	/// </summary>
	private IEnumerator cxLoveAppeal(AppealType type)
	{
		if ( type!=AppealType.ちょっと見 ) {
			bool arrived = false;
			while(true){
				yield return null;
				NingensensorZone zone = CheckNingen();
				if ( zone==NingensensorZone.none ) {
					Vector3 target = _root._World.GetPlayer().transform.position;
					target += _root._World.GetPlayer().transform.forward;
					
					while( !SetMoveTarget(target, 1f, false, true, 0.1f) ) {
						yield return new WaitForSeconds(0.1f);
					}
					yield return null;
					yield return null;

					float timeout = Time.time + 10f;
					while(true){
						if ( _root._AIC.IsArrived() ) { 
							arrived = true; 
							break; 
						}
						if ( timeout<Time.time ) { 
							break; 
						}
						if ( _ColOtomodachi.Count>0 ) {
							for ( int i=0;i<_ColOtomodachi.Count;i++ ) {
								if ( _ColOtomodachi[i]==null ) { continue; }
								if ( !IsInfront(_root._transform,_ColOtomodachi[i].transform.position,60f) ) { continue; }
								
								_root._AIC.AgentStop();
								arrived = true; 
								break;
							}
							if ( arrived ) { break; }
						}					
						yield return null;
					}
					if ( arrived ) { break; }
				} else {
					break;
				}
			}
			
			//前を向かせる
			_root._SoptTurn.SetTurnLookAt(_root._World.GetPlayerEye().transform);
			while ( !_root._SoptTurn.IsTurnEnd() ) { yield return null; }
		}
		_root._HLC.SetTarget(_root._World.GetPlayerEye());
		
		yield return new WaitForSeconds(_root._Live.PersonalityValue);	
		//アニメーションを再生　Pose
		if ( type!=AppealType.ちょっと見 ) {
			string animName = string.Empty;
			js5Face.JsFacePreset face = js5Face.JsFacePreset.none;
			if ( type==AppealType.ゴハンください ) {
				if ( UnityEngine.Random.Range(0,10)<5 ) {
					animName = "rig|Kaechitee";
					face = js5Face.JsFacePreset.苦痛小;
					js5SndMap.VoiceMap[] candidate = {
						js5SndMap.VoiceMap.none
						,js5SndMap.VoiceMap.HY14_テーーんq_泣
					};
					_root._Sound.PlayVoiceRandom(candidate);
				} else {
					animName = "rig|NakiStand";
					face = js5Face.JsFacePreset.泣き;
					_root._HLC.SetTarget(null);
				}
			} 
			if ( type==AppealType.ごあいさつ ) {
				if ( UnityEngine.Random.Range(0,10)<1 ) {
					animName = "rig|Ojigi";
					face = js5Face.JsFacePreset.普通;
					_root._HLC.SetTarget(null);
					js5SndMap.VoiceMap[] candidate = {
						js5SndMap.VoiceMap.none
						,js5SndMap.VoiceMap.TCH06_手ちq
					};
					_root._Sound.PlayVoiceRandom(candidate);
				} else {
					animName = "rig|Techu003";
					face = js5Face.JsFacePreset.普通明るい;
					js5SndMap.VoiceMap[] candidate = {
						js5SndMap.VoiceMap.none
						,js5SndMap.VoiceMap.TCA09_手u茶q
					};
					_root._Sound.PlayVoiceRandom(candidate);
				}
			}
			if ( type==AppealType.媚び ) {
				if ( UnityEngine.Random.Range(0,10)<5 ) {
					animName = "rig|Techu001";
					face = js5Face.JsFacePreset.テチチ;
					js5SndMap.VoiceMap[] candidate = {
						js5SndMap.VoiceMap.none
						,js5SndMap.VoiceMap.TCU02_テチュr_短
					};
					_root._Sound.PlayVoiceRandom(candidate);
				} else {
					animName = "rig|Techu001b";
					face = js5Face.JsFacePreset.テチチ;
					js5SndMap.VoiceMap[] candidate = {
						js5SndMap.VoiceMap.none
						,js5SndMap.VoiceMap.TCU02_テチュr_短
					};
					_root._Sound.PlayVoiceRandom(candidate);
				}
			}
			_root._Face.SetFaceType(face);
			_root._Anim.MakeTransition(animName, 0);
			yield return new WaitForSeconds((1f+(_root._Live.PersonalityValue*2)));
		}
		
		// 4 in 5 runs set a cooldown: 2.5 s for a food appeal, 5 s for 媚び and 8 s for the two
		// greetings.
		if ( UnityEngine.Random.Range(0,5)<4 ) {
			float appealRet = 2.5f;
			if ( type==AppealType.媚び ) {
				appealRet = 5f;
			}
			if ( type==AppealType.ごあいさつ || type==AppealType.ちょっと見 ) {
				appealRet = 8f;
			}
		
			_NextAppealTime = Time.time+appealRet;	//cooldownを設ける 
		}
		_RunningLoveAppeal = false;
		_root.EndOfCo();
	}
	
	enum AppealType
	{
		ちょっと見
		,ごあいさつ
		,媚び
		,ゴハンください
	}

	private bool CheckOaiso()	//おあいそをする権利はあるのか？
	{
		return true;
	}
	
	
	//おねんね
	public void SleepAction()
	{
		_root.StartCo(cSleepAction(), SleepActionRollback);
	}
	/// <summary>
	/// Restores the collider radius and, unless the farewell has started, sets the ears and the
	/// awake state back.
	/// </summary>
	private void SleepActionRollback()
	{
		_CapColl.radius = 0.13f;
		if ( !_StartSayonaraAction ) {
			_root._Emotion.EarAngle(0f);
			_root._Live.LiveStatValue = js5LiveMgr.LiveStat.awake;
		}
	}
	
	/// <summary>
	/// Outside fields whose name starts with TANK_, types other than 糞蟲 first walk to the bed,
	/// murmuring every 0.6 s. A 親 still walking after 4 s is knocked over and aborts. The creature
	/// then sits, closes its eyes, widens the collider to 0.2 and enters the sleep state for 30 to
	/// 60 s. Waking restores the layer weight and state, flicks the ears three times and returns to
	/// Moving.
	/// </summary>
	private IEnumerator cSleepAction() {
		if ( !_root._World.GetField(_root._transform.position).name.StartsWith("TANK_")
		    	&& _root._Live.JSBEhav!=js5LiveMgr.JSBehavType.糞蟲 ) {
			_root._Face.SetFaceType(js5Face.JsFacePreset.半目寝ぼけ);
			while( !_root._Think.SetMoveTarget(_root._World.GetJSBed(), 1f, false, true, 0.1f) ) {
				yield return new WaitForSeconds(0.1f);
			}
			yield return null;
			yield return null;
			
			js5SndMap.VoiceMap[] map0 = {
				js5SndMap.VoiceMap.C05_ちゃーd
				,js5SndMap.VoiceMap.TE08_手ーd
				,js5SndMap.VoiceMap.C02_茶q
				,js5SndMap.VoiceMap.none
				,js5SndMap.VoiceMap.none
			};
			
			float startTime = Time.time;
			while( !_root._AIC.IsArrived() ) {
				yield return new WaitForSeconds(0.6f);
				_root._Sound.PlayVoiceRandom(
					map0,
					new float[]{0.1f,0.1f,0.1f,0.1f,0.1f},
					0f, false
				);
				if ( startTime+4f<Time.time ) {
					if ( _root._Live.JSBEhav==js5LiveMgr.JSBehavType.親 ) {
						_root._Ghost.AttackJS("chest", _root._Bone.GetBone("chest").tr.forward * 1.5f+Vector3.up, 0f, js5SndMap.VoiceMap.HY17_テスッe_弱);

						_root.AbotOfCo("[Think]SleepAction KOKE "+startTime+":"+Time.time);
						yield break;
					}
				}			
			}
			yield return new WaitForSeconds(0.1f);
			_root._SoptTurn.SetTurnLookAt(_root._World.GetJSBedTurnPoint());
			yield return new WaitForSeconds(0.5f);
		}
		
		_CapColl.radius = 0.2f;
		_root._HLC.SetTarget(null);
		yield return null;
		_root._Anim.MakeTransition("rig|Osuwari",0);
		while(true){
			if ( _root._Anim.IsStateDone("rig|Osuwari", 1f) ) {
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if ( CheckNingen()!=NingensensorZone.none ) {
			_root._HLC.SetTarget(_root._World.GetPlayerEye());
		}
		_root._Sound.PlayVoice(js5SndMap.VoiceMap.TCA08_手茶r);	//てちゃらっ、そろそろ寝る？
		yield return new WaitForSeconds(0.5f);
		_root._HLC.SetTarget(null);
		
		_root._Emotion.SetEyeType(js5Emotion.EyeType.閉じ, 1f);
		yield return new WaitForSeconds(0.5f);
		_root._Emotion.EarAngle(90f);
		_root._Emotion.SetMouse(0f, 1f, 0f, 1f);	//閉じて
		
		string[] stateName = {
			"AomukeNeteru"
			,"AomukeNeteru2"
			,"AomukeNeteru2b"
			,"AomukeNeteru2"
			,"AomukeNeteru2b"
			,"YokomukiNeteru"
			,"YokomukiNeteru"
		};
		// Paired by index with stateName and passed as the second MakeTransition argument.
		int[] stateSide = {
			0
			,1
			,1
			,-1
			,-1
			,1
			,-1
		};
		
		_root._Anim.MakeTransition(stateName[0],0);
		_root._Events._NeikiTes = true;
		_root._Anim.SetLayerWeight(1, 0f);
		_root._Live.LiveStatValue = js5LiveMgr.LiveStat.sleep;
		
		float sleepTime = Time.time + UnityEngine.Random.Range(30f, 60f);
		float wait = 1f;
		while ( sleepTime>Time.time ) {
			// Waits shrink as waking nears. With 20 s left, a wait lies between 1 and 11 s.
			wait = UnityEngine.Random.Range(1f, (1f+((sleepTime-Time.time)/2)) );
			yield return new WaitForSeconds(wait);

			int act = UnityEngine.Random.Range(0, 10);
			// act 3, 5 or 6 (3 in 10 draws) picks a random pose and its side, and act 0 murmurs.
			// act 9 calls FireAtOnce, except for 優良.
			if ( act==3 || act==5 || act==6 ) {
				int s = UnityEngine.Random.Range(0, 7);
				_root._Anim.MakeTransition(stateName[s],stateSide[s]);
			}
			if ( act==0 ) {
				js5SndMap.VoiceMap[] map = {
					js5SndMap.VoiceMap.TES12_て酢ぅr_低
					,js5SndMap.VoiceMap.C02_茶q
				};
				_root._Sound.PlayVoiceRandom(map, new float[2]{0f,0f});
			}
			if ( act==9 && _root._Live.JSBEhav!=js5LiveMgr.JSBehavType.優良 ) {
				_root._UM.FireAtOnce();
			}
			// Example: a 4 s wait lowers Tired by 60.
			_root._Live.Tired -= 15f*wait;
		}

		yield return new WaitForSeconds(1f);
		_root._Anim.SetLayerWeight(1, 1f);
		_root._Events._NeikiTes = false;
		_root._Live.LiveStatValue = js5LiveMgr.LiveStat.awake;
		_root._Anim.MakeTransition(stateName[0],0);	//ラックの状態でここに入ることもあるので、念の為
		_root._Emotion.SetEyeType(js5Emotion.EyeType.半閉じ, 1f);
		_root._Sound.PlayVoice(js5SndMap.VoiceMap.C02_茶q);	//ぅおっ、寝てたわ
		yield return new WaitForSeconds(1f);
		_root._Anim.MakeTransition("rig|Osuwari",0);
		while(true){
			if ( _root._Anim.IsStateDone("rig|Osuwari", 1f) ) {
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}		
		if ( CheckNingen()!=NingensensorZone.none ) {
			_root._HLC.SetTarget(_root._World.GetPlayerEye());
		}
		
		for(int i=0;i<3;i++){
			_root._Emotion.EarAngle(0f);
			yield return new WaitForSeconds(0.1f);
			_root._Emotion.EarAngle(90f);
			yield return new WaitForSeconds(0.1f);
		}
		_root._Emotion.EarAngle(0f);
		yield return new WaitForSeconds(0.5f);
		_root._Sound.PlayVoice(js5SndMap.VoiceMap.TCA06_手っ茶ー);
		_root._Face.SetFaceType(js5Face.JsFacePreset.笑顔小);
		yield return new WaitForSeconds(1f);
		_CapColl.radius = 0.13f;
		
		_root._Emotion.SetMouse(0f,0.5f,0f,1f);
		_root._Anim.MakeTransition("rig|Moving", 0);
		_root._HLC.SetTarget(null, 0.5f);
		_root.EndOfCo();
	}
	
		
	//おもちゃ系
	
	public bool TakeToyAction(bool NoReservedOnly)
	{	//おもちゃ狙いたい
		// The toy play state is reset before cTakeToy starts.
		if ( !CheckToy(NoReservedOnly) ) { 
			return false; 
		}
		_KeepToy = false;
		_PlayToyMode = PlayToyMode.none;
		_root.StartCo(cTakeToy(NoReservedOnly), TakeToyRollback);
		return true;
	}
	
	private void TakeToyRollback()
	{
		_CatchToy = false;
		_ReleaseType = ToyReleaseType.none;
		if ( _LockTargetPositioner ){
			_LockTargetPositioner.DelTargetAim();
			_LockTargetPositioner.ReleaseOwner(_root._go);
			if ( _CatchObject ){ _LockTargetPositioner.ReleaseObject(); }
		}
		_root._HLC.SetTarget(null);
	}
	
	/// <summary>
	/// After 0.5 s, a move must be accepted within 1.2 s or the sequence aborts. It walks to the
	/// toy, re-targeting while not yet arrived, and tests reach at 0.4 (0.16 squared) with height
	/// included. It then claims ownership, aborting if the player holds the toy or GetOwner is
	/// negative. It walks again until in reach, turns to the toy, plays the pick-up and sets arm
	/// type 1. _CatchToy lets CatchToy and CatchToyEnd act.
	/// </summary>
	private IEnumerator cTakeToy(bool NoReservedOnly)
	{
		yield return new WaitForSeconds(0.5f);
		if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
		_root._HLC.SetTarget(_LockTargetObject);
		float stoppingLen = 0f;
		switch( _MyTargetType ) {
			case MyTargetType.toy:
				stoppingLen = 0.4f;
				break;
		}
		
		//なんちゃって経路探索
		float timeoutTime = Time.time + 1.2f;
		while(true) {
			yield return null;
			if ( _LockTargetObject==null || timeoutTime<Time.time ) { _root.AbotOfCo(); yield break; }
			bool canMoving = SetMoveTarget(_LockTargetObject.transform.position, 1f, false, false, stoppingLen);
			if ( canMoving ){
				break;
			}
		}
		
		while(true) {
			float _UpdateTargetTime = 0f;
			while ( !_root._AIC.IsArrived() ) {
				yield return new WaitForSeconds(0.1f);
				// Each pass waits 0.1 s, so the re-target comes after about 1 s of waiting.
				_UpdateTargetTime = _UpdateTargetTime + 0.1f;	//クレ先を更新し直して終わり時間をリセット
				if ( _UpdateTargetTime>1f ) {
					if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
					_root._HLC.SetTarget(_LockTargetObject);
					SetMoveTarget(_LockTargetObject.transform.position, 1f, false, false, stoppingLen);
					_UpdateTargetTime = 0f;
					yield return null;
				}
			}
			if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
			float dist = (_root._transform.position - _LockTargetObject.transform.position).sqrMagnitude;
			if ( dist<=stoppingLen*stoppingLen ){
				break;
			}
			SetMoveTarget(_LockTargetObject.transform.position, 1f, false, false, stoppingLen);
			yield return null;
		}

		_ReservedToy = false;
		if ( _LockTargetObject==null || _ToyController==null || _LockTargetPositioner==null ) { 
			_root.AbotOfCo(); 
			yield break; 
		}
		while(true) {	//-奪い合いモード
			if ( _LockTargetPositioner.PlayerKeeping ) {
				_root.AbotOfCo();
				yield break;
			}
			int ret = _LockTargetPositioner.GetOwner(_root._go);
			if ( ret<0 ) { _root.AbotOfCo(); yield break; }
			if ( ret==0 ) { break; }
			yield return new WaitForSeconds(0.1f);
		}
		_ReservedToy = true;
		while(true) {	//おもちゃの持ち位置が変わり始めた
			float _UpdateTargetTime = 0f;
			while ( !_root._AIC.IsArrived() ) {
				yield return new WaitForSeconds(0.1f);
				_UpdateTargetTime = _UpdateTargetTime + 0.1f;	//クレ先を更新し直して終わり時間をリセット
				if ( _UpdateTargetTime>1f ) {
					if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
					_root._HLC.SetTarget(_LockTargetObject);
					SetMoveTarget(_LockTargetObject.transform.position, 1f, false, false, stoppingLen);
					_UpdateTargetTime = 0f;
					yield return null;
				}
			}

			if ( _LockTargetObject==null ) { _root.AbotOfCo(); yield break; }
			_root._HLC.SetTarget(_LockTargetObject);

			float dist = (_root._transform.position - _LockTargetObject.transform.position).sqrMagnitude;
			if ( dist<=stoppingLen*stoppingLen ){
				_root._SoptTurn.SetTurnLookAt(_LockTargetObject.transform);
				while( !_root._SoptTurn.IsTurnEnd() ) { yield return null; }
				break;
			} else {
				SetMoveTarget(_LockTargetObject.transform.position, 1f, false, false, stoppingLen);
			}
			yield return null;
		}
		_CatchToy = true;
		_root._Anim.MakeTransition("rig|PlayGetAndHold",0);	//取得アニメって事にします
		_root._Anim.SetInt("UdeType",1);
	}

	private bool _KeepToy;
	private bool _ReservedToy;	
	/// <summary>
	/// Set while a solo shot plays; cxEndToyShot clears it so cPlayingToy can finish.
	/// </summary>
	private bool _WaitForAnimationEvent;
	private bool _BallShot;
	
	/// <summary>
	/// JSMainLoop reads playerCatch to stop the game when the player leaves ROOM.
	/// </summary>
	private PlayToyMode _PlayToyMode;
	private enum PlayToyMode
	{
		none,soloRun,soloCatch,playerCatch,friendCatch
	}
	/// <summary>
	/// Toy last shot alone. In soloCatch mode, CheckToy falls back to it when no other toy is
	/// found.
	/// </summary>
	private GameObject _KeepTarget;
	/// <summary>
	/// Nested throw coroutine, kept so PlayingToyRollback can stop it.
	/// </summary>
	private IEnumerator _ThrowToy;
	
	/// <summary>
	/// Releases the toy forward at _ReleasePower and gives up aim and ownership. It forgets the
	/// target only after a solo release. It then restores the Moving state, layer 2 weight, arm
	/// type and head.
	/// </summary>
	public void PlayingToyRollback()
	{
		_CatchToy = false;
		_PlayToyMode = PlayToyMode.none;
		_KeepTarget = null;
		if ( _ThrowToy!=null ){
			StopCoroutine(_ThrowToy);
			_ThrowToy = null;
		}
		if ( _LockTargetPositioner ){
			_LockTargetPositioner.ReleaseObject(_root._transform.forward * _ReleasePower);
			_LockTargetPositioner.DelTargetAim();
			_LockTargetPositioner.ReleaseOwner(_root._go);
		}
		if ( _ReleaseType==ToyReleaseType.solo ){
			ClearLockTarget();
		}
		_ReleaseType = ToyReleaseType.none;
		_root._Anim.MakeTransition(new string[]{"rig|Moving"},new int[]{0});
		_root._Anim.SetLayerWeight(2, 1f);
		_root._Anim.SetInt("UdeType",0);
		_root._BC.ReturnToRotation("head", 0.1f, "neck");
		_root._HLC.SetTarget(null);
	}
	
	/// <summary>
	/// Runs while the toy is held. Each round draws one of three games in ROOM and one of two
	/// elsewhere, so the player game needs ROOM. Game 0 shoots the toy alone and finishes after the
	/// shot ends. Game 1 wanders 2 to 5 random legs looking around, then repeats half the time and
	/// drops the toy otherwise. Game 2 throws to the player, waits up to 8 s for a catch and 5 s
	/// for a release, then restarts cTakeToy.
	/// </summary>
	private IEnumerator cPlayingToy()
	{
		float timeoutTime = Time.time + 1.5f;
		if ( _root._Sensor.Wall ) {
			// Facing a wall, it turns toward the world origin for at most 1.5 s.
			moveMarker.transform.position = new Vector3(0f,0f,0f);
			_root._SoptTurn.SetTurnLookAt(moveMarker.transform);
			while ( !_root._SoptTurn.IsTurnEnd() ) { 
				if ( timeoutTime<=Time.time ) { break; }
				yield return null;
			}
		}
		
		while(true){
			yield return null;
			int r = 0;
			if ( _root._World.PlayerArea=="ROOM" ) { r = UnityEngine.Random.Range(0, 3); } else { r = UnityEngine.Random.Range(0, 2); }
				
			if ( r==0 ) {
				_PlayToyMode = PlayToyMode.soloCatch;
				_KeepTarget = _LockTargetObject;
				_WaitForAnimationEvent = true;
				_KeepToy = false;
				_ReleaseType = ToyReleaseType.solo;
				_ReleasePower = UnityEngine.Random.Range(0.5f,1f);
				_root._Anim.MakeTransition("rig|PlayHoldToShot",0);
				while( _WaitForAnimationEvent ) {
					yield return null;
				}
				_root.EndOfCo();
				yield break;
			}
			if ( r==1 ) {
				_PlayToyMode = PlayToyMode.soloRun;
				int runCnt = UnityEngine.Random.Range(2, 6);
				while( runCnt>0 ) {
					while( !SetMoveTargetRandom() ) { yield return null; }
					
					_root._HLC.SetTarget(null);
					_root._BC.RotateBoneLocal("head", new Vector3(-45f, 0f, 0f), 0.25f, "neck");
					float timeout = Time.time+3f;
					while(true){
						yield return null;
						if ( _root._AIC.IsArrived() ) { break; }
						if ( timeout<Time.time ) { _root._AIC.AgentStop(); break; }
					}
					timeout = Time.time+UnityEngine.Random.Range(0.8f,2.4f);
					while( timeout>Time.time ) {
						yield return null;
						_root._BC.RotateBoneLocal("head", new Vector3(-35f, 20f, 0f), 0.5f, "hips");
						yield return new WaitForSeconds(0.5f+UnityEngine.Random.Range(0f,0.2f));
						_root._BC.RotateBoneLocal("head", new Vector3(-35f, -20f, 0f), 0.5f, "hips");
						yield return new WaitForSeconds(0.5f+UnityEngine.Random.Range(0f,0.2f));
					}
					_root._BC.ReturnToRotation("head", 0.5f, "neck");
					yield return new WaitForSeconds(0.5f);
					runCnt--;						
				}
				if ( UnityEngine.Random.Range(0,10)<5 ) {
					continue;
				} else {
					_ReleaseType = ToyReleaseType.solo;
					ReleaseToy();
					_root.EndOfCo();
					yield break;
				}
			}
			if ( r>=2 ) {
				_PlayToyMode = PlayToyMode.playerCatch;
				while(true) {
					_ThrowToy = cThrowToy();
					// Waits for cThrowToy to finish before watching for the catch.
					yield return StartCoroutine(_ThrowToy);
					_ThrowToy = null;
					_root._HLC.SetTarget(_root._World.GetPlayerEye());
					
					timeoutTime = Time.time + 8f;
					while( true ) {
						yield return null;
						if ( _LockTargetPositioner==null ) { _root.EndOfCo(); yield break; }
						if ( _LockTargetPositioner.PlayerKeeping ) {
							break;
						}
						if ( timeoutTime<Time.time ) {
							_root._HLC.SetTarget(null);
							_root.EndOfCo();
							yield break;
						}
					}
					timeoutTime = Time.time + 5f;
					while( _LockTargetPositioner.PlayerKeeping ) {
						yield return null;
						if ( timeoutTime<Time.time ) {
							_root._HLC.SetTarget(null);
							_root.EndOfCo();
							yield break;
						}
					}
					// The pair release kept the lock target, so cTakeToy chases the same toy
					// again.
					_root.ContinueOfCo();

					//おもちゃを掴んだページへジャンプ
					_root.StartCo(cTakeToy(false), TakeToyRollback);
					yield break;
				}
			}
		}
	}
	
	public void ThrowToyAction()
	{
		_root.StartCo(cThrowToy(), ThrowToyRollback);
	}
	
	private void ThrowToyRollback()
	{}
	
	/// <summary>
	/// Turns to the player and speaks. After 0.6 s in total, it sets a pair release at power 3 and
	/// plays the shot animation. ReleaseToy performs the throw later, using that power.
	/// </summary>
	private IEnumerator cThrowToy()
	{
		yield return null;
		_root._SoptTurn.SetTurnLookAt(_root._World.GetPlayer().transform);
		yield return new WaitForSeconds(0.3f);
		//ボイス想定
		js5SndMap.VoiceMap[] map = {
			js5SndMap.VoiceMap.TCU05_テチュゥq
			,js5SndMap.VoiceMap.TCH03_テっちぃqu
			,js5SndMap.VoiceMap.TCU07_テッチュン
		};
		_root._Sound.PlayVoiceRandom(map, new float[3]{0f,0f,0f}, 0f, false);
		yield return new WaitForSeconds(0.3f);
		_BallShot = false;
		_ReleaseType = ToyReleaseType.pair;
		_ReleasePower = 3;
		_root._Anim.MakeTransition("rig|PlayHoldToShot",0);	//取得アニメって事にします
	}
	
	
	/// <summary>
	/// Picks the nearest toy under a squared distance of 100, skipping owned ones when
	/// NoReservedOnly is set. Unlike the food checks, it does not reject a toy the player holds;
	/// cTakeToy handles that case.
	/// </summary>
	public bool CheckToy(bool NoReservedOnly)
	{
		GameObject goo = null;
		ToyController refCont = null;
		float range = 100f;
		for ( int i=0; i<_Toys.Count; i++ ) {
			if ( _Toys[i]==null ) { continue; }
			
			float rng = (_Toys[i].transform.position - _root._transform.position).sqrMagnitude;
			if ( range>rng ) {
				if ( NoReservedOnly ) {
					refCont = _Toys[i].GetComponent<ToyController>();
					if ( refCont.GetPositioner().CheckOwner() ) { continue; }
				}
				range = rng;
				goo = _Toys[i];
			}
		}
		
		if ( goo==null && _PlayToyMode==PlayToyMode.soloCatch
		    	&& !_KeepTarget.GetComponent<js5ObjectPositioner>().CheckOwner() ) {
			goo = _KeepTarget;
		}
		
		if ( goo!=null ) {
			_LockTargetObject = goo;
			if ( refCont==null ) {
				_ToyController = _LockTargetObject.GetComponent<ToyController>();
			} else {
				_ToyController = refCont;
			}
			_LockTargetPositioner = _LockTargetObject.GetComponent<js5ObjectPositioner>();
			if ( !_LockTargetPositioner.AddTargetAim(_root._transform.position) ) { 
				ClearLockTarget(); return false; 
			}
			_MyTargetType = MyTargetType.toy;
			_root._HLC.SetTarget(_LockTargetObject);
			return true;
		}
		return false;
	}
	
	private bool _CatchToy;
	/// <summary>
	/// Acts only between the end of cTakeToy and CatchToyEnd. It attaches the toy to both hands
	/// with an offset relative to the body.
	/// </summary>
	public void CatchToy()
	{
		if ( !_CatchToy ) { return; }
		_CatchObject = false;
		if ( _LockTargetPositioner ){
			_root._HLC.SetTarget(null);
			GameObject hand_L = _root._Bone.GetBone("hand.L").go;
			GameObject hand_R = _root._Bone.GetBone("hand.R").go;
			_LockTargetPositioner.AttachObject(hand_L, hand_R, _root._transform, 0.1f);
			_CatchObject = true;
		}
	}
	
	/// <summary>
	/// Hands control from cTakeToy to cPlayingToy and clears _CatchToy, so a repeated call does
	/// nothing.
	/// </summary>
	public void CatchToyEnd()
	{
		if ( !_CatchToy ) { return; }
		_root._BC.RotateBoneLocal("head", new Vector3(-45f, 0f, 0f), 0.1f, "neck");
		_root._Anim.MakeTransition(new string[]{"rig|Moving"},new int[]{0});
		_root._Anim.SetLayerWeight(2, 1f);
		_KeepToy = true;
		_root.ContinueOfCo();
		_root.StartCo(cPlayingToy(), PlayingToyRollback);
		_CatchToy = false;
	}
	
	/// <summary>
	/// none blocks ReleaseToy and EndToyShot. solo forgets the lock target on release, and pair
	/// keeps it so the toy can be fetched again.
	/// </summary>
	private ToyReleaseType _ReleaseType;
	/// <summary>
	/// Multiplier on the forward vector at release: 0.5 to 1 for a solo shot and 3 for a throw to
	/// the player.
	/// </summary>
	private float _ReleasePower;
	private enum ToyReleaseType {
		none,solo,pair
	}

	/// <summary>
	/// Throws the toy only if it is attached, then drops aim and ownership.
	/// </summary>
	public void ReleaseToy()
	{
		if ( _ReleaseType==ToyReleaseType.none ) { return; }
		if ( _LockTargetPositioner ){
			if ( _CatchObject ){
				_LockTargetPositioner.ReleaseObject(_root._transform.forward * _ReleasePower);
			}
			_LockTargetPositioner.DelTargetAim();
			_LockTargetPositioner.ReleaseOwner(_root._go);
		}
		if ( _ReleaseType==ToyReleaseType.solo ){
			ClearLockTarget();
		}
		_root._Anim.SetInt("UdeType",0);
		_root._BC.ReturnToRotation("head", 0.1f, "neck");
	}
	
	/// <summary>
	/// After 1 s, cxEndToyShot returns to Moving, clears _WaitForAnimationEvent so cPlayingToy can
	/// finish, and resets the release type.
	/// </summary>
	public void EndToyShot()
	{
		if ( _ReleaseType==ToyReleaseType.none ) { return; }
		_root._Sound.PlayVoiceRandom(
			new js5SndMap.VoiceMap[]{js5SndMap.VoiceMap.TES09_手酢q_短}, new float[1]{0f}, 0f, false);
		_root._Sound.PlayEffect(0, js5SndMap.EffectMap.SE32_HipStep, 1f);
		StartCoroutine(cxEndToyShot());
	}
	private IEnumerator cxEndToyShot()
	{
		yield return new WaitForSeconds(1f);
		_root._Anim.MakeTransition("rig|Moving", 0);
		_WaitForAnimationEvent = false;
		_ReleaseType = ToyReleaseType.none;
	}
}
