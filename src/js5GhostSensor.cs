/*
 * Forwards the ghost's collisions with GROUND-tagged objects, or with anything whose root is
 * tagged JISSOU, to the character's sensor, which js5Ghost.Start assigns.
 */
using UnityEngine;

//純粋にレイヤー間の判定をしにくいのので、中継している

/*////////////////////////////////////////////////////////////////////////////
js5GhostSensor.cs
////////////////////////////////////////////////////////////////////////////*/
public class js5GhostSensor : MonoBehaviour 
{
	public JS5Sensor	    _PersonaSensor;

    void Start()
    {
        
    }

    void OnCollisionEnter(Collision collision) 
    {
		if ( collision.gameObject.tag == "GROUND" ){
			_PersonaSensor.OnGhostCollisionEnter(collision);
		}
		// The two checks are separate, so a hit matching both is forwarded twice.
		if ( collision.transform.root.tag == "JISSOU" ){
			_PersonaSensor.OnGhostCollisionEnter(collision);
		}
        
    }

    void OnCollisionStay(Collision collision) 
    {
    }

    void OnCollisionExit(Collision collision) 
    {

    }  
}
