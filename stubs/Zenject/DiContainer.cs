// Stand-in for Zenject (dependency injection): DiContainer and its Bind<T>() binder.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    /// <summary>
    /// Each bound type holds one shared instance, made on first need and injected once when made.
    /// GameObjects it makes are parented under RootTransform (when set) and are inactive while
    /// injected, so their Awake/OnEnable already see the injected fields. The container resolves
    /// itself as DiContainer.
    /// </summary>
    public class DiContainer
    {
        class Binding
        {
            public Func<Binding, object> Make;
            public object Instance;
            public bool Making;
        }

        readonly Dictionary<Type, Binding> m_bindings = new Dictionary<Type, Binding>();
        static readonly Dictionary<Type, List<MemberInfo>> s_members = new Dictionary<Type, List<MemberInfo>>();

        public DiContainer() : this(null) { }

        public DiContainer(Transform rootTransform)
        {
            RootTransform = rootTransform;
            m_bindings[typeof(DiContainer)] = new Binding { Instance = this };
        }

        public Transform RootTransform { get; set; }

        public Binder<T> Bind<T>() { return new Binder<T>(this); }

        public void BindInstance(Type type, object instance)
        {
            Add(type, new Binding { Instance = instance });
        }

        public bool HasBinding(Type type) { return m_bindings.ContainsKey(type); }

        public T Resolve<T>() { return (T)Resolve(typeof(T)); }

        public object Resolve(Type type)
        {
            Binding b;
            if (!m_bindings.TryGetValue(type, out b))
                throw new ZenjectException("Unable to resolve type '" + type.FullName + "': it is not bound in the container");
            if (b.Instance != null) return b.Instance;
            if (b.Making)
                throw new ZenjectException("Circular binding: making '" + type.FullName + "' needs itself");
            b.Making = true;
            try { b.Instance = b.Make(b); }
            finally { b.Making = false; }
            return b.Instance;
        }

        /// <summary>Fills every [Inject] field and property of obj with the bound instance.</summary>
        public void Inject(object obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            foreach (MemberInfo m in InjectableMembers(obj.GetType()))
            {
                FieldInfo f = m as FieldInfo;
                Type t = f != null ? f.FieldType : ((PropertyInfo)m).PropertyType;
                if (!m_bindings.ContainsKey(t))
                {
                    if (m.GetCustomAttribute<InjectAttribute>().Optional) continue;
                    throw new ZenjectException("Unable to inject '" + m.DeclaringType.FullName + "." + m.Name
                        + "': type '" + t.FullName + "' is not bound in the container");
                }
                object value = Resolve(t);
                if (f != null) f.SetValue(obj, value);
                else ((PropertyInfo)m).SetValue(obj, value);
            }
        }

        /// <summary>Injects every MonoBehaviour on gameObject and, if recursive, on its children
        /// (inactive ones too when includeInactive).</summary>
        public void InjectGameObject(GameObject gameObject, bool recursive, bool includeInactive)
        {
            MonoBehaviour[] behaviours = recursive
                ? gameObject.GetComponentsInChildren<MonoBehaviour>(includeInactive)
                : gameObject.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour != null) Inject(behaviour);
            }
        }

        static List<MemberInfo> InjectableMembers(Type type)
        {
            lock (s_members)
            {
                List<MemberInfo> list;
                if (s_members.TryGetValue(type, out list)) return list;
                list = new List<MemberInfo>();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(flags))
                        if (f.IsDefined(typeof(InjectAttribute), true)) list.Add(f);
                    foreach (PropertyInfo p in t.GetProperties(flags))
                        if (p.CanWrite && p.IsDefined(typeof(InjectAttribute), true)) list.Add(p);
                }
                s_members[type] = list;
                return list;
            }
        }

        void Add(Type type, Binding binding)
        {
            // Binding a type twice throws here, at bind time; Zenject allows several bindings for
            // one type and complains only when a single instance of it is resolved.
            if (m_bindings.ContainsKey(type))
                throw new ZenjectException("Type '" + type.FullName + "' is already bound in the container");
            m_bindings[type] = binding;
        }

        internal void BindSingle(Type type)
        {
            if (typeof(Component).IsAssignableFrom(type)) { BindSingleGameObject(type); return; }
            Add(type, new Binding { Make = b =>
            {
                // Only the parameterless constructor is called, so dependencies arrive only
                // through [Inject] fields and properties; Zenject also fills constructor
                // parameters from the container.
                b.Instance = Activator.CreateInstance(type, true);
                Inject(b.Instance);
                return b.Instance;
            } });
        }

        internal void BindSingleGameObject(Type type)
        {
            Add(type, new Binding { Make = b =>
            {
                GameObject go = new GameObject(type.Name);
                go.SetActive(false);
                if (RootTransform != null) go.transform.parent = RootTransform;
                b.Instance = go.AddComponent(type);
                InjectGameObject(go, true, true);
                go.SetActive(true);
                return b.Instance;
            } });
        }

        internal void BindSinglePrefab(Type type, GameObject prefab)
        {
            Add(type, new Binding { Make = b =>
            {
                if (prefab == null)
                    throw new ZenjectException("Cannot make '" + type.FullName + "' with ToSinglePrefab: the prefab is null (not set on the installer)");
                bool active = prefab.activeSelf;
                prefab.SetActive(false);
                GameObject go;
                try { go = UnityEngine.Object.Instantiate(prefab); }
                finally { prefab.SetActive(active); }
                go.name = prefab.name;
                if (RootTransform != null) go.transform.parent = RootTransform;
                foreach (Component c in go.GetComponentsInChildren<Component>(true))
                    if (b.Instance == null && type.IsInstanceOfType(c)) b.Instance = c;
                if (b.Instance == null)
                    throw new ZenjectException("Prefab '" + prefab.name + "' has no component '" + type.FullName + "'");
                InjectGameObject(go, true, true);
                go.SetActive(active);
                return b.Instance;
            } });
        }

        internal void BindSingleMethod(Type type, Func<DiContainer, object> method)
        {
            Add(type, new Binding { Make = b =>
            {
                object result = method(this);
                if (result == null)
                    throw new ZenjectException("ToSingleMethod for '" + type.FullName + "' returned null");
                return result;
            } });
        }
    }

    /// <summary>What Bind&lt;T&gt;() returns: chooses how the single instance of T is made.</summary>
    public class Binder<T>
    {
        readonly DiContainer m_container;

        public Binder(DiContainer container) { m_container = container; }

        /// <summary>new T(), or for a component type a new GameObject carrying it.</summary>
        public void ToSingle() { m_container.BindSingle(typeof(T)); }

        /// <summary>A new GameObject named after T carrying the component T.</summary>
        public void ToSingleGameObject() { m_container.BindSingleGameObject(typeof(T)); }

        /// <summary>An instance of prefab; its component T.</summary>
        public void ToSinglePrefab(GameObject prefab) { m_container.BindSinglePrefab(typeof(T), prefab); }

        /// <summary>The method's result (not injected by the container).</summary>
        public void ToSingleMethod(Func<DiContainer, T> method) { m_container.BindSingleMethod(typeof(T), c => method(c)); }

        public void ToInstance(T instance) { m_container.BindInstance(typeof(T), instance); }
    }
}
