/*
 * Forwards trigger entry and exit of food, konpeito, unko and toy tagged objects to the parent
 * root's think lists, with true on enter and false on exit. Objects with any other tag are
 * ignored.
 */
using UnityEngine;

public class js5ObjectSensor : MonoBehaviour {

	private js5Root		_root;

	private void Start () {
		// The root is searched upward from this object, so the sensor can sit on a child collider.
		_root = GetComponentInParent<js5Root>();
	}
	
	private void OnTriggerStay(Collider other) {
	}
	
	private void OnTriggerEnter(Collider other) {
		if (other.gameObject.tag == "FOOD") {
			_root._Think.DataListFood (other.gameObject, true);
		} else if (other.gameObject.tag == "KONPEITO") {
			_root._Think.DataListKonpeito (other.gameObject, true);
		} else if (other.gameObject.tag == "UNKO") {
			_root._Think.DataListUnko (other.gameObject, true);
		} else if (other.gameObject.tag == "TOY") {
			_root._Think.DataListToy (other.gameObject, true);
		}
	}
	
	private void OnTriggerExit(Collider other) {
		if (other.gameObject.tag == "FOOD") {
			_root._Think.DataListFood (other.gameObject, false);
		} else if (other.gameObject.tag == "KONPEITO") {
			_root._Think.DataListKonpeito (other.gameObject, false);
		} else if (other.gameObject.tag == "UNKO") {
			_root._Think.DataListUnko (other.gameObject, false);
		} else if (other.gameObject.tag == "TOY") {
			_root._Think.DataListToy (other.gameObject, false);
		}
	}
}
