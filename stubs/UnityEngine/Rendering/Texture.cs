// Stand-in for UnityEngine (rendering): Texture, Texture2D, RenderTexture, WebCamTexture; pixels kept as plain data.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int m_width, m_height;
        public virtual int width { get => m_width; set => m_width = value; }
        public virtual int height { get => m_height; set => m_height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f);
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;
        byte[] m_encoded;
        Texture2D m_self;

        // A copy made by Instantiate shares the pixels at first; it takes its own on first use.
        Color[] Px { get { if (!ReferenceEquals(m_self, this)) { m_pixels = (Color[])m_pixels.Clone(); m_self = this; } return m_pixels; } }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            // mipmapCount is 1 with mipmaps and 0 without in this stub; in Unity it is the full
            // number of mip levels, and 1 for a texture without mipmaps.
            m_width = width; m_height = height; this.format = format; mipmapCount = mipmap ? 1 : 0;
            m_pixels = new Color[Math.Max(0, width * height)];
            m_self = this;
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        /// <summary>
        /// Out-of-range coordinates are always clamped here and wrapMode is ignored; Unity clamps
        /// or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => Px.Length == 0 ? Color.clear : Px[Mathf.Clamp(y, 0, m_height - 1) * m_width + Mathf.Clamp(x, 0, m_width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_width && y < m_height) Px[y * m_width + x] = c; }
        public Color[] GetPixels() => (Color[])Px.Clone();
        public Color[] GetPixels(int x, int y, int w, int h)
        {
            Color[] r = new Color[w * h];
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) { if (colors != null) Array.Copy(colors, Px, Math.Min(colors.Length, Px.Length)); }
        public void SetPixels(int x, int y, int w, int h, Color[] colors)
        {
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]);
        }
        public Color32[] GetPixels32() { Color32[] r = new Color32[Px.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_pixels[i]; return r; }
        public void SetPixels32(Color32[] c) { for (int i = 0; i < c.Length && i < Px.Length; i++) Px[i] = c[i]; }
        /// <summary>
        /// Apply does nothing in this stub, because the pixels are only data; in Unity it uploads
        /// the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int w, int h) { m_width = w; m_height = h; m_pixels = new Color[w * h]; m_self = this; return true; }
        public void Compress(bool highQuality) { }

        // Reads from the active render target; nothing is rendered here, so the area reads as clear.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) => ReadPixels(source, destX, destY);
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int j = 0; j < (int)source.height; j++) for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.clear);
        }

        // Plain data form: a small header (width, height) and the RGBA bytes; LoadImage reads the same form back.
        public byte[] EncodeToPNG()
        {
            byte[] b = new byte[8 + Px.Length * 4];
            BitConverter.GetBytes(m_width).CopyTo(b, 0);
            BitConverter.GetBytes(m_height).CopyTo(b, 4);
            for (int i = 0; i < Px.Length; i++)
            {
                Color32 c = m_pixels[i];
                b[8 + i * 4] = c.r; b[9 + i * 4] = c.g; b[10 + i * 4] = c.b; b[11 + i * 4] = c.a;
            }
            return b;
        }
        /// <summary>
        /// Gives the same plain form as EncodeToPNG and ignores quality; Unity writes
        /// JPEG-compressed data.
        /// </summary>
        public byte[] EncodeToJPG() => EncodeToPNG();
        public byte[] EncodeToJPG(int quality) => EncodeToPNG();

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8) return false;
            int w = BitConverter.ToInt32(data, 0), h = BitConverter.ToInt32(data, 4);
            if (w <= 0 || h <= 0 || (long)w * h * 4 + 8 != data.Length)
            {
                // Not our own form (a real image file): keep the bytes, size unknown.
                m_encoded = (byte[])data.Clone();
                return true;
            }
            Resize(w, h);
            for (int i = 0; i < Px.Length; i++)
                Px[i] = new Color32(data[8 + i * 4], data[9 + i * 4], data[10 + i * 4], data[11 + i * 4]);
            return true;
        }
        public bool LoadImage(byte[] data, bool markNonReadable) => LoadImage(data);
        /// <summary>
        /// Ignores the data here; in Unity it fills the texture from the raw bytes.
        /// </summary>
        public void LoadRawTextureData(byte[] data) { }
        public byte[] GetRawTextureData() => m_encoded ?? EncodeToPNG();

        public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); var c = new Color[16]; for (int i = 0; i < 16; i++) c[i] = Color.white; t.SetPixels(c); return t; } }
        public static Texture2D blackTexture { get { var t = new Texture2D(4, 4); var c = new Color[16]; for (int i = 0; i < 16; i++) c[i] = Color.black; t.SetPixels(c); return t; } }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_width = width; m_height = height; this.depth = depth; this.format = format;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool IsCreated() => m_created;
        public bool Create() { m_created = true; return true; }
        public void Release() { m_created = false; }
        public void DiscardContents() { }
        public void SetGlobalShaderProperty(string propertyName) => Shader.SetGlobalTexture(propertyName, this);
        bool m_created;

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depth) => GetTemporary(width, height, depth, RenderTextureFormat.Default);
        /// <summary>
        /// Always makes a new RenderTexture; Unity hands out pooled textures and reuses released
        /// ones.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) =>
            new RenderTexture(width, height, depth, format);
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new RenderTexture(width, height, depth, format, readWrite);
        public static void ReleaseTemporary(RenderTexture t) { t?.Release(); }
    }

    // No camera device here: it never plays.
    public class WebCamTexture : Texture
    {
        public bool isPlaying => false;
        public bool didUpdateThisFrame => false;
        public void Play() { }
        public void Pause() { }
        public void Stop() { }
    }
}
