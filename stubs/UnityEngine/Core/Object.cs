// Stand-in for UnityEngine (engine core): Object, with the engine's null rules, Instantiate, Destroy and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal int m_id = --s_nextId;
        internal bool m_destroyed;
        internal string m_name = "";

        public virtual string name { get => m_name; set => m_name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override string ToString() => Alive(this) ? name + " (" + GetType().FullName + ")" : "null";

        internal Object CloneRaw()
        {
            var o = (Object)MemberwiseClone();
            o.m_id = --s_nextId;
            return o;
        }

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = !Alive(a), bn = !Alive(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            EngineLoop.s_destroyQueue.Add((obj, t > 0 ? Time.time + t : float.NegativeInfinity));
        }
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);
        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub, whereas Unity refuses to destroy
        /// an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => EngineLoop.DestroyNow(obj);
        public static void DestroyObject(Object obj) => Destroy(obj);
        public static void DestroyObject(Object obj, float t) => Destroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!Alive(go)) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_scene = SceneManagement.SceneManager.DontDestroyHandle;
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Live(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Live(type)) return o;
            return null;
        }
        // An array of the asked type, as the engine's, so that callers may cast it to T[].
        public static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>(Live(type));
            var array = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Count);
            list.CopyTo(array);
            return array;
        }

        static IEnumerable<Object> Live(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component)))
            {
                foreach (GameObject go in EngineLoop.s_gameObjects.ToArray())
                {
                    if (go.m_destroyed || !go.activeInHierarchy) continue;
                    if (type.IsInstanceOfType(go)) yield return go;
                    foreach (Component c in go.m_components.ToArray())
                        if (type.IsInstanceOfType(c) && !c.m_destroyed) yield return c;
                }
            }
            foreach (ScriptableObject so in EngineLoop.s_scriptables.ToArray())
                if (type.IsInstanceOfType(so) && !so.m_destroyed) yield return so;
        }
    }
}
