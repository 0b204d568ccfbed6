// Stand-in for Unity's UnityEvent family: listeners added at run time, called in order by Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        /// <summary>
        /// Holds only listeners added from code; Unity's UnityEventBase also keeps persistent
        /// Inspector listeners, which its RemoveAllListeners leaves in place.
        /// </summary>
        readonly List<Delegate> listeners = new List<Delegate>();

        internal void Add(Delegate call) => listeners.Add(call);
        internal void Remove(Delegate call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>The listeners as they are when Invoke starts, so listeners may add or remove others.</summary>
        internal Delegate[] Calls => listeners.ToArray();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction call in Calls) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls) call(arg0); }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> call in Calls) call(arg0, arg1); }
    }

}
