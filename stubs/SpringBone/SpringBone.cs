// Stand-in for the SpringBone script (not the real asset): the settings the game sets, no simulation.
using UnityEngine;

public class SpringBone : MonoBehaviour
{
	public bool _Enabled = true;
	public float stiffnessForce = 0.01f;
}
