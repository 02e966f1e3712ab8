/*
 * Tracks ground contact for the ragdoll ghost and passes it to js5Ghost every frame. Trigger
 * enters and exits on ground-like colliders are counted, and equal counts mean airborne. The same
 * triggers report water entry and exit to the live state, and add or remove nearby players in the
 * think lists by layer.
 */
using UnityEngine;
using UnityEngine.Networking;

/*////////////////////////////////////////////////////////////////////////////
js5GhostClient.cs

ゴースト（Ragdoll）側接地判定（js5Ghost.csの処理クライアント）

	_TrgEnter == _TrgExit のときは空中
////////////////////////////////////////////////////////////////////////////*/
public class js5GhostClient : MonoBehaviour
{
	/// <summary>
	/// Counts only grow. One ground enter then exit gives 1 and 1, which is airborne; two
	/// overlapping grounds and one exit give 2 and 1, still grounded.
	/// </summary>
	[SerializeField]int			_TrgEnter;
	[SerializeField]int			_TrgStay;
	[SerializeField]int			_TrgExit;

	js5Root						_root;

	[SerializeField]bool		_CheckVelocity;
	[SerializeField]float		_VelocityThreshold = 0.001f;
	[SerializeField]float		_OnGroundTimerCheck = 1.0f;
	[SerializeField]float		_OnGoundTimeout = 3.0f;

	void Start () 
	{
		_root = transform.root.GetComponent<js5Root>();
	}

	void Update () 
	{
		_root._Ghost.HipSleeping = _root._Ghostbone.GetBone("hips").rigidbody.IsSleeping();

			// OnGroundTimePassed resets to 0 while airborne and otherwise accumulates, feeding
			// js5Ghost's auto-recover threshold.
			if ( _TrgEnter == _TrgExit ){
				_root._Ghost.OnGround = false;
				_root._Ghost.OnGroundTimePassed = 0.0f;
			}else{
				_root._Ghost.OnGround = true;
				_root._Ghost.OnGroundTimePassed += Time.deltaTime;
			}
	}

	void OnTriggerStay(Collider other)
	{
		if ( other.gameObject.tag == "GROUND" ){
			_TrgStay++;
		}
	}

	/// <summary>
	/// GROUND, WATER and SOLID all count as ground contact; WATER and SOLID also play a sound.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		if ( other.gameObject.tag == "GROUND" ){
			_TrgEnter++;
		}else
		if ( other.gameObject.tag == "WATER" ){
			_root._Live.AreaIn("BENKI");
			_TrgEnter++;
			_root._Sound.PlayEffect(0,js5SndMap.EffectMap.SE35_mizuHane02);
		}else
		if ( other.gameObject.tag == "SOLID" ){
			_TrgEnter++;
			_root._Sound.PlayEffect(0,js5SndMap.EffectMap.SE30_軽くとんっ);
		}else
		if ( other.gameObject.tag == "Player" ){
			// Layers 10, 16 and 17 each feed a different think list; exit removes the object from
			// the same list.
			if ( other.gameObject.layer == 10 ){
				//ハンティング用
				_root._Think.DataListNingen( other.transform.root.gameObject, true );
			}else
			if ( other.gameObject.layer == 16 ){
				//人間がプレイヤーに接近したときの判定（狭い）
				_root._Think.DataListNingenSensor( other.transform.root.gameObject, true );
			}else
			if ( other.gameObject.layer == 17 ){
				//人間がプレイヤーに接近したときの判定（広い）
				_root._Think.DataListNingenSensorWide( other.transform.root.gameObject, true );
			}
		}
	}
 
	void OnTriggerExit(Collider other)
	{
		// Exit counting covers the same tags as enter, so the two counts stay comparable.
		if ( other.gameObject.tag == "GROUND" || other.gameObject.tag == "SOLID"  ){
			_TrgExit++;
			_TrgStay = 0;
		}else
		if ( other.gameObject.tag == "WATER" ){
			_root._Live.AreaOut("BENKI");
			_TrgExit++;
			_TrgStay = 0;
		}else
		if ( other.gameObject.tag == "Player" ){
			if ( other.gameObject.layer == 10 ){
				//ハンティング用
				_root._Think.DataListNingen(  other.transform.root.gameObject, false );
			}else
			if ( other.gameObject.layer == 16 ){
				//人間がプレイヤーに接近したときの判定（狭い）
				_root._Think.DataListNingenSensor( other.transform.root.gameObject, false );
			}else
			if ( other.gameObject.layer == 17 ){
				//人間がプレイヤーに接近したときの判定（広い）
				_root._Think.DataListNingenSensorWide( other.transform.root.gameObject, false );
			}
		}
	}	

}
