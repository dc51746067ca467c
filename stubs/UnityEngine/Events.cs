// Stand-in for UnityEngine.Events (not the real engine): UnityAction delegates and UnityEvent, whose
// listeners are added at run time (inspector-made listeners are added the same way here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Invoke calls the listeners in the order they were added, over a copy, so changes made during
    /// a call apply from the next one.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        public abstract int listenerCount { get; }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public override int listenerCount => calls.Count;
        public void Invoke() { foreach (var c in calls.ToArray()) c?.Invoke(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public override int listenerCount => calls.Count;
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c?.Invoke(arg0); }
    }
}
