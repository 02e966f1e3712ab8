// Stand-in for UnityEngine.AI.NavMeshAgent and NavMeshObstacle (not the real engine): a straight path to the destination,
// walked once a frame; everywhere counts as on the NavMesh.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        [NonSerialized] Vector3 _destination;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        [field: NonSerialized] public bool hasPath { get; private set; }
        [field: NonSerialized] public Vector3 velocity { get; set; }
        public bool pathPending => false;

        // The distance left along the path; 0 without one.
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, _destination) : 0f;
        // Toward the destination at speed; zero without a path or once within stoppingDistance.
        public Vector3 desiredVelocity
        {
            get
            {
                Vector3 to = _destination - transform.position;
                return hasPath && !isStopped && to.magnitude > Mathf.Max(stoppingDistance, 1e-4f) ? to.normalized * speed : Vector3.zero;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            _destination = new Vector3(target.x, transform.position.y, target.z);	// snapped down to the (flat) NavMesh the agent walks on
            hasPath = true;
            return true;
        }

        public void ResetPath() { hasPath = false; velocity = Vector3.zero; }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        // Walks toward the destination at speed until within stoppingDistance of it (the last step ends inside, as the
        // real agent's braking does), and turns toward the walk.
        internal override void EngineUpdate()
        {
            Vector3 pos = transform.position, to = _destination - pos;
            float dist = to.magnitude, step = hasPath && !isStopped && dist > stoppingDistance ? Mathf.Min(speed * Time.deltaTime, dist) : 0f;
            if (step <= 0f) { velocity = Vector3.zero; return; }
            Vector3 move = to / dist * step;
            velocity = move / Time.deltaTime;
            if (updatePosition) transform.position = pos + move;
            if (updateRotation && new Vector3(move.x, 0f, move.z).sqrMagnitude > 1e-10f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(new Vector3(move.x, 0f, move.z)), angularSpeed * Time.deltaTime);
        }
    }

    public class NavMeshObstacle : Behaviour
    {
    }
}
