/*
 * A trigger volume that, while enabled, gives each entering ghost, box or toy one push along its
 * forward-plus-up direction and plays a step sound. Pushed objects are remembered in _ForceList,
 * so they are not hit again until ResetForce clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*////////////////////////////////////////////////////////////////////////////
js5ForceTrigger.cs
////////////////////////////////////////////////////////////////////////////*/
public class js5ForceTrigger : MonoBehaviour
{
	public bool Enable
	{
		get { return _Enable; }
		set 
		{
			_Enable = value; 
		}
	}
	[SerializeField]private bool		        _Enable;
			 private Transform			        _transform;
			 private js5Sound			        _Sound;
	[SerializeField]private float				_Force			 = 3.0f;
	 		 /// <summary>
	 		 /// Holds the root transform for ghosts but the collider's own transform for boxes and
	 		 /// toys, matching what each Contains check looks up.
	 		 /// </summary>
	 		 private List<Transform>    		_ForceList		 = new List<Transform>();

	public void ResetForce()
	{
		_ForceList.Clear();
	}

	void Start () 
	{
		_transform = transform;

		_Sound = GetComponent<js5Sound>();
	}

	void Update () 
	{

	}	

 	void OnTriggerEnter(Collider other)
	{
		if ( !_Enable ){
			return;
		}

		// The prefix match covers every tag starting with JISSOU. With forward (0,0,1), up (0,1,0)
		// and _Force 3, the hips get (0,3,3) and 10 danger.
		if ( other.gameObject.tag.StartsWith("JISSOU") && !_ForceList.Contains( other.gameObject.transform.root ) ){
			js5Ghost	g = other.gameObject.transform.root.GetComponent<js5Ghost>();
			g.AttackJS( "hips", (_transform.forward+_transform.up)*_Force, 10f, js5SndMap.VoiceMap.HY20_テチャァァァァァァq  );

			_Sound.PlayEffect(0,js5SndMap.EffectMap.SE00_step );

			_ForceList.Add( other.gameObject.transform.root );
		}
		
		// Boxes use a fixed 3.5 scale instead of _Force and also get a spin value along the
		// trigger's right axis.
		if ( other.gameObject.tag == "JSBOX" && !_ForceList.Contains( other.transform ) ){
			Vector3 f = (_transform.forward+_transform.up)*3.5f;
			Vector3 t = _transform.right*10f;
			JSBOXScript js = other.gameObject.GetComponent<JSBOXScript>();
			js.Kicked( f, t );

			_Sound.PlayEffect(0,js5SndMap.EffectMap.SE00_step  );

			_ForceList.Add( other.transform );
		}
		
		// VelocityChange ignores the toy's mass, so every toy gets the same speed change.
		if ( other.gameObject.tag == "TOY" && !_ForceList.Contains( other.transform ) ){
			Vector3 f = (_transform.forward+_transform.up)*3.5f;
			Vector3 t = _transform.right*10f;
			Rigidbody rb = other.gameObject.GetComponent<Rigidbody>();
			rb.AddForce( f, ForceMode.VelocityChange );

			_Sound.PlayEffect(0,js5SndMap.EffectMap.SE00_step  );

			_ForceList.Add( other.transform );
		}

	}
 
	void OnTriggerExit(Collider other)
	{
		if ( !_Enable ){
			return;
		}
	}

	void OnCollisionEnter(Collision collision) 
	{
		if ( !_Enable ){
			return;
		}
	}

	void OnCollisionStay(Collision collision) 
	{
		if ( !_Enable ){
			return;
		}
	}

	void OnCollisionExit(Collision collision) 
	{
		if ( !_Enable ){
			return;
		}
	}
	
}
