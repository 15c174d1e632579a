// Stand-in for UnityEngine.Rendering: CommandBuffer and its enums; commands are counted, not executed.
using System;

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }

    public struct RenderTargetIdentifier
    {
        public BuiltinRenderTextureType type;
        public Texture texture;
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType t) => new RenderTargetIdentifier { type = t };
        public static implicit operator RenderTargetIdentifier(Texture t) => new RenderTargetIdentifier { texture = t };
    }

    public class CommandBuffer : IDisposable
    {
        public string name { get; set; } = "";
        /// <summary>
        /// Derived as 16 bytes per counted command, so three commands give 48; Unity reports the
        /// size of the buffer's real data.
        /// </summary>
        public int sizeInBytes => commandCount * 16;
        public int commandCount { get; private set; }

        public void Clear() { commandCount = 0; }
        public void Release() { Clear(); }
        public void Dispose() { Release(); }
        public void SetRenderTarget(RenderTargetIdentifier rt) { commandCount++; }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { commandCount++; }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) { commandCount++; }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { commandCount++; }
        public void DrawRenderer(Renderer renderer, Material material) { commandCount++; }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { commandCount++; }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { commandCount++; }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { commandCount++; }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { commandCount++; }
        public void SetGlobalVector(string name, Vector4 value) { commandCount++; }
        public void SetGlobalMatrix(string name, Matrix4x4 value) { commandCount++; }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { commandCount++; }
        public void SetViewport(Rect pixelRect) { commandCount++; }
    }
}
