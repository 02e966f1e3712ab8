/*
 * Switches hair strands between spring-bone physics and FinalIK CCD solvers pulled toward target
 * objects. Turning IK on for the back or front group turns off that group's springs and sets its
 * solver weight to 1; Update then copies the targets' positions into the solvers every frame.
 * Start puts both groups in spring mode and records the root stiffness values so the root-spring
 * methods can zero and restore them.
 */
using UnityEngine;
using RootMotion.FinalIK;

/// <summary>
/// 毛先制御クラス
/// :FinalIKコントロール
/// :バネボーンコントロール
/// </summary>
public class js5HairControl : MonoBehaviour
{
	js5Root _root;
	[SerializeField] CCDIK		_BackHairIK_L;
	[SerializeField] CCDIK		_BackHairIK_R;
	[SerializeField] CCDIK		_FrontHairIK;
	[SerializeField] SpringBone[]	_BackHairSpring;
	[SerializeField] SpringBone[]	_FrontHairSpring;
	[SerializeField] GameObject		_TargetGO0;
	[SerializeField] GameObject		_TargetGO1;
	[SerializeField] GameObject		_TargetGO2;
	bool _IsBackHairIK = false;
	bool _IsFrontHairIK = false;

	float _BackRootSpringL;
	float _BackRootSpringR;
	float _FrontRootSpring;
    void Start ()
	{
        _root = GetComponent<js5Root>();
		SetBackHairIKTarget(null, null, false, true);
		SetFronthairIKTarget(null, false, true);
        // Entries 0 and 4 are used as the left and right back-hair roots, so the array needs at
        // least five springs.
        _BackRootSpringL = _BackHairSpring[0].stiffnessForce;
        _BackRootSpringR = _BackHairSpring[4].stiffnessForce;
		_FrontRootSpring = _FrontHairSpring[0].stiffnessForce;
	}

	/// <summary>
	/// バネボーン：後ろ毛先根元揺らし制御
	/// </summary>
	/// <param name="sw"></param>
	public void SetBackHairRootSpring(bool sw)
	{
		SpringBone hairSpriL = _BackHairSpring[0];
		SpringBone hairSpriR = _BackHairSpring[4];

		// True zeroes the root stiffness; false restores the value read in Start.
		hairSpriL.stiffnessForce = sw ? 0 : _BackRootSpringL;
		hairSpriR.stiffnessForce = sw ? 0 : _BackRootSpringR;
    }
	public void SetFrontHairRootSpring(bool sw)
	{
		SpringBone hairSpri = _FrontHairSpring[0];

		hairSpri.stiffnessForce = sw ? 0 : _FrontRootSpring;
	}

	/// <summary>
	/// バネボーン：制御切替
	/// </summary>
	/// <param name="sw"></param>
	public void EnableBackHairSpring(bool sw)
	{
		for(int i = 0; i < _BackHairSpring.Length; i++)
		{
			_BackHairSpring[i]._Enabled = sw;
		}
	}
	public void EnableFrontHairSpring(bool sw)
	{
		for(int i = 0; i < _FrontHairSpring.Length; i++)
		{
			_FrontHairSpring[i]._Enabled = sw;
		}
	}

	/// <summary>
	/// バネボーン：ターゲット設定
	/// </summary>
	/// <param name="target"></param>
	/// <param name="sw"></param>
	public void SetBackHairIKTarget(GameObject targetLeft, GameObject targetRight, bool sw = true, bool fixTransform = false)
	{
		// Springs and IK are exclusive: the group's springs run exactly when IK is off.
		EnableBackHairSpring(!sw);
		_BackHairIK_L.fixTransforms = fixTransform;
		_BackHairIK_R.fixTransforms = fixTransform;
		// Weight 1 makes the solver follow its target fully; 0 leaves the bones to the springs.
		_BackHairIK_L.GetIKSolver().IKPositionWeight = sw ? 1 : 0;
		_BackHairIK_R.GetIKSolver().IKPositionWeight = sw ? 1 : 0;

		_TargetGO0 = targetLeft;
		_TargetGO1 = targetRight;
		_IsBackHairIK = sw;
	}
	public void SetFronthairIKTarget(GameObject target, bool sw, bool fixTransform)
	{
		EnableFrontHairSpring(!sw);
		_FrontHairIK.fixTransforms = fixTransform;
		_FrontHairIK.GetIKSolver().IKPositionWeight = sw ? 1 : 0;

		_TargetGO2 = target;
		_IsFrontHairIK = sw;
	}

    // Update is called once per frame
	void Update ()
	{
		// While a group's IK flag is set its targets must be non-null, because their positions are
		// read every frame.
		if(_IsBackHairIK)
		{
			_BackHairIK_L.GetIKSolver().IKPosition = _TargetGO0.transform.position;
			_BackHairIK_R.GetIKSolver().IKPosition = _TargetGO1.transform.position;
		}
		if(_IsFrontHairIK)
		{
			_FrontHairIK.GetIKSolver().IKPosition = _TargetGO2.transform.position;
		}
	}

    public GameObject _TestTarget;
}
