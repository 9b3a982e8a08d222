// Stand-in for Unity's physics engine: queries (Physics, RaycastHit, LayerMask) and the fixed step
// (rigidbody motion, OnCollisionEnter, OnTriggerEnter/Stay/Exit) on spheres and axis-aligned boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Enemy", "noCollision", "radarTrigger" };
        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { m_Mask = mask }; }

        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Length ? names[layer] : ""; }
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public struct RaycastHit
    {
        Vector3 m_Point, m_Normal;
        float m_Distance;
        Collider m_Collider;

        internal RaycastHit(Collider c, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = c; m_Point = point; m_Normal = normal; m_Distance = distance;
        }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        /// <summary>
        /// Only point has a setter here, while Unity's RaycastHit also lets normal and distance be
        /// set.
        /// </summary>
        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    // A collider in world space: a sphere (centre, radius) or an axis-aligned box (centre, half size).
    internal struct Shape
    {
        public Vector3 c, e;
        public float r;
        public bool sphere;
        public static Shape Sphere(Vector3 c, float r) { return new Shape { c = c, e = new Vector3(r, r, r), r = r, sphere = true }; }
        public static Shape Box(Vector3 c, Vector3 e) { return new Shape { c = c, e = e }; }
    }

    public static class Physics
    {
        internal const int DefaultRaycastLayers = ~(1 << 2), AllLayers = ~0;
        static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static Dictionary<long, Collider[]> contactPairs = new Dictionary<long, Collider[]>();
        static Dictionary<long, Collider[]> triggerPairs = new Dictionary<long, Collider[]>();

        // A live collider seen by one physics step.
        class Entry
        {
            public Collider c; public Rigidbody rb; public Transform root; public Shape s;
            public Entry(Collider c) { this.c = c; rb = c.attachedRigidbody; root = c.transform.root; Refresh(); }
            public void Refresh() { s = c.WorldShape(); }
        }

        internal static void Track(Collider c, bool active) { colliders.Remove(c); if (active) colliders.Add(c); }
        internal static void Track(Rigidbody b, bool active) { bodies.Remove(b); if (active) bodies.Add(b); }

        // ---------------------------------------------------------------- queries

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }
        /// <summary>
        /// Unlike Unity, whose RaycastAll gives its hits in no guaranteed order, the array here is
        /// sorted nearest first.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(start, end - start, 0f, (end - start).magnitude, layerMask, queryTriggerInteraction), out hitInfo);
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Shape probe = Shape.Sphere(position, radius);
            Vector3 n; float depth;
            return Candidates(layerMask, queryTriggerInteraction).Where(c => Overlap(probe, c.WorldShape(), out n, out depth)).ToArray();
        }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        }

        // True when the shape, moved from its start, overlaps a solid collider outside the given
        // hierarchy that the start did not overlap, or overlaps it more deeply than the start did.
        internal static bool Blocked(Shape start, Shape s, Transform root)
        {
            Vector3 n; float depth, before;
            return Candidates(AllLayers, QueryTriggerInteraction.Ignore).Where(c => !ReferenceEquals(c.transform.root, root)).Select(c => c.WorldShape())
                .Any(w => Overlap(s, w, out n, out depth) && (!Overlap(start, w, out n, out before) || depth > before + 1e-5f));
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q)
        {
            foreach (Collider c in colliders.ToArray())
                if (c.Live && (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)) yield return c;
        }

        // Sweeps a sphere of the given radius (0: a ray) and returns the hits nearest first. As in
        // Unity, colliders the sweep starts inside are not hit.
        internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-6f) return hits;
            Vector3 d = direction / len;
            foreach (Collider c in Candidates(mask, q))
            {
                Shape s = c.WorldShape();
                float t; Vector3 n;
                if (!RayShape(origin, d, s, radius, out t, out n) || t > maxDistance) continue;
                Vector3 p = origin + d * t - n * radius;
                if (!s.sphere) p = Vector3.Max(s.c - s.e, Vector3.Min(s.c + s.e, p));
                hits.Add(new RaycastHit(c, p, n, t));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool RayShape(Vector3 o, Vector3 d, Shape s, float grow, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            if (s.sphere)
            {
                float r = s.r + grow;
                Vector3 oc = o - s.c;
                float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r, disc = b * b - cc;
                if (cc <= 0f || disc < 0f) return false;
                t = -b - (float)Math.Sqrt(disc);
                if (t < 0f) return false;
                n = (o + d * t - s.c) / r;
                return true;
            }
            // For a sphere cast, the box grows by the radius along every axis, so its edges and
            // corners stay square. A sweep passing near an edge or corner can hit here, or hit a
            // little earlier, where Unity's exact sphere sweep would miss.
            Vector3 lo = s.c - s.e - Vector3.one * grow, hi = s.c + s.e + Vector3.one * grow;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                if (o[i] < lo[i] || o[i] > hi[i]) inside = false;
                if (Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (Math.Min(t1, t2) > tmin) { tmin = Math.Min(t1, t2); n = Vector3.zero; n[i] = d[i] > 0f ? -1f : 1f; }
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (inside || tmin > tmax || tmin < 0f) return false;
            t = tmin;
            return true;
        }

        // True when a and b touch; n is the way to push a out of b, depth how far.
        static bool Overlap(Shape a, Shape b, out Vector3 n, out float depth)
        {
            n = new Vector3(0f, 1f, 0f); depth = 0f;
            if (Abs(a.c.x - b.c.x) > a.e.x + b.e.x || Abs(a.c.y - b.c.y) > a.e.y + b.e.y || Abs(a.c.z - b.c.z) > a.e.z + b.e.z) return false;
            if (a.sphere && b.sphere)
            {
                Vector3 d = a.c - b.c;
                float m = d.magnitude;
                if (m > 1e-6f) n = d / m;
                depth = a.r + b.r - m;
                return depth >= 0f;
            }
            if (a.sphere) return SphereBox(a.c, a.r, b, out n, out depth);
            if (b.sphere) { bool r = SphereBox(b.c, b.r, a, out n, out depth); n = -n; return r; }
            return Separation(a.c - b.c, a.e + b.e, out n, out depth);
        }

        static bool SphereBox(Vector3 c, float r, Shape box, out Vector3 n, out float depth)
        {
            Vector3 q = Vector3.Max(box.c - box.e, Vector3.Min(box.c + box.e, c)), d = c - q;
            float m = d.magnitude;
            if (m < 1e-6f) { Separation(c - box.c, box.e, out n, out depth); depth += r; return true; }
            n = d / m; depth = r - m;
            return depth >= 0f;
        }

        // Axis of least penetration for a point at offset rel inside a box of half size ext.
        static bool Separation(Vector3 rel, Vector3 ext, out Vector3 n, out float depth)
        {
            n = Vector3.up; depth = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = ext[i] - Abs(rel[i]);
                if (o < depth) { depth = o; n = Vector3.zero; n[i] = rel[i] >= 0f ? 1f : -1f; }
            }
            return depth >= 0f;
        }

        // Plain compare: Math.Abs(float) is a native call under Mono.
        internal static float Abs(float v) { return v < 0f ? -v : v; }

        static long Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        // ---------------------------------------------------------------- the fixed step

        internal static void EngineStep()
        {
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
            var live = colliders.Where(c => c.Live).Select(c => new Entry(c)).ToList();
            var contacts = new Dictionary<long, Collider[]>();
            var moving = bodies.Where(b => b.gameObject.activeInHierarchy && !b.isKinematic).OrderBy(b => Depth(b.transform)).ToArray();
            var starts = moving.Select(b => b.transform.position).ToArray();
            var owned = live.Where(e => e.rb != null && !e.c.isTrigger).ToLookup(e => e.rb);
            for (int i = 0; i < moving.Length; i++) Move(moving[i], owned[moving[i]].ToList(), starts[i], Time.fixedDeltaTime, live, contacts);
            var before = contactPairs;
            contactPairs = contacts;
            // Only OnCollisionEnter is sent, for pairs that are new this step. Unlike Unity, no
            // OnCollisionStay or OnCollisionExit is ever raised.
            foreach (var pair in contacts)
            {
                if (before.ContainsKey(pair.Key)) continue;
                Send(pair.Value[0], "OnCollisionEnter", new Collision(pair.Value[1]));
                Send(pair.Value[1], "OnCollisionEnter", new Collision(pair.Value[0]));
            }
            Triggers(live);
        }

        static int Depth(Transform t) { int d = 0; for (; !ReferenceEquals(t.parent, null); t = t.parent) d++; return d; }

        // Moves one body by its velocity in a few substeps, pushing it out of every solid collider
        // of another hierarchy it runs into. Parents move first; a child is then put where its own
        // motion takes it from its start. A sleeping body stays, until it is moved or loses a contact.
        static void Move(Rigidbody b, List<Entry> own, Vector3 start, float dt, List<Entry> live, Dictionary<long, Collider[]> contacts)
        {
            if (b.IsSleeping())
            {
                if ((start - b.restPosition).sqrMagnitude < 1e-8f && b.contacts.All(p => p.Value[0].Live && p.Value[1].Live))
                {
                    b.transform.position = start;
                    foreach (var pair in b.contacts) contacts[pair.Key] = pair.Value;
                    return;
                }
                b.restSteps = 0;
            }
            b.contacts.Clear();
            Vector3 v = b.velocityField;
            if (b.useGravity) v += gravity * dt;
            v *= Mathf.Clamp01(1f - b.drag * dt);
            float size = own.Count == 0 ? 1f : Math.Max(0.05f, own.Min(e => Math.Min(e.s.e.x, Math.Min(e.s.e.y, e.s.e.z))));
            int steps = Mathf.Clamp(Mathf.CeilToInt(v.magnitude * dt / size), 1, 16);
            Vector3 pos = start;
            bool grounded = false;
            for (int k = 0; k < steps; k++)
            {
                pos += v * (dt / steps);
                b.transform.position = pos;
                foreach (Entry e in own)
                {
                    e.Refresh();
                    foreach (Entry o in live)
                    {
                        Vector3 n; float depth;
                        if (o.c.isTrigger || ReferenceEquals(o.rb, b) || ReferenceEquals(o.root, e.root) || !Overlap(e.s, o.s, out n, out depth)) continue;
                        var pair = new KeyValuePair<long, Collider[]>(Key(e.c, o.c), new[] { e.c, o.c });
                        if (!contacts.ContainsKey(pair.Key)) b.contacts.Add(pair);
                        contacts[pair.Key] = pair.Value;
                        pos += n * depth;
                        b.transform.position = pos;
                        e.Refresh();
                        float vn = Vector3.Dot(v, n);
                        if (vn < 0f) v -= n * vn;
                        if (n.y > 0.5f) grounded = true;
                    }
                }
            }
            // Ground friction here is a flat 20% cut of horizontal speed on each step the body
            // rests on something. Unity instead takes friction from the physic materials of the
            // colliders in contact.
            if (grounded) { v.x *= 0.8f; v.z *= 0.8f; }
            b.velocityField = v;
            b.restSteps = v.sqrMagnitude < 0.01f ? b.restSteps + 1 : 0;
            b.restPosition = pos;
        }

        static void Triggers(List<Entry> live)
        {
            foreach (Entry e in live) e.Refresh();
            var now = new Dictionary<long, Collider[]>();
            for (int i = 0; i < live.Count; i++)
            {
                Entry a = live[i];
                if (!a.c.isTrigger) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    Entry o = live[j];
                    Vector3 n; float depth;
                    // Unity raises trigger messages only when at least one collider of the pair
                    // has a Rigidbody. Here two colliders without any rigidbody can also enter,
                    // stay and exit.
                    if (i == j || (o.c.isTrigger && j < i) || ReferenceEquals(o.c.gameObject, a.c.gameObject) || (!ReferenceEquals(a.rb, null) && ReferenceEquals(a.rb, o.rb))) continue;
                    if (Overlap(a.s, o.s, out n, out depth)) now[Key(a.c, o.c)] = new[] { a.c, o.c };
                }
            }
            var before = triggerPairs;
            triggerPairs = now;
            // As in Unity, a pair whose collider was disabled, deactivated or destroyed gets no exit.
            foreach (var pair in before)
                if (!now.ContainsKey(pair.Key) && Live(pair.Value[0]) && Live(pair.Value[1])) SendBoth(pair.Value, "OnTriggerExit");
            foreach (var pair in now)
                SendBoth(pair.Value, before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter");
        }

        static bool Live(Collider c) { return !c.destroyed && c.enabled && c.gameObject.activeInHierarchy; }

        static void SendBoth(Collider[] pair, string message)
        {
            Send(pair[0], message, pair[1]);
            Send(pair[1], message, pair[0]);
        }

        // A collider's message goes to its own object and to its rigidbody's object.
        static void Send(Collider c, string message, object arg)
        {
            if (c.destroyed) return;
            Deliver(c.gameObject, message, arg);
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) Deliver(rb.gameObject, message, arg);
        }

        // As in Unity, physics messages reach disabled behaviours too.
        internal static void Deliver(GameObject go, string message, object arg)
        {
            if (ReferenceEquals(go, null) || !go.activeInHierarchy) return;
            List<MonoBehaviour> targets = null;
            foreach (Component c in go.components)
            {
                var mb = c as MonoBehaviour;
                if (mb != null) (targets ?? (targets = new List<MonoBehaviour>())).Add(mb);
            }
            if (targets != null) foreach (MonoBehaviour mb in targets) if (!mb.destroyed) Engine.Call(mb, message, arg, true);
        }
    }
}
