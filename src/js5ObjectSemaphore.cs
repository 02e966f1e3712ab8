/*
 * Holds one owning GameObject for an object. GetOwner gives 0 when the caller owns it or has just
 * claimed it, -1 when someone else owns it, and 1 when it is unowned but locked.
 */
using UnityEngine;

public class js5ObjectSemaphore : MonoBehaviour {

	private Transform		_transform;


	[SerializeField]
	private bool			_LockObject = false;

	[SerializeField]
	private GameObject		_Owner = null;


	/// <summary>
	/// オブジェクトのオーナーを現在のオーナーと比較して结果を返す
	/// </summary>
	/// <returns>The owner.</returns>
	/// <param name="go">Go.</param>
	public int GetOwner(GameObject go) {
		if (_Owner != null) {
			if (_Owner == go) { return 0; }
			return -1;
		}
			
		// A lock blocks only new claims; an existing owner keeps the object.
		if (_Owner == null && ! _LockObject ) {
			_Owner = go;
			return 0;
		}

		return 1;
	}

	public bool CheckOwner() {
		return (_Owner != null);
	}

	public void ReleaseOwner() {
		_Owner = null;
	}

	public GameObject CurrentOwner() {
		return _Owner;
	}

	public bool LockObject {
		get { return _LockObject; }
		set { _LockObject = value; }
	}

	private void Start () {
		_transform = transform;
	}

	private void Update () {
	}
}
