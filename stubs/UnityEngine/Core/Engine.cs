// The Unity engine stand-in's host side: the object registry, Awake/OnEnable/Start/OnDisable/
// OnDestroy, the frame loop on simulated time, coroutines, Invoke, delayed destroys and scene loads.
// The host (the start, the tests) calls Step/Run, RegisterScene, Prefab and UnloadAll.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame advances a fixed 1/60 s of simulated time, unlike a Unity player, whose
        /// frame time follows the real clock.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Component> engineComponents = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invocations = new List<Invocation>();
        static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
        static readonly List<Component> deferred = new List<Component>();
        static int deferDepth;
        static float fixedAccumulator;
        internal static bool buildingPrefab;

        class Invocation { public MonoBehaviour target; public string method; public double at; }

        // ---------------------------------------------------------------- host calls

        /// Runs one frame of 1/60 s.
        public static void Step()
        {
            Time.BeginFrame(FrameTime);
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (Time.timeScale > 0f && fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                SendToAll("FixedUpdate");
                foreach (Component c in engineComponents.ToArray()) if (Ticks(c)) c.EngineFixedStep();
                Physics.EngineStep();
                Time.inFixedStep = false;
                ResumeCoroutines(co => co.waitingOn is WaitForFixedUpdate);
                RunStarts();
            }
            SendToAll("Update");
            foreach (Component c in engineComponents.ToArray()) if (Ticks(c)) c.EngineFrame();
            ResumeCoroutines(ReadyInUpdate);
            RunInvokes();
            SendToAll("LateUpdate");
            // OnGUI runs once per frame here, on the same path as Update, whereas Unity may call
            // it several times a frame, once for each GUI event.
            SendToAll("OnGUI");
            ResumeCoroutines(co => co.waitingOn is WaitForEndOfFrame);
            RunDestroys();
            SceneManager.LoadPending();
        }

        /// Runs frames for the given simulated (unscaled) seconds, or until the frame in which the
        /// game asks to quit, as a player stops there.
        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / FrameTime);
            for (int i = 0; i < frames && !Application.quitRequested; i++) Step();
        }

        /// Builds a prefab: objects created inside stay out of the scene until cloned.
        public static GameObject Prefab(Func<GameObject> build)
        {
            bool was = buildingPrefab;
            buildingPrefab = true;
            BeginDefer();
            try { return build(); }
            finally { buildingPrefab = was; EndDefer(); }
        }

        /// Destroys every object, DontDestroyOnLoad ones too, and drops all pending work.
        public static void UnloadAll()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null && !go.destroyed && !go.isAsset) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); engineComponents.Clear();
            coroutines.Clear(); invocations.Clear(); destroys.Clear(); deferred.Clear();
            deferDepth = 0; fixedAccumulator = 0f; buildingPrefab = false;
            SceneManager.ClearPending();
        }

        // ---------------------------------------------------------------- registry

        internal static void Add(GameObject go) { objects.Add(go); }
        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(g => !g.destroyed && !g.isAsset).ToArray();
        }

        internal static void BeginDefer() { deferDepth++; }
        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            var list = deferred.ToArray();
            deferred.Clear();
            foreach (Component c in list) Wake(c);
        }

        internal static void ComponentAdded(Component c)
        {
            Track(c);
            if (deferDepth > 0) deferred.Add(c);
            else Wake(c);
        }

        internal static void Cloned(GameObject go)
        {
            foreach (Component c in go.components) { Track(c); deferred.Add(c); }
        }

        static void Track(Component c)
        {
            if (c.gameObject.isAsset) return;
            var mb = c as MonoBehaviour;
            if (mb != null) behaviours.Add(mb);
            else if (c.GetType().Assembly == typeof(Engine).Assembly && Overrides(c.GetType())) engineComponents.Add(c);
        }

        static readonly Dictionary<Type, bool> overrideCache = new Dictionary<Type, bool>();
        static bool Overrides(Type t)
        {
            bool r;
            if (overrideCache.TryGetValue(t, out r)) return r;
            const BindingFlags f = BindingFlags.Instance | BindingFlags.NonPublic;
            r = t.GetMethod("EngineFrame", f).DeclaringType != typeof(Component)
                || t.GetMethod("EngineFixedStep", f).DeclaringType != typeof(Component);
            return overrideCache[t] = r;
        }

        static bool Ticks(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return false;
            var b = c as Behaviour;
            return b == null || b.enabled;
        }

        static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            var mb = c as MonoBehaviour;
            if (mb == null) { c.EngineActivation(true); return; }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake", null, false);
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null, false);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset || !go.registered) return;
            foreach (GameObject g in Subtree(go))
            {
                if (g != go && !g.activeSelf) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (nowActive)
                    {
                        if (deferDepth > 0) deferred.Add(c); else Wake(c);
                        continue;
                    }
                    var mb = c as MonoBehaviour;
                    if (mb == null) { c.EngineActivation(false); continue; }
                    StopAllCoroutines(mb);
                    if (mb.awoken && mb.enabled) Call(mb, "OnDisable", null, false);
                }
            }
        }

        static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform c in go.transform.children.ToArray())
                if (c.gameObject.activeSelf)
                    foreach (GameObject g in Subtree(c.gameObject)) yield return g;
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || b.gameObject.isAsset || !b.gameObject.activeInHierarchy) return;
            var mb = b as MonoBehaviour;
            if (mb == null) { b.EngineActivation(b.enabled); return; }
            if (!mb.awoken) return;
            Call(mb, b.enabled ? "OnEnable" : "OnDisable", null, false);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var pending = behaviours.Where(mb => !mb.started && mb.awoken && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy).ToArray();
                if (pending.Length == 0) return;
                foreach (MonoBehaviour mb in pending)
                {
                    if (mb.started || mb.destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                    mb.started = true;
                    Call(mb, "Start", null, false);
                }
            }
        }

        static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.started || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                Action a = CachedMessage(mb, message);
                if (a == null) continue;
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---------------------------------------------------------------- messages by name

        static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
            return methodCache[key] = m;
        }

        static Action CachedMessage(MonoBehaviour mb, string name)
        {
            if (mb.messageCache == null) mb.messageCache = new Dictionary<string, Action>();
            Action a;
            if (mb.messageCache.TryGetValue(name, out a)) return a;
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m != null && m.GetParameters().Length == 0 && m.ReturnType == typeof(void))
                a = (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
            else if (m != null)
                a = () => Call(mb, name, null, false);
            return mb.messageCache[name] = a;
        }

        /// Calls a method by name as Unity's messages do; true when the behaviour has it.
        internal static bool Call(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                args = new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try
            {
                object result = m.Invoke(mb, args);
                var routine = result as IEnumerator;
                if (routine != null) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            var co = new Coroutine(owner, routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines) if (co.owner == owner && co.stack.Contains(routine)) co.done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines) if (co.owner == (object)owner) co.done = true;
        }

        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            co.frame = Time.frameCount;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; break; }
                if (co.done) break;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; break; }
                    continue;
                }
                object y = top.Current;
                var nested = y as IEnumerator;
                if (nested != null) { co.stack.Push(nested); continue; }
                co.waitingOn = y;
                var ws = y as WaitForSeconds;
                if (ws != null) co.resumeAt = Time.timeExact + ws.seconds;
                var wr = y as WaitForSecondsRealtime;
                if (wr != null) co.resumeAt = Time.realtimeExact + wr.seconds;
                return;
            }
            coroutines.Remove(co);
        }

        static bool ReadyInUpdate(Coroutine co)
        {
            object w = co.waitingOn;
            if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) return false;
            if (co.frame >= Time.frameCount) return false;
            if (w is WaitForSeconds) return Time.timeExact >= co.resumeAt - 1e-6;
            if (w is WaitForSecondsRealtime) return Time.realtimeExact >= co.resumeAt - 1e-6;
            var other = w as Coroutine;
            if (other != null) return other.done;
            var op = w as AsyncOperation;
            if (op != null) return op.isDone;
            return true;
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                if (ready(co)) Advance(co);
            }
        }

        // ---------------------------------------------------------------- Invoke

        internal static void Invoke(MonoBehaviour mb, string method, float delay)
        {
            invocations.Add(new Invocation { target = mb, method = method, at = Time.timeExact + delay });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            invocations.RemoveAll(i => i.target == (object)mb && (method == null || i.method == method));
        }
        static void RunInvokes()
        {
            foreach (Invocation inv in invocations.ToArray())
            {
                if (inv.target.destroyed) { invocations.Remove(inv); continue; }
                if (Time.timeExact < inv.at - 1e-6) continue;
                invocations.Remove(inv);
                Call(inv.target, inv.method, null, false);
            }
        }

        // ---------------------------------------------------------------- destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, double>(obj, Time.timeExact + delay));
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.ToArray())
            {
                if (Time.timeExact < d.Value - 1e-6) continue;
                destroys.Remove(d);
                if (d.Key) DestroyNow(d.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
            {
                bool wasActive = go.activeInHierarchy;
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c, wasActive);
                go.transform.DetachFromParent();
                go.destroyed = true;
                objects.Remove(go);
                return;
            }
            var comp = obj as Component;
            if (comp != null) { DestroyComponent(comp, comp.gameObject.activeInHierarchy); comp.gameObject.components.Remove(comp); return; }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
                if (mb.awoken && wasActive && mb.enabled) Call(mb, "OnDisable", null, false);
                if (mb.awoken) Call(mb, "OnDestroy", null, false);
                behaviours.Remove(mb);
            }
            else
            {
                if (wasActive) c.EngineActivation(false);
                engineComponents.Remove(c);
            }
            c.destroyed = true;
        }

        // ---------------------------------------------------------------- scenes

        internal static void LoadScene(Action build)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && !go.isAsset && go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
            objects.RemoveAll(g => g.destroyed);
            BeginDefer();
            try { build(); }
            finally { EndDefer(); }
        }
    }
}
