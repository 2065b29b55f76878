// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists that Invoke runs.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
        protected void Add(Delegate d) { if (d != null) m_Calls.Add(d); }
        /// <summary>Runs the listeners in the order added; one listener's exception is logged and the rest still run.</summary>
        protected void Run(Action<Delegate> call)
        {
            foreach (var d in m_Calls.ToArray())
            {
                try { call(d); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    [Serializable] public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() => Run(d => ((UnityAction)d)());
    }
    [Serializable] public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) => Run(d => ((UnityAction<T0>)d)(arg0));
    }
}
