// Stand-in for UnityEngine (immediate-mode GUI and gizmos): GUI, GUILayout, GUIContent, GUILayoutOption, Gizmos; no-ops (nothing drawn, nothing clicked).
namespace UnityEngine
{
    public class GUIContent
    {
        public string text { get; set; } = "";
        public string tooltip { get; set; } = "";
        public Texture image { get; set; }
        public static GUIContent none => new GUIContent("");
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { text = src.text; tooltip = src.tooltip; image = src.image; }
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static void Label(Rect position, string text) { }
        /// <summary>
        /// This never reports a click in this stub, while Unity's returns true when the user clicks
        /// the button, so code behind a button never runs here.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
        /// <summary>
        /// This returns the given value unchanged, so the user can never flip the toggle here.
        /// </summary>
        public static bool Toggle(Rect position, bool value, string text) => value;
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
    }

    public static class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
