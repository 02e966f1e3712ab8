/*
 * Moves a physics object between two modes. While attached, it follows one or two grab points each
 * LateUpdate. While free, it falls under physics, and grounding is confirmed 0.1 s after touching
 * tagged ground, which records its field area and unlocks its semaphore. Callers claiming it as a
 * target raise a counter, and the first claim freezes it as kinematic. Ownership calls pass
 * through to js5ObjectSemaphore on the same object.
 */
using UnityEngine;

public class js5ObjectPositioner : MonoBehaviour {

	private js5World				_world;
	private Transform				_transform;
	private Rigidbody				_Rigidbody;
	private Collider				_Collider;

	private js5ObjectSemaphore		_Semaph;

	private Transform				_RootTransform;			//相対位置计算に必要な対象transform
	private float					_AddLength;

	[SerializeField]
	private bool					_FixRotateAttach;		//操作対象のくっ付け後の回转补正を行うかどうか

	[SerializeField]
	private bool					_OnGround = false;
	[SerializeField]
	private bool					_Halt = false;
	[SerializeField]
	private js5World.GameField		_MyArea;

	[SerializeField]
	private bool					_IsAttached = false;
	[SerializeField]
	private GameObject				_PositionGO01;
	[SerializeField]
	private GameObject				_PositionGO02;

	/// <summary>
	/// Time at which a pending ground contact is confirmed; PositiveInfinity means none is pending.
	/// </summary>
	private float					_OnGroundTime = float.PositiveInfinity;

	[SerializeField]
	private bool					_ManualKinematic;

	[SerializeField]
	private int						_TargetAim;			//ターゲット數	未接
	[SerializeField]
	private string					_OnGroundName;			//地面接触空间

	[SerializeField]
	private bool					_CheckRigidbodySleep = true;//リジッドボディの挙動関連が止まっているかのチェック

	[SerializeField]
	private bool					_KeepPlayer = false;

	[SerializeField]
	private js5World.JSObjectType	_MyType;

	[SerializeField]
	private HandScript.RHandPose	_RhandPose;

	public js5World.GameField		MyArea { get { return _MyArea; } }
	public bool						PlayerKeeping { get { return _KeepPlayer; } set { _KeepPlayer = value; } }
	
	/// <summary>
	/// 他プレーヤー誘致などでこのオブジェクトをターゲットにした时に利用する
	/// </summary>
	public bool AddTargetAim(Vector3 subjectPos) {
		if (_IsAttached) { return false; } //付与中な时はターゲットに出来ない
		if( ! _OnGround ) { return false; }	//地面に无い时は対象としない事にした

		// Fields are compared by name, so the subject must stand in the same area as this object.
		if (_world.GetField(_transform.position).name != _world.GetField(subjectPos).name) { return false; } //同じ空间じゃないのでダメ

		_TargetAim ++;
		// Only the first claim switches to kinematic. Later claims just count, and DelTargetAim
		// restores physics when the count returns to zero.
		if( 1 == _TargetAim ) { 
			IsKinematic = true;
		}
		return true;
	}

	public void DelTargetAim() {
		// The clamp keeps extra releases from driving the count below zero. A held object stays
		// as AttachObject set it, since attaching dropped every claim.
		_TargetAim = Mathf.Clamp( --_TargetAim, 0, 100 );
		if( 0 == _TargetAim && ! _IsAttached ) {
			IsKinematic = false;
		}
	}

	/// <summary>
	/// 仮にオブジェクトを掴んだら使おうかどうか
	/// </summary>
	public void AttachObject(GameObject pos01, GameObject pos02 = null, Transform rootTransform = null, float addLen = 0.0f) {
		_PositionGO01 = pos01;
		_PositionGO02 = pos02;

		// With _ManualKinematic set, the kinematic state is left to the caller, here and in
		// ReleaseObject.
		if (! _ManualKinematic) { IsKinematic = true; }
		_IsAttached = true;
		// Attaching drops every outstanding target claim.
		_TargetAim = 0;

		_RootTransform = rootTransform;		//指定时はそこからの相対位置で考える
		_AddLength = addLen;		
	}

	public void ReleaseObject () {
		_PositionGO01 = null;
		_PositionGO02 = null;

		if( ! _ManualKinematic ) { IsKinematic = false; }
		_IsAttached = false;
		_TargetAim = 0;
	}

	public void ReleaseObject (Vector3 releaseForce) {
		// The release runs first so the body is normally non-kinematic before the velocity change.
		// With _ManualKinematic it keeps whatever state the caller set.
		ReleaseObject();

		//ForceMode.Force : Add a continuous force to the rigidbody, using its mass.
		//ForceMode.Impulse : Add an instant force impulse to the rigidbody, using its mass.
		//ForceMode.Acceleration : Add a continuous acceleration to the rigidbody, ignoring its mass.
		//ForceMode.VelocityChange : Add an instant velocity change to the rigidbody, ignoring its mass.
		Rigidbody.AddForce( releaseForce, ForceMode.VelocityChange );
	}

	public bool IsKinematic {
		get { return _Rigidbody.isKinematic;}
		// The collider becomes a trigger whenever the body is kinematic, so a held or claimed
		// object does not push others.
		set { _Rigidbody.isKinematic = value; _Collider.isTrigger = value; }
	}
	public bool	ObjectOnGround { get { return _OnGround; } set { _OnGround = value; } }
	/// <summary>
	/// Halted needs both a sleeping rigidbody and a confirmed ground contact.
	/// </summary>
	public bool ObjectOnHalt { get { return _Halt && _OnGround; } }	//完全に止まってるか

	public js5World.GameField GetMyArea() {
		return _MyArea;
	}


	////////////////////////////////////////////
	public Transform	Transform				{ get { return _transform; } }
	public Rigidbody	Rigidbody				{ get { return _Rigidbody; } }


	////////////////////////////////////////////
	public int	GetOwner(GameObject go)			{ return _Semaph.GetOwner(go);}
	public bool CheckOwner()					{ return _Semaph.CheckOwner(); }
	public void ReleaseOwner(GameObject go) {
		// Only the current owner can release; calls from any other object are ignored.
		if (_Semaph.CurrentOwner () == go) {
			_Semaph.ReleaseOwner();
		}
	}
	public void LockObject(bool sw)				{ _Semaph.LockObject = sw; }	//MOVE相手がいない时にオーナー移譲しないようにする

	////////////////////////////////////////////
	public js5World.JSObjectType ObjectType {
		get { return _MyType; }
		set { _MyType = value; }
	}
	public HandScript.RHandPose PickupRHandPose {
		get{ return _RhandPose; }
		set{ _RhandPose = value; }
	}

	////////////////////////////////////////////
	private void Start () {
		_transform = transform;
		_Rigidbody = GetComponent<Rigidbody>();

		_world = GameObject.Find("GameWorld").GetComponent<js5World>();

		_Semaph = GetComponent<js5ObjectSemaphore>();
		_Collider = GetComponent<Collider>();
	}

	private void LateUpdate() {
		if( _IsAttached ) {
			// A destroyed or cleared first grab point ends the attachment as if released, without
			// the release force.
			if (_PositionGO01 == null) {
				if (! _ManualKinematic) { IsKinematic = false; }
				_IsAttached = false;
				_TargetAim = 0;

				return;
			}

			Vector3 ap = _PositionGO01.transform.position;		//とりあえず位置を求める
			// With two grab points the object sits at their midpoint, e.g. (0,1,0) and (0,3,0)
			// give (0,2,0).
			if (_PositionGO02 != null) { ap = (ap + _PositionGO02.transform.position) * 0.5f; }

			if (_RootTransform != null) {
				// The offset runs along the root's forward axis, so addLen 0.5 places it half a
				// unit in front of the grab point.
				_transform.position = ap + (_RootTransform.forward * _AddLength);		//あるなら相対位置を求めて追従
			} else {
				_transform.position = ap;
			}
			if (_FixRotateAttach) {	//たまに回转したりするのでここで補正して强制初期化してしまう
				if (_transform.rotation != Quaternion.identity) {
					// Each frame closes 20% of the remaining angle toward identity, then snaps
					// once the gap is under 10 degrees.
					_transform.rotation = Quaternion.Slerp (_transform.rotation, Quaternion.identity, 0.2f);
					if (10.0f > Quaternion.Angle (_transform.rotation, Quaternion.identity)) {
						_transform.rotation = Quaternion.identity;
					}
				}
			}

		} else {
			// A free object that falls below y = -10 is destroyed.
			if (_transform.position.y < -10.0f) { Destroy (gameObject); }		//地下へ行ったら消してしまう
		}


		if (_Rigidbody.IsSleeping ()) {
			_Halt = true;
		} else {
			_Halt = false;
		}

		// Confirms a contact from OnCollisionEnter once 0.1 s has passed, then clears the pending
		// time so this runs once per contact.
		if( _OnGroundTime < Time.time ) {
			_Semaph.LockObject = false;
			_MyArea = _world.GetField (_transform.position);
			_OnGround = true;
			_OnGroundTime = float.PositiveInfinity;
		}
	}

	/// <summary>
	/// 移動体の初期位置で检出出来なくなるので保持して调査しないようにする
	/// </summary>
	/// <param name="col">Col.</param>
	private void OnCollisionEnter(Collision col) {
		if( col.gameObject.tag == "GROUND" || col.gameObject.tag == "WATER" || col.gameObject.tag == "SOLID" ) {
			// Contacts made while attached are ignored, so being carried over ground never starts
			// a confirmation.
			if( false == _IsAttached ) {
				_OnGroundTime = Time.time + 0.1f;
				_OnGroundName = col.gameObject.name;
			}
		}
	}

	private void OnCollisionExit(Collision col) {
		if( col.gameObject.tag == "GROUND" || col.gameObject.tag == "WATER" || col.gameObject.tag == "SOLID" ) {
			// Leaving any tagged surface clears grounding, even if another tagged surface is still
			// touching.
			_OnGround = false;
			_OnGroundTime = float.PositiveInfinity;
		}
	}
}
