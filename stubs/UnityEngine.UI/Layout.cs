// Stand-in for UnityEngine.UI: layout components (groups, LayoutElement, ContentSizeFitter), LayoutUtility, CanvasScaler, GraphicRaycaster.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Layout components hold their settings; children are not moved.
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandHeight { get; set; } = true;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    // -1 means "not set".
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here; Unity queues the layout for rebuild at the next canvas update.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) { return GetPreferred(rect, true); }
        public static float GetPreferredHeight(RectTransform rect) { return GetPreferred(rect, false); }

        // An enabled LayoutElement's value when set, else the Text's own size, else 0.
        static float GetPreferred(RectTransform rect, bool width)
        {
            // Unity asks every layout element on the object, Image included, and takes the value
            // of the highest priority; here only a LayoutElement and a Text count.
            if (rect == null) return 0f;
            LayoutElement e = rect.GetComponent<LayoutElement>();
            if (e != null && e.enabled)
            {
                float v = width ? e.preferredWidth : e.preferredHeight;
                if (v >= 0f) return v;
            }
            Text t = rect.GetComponent<Text>();
            if (t == null || !t.enabled) return 0f;
            return width ? t.preferredWidth : t.preferredHeight;
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }
}
