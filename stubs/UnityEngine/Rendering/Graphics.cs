// Stand-in for UnityEngine (rendering): Graphics, QualitySettings, RenderSettings, LightmapSettings; plain values, nothing drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>
        /// All Blit overloads here do nothing, so dest keeps what it held; in Unity they copy
        /// source into dest, through mat's shader when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }

    public static class QualitySettings
    {
        // The engine's default quality list; a fresh desktop player starts at the last one.
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_level = 5;
        public static int GetQualityLevel() => s_level;
        public static void SetQualityLevel(int index) => s_level = Mathf.Clamp(index, 0, names.Length - 1);
        /// <summary>
        /// The applyExpensiveChanges flag is ignored in this stub.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => SetQualityLevel(index);
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static int masterTextureLimit { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static int pixelLightCount { get; set; } = 4;
        public static float shadowDistance { get; set; } = 40f;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static float fogDensity { get; set; } = 0.01f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
        public Texture2D lightmapDir { get; set; }
        public Texture2D lightmapLight { get => lightmapColor; set => lightmapColor = value; }
        public Texture2D lightmapFar { get => lightmapColor; set => lightmapColor = value; }
        public Texture2D lightmapNear { get => lightmapDir; set => lightmapDir = value; }
    }
}
