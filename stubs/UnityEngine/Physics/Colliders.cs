// Stand-in for Unity's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider,
// CharacterController and its Move) as world-space spheres and axis-aligned boxes, and the Collision message.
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
                for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
                    foreach (Component c in t.gameObject.components) if (c is Rigidbody && !c.destroyed) return (Rigidbody)c;
                return null;
            }
        }
        public Bounds bounds { get { Shape s = WorldShape(); return new Bounds(s.c, s.e * 2f); } }

        internal bool Live { get { return !destroyed && enabledField && gameObject.activeInHierarchy; } }
        internal abstract Vector3 LocalCenter { get; }
        internal abstract Shape WorldShape();
        internal override void EngineActivation(bool active) { Physics.Track(this, active); }

        // World pose of a transform: position p, rotation q, scale s. Plain float maths, as Mono
        // runs the Vector3 and Quaternion operators several times slower.
        struct Pose { public float px, py, pz, qx, qy, qz, qw, sx, sy, sz; }

        static void World(Transform t, ref Pose w)
        {
            Vector3 lp = t.localPosition, ls = t.localScale;
            Quaternion lq = t.localRotation;
            Transform parent = t.parent;
            if (ReferenceEquals(parent, null))
            {
                w.px = lp.x; w.py = lp.y; w.pz = lp.z; w.qx = lq.x; w.qy = lq.y; w.qz = lq.z; w.qw = lq.w; w.sx = ls.x; w.sy = ls.y; w.sz = ls.z;
                return;
            }
            World(parent, ref w);
            Move(ref w, w.sx * lp.x, w.sy * lp.y, w.sz * lp.z);
            float x = w.qw * lq.x + w.qx * lq.w + w.qy * lq.z - w.qz * lq.y, y = w.qw * lq.y + w.qy * lq.w + w.qz * lq.x - w.qx * lq.z,
                z = w.qw * lq.z + w.qz * lq.w + w.qx * lq.y - w.qy * lq.x;
            w.qw = w.qw * lq.w - w.qx * lq.x - w.qy * lq.y - w.qz * lq.z; w.qx = x; w.qy = y; w.qz = z;
            w.sx *= ls.x; w.sy *= ls.y; w.sz *= ls.z;
        }

        // Moves the pose's position by (x, y, z) turned by its rotation.
        static void Move(ref Pose w, float x, float y, float z)
        {
            float tx = 2f * (w.qy * z - w.qz * y), ty = 2f * (w.qz * x - w.qx * z), tz = 2f * (w.qx * y - w.qy * x);
            w.px += x + w.qw * tx + (w.qy * tz - w.qz * ty); w.py += y + w.qw * ty + (w.qz * tx - w.qx * tz); w.pz += z + w.qw * tz + (w.qx * ty - w.qy * tx);
        }

        static Vector3 Centre(ref Pose w, Vector3 local)
        {
            Pose c = w;
            Move(ref c, w.sx * local.x, w.sy * local.y, w.sz * local.z);
            return new Vector3(c.px, c.py, c.pz);
        }

        // A box of local half size turned and scaled with the transform, then boxed along the world axes.
        internal Shape BoxShape(Vector3 localCenter, Vector3 half)
        {
            var w = new Pose();
            World(transform, ref w);
            float hx = Physics.Abs(w.sx * half.x), hy = Physics.Abs(w.sy * half.y), hz = Physics.Abs(w.sz * half.z);
            float x = w.qx, y = w.qy, z = w.qz, q = w.qw;
            float r00 = 1f - 2f * (y * y + z * z), r01 = 2f * (x * y - z * q), r02 = 2f * (x * z + y * q);
            float r10 = 2f * (x * y + z * q), r11 = 1f - 2f * (x * x + z * z), r12 = 2f * (y * z - x * q);
            float r20 = 2f * (x * z - y * q), r21 = 2f * (y * z + x * q), r22 = 1f - 2f * (x * x + y * y);
            return Shape.Box(Centre(ref w, localCenter), new Vector3(
                Physics.Abs(r00) * hx + Physics.Abs(r01) * hy + Physics.Abs(r02) * hz,
                Physics.Abs(r10) * hx + Physics.Abs(r11) * hy + Physics.Abs(r12) * hz,
                Physics.Abs(r20) * hx + Physics.Abs(r21) * hy + Physics.Abs(r22) * hz));
        }
        internal Shape SphereShape(Vector3 localCenter, float radius)
        {
            var w = new Pose();
            World(transform, ref w);
            return Shape.Sphere(Centre(ref w, localCenter), radius * Math.Max(Physics.Abs(w.sx), Math.Max(Physics.Abs(w.sy), Physics.Abs(w.sz))));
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
        public float stepOffset = 0.3f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Shape WorldShape() { return CapsuleShape(center, radius, height); }

        // Moves by motion, unless the body, lifted by its step offset (so the ground and low steps do
        // not count), would then overlap a solid collider of another hierarchy that it did not
        // overlap before, or overlap one more deeply: a step out of an overlap, or along it, goes.
        // Triggers meet it at the next physics step.
        public void Move(Vector3 motion)
        {
            Vector3 from = transform.position;
            Shape start = Lifted();
            transform.position = from + motion;
            if (Physics.Blocked(start, Lifted(), transform.root)) transform.position = from;
        }

        Shape Lifted()
        {
            Shape s = WorldShape();
            s.c.y += stepOffset;
            return s;
        }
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
