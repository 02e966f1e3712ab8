/*
 * Floats the object's TextMesh 0.35 above a head object and turns it to face the same way as the
 * player's eye. Its colour follows the character's behaviour type. It is shown only while the text
 * is non-empty, the world's name-text flag is on and the local F1 toggle has not hidden it.
 */
using UnityEngine;

public class js5NameText : MonoBehaviour {

	private Transform		_ThisTransform;
	private Renderer		_ThisRenderer;

	private TextMesh		_TextMesh;

	[SerializeField]
	private GameObject		_HeadGO;		//Head

	private js5World		_World;

	[SerializeField]
	private js5Root			_root;

	private Vector3			_HeadPos;

	private bool			_Visible = true;

	private void Start () {
		_World = GameObject.Find("GameWorld").GetComponent<js5World>();

		_ThisTransform = transform;
		_ThisRenderer = _ThisTransform.GetComponent<Renderer> ();
		_TextMesh = GetComponent<TextMesh>();
	}

	private void Update () {

		// The toggle belongs to each name label, so every label flips independently.
		if (Input.GetKeyDown (KeyCode.F1)) { _Visible = ! _Visible; }
	}

	private void LateUpdate() {
		
		// The renderer is enabled first and hidden at the end unless a visible case returned
		// early.
		_ThisRenderer.enabled = true;

		if( _TextMesh.text != string.Empty ) {
			if (_World.PrintNameText && _Visible) {
				_HeadPos = _HeadGO.transform.position;
				_HeadPos.y += 0.35f;

				_ThisTransform.position = _HeadPos;
				_ThisTransform.forward = _World.GetPlayerEye().transform.forward;

				// A behaviour type other than these three leaves the colour from the previous
				// frame.
				if (_root._Live.JSBEhav == js5LiveMgr.JSBehavType.優良) {
					_TextMesh.color = Color.green;
				}
				if (_root._Live.JSBEhav == js5LiveMgr.JSBehavType.弱弱) {
					_TextMesh.color = Color.cyan;
				}
				if (_root._Live.JSBEhav == js5LiveMgr.JSBehavType.糞蟲) {
					_TextMesh.color = Color.magenta;
				}

				return;
			}
		}

		_ThisRenderer.enabled = false;
	}
}
