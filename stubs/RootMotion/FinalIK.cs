// Stand-in for RootMotion.FinalIK's CCDIK (not the real asset): the settings the game sets, no solving.
using UnityEngine;

namespace RootMotion.FinalIK
{
	public abstract class SolverManager : MonoBehaviour
	{
		public bool fixTransforms = true;
	}

	public abstract class IK : SolverManager
	{
		public abstract IKSolver GetIKSolver();
	}

	public class CCDIK : IK
	{
		public IKSolverCCD solver = new IKSolverCCD();
		public override IKSolver GetIKSolver() { return solver; }
	}

	[System.Serializable]
	public abstract class IKSolver
	{
		public Vector3 IKPosition;
		public float IKPositionWeight = 1f;
	}

	[System.Serializable]
	public class IKSolverCCD : IKSolver {}
}
