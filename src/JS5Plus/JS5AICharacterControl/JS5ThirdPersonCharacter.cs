using UnityEngine;

namespace JS5Plus.JS5AICharacterControl
{
  /// <summary>
  /// Body of the walking creature: Move turns it toward the move direction and feeds the
  /// Animator's Forward and Turn; the NavMeshAgent moves the position.
  /// </summary>
  public class JS5ThirdPersonCharacter : MonoBehaviour
  {
    [SerializeField] float _TurnDegPerSec = 360f;
    [SerializeField] float _FowardAmount;
    [SerializeField] bool _IsGrounded = true;
    Animator _Animator;

    public float FowardAmount
    {
      get { return _FowardAmount; }
    }
    public bool IsGrounded
    {
      get { return _IsGrounded; }
      set { _IsGrounded = value; }
    }

    private void Awake()
    {
      _Animator = GetComponent<Animator>();
    }

    /// <summary>
    /// velocity is in world space; its flat part counts, and 1 m/s or more is full forward.
    /// </summary>
    public void Move(Vector3 velocity)
    {
      velocity.y = 0f;
      float turn = 0f;
      _FowardAmount = 0f;
      if (velocity.sqrMagnitude > 0.0001f)
      {
        Vector3 local = transform.InverseTransformDirection(velocity);
        // Signed angle to the move in radians, right positive.
        turn = Mathf.Atan2(local.x, local.z);
        _FowardAmount = Mathf.Clamp01(local.z);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(velocity), _TurnDegPerSec * Time.deltaTime);
      }
      _Animator.SetFloat("Forward", _FowardAmount, 0.1f, Time.deltaTime);
      _Animator.SetFloat("Turn", turn, 0.1f, Time.deltaTime);
    }
  }
}
