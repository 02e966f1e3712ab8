// Stand-in for UnityEngine.AI.NavMeshAgent and NavMeshObstacle (not the real engine): a straight path to the destination,
// walked once a frame, which ends where it would leave the tops of the static colliders (the NavMesh).
using System;
using System.Linq;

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
            // Snapped down to the (flat) NavMesh the agent walks on, and ended where the straight path would leave it.
            Vector3 pos = transform.position, to = new Vector3(target.x - pos.x, 0f, target.z - pos.z);
            float len = to.magnitude;
            _destination = pos + to;
            Collider[] mesh = EngineLoop.Components<Collider>().Where(c => c.enabled && !c.isTrigger && c.attachedRigidbody == null).ToArray();
            if (OnMesh(mesh, pos))
                for (float d = 0f; d < len; d += 0.05f)
                    if (!OnMesh(mesh, pos + to * Mathf.Min(1f, (d + 0.05f) / len))) { _destination = pos + to * (d / len); break; }
            hasPath = true;
            return true;
        }

        // The NavMesh: over the top of a static solid collider, within 0.3 m of the agent's height.
        static bool OnMesh(Collider[] mesh, Vector3 p)
        {
            return mesh.Any(c => c.bounds is Bounds b && p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z && Mathf.Abs(b.max.y - p.y) <= 0.3f);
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
