// Stand-in for UnityEngine.UI: Graphic and its kinds (Image, RawImage, Text), mesh data and mesh effects.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Holds what is set on it; nothing is drawn. Cross-fades set the canvas renderer's final value at once.
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;
        Material m_Material;

        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        // -1 while the graphic is not shown.
        public int depth { get { return IsActive() ? 0 : -1; } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public virtual Material defaultMaterial
        {
            get
            {
                if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("UI/Default"));
                return s_DefaultMaterial;
            }
        }
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
        /// <summary>
        /// This is always null here, while Unity's Graphic returns its shared white texture.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// These do nothing here, so a change never leads to a rebuild, while in Unity UI they
        /// register the graphic with the canvas update registry for a layout, vertex or material
        /// rebuild.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CanvasRenderer r = canvasRenderer;
            if (!useAlpha) targetColor.a = r.GetAlpha();
            r.SetColor(targetColor);
        }

        // Builds the mesh into a fresh VertexHelper, as the canvas would before drawing.
        protected virtual void UpdateGeometry() { OnPopulateMesh(new VertexHelper()); }

        // One quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            RectTransform rt = rectTransform;
            if (rt == null) return;
            Rect r = rt.rect;
            vh.AddQuad(r.xMin, r.yMin, r.xMax, r.yMax, color);
        }

        [Obsolete("Use OnPopulateMesh(VertexHelper vh) instead.")]
        protected virtual void OnPopulateMesh(Mesh m)
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            vh.FillMesh(m);
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        Sprite m_OverrideSprite;
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        // Reads back the sprite when no override is set.
        public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { m_OverrideSprite = value; } }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillClockwise { get; set; } = true;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        public override Texture mainTexture
        {
            get
            {
                Sprite s = overrideSprite;
                if (s != null) return s.texture;
                Material m = material;
                // This gives null when the material has no texture, while Unity's Image falls back
                // to the shared white texture that Graphic keeps for this case.
                return m != null ? m.mainTexture : null;
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture { get { return texture; } }
    }

    // Text kept as set. Sizes use a fixed-pitch measure: each character is half the font size wide
    // and each line one font size high; rich-text tags count as characters. Glyph quads do not wrap.
    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public VerticalWrapMode verticalOverflow { get; set; }

        string[] Lines { get { return m_Text.Split('\n'); } }
        public virtual float preferredWidth
        {
            get { int n = 0; foreach (string l in Lines) n = Math.Max(n, l.Length); return n * fontSize * 0.5f; }
        }
        // Lines wrap at the rect's width.
        public virtual float preferredHeight
        {
            get
            {
                if (m_Text.Length == 0) return 0f;
                RectTransform rt = rectTransform;
                float width = rt != null ? rt.rect.width : 0f;
                int perLine = width > 0f ? Math.Max(1, (int)(width / (fontSize * 0.5f))) : int.MaxValue;
                int n = 0;
                foreach (string l in Lines) n += l.Length == 0 ? 1 : (l.Length - 1) / perLine + 1;
                return n * fontSize;
            }
        }

        // One quad per character (top-left, top-right, bottom-right, bottom-left; six stream
        // vertices), laid out from the rect's top left.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            RectTransform rt = rectTransform;
            Rect r = rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
            float w = fontSize * 0.5f, y = r.yMax;
            foreach (string line in Lines)
            {
                for (int i = 0; i < line.Length; i++)
                    vh.AddQuad(r.xMin + i * w, y, r.xMin + (i + 1) * w, y - fontSize, color);
                y -= fontSize;
            }
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;

        public static UIVertex simpleVert = new UIVertex { color = new Color32(255, 255, 255, 255) };
    }

    // A real list of vertices and triangle indices.
    public class VertexHelper
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public VertexHelper() { }

        // Takes the mesh's vertices (positions, colours, uvs) and triangles.
        public VertexHelper(Mesh m)
        {
            Vector3[] p = m.vertices;
            Color[] c = m.colors;
            Vector2[] uv = m.uv;
            for (int i = 0; i < p.Length; i++)
            {
                UIVertex v = UIVertex.simpleVert;
                v.position = p[i];
                if (i < c.Length) v.color = c[i];
                if (i < uv.Length) v.uv0 = uv[i];
                m_Verts.Add(v);
            }
            m_Indices.AddRange(m.triangles);
        }

        public int currentVertCount { get { return m_Verts.Count; } }
        public int currentIndexCount { get { return m_Indices.Count; } }

        public void Clear() { m_Verts.Clear(); m_Indices.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Verts[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Verts[i] = vertex; }

        public void AddVert(UIVertex v) { m_Verts.Add(v); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            UIVertex v = UIVertex.simpleVert;
            v.position = position; v.color = color; v.uv0 = uv0;
            m_Verts.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = m_Verts.Count;
            for (int i = 0; i < 4; i++) m_Verts.Add(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            foreach (UIVertex v in verts) { m_Indices.Add(m_Verts.Count); m_Verts.Add(v); }
        }

        // One vertex per triangle corner, three per triangle.
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Verts[i]);
        }

        // Corners (x0,y0), (x1,y0), (x1,y1), (x0,y1) as two triangles.
        internal void AddQuad(float x0, float y0, float x1, float y1, Color c)
        {
            int start = m_Verts.Count;
            AddVert(new Vector3(x0, y0, 0f), c, new Vector2(0f, 0f));
            AddVert(new Vector3(x1, y0, 0f), c, new Vector2(1f, 0f));
            AddVert(new Vector3(x1, y1, 0f), c, new Vector2(1f, 1f));
            AddVert(new Vector3(x0, y1, 0f), c, new Vector2(0f, 1f));
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        public void FillMesh(Mesh mesh)
        {
            // No vertex count is checked here, while Unity UI's FillMesh throws an
            // ArgumentException once the helper holds 65000 vertices or more.
            int n = m_Verts.Count;
            var pos = new Vector3[n];
            var col = new Color[n];
            var uv = new Vector2[n];
            for (int i = 0; i < n; i++) { pos[i] = m_Verts[i].position; col[i] = m_Verts[i].color; uv[i] = m_Verts[i].uv0; }
            mesh.Clear();
            mesh.vertices = pos;
            mesh.colors = col;
            mesh.uv = uv;
            mesh.triangles = m_Indices.ToArray();
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }

    // Holds its settings; the shadow geometry is not added since nothing is drawn.
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }

    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }
}
