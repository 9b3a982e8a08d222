// Stand-in for Unity's NavMeshAgent and NavMeshObstacle. With no nav mesh, the agent walks
// straight toward its destination at its speed, keeping its own height, stopping within
// stoppingDistance, and turns to face where it walks at angularSpeed.
using System;

namespace UnityEngine.AI
{
    public class NavMeshObstacle : Behaviour { }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public bool autoBraking = true;
        public bool autoRepath = true;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public bool isStopped;
        [NonSerialized] Vector3 target, simulated, currentVelocity;
        [NonSerialized] bool pathSet;

        public Vector3 velocity { get { return currentVelocity; } set { currentVelocity = value; } }
        public Vector3 steeringTarget { get { return pathSet ? target : nextPosition; } }
        public Vector3 destination
        {
            get { return pathSet ? target : nextPosition; }
            set { SetDestination(value); }
        }
        public Vector3 nextPosition
        {
            get { return updatePosition ? transform.position : simulated; }
            set { simulated = value; if (updatePosition) transform.position = value; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            this.target = target;
            pathSet = true;
            return true;
        }

        /// <summary>
        /// Warp here always succeeds and returns true, whereas Unity returns false when the new
        /// position is not near a NavMesh.
        /// </summary>
        public bool Warp(Vector3 newPosition)
        {
            simulated = newPosition;
            transform.position = newPosition;
            pathSet = false;
            currentVelocity = Vector3.zero;
            return true;
        }

        static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

        internal override void EngineActivation(bool active)
        {
            simulated = transform.position;
            currentVelocity = Vector3.zero;
            if (!active) pathSet = false;
        }

        internal override void EngineFrame()
        {
            float dt = Time.deltaTime;
            if (!pathSet || isStopped || dt <= 0f) { currentVelocity = Vector3.zero; return; }
            Vector3 from = nextPosition, offset = Flat(target - from);
            float step = Mathf.Min(speed * dt, offset.magnitude - stoppingDistance);
            if (step <= 0f) { currentVelocity = Vector3.zero; return; }
            Vector3 dir = offset.normalized;
            simulated = from + dir * step;
            // Velocity jumps straight to the step's speed, and drops to zero on arrival, because
            // acceleration and autoBraking are never read; Unity's agent speeds up and brakes by
            // them.
            currentVelocity = dir * (step / dt);
            if (updatePosition) transform.position = simulated;
            if (updateRotation)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), angularSpeed * dt);
        }
    }
}
