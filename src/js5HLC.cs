using UnityEngine;
using System.Collections;

/// <summary>
/// Turns the "head" bone toward a target every _FollowSpeed seconds until the target is cleared,
/// then eases the head back.
/// </summary>
public class js5HLC : MonoBehaviour
{
    js5Root _root;

	[SerializeField] private Transform _TargetTransform;
	[SerializeField] private bool _HLC;
	[SerializeField] private float _LookSpeed;
	[SerializeField] private float _BackSpeed;
	[SerializeField] private bool _EndLookAt;

	private float _FollowSpeed;
	private bool _RunningCo = false;
	private System.Collections.IEnumerator _ieLookAtTarget;

	/// <summary>
	/// ターゲットGameObject設定
	/// </summary>
	/// <param name="targetGO"></param>
	/// <param name="delay"></param>
	public void SetTarget(UnityEngine.GameObject targetGO = null, float delay = 0f, float followSpeed = 0.1f)
	{
		// A target is only taken while LiveStatValue is awake; a null target or any other state clears
		// the target instead.
		if(targetGO != null && _root._Live.LiveStatValue == js5LiveMgr.LiveStat.awake /*生きてる*/)
		{
			_FollowSpeed = followSpeed;
			SetTargetTransform(targetGO.transform, delay, followSpeed);
		}
		else
		{
			// A null target does not stop the coroutine; the loop sees the null on its next pass
			// and runs the return-to-rest branch.
			SetTargetTransform(null, delay);
		}
	}

	/// <summary>
	/// ターゲットTransform設定
	/// </summary>
	/// <param name="targetTr"></param>
	/// <param name="delay"></param>
	private void SetTargetTransform(UnityEngine.Transform targetTr, float delay = 0f , float followSpeed = 0.1f)
	{
		_TargetTransform = targetTr;

		if(_TargetTransform != null){
			// Only one look coroutine runs at a time; a new target replaces the old one so two
			// loops never drive the head together.
			if(_RunningCo && _ieLookAtTarget != null){
				StopCoroutine (_ieLookAtTarget);
			}
			_FollowSpeed = followSpeed;
			_ieLookAtTarget = czLookatTarget (delay);
			StartCoroutine (_ieLookAtTarget);
			_RunningCo = true;
		}
	}

	/// <summary>
	/// ターゲットを追いかける
	/// </summary>
	/// <param name="delay"></param>
	/// <returns></returns>
	private System.Collections.IEnumerator czLookatTarget (float delay)
	{
		yield return new WaitForSeconds (delay);

		// The target is re-read on every pass, so a new SetTarget call or a null redirects or ends
		// the loop without a restart.
		while(_TargetTransform != null){
			_HLC = true;

			_root._BC.RotateBoneWorld("head", _TargetTransform.gameObject, _LookSpeed, "neck", true);
			yield return new WaitForSeconds (_FollowSpeed);
		}
		// Runs once after the target becomes null, handing the head back at _BackSpeed.
		_HLC = false;
		_root._BC.ReturnToRotation ("head", _BackSpeed, "neck");
		_RunningCo = false;
	}

    void Start ()
    {
        _root = GetComponent<js5Root>();
	}

}
