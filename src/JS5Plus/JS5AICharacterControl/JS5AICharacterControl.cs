/*
 * Drives a JS5ThirdPersonCharacter from a NavMeshAgent. A target handed in through SetTarget
 * becomes an agent destination once. Each frame, the agent's desired velocity is then fed to the
 * character's Move until the remaining path falls within the stopping distance. The agent moves
 * the transform but not its rotation. The _Warking flag gates all of this: WorkingAI(false) clears
 * the path and zeroes movement, and IsArrived lets callers poll for the end of a walk.
 */
using UnityEngine;
using UnityEngine.AI;
using JS5Plus.JS5AICharacterControl;

namespace JS5Plus.JS5AICharacterControl
{
  [RequireComponent(typeof(NavMeshAgent))]
  [RequireComponent(typeof(JS5ThirdPersonCharacter))]
  public class JS5AICharacterControl : MonoBehaviour
  {
    public Transform target;
    public float _RemainTargetDistance;
    public GameObject _NavMaker;
    public bool _Warking = true;
    public NavMeshAgent agent { get; private set; }
    public JS5ThirdPersonCharacter character { get; private set; }

    private void Start()
    {
      agent = GetComponentInChildren<NavMeshAgent>();
      character = GetComponent<JS5ThirdPersonCharacter>();
      agent.updateRotation = false;
      agent.updatePosition = true;
    }

    private void Update()
    {
      if (!_Warking) return;
      if (target != null)
      {
        agent.SetDestination(target.position);
        // Clearing target makes each SetTarget a one-shot destination, so later moves of that
        // transform are not followed.
        target = null;
      }
      _RemainTargetDistance = agent.remainingDistance;

      if (agent.remainingDistance > agent.stoppingDistance)
      {
        character.Move(agent.desiredVelocity);
      }
      else
      {
        character.Move(Vector3.zero);
      }
      //位置に合わせてNavMakerを移動する
      //for debug用
      if (_NavMaker) _NavMaker.transform.position = agent.transform.position;
    }

    /// <summary>
    /// ここからJS5用
    /// </summary>
    /// <param name="sw"></param>
    public void WorkingAI(bool sw)
    {
      if (sw && !_Warking)
      {
        _Warking = true;
      }
      else if (!sw && _Warking)
      {
        _Warking = false;
        AgentStop();
        target = null;
      }
    }
    public bool CanWalking()
    {
      return _Warking;
    }
    public void AgentStop()
    {
      target = null;
      //reset経路探索
      if (agent.enabled)
      {
        agent.ResetPath();
      }
      if (character)
      {
        character.Move(Vector3.zero);
      }
    }
    public float ForwardAmount
    {
      get
      {
        return character.FowardAmount;
      }
    }
    public bool IsGrounded
    {
      get
      {
        return character.IsGrounded;
      }
      set
      {
        character.IsGrounded = value;
      }
    }
    public bool IsArrived()
    {
      // A target not yet taken up by Update means the walk has not begun, while a disabled agent
      // has no path and counts as arrived.
      if (target != null) return false;
      if (!agent.enabled) return true;
      // Waiting for a pending path keeps a stale remainingDistance from reporting arrival too
      // early.
      if (agent.pathPending) return false;
      if (agent.remainingDistance > agent.stoppingDistance) return false;

      return true;
    }
    public void SetAgentSpeed(float speed)
    {
      // Speed is held between 0.5 and 1.2, so 2.0 becomes 1.2 and 0.1 becomes 0.5; nothing is set
      // while the agent is disabled.
      if (agent.enabled) agent.speed = Mathf.Clamp(speed, 0.5f, 1.2f);
    }
    public void SetStoppingDistance(float distance)
    {
      if (agent.enabled) agent.stoppingDistance = distance;
    }
    public void SetTarget(Transform target)
    {
      this.target = target;
    }
  }
}
