// Stand-in for Unity's Rigidbody (moved by Physics.EngineStep) and ConfigurableJoint (holds its values).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float maxAngularVelocity = 7f;
        public bool useGravity = true;
        bool kinematic;
        internal Vector3 velocityField;
        bool centerOfMassSet;
        Vector3 centerOfMassField;
        [NonSerialized] internal int restSteps;
        [NonSerialized] internal Vector3 restPosition;
        [NonSerialized] internal readonly List<KeyValuePair<long, Collider[]>> contacts = new List<KeyValuePair<long, Collider[]>>();
        internal const int SleepSteps = 25;

        public bool isKinematic { get { return kinematic; } set { kinematic = value; restSteps = 0; } }
        public Vector3 velocity { get { return velocityField; } set { velocityField = value; restSteps = 0; } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Vector3 centerOfMass
        {
            get
            {
                if (centerOfMassSet) return centerOfMassField;
                var c = GetComponent<Collider>();
                return c != null ? c.LocalCenter : Vector3.zero;
            }
            set { centerOfMassField = value; centerOfMassSet = true; }
        }

        // Without rotation in the simulation, a force at a point moves the body as one at its centre.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // Here the velocity changes at once, so reading velocity right after the call already
            // shows the force. Unity applies added forces during the next physics step and leaves
            // velocity unchanged until then.
            if (kinematic) return;
            float dt = Time.fixedDeltaTime, m = Math.Max(mass, 1e-4f);
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (dt / m); break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                case ForceMode.Impulse: velocity += force / m; break;
                default: velocity += force; break;
            }
        }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { AddForce(force, mode); }

        // Pushes away from the blast (its centre lowered by upwardsModifier), fading to nothing at the
        // radius; a radius of 0 reaches everywhere at full force.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 p = transform.TransformPoint(centerOfMass);
            float dist = (p - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = p - (explosionPosition - Vector3.up * upwardsModifier);
            dir = dir.sqrMagnitude > 1e-8f ? dir.normalized : Vector3.up;
            AddForce(dir * (explosionForce * falloff), mode);
        }

        public bool IsSleeping() { return kinematic || restSteps >= SleepSteps; }

        internal override void EngineActivation(bool active) { Physics.Track(this, active); }
    }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public class ConfigurableJoint : Component
    {
        public Rigidbody connectedBody;
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;
    }
}
