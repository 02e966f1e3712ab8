/*
 * Switches a character between animated movement and a physics ragdoll that lives on a separate
 * ghost skeleton. While animated, LateUpdate keeps the ghost placed and posed like the body. While
 * ragdolled, the body copies the ghost's bone rotations and its root trails the hips. AttackJS
 * enters the ragdoll and queues a short impulse, which FixedUpdate applies to one ghost bone.
 * Update ends the ragdoll once js5GhostClient reports the ghost grounded long enough, and
 * RecoverRagdoll then places the root and blends the stored ragdoll pose back into the animation.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

/*////////////////////////////////////////////////////////////////////////////
js5Ghost.cs
////////////////////////////////////////////////////////////////////////////*/
public class js5Ghost : MonoBehaviour
{
	js5Root						_root;

	[SerializeField]bool		_AutoRecover;
	public bool AutoRecover
	{
		get { return _AutoRecover; }
		set { _AutoRecover = value; }
	}
	[SerializeField]bool		_OnGround;
	/// <summary>
	/// False while flying, so auto-recover in Update waits until the impulse window has ended.
	/// </summary>
	public bool OnGround
	{
		get
		{
			if ( _Flying ){
				return false;
			}
			return _OnGround;
		}
		set { _OnGround = value; }
	}
	/// <summary>
	/// Toggles the root capsule, root rigidbody and AI together; Ragdoll does its own switching and
	/// does not call this.
	/// </summary>
	public void SetRootPhysics(bool sw)
	{
		if ( sw ){

			_CapCollider.enabled = true;

			_RigidBody.isKinematic = false;
			_root._AIC.WorkingAI(true);	//AI作動
		}else{

			_CapCollider.enabled = false;

			_RigidBody.isKinematic = true;
			_root._AIC.WorkingAI(false);	//AI静止
		}

	}

	[SerializeField]bool		_HipSleeping;
	public bool HipSleeping
	{
		get { return _HipSleeping; }
		set { _HipSleeping = value; }
	}
	[SerializeField]float		_OnGroundTimePassed;
	public float	OnGroundTimePassed
	{
		get { return _OnGroundTimePassed; }
		set { _OnGroundTimePassed = value; }
	}
	/// <summary>
	/// Absolute Time.time before which auto-recover is blocked; Ragdoll(true) sets it 1.5 s ahead
	/// by default.
	/// </summary>
	[SerializeField]float		_RagdollTimeout;

	[SerializeField]float		_RagdollTimeoutThreshold = 1.5f;

	public float		ragdollToMecanimBlendTime = 0.5f;
	/// <summary>
	/// With ragdollToMecanimBlendTime this shapes the recovery blend: the full ragdoll pose holds
	/// for 0.05 s after recovery starts, then fades linearly over 0.5 s.
	/// </summary>
	float		mecanimToGetUpTransitionTime = 0.05f;		//flickeringを防ぐため
	float		ragdollingEndTime = -100; //Time when ragdolling finished
	string		_ReferenceGroundName = string.Empty;

	public bool IsRagdollSwitch()
	{
		return _ragdoll;
	}

	/// <summary>
	/// True through both the ragdolled and blend phases, whereas IsRagdollSwitch turns false as
	/// soon as recovery starts.
	/// </summary>
	public bool IsRagdoll()
	{
		return (_ragdollState != RagdollState.animated);
	}

	[SerializeField]bool		_Flying = false;

	public GameObject			_GhostPrefab				= null;

	public GameObject			_ChkCube;
	public GameObject			_ChkCube2;
	public GameObject			_ChkCube3;

	/// <summary>
	/// Half the neck-to-hips distance, measured once in Start; RecoverRagdoll offsets the root from
	/// the hips by this much.
	/// </summary>
	private float				_FixedTransformPos			= 0.0f;

	private Rigidbody			_RigidBody;
	private CapsuleCollider		_CapCollider;

	private UnityAction			_RollbackAction;

	private RagdollState 		_ragdollState 			= RagdollState.animated;	//ラグドール状態
	private bool				_RagdollRecoverProcess;

	private bool				_ragdoll				= false;

	private Vector3 			newRootPosition;
	private Vector3 			ragdolledDirection;
	private Vector3 			ragdollDirectionPlus;
	private Vector3 			animatedDirection;
	private Vector3 			ragdolledHipPosition;
	private enum RagdollState
	{
		animated,	//Animate bones
		ragdolled,	//Ragdoll bones
		blendToAnim	//Lerp from ragdolled to animated
	}

	private float				_bodyDir;
	private string				_recoverPlayName;



	private string				_ForcePartName;
	private Vector3				_Force			= Vector3.zero;
	private float				_ImpactTime;
	/// <summary>
	/// A random value from 1 to 2 s is picked per ragdoll, so recovery times vary between
	/// characters.
	/// </summary>
	private float				_OnGroundTimePassedThreshold;


	public void SetRollbackAction(UnityAction action)
	{
		_RollbackAction = action;
	}

	void Start () 
	{
		_root = GetComponent<js5Root>();

		_root._Animator 	= GetComponent<Animator>();

		_RigidBody			= GetComponent<Rigidbody>();
		_CapCollider		= GetComponent<CapsuleCollider>();

		// The ghost copy starts at the character's pose, and its sensor reports into this
		// character's sensor.
		if ( _GhostPrefab != null ){
			_root._GhostInstance = Instantiate( _GhostPrefab, _root._transform.position, _root._transform.rotation );
			_root._Ghostbone = _root._GhostInstance.GetComponent<js5Bone>();
			_root._GhostInstance.GetComponentInChildren<js5GhostSensor>()._PersonaSensor = _root._Sensor;
		}

		_FixedTransformPos = (_root._Bone.GetBone("neck").tr.position - _root._Bone.GetBone("hips").tr.position).magnitude;
		_FixedTransformPos *= .5f;
	}

	public void SetFlying( bool sw )
	{
		_Flying = sw;
	}

	/// <summary>
	/// Does nothing while frozen or when sw equals the current state, so repeated calls have no
	/// effect.
	/// </summary>
	public void Ragdoll(bool sw, bool standRecover=false)
	{
		if ( _root._Live.LiveStatValue == js5LiveMgr.LiveStat.freeze ){
			return;
		}

		if ( _ragdoll == sw ){
			return;
		}

		_ragdoll = sw;

		if ( _ragdoll == true ){
			_root._Anim.SetLayerWeight(2,0);	//手錠を外してやる

			_root.StopCurrentCo();

			// The rollback action runs at most once, since it is cleared right after the call.
			if ( _RollbackAction != null ){
				_RollbackAction();
				_RollbackAction = null;
			}

			_root._Think.CancelAllDoing();

			_root._AIC.AgentStop();				//AI静止
			_root._AIC.WorkingAI(false);		//AI静止

			_root._AIC.enabled 		= false;	//ロコモを切る
			_root._Agent.enabled 	= false;	//ロコモ（追加移動）を切る

			//アニメーター位置を動かさないようにスイッチを切る。
			_root._Animator.enabled = false;

			//パーツのトリガーを切り替える
			_CapCollider.enabled	= false;
			// The root body stops simulating and the ghost bones become solid, non-kinematic
			// bodies, so physics now moves only the ghost.
			_RigidBody.isKinematic 	= true;
			_root._Ghostbone.IsKinematic( false );
			_root._Ghostbone.IsTrigger( false );

			_ragdollState 		= RagdollState.ragdolled;
			_RagdollTimeout		= Time.time + _RagdollTimeoutThreshold;
			_OnGroundTimePassedThreshold = 1.0f + UnityEngine.Random.Range( 0.0f, 1.0f );
		}else
		{
			_root._Animator.enabled = true;

			//パーツのトリガーを切り替える
			_CapCollider.enabled = true;
			_root._Ghostbone.IsKinematic( true );
			_root._Ghostbone.IsTrigger( true );
			_RigidBody.isKinematic 	= false;

			_root._Agent.enabled = true;
			_root._AIC.enabled = true;

			// Start time for the blend in RecoverRagdoll; the next LateUpdate places the root once
			// because _RagdollRecoverProcess is set.
			ragdollingEndTime = Time.time;
			_RagdollRecoverProcess = true;
			_ragdollState = RagdollState.blendToAnim;

			// RecoverRagdoll blends each bone toward its stored values, which are taken here while
			// the bones still hold the ragdoll pose.
			_root._Bone.StoredTransform();		//位置記録

			// Hips forward pointing up (y > 0) means lying on the back, which picks DownBack;
			// otherwise DownFace is picked. standRecover overrides both with Moving and faces
			// along the hips.
			_bodyDir = _root._Animator.GetBoneTransform(HumanBodyBones.Hips).forward.y;
			if ( standRecover == false ){
				ragdolledHipPosition = _root._Animator.GetBoneTransform(HumanBodyBones.Hips).position;
				ragdolledDirection = _root._Animator.GetBoneTransform(HumanBodyBones.Head).position - 0.5f * (_root._Animator.GetBoneTransform(HumanBodyBones.LeftFoot).position + _root._Animator.GetBoneTransform(HumanBodyBones.RightFoot).position );
				ragdolledDirection.y = 0;
				ragdollDirectionPlus = ragdolledDirection;
				// ragdollDirectionPlus keeps the head-minus-feet direction for placing the root,
				// while ragdolledDirection is flipped for a body lying on its back before it sets
				// the facing.
				ragdolledDirection *= (_bodyDir>0)? -1.0f : 1.0f;

			}else{
				ragdolledHipPosition = _root._Animator.GetBoneTransform(HumanBodyBones.Hips).position;
				ragdolledDirection = _root._Animator.GetBoneTransform(HumanBodyBones.Hips).forward;
				ragdolledDirection.y = 0;
				ragdollDirectionPlus = ragdolledDirection;

			}

			if ( _bodyDir > 0 ){
				_recoverPlayName = "DownBack";
			}else{
				_recoverPlayName = "DownFace";
			}

			if ( standRecover == true ){
				_recoverPlayName  = "Moving";
			}


			_root._Anim.DirectPlay( _recoverPlayName, 0 );

		}
	}


	//パーツに力を加えたり、ラグドールを解除。
	public void AttackJS(string name, Vector3 force, float danger, js5SndMap.VoiceMap voiceIdx = js5SndMap.VoiceMap.none )
	{
		if ( _root._Live.LiveStatValue == js5LiveMgr.LiveStat.freeze ){
			return;
		}

		// Enters the ragdoll if needed, then adds danger even when already ragdolled or dead.
		if ( !_ragdoll ){
			Ragdoll(true);
		}

		_root._Live.Danger += danger;

		_ForcePartName	= name;
		_Force			= force;
		// FixedUpdate applies the stored force on every physics step for 0.25 s from now.
		_ImpactTime		= Time.time + 0.25f;

		SetFlying(true);

		if ( _root._Live.LiveStatValue != js5LiveMgr.LiveStat.dead ){
			_root._Face.SetFaceType( js5Face.JsFacePreset.苦痛大 );
			_root._Sound.PlayVoice( voiceIdx, .5f, 0, false );
			// Hit points drop by the force's size: a (0,3,3) push costs about 4.24.
			_root._Live.HitPoints -= force.magnitude;
			_root._Live.Tired += 10;
			_root._Live.SetDamage(10);
		}
	}	

	void Update () 
	{
		if ( _root.RootPause )
		{
			return;
		}


		// All four must hold: auto-recover on, grounded and not flying, past the timeout, and
		// grounded longer than the random threshold. A root below y=0 never recovers here.
		if ( _AutoRecover && OnGround && Time.time > _RagdollTimeout && _OnGroundTimePassed > _OnGroundTimePassedThreshold )
		{
			if ( _root._transform.position.y >= 0.0f ){
				Ragdoll(false);
			}
		}



		//フリーズ中はAIとロケモを停止
		if ( _root._Live.InBenki || _root._Live.LiveStatValue == js5LiveMgr.LiveStat.freeze ){
			_root._Agent.enabled 	= false;	//ロコモを切る
			_root._AIC.enabled 		= false;	//ロコモ（追加移動）を切る
		}else
			if ( !_ragdoll ){
			_root._Agent.enabled 	= true;
			_root._AIC.enabled 		= true;
		}
	}

	void LateUpdate () 
	{
		// Get up if needed
		RecoverRagdoll();
		// Recovery runs first, so on the first blend frame the root is placed before the ghost is
		// snapped back onto it.
		if ( !_ragdoll ){
			//Ghostを元の姿勢に戻して
			_root._GhostInstance.transform.position 	= _root._transform.position;
			_root._GhostInstance.transform.rotation 	= _root._transform.rotation;
			//ボーンの回転の記録
			_root._Ghostbone.CopyBoneRotateFrom(_root._Bone);
		}

		// Each frame closes half the gap between root and hips: 2 m apart becomes 1 m, then 0.5 m,
		// so the root trails the falling body.
		if ( _ragdoll ){
			//各部パーツをGhostにコピー
			_root._Ghostbone.CopyBoneRotateTo(_root._Bone);
			//ある程度くっつくようにする
			//腰骨の位置を原点に0.5fの位置を置く
			_root._transform.position = Vector3.Lerp( _root._transform.position, _root._Bone.GetBone("hips").tr.position, 0.5f );
		}


		if ( _ChkCube ){
			_ChkCube.transform.position = _root._transform.position;
			_ChkCube.transform.rotation = _root._transform.rotation;
		}

		if ( _ChkCube2 ){
			_ChkCube2.transform.position = _root._Animator.GetBoneTransform(HumanBodyBones.Hips).position;
			_ChkCube2.transform.rotation = _root._Animator.GetBoneTransform(HumanBodyBones.Hips).rotation;
		}

		if ( _ChkCube3 ){
			_ChkCube3.transform.position = _root._transform.position;
			_ChkCube3.transform.forward = _root._transform.forward;
		}


	}


	//ラグドール中にかかった力
	void FixedUpdate()
	{
		// The force is applied both as a velocity change and as an equal-valued torque. Once the
		// window ends, the first step that finds the body flying clears it.
		if ( _Force != Vector3.zero ){
			if ( _ImpactTime > Time.time ){
				_root._Ghostbone.GetBone(_ForcePartName).rigidbody.AddForce( _Force, ForceMode.VelocityChange );
				_root._Ghostbone.GetBone(_ForcePartName).rigidbody.AddTorque( _Force, ForceMode.VelocityChange );
			}else
			if ( _Flying ){
				SetFlying(false);
				_Force	= Vector3.zero;
			}
		}
	}

	//Ragdoll（人形）化から戻る処理
	void RecoverRagdoll()
	{

		// Root placement happens once per recovery; the blend below then runs every frame until it
		// reaches zero.
		if (_ragdollState == RagdollState.blendToAnim){
			if ( _RagdollRecoverProcess ){
				// The root goes half the neck-to-hips length from the hips along the lying
				// direction, at ground level.
				newRootPosition = _root._Bone.GetBone("hips").tr.position + ragdollDirectionPlus.normalized*_FixedTransformPos;

				var newRootPositionChk = newRootPosition;
				newRootPositionChk.y = newRootPosition.y + .1f;
				newRootPosition.y = 0f;

				// Casts 1 m down from 0.1 above that spot and keeps the highest GROUND-tagged hit,
				// starting from y=0, so ground below zero leaves y at 0. The tag of the winning
				// hit is remembered.
				var	hits = Physics.RaycastAll( new Ray( newRootPositionChk, Vector3.down ), 1f );
				foreach( var e in hits ){
					if ( e.transform.tag.StartsWith( "GROUND" ) ){
						newRootPosition.y = Mathf.Max( newRootPosition.y, e.point.y  );
						if ( newRootPosition.y == e.point.y ){
							_ReferenceGroundName = e.transform.tag;
						}
					}
				}

				_root._transform.position = newRootPosition;
				var ly = 0.5f * (_root._Animator.GetBoneTransform(HumanBodyBones.LeftFoot).position + _root._Animator.GetBoneTransform(HumanBodyBones.RightFoot).position );
				animatedDirection = _root._Animator.GetBoneTransform(HumanBodyBones.Head).position - ly;

				animatedDirection.y = 0;
				_root._transform.rotation = Quaternion.LookRotation( ragdolledDirection.normalized );

				_RagdollRecoverProcess = false;
			}

			// For example, 0.3 s after recovery started the value is 1 - (0.3-0.05)/0.5 = 0.5.
			// Before 0.05 s it exceeds 1 and clamps to the full stored pose, and from 0.55 s on it
			// is 0.
			var	blendAmount = 1.0f - (Time.time - ragdollingEndTime - mecanimToGetUpTransitionTime) / ragdollToMecanimBlendTime;
			blendAmount = Mathf.Clamp01 (blendAmount);

			string[]	names = new string[]{ "hips", "spine", "chest", "neck", "head", "shoulder.L", "upper_arm.L", "forearm.L", "hand.L", "shoulder.R", "upper_arm.R", "forearm.R", "hand.R","thigh.L", "shin.L", "foot.L", "toe.L", "thigh.R", "shin.R", "foot.R", "toe.R" };
			foreach( var b in names ){
				js5Bone.JSBonePart bp = _root._Bone.GetBone(b);

				// Only the hips blend position; every other listed bone blends rotation only.
				if ( bp.tr == _root._Animator.GetBoneTransform(HumanBodyBones.Hips) ){
					bp.tr.position = Vector3.Lerp (bp.tr.position, bp.storedPosition, blendAmount);
				}
				bp.tr.rotation = Quaternion.Slerp (bp.tr.rotation, bp.storedRotation, blendAmount);
			}

			// Once fully animated the AI resumes, a step Ragdoll(false) leaves for this point.
			if(blendAmount == 0){
				_root._AIC.WorkingAI(true);
				_ragdollState = RagdollState.animated;
			}
		}

	}
}
