// Stand-in for the Unity engine's UnityEvent/UnityAction (stubs/UnityEngine): working listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>
    /// Only listeners added through AddListener are held and invoked here, unlike Unity, whose
    /// events also carry persistent listeners set in the Inspector.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> listeners;
        internal List<Delegate> Listeners => listeners ?? (listeners = new List<Delegate>());
        protected void Add(Delegate d) { if (d != null) Listeners.Add(d); }
        protected void Remove(Delegate d) => Listeners.Remove(d);
        protected Delegate[] Snapshot() => Listeners.ToArray();
        public void RemoveAllListeners() => Listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() { foreach (UnityAction d in Snapshot()) d(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in Snapshot()) d(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> d in Snapshot()) d(arg0, arg1); }
    }
}
