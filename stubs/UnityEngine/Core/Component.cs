// Stand-in for Unity's Component, Behaviour and MonoBehaviour: component lookups, enabled with
// OnEnable/OnDisable, coroutines, Invoke, and the messages the frame loop sends by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;

        public GameObject gameObject { get { return gameObjectField; } }
        public Transform transform { get { return gameObjectField.transform; } }
        public string tag { get { return gameObjectField.tag; } set { gameObjectField.tag = value; } }
        public override string name { get { return gameObjectField.name; } set { gameObjectField.name = value; } }
        public bool CompareTag(string t) { return gameObjectField.CompareTag(t); }

        public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObjectField.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObjectField.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectField.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return gameObjectField.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObjectField.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectField.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectField.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { gameObjectField.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { gameObjectField.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObjectField.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObjectField.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { gameObjectField.SendMessageUpwards(methodName, options); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { gameObjectField.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObjectField.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { gameObjectField.BroadcastMessage(methodName, value, options); }

        // Engine hooks for the stand-in's own components: once a frame and once a physics step
        // while their object is active.
        internal virtual void EngineFrame() { }
        internal virtual void EngineFixedStep() { }
        // Called when the component's object becomes active or inactive in the scene.
        internal virtual void EngineActivation(bool active) { }
    }

    public class Behaviour : Component
    {
        bool enabledField = true;
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (value == enabledField) return;
                enabledField = value;
                Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled { get { return enabledField && gameObjectField.activeInHierarchy; } }
    }

    public class Coroutine : YieldInstruction
    {
        [NonSerialized] internal readonly MonoBehaviour owner;
        [NonSerialized] internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        [NonSerialized] internal object waitingOn;
        [NonSerialized] internal double resumeAt;
        [NonSerialized] internal int frame;
        [NonSerialized] internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal Dictionary<string, Action> messageCache;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
        // As in Unity, a fresh enumerator matches no running coroutine, so this stops nothing
        // unless the very same enumerator object is running.
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutine(this, routine); }
        public void StopAllCoroutines() { Engine.StopAllCoroutines(this); }

        /// <summary>
        /// Only Invoke is offered; Unity's MonoBehaviour also has InvokeRepeating, CancelInvoke,
        /// IsInvoking and StartCoroutine by method name, which this stub lacks.
        /// </summary>
        public void Invoke(string methodName, float time) { Engine.Invoke(this, methodName, time); }

    }

    public class YieldInstruction { }
    /// <summary>
    /// Unity declares this class and keepWaiting abstract, whereas here keepWaiting defaults to
    /// false, so a subclass that does not override it reports no further waiting from its first
    /// MoveNext.
    /// </summary>
    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting { get { return false; } }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
