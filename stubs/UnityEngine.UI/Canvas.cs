// Stand-in for UnityEngine (UI module): Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility, text and keyboard enums.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    // Holds the tint and alpha that Graphic cross-fades set; nothing is drawn.
    public class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        public bool cull { get; set; }
        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }
        public void Clear() { }
    }

    public static class RectTransformUtility
    {
        // Without a camera (overlay canvas) screen and world points coincide.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        // Offset of the screen point from the rect's position, at the rect's depth; rotation and
        // scale of the rect are not applied.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = screenPoint;
            if (cam != null)
                world = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, Vector3.Distance(cam.transform.position, rect.position)));
            localPoint = world - rect.position;
            return true;
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public class TouchScreenKeyboard
    {
        // No on-screen keyboard headless; the start or a test may set it to act out one.
        public static bool visible { get; set; }
    }
}
