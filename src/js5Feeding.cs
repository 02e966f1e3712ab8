/*
 * Runs a feeding interaction driven by the F key. A pie menu picks a food and a count, and the
 * chosen food is spawned and held at the hang target while the right hand reaches for it. A second
 * press drops one item, or ten. CommandBranch moves the shared _Step from None to Picking to
 * Release and back. Update keeps the held item pinned during Picking, and cxCreateFoods finishes
 * the ten-item case over several frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*////////////////////////////////////////////////////////////////////////////
js5Feeding.cs

ごはんシステム
////////////////////////////////////////////////////////////////////////////*/
public class js5Feeding : MonoBehaviour 
{
	
	/// <summary>
	/// Each value matches a branch in UpdateMenuImage; all leaves every menu slot visible.
	/// </summary>
	public enum MenuType {
		foodOnly,
		foodDDNP,
		foodKonpeito,
		all
	};
	private js5World 			_World;
	private js5Player 			_Player;

	private js5PlayerInput		_Input;

	[SerializeField]private js5HUDPanel	    _HUDPanel;
	[SerializeField]private js5HangTargetMover	_HangTarget;
	[SerializeField]private HandScript		_Hand;
	[SerializeField]private Transform		_FoodFolder;
	[SerializeField]private Sprite[]		_MenuImage;
	[SerializeField]private GameObject[]	_Foods;
	[SerializeField]private string[]		_FoodNames;

	/// <summary>
	/// Sprites actually handed to the pie menu; slots set to null here are the entries hidden for
	/// the current MenuType.
	/// </summary>
	private Sprite[]		_MenuImageCopy;
	
	private bool			_PieMenuOpen			= false;
	private TakeStep		_Step					= TakeStep.None;
	private int				_SelectedIdx			= 0;
	private int				_SelectedFoodNo			= 0;
	private int				_SelectedFoodCnt		= 0;
	/// <summary>
	/// Ten slots because the largest batch is ten. Slot 0 is the item held during Picking, and
	/// every slot is set back to null once its item is released.
	/// </summary>
	private GameObject[]	_NewFoods				= new GameObject[10];
	private Rigidbody[]		_Rigidbodys				= new Rigidbody[10];

	void Start () {
		_World 			= GameObject.Find("GameWorld").GetComponent<js5World>() ;
		_Player			= GetComponent<js5Player>();

		_Input      = GameObject.Find("GameWorld").GetComponent<js5PlayerInput>();
		_Input.AddKeyDownMap(KeyCode.F, CommandBranch, "" );

		// Allocated before UpdateMenuImage runs, since that method copies into this array.
		_MenuImageCopy = new Sprite[_MenuImage.Length];
		UpdateMenuImage(MenuType.foodKonpeito);
		
	}

	/// <summary>
	/// Rebuilds the copy from the full set on each call, so slots hidden earlier come back. Slots 2
	/// and 4 are the food-1 entries and 6 and 8 the food-2 entries, matching CommandBranch.
	/// foodOnly hides both pairs, foodDDNP hides 2 and 4, and foodKonpeito hides 6 and 8. The
	/// source array needs at least nine sprites.
	/// </summary>
	public void UpdateMenuImage(MenuType type)
	{
		_MenuImage.CopyTo( _MenuImageCopy, 0 );

		if ( type == MenuType.foodOnly ){
			_MenuImageCopy[2] = null;
			_MenuImageCopy[4] = null;
			_MenuImageCopy[6] = null;
			_MenuImageCopy[8] = null;
		}

		if ( type == MenuType.foodDDNP ){
			_MenuImageCopy[2] = null;
			_MenuImageCopy[4] = null;
		}

		if ( type == MenuType.foodKonpeito ){
			_MenuImageCopy[6] = null;
			_MenuImageCopy[8] = null;
		}
	}

	void CommandBranch( js5PlayerInput.KeyType type, KeyCode key, js5PlayerInput input )
	{
		Vector3 offsetPos = Vector3.zero;

		// The menu can open or close only while idle; in Picking or Release the F key drives the
		// hand instead.
		if ( _Step == TakeStep.None ){

			if ( !_PieMenuOpen ){
				//パイメニュー表示
				if ( type == js5PlayerInput.KeyType.down && key == KeyCode.F ){

					_HUDPanel.OpenPieMenu2( _MenuImageCopy, input );
					_PieMenuOpen = true;
					// Claims F as the primary key until the interaction ends; the cancel path and
					// both finishing paths call UnsetPrimaryKeyCode.
					_Input.SetPrimaryKeyCode( KeyCode.F );

					return;
				}
			}else{
				//閉じる
				if ( type == js5PlayerInput.KeyType.up && key == KeyCode.F ){
					_SelectedIdx 	    = _HUDPanel.ClosePieMenu2(input);
					_PieMenuOpen 		=  false;

					// These defaults hold for any index not matched below: food 0, a single item,
					// and no world counter change.
					_SelectedFoodNo 	=  0;
					_SelectedFoodCnt 	=  1;

					//ごはんやめる
					if ( _SelectedIdx == 0 ){
						_Input.UnsetPrimaryKeyCode( KeyCode.F );
						return;
					}

					//オフィスわんにゃん
					if ( _SelectedIdx == 1 || _SelectedIdx == 5 ){
						_SelectedFoodNo 	 = 0;
						_World.GR_GivenFoods++;

						if ( _SelectedIdx == 5 ){
							_SelectedFoodCnt 	 = 10;
							_World.GR_GivenFoods = _World.GR_GivenFoods + 9;
						}
					}

					//こんぺいとう
					if ( _SelectedIdx == 2 || _SelectedIdx == 4 ){
						_SelectedFoodNo 	 = 1;
						_World.GR_GivenKonpeito++;

						if ( _SelectedIdx == 4 ){
							_SelectedFoodCnt 	 = 10;
							_World.GR_GivenKonpeito = _World.GR_GivenKonpeito + 9;
						}
					}

					//ドデカい肉
					if ( _SelectedIdx == 8 || _SelectedIdx == 6 ){
						_SelectedFoodNo 	 = 2;
						_World.GR_GivenDDNP++;

						if ( _SelectedIdx == 6 ){
							_SelectedFoodCnt 	 = 10;
							_World.GR_GivenDDNP = _World.GR_GivenDDNP + 9;
						}
					}

					_Step = TakeStep.Picking;

					//食べ物生成
					offsetPos = _HangTarget.GetTargetVector(Vector3.up) * .1f;
					_NewFoods[0] = Instantiate( _Foods[_SelectedFoodNo], _HangTarget.GetTargetPosition() - offsetPos, _HangTarget.transform.rotation );
					_NewFoods[0].transform.parent = _FoodFolder;
					_NewFoods[0].GetComponent<js5ObjectPositioner>().PlayerKeeping = true;

					_Rigidbodys[0]			= _NewFoods[0].GetComponent<Rigidbody>();
					_Rigidbodys[0].isKinematic	= true;

					//手を伸ばす
					_HangTarget.SetMovingPoint( null, null );
					_Hand.SetRightHandMoveTarget( _HangTarget.gameObject );
					_Hand.SetRightHandPose( HandScript.RHandPose.pick );
					_Hand.SetRightHandState( HandScript.HandState.movetarget, 0.0f );

					return;
				}
			}
		}
	
		if ( _Step == TakeStep.Picking ){
			if ( type == js5PlayerInput.KeyType.down && key == KeyCode.F ){
				
				_Step = TakeStep.Release;

				// A single item is released at once, and the key-up in Release then ends the turn.
				// Batches hand off to cxCreateFoods, which ends the turn itself, so the Release
				// key-up does nothing for them.
				if ( _SelectedFoodCnt == 1 ){
					for ( int i = 0 ; i < _SelectedFoodCnt ; i++ ){
						// Pushes the item 0.1 along its forward axis, rotated by i*36 degrees
						// around up; for i=0 there is no rotation.
						_NewFoods[i].transform.position = _NewFoods[i].transform.position + Quaternion.AngleAxis(i*36f,Vector3.up) * (_NewFoods[i].transform.forward*.1f);
						_NewFoods[i].GetComponent<js5ObjectPositioner>().PlayerKeeping = false;
						_Rigidbodys[i].isKinematic	= false;
						_NewFoods[i] = null;
						_Rigidbodys[i] = null;
					}
					_Hand.SetRightHandPose( HandScript.RHandPose.release );
				}else{
					StartCoroutine( cxCreateFoods() );
				}
			}
			return;
		}
		
		if ( _Step == TakeStep.Release ){
			if ( type == js5PlayerInput.KeyType.up && key == KeyCode.F ){
				if ( _SelectedFoodCnt == 1 ){
					_Step = TakeStep.None;
					_Hand.SetRightHandState( HandScript.HandState.home, 0.0f );
					_Input.UnsetPrimaryKeyCode( KeyCode.F );
				}
			}
			return;
		}
	}

	/// <summary>
	/// Spawns slots 1 to count-1 one per frame at the held item's spot, then releases all of them
	/// in order, one per frame. With ten items the 36-degree steps cover 0 to 324 degrees,
	/// spreading them in a ring. After a 0.1 s wait it returns to None and frees the hand and the F
	/// key.
	/// </summary>
	IEnumerator cxCreateFoods()
	{
		Vector3 offsetPos = _HangTarget.GetTargetVector(Vector3.up) * .1f;
		for ( int i = 1 ; i < _SelectedFoodCnt ; i++ ){
			_NewFoods[i] = Instantiate( _Foods[_SelectedFoodNo], _HangTarget.GetTargetPosition() - offsetPos, _HangTarget.transform.rotation );
			_NewFoods[i].transform.parent = _FoodFolder;
			_NewFoods[i].GetComponent<js5ObjectPositioner>().PlayerKeeping = true;
			
			_Rigidbodys[i]			= _NewFoods[i].GetComponent<Rigidbody>();
			_Rigidbodys[i].isKinematic	= true;
			yield return null;
		}

		_Hand.SetRightHandPose( HandScript.RHandPose.release );

		for ( int i = 0 ; i < _SelectedFoodCnt ; i++ ){
			_NewFoods[i].transform.position = _NewFoods[i].transform.position + Quaternion.AngleAxis(i*36f,Vector3.up) * (_NewFoods[i].transform.forward*.1f);
			_NewFoods[i].GetComponent<js5ObjectPositioner>().PlayerKeeping = false;
			_Rigidbodys[i].isKinematic	= false;
			_NewFoods[i] = null;
			_Rigidbodys[i] = null;
			yield return null;
		}

		yield return new WaitForSeconds(.1f);

		_Step = TakeStep.None;
		_Hand.SetRightHandState( HandScript.HandState.home, 0.0f );
		_Input.UnsetPrimaryKeyCode( KeyCode.F );
	}

	void Update () {

		Vector3 offsetPos = Vector3.zero;
		//食べ物生成
		if ( _Step == TakeStep.Picking ){
			offsetPos = _HangTarget.GetTargetVector(Vector3.up) * .1f;
			_NewFoods[0].transform.position = _HangTarget.GetTargetPosition() - offsetPos;
			_NewFoods[0].transform.rotation = _HangTarget.transform.rotation;

		}
	}

	private enum TakeStep
	{
		None,
		Picking,
		Release
	}

}
