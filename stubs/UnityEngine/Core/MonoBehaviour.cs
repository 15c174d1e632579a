// Stand-in for UnityEngine (engine core): MonoBehaviour (lifecycle, coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_enableCalled, m_started;

        public bool useGUILayout { get; set; } = true;
        public static void print(object message) => Debug.Log(message);

        internal void Activate()
        {
            if (m_destroyed) return;
            if (!m_awoken)
            {
                m_awoken = true;
                EngineLoop.Call(this, "Awake");
                if (m_destroyed || !m_gameObject.activeInHierarchy) return;
            }
            if (m_enabled && !m_enableCalled)
            {
                m_enableCalled = true;
                EngineLoop.Call(this, "OnEnable");
            }
        }

        internal void Deactivate(bool stopCoroutines)
        {
            if (m_enableCalled)
            {
                m_enableCalled = false;
                EngineLoop.Call(this, "OnDisable");
            }
            if (stopCoroutines) StopAllCoroutines();
        }

        internal override void OnEnabledChanged()
        {
            if (m_gameObject == null || m_destroyed || !m_gameObject.activeInHierarchy) return;
            if (m_enabled) Activate(); else Deactivate(false);
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName, value != null ? 1 : 0) ?? EngineLoop.FindMethod(GetType(), methodName, 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return EngineLoop.Start(this, routine, methodName);
        }
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
        public void StopCoroutine(IEnumerator routine) => EngineLoop.Stop(this, c => c.m_root == routine);
        public void StopCoroutine(Coroutine routine) => EngineLoop.Stop(this, c => c == routine);
        public void StopCoroutine(string methodName) => EngineLoop.Stop(this, c => c.m_methodName == methodName);
        public void StopAllCoroutines() => EngineLoop.Stop(this, c => true);

        // ---- Invoke ----
        public void Invoke(string methodName, float time) => EngineLoop.s_invokes.Add(new EngineLoop.Invocation { owner = this, name = methodName, due = Time.time + time });
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineLoop.s_invokes.Add(new EngineLoop.Invocation { owner = this, name = methodName, due = Time.time + time, rate = repeatRate, repeat = true });
        public void CancelInvoke() => EngineLoop.s_invokes.RemoveAll(i => i.owner == (object)this);
        public void CancelInvoke(string methodName) => EngineLoop.s_invokes.RemoveAll(i => i.owner == (object)this && i.name == methodName);
        public bool IsInvoking() => EngineLoop.s_invokes.Exists(i => i.owner == (object)this);
        public bool IsInvoking(string methodName) => EngineLoop.s_invokes.Exists(i => i.owner == (object)this && i.name == methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Cloner.New(type);
            Cloner.FillSerialized(so);
            Init(so);
            return so;
        }
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in asm.GetTypes())
                    if ((t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }

        internal static void Init(ScriptableObject so)
        {
            EngineLoop.s_scriptables.Add(so);
            EngineLoop.Call(so, "Awake");
            if (!so.m_destroyed) EngineLoop.Call(so, "OnEnable");
        }

        /// <summary>
        /// Empty in this stub, whereas in Unity it marks the object as modified so the editor saves
        /// it.
        /// </summary>
        public void SetDirty() { }
    }
}
