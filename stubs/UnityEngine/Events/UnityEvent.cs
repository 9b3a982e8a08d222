// Stand-in for Unity's UnityAction and UnityEvent: runtime listeners called in the order added.
// The listener lists are not copied by Instantiate, so a cloned event starts empty.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> calls;

        public void AddListener(UnityAction call) { (calls ?? (calls = new List<UnityAction>())).Add(call); }
        public void RemoveListener(UnityAction call) { if (calls != null) calls.RemoveAll(c => c.Equals(call)); }
        public void RemoveAllListeners() { if (calls != null) calls.Clear(); }
        /// <summary>
        /// Only listeners added at runtime are called here; Unity's Invoke also calls the
        /// persistent listeners set up in the Inspector, which this stub does not hold.
        /// </summary>
        public void Invoke()
        {
            if (calls == null) return;
            foreach (UnityAction c in calls.ToArray()) c();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> calls;

        public void AddListener(UnityAction<T0> call) { (calls ?? (calls = new List<UnityAction<T0>>())).Add(call); }
        public void RemoveListener(UnityAction<T0> call) { if (calls != null) calls.RemoveAll(c => c.Equals(call)); }
        public void RemoveAllListeners() { if (calls != null) calls.Clear(); }
        public void Invoke(T0 arg0)
        {
            if (calls == null) return;
            foreach (UnityAction<T0> c in calls.ToArray()) c(arg0);
        }
    }
}
