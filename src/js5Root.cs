using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using JS5Plus.JS5AICharacterControl;

/// <summary>
/// Hub of one creature (JS), on its root object: the links to its scripts, and its behaviour
/// coroutine ("Co"), one at a time, with an optional rollback that undoes what the Co left
/// half done when it does not end normally.
/// </summary>
public class js5Root : MonoBehaviour
{
	public js5LiveMgr			_Live;
	public js5BoneController	_BC;
	public js5Anim				_Anim;
	public js5Sound				_Sound;
	public js5World				_World;
	public Transform			_transform;
	public GameObject			_go;
	public js5Bone				_Bone;
	public js5HLC				_HLC;
	public js5Face				_Face;
	public js5Emotion			_Emotion;
	public js5Ghost				_Ghost;
	public JS5AICharacterControl _AIC;
	public NavMeshAgent			_Agent;
	public js5Parts				_Parts;
	public js5Material			_Mat;
	public js5Morph				_Morph;
	public js5Think				_Think;
	public js5SpotTurn			_SoptTurn;
	public js5HairControl		_Hair;
	public js5ItemAnim			_ItemAnim;
	public js5UnkoMgr			_UM;
	public JS5Sensor			_Sensor;
	public js5Events			_Events;
	public CapsuleCollider		_CapCollider;
	// js5Ghost.Start sets these three.
	public Animator				_Animator;
	public GameObject			_GhostInstance;
	public js5Bone				_Ghostbone;

	public enum DeathType { normal, benki, ddnp }

	[SerializeField] DeathType	_DeathType;
	/// <summary>
	/// Records the cause for a death that follows.
	/// </summary>
	public DeathType SetDeathType
	{
		set { _DeathType = value; }
	}

	[SerializeField] bool		_RootPause;
	public bool RootPause
	{
		get { return _RootPause; }
		set { _RootPause = value; }
	}

	void Awake()
	{
		_transform	= transform;
		_go			= gameObject;
		_Live		= GetComponent<js5LiveMgr>();
		_BC			= GetComponent<js5BoneController>();
		_Anim		= GetComponent<js5Anim>();
		_Sound		= GetComponent<js5Sound>();
		_Bone		= GetComponent<js5Bone>();
		_HLC		= GetComponent<js5HLC>();
		_Face		= GetComponent<js5Face>();
		_Emotion	= GetComponent<js5Emotion>();
		_Ghost		= GetComponent<js5Ghost>();
		_AIC		= GetComponent<JS5AICharacterControl>();
		_Agent		= GetComponentInChildren<NavMeshAgent>();
		_Parts		= GetComponent<js5Parts>();
		_Mat		= GetComponent<js5Material>();
		_Morph		= GetComponent<js5Morph>();
		_Think		= GetComponent<js5Think>();
		_SoptTurn	= GetComponent<js5SpotTurn>();
		_Hair		= GetComponent<js5HairControl>();
		_ItemAnim	= GetComponent<js5ItemAnim>();
		_UM			= GetComponent<js5UnkoMgr>();
		_Sensor		= GetComponent<JS5Sensor>();
		_Events		= GetComponent<js5Events>();
		_CapCollider = GetComponent<CapsuleCollider>();
		_World		= GameObject.Find("GameWorld").GetComponent<js5World>();
	}

	public int RegisterJS()
	{
		return _World.RegisterJS(this);
	}

	/// <summary>
	/// The creature leaves the world's list in OnDestroy, at the end of the frame, so a loop over
	/// the list that calls this skips none.
	/// </summary>
	public void DestroyJS()
	{
		Destroy(_GhostInstance);
		Destroy(_Think.moveMarker);
		Destroy(_go);
	}

	void OnDestroy()
	{
		_World.UnregisterJS(this);
	}

	////////////////////////////////////////////
	// Co
	////////////////////////////////////////////
	int				_CoID = -1;		//走っているCoのID、無ければ-1
	int				_LastCoID;
	IEnumerator		_CoRunner;
	UnityAction		_CoRollback;
	bool			_CoPaused;

	/// <summary>
	/// Starts the routine as the current Co. A Co still current is stopped first and its rollback
	/// runs. The rollback also goes to js5Ghost, which runs it when a ragdoll cuts the Co.
	/// </summary>
	public int StartCo(IEnumerator routine, UnityAction rollback)
	{
		StopCo(_CoID);
		int id = ++_LastCoID;
		_CoID		= id;
		_CoRollback	= rollback;
		_CoPaused	= false;
		_Ghost.SetRollbackAction(rollback);
		_CoRunner	= cxRunCo(routine);
		StartCoroutine(_CoRunner);
		return id;
	}

	/// <summary>
	/// Steps the routine, holding it while paused.
	/// </summary>
	IEnumerator cxRunCo(IEnumerator routine)
	{
		while (true) {
			while (_CoPaused) { yield return null; }
			if (!routine.MoveNext()) { yield break; }
			yield return routine.Current;
		}
	}

	/// <summary>
	/// The Co ended normally: its rollback is dropped.
	/// </summary>
	public void EndOfCo()
	{
		_CoID		= -1;
		_CoRollback	= null;
		_Ghost.SetRollbackAction(null);
	}

	/// <summary>
	/// The Co gives up: its rollback runs once.
	/// </summary>
	public void AbotOfCo(string reason = "")
	{
		UnityAction rollback = _CoRollback;
		EndOfCo();
		if (rollback != null) { rollback(); }
	}

	/// <summary>
	/// The Co hands over to the next StartCo: its rollback is dropped.
	/// </summary>
	public void ContinueOfCo()
	{
		EndOfCo();
	}

	public int IsRunningCoID()
	{
		return _CoID;
	}

	/// <summary>
	/// Stops the Co of that id if it is current, and runs its rollback once.
	/// </summary>
	public void StopCo(int id)
	{
		if (id < 0 || id != _CoID) { return; }
		StopCoroutine(_CoRunner);
		AbotOfCo();
	}

	/// <summary>
	/// Stops the Co without its rollback: js5Ghost.Ragdoll runs the rollback itself.
	/// </summary>
	public void StopCurrentCo()
	{
		if (_CoRunner != null) { StopCoroutine(_CoRunner); }
		_CoID		= -1;
		_CoRollback	= null;
	}

	public void PauseCurrentCo()
	{
		_CoPaused = true;
	}

	public void ResumeCurrentCo()
	{
		_CoPaused = false;
	}
}
