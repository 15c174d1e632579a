// Stand-in for UnityEngine.EventSystems: UIBehaviour, EventSystem, event data and handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Base of the UI components: the engine's lifecycle messages as overridable methods.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
        public GameObject selectedObject { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    // Enabled systems in order of enabling; current is the first. Nothing is drawn headless, so a
    // raycast hits nothing and the pointer is over no UI object.
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        GameObject m_Selected;

        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set
            {
                if (value == null) return;
                s_Systems.Remove(value);
                s_Systems.Insert(0, value);
            }
        }

        protected override void OnEnable() { base.OnEnable(); if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        // Selects the object and sends ISelectHandler.OnSelect to its components.
        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_Selected == selected) return;
            m_Selected = selected;
            if (selected == null) return;
            var data = new BaseEventData(this) { selectedObject = selected };
            foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
        }

        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { raycastResults.Clear(); }
    }

    // Input modules: markers; the start and tests drive UI through Button.Press and the like.
    public class StandaloneInputModule : UIBehaviour { }
    public class TouchInputModule : UIBehaviour { }
}
