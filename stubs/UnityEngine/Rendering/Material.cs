// Stand-in for UnityEngine (rendering): Material and Shader; properties kept as values, keywords as a set.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<int, float> m_floats = new Dictionary<int, float>();
        Dictionary<int, Color> m_colors = new Dictionary<int, Color>();
        Dictionary<int, Vector4> m_vectors = new Dictionary<int, Vector4>();
        Dictionary<int, Texture> m_textures = new Dictionary<int, Texture>();
        HashSet<string> m_keywords = new HashSet<string>();
        int m_renderQueue = -1;
        Material m_self;

        public Material(Shader shader) { m_self = this; this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            m_self = this; shader = source.shader; name = source.name; m_renderQueue = source.m_renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        // A copy made by Instantiate shares the tables at first; it takes its own on first use.
        void Own()
        {
            if (ReferenceEquals(m_self, this)) return;
            m_floats = new Dictionary<int, float>(m_floats);
            m_colors = new Dictionary<int, Color>(m_colors);
            m_vectors = new Dictionary<int, Vector4>(m_vectors);
            m_textures = new Dictionary<int, Texture>(m_textures);
            m_keywords = new HashSet<string>(m_keywords);
            m_self = this;
        }

        public Shader shader { get; set; }
        public int renderQueue { get => m_renderQueue >= 0 ? m_renderQueue : (shader != null ? shader.renderQueue : 2000); set => m_renderQueue = value; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>
        /// Offset and scale go into two separate vectors under derived names, so GetVector(name +
        /// "_ST") never sees them; in Unity both share that one vector.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 v) => SetVector(name + "_ST_offset", v);
        public Vector2 GetTextureOffset(string name) => GetVector(name + "_ST_offset");
        public void SetTextureScale(string name, Vector2 v) => SetVector(name + "_ST_scale", v);

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// True only once a value has been set on this material. Unity instead asks whether the
        /// shader declares the property, so a property the shader has but nobody has set gives true
        /// there and false here.
        /// </summary>
        public bool HasProperty(int id) => Own2() && (m_floats.ContainsKey(id) || m_colors.ContainsKey(id) || m_vectors.ContainsKey(id) || m_textures.ContainsKey(id));

        public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
        public void SetFloat(int id, float v) { Own(); m_floats[id] = v; }
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int id) => Own2() && m_floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetInt(string name, int v) => SetFloat(name, v);
        public void SetInt(int id, int v) => SetFloat(id, v);
        public int GetInt(string name) => (int)GetFloat(name);

        public void SetColor(string name, Color v) => SetColor(Shader.PropertyToID(name), v);
        public void SetColor(int id, Color v) { Own(); m_colors[id] = v; }
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => Own2() && m_colors.TryGetValue(id, out Color v) ? v : (m_vectors.TryGetValue(id, out Vector4 w) ? (Color)w : Color.white);

        public void SetVector(string name, Vector4 v) => SetVector(Shader.PropertyToID(name), v);
        public void SetVector(int id, Vector4 v) { Own(); m_vectors[id] = v; }
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int id) => Own2() && m_vectors.TryGetValue(id, out Vector4 v) ? v : (m_colors.TryGetValue(id, out Color c) ? (Vector4)c : Vector4.zero);

        public void SetTexture(string name, Texture v) => SetTexture(Shader.PropertyToID(name), v);
        public void SetTexture(int id, Texture v) { Own(); m_textures[id] = v; }
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => Own2() && m_textures.TryGetValue(id, out Texture v) ? v : null;

        public void EnableKeyword(string k) { Own(); m_keywords.Add(k); }
        public void DisableKeyword(string k) { Own(); m_keywords.Remove(k); }
        public bool IsKeywordEnabled(string k) => Own2() && m_keywords.Contains(k);
        public string[] shaderKeywords { get { Own(); var a = new string[m_keywords.Count]; m_keywords.CopyTo(a); return a; } set { Own(); m_keywords.Clear(); if (value != null) m_keywords.UnionWith(value); } }

        bool Own2() { Own(); return true; }

        public void CopyPropertiesFromMaterial(Material m)
        {
            Own(); m.Own();
            foreach (var p in m.m_floats) m_floats[p.Key] = p.Value;
            foreach (var p in m.m_colors) m_colors[p.Key] = p.Value;
            foreach (var p in m.m_vectors) m_vectors[p.Key] = p.Value;
            foreach (var p in m.m_textures) m_textures[p.Key] = p.Value;
            m_keywords.UnionWith(m.m_keywords);
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly HashSet<string> s_keywords = new HashSet<string>();
        static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();

        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Always true in this stub; in Unity it is false when the shader cannot run on the current
        /// GPU.
        /// </summary>
        public bool isSupported => true;

        // A stable id per property name, numbered in order of first use.
        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name ?? "", out int id)) { id = s_ids.Count + 1; s_ids[name ?? ""] = id; }
                return id;
            }
        }

        // Shaders are not loaded from disk; a name gives one shared object.
        public static Shader Find(string name)
        {
            // Unity returns null for a name it cannot find, but here any non-empty name yields a
            // shader.
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_shaders.TryGetValue(name, out Shader s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void EnableKeyword(string k) => s_keywords.Add(k);
        public static void DisableKeyword(string k) => s_keywords.Remove(k);
        public static bool IsKeywordEnabled(string k) => s_keywords.Contains(k);
        public static void SetGlobalFloat(string name, float v) => s_globals[PropertyToID(name)] = v;
        public static void SetGlobalColor(string name, Color v) => s_globals[PropertyToID(name)] = v;
        public static void SetGlobalVector(string name, Vector4 v) => s_globals[PropertyToID(name)] = v;
        public static void SetGlobalTexture(string name, Texture v) => s_globals[PropertyToID(name)] = v;
        public static void SetGlobalTexture(int id, Texture v) => s_globals[id] = v;
        public static void SetGlobalMatrix(string name, Matrix4x4 v) => s_globals[PropertyToID(name)] = v;
        public static void SetGlobalMatrix(int id, Matrix4x4 v) => s_globals[id] = v;
        public static void SetGlobalVectorArray(string name, Vector4[] v) => s_globals[PropertyToID(name)] = v;
        public static void SetGlobalVectorArray(int id, Vector4[] v) => s_globals[id] = v;
        public static void SetGlobalVectorArray(string name, System.Collections.Generic.List<Vector4> v) => s_globals[PropertyToID(name)] = v.ToArray();
        public static void SetGlobalVectorArray(int id, System.Collections.Generic.List<Vector4> v) => s_globals[id] = v.ToArray();
        public static float GetGlobalFloat(string name) => s_globals.TryGetValue(PropertyToID(name), out object o) && o is float f ? f : 0f;
        /// <summary>
        /// Empty here; Unity compiles every shader variant now.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    public sealed class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        public void WarmUp() { isWarmedUp = true; }
    }
}
