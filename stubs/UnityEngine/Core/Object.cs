// Stand-in for Unity's UnityEngine.Object: identity, destroyed objects comparing equal to null,
// Instantiate (whole-hierarchy clone with inner references remapped), Destroy, finders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] static int nextId;
        [NonSerialized] readonly int instanceId = ++nextId;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() { return instanceId; }
        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && destroyed); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The root of the object's hierarchy is kept here even when a child is passed, whereas
            // Unity only honours root GameObjects and warns for any other.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) { found.Add(go); continue; }
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour) || ((Behaviour)c).enabled)) found.Add(c);
            }
            return found.ToArray();
        }

        public static Object Instantiate(Object original) { return Clone(original, null, null, null, false); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation, null, false); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Clone(original, position, rotation, parent, false); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null, null, false); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, position, rotation, null, false); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Clone(original, position, rotation, parent, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, null, null, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, null, null, parent, worldPositionStays); }

        static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            Engine.BeginDefer();
            GameObject copy;
            try
            {
                copy = CopyHierarchy(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
                copy.name = source.name + "(Clone)";
                Transform t = copy.transform;
                if (parent != null) t.SetParent(parent, worldStays);
                if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
                else if (parent != null && !worldStays) { t.localPosition = source.transform.localPosition; t.localRotation = source.transform.localRotation; }
                else { t.position = source.transform.position; t.rotation = source.transform.rotation; }
            }
            finally { Engine.EndDefer(); }
            return original is GameObject ? copy : map[original];
        }

        static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false);
            go.tag = src.tag; go.layer = src.layer; go.activeSelfField = src.activeSelf;
            var rect = src.transform as RectTransform;
            if (rect != null) go.MakeRectTransform().sizeDelta = rect.sizeDelta;
            map[src] = go; map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                map[c] = n;
                go.Attach(n);
            }
            foreach (Transform child in src.transform.children.ToList())
            {
                GameObject cg = CopyHierarchy(child.gameObject, map);
                cg.transform.SetParent(go.transform, false);
            }
            go.Register();
            Engine.Cloned(go);
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] CopiedFields(Type type)
        {
            FieldInfo[] fields;
            if (fieldCache.TryGetValue(type, out fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    // A script's Dictionary (or other System type Unity does not serialize) keeps its
                    // initializer's fresh value in the clone instead of the original's contents.
                    if (!engineType && !Serialized(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            fields = list.ToArray();
            fieldCache[type] = fields;
            return fields;
        }

        static bool Serialized(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray) return Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            return t.Namespace == null || !t.Namespace.StartsWith("System");
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CopiedFields(from.GetType()))
                f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            Object uo = v as Object;
            if (!ReferenceEquals(uo, null)) { Object m; return map.TryGetValue(uo, out m) ? m : uo; }
            Type type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || v is Delegate) return v;
            if (type.IsArray)
            {
                var a = (Array)v;
                var n = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), map), i);
                return n;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(type);
                foreach (object e in (IList)v) l.Add(CloneValue(e, map));
                return l;
            }
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly) return v;
            if (!type.IsSerializable || type.Assembly == typeof(int).Assembly) return v;
            object copy = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsNotSerialized) f.SetValue(copy, CloneValue(f.GetValue(v), map));
            return copy;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The header text is dropped here, whereas Unity keeps it in the attribute's public header
    /// field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type[] types;
        /// <summary>
        /// Only the three-type constructor exists in this stub, unlike Unity, which also accepts
        /// one or two types.
        /// </summary>
        public RequireComponent(Type t0, Type t1, Type t2) { types = new[] { t0, t1, t2 }; }
    }
    [AttributeUsage(AttributeTargets.Class)] public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
}
