/*
 * Turns a character in place to face a target. SetTurnLookAt stores the flat direction and signed
 * angle to the target and switches the animation to the moving state. It also points the head at
 * the target, or passes the target to _HLC when one is given. Update then rotates the body toward
 * that direction each frame while the moving state is current, feeding Forward and Turn to the
 * Animator. Once within 1 degree, Update clears the turn amount and releases the head, which
 * IsTurnEnd reports.
 */
using UnityEngine;

public class js5SpotTurn : MonoBehaviour
{
    js5Root _root;

    [SerializeField]
    float _TargetTurnAmount = 0f;
    Vector3 _targetVector;


    GameObject _TargetGameObject;
    GameObject _OriginalHLC;

    float _PassedTime;
    float _NextStepTime;
	// Use this for initialization
	void Start ()
    {
        _root = GetComponent<js5Root>();
	}

    public void SetTurnLookAt( Transform target, GameObject originalHLC = null )
    {
        float timetoget = 0.23f;
        _root._Anim.MakeTransition( "rig|Moving", 0,null );

        _targetVector = (target.position - _root._transform.position);
        _targetVector.y = 0f;
        // Normalised only when longer than 1, because only the direction matters to RotateTowards
        // and Angle.
        if(_targetVector.magnitude > 1f) {
            _targetVector.Normalize();
        }
        Vector3 localDelta = base.transform.InverseTransformDirection(_targetVector);
        localDelta = Vector3.ProjectOnPlane(localDelta, Vector3.up);

        // Signed angle in radians, positive to the right, so a target straight to the right gives
        // about 1.57. A value of 0 also marks the turn as done, which a target at the same spot
        // causes at once.
        _TargetTurnAmount = Mathf.Atan2(localDelta.x,localDelta.z);

        _TargetGameObject = target.gameObject;
        _OriginalHLC = originalHLC;
        if( _OriginalHLC == null ) {
            _root._BC.RotateBoneWorld( "head" , _TargetGameObject, timetoget, "hips", true );
        } else {
            _root._HLC.SetTarget( _OriginalHLC, 0f, 0f );
        }
        _NextStepTime = Time.time + 0.25f;
    }

    public bool IsTurnEnd()
    {
        if( _TargetTurnAmount == 0f) { return true; }
        return false;
    }

    void Update()
    {
        if(_TargetTurnAmount != 0f) {
            //-------------
            // もう十分回ったか確認
            if(Vector3.Angle( _root._transform.forward, _targetVector) < 1f) {
                _TargetTurnAmount = 0f;
                _PassedTime = 0f;
                if( _OriginalHLC == null ) {
                    _root._BC.ReturnToRotation( "head", 0.1f, "hips" );
                } else {
                    _root._HLC.SetTarget( _OriginalHLC, 0f, 0.1f );
                }
            } else {
                //現在のステートの名前がrig|Movingでない場合は、何もしない（回らない）
                if (_root._Anim.GetCurrentStateName() != "rig|Moving") { return; }

                _root._Animator.SetFloat("Forward",0.01f,0.1f,Time.deltaTime);
                _root._Animator.SetFloat("Turn",_TargetTurnAmount, 0.1f, Time.deltaTime);

                //-------------
                // ここで_targetVecの方向にgameObjectを回転させる
                float stepDelta = 3f * Time.deltaTime;
                Vector3 lookTarget = Vector3.RotateTowards(_root._transform.forward, _targetVector, stepDelta, 0f);
                _root._transform.localRotation = Quaternion.LookRotation(lookTarget);
                _PassedTime += Time.deltaTime;
                if( _OriginalHLC == null ) {
                    _root._BC.RotateBoneWorld( "head", _TargetGameObject, 0.00f, "hips", true );
                }
            }
        }
    }
}
