/*
 * Keeps lists of objects inside the player's sensor trigger and points the world's arrow cursor at
 * the nearest one. OnTriggerEnter and OnTriggerExit track objects tagged JISSOU (stored by their
 * root object) and TOY. For GIMIC objects they register or remove an Alpha1 action that transports
 * the player. While CheckCollision is on, Update picks the nearest JISSOU, falls back to the
 * nearest TOY, and passes the choice to SetArrowCursor unless the world is locked on; in every
 * other case it clears the cursor.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityStandardAssets.Characters.FirstPerson;

public class js5PlayerSensor : MonoBehaviour {

	js5World _World;
	js5PlayerInput _Input;

	js5Player _PlayerScript;
	[SerializeField] GameObject _Player;
	[SerializeField] GameObject _PlayerSensor;
	[SerializeField] GameObject _SelectedJS;
	[SerializeField] GameObject _SelectedObject;
	/// <summary>
	/// When false, Update clears the cursor every frame.
	/// </summary>
	[SerializeField] bool _CheckCollision;
	[SerializeField] List<GameObject> _SensedJissou = new List<GameObject>();
	[SerializeField] List<GameObject> _SensedObjects = new List<GameObject>();

	public bool CheckCollision {
		get {
			return _CheckCollision;
		}
		set {
			_CheckCollision = value;
		}
	}


	void Start () {
		_World = GameObject.Find("GameWorld").GetComponent<js5World>();
		_Input = GameObject.Find("GameWorld").GetComponent<js5PlayerInput>();

		_PlayerScript = _Player.GetComponent<js5Player>();
	}


	void Update ()
	{
		if (_CheckCollision) {
			// センサーから一番近いJSを選択する
			float minDist = 100.0f;
			_SelectedJS = null;
			for (int id = 0; id < _SensedJissou.Count; ++id) {
				// Destroyed objects stay in the list, compare equal to null, and are skipped.
				if (_SensedJissou[id] == null) {
					continue;
				}
				float dist = (_SensedJissou[id].transform.position - _PlayerSensor.transform.position).sqrMagnitude;
				if (minDist > dist) {
					minDist = dist;
					_SelectedJS = _SensedJissou[id];
				}
			}

			// JSを選択していたら
			if (_SelectedJS != null && !_World.IsLockon) {
				// The second argument is false for a JS and true for an object below. While locked
				// on, neither is set, and the cursor is cleared at the end.
				_World.SetArrowCursor(_SelectedJS, false);
				return;
			}

			// JSを選択していないときのみ、レンジ内で一番近いオブジェクトを選択します
			float minObjDist = 100.0f;
			// Same search as above, run over objects tagged TOY.
			_SelectedObject = null;
			for (int id = 0; id < _SensedObjects.Count; ++id) {
				if (_SensedObjects[id] == null) {
					continue;
				}
				float dist = (_SensedObjects[id].transform.position - _PlayerSensor.transform.position).sqrMagnitude;
				if (minObjDist > dist) {
					minObjDist = dist;
					_SelectedObject = _SensedObjects[id];
				}
			}

			// オブジェクトを選択していたら
			if (_SelectedObject != null && !_World.IsLockon) {
				_World.SetArrowCursor(_SelectedObject, true);
				return;
			}

		}

		// オブジェクトを見つけていない時は、いずれのカーソル表示も登録解除する
		_World.SetArrowCursor(null, false);
	}

	// ----------------------------------------------------------------------------------------------------
	//	JISSOUセンサ
	// ----------------------------------------------------------------------------------------------------
	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.tag == "JISSOU") {
			// Stored by its root object, so several child colliders of one JS add it only once.
			if (!_SensedJissou.Contains(other.transform.root.gameObject)) {
				_SensedJissou.Add(other.transform.root.gameObject);
			}
		}
		else if (other.gameObject.tag == "TOY") {
			// TOY objects are stored as the collider's own object, not its root.
			if (!_SensedObjects.Contains(other.transform.gameObject)) {
				_SensedObjects.Add(other.transform.gameObject);
			}
		}
		else if (other.gameObject.tag == "GIMIC") {
			// A name starting with "WC" offers the way back to the room; any other name offers the
			// way to WC. The popup text makes Alpha1 a free key.
			if (other.gameObject.name.StartsWith("WC")) {
				_Input.AddKeyDownMap(
					KeyCode.Alpha1,
					new UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput>(TransportToROOM),
					"[1] 部屋へ戻る");
			}
			else {
				_Input.AddKeyDownMap(
					KeyCode.Alpha1,
					new UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput>(TransportToWC),
					"[1] 便所へ行く");
			}
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (other.gameObject.tag == "JISSOU") {
			// Leaving through any one child collider removes the root, even if other colliders of
			// it are still inside.
			if (_SensedJissou.Contains(other.transform.root.gameObject)) {
				_SensedJissou.Remove(other.transform.root.gameObject);
			}
		}
		else if (other.gameObject.tag == "TOY") {
			if (_SensedObjects.Contains(other.transform.gameObject)) {
				_SensedObjects.Remove(other.transform.gameObject);
			}
		}
		else if (other.gameObject.tag == "GIMIC") {
			if (other.gameObject.name.StartsWith("WC")) {
				// The new delegate equals the registered one because it has the same method and
				// instance, so DelKeyDownMap removes it.
				_Input.DelKeyDownMap(
					KeyCode.Alpha1,
					new UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput>(TransportToROOM),
					string.Empty);
			}
			else {
				_Input.DelKeyDownMap(
					KeyCode.Alpha1,
					new UnityEngine.Events.UnityAction<js5PlayerInput.KeyType, KeyCode, js5PlayerInput>(TransportToWC),
					string.Empty);
			}
		}
	}

	void TransportToWC(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
	{
		if (type == js5PlayerInput.KeyType.down) {
			// Acts only on press; the release call is ignored.
			_World.TransportTo("WC");
		}
	}

	void TransportToROOM(js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input)
	{
		if (type == js5PlayerInput.KeyType.down) {
			_World.TransportTo("ROOM");
		}
	}
}
