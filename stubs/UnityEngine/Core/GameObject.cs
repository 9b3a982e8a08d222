// Stand-in for Unity's GameObject: components, activation with OnEnable/OnDisable, tags, layers,
// messages by name (SendMessage, SendMessageUpwards, BroadcastMessage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfField = true;
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool keepOnLoad;
        [NonSerialized] internal bool registered;
        [NonSerialized] Transform transformField;

        /// <summary>
        /// Any string can be set as a tag in this stub, unlike Unity, which rejects a tag that is
        /// not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] types) : this(name, true)
        {
            foreach (Type t in types) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            transformField = new Transform();
            Attach(transformField);
            if (register) Register();
        }

        internal void Register()
        {
            registered = true;
            isAsset = Engine.buildingPrefab;
            if (!isAsset) Engine.Add(this);
        }

        internal void Attach(Component c)
        {
            c.gameObjectField = this;
            components.Add(c);
        }

        public Transform transform { get { return transformField; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfField; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset || !activeSelfField) return false;
                Transform p = transformField.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfField) return;
            bool before = activeInHierarchy;
            activeSelfField = value;
            if (before != activeInHierarchy) Engine.ActivationChanged(this, !before);
        }

        public bool CompareTag(string t) { return tag == t; }

        public static GameObject FindGameObjectWithTag(string t) { return FindGameObjectsWithTag(t).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string t)
        {
            return Engine.SceneObjects().Where(g => g.tag == t && g.activeInHierarchy).ToArray();
        }
        public static GameObject Find(string n)
        {
            // A name containing '/' is compared whole against object names here, whereas Unity
            // reads it as a path through the hierarchy.
            return Engine.SceneObjects().FirstOrDefault(g => g.name == n && g.activeInHierarchy);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Only a MeshRenderer and a Sphere or Box collider are added here; Unity also adds a
            // MeshFilter, and gives a Capsule or Cylinder a CapsuleCollider and a Plane or Quad a
            // MeshCollider.
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else go.AddComponent<BoxCollider>();
            return go;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return MakeRectTransform();
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type r in req.types)
                    if (GetComponent(r) == null) AddComponent(r);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.ComponentAdded(c);
            return c;
        }

        // A UI object's Transform is a RectTransform: adding one replaces the plain Transform.
        internal RectTransform MakeRectTransform()
        {
            var rt = transformField as RectTransform;
            if (rt != null) return rt;
            rt = new RectTransform();
            rt.gameObjectField = this;
            rt.localPosition = transformField.localPosition;
            rt.localRotation = transformField.localRotation;
            rt.localScale = transformField.localScale;
            Transform p = transformField.parent;
            transformField.DetachFromParent();
            foreach (Transform c in transformField.children.ToList()) c.SetParent(rt, false);
            components[components.IndexOf(transformField)] = rt;
            transformField = rt;
            if (p != null) rt.SetParent(p, false);
            return rt;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return components.Where(type.IsInstanceOfType).ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (GameObject g in SelfAndDescendants(includeInactive))
            {
                Component c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transformField; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy && !isAsset) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !(isAsset ? activeSelfField : activeInHierarchy)) yield break;
            yield return this;
            foreach (Transform c in transformField.children.ToList())
                foreach (GameObject g in c.gameObject.SelfAndDescendants(includeInactive)) yield return g;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Deliver(new[] { this }, methodName, value, options);
        }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            var list = new List<GameObject>();
            for (Transform t = transformField; t != null; t = t.parent) list.Add(t.gameObject);
            Deliver(list, methodName, value, options);
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            Deliver(SelfAndDescendants(false).ToList(), methodName, value, options);
        }

        static void Deliver(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject g in targets)
            {
                if (!g.activeInHierarchy) continue;
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                    if (Engine.Call(mb, methodName, value, true)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
