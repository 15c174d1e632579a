// Stand-in for UnityEngine (rendering): Camera with real projection math (OpenGL-style clip space); nothing is rendered.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_cameras = new List<Camera>();
        readonly Dictionary<CameraEvent, List<CommandBuffer>> m_buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        Matrix4x4? m_projection;
        float? m_aspect;

        public Camera() { lock (s_cameras) s_cameras.Add(this); }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; } = true;
        public Shader replacementShader { get; private set; }
        public int renderCount { get; private set; }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                Rect r = rect;
                return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
            }
            set { float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height; rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect
        {
            get { if (m_aspect.HasValue) return m_aspect.Value; Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
            set => m_aspect = value;
        }
        public void ResetAspect() => m_aspect = null;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_projection.HasValue) return m_projection.Value;
                float n = nearClipPlane, f = farClipPlane, a = aspect;
                Matrix4x4 m = new Matrix4x4();
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * a); m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                }
                else
                {
                    float c = 1f / Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                    m.m00 = c / a; m.m11 = c;
                    m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                }
                return m;
            }
            set => m_projection = value;
        }
        public void ResetProjectionMatrix() => m_projection = null;

        // View space looks down -z, as the engine has it.
        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(p);
            Vector4 c = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = c.w != 0f ? c.w : 1f;
            return new Vector3((c.x / w + 1f) / 2f, (c.y / w + 1f) / 2f, -v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 vp = WorldToViewportPoint(p);
            Rect r = pixelRect;
            return new Vector3(r.x + vp.x * r.width, r.y + vp.y * r.height, vp.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 vp)
        {
            float nx = vp.x * 2f - 1f, ny = vp.y * 2f - 1f, d = vp.z, vx, vy;
            if (orthographic) { vx = nx * orthographicSize * aspect; vy = ny * orthographicSize; }
            else
            {
                Matrix4x4 p = projectionMatrix;
                vx = nx * d / p.m00 + p.m02 * d / p.m00; vy = ny * d / p.m11 + p.m12 * d / p.m11;
            }
            return cameraToWorldMatrix.MultiplyPoint3x4(new Vector3(vx, vy, -d));
        }
        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (s.x - r.x) / r.width : 0f, r.height != 0f ? (s.y - r.y) / r.height : 0f, s.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 vp)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + vp.x * r.width, r.y + vp.y * r.height, vp.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));
        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 a = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), b = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane + 1f));
            return new Ray(a, b - a);
        }
        public Ray ViewportPointToRay(Vector3 vp) => ScreenPointToRay(ViewportToScreenPoint(vp));

        /// <summary>
        /// Render only counts the call in renderCount; Unity's Camera.Render draws the camera into
        /// its target.
        /// </summary>
        public void Render() { renderCount++; }
        /// <summary>
        /// The replacementTag argument is ignored here and only the shader is kept; in Unity the
        /// tag decides which subshader replaces each object's shader.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; }
        public void ResetReplacementShader() { replacementShader = null; }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!m_buffers.TryGetValue(evt, out var l)) m_buffers[evt] = l = new List<CommandBuffer>();
            l.Add(buffer);
        }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { if (m_buffers.TryGetValue(evt, out var l)) l.Remove(buffer); }
        public void RemoveCommandBuffers(CameraEvent evt) => m_buffers.Remove(evt);
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => m_buffers.TryGetValue(evt, out var l) ? l.ToArray() : new CommandBuffer[0];

        // Cameras that are alive, enabled and active, in the order they were made.
        static List<Camera> Live()
        {
            lock (s_cameras)
            {
                s_cameras.RemoveAll(c => c == null);
                return s_cameras.FindAll(c => c.isActiveAndEnabled);
            }
        }
        public static Camera main => Live().Find(c => c.gameObject.CompareTag("MainCamera"));
        /// <summary>
        /// Always null in this stub; in Unity Camera.current is the camera being rendered while
        /// render callbacks run.
        /// </summary>
        public static Camera current => null;
        public static int allCamerasCount => Live().Count;
        public static Camera[] allCameras => Live().ToArray();
        public static int GetAllCameras(Camera[] cameras)
        {
            List<Camera> l = Live();
            int n = System.Math.Min(l.Count, cameras.Length);
            for (int i = 0; i < n; i++) cameras[i] = l[i];
            return n;
        }
    }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowNearPlane { get; set; } = 0.2f;
        public int cullingMask { get; set; } = -1;
        public Flare flare { get; set; }
        public Texture cookie { get; set; }
    }

    public sealed class LensFlare : Behaviour
    {
        public Flare flare { get; set; }
        public float brightness { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float fadeSpeed { get; set; } = 3f;
    }
}
