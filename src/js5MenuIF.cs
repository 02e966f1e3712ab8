using UnityEngine;
using UnityEngine.UI;

public class js5MenuIF : MonoBehaviour {
	
	/// <summary>
	/// Declared but never assigned.
	/// </summary>
	private	Camera	_JissouCamera;


	void Start () {
	
	}
	
	void Update () {
	
	}
}
