// Stand-in for UnityEngine.Rigidbody and ForceMode (not the real engine): velocity, forces and sleep; Physics' step moves it.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        internal const float SleepTime = 0.4f;   // seconds at rest before the body sleeps

        [NonSerialized] internal Vector3 _velocity, _angularVelocity, _stepVelocity;   // _stepVelocity: at the end of the last step
        [NonSerialized] internal bool _movePos, _moveRot;
        [NonSerialized] internal Vector3 _movePosition, _contactVelocity, _moved;
        [NonSerialized] internal Quaternion _moveRotation;
        [NonSerialized] internal float _restTime;

        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;

        public Vector3 velocity { get => _velocity; set { _velocity = value; WakeUp(); } }
        public Vector3 angularVelocity { get => _angularVelocity; set { _angularVelocity = value; WakeUp(); } }

        // Force and Acceleration act over one physics step; Force and Impulse are divided by the mass.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (!isKinematic) velocity += Change(force, mode); }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { if (!isKinematic) angularVelocity += Change(torque, mode); }

        Vector3 Change(Vector3 v, ForceMode mode)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) v /= mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) v *= Time.fixedDeltaTime;
            return v;
        }

        public void MovePosition(Vector3 position) { _movePos = true; _movePosition = position; }
        public void MoveRotation(Quaternion rot) { _moveRot = true; _moveRotation = rot; }

        public bool IsSleeping() => _restTime >= SleepTime;
        public void WakeUp() => _restTime = 0f;
    }
}
