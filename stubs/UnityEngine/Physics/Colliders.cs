// Stand-in for Unity's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider,
// CharacterController) as world-space spheres and axis-aligned boxes, and the Collision message.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        bool enabledField = true;
        public bool isTrigger;

        public bool enabled { get { return enabledField; } set { enabledField = value; } }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    foreach (Component c in t.gameObject.components) if (c is Rigidbody && !c.destroyed) return (Rigidbody)c;
                return null;
            }
        }
        public Bounds bounds { get { Shape s = WorldShape(); return new Bounds(s.c, s.e * 2f); } }

        internal bool Live { get { return !destroyed && enabledField && gameObject.activeInHierarchy; } }
        internal abstract Vector3 LocalCenter { get; }
        internal abstract Shape WorldShape();
        internal override void EngineActivation(bool active) { Physics.Track(this, active); }

        // World position, rotation and scale of a transform in one walk up the hierarchy.
        static void World(Transform t, out Vector3 pos, out Quaternion rot, out Vector3 scale)
        {
            Transform p = t.parent;
            if (p == null) { pos = t.localPosition; rot = t.localRotation; scale = t.localScale; return; }
            World(p, out pos, out rot, out scale);
            pos += rot * Vector3.Scale(scale, t.localPosition);
            rot = rot * t.localRotation;
            scale = Vector3.Scale(scale, t.localScale);
        }

        // A box of local half size turned and scaled with the transform, then boxed along the world axes.
        internal Shape BoxShape(Vector3 localCenter, Vector3 half)
        {
            Vector3 pos, s; Quaternion q;
            World(transform, out pos, out q, out s);
            Vector3 h = Vector3.Scale(half, s);
            Vector3 ax = q * new Vector3(h.x, 0f, 0f), ay = q * new Vector3(0f, h.y, 0f), az = q * new Vector3(0f, 0f, h.z);
            return Shape.Box(pos + q * Vector3.Scale(s, localCenter), new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z)));
        }
        internal Shape SphereShape(Vector3 localCenter, float radius)
        {
            Vector3 pos, s; Quaternion q;
            World(transform, out pos, out q, out s);
            return Shape.Sphere(pos + q * Vector3.Scale(s, localCenter), radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))));
        }
        // Capsules stand upright along local y: a sphere when short, else a box around them.
        internal Shape CapsuleShape(Vector3 localCenter, float radius, float height)
        {
            if (height <= 2f * radius) return SphereShape(localCenter, radius);
            return BoxShape(localCenter, new Vector3(radius, height * 0.5f, radius));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Shape WorldShape() { return BoxShape(center, size * 0.5f); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Shape WorldShape() { return SphereShape(center, radius); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Shape WorldShape() { return CapsuleShape(center, radius, height); }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Shape WorldShape() { return CapsuleShape(center, radius, height); }
    }

    public class Collision
    {
        readonly Collider other;
        internal Collision(Collider other) { this.other = other; }

        public Collider collider { get { return other; } }
        public Transform transform { get { Rigidbody rb = other.attachedRigidbody; return rb != null ? rb.transform : other.transform; } }
        public GameObject gameObject { get { return transform.gameObject; } }
    }
}
