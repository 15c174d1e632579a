// Stand-in for UnityEngine (engine core): GameObject.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal int m_scene;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.Exists(components, t => t == typeof(RectTransform)))
        {
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            m_name = name ?? "";
            m_scene = SceneManager.CreationHandle;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.s_gameObjects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_transform;
        public Scene scene => new Scene(m_transform.root.gameObject.m_scene);
        /// <summary>
        /// Any int is accepted here, unlike Unity, which rejects a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is stored as the tag here, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = value; }
        public bool CompareTag(string tag) => m_tag == tag;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_destroyed && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            if (before != activeInHierarchy) PropagateActive(!before);
        }

        // This object's activeInHierarchy has just become `active`: wake/enable or disable its behaviours and its children's.
        internal void PropagateActive(bool active)
        {
            foreach (Component c in m_components.ToArray())
            {
                if (active != activeInHierarchy) return;
                if (c is MonoBehaviour mb) { if (active) mb.Activate(); else mb.Deactivate(true); }
            }
            foreach (Transform child in m_transform.m_children.ToArray())
                if (child.gameObject.m_activeSelf && active == activeInHierarchy) child.gameObject.PropagateActive(active);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (m_destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_transform is RectTransform)) ToRect();
                return m_transform;
            }
            foreach (object attr in componentType.GetCustomAttributes(true))
            {
                if (attr.GetType().Name != "RequireComponent") continue;
                foreach (FieldInfo f in attr.GetType().GetFields())
                    if (f.FieldType == typeof(Type) && f.GetValue(attr) is Type req && GetComponent(req) == null) AddComponent(req);
                foreach (PropertyInfo p in attr.GetType().GetProperties())
                    if (p.PropertyType == typeof(Type) && p.GetValue(attr) is Type req && GetComponent(req) == null) AddComponent(req);
            }
            Component c = AddComponentRaw(componentType);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        internal Component AddComponentRaw(Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t)) return m_transform;
            var c = (Component)Cloner.New(t);
            Cloner.FillSerialized(c);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.s_behaviours.Add(mb);
            return c;
        }

        void ToRect()
        {
            Transform old = m_transform;
            var rt = new RectTransform { m_gameObject = this, m_parent = old.m_parent };
            rt.m_localPosition = old.m_localPosition; rt.m_localRotation = old.m_localRotation; rt.m_localScale = old.m_localScale;
            rt.m_children.AddRange(old.m_children);
            foreach (Transform c in rt.m_children) c.m_parent = rt;
            if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            m_transform = rt;
            m_components[0] = rt;
            old.m_destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
                if ((c.GetType().Name == type || c.GetType().FullName == type) && !c.m_destroyed) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => Collect<T>(false, false, true).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(Collect<T>(false, false, true)); }
        public Component[] GetComponents(Type type) => CollectT(type, false, false, true);
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = Collect<T>(true, includeInactive, false); return l.Count > 0 ? l[0] : default; }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) { var l = CollectT(type, true, includeInactive, false); return l.Length > 0 ? l[0] : null; }
        public T[] GetComponentsInChildren<T>() => Collect<T>(true, false, true).ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Collect<T>(true, includeInactive, true).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(Collect<T>(true, includeInactive, true)); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public Component[] GetComponentsInChildren(Type type) => CollectT(type, true, false, true);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => CollectT(type, true, includeInactive, true);
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { var l = Parents<T>(includeInactive, false); return l.Count > 0 ? l[0] : default; }
        public Component GetComponentInParent(Type type) => GetComponentInParent<Component>(type, false);
        public T[] GetComponentsInParent<T>() => Parents<T>(false, true).ToArray();
        public T[] GetComponentsInParent<T>(bool includeInactive) => Parents<T>(includeInactive, true).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(Parents<T>(includeInactive, true)); }

        T GetComponentInParent<T>(Type type, bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    if (t.gameObject.GetComponent(type) is T c) return c;
            return default;
        }

        List<T> Parents<T>(bool includeInactive, bool all)
        {
            var list = new List<T>();
            for (Transform t = m_transform; t != null && (all || list.Count == 0); t = t.m_parent)
                if (includeInactive || t.gameObject.activeInHierarchy) t.gameObject.AddOwn(list, typeof(T), all);
            return list;
        }

        Component[] CollectT(Type type, bool children, bool inactive, bool all)
        {
            var list = new List<Component>();
            Walk(list, type, children, inactive, all);
            return list.ToArray();
        }

        List<T> Collect<T>(bool children, bool inactive, bool all)
        {
            var list = new List<T>();
            Walk(list, typeof(T), children, inactive, all);
            return list;
        }

        void AddOwn<T>(List<T> list, Type type, bool all)
        {
            foreach (Component c in m_components)
            {
                if (!all && list.Count > 0) return;
                if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            }
        }

        void Walk<T>(List<T> list, Type type, bool children, bool inactive, bool all)
        {
            if (!children) { AddOwn(list, type, all); return; }
            if (!inactive && !activeInHierarchy) return;
            AddOwn(list, type, all);
            foreach (Transform child in m_transform.m_children)
            {
                if (!all && list.Count > 0) return;
                child.gameObject.Walk(list, type, true, inactive, all);
            }
        }

        // ---- messages ----
        public void SendMessage(string methodName) => EngineLoop.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, 0);
        public void SendMessage(string methodName, object value) => EngineLoop.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, 0);
        public void SendMessage(string methodName, SendMessageOptions options) => EngineLoop.Send(this, methodName, null, false, options, 0);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => EngineLoop.Send(this, methodName, value, true, options, 0);
        public void BroadcastMessage(string methodName) => EngineLoop.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, 1);
        public void BroadcastMessage(string methodName, object parameter) => EngineLoop.Send(this, methodName, parameter, true, SendMessageOptions.RequireReceiver, 1);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => EngineLoop.Send(this, methodName, null, false, options, 1);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => EngineLoop.Send(this, methodName, parameter, true, options, 1);
        public void SendMessageUpwards(string methodName) => EngineLoop.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, -1);
        public void SendMessageUpwards(string methodName, object value) => EngineLoop.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, -1);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => EngineLoop.Send(this, methodName, null, false, options, -1);
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => EngineLoop.Send(this, methodName, value, true, options, -1);

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject go in EngineLoop.s_gameObjects)
                if (go.activeInHierarchy && Matches(go.m_transform, parts, parts.Length - 1, rooted)) return go;
            return null;
        }

        static bool Matches(Transform t, string[] parts, int i, bool rooted)
        {
            if (i < 0 || (rooted && i == 0 && parts[0] == "")) return !rooted || t == null;
            if (t == null || t.gameObject.m_name != parts[i]) return false;
            return i == 0 && !rooted ? true : Matches(t.m_parent, parts, i - 1, rooted);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that no object carries gives null here, also when the tag is not defined at all;
        /// Unity throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineLoop.s_gameObjects)
                if (go.activeInHierarchy && go.m_tag == tag) return go;
            return null;
        }
        /// <summary>
        /// An undefined tag gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.s_gameObjects.FindAll(go => go.activeInHierarchy && go.m_tag == tag).ToArray();
    }
}
