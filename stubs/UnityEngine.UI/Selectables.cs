// Stand-in for UnityEngine.UI: Selectable and the controls (Button, Toggle, Slider, Scrollbar, InputField), ScrollRect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get; set; }

        // False when this or an enabled CanvasGroup above it is not interactable.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            // Keeps climbing past a CanvasGroup with ignoreParentGroups set; in Unity such a group
            // stops the climb.
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A tap on the button: raises onClick when the button is active and interactable.
        public void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }

        /// <summary>
        /// eventData is ignored here; Unity's Button reacts only to the left pointer button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn = true;
        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }

        // A tap on the toggle: flips it when active and interactable.
        public void Press()
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        /// <summary>
        /// eventData is ignored here; Unity's Toggle reacts only to the left pointer button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float m_Min, m_Max = 1f, m_Value;
        bool m_Whole;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get { return m_Min; } set { m_Min = value; Set(m_Value); } }
        public float maxValue { get { return m_Max; } set { m_Max = value; Set(m_Value); } }
        public bool wholeNumbers { get { return m_Whole; } set { m_Whole = value; Set(m_Value); } }
        public virtual float value { get { return m_Value; } set { Set(value); } }

        // Clamps to the range (rounded when whole numbers) and raises onValueChanged on a change.
        void Set(float v)
        {
            v = Mathf.Clamp(v, m_Min, m_Max);
            if (m_Whole) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        float m_Value;
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set { value = Mathf.Clamp01(value); if (value == m_Value) return; m_Value = value; onValueChanged.Invoke(value); }
        }
    }

    public class InputField : Selectable
    {
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum InputType { Standard, AutoCorrect, Password }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        string m_Text = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public InputType inputType { get; set; }
        public TouchScreenKeyboardType keyboardType { get; set; }
        public int characterLimit { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        // Typing: cut to characterLimit (0 = none), shown in textComponent, onValueChanged on a change.
        public string text
        {
            get { return m_Text; }
            set
            {
                // characterValidation is not applied to a set text here; Unity's InputField
                // filters the set text through it.
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (value == m_Text) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = inputType == InputType.Password ? new string('*', value.Length) : value;
                onValueChanged.Invoke(value);
            }
        }

        // The user finishes editing (submit or leaving the field): raises onEndEdit with the text.
        public void EndEdit()
        {
            if (IsActive() && IsInteractable()) onEndEdit.Invoke(m_Text);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        Vector2 m_Position;
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float decelerationRate { get; set; } = 0.135f;
        public Vector2 velocity { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        // Kept as set (0 = left/bottom, 1 = right/top); onValueChanged on a change.
        public Vector2 normalizedPosition
        {
            get { return m_Position; }
            // Only stored here; in Unity the getter is computed from the content and viewport
            // bounds and the setter moves the content.
            set { if (value.x == m_Position.x && value.y == m_Position.y) return; m_Position = value; onValueChanged.Invoke(value); }
        }
        public float horizontalNormalizedPosition { get { return m_Position.x; } set { normalizedPosition = new Vector2(value, m_Position.y); } }
        public float verticalNormalizedPosition { get { return m_Position.y; } set { normalizedPosition = new Vector2(m_Position.x, value); } }
    }
}
