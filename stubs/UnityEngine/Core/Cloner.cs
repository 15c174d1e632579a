// Stand-in for UnityEngine (engine core): the copying behind Object.Instantiate and the engine's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly Stubs = typeof(Object).Assembly;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Whether the engine serializes this field: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType);

        internal static bool SerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
            return Element(t);
        }

        static bool Element(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (!typeof(Delegate).IsAssignableFrom(t) && !t.IsArray && !t.IsInterface &&
             (t.Assembly == Stubs || (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)));

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so)
            {
                var c = (ScriptableObject)New(so.GetType());
                c.name = so.name + "(Clone)";
                CopyFields(so, c, map);
                ScriptableObject.Init(c);
                return c;
            }
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = original.CloneRaw();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = CopyTree(src, map);
            root.m_activeSelf = false;
            foreach (var kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component sc) CopyFields(sc, kv.Value, map);
            Transform t = root.transform;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
                if (pos == null && worldStays) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            }
            else if (pos == null && src.transform.m_parent != null) { t.position = src.transform.position; t.rotation = src.transform.rotation; }
            if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
            root.m_name = src.name + "(Clone)";
            root.m_activeSelf = src.m_activeSelf;
            if (root.activeInHierarchy) root.PropagateActive(true);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.m_name, src.transform is RectTransform);
            go.m_activeSelf = src.m_activeSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            for (int i = 1; i < src.m_components.Count; i++)
            {
                Component c = src.m_components[i];
                if (!c.m_destroyed) map[c] = go.AddComponentRaw(c.GetType());
            }
            foreach (Transform child in src.transform.m_children.ToArray())
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.m_parent = go.transform;
                go.transform.m_children.Add(childCopy.transform);
            }
            return go;
        }

        // Stand-in types: every field but readonly ones and delegates (listeners added at run time are not copied);
        // game types: only the fields the engine serializes.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).m_enabled = b.m_enabled;
            for (Type t = src.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool stub = t.Assembly == Stubs;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (t == typeof(Transform) && (f.Name == "m_parent" || f.Name == "m_children")) continue;
                    if (stub ? f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) : !IsSerialized(f) && !InspectorSerialized(src, f)) continue;
                    f.SetValue(dst, Copy(f.GetValue(src), map));
                }
            }
        }

        // FullInspector's serializer keeps a behaviour's public and [SerializeField] fields of any type, dictionaries
        // and sets too.
        static bool InspectorSerialized(object src, FieldInfo f) =>
            src is FullInspector.BaseBehavior<FullInspector.FullSerializerSerializer> && !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type || t.IsValueType) return v;
            // Through the map, fields that point to one plain object still share a single copy,
            // and cycles end. Unity's inline serialization gives each field its own copy.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a && a.Rank == 1)
            {
                var n = (Array)a.Clone();
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                object n = Activator.CreateInstance(t);
                map[v] = n;
                MethodInfo add = t.GetMethod("Add");
                foreach (object e in (IEnumerable)v) add.Invoke(n, new[] { Copy(e, map) });
                return n;
            }
            if (v is IDictionary d && t.IsGenericType)
            {
                var n = (IDictionary)Activator.CreateInstance(t);
                map[v] = n;
                foreach (DictionaryEntry e in d) n[Copy(e.Key, map)] = Copy(e.Value, map);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (object e in (IList)v) n.Add(Copy(e, map));
                return n;
            }
            if (!t.IsAbstract && (t.Assembly == Stubs || (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)))
            {
                object n = New(t);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }

        // What the engine's deserialization leaves in a new game object's serialized fields: no
        // nulls but for object references (strings empty, arrays and lists empty, serializable
        // classes made, to the engine's depth limit).
        internal static void FillSerialized(object o, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = o.GetType(); t != null && t.Assembly != Stubs && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    Type ft = f.FieldType;
                    if (IsSerialized(f) && ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && ft.Assembly != Stubs && ft.IsDefined(typeof(SerializableAttribute), false))
                    {
                        // A serializable struct's own fields are filled the same way.
                        object s = f.GetValue(o);
                        FillSerialized(s, depth + 1);
                        f.SetValue(o, s);
                        continue;
                    }
                    if (!IsSerialized(f) || ft.IsValueType || typeof(Object).IsAssignableFrom(ft) || f.GetValue(o) != null) continue;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (!ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object v = Activator.CreateInstance(ft);
                        if (!ft.IsGenericType) FillSerialized(v, depth + 1);
                        f.SetValue(o, v);
                    }
                }
        }

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
    }
}
