/*
 * Builds a popup window from a message description. A factory maps each document element type to a
 * visual widget. The window lays out a title row, the content widgets and a column of action
 * buttons, and a button click sends a merged dictionary to a callback. BuildMessage stores the
 * context and resources in static fields on VisualFactory and VisualObject before it builds any
 * widget, because widget constructors read those statics. Text inputs and checkboxes register
 * themselves with the popup context as they are built, which is how performAction later collects
 * every form value.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SeldeVik {
/// <summary>
/// A text input built as a GameObject tree: a clear holder, a sliced background that carries the
/// InputField, a label Text and a placeholder Text nested under the label. Both constructors end in
/// realise, so the margins, font size, placeholder and content type must be set before that call.
/// </summary>
public class VisualTextInput : VisualInput {
    Image holder;
    Text txt;
    InputField inputField;
    float margin;
    MarginSpec marginSpec;
    public float marginTop;
    public float marginBottom;
    /// <summary>
    /// Left and right default to 5 while top and bottom default to 0, so an element with no margin
    /// settings gets horizontal padding only.
    /// </summary>
    public float marginLeft = 5f;
    public float marginRight = 5f;
    int textFontSize = 20;
    string placeholder = string.Empty;
    string value = string.Empty;
    string contentType = string.Empty;
    /// <summary>
    /// This initializer reads the static popupResources, so the static must be assigned before any
    /// instance is constructed.
    /// </summary>
    Color placeholderColor = popupResources.m_textFieldPlaceholderColor;
    public VisualTextInput(TextInputElement tie)
    {
        init(tie);
    }

    /// <summary>
    /// Unlike init, this path applies no default width or height, so null dimensions stay null.
    /// </summary>
    public VisualTextInput(string _name, Dimension _width, Dimension _height, string _id, string _placeholder, string _value, string _contentType)
    {
        this.targetWidth = _width;
        this.targetHeight = _height;
        this.id = _id;
        this.placeholder = _placeholder;
        this.value = _value;
        this.contentType = _contentType;
        realise();
    }

    public VisualTextInput init(TextInputElement tie)
    {
        // The defaults below fill targetWidth and targetHeight only when they are still null after
        // base.init.
        base.init(tie);
        if (this.targetWidth == null)
        {
            this.targetWidth = new Dimension(100f, Unit.PCT);
        }
        if (this.targetHeight == null)
        {
            this.targetHeight = new Dimension(48f, Unit.PX);
        }
        // A fontSize of 0 counts as unset and keeps the default of 20.
        if (tie.fontSize != 0)
        {
            this.textFontSize = tie.fontSize;
        }
        if (tie.placeholder != null)
        {
            this.placeholder = tie.placeholder;
        }
        if (tie.placeholderColor != null)
        {
            // Alpha is forced to 1, so any alpha given in the colour spec is ignored.
            this.placeholderColor = new Color(tie.placeholderColor.r, tie.placeholderColor.g, tie.placeholderColor.b, 1f);
        }
        if (tie.value != null)
        {
            this.value = tie.value;
        }
        if (tie.margins != null)
        {
            // margins takes precedence over the single margin value. Inside it, all sets the four
            // sides first and each named side then overrides its own, e.g. all "8" with left "2"
            // gives top 8, bottom 8, left 2 and right 8.
            this.marginSpec = tie.margins;
            if (marginSpec.all != null)
            {
                // double.Parse reads a dot decimal whatever the culture and throws FormatException
                // on non-numeric text.
                float v = (float) double.Parse(marginSpec.all, System.Globalization.CultureInfo.InvariantCulture);
                this.marginTop = v;
                this.marginBottom = v;
                this.marginLeft = v;
                this.marginRight = v;
            }
            if (marginSpec.top != null)
            {
                marginTop = (float) double.Parse(marginSpec.top, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (marginSpec.bottom != null)
            {
                marginBottom = (float) double.Parse(marginSpec.bottom, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (marginSpec.left != null)
            {
                marginLeft = (float) double.Parse(marginSpec.left, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (marginSpec.right != null)
            {
                marginRight = (float) double.Parse(marginSpec.right, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        else if (tie.margin != null)
        {
            // Reached only when margins is null; the one number sets all four sides alike.
            this.margin = (float) double.Parse(tie.margin, System.Globalization.CultureInfo.InvariantCulture);
            this.marginLeft = margin;
            this.marginRight = margin;
            this.marginTop = margin;
            this.marginBottom = margin;
        }
        // contentType is copied even when null, and realise treats null as a standard input.
        this.contentType = tie.contentType;
        realise();
        return this;
    }

    void realise()
    {
        int textFieldHeight = 48;
        int textFieldWidth = 500;
        int textFieldWidthLandscape = 700;
        int textFieldPortraitWidth = textFieldWidth;

        holder = (new GameObject(id, typeof(CanvasRenderer))).AddComponent<Image>();
        holder.color = Color.clear;
        HorizontalLayoutGroup holderHlg = holder.gameObject.AddComponent<HorizontalLayoutGroup>();
        // The holder starts at 500 by 48 px, whatever targetWidth and targetHeight hold.
        holder.rectTransform.sizeDelta = new Vector2(textFieldPortraitWidth, textFieldHeight);

        Image bg = (new GameObject(id, typeof(CanvasRenderer))).AddComponent<Image>();
        bg.sprite = VisualObject.popupResources.m_textFieldNormal;
        bg.rectTransform.SetParent(holder.transform);

        inputField = bg.gameObject.AddComponent<InputField>();

        inputField.transform.SetParent(holder.rectTransform);
        bg.type = Image.Type.Sliced;
        inputField.spriteState = new SpriteState() { pressedSprite = VisualObject.popupResources.m_textFieldFocused, highlightedSprite = VisualObject.popupResources.m_textFieldFocused };
        inputField.targetGraphic = bg;
        inputField.transition = Selectable.Transition.SpriteSwap;

        HorizontalLayoutGroup hlg = bg.gameObject.AddComponent<HorizontalLayoutGroup>();
        // Padding needs whole pixels, so the margins are truncated, e.g. 5.7 becomes 5.
        hlg.padding = new RectOffset((int)marginLeft,(int)marginRight, (int)marginTop, (int)marginBottom);

        inputField.textComponent = new GameObject("Label").AddComponent<Text>();
        inputField.textComponent.font = popupResources.m_font;
        inputField.textComponent.fontSize = textFontSize;
        inputField.textComponent.alignment = TextAnchor.MiddleCenter;
        inputField.textComponent.rectTransform.SetParent(bg.transform);

        inputField.textComponent.alignment = TextAnchor.UpperLeft;
        inputField.textComponent.supportRichText = false;
        inputField.textComponent.color = popupResources.m_textFieldTextColor;
        // Only this last alignment assignment takes effect, so the typed text is drawn
        // middle-left.
        inputField.textComponent.alignment = TextAnchor.MiddleLeft;
        inputField.textComponent.gameObject.AddComponent<HorizontalLayoutGroup>();

        Text txt = new GameObject("Placeholder").AddComponent<Text>();

        inputField.placeholder = txt;
        txt.text = placeholder;
        txt.font = VisualObject.popupResources.m_font;
        txt.fontSize = textFontSize;
        txt.alignment = TextAnchor.MiddleCenter;
        // The placeholder is parented under the label, so it follows the label's position and the
        // background's padding.
        txt.rectTransform.SetParent(inputField.textComponent.transform);

        txt.alignment = TextAnchor.UpperLeft;
        txt.supportRichText = false;
        txt.color = placeholderColor;
        txt.alignment = TextAnchor.MiddleLeft;

        inputField.characterValidation = InputField.CharacterValidation.None;

        // Only "password" and "email" change the input; any other non-null string leaves the
        // InputField's input type as it was.
        if (contentType != null)
        {
            if (contentType == "password")
            {
                inputField.inputType = InputField.InputType.Password;
            }
            else if (contentType == "email")
            {
                inputField.inputType = InputField.InputType.Standard;
                inputField.keyboardType = TouchScreenKeyboardType.EmailAddress;
            }
        }
        else
        {
            inputField.inputType = InputField.InputType.Standard;
        }
        // setValue must run after the label exists, because it writes to the text component.
        setValue(value);

        ((PopupContext2)VisualObject.popupContext).addInput(this);
    }

    public override RectTransform getTransform()
    {
        return (RectTransform)holder.transform;
    }

    public override string getValue()
    {
        return inputField.text;
    }

    /// <summary>
    /// Writes both the field text and the label text, then turns the component off and on again,
    /// which runs its OnDisable and OnEnable handlers.
    /// </summary>
    public override void setValue(string v)
    {
        inputField.text = v;
        inputField.textComponent.text = v;
        inputField.enabled = false;
        inputField.enabled = true;
    }
}

/// <summary>
/// A Toggle whose background shows the off sprite and whose graphic shows the on sprite; its value
/// travels as the string "on" or "off".
/// </summary>
public class VisualCheckbox : VisualInput {
    Image holder;
    Toggle checkbox;
    GridLayoutGroup glg;
    string imageOn, imageOff;

    /// <summary>
    /// Chains to the three-argument constructor, which builds the tree and registers the input;
    /// init then applies the element and sets the value again.
    /// </summary>
    public VisualCheckbox(CheckboxElement cbe) : this(cbe.id, cbe.id, cbe.value)
    {
        init(cbe);
    }

    public VisualCheckbox(string _name, string _id, string _value)
    {
        this.id = _id;

        // The default size is 30 by 30 px. setGeometry copies these numbers into the grid cell
        // size.
        targetWidth = new Dimension(30f, Unit.PX);
        targetHeight = new Dimension(30f, Unit.PX);

        holder = new GameObject("Toggle").AddComponent<Image>();
        holder.gameObject.AddComponent<HorizontalLayoutGroup>();

        GameObject layout = new GameObject("Layout");
        layout.gameObject.AddComponent<LayoutElement>();
        glg = layout.AddComponent<GridLayoutGroup>();
        glg.transform.SetParent(holder.transform);

        Image back = new GameObject(id).AddComponent<Image>();
        back.sprite = VisualObject.popupResources.m_toggleOff;
        back.rectTransform.SetParent(glg.transform);
        back.type = Image.Type.Simple;
        back.preserveAspect = true;
        back.gameObject.AddComponent<VerticalLayoutGroup>();

        Image fore = new GameObject(id).AddComponent<Image>();
        fore.sprite = VisualObject.popupResources.m_toggleOn;
        fore.rectTransform.SetParent(back.transform);
        fore.type = Image.Type.Simple;
        fore.preserveAspect = true;

        checkbox = back.gameObject.AddComponent<Toggle>();

        checkbox.targetGraphic = back;
        checkbox.transition = Selectable.Transition.SpriteSwap;
        checkbox.isOn = false;
        checkbox.graphic = fore;

        // A null value starts the box unchecked.
        if (_value != null)
        {
            setValue(_value);
        }
        else
        {
            setValue("off");
        }
        ((PopupContext2)VisualObject.popupContext).addInput(this);
    }

    public VisualCheckbox init(CheckboxElement cbe)
    {
        base.init(cbe);
        if (cbe.value != null)
        {
            setValue(cbe.value);
        }
        else
        {
            setValue("off");
        }
        return this;
    }

    public virtual void setParent(VisualContainer parent)
    {
        this.holder.transform.SetParent(parent.getTransform());
    }

    public override RectTransform getTransform()
    {
        return (RectTransform)holder.transform;
    }

    public override void setGeometry(float x, float y, float width, float height)
    {
        base.setGeometry(x, y, width, height);
        // The cell size takes the raw numbers of targetWidth and targetHeight whatever their unit,
        // so a width of 100 PCT would give a 100-pixel cell.
        glg.cellSize = new Vector2(targetWidth.value, targetHeight.value);
    }

    public override string getValue()
    {
        if (checkbox.isOn)
        {
            return "on";
        }
        return "off";
    }

    /// <summary>
    /// Strings other than "on" and "off" leave the state unchanged; a null v throws
    /// NullReferenceException at Equals.
    /// </summary>
    public override void setValue(string v)
    {
        if (v.Equals("on"))
        {
            checkbox.isOn = true;
        }
        else if (v.Equals("off"))
        {
            checkbox.isOn = false;
        }
    }
}

/// <summary>
/// Maps document elements to visual widgets. The constructor only stores the context and resources
/// in static fields that every create call shares.
/// </summary>
public class VisualFactory {
    public static PopupResources popupResources;
    public static PopupContext popupContext;
    public VisualFactory(PopupContext pc, PopupResources pr)
    {
        popupContext = pc;
        popupResources = pr;
    }

    public static VisualObject create(TextElement te)
    {
        VisualText t = new VisualText(te);
        return t;
    }

    public static VisualObject create(ImageElement ie)
    {
        VisualImage i = new VisualImage(ie);
        return i;
    }

    public static VisualObject create(ImageList il)
    {
        // Returns null, so BuildMessage logs the element and adds nothing for it.
        return null;
    }

    public static VisualObject create(ItemList itemList)
    {
        return null;
    }

    public static VisualObject create(InputElement ie)
    {
        // The element's id is passed as both the name and the id of the labelled input.
        VisualLabelledTextInput t = new VisualLabelledTextInput(ie.id, ie.id, ie.placeholder, ie.description, ie.value, ie.contentType);
        return t;
    }

    public static VisualObject create(TextInputElement tie)
    {
        VisualTextInput t = new VisualTextInput(tie);
        return t;
    }

    public static VisualObject create(CheckboxElement cbe)
    {
        Dimension w = null;
        Dimension h = null;
        if (cbe.width != null)
        {
            w = new Dimension(cbe.width);
        }
        else
        {
            w = new Dimension(100f, Unit.PCT);
        }

        if (cbe.height != null)
        {
            h = new Dimension(cbe.height);
        }
        else
        {
            h = new Dimension(48f, Unit.PX);
        }

        VisualCheckbox t = new VisualCheckbox(cbe.id, cbe.id, cbe.value);
        return t;
    }

    public static VisualObject create(VboxElement ve)
    {
        Vbox v = new Vbox(ve);
        return v;
    }

    public static VisualObject create(HboxElement he)
    {
        Hbox v = new Hbox(he);
        return v;
    }

    public static VisualObject create(ScrollboxElement sbe)
    {
        Scrollbox v = new Scrollbox(sbe);
        return v;
    }

    public static VisualObject create(FillElement he)
    {
        VisualFill v = new VisualFill();
        return v;
    }

    public static VisualObject create(ButtonElement be)
    {
        VisualButton v = new VisualButton(be);
        return v;
    }

    /// <summary>
    /// Dispatches on the runtime type, and the first matching branch wins. BeginScroll and
    /// EndScroll markers, and any type not listed, yield null.
    /// </summary>
    public static VisualObject create(DocElement de)
    {
        VisualObject visualObject = null;
        if (de is TextElement)
        {
            visualObject = create((TextElement)de);
        }
        else if (de is ImageElement)
        {
            visualObject = create((ImageElement)de);
        }
        else if (de is ImageList)
        {
            visualObject = create((ImageList)de);
        }
        else if (de is BeginScroll || de is EndScroll)
        {
            return visualObject;
        }
        else if (de is 
            ItemList)
        {
            visualObject = create((ItemList)de);
        }
        else if (de is InputElement)
        {
            visualObject = create((InputElement)de);
        }
        else if (de is TextInputElement)
        {
            visualObject = create((TextInputElement)de);
        }
        else if (de is CheckboxElement)
        {
            visualObject = create((CheckboxElement)de);
        }
        else if (de is ButtonElement)
        {
            visualObject = create((ButtonElement)de);
        }
        else if (de is HboxElement)
        {
            visualObject = create((HboxElement)de);
        }
        else if (de is VboxElement)
        {
            visualObject = create((VboxElement)de);
        }
        else if (de is ScrollboxElement)
        {
            visualObject = create((ScrollboxElement)de);
        }
        else if (de is FillElement)
        {
            visualObject = create((FillElement)de);
        }
        return visualObject;
    }
}

/// <summary>
/// Represents a themed window that displays a message and its action buttons.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class BratazoWindow2 : BratazoPopup {
    public static BratazoWindow2 instance;
    /// <summary>
    /// setStylesheet overwrites these private instance fields by name, so renaming a field changes
    /// which stylesheet key reaches it.
    /// </summary>
    int listItemHeight = 75;
    int listHeight = 300;
    int headerFontSize = 30;
    int headerFontPaddingTop = 5;
    int headerFontPaddingBottom = 10;
    int subheaderFontSize = 25;
    int textFontSize = 18;
    int buttonFontSize = 20;
    int imageHeight = 120;
    int buttonHeight = 48;
    int windowContentPaddingX = 20;
    int windowPaddingX = 60;
    int windowPaddingY = 30;
    int elementPadding = 10;
    int contentHeader = 10;
    int contentFooter = 10;
    int windowPortraitWidth = 500;
    int windowLandscapeWidth = 700;
    int closeButtonOffsetX = 76;
    int closeButtonOffsetY = 32;
    float modalBackgroundAlpha = 0.5f;
    float buttonVolume = 0.7f;
    AudioSource audio;

    /// <summary>
    /// Called when [mouse down].
    /// </summary>
    public void OnMouseDown()
    {
    }

    /// <summary>
    /// Awakes this instance.
    /// </summary>
    public void Awake()
    {
        // RequireComponent ensures an AudioSource exists on the same GameObject, so this lookup
        // finds one.
        audio = GetComponent<AudioSource>();
    }

    private class BratazoTextInput
    {
        public string id;
        public string value;
        public string description;
        public string placeholder;
        public InputField.CharacterValidation validation;
        public bool secure;
        public string contentType;
        public InputField inputField = null;
    }

    private class BratazoButton {
        public string label;
        public UnityEngine.Events.UnityAction cb;
    }

    public GameObject Window
    {
        get
        {
            return visualRoot.root.gameObject;
        }
    }

    /// <summary>
    /// Matches each key to a non-public instance field of exactly that name through reflection;
    /// public fields are not matched. An int field needs a boxed long and a float field a boxed
    /// double, e.g. "buttonHeight" mapped to 60L sets buttonHeight to 60. A boxed value of any
    /// other type throws InvalidCastException at the unboxing cast. Unknown keys are only logged.
    /// </summary>
    public void setStylesheet(Dictionary<string, object> stylesheet)
    {
        foreach (string key in stylesheet.Keys)
        {
            var field = GetType().GetField(key, BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
            {
                Type t = field.FieldType;
                if (t.Equals(typeof(int)))
                {
                    field.SetValue(this, (int)(long) stylesheet[key]);
                }
                else if (t.Equals(typeof(float)))
                {
                    field.SetValue(this, (float)(double) stylesheet[key]);
                }
                else
                {
                    field.SetValue(this, stylesheet[key]);
                }
            }
            else
            {
                Logger.debug("KarmaWindow.setStylesheet: Field not found: " + key);
            }
        }
    }

    public void setInputValue(string inputId, string value)
    {
        // Forwards to main, so it can only be called after BuildMessage has created main.
        main.setInputValue(inputId, value);
    }

    /// <summary>
    /// Performs the action.
    /// </summary>
    /// <param name="action">The action.</param>
    public void performAction(Dictionary<string, object> action)
    {
        // The result is built by copying the action's entries, then the form values, which
        // overwrite equal keys. "type" is then set, and "action" is restored from the action so a
        // form input named action cannot replace it. E.g. action {action:"buy", label:"Buy"} with
        // input email "a" gives {action:"buy", label:"Buy", email:"a", type:"buttonClicked"}. An
        // action without an "action" key throws KeyNotFoundException.
        Dictionary<string, object> formValues = ((PopupContext2)popupContext).getInputValues();
        if (!BratazoEngine.instance.isMuted)
        {
            // The click sound plays at the buttonVolume level, 0.7 by default, unless the engine
            // is muted.
            audio.PlayOneShot(popupResources.buttonClick, buttonVolume);
        }
        Dictionary<string, object> instanceMap = new Dictionary<string, object>();
        foreach (string key in action.Keys)
        {
            instanceMap[key] = action[key];
        }
        foreach (string key in formValues.Keys)
        {
            instanceMap[key] = formValues[key];
        }
        instanceMap["type"] = "buttonClicked";
        instanceMap["action"] = action["action"];
        if (((PopupContext2)popupContext).callback != null)
        {
            ((PopupContext2)popupContext).callback(instanceMap);
        }
    }

    /// <summary>
    /// Cleanups this instance.
    /// </summary>
    public void Cleanup()
    {
        // Needs visualRoot to be set by BuildMessage first. Destroying the root GameObject also
        // destroys every widget under it.
        if (visualRoot.root != null)
        {
            Destroy(visualRoot.root.gameObject);
        }
    }

    Vbox main;
    VisualRoot visualRoot;
    class Fields {
        public Image background;
        public Image content;
        public Image contentMarker;
        public Image scroll;
        public Image scrollMarker;
    }
    Fields m_fields = new Fields();

    PopupResources popupResources;
    PopupContext popupContext;
    Image window;

    public override void BuildMessage(PopupContext pc, PopupResources pr, Image parent,
        Dictionary<string, object> msg, Func<Dictionary<string, object>, object> cb)
    {
        // Converts the raw dictionary into a BratazoMessage and delegates to the typed overload.
        BratazoMessage km = (BratazoMessage) Deserializer.instantiateFromData(typeof(BratazoMessage),msg);
        BuildMessage(pc, pr, parent, km, cb);
    }

    public override void BuildMessage(PopupContext pc, PopupResources pr, Image parent,
        BratazoMessage km, Func<Dictionary<string, object>, object> cb)
    {
        // These assignments must precede any widget construction, because VisualTextInput's field
        // initializer and realise read the static popupResources and popupContext.
        popupResources = pr;
        popupContext = pc;
        VisualFactory factory = new VisualFactory(pc, pr);
        VisualFactory.popupResources = popupResources;
        VisualFactory.popupContext = popupContext;
        VisualObject.popupResources = popupResources;
        VisualObject.popupContext = popupContext;

        if (km.forcePortraitMode)
        {
            // Forcing portrait overwrites the context's available width, which WindowWidth reads,
            // so every size below uses the portrait width.
            this.popupContext.availablePopupWidth = PopupContext.portraitWidth;
        }
        ((PopupContext2)popupContext).callback = cb;

        Debug.Log("BratazoWindow2.BuildMessage: available width "+popupContext.availablePopupWidth);

        // The height starts at "0" and is replaced by the measured height once layout has run.
        RootElement root = new RootElement()
        {
            cls = "MainWindow",
            width = string.Empty + this.WindowWidth + "px",
            height = "0"
        };

        visualRoot = new VisualRoot(root);
        visualRoot.setParent(parent);

        // Unity's sprite border holds left, bottom, right and top in x, y, z and w. The title row
        // is therefore as tall as the root sprite's top border.
        float pad = visualRoot.root.sprite.border.w;
        VboxElement mainV = new VboxElement()
        {
            id = "main",
            cls = "root",
            width = string.Empty + this.WindowWidth,
        };
        
        main = new Vbox(mainV);

        Stack<VisualContainer> stack = new Stack<VisualContainer>();
        stack.Push(main);

        HboxElement titleb = new HboxElement()
        {
            id = "TitleBox",
            cls = "TitleBox",
            width = "100%",
            height = string.Empty+pad,
            alignment = "center"
        };

        Hbox title = new Hbox(titleb);

        TextElement te = new TextElement()
        {
            id = "title",
            cls = "TitleText",
            text = km.title,
            fontSize = 30,
            color = new ColorSpec()
            {
                r = 1f,
                g = 1f,
                b = 1f,
                a = 1f,
            },
            width = "100%",
            height = "0",
            alignment = "center"
        };

       VisualText vt = new VisualText(te);
        title.add(vt);
        main.add(title);

        if (km.content != null)
        {
            // Content widgets are added in message order; elements that yield null are logged and
            // skipped.
            foreach (DocElement doc in km.content) {
                VisualObject v = VisualFactory.create(doc);
                if (v != null)
                {
                    main.add(v);
                }
                else
                {
                    Logger.debug("DocElement type " + doc.GetType() + " did not produce a VisualObject");
                }
            }
        }
        UnityEngine.Events.UnityAction closeBtn = null;
        List<BratazoButton> actionButtons = new List<BratazoButton>();
        VboxElement bbv = new VboxElement()
        {
            id = "ButtonBox",
            cls = "ButtonBox",
            width = "100%",
            height = "0",
            alignment = "center"
        };
        Vbox bb = new Vbox(bbv);
        // Each action must carry a string "label". The label "$closeButton" gets no button; its
        // callback becomes the close button instead, and if several actions use it, the last one
        // wins. Each closure calls performAction with its own action dictionary.
        foreach (Dictionary<string,object> action in km.actions)
        {
            Dictionary<string,object> fAction = action;
            BratazoButton kb = new BratazoButton();
            kb.label = (string) action["label"];
            UnityEngine.Events.UnityAction cb0 = delegate() {
                performAction(fAction);
            };
            if (kb.label == "$closeButton")
            {
                closeBtn = cb0;
                continue;
            }
            ButtonElement bElem = new ButtonElement()
            {
                label = kb.label,
                cls = "ActionButton",
                onClick = action,
            };
            VisualButton vb = new VisualButton(bElem);
            bb.add(vb);
        }
        main.add(bb);

        visualRoot.add(main);
        // The column is measured first, with the window width and a zero height, and setGeometry
        // then uses that measured height. With width 500 and height 400 and the root at (0,0), the
        // corner passed is (-250, 200). Its local position is then reset to (0,0).
        main.computeSize(new Dimension(WindowWidth, Unit.PX), new Dimension(0,Unit.PX));
        main.setGeometry(visualRoot.root.transform.position.x - (WindowWidth / 2f),
            visualRoot.root.transform.position.y + main.targetHeight.value/2f,
            WindowWidth, main.targetHeight.value);
        main.getTransform().localPosition = new Vector2(0f, 0f);

        // The root is resized to the measured height, replacing the initial "0".
        visualRoot.getTransform().sizeDelta = new Vector2(WindowWidth, main.targetHeight.value);
        visualRoot.targetHeight.value = main.targetHeight.value;
        visualRoot.targetHeight.unit = Unit.PX;
        if (closeBtn != null)
        {
            // A close button is added only when some action was labelled "$closeButton".
            visualRoot.addCloseButton(closeBtn);
        }
        visualRoot.getTransform().localScale = new Vector3(1f, 1f, 1f);
        visualRoot.getTransform().localPosition = new Vector3(0f, 0f, 0f);

        return;
    }

    BratazoMessage __msg;
    Func<Dictionary<string, object>, object> __cb;

    /// <summary>
    /// Reads main, so it is valid only after BuildMessage has run.
    /// </summary>
    public override Vector2 finalSize()
    {
        return new Vector2(main.targetWidth.value, main.targetHeight.value);
    }

    Image AddImage(string name, Sprite sprite, Transform parent)
    {
        // A CanvasRenderer is added together with the Image so the UI can draw it.
        Image image = (new GameObject(name, typeof(CanvasRenderer))).AddComponent<Image>();
        image.rectTransform.SetParent(parent);
        image.sprite = sprite;
        return image;
    }

    /// <summary>
    /// Gets the width of the window.
    /// </summary>
    /// <value>The width of the window.</value>
    public float WindowWidth {
        get {
            // Read live from the context on every access, so it throws NullReferenceException
            // before BuildMessage assigns popupContext.
            return this.popupContext.availablePopupWidth;
        }
    }
}
}
