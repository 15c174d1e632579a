// Stand-in for UnityEngine (engine core): JsonUtility, handed on to Newtonsoft.Json with the engine's field rules
// (public and [SerializeField] fields of serializable types, no properties, no engine-object references).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineFields(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || obj is string || obj is IEnumerable) return "{}";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JsonSerializer.Create(s_settings).Serialize(w, obj);
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return null;
            try { return JsonConvert.DeserializeObject(json, type, s_settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            try { JsonConvert.PopulateObject(json, objectToOverwrite, s_settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        sealed class EngineFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                     && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    chain.Insert(0, t);
                var list = new List<MemberInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (Cloner.IsSerialized(f) && !RefersToObject(f.FieldType)) list.Add(f);
                return list;
            }

            static bool RefersToObject(Type t) =>
                typeof(Object).IsAssignableFrom(t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : t);

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.PropertyName = member.Name;
                p.Readable = p.Writable = true;
                p.Ignored = false;
                p.ValueProvider = new NoNulls(p.ValueProvider, ((FieldInfo)member).FieldType);
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                c.DefaultCreator = () => Cloner.New(objectType);
                c.DefaultCreatorNonPublic = false;
                c.OverrideCreator = null;
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // structs and classes of the engine and of the game are written field by field, never as strings
                if (!objectType.IsPrimitive && !objectType.IsEnum && objectType != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(objectType)
                    && Nullable.GetUnderlyingType(objectType) == null && objectType.Assembly != typeof(object).Assembly)
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }
        }

        // The engine writes a missing string as "" and a missing array or list as [].
        sealed class NoNulls : IValueProvider
        {
            readonly IValueProvider m_inner;
            readonly Type m_type;
            public NoNulls(IValueProvider inner, Type type) { m_inner = inner; m_type = type; }
            public void SetValue(object target, object value) => m_inner.SetValue(target, value);
            public object GetValue(object target)
            {
                object v = m_inner.GetValue(target);
                if (v != null) return v;
                if (m_type == typeof(string)) return "";
                if (m_type.IsArray) return Array.CreateInstance(m_type.GetElementType(), 0);
                if (m_type.IsGenericType && m_type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(m_type);
                // Any other null field, such as a nested serializable class, is written as null
                // here, whereas Unity, whose serializer has no null for such classes, writes an
                // object of default field values.
                return null;
            }
        }
    }
}
