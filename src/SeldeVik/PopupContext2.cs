/*
 * Holds the shared state and base classes that build popup UI from document elements. Stylesheet2
 * fills a DocElement's unset public fields from a prototype registered under its type name and
 * class. VisualObject.init reaches it through the static popupContext, which must be a
 * PopupContext2 with a stylesheet before any element is initialised. Layout runs in two passes:
 * computeSize turns percentages into pixels against the parent, then setGeometry sets each
 * RectTransform's size and position. A click merges every registered input's value into the
 * element's onClick dictionary and passes it to the context callback.
 */
namespace SeldeVik
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections.Generic;
	using Dict = System.Collections.Generic.Dictionary<string, System.Object>;

	public class Stylesheet2 {

		/// <summary>
		/// Keys are "type/class"; a key ending in "/" is the fallback for every class of that type.
		/// </summary>
		private Dictionary<string, DocElement> styles = 
			new Dictionary<string, DocElement>();

		public Stylesheet2() {
		}

		public void setStyle(string elt, string cls, DocElement prototype) {
			string key = elt +  "/" + cls;
			styles[key] = prototype;
		}

		/// <summary>
		/// The exact class is tried first and the type-wide key second; a null class yields
		/// "type/", so both probes hit the same key. A stored prototype of another type makes the
		/// cast throw InvalidCastException.
		/// </summary>
		public T getPrototype<T>(string elt, string cls) where T: DocElement {
			string key = elt +  "/" + cls;
			if (styles.ContainsKey(key)) {
				return (T)styles[key];
			}
			key = elt +  "/";
			if (styles.ContainsKey(key)) {
				return (T)styles[key];
			}
			return null;
		}

		public void setValues(DocElement de) {
			// GetType().ToString() gives the namespace-qualified type name, so setStyle must be
			// called with that same full name for a match.
			DocElement prototype = getPrototype<DocElement>(de.GetType().ToString(), de.cls); 
			if (prototype == null) {
				return;
			}

			System.Reflection.FieldInfo[] fieldInfos = de.GetType().GetFields();
			for (int i=0; i<fieldInfos.Length; i++) {
				string fieldName = fieldInfos[i].Name;
				System.Type t = fieldInfos[i].FieldType;
				System.Object valueOb = fieldInfos[i].GetValue(de); // de.field
				System.Object protoOb = fieldInfos[i].GetValue(prototype); // prototype.field
				Boolean isAssigned = false;
				if (t == typeof(int) || t == typeof(Int32) || t == typeof(Int64)) {
					// An int field of 0 counts as unset and takes the prototype value, so an
					// explicit 0 cannot override a styled default; a long field is treated the
					// same way.
					isAssigned = Convert.ToInt64(valueOb) != 0;
				} else {
					// Value types such as float or bool arrive boxed and are never null, so they
					// always count as assigned and never take the prototype's value.
					isAssigned = (valueOb != null);
				}
				// A null prototype field never overwrites the element's own value.
				if (!isAssigned && protoOb != null) {
					fieldInfos[i].SetValue(de, protoOb); // de.field = prototype.field
				}
			}
		}

		public string getString(string elt, string cls, string id) {
			return null;
		}

		public int getInt(string elt, string cls, string id) {
			return 0;
		}
	}

	public class PopupContext2: PopupContext {
		// these are necessary primarilly because we need to communicate the 
		// callbacks
		public Func<Dictionary<string, object>, System.Object> callback;

		// role and name should be defined in the inputs
		private List<VisualInput> inputs;

		public Stylesheet2 stylesheet; 

		public PopupContext2() {
			inputs = new List<VisualInput>();
		}

		/// <summary>
		/// No duplicate check: getInputValues lets the later input with an id win, and
		/// setInputValue updates every match.
		/// </summary>
		public void addInput(VisualInput vi) {
			inputs.Add(vi);
		}

		public List<VisualInput> getInputs() {
			return inputs;
		}

		public Dict getInputValues() {
			Dict res = new Dict();
			foreach(VisualInput vi in inputs) {
				Logger.debug("INPUT "+vi.id+" = "+vi.getValue());
				string value = vi.getValue();
				// Inputs with a null id or a null value are left out of the result.
				if (vi.id != null && value != null) {
					res[vi.id] = vi.getValue();
				}
			}
			return res;
		}
	}

	public class VisualObject {

		public VisualObject parent = null;
		public VisualRoot root = null;

		// static shared info
		public static PopupContext popupContext;

		// onClickDict the raw dictionary object read in from the DOM
		protected Dict onClickDict = null;

		public float posX, posY;

		public Dimension targetWidth;
		public Dimension targetHeight;
		public float refPosX;
		public float refPosY;

		public string id;

		public static PopupResources popupResources;

		public VisualObject() {}

		public VisualObject init(DocElement de) {
			(popupContext as PopupContext2).stylesheet.setValues(de);
			if (de.id != null) {
				this.id = de.id;
			}
			else {
				this.id = this.GetType().ToString();
			}
			if (de.onClick != null) {
				this.onClickDict = de.onClick;
			}
			if (de.width != null) {
				this.targetWidth = new Dimension(de.width);
			}
			if (de.height != null) {
				this.targetHeight = new Dimension(de.height);
			}
			return this;
		}

		public virtual RectTransform getTransform() {
			return null;
		}
		/** geometry */

		public virtual void setParent(VisualContainer _parent) {
			this.parent = _parent;
			this.getTransform().SetParent(parent.getTransform());
		}

		/// <summary>
		/// (x, y) is the top-left corner in the parent's space with y up, converted to a centre; x
		/// -100, y 50 with a 80x40 target gives localPosition (-60, 30).
		/// </summary>
		public virtual void setXY(float x, float y) {
			RectTransform parent = (RectTransform)getTransform().parent;
			float newX = x + targetWidth.value / 2;
			float newY = y - targetHeight.value / 2;
			RectTransform rt = this.getTransform ();
			rt.localPosition = new Vector2(newX, newY);
		}

		public virtual void setGeometry(float x, float y, float width, float height) {
			RectTransform rt = this.getTransform ();
			rt.sizeDelta = new Vector2(width, height);
			// setXY uses targetWidth and targetHeight, not the width and height arguments.
			this.setXY(x, y);
		}

		public virtual void computeSize(Dimension parentWidth, Dimension parentHeight) {
			if (this.targetWidth == null) {
				// Defaults are 100% of the parent's width and 0% of its height, i.e. 0 px, which
				// containers replace with their content height.
				this.targetWidth = new Dimension(100, Unit.PCT);
			}
			if (this.targetHeight == null) {
				this.targetHeight = new Dimension(0, Unit.PCT);
			}
			if (this.targetWidth.unit == Unit.PCT) {
				// The unit becomes PX, so a second pass does not rescale: 50% of 400 gives 200 px
				// once.
				this.targetWidth.value = parentWidth.value * this.targetWidth.value / 100;
				this.targetWidth.unit = Unit.PX;
			}
			if (this.targetHeight.unit == Unit.PCT) {
				this.targetHeight.value = parentHeight.value * this.targetHeight.value / 100;
				this.targetHeight.unit = Unit.PX;
			}
		}

		/** list any objects that were clicked on, including self */
		public virtual void getClickedObjects(float x, float y, List<VisualObject> res) {
		}

		public void setInputValue(string inputId, string value) {
			List<VisualInput> inputs = ((PopupContext2)popupContext).getInputs();
			foreach(VisualInput vi in inputs) {
				if (vi.id == inputId) {
					vi.setValue(value);
				}
			}
		}

		public void performClickAction() {
			Dictionary<string, object> optionalInput = new Dictionary<string, object>();

			Dict inputValues = ((PopupContext2)popupContext).getInputValues();
			System.Func<Dictionary<string,object>, System.Object> cb = ((PopupContext2)popupContext).callback;
			// Input values are written into onClickDict itself, so they overwrite same-named keys
			// and remain there for later clicks.
			foreach(string key in inputValues.Keys) {
				onClickDict[key] = inputValues[key];
			}

			optionalInput["type"] = "buttonClicked";
			// onClickDict must hold an "action" key, or the indexer throws KeyNotFoundException
			// before the callback runs.
			optionalInput["action"] = onClickDict["action"];

			if (cb != null) {
				cb(onClickDict);
			}

		}

		public virtual void addOnClick(Dictionary<string, System.Object> ocd) {
			GameObject go = this.getTransform().gameObject;

			// A Button needs a Graphic target: an Image is preferred, a Border otherwise; with
			// neither, only a debug line is logged.
			Graphic targetImage = go.GetComponent<Image>();
			if (targetImage == null) {
				targetImage = go.GetComponent<Border>();
			}

			onClickDict = ocd;

			UnityEngine.Events.UnityAction callback = null;
			callback = () => {
				this.performClickAction();
			};

			if (targetImage != null) {
				Button b = go.AddComponent<Button>();
				b.targetGraphic = targetImage;
				b.onClick.AddListener(callback);
			} else {
				Logger.debug("VisualObject.addOnClick: No targetImage found");
			}
		}

		public void objectClicked() {
		}

	}

	public class VisualContainer: VisualObject {

		public List<VisualObject> children; 

		public VisualContainer() {
			this.children	= new List<VisualObject>();
		}

		public VisualContainer init(DocElement de) {
			this.children	= new List<VisualObject>();
			base.init(de);
			return this;
		}

		public VisualContainer add(VisualObject child) {
			this.children.Add(child);
			child.setParent(this);
			return this;
		}
	}

	public class VisualRoot: VisualContainer {
		public UnityEngine.UI.Image root;
		private RootElement rootElement;

		public VisualRoot(RootElement re) {
			// Only this constructor sets rootElement, which addCloseButton reads.
			rootElement = re;
			this.init(re);
		}

		public VisualRoot(Image r, Dimension w, Dimension h) {
			this.targetWidth = w;
			this.targetHeight = h;
			this.root = r;
		}

		public VisualRoot init(RootElement de) {
			base.init(de);
			this.realise();
			return this;
		}

		/** initialize all of the visual objects */
		private void realise() {
			// background image for window.
			root = new GameObject("Window", typeof(CanvasRenderer)).AddComponent<Image>();
			// popupResources must be assigned before a root is realised.
			root.sprite = popupResources.m_windowBackground;
			Vector4 v = root.sprite.border;

			RectTransform rt =  ((Graphic) root).rectTransform;
			rt.anchoredPosition = Vector2.zero;
			root.type = Image.Type.Sliced;
		}

		public override RectTransform getTransform() {
			return ((Graphic)root).rectTransform;
		}

		/// <summary>
		/// The window is attached through setParent(Image) instead.
		/// </summary>
		public override void setParent(VisualContainer parent) {
			/* do nothing */
		}

		public virtual void setParent(Image parent) {
			((Graphic)root).rectTransform.SetParent(((Graphic)parent).rectTransform);
		}

		public void addCloseButton(UnityEngine.Events.UnityAction cb) {
			float closeButtonOffsetX = System.Convert.ToSingle(rootElement.closeButtonOffsetX, System.Globalization.CultureInfo.InvariantCulture);
			float closeButtonOffsetY = System.Convert.ToSingle(rootElement.closeButtonOffsetY, System.Globalization.CultureInfo.InvariantCulture);
			float closeButtonWidth = System.Convert.ToSingle(rootElement.closeButtonWidth, System.Globalization.CultureInfo.InvariantCulture);
			float closeButtonHeight = System.Convert.ToSingle(rootElement.closeButtonHeight, System.Globalization.CultureInfo.InvariantCulture);
			// Only when both sizes are zero do they default to 50x50.
			if (closeButtonWidth == 0 && closeButtonHeight == 0) {
				closeButtonWidth = 50;
				closeButtonHeight = 50;
			}

			Image closeButt = new GameObject("CloseButton",
				typeof(CanvasRenderer)).AddComponent<UnityEngine.UI.Image>();
			closeButt.rectTransform.SetParent(root.transform);
			closeButt.sprite = popupResources.m_closeButtonNormal;
			closeButt.type = Image.Type.Sliced;
			Button b = closeButt.gameObject.AddComponent<Button>();
			b.spriteState = new SpriteState() {pressedSprite = popupResources.m_closeButtonPressed};
			b.targetGraphic = closeButt;
			b.onClick.AddListener(cb);
			b.transition = Selectable.Transition.SpriteSwap;
			// Offsets are measured from the window centre; a 400x300 window with offset (-20, -20)
			// puts the button at (180, 130), near the top-right corner.
			b.transform.localPosition = new Vector2(
				targetWidth.value * 0.5f + closeButtonOffsetX, 
				targetHeight.value * 0.5f + closeButtonOffsetY);
			closeButt.rectTransform.sizeDelta = new Vector2(closeButtonWidth, closeButtonHeight);
		}
	}
}
