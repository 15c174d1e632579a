// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with real runtime listeners and persistent calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // A call that a scene or prefab wires in the inspector: the target object, its method's name and an optional
    // fixed argument. Kept with the event, copied (targets remapped) by Instantiate.
    [Serializable]
    public sealed class PersistentCall
    {
        public Object m_Target;
        public string m_MethodName;
        public object m_Argument;
        public bool m_HasArgument;
    }

    // Runtime listeners are kept in order; Invoke runs the persistent calls, then a copy of the listeners, so a
    // listener may add or remove listeners.
    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> m_Calls = new List<Delegate>();
        List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        protected void AddCall(Delegate call) { if (call != null) m_Calls.Add(call); }
        protected void RemoveCall(Delegate call) { if (call != null) m_Calls.RemoveAll(c => c.Equals(call)); }
        protected Delegate[] GetCalls() { return m_Calls.ToArray(); }

        public void RemoveAllListeners() { m_Calls.Clear(); }
        public int GetPersistentEventCount() { return m_PersistentCalls.Count; }
        public Object GetPersistentTarget(int index) { return m_PersistentCalls[index].m_Target; }
        public string GetPersistentMethodName(int index) { return m_PersistentCalls[index].m_MethodName; }

        // What the scene file holds: the start's scene builders wire their calls with this.
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_Argument = argument, m_HasArgument = argument != null });
        }

        // A fixed argument is passed as set; a dynamic call gets the event's own arguments; a method found on
        // neither form is an error, as the engine logs it.
        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.m_Target == null) continue;
                object[] pass = call.m_HasArgument ? new[] { call.m_Argument } : args;
                System.Reflection.MethodInfo method = EngineLoop.FindMethod(call.m_Target.GetType(), call.m_MethodName, pass.Length);
                if (method == null && !call.m_HasArgument && args.Length > 0)
                    method = EngineLoop.FindMethod(call.m_Target.GetType(), call.m_MethodName, (pass = new object[0]).Length);
                if (method == null) { Debug.LogError("Invalid persistent call: " + call.m_Target.GetType().Name + "." + call.m_MethodName); continue; }
                try { method.Invoke(call.m_Target, pass); }
                catch (System.Reflection.TargetInvocationException e) { EngineLoop.Report(e.InnerException ?? e, call.m_Target); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokePersistent(new object[0]); foreach (UnityAction c in GetCalls()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (UnityAction<T0> c in GetCalls()) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(new object[] { arg0, arg1 }); foreach (UnityAction<T0, T1> c in GetCalls()) c(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokePersistent(new object[] { arg0, arg1, arg2 }); foreach (UnityAction<T0, T1, T2> c in GetCalls()) c(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { InvokePersistent(new object[] { arg0, arg1, arg2, arg3 }); foreach (UnityAction<T0, T1, T2, T3> c in GetCalls()) c(arg0, arg1, arg2, arg3); }
    }
}
