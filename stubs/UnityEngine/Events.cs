// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners and inspector-set (persistent) calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>A call set in the inspector: a method of a scene object, by name. Instantiate copies it and points it at the clone.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;

        internal void Invoke(object[] args)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) return;
            var methods = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == methodName).ToArray();
            var withArgs = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length);
            if (withArgs != null) withArgs.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            else methods.FirstOrDefault(m => m.GetParameters().Length == 0)?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<Delegate> listeners = new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) Listeners.Add(call); }

        protected void RemoveCall(Delegate call) => Listeners.Remove(call);

        private List<Delegate> Listeners => listeners ??= new List<Delegate>();

        public void RemoveAllListeners() => Listeners.Clear();

        /// <summary>Runs the persistent calls and hands back the runtime listeners (in the order added) to call next; a listener added meanwhile waits for the next call.</summary>
        protected Delegate[] PrepareInvoke(params object[] args)
        {
            if (m_PersistentCalls != null) foreach (var pc in m_PersistentCalls.ToArray()) pc.Invoke(args);
            return Listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() { foreach (var d in PrepareInvoke()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) { foreach (var d in PrepareInvoke(arg0)) ((UnityAction<T0>)d)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var d in PrepareInvoke(arg0, arg1)) ((UnityAction<T0, T1>)d)(arg0, arg1); }
    }
}
