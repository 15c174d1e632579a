// Stand-in for UnityEngine (rendering assets): Sprite, Mesh, BoneWeight, Font, Flare; plain data.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            // the pivot argument is relative (0..1); the property is in pixels
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public struct BoneWeight
    {
        public float weight0, weight1, weight2, weight3;
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        List<int[]> m_sub = new List<int[]> { new int[0] };
        Vector4[][] m_uv = new Vector4[8][];
        Mesh m_self;

        public Mesh() { m_self = this; }
        // A copy made by Instantiate shares the tables at first; it takes its own on first use.
        void Own() { if (!ReferenceEquals(m_self, this)) { m_sub = new List<int[]>(m_sub); m_uv = (Vector4[][])m_uv.Clone(); m_self = this; } }
        List<int[]> m_submeshes { get { Own(); return m_sub; } }
        Vector4[][] m_uvs { get { Own(); return m_uv; } }

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set { m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public int vertexCount => m_vertices.Length;
        /// <summary>
        /// Unlike vertices, normals, tangents and colors keep the very array passed in and hand
        /// back the same array, so changing that array changes the mesh, while Unity copies on both
        /// get and set.
        /// </summary>
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get => GetUV2(0); set => SetUV2(0, value); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUV2(1, value); }
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32
        {
            get { Color32[] r = new Color32[colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = colors[i]; return r; }
            set { Color[] r = new Color[value?.Length ?? 0]; for (int i = 0; i < r.Length; i++) r[i] = value[i]; colors = r; }
        }
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        /// <summary>
        /// There is no check that indices fall inside the vertex count, while Unity logs an error
        /// and rejects such a list.
        /// </summary>
        public int[] triangles { get => (int[])m_submeshes[0].Clone(); set => m_submeshes[0] = (int[])(value ?? new int[0]).Clone(); }
        // Blend shapes come from model files, which are not here.
        public int blendShapeCount => 0;
        public string GetBlendShapeName(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        Vector2[] GetUV2(int ch) { Vector4[] u = m_uvs[ch] ?? new Vector4[0]; Vector2[] r = new Vector2[u.Length]; for (int i = 0; i < r.Length; i++) r[i] = u[i]; return r; }
        void SetUV2(int ch, Vector2[] v) { Vector4[] r = new Vector4[v?.Length ?? 0]; for (int i = 0; i < r.Length; i++) r[i] = v[i]; m_uvs[ch] = r; }
        public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); if (m_uvs[channel] != null) uvs.AddRange(m_uvs[channel]); }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(GetUV2(channel)); }
        public void SetUVs(int channel, List<Vector4> uvs) => m_uvs[channel] = uvs.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => SetUV2(channel, uvs.ToArray());

        public int subMeshCount
        {
            get => m_submeshes.Count;
            set { while (m_submeshes.Count < value) m_submeshes.Add(new int[0]); if (value >= 1 && m_submeshes.Count > value) m_submeshes.RemoveRange(value, m_submeshes.Count - value); }
        }
        public int[] GetTriangles(int submesh) => (int[])m_submeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public void SetTriangles(int[] tris, int submesh) { subMeshCount = Math.Max(subMeshCount, submesh + 1); m_submeshes[submesh] = (int[])tris.Clone(); }
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        /// <summary>
        /// The topology is ignored and the indices are stored as triangles, while Unity keeps the
        /// given topology.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetTriangles(indices, submesh);
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> v) => normals = v.ToArray();
        public void SetColors(List<Color> c) => colors = c.ToArray();

        public void Clear()
        {
            m_vertices = new Vector3[0]; m_submeshes.Clear(); m_submeshes.Add(new int[0]);
            normals = new Vector3[0]; tangents = new Vector4[0]; colors = new Color[0]; boneWeights = new BoneWeight[0];
            for (int i = 0; i < m_uvs.Length; i++) m_uvs[i] = null;
        }
        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }
        /// <summary>
        /// Normals and tangents are not computed in this stub, while Unity derives them from the
        /// mesh geometry.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        /// <summary>
        /// This does nothing here, so the mesh stays readable, while Unity with true frees the CPU
        /// copy and makes the mesh no longer readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public sealed class Font : Object
    {
        public Material material { get; set; }
        public int fontSize { get; set; }
        public bool dynamic => true;
        public void RequestCharactersInTexture(string characters, int size = 0) { }
    }

    public sealed class Flare : Object { }
}
