// Stand-in for UnityEngine.Events.UnityEvent / UnityEvent<T0> and UnityAction (Unity engine): runtime listeners, really invoked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners only: Unity does not copy them on Instantiate either.
        [NonSerialized]
        private List<Delegate> listeners;

        protected void AddDelegate(Delegate call)
        {
            if (call == null)
                return;
            (listeners ??= new List<Delegate>()).Add(call);
        }

        protected void RemoveDelegate(Delegate call)
        {
            if (listeners == null || call == null)
                return;
            int index = listeners.FindIndex(d => d.Equals(call));
            if (index >= 0)
                listeners.RemoveAt(index);
        }

        public void RemoveAllListeners()
        {
            listeners?.Clear();
        }

        // A snapshot, so that a listener may add or remove listeners while the event runs.
        protected Delegate[] Snapshot()
        {
            return listeners == null || listeners.Count == 0 ? Array.Empty<Delegate>() : listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }

        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }

        public void RemoveListener(UnityAction<T0> call) { RemoveDelegate(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
                ((UnityAction<T0>)d)(arg0);
        }
    }
}
