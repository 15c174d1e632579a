/*
 * Builds Unity UI objects for the elements of a document tree: a scrollable box, a spacer, text,
 * an image, a button and a labelled text input. Most classes can be built in two ways: an init
 * method copies a parsed element's attributes into fields and then calls a private realise that
 * creates the GameObject and its components, or a constructor takes explicit values and builds the
 * components directly. Parents and children are linked through setParent and getTransform, where
 * getTransform returns the RectTransform that children are reparented under. Scrollbox also sizes
 * its content in computeSize and places it in setGeometry, which reads the target sizes of its
 * first child. Fonts and button sprites can arrive later through FileLoader callbacks that patch
 * components already built by realise.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine.Events;

namespace SeldeVik {
// This is the graphical element that corresponds to 'scrollbox' objects and elements in the DOM
public class Scrollbox : VisualContainer {
	private string name;
	GameObject go;
	ScrollRect scroll;
	Border border;
	Image background;
	List<DocElement> childrenList = new List<DocElement>();
	/// <summary>
	/// Vertical alignment taken from the element: "top" gives 0, "center" 0.5 and "bottom" 1.
	/// </summary>
	float alignmentPoint = 0.0f;
	float margin = 0.0f;
	float padding = 0.0f;
	BorderSpec borderSpec;
	MarginSpec marginSpec;
	/// <summary>
	/// Delegates to init, which copies the element's attributes and then builds the objects.
	/// </summary>
	public Scrollbox(ScrollboxElement sbe) {
		init(sbe);
	}
	/// <summary>
	/// Builds at once with the explicit size; childrenList is still empty and borderSpec is null,
	/// so realise creates an empty box.
	/// </summary>
	public Scrollbox(string _name, Dimension width, Dimension height) {
		id = _name;
		targetWidth = width;
		targetHeight = height;
		realise();
	}
	public Scrollbox(string _name, float width, float height) {
		name = _name;
		targetWidth = new Dimension(width, Unit.PX);
		targetHeight = new Dimension(height, Unit.PX);
		realise();
	}
	/// <summary>
	/// Width defaults to 100 percent when base.init left it null, and height defaults to 300 px
	/// when the element gives none.
	/// </summary>
	public Scrollbox init(ScrollboxElement sbe) {
		base.init((DocElement)sbe);
		if(targetWidth == null) {
			targetWidth = new Dimension(100.0f, Unit.PCT);
		}
		if(sbe.height == null) {
			targetHeight = new Dimension(300.0f, Unit.PX);
		}
		if(sbe.alignment != null) {
			// A value other than the three listed leaves alignmentPoint unchanged, which is 0 on a
			// fresh object.
			switch(sbe.alignment) {
				case "top": alignmentPoint = 0.0f; break;
				case "center": alignmentPoint = 0.5f; break;
				case "bottom": alignmentPoint = 1.0f; break;
			}
		} else {
			alignmentPoint = 0.0f;
		}
		if(sbe.padding != null) {
			// Parsed with the invariant culture, so "2.5" gives 2.5 in any locale; a non-numeric
			// string makes double.Parse throw a FormatException.
			padding = (float)double.Parse(sbe.padding, System.Globalization.CultureInfo.InvariantCulture);
		}
		if(sbe.margin != null) {
			margin = (float)double.Parse(sbe.margin, System.Globalization.CultureInfo.InvariantCulture);
		}
		borderSpec = sbe.border;
		marginSpec = sbe.margins;
		if(sbe.children != null) {
			// The element's list is assigned by reference, so the box and the element share one
			// list.
			childrenList = sbe.children;
		} else {
			childrenList = new List<DocElement>();
		}
		// realise reads borderSpec and childrenList, so it has to run after both are set above.
		realise();
		return this;
	}
	/// <summary>
	/// Puts the Border and the ScrollRect on one GameObject, then wraps every child in a single
	/// full-width Vbox that starts at zero height. setGeometry later uses that Vbox as the scrolled
	/// content.
	/// </summary>
	private void realise() {
		go = new GameObject(id);
		border = go.AddComponent<Border>();
		border.setBorderSpec(borderSpec);
		scroll = go.AddComponent<ScrollRect>();
		Vbox vbox = new Vbox("sc", new Dimension(100.0f, Unit.PCT), new Dimension(0.0f, Unit.PX), "left");
		foreach(var e in childrenList) {
			// Elements for which VisualFactory.create returns null are skipped and get no visual.
			VisualObject vo = VisualFactory.create(e);
			if(vo != null) {
				vbox.add(vo);
			}
		}
		this.add(vbox);
	}
	/// <summary>
	/// Border and ScrollRect sit on the same GameObject, so moving the scroll transform moves the
	/// whole box.
	/// </summary>
	public virtual void setParent(VisualContainer parent) {
		scroll.transform.SetParent(parent.getTransform());
	}
	public override RectTransform getTransform() {
		return scroll.transform as RectTransform;
	}
	/// <summary>
	/// Children are measured against the box width minus the margin on both sides. For example, a
	/// width of 400 and a margin of 10 gives children 380 px, with the box's own height as their
	/// parent height.
	/// </summary>
	public override void computeSize(Dimension parentWidth, Dimension parentHeight) {
		base.computeSize(parentWidth, parentHeight);
		Dimension newParentWidth = new Dimension(targetWidth.value - 2.0f * margin, Unit.PX);
		foreach(var v in children) {
			v.computeSize(newParentWidth, targetHeight);
		}
		(scroll.transform as RectTransform).sizeDelta = new Vector2(targetWidth.value, targetHeight.value);
		(border.transform as RectTransform).sizeDelta = new Vector2(targetWidth.value, targetHeight.value);
	}
	/// <summary>
	/// Adds the mask, background image and a new vertical scrollbar on every call, and then places
	/// the content Vbox.
	/// </summary>
	public override void setGeometry(float x, float y, float width, float height) {
		setXY(x, y);
		// Horizontal scrolling ends up switched off, so only vertical scrolling remains.
		scroll.horizontal = true;
		scroll.horizontal = false;
		// children[0] is the Vbox added in realise; its transform becomes the ScrollRect's
		// content.
		scroll.content = children[0].getTransform();
		go.AddComponent<LayoutElement>().preferredWidth = width;
		Image image = go.AddComponent<Image>();
		// The Mask clips the content to the Image added just before it, and showMaskGraphic keeps
		// that image visible behind the content.
		Mask mask = go.AddComponent<Mask>();
		mask.showMaskGraphic = true;
		GameObject vs = new GameObject("sbh");
		Image scrollBarImage = vs.AddComponent<Image>();
		scrollBarImage.rectTransform.SetParent(scroll.transform);
		scrollBarImage.color = Color.gray;
		// The bar is centred 5 px inside the right edge. For a box 400 wide, the offset from the
		// box centre is 400 × 0.5 − 5 = 195.
		scrollBarImage.transform.position = scroll.transform.position + new Vector3((scroll.transform as RectTransform).sizeDelta.x * 0.5f - 5.0f, 0.0f, 0.0f);
		// The bar is 10 px wide and as tall as the scroll rect.
		scrollBarImage.rectTransform.sizeDelta = new Vector2(10.0f, (scroll.transform as RectTransform).sizeDelta.y);
		GameObject hs = new GameObject("sbh");
		Image handleImage = hs.AddComponent<Image>();
		handleImage.rectTransform.SetParent(scrollBarImage.transform);
		handleImage.transform.position = scrollBarImage.transform.position;
		handleImage.color = new Color(0.75f, 0.75f, 0.75f);
		// The handle starts at zero size; the Scrollbar below drives it through handleRect.
		handleImage.rectTransform.sizeDelta = Vector2.zero;
		Scrollbar scrollBar = scrollBarImage.gameObject.AddComponent<Scrollbar>();
		scrollBar.targetGraphic = handleImage;
		scrollBar.handleRect = handleImage.rectTransform;
		scrollBar.direction = Scrollbar.Direction.BottomToTop;
		scroll.verticalScrollbar = scrollBar;
		// Places the content at the box's left edge plus the margin. For a width of 400 and a
		// margin of 10, x is −190 and y is −10, and the child's width and height each shrink by
		// 20.
		children[0].setGeometry(0 - targetWidth.value / 2.0f + margin, 0 - margin, children[0].targetWidth.value - 2.0f * margin, children[0].targetHeight.value - 2.0f * margin);
	}
}

// This is a spacer that can be used in classes like HBox and VBox in order to fix an element
// to one side of the other.
public class VisualFill : VisualObject {
	public Image image;
	/// <summary>
	/// This path runs only init and creates no Image, so image stays null.
	/// </summary>
	public VisualFill(FillElement vfe) { init (vfe); }
	/// <summary>
	/// Creates an empty Image named "fill" with zero size, to be stretched by the layout of its
	/// container.
	/// </summary>
	public VisualFill() {
		image = new GameObject("fill").AddComponent<Image>();
		targetWidth  = new Dimension(0.0f, Unit.PX);
		targetHeight = new Dimension(0.0f, Unit.PX);  
	}
	/// <summary>
	/// Whatever the element says, the fill is sized at 0 by 0 px.
	/// </summary>
	public VisualFill init(FillElement sbe) {
		base.init((DocElement)sbe);
		targetWidth  = new Dimension(0.0f, Unit.PX);
		targetHeight = new Dimension(0.0f, Unit.PX);    
		return this;
	}
	public override RectTransform getTransform() {
		return image.rectTransform;
	}
	public override void setParent(VisualContainer parent) {
		image.rectTransform.SetParent(parent.getTransform());
	}
}

// This is the graphical element that corresponds to 'text' objects and elements in the DOM
public class VisualText : VisualObject {
	public Text uiText;
	private string text = string.Empty;
	private string l;
	/// <summary>
	/// 22 is the default size, also used when the element's fontSize is 0.
	/// </summary>
	private int fontSize = 22;
	private Font font = popupResources.m_font;
	private Color color = Color.black;
	private LayoutElement layoutElement;
	private ContentSizeFitter fitter;
	private TextAnchor textAlignment;
	public VisualText(TextElement te) {
		init(te);
	}
	/// <summary>
	/// Builds and styles the Text at once. An alignment other than left, center or right keeps
	/// UpperLeft, and the fitter makes the rect follow the text's preferred size.
	/// </summary>
	public VisualText(string name, string label, Font font, int fontSize, Color color, string alignment, Dimension w, Dimension h) {
		targetWidth = w;   
		targetHeight = h;
		uiText = new GameObject(name).AddComponent<Text>();
		uiText.text = label;
		l = label;
		uiText.font = font;
		uiText.fontSize = fontSize;
		uiText.color = color;
		uiText.alignment = TextAnchor.UpperLeft;
		if(alignment != null) {
			switch(alignment) {
				case "left": uiText.alignment = TextAnchor.UpperLeft; break;
				case "center": uiText.alignment = TextAnchor.UpperCenter; break;
				case "right": uiText.alignment = TextAnchor.UpperRight; break;
			}
		}
		layoutElement = uiText.gameObject.AddComponent<LayoutElement>();
		fitter = uiText.gameObject.AddComponent<ContentSizeFitter>();
		fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
	}
	/// <summary>
	/// Copies the element's text, size, colour and alignment, builds the Text with the default
	/// font, and then swaps in a downloaded font if the element names one.
	/// </summary>
	public VisualText init(TextElement te) {
		base.init((DocElement)te);
		if(te.alignment != null) {
			switch(te.alignment) {
				// Without a matching alignment, textAlignment keeps its default enum value,
				// UpperLeft.
				case "left": textAlignment = TextAnchor.UpperLeft; break;
				case "center": textAlignment = TextAnchor.UpperCenter; break;
				case "right": textAlignment = TextAnchor.UpperRight; break;
			}
		}
		if(te.text != null) {
			text = te.text;
		} else {
			text = string.Empty;
		}
		if(te.fontSize != 0) {
			fontSize = te.fontSize;
		} else {
			fontSize = 22;
		}
		if(te.color != null) {
			// The element's colour is used with its alpha forced to 1, so the text is always
			// opaque.
			color = new Color((te as TextElement).color.r, (te as TextElement).color.g, (te as TextElement).color.b, 1.0f);
		}
		// realise runs before the font loads, so the text shows in the default font until the
		// callback re-applies the styling.
		realise();
		if(te.font != null) {
			FileLoader fontLoader = new FileLoader();
			fontLoader.fileUrl = te.font;
			// The callback receives a local file path and copies it into the persistent data
			// folder under one fixed name, so every font download overwrites the same file.
			fontLoader.run(FileLoader.CbType.FILENAME, (object o) => {
				string persistent = Application.persistentDataPath;
				string dataPath = persistent + "/bratazo/Resources";
				if(!Directory.Exists(dataPath)) {
					try {
						Directory.CreateDirectory(dataPath);
					}
					catch(IOException e) {
						// A failure to create the folder is only logged; the File.Copy below can
						// still throw.
						Logger.debug("HttpCache.HttpCache: Cannot create " + dataPath + ": " + e);
					}
				}
				string fileName = dataPath + "/fontx.ttf";
				File.Copy((string)o, fileName, true);
				Font f = Resources.Load<Font>(fileName);
				// Resources.Load reads only what the build holds, not this file, so a font it
				// cannot give leaves the text in the font it was built with.
				if(f == null) {
					Logger.debug("VisualText.init: Loaded font from " + fileName + ": NULL");
				} else {
					font = f;
				}
				uiText.font = font;
				uiText.fontSize = fontSize;
				uiText.color = color;
				uiText.alignment = TextAnchor.UpperLeft;
				uiText.alignment = textAlignment;
				// Adds another LayoutElement and ContentSizeFitter, and updates the fields to the
				// components returned here.
				layoutElement = uiText.gameObject.AddComponent<LayoutElement>();
				fitter = uiText.gameObject.AddComponent<ContentSizeFitter>();
				fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
				fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
				Logger.debug("VisualText.init: Loaded font from " + fileName + ": " + f);
				return null;
			});
		}
	   return this;
	}
	private void realise() {
		// The text GameObject is named by the element id.
		uiText = new GameObject(id).AddComponent<Text>();
		uiText.text = text;
		l = text;
		uiText.font = font;
		uiText.fontSize = fontSize;
		uiText.color = color;
		uiText.alignment = TextAnchor.UpperLeft;
		// Only the second assignment takes effect, so the final alignment is textAlignment.
		uiText.alignment = textAlignment;
		layoutElement = uiText.gameObject.AddComponent<LayoutElement>();
		fitter = uiText.gameObject.AddComponent<ContentSizeFitter>();
		fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
		fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
	}
	public virtual void setParent(VisualContainer parent) {
		uiText.rectTransform.SetParent(parent.getTransform());
	}
	public override RectTransform getTransform() {
		return uiText.rectTransform;
	}
	/// <summary>
	/// A target width of 0 means "size to content"; otherwise the width is fixed and the height
	/// follows the wrapped text. In both cases the targets are replaced by measured pixel sizes.
	/// </summary>
	public override void computeSize(Dimension parentWidth, Dimension parentHeight) {
		base.computeSize(parentWidth, parentHeight);
		float w;
		float h;
		if(targetWidth.value == 0) {
			// A 10000-wide rect lets the text lay out on one unwrapped line before its preferred
			// width is measured.
			uiText.rectTransform.sizeDelta = new Vector2(10000, targetHeight.value);
			fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			// Adds 5 percent to the measured width; a preferred width of 200 becomes 210.
			w = LayoutUtility.GetPreferredWidth(uiText.rectTransform) * 1.05f;
			h = LayoutUtility.GetPreferredHeight(uiText.rectTransform);
			uiText.rectTransform.sizeDelta = new Vector2(w, h);
			layoutElement.preferredWidth = w;
		} else {
			uiText.rectTransform.sizeDelta = new Vector2(targetWidth.value, targetHeight.value);
			layoutElement.preferredWidth = targetWidth.value;
			w = LayoutUtility.GetPreferredWidth(uiText.rectTransform);
			h = LayoutUtility.GetPreferredHeight(uiText.rectTransform);
		}
		targetWidth = new Dimension(w, Unit.PX);
		targetHeight = new Dimension(h, Unit.PX);
	}
}

/// <summary>
/// Shows an image fetched from a URL by an ImageLoader component placed on the same GameObject as
/// the Image.
/// </summary>
public class VisualImage : VisualObject {
	public Image uiImage;
	string url;
	string mimeType;
	public VisualImage(ImageElement ie) {
		init(ie);
	}
	/// <summary>
	/// Builds at the given pixel size and gives the loader that height as its target.
	/// </summary>
	public VisualImage(string name, string url, float width, float height) {
		targetWidth = new Dimension(width, Unit.PX);
		targetHeight = new Dimension(height, Unit.PX);
		uiImage = new GameObject(name, new Type[]{ typeof(CanvasRenderer) }).AddComponent<Image>();
		uiImage.rectTransform.sizeDelta = new Vector2(width, height);
		uiImage.preserveAspect = true;
		ImageLoader il = uiImage.gameObject.AddComponent<ImageLoader>();
		il.uiImage = uiImage;
		il.imageURL = url;
		il.targetHeight = height;
		il.square = false;
		il.popupResources = VisualObject.popupResources;
		// The BoxCollider gives the image a physics collider sized by Unity.
		uiImage.gameObject.AddComponent<BoxCollider>();
	}
	public VisualImage init(ImageElement ie) {
		base.init((DocElement)ie);
		// A null url in the element leaves the field null, and the loader receives null.
		if(ie.url != null) {
			url = ie.url;
		}
		if(ie.mimeType != null) {
			mimeType = ie.mimeType;
		}
		realise();
		return this;
	}
	private void realise() {
		// Element-built images start at a fixed 100 by 100 px, and the loader is given 100 as the
		// target height.
		float width = 100.0f;
		float height = 100.0f;
		uiImage = new GameObject(id, new Type[]{ typeof(CanvasRenderer) }).AddComponent<Image>();
		uiImage.rectTransform.sizeDelta = new Vector2(width, height);
		uiImage.preserveAspect = true;
		ImageLoader il = uiImage.gameObject.AddComponent<ImageLoader>();
		il.uiImage = uiImage;
		il.imageURL = url;
		il.targetHeight = height;
		il.square = false;
		il.popupResources = VisualObject.popupResources;
		uiImage.gameObject.AddComponent<BoxCollider>();
	}
	public virtual void setParent(VisualContainer parent) {
		uiImage.rectTransform.SetParent(parent.getTransform());
	}
	public override RectTransform getTransform() {
		return uiImage.rectTransform;
	}
}

// This is the graphical element that corresponds to 'button' objects and elements in the DOM
public class VisualButton : VisualObject {
	string label;
	/// <summary>
	/// These field initialisers read the static popupResources, so it must be set before any
	/// VisualButton is constructed, or construction throws.
	/// </summary>
	private Sprite imageNormal = popupResources.m_buttonNormal;
	private Sprite imagePressed = popupResources.m_buttonPressed;
	private Font font = popupResources.m_font;
	private int fontSize = 24;
	private Color color = Color.white;
	private Button uiButton;
	private Image uiImage;
	private VerticalLayoutGroup layout;
	public VisualButton(ButtonElement be) {
		init(be);
	}
	/// <summary>
	/// Builds the button at once with the given sprites and an optional click callback.
	/// </summary>
	public VisualButton(string id, string label, Dimension width, Dimension height, Sprite imageNormal, Sprite imagePressed, Font font, int fontSize, UnityAction cb) {
		// The rect is 200 by 48 px whatever width and height are passed; those values only set the
		// targets.
		int HEIGHT = 48;
		targetWidth = width;
		targetHeight = height;
		uiImage = new GameObject(id, new Type[] { typeof(CanvasRenderer) }).AddComponent<Image>();
		uiImage.sprite = imageNormal;
		uiImage.type = Image.Type.Sliced;
		uiButton = uiImage.gameObject.AddComponent<Button>();
		uiButton.spriteState = new SpriteState { pressedSprite = imagePressed };
		uiButton.targetGraphic = uiImage;
		uiButton.transition = Selectable.Transition.SpriteSwap;
		if(cb != null) {
			uiButton.onClick.AddListener(cb);
		}
		layout = uiImage.gameObject.AddComponent<VerticalLayoutGroup>();
		layout.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(200, HEIGHT);
		layout.childForceExpandHeight = false;
		layout.childAlignment = TextAnchor.MiddleCenter;
		Text t = new GameObject(id + "_label").AddComponent<Text>();
		t.text = label;
		t.font = font;
		t.fontSize = fontSize;
		t.alignment = TextAnchor.MiddleCenter;
		t.rectTransform.SetParent(uiImage.transform);
	}
	/// <summary>
	/// Width defaults to 100 percent and height to 48 px. Custom sprites and the text colour come
	/// from the element.
	/// </summary>
	public VisualButton init(ButtonElement be) {
		base.init((DocElement)be);
		if(targetWidth == null) {
			targetWidth = new Dimension(100.0f, Unit.PCT);
		}
		if(targetHeight == null) {
			targetHeight = new Dimension(48.0f, Unit.PX);
		}
		if(be.label != null) {
			label = be.label;
		} else {
			label = string.Empty;
		}
		if(be.imageNormal != null) {
			// When a URL is given, the built-in sprite is dropped, so the button shows no sprite
			// until the texture callback sets one.
			imageNormal = null;
		}
		if(be.imagePressed != null) {
			imagePressed = null;
		}
		if(be.fontSize != 0) {
			fontSize = be.fontSize;
		}
		if(be.textColor != null) {
			// Unlike VisualText, the button keeps the colour's alpha.
			color = new Color(be.textColor.r, be.textColor.g, be.textColor.b, be.textColor.a);
		}
		// realise runs first so that uiImage and uiButton exist when the texture callbacks patch
		// them.
		realise();
		if(be.imageNormal != null) {
			FileLoader loaderImageNormal = new FileLoader();
			loaderImageNormal.fileUrl = be.imageNormal;
			loaderImageNormal.run(FileLoader.CbType.TEXTURE, (object o) => {
				Texture2D t = (Texture2D)o;
				// The sprite covers the whole texture.
				imageNormal = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), new Vector2(t.width / 2f, t.height / 2f));
				uiImage.sprite = imageNormal;
				return null;
			});
		}
		if(be.imagePressed != null) {
			FileLoader loaderImagePressed = new FileLoader();
			loaderImagePressed.fileUrl = be.imagePressed;
			loaderImagePressed.run(FileLoader.CbType.TEXTURE, (object o) => {
				Texture2D t = (Texture2D)o;
				imagePressed = Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), new Vector2(t.width / 2f, t.height / 2f));
				uiButton.spriteState = new SpriteState { pressedSprite = imagePressed };
				return null;
			});
		}
		return this;
	}
	private void realise() {
		int HEIGHT = 48;
		uiImage = new GameObject(id, new Type[] { typeof(CanvasRenderer) }).AddComponent<Image>();
		uiImage.sprite = imageNormal;
		uiImage.type = Image.Type.Sliced;
		uiButton = uiImage.gameObject.AddComponent<Button>();
		uiButton.spriteState = new SpriteState { pressedSprite = imagePressed };
		uiButton.targetGraphic = uiImage;
		uiButton.transition = Selectable.Transition.SpriteSwap;
		layout = uiImage.gameObject.AddComponent<VerticalLayoutGroup>();
		layout.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(200, HEIGHT);
		layout.childForceExpandHeight = false;
		layout.childAlignment = TextAnchor.MiddleCenter;
		Text t = new GameObject(id + "_label").AddComponent<Text>();
		t.text = label;
		t.font = font;
		t.fontSize = fontSize;
		t.color = color;
		t.alignment = TextAnchor.MiddleCenter;
		t.rectTransform.SetParent(uiImage.transform);
		// Click handling copied in by base.init can only be attached once uiButton exists, so it
		// is wired here.
		if(onClickDict != null) {
			addOnClick (onClickDict);
		}
	}
	public virtual void setParent(VisualContainer parent) {
		uiImage.transform.SetParent(parent.getTransform());
	}
	public override RectTransform getTransform() {
		return uiImage.transform as RectTransform;
	}
	/// <summary>
	/// Each call adds another listener, so calling it twice runs performClickAction twice per
	/// click.
	/// </summary>
	public override void addOnClick(Dictionary<string, object> ocd) {
		onClickDict = ocd;
		UnityAction a = null;
		a = () => { performClickAction(); return; };
		uiButton.onClick.AddListener(a);
	}
}

// This is the base class for visual input elements.
public class VisualInput : VisualObject {
	public VisualInput() {
		
	}
	public VisualInput init(DocElement de) {
		base.init(de);
		return this;
	}
	public virtual void setValue(string s) {
		
	}
	public virtual string getValue() {
		return null;
	}
}

// This is the graphical element that corresponds to 'text' input objects and elements in the DOM
public class VisualLabelledTextInput : VisualInput {
	private Image holder;
	private Text txt;
	private InputField inputField;
	/// <summary>
	/// Builds a transparent row with a horizontal layout, holding a right-aligned label and a
	/// sprite-styled InputField. With LABEL_WIDTH 500, the label prefers 150 px and the field 350
	/// px.
	/// </summary>
	public VisualLabelledTextInput(string name, string id, string placeholder, string description, string value, string contentType) {
		int FONT_SIZE = 20;
		int LABEL_SIZE = 18;
		int HEIGHT = 48;
		int SCR_WIDTH = 500;
		int LABEL_WIDTH = SCR_WIDTH;
		targetWidth = new Dimension(LABEL_WIDTH, Unit.PX);
		targetHeight = new Dimension(HEIGHT, Unit.PX);
		holder = new GameObject(name, new Type[]{typeof(CanvasRenderer)}).AddComponent<Image>();
		HorizontalLayoutGroup lg = holder.gameObject.AddComponent<HorizontalLayoutGroup>();
		holder.color = Color.clear;
		holder.rectTransform.sizeDelta = new Vector2(LABEL_WIDTH, HEIGHT);
		txt = new GameObject(name).AddComponent<Text>();
		// The label shows the description argument.
		txt.text = description;
		txt.rectTransform.SetParent(holder.transform);
		txt.fontSize = LABEL_SIZE;
		txt.font = popupResources.m_font;
		txt.color = popupResources.m_windowContentColor;
		txt.alignment = TextAnchor.MiddleRight;
		// The label takes 30 percent of the row width.
		txt.gameObject.AddComponent<LayoutElement>().preferredWidth = LABEL_WIDTH * 0.3f;
		Image fld = new GameObject(name, new Type[]{typeof(CanvasRenderer)}).AddComponent<Image>();
		fld.sprite = popupResources.m_textFieldNormal;
		fld.rectTransform.SetParent(holder.transform);
		inputField = fld.gameObject.AddComponent<InputField>();
		inputField.transform.SetParent (holder.rectTransform);
		fld.type = Image.Type.Sliced;
		// The focused sprite shows both when the field is pressed and when it is highlighted.
		inputField.spriteState = new SpriteState { pressedSprite = popupResources.m_textFieldFocused, highlightedSprite = popupResources.m_textFieldFocused };
		inputField.targetGraphic = fld;
		inputField.transition = Selectable.Transition.SpriteSwap;
		HorizontalLayoutGroup fldHLG = fld.gameObject.AddComponent<HorizontalLayoutGroup>();
		fldHLG.padding = new RectOffset(5, 5, 5, 0);
		Text fldText = new GameObject("Label").AddComponent<Text>();
		inputField.textComponent = fldText;
		// The initial text is set before the text component is styled; it appears with the styling
		// applied below.
		inputField.text = value;
		fldText.font = popupResources.m_font;
		fldText.fontSize = FONT_SIZE;
		fldText.alignment = TextAnchor.MiddleCenter;
		fldText.rectTransform.SetParent(fld.transform);
		fldText.alignment = TextAnchor.UpperLeft;
		fldText.supportRichText = false;
		fldText.color = popupResources.m_textFieldTextColor;
		fldText.alignment = TextAnchor.MiddleLeft;
		fldText.gameObject.AddComponent<HorizontalLayoutGroup>();
		Text fldPH = new GameObject("Placeholder").AddComponent<Text>();
		inputField.placeholder = fldPH;
		fldPH.text = placeholder;
		fldPH.font = popupResources.m_font;
		fldPH.fontSize = FONT_SIZE;
		fldPH.alignment = TextAnchor.MiddleCenter;
		// The placeholder sits under the text object, so it shares that object's position in the
		// field.
		fldPH.rectTransform.SetParent(fldText.transform);
		fldPH.alignment = TextAnchor.UpperLeft;
		fldPH.supportRichText = false;
		fldPH.color = popupResources.m_textFieldTextColor;
		// The placeholder colour replaces the text colour set on the line before.
		fldPH.color = popupResources.m_textFieldPlaceholderColor;
		fldPH.alignment = TextAnchor.MiddleLeft;
		inputField.characterValidation = InputField.CharacterValidation.None;
		// "password" masks the input, and "email" keeps standard input but asks touch screens for
		// an email keyboard. Other non-null values leave the field's default input type.
		if(contentType != null) {
			if(contentType == "password") {
				inputField.inputType = InputField.InputType.Password;
			} else if(contentType == "email") {
				inputField.inputType = InputField.InputType.Standard;
				inputField.keyboardType = TouchScreenKeyboardType.EmailAddress;
			}
		} else {
			inputField.inputType = InputField.InputType.Standard;
		}
		// The field takes the other 70 percent. The input then registers itself with the popup
		// context, which must be a PopupContext2, or the cast throws.
		inputField.gameObject.AddComponent<LayoutElement>().preferredWidth = LABEL_WIDTH * 0.7f;
		((PopupContext2)VisualObject.popupContext).addInput (this);
	}
	public override RectTransform getTransform() {
		return holder.transform as RectTransform;
	}
	/// <summary>
	/// Returns whatever is in the field now, including the user's edits.
	/// </summary>
	public override string getValue() {
		return inputField.text;
	}
	public override void setValue(string v) {
		inputField.text = v;
	}
}

} // SeldeVik namespace
