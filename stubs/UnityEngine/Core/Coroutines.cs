// Stand-in for UnityEngine (engine core): coroutines, yield instructions and asynchronous operations.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Other, Operation }
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
        internal bool m_done;
        internal Wait m_wait;
        internal int m_readyFrame;
        internal float m_readyTime;
        internal AsyncOperation m_on;

        internal Coroutine() { }

        internal bool Ready(Wait phase)
        {
            switch (phase)
            {
                case Wait.Fixed: return m_wait == Wait.Fixed;
                case Wait.EndOfFrame: return m_wait == Wait.EndOfFrame && m_readyFrame <= Time.frameCount;
                default:
                    return (m_wait == Wait.Frame && m_readyFrame <= Time.frameCount)
                        || (m_wait == Wait.Seconds && m_readyFrame <= Time.frameCount && Time.time >= m_readyTime)
                        || (m_wait == Wait.Operation && m_on.isDone);
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0) m_until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_until) return true;
                m_until = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => m_predicate();
    }

    // An operation that finishes later; the frame loop polls it and raises `completed` on the main thread.
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_isDone;
        bool m_raised;
        Action<AsyncOperation> m_completed;
        internal Action m_update;

        public AsyncOperation() { }
        internal AsyncOperation(bool done)
        {
            if (done) Complete();
            EngineLoop.s_operations.Add(this);
        }

        public bool isDone => m_isDone;
        public float progress { get; internal set; }
        /// <summary>
        /// priority is only stored in this stub, and nothing shown reads it; in Unity it orders
        /// pending asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (m_raised) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }

        internal void Complete() { progress = 1f; m_isDone = true; }

        internal void Poll()
        {
            if (!m_isDone) m_update?.Invoke();
            if (!m_isDone || m_raised) return;
            m_raised = true;
            EngineLoop.s_operations.Remove(this);
            try { m_completed?.Invoke(this); }
            catch (Exception e) { EngineLoop.Report(e, null); }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset) : base(true) { this.asset = asset; }
        public Object asset { get; }
    }
}
