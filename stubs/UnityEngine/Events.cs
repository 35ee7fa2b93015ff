// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction): plain listener lists.
// Listeners wired in a scene or prefab (persistent, as the inspector makes them; the host adds them
// through StandIn.AddPersistentListener) are kept apart from those added with AddListener at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // An inspector call to a method without parameters (or with a fixed argument the host closes
        // over); every event type can hold one, whatever its own argument.
        internal abstract void AddPersistent(Action call);

        public abstract int GetPersistentEventCount();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<Action> m_Persistent = new List<Action>();
        [NonSerialized] private readonly List<UnityAction> m_Calls = new List<UnityAction>(); // not carried into clones

        public UnityEvent() { }

        internal override void AddPersistent(Action call)
        {
            if (call == null) throw new ArgumentNullException("call");
            m_Persistent.Add(call);
        }

        public override int GetPersistentEventCount() { return m_Persistent.Count; }

        public void AddListener(UnityAction call)
        {
            if (call == null) throw new ArgumentNullException("call");
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Calls.RemoveAll(c => c.Equals(call));
        }

        // Removes only the listeners added with AddListener; inspector-wired calls stay.
        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        // Persistent calls first, then run-time ones; lists are copied so a listener may add or remove.
        public void Invoke()
        {
            foreach (Action call in m_Persistent.ToArray())
                call();
            foreach (UnityAction call in m_Calls.ToArray())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<Action<T0>> m_Persistent = new List<Action<T0>>();
        [NonSerialized] private readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public UnityEvent() { }

        internal override void AddPersistent(Action call)
        {
            if (call == null) throw new ArgumentNullException("call");
            m_Persistent.Add(arg => call());
        }

        internal void AddPersistent(Action<T0> call)
        {
            if (call == null) throw new ArgumentNullException("call");
            m_Persistent.Add(call);
        }

        public override int GetPersistentEventCount() { return m_Persistent.Count; }

        public void AddListener(UnityAction<T0> call)
        {
            if (call == null) throw new ArgumentNullException("call");
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Calls.RemoveAll(c => c.Equals(call));
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (Action<T0> call in m_Persistent.ToArray())
                call(arg0);
            foreach (UnityAction<T0> call in m_Calls.ToArray())
                call(arg0);
        }
    }
}
