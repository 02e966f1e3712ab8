/*
 * Builds a lookup of the parts under the hierarchy at Start and serves it by name or by
 * GameObject. Every child transform, inactive ones included, is recorded with its
 * SkinnedMeshRenderer and blend shape names. The hierarchy root and anything inside an excluded
 * subtree are left out. Other components find parts through GetModelObject, so lookups only work
 * after Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ボーンシステム対象	保持したオブジェクト名から対象を検索する為もち
/// </summary>
public class js5Parts : MonoBehaviour {

	////////////////////////////////////////////
	////////////////////////////////////////////

	public struct ModelObject {
		public GameObject			go;
		public Transform			tr;

		public SkinnedMeshRenderer	smr;

		public string[]				morphs;
	}

	////////////////////////////////////////////
	////////////////////////////////////////////
	[SerializeField]
	private GameObject[]			_ExceptGO;	//除外対象オブジェクト配列

	private Transform				_Transform;

	[SerializeField]
	private List<string> 			_ModelObjectKeys;

	private Dictionary<string, ModelObject>	_ModelObject = new Dictionary<string, ModelObject>();

	////////////////////////////////////////////
	////////////////////////////////////////////

	private void Start () {
		_Transform = transform;

		var child = _Transform.GetComponentsInChildren (typeof(Transform), true);

		foreach (Transform lnk in child) {
			GameObject objGO = lnk.gameObject;

			// Compares against the hierarchy's root, not necessarily this object.
			if( objGO == _Transform.root.gameObject ) { continue; }		//自身のGameObjectは除外する

			if( 0 < _ExceptGO.Length ) {
				bool brkFlg = false;

				// Walks from the object up through every ancestor, so an object is excluded when
				// it or any parent is in _ExceptGO.
				for( Transform t = objGO.transform; null != t; t = t.transform.parent ) {
					for( int a=0; a < _ExceptGO.Length; a++ ) {
						if( t == _ExceptGO[a].transform ) {
							objGO = null;
							brkFlg = true;
							break;
						}
					}
					if( brkFlg ) { break; }
				}
			}

			if (null != objGO) {
				ModelObject mo = new ModelObject ();

				mo.go = objGO;
				mo.tr = objGO.transform;
				mo.smr = objGO.transform.GetComponent<SkinnedMeshRenderer> ();

				mo.morphs = null; //一応

				// The blend shape count is read straight from the renderer's mesh, so every kept
				// object is expected to carry a SkinnedMeshRenderer with a mesh.
				if (0 < mo.smr.sharedMesh.blendShapeCount) {
					mo.morphs = new string[ mo.smr.sharedMesh.blendShapeCount ];

					for( int a=0; a < mo.smr.sharedMesh.blendShapeCount; a++ ) {
						mo.morphs [a] = mo.smr.sharedMesh.GetBlendShapeName (a);
					}
				}

				// Keyed by object name, so two kept objects with the same name make Dictionary.Add
				// throw.
				_ModelObject.Add (objGO.name, mo);
			}
		}

		_ModelObjectKeys = new List<string>( _ModelObject.Keys );

		Init();
	}

	/// <summary>
	/// 一连の処理をここにまとめた
	/// </summary>
	private void Init() {
	}

	/// <summary>
	/// 指定名なオブジェクトを表示するかどうかなどを决める
	/// </summary>
	/// <param name="name">Name.</param>
	/// <param name="sw">If set to <c>true</c> sw.</param>
	public void SetActive(string name, bool sw) {
		if (_ModelObject.ContainsKey (name)) {
			_ModelObject[name].go.SetActive(sw);
		}
	}


	/// <summary>
	/// ModelObjectを直接返す版
	/// </summary>
	/// <returns><c>true</c> if get model object the specified name mo; otherwise, <c>false</c>.</returns>
	/// <param name="name">Name.</param>
	public bool GetModelObject(string name, out ModelObject mo) {
		for (int a = 0; a < _ModelObjectKeys.Count; a++) {
			// Matches the object's current name and returns the first hit in key order.
			if (_ModelObject [ _ModelObjectKeys[ a ] ].go.name == name) {
				mo = _ModelObject [ _ModelObjectKeys[ a ] ];
				return true;
			}
		}
		// On a miss, mo comes back with null fields and the result is false.
		mo = new ModelObject ();
		return false;
	}

	/// <summary>
	/// ModelObjectを直接返す版	同じのが出る可能性も半分位あるので间違ったらアウトだな
	/// </summary>
	/// <returns>The model object.</returns>
	/// <param name="go">Go.</param>
	/// <param name="mo">Mo.</param>
	public string GetModelObject(GameObject go, out ModelObject mo) {
		if( null != go ) {
			for (int a = 0; a < _ModelObjectKeys.Count; a++) {
				// Matches by object reference and returns that part's key. A null or unknown
				// object gives an empty string and a default mo.
				if (_ModelObject [ _ModelObjectKeys[ a ] ].go == go ) {
					mo = _ModelObject [ _ModelObjectKeys[ a ] ];
					return _ModelObjectKeys[ a ];
				}
			}
		}

		mo = new ModelObject ();
		return string.Empty;
	}

}
