namespace SeldeVik
{
	using UnityEngine;
	using UnityEngine.UI;
	using System.Globalization;


	// Vbox: A visual container that lays out a set of children top to bottom.
	// The x-position of the children is set according to the alignment.

	public class Vbox: VisualContainer {
		/// <summary>
		/// A Border is used so the box can show its border quads and still act as the Button
		/// target.
		/// </summary>
		private Border holder; // note: Image will not work!
		private string name;
		private GameObject go;

		// Default values for padding, margins
		public float padding = 10f;
		public float margin = 0f;
		public float marginLeft = 0f;
		public float marginRight = 0f;
		public float marginTop = 0f;
		public float marginBottom = 0f;

		private Color backgroundColor = Color.clear;

		// Params from the xml element
		private float alignmentPoint = 0.0f; // fraction along the width
		public BorderSpec borderSpec;
		public MarginSpec marginSpec;
		

		public Vbox(VboxElement ve) {
			this.init(ve);
		}

		public Vbox(string _name, Dimension width, Dimension height, string alignment) {
			this.name = _name;
			this.targetWidth = width;
			this.targetHeight = height;
			this.go = new GameObject(_name);
			this.holder = go.AddComponent<Border>();
			this.holder.color = backgroundColor;
			if (alignment != null) {
				switch (alignment) {
				case "left":
					this.alignmentPoint = 0;
					break;
				case "center":
					this.alignmentPoint = 0.5F;
					break;
				case "right":
					this.alignmentPoint = 1;
					break;
				default:
					// An unknown alignment keeps the previous value (0, left), whereas init sets 0
					// explicitly.
					break;
				}
			}
		}
		public Vbox(string _name, float width, float height, string alignment) :
			this(_name, new Dimension(width, Unit.PX), new Dimension(height, Unit.PX), alignment) {
		}

		public Vbox init(VboxElement ve) {
			base.init(ve);
			if (ve.alignment != null) {
				switch (ve.alignment) {
				case "left":
					this.alignmentPoint = 0;
					break;
				case "center":
					this.alignmentPoint = 0.5F;
					break;
				case "right":
					this.alignmentPoint = 1;
					break;
				default:
					this.alignmentPoint = 0;
					break;
				}
			}
			if (ve.padding != null) {
				this.padding = (float)double.Parse(ve.padding, CultureInfo.InvariantCulture);
			}

			// A margins block takes precedence over a single margin; inside it, "all" is applied
			// first and any single side overrides it.
			if (ve.margins != null) {
				this.marginSpec = ve.margins;
				if (this.marginSpec.all != null) {
					float m = (float)double.Parse(this.marginSpec.all, CultureInfo.InvariantCulture);
					this.marginTop = m;
					this.marginBottom = m;
					this.marginLeft = m;
					this.marginRight = m;
				}
				if (this.marginSpec.top != null) {
					this.marginTop = (float)double.Parse(this.marginSpec.top, CultureInfo.InvariantCulture);
				}
				if (this.marginSpec.bottom != null) {
					this.marginBottom = (float)double.Parse(this.marginSpec.bottom, CultureInfo.InvariantCulture);
				}
				if (this.marginSpec.left != null) {
					this.marginLeft = (float)double.Parse(this.marginSpec.left, CultureInfo.InvariantCulture);
				}
				if (this.marginSpec.right != null) {
					this.marginRight = (float)double.Parse(this.marginSpec.right, CultureInfo.InvariantCulture);
				}
			} else if (ve.margin != null) {
				this.margin = (float)double.Parse(ve.margin, CultureInfo.InvariantCulture);
				this.marginLeft = this.margin;
				this.marginRight = this.margin;
				this.marginTop = this.margin;
				this.marginBottom = this.margin;
			}

			if (ve.backgroundColor != null) {
				this.backgroundColor = new Color(ve.backgroundColor.r, ve.backgroundColor.g, ve.backgroundColor.b, ve.backgroundColor.a);
			}

			borderSpec = ve.border;

			// Must run after onClickDict, the border and the colour are set and before children
			// are added, because children attach to holder's transform.
			this.realise();
			if (ve.children != null) {
				foreach (DocElement childElement in ve.children) {
					VisualObject child = VisualFactory.create(childElement);
					if (child != null) {
						this.add(child);
					}
				}
			}

			return this;
		}

		private void realise() {
			GameObject go = new GameObject(id);
			this.holder = go.AddComponent<Border>();
			this.holder.setBorderSpec(borderSpec);
			this.holder.color = backgroundColor;

			if (this.onClickDict != null) {
				this.addOnClick(this.onClickDict);
			}
		}

		/** The Vbox should be set as a child of the Border, but the
		 * containing class should set the Border as the child of
		 * something else
		 */
		public virtual void setParent(VisualContainer parent) {
			this.holder.transform.SetParent(parent.getTransform());
		}

		public override RectTransform getTransform() {
			return (RectTransform)this.holder.transform;
		}

		/* get the size with the padding and margin included */
		public override void computeSize(Dimension parentWidth, Dimension parentHeight) {
			base.computeSize(parentWidth, parentHeight);
			float maxWidth = 0;
			float totalHeight = 0;
			// Children get the inner width, so a child at 100% fits between the margins.
			Dimension childParentWidth = new Dimension(targetWidth.value - marginLeft - marginRight, Unit.PX);
			foreach (VisualObject child in children) {
				child.computeSize(childParentWidth, targetHeight);
				totalHeight += child.targetHeight.value;
				if (child.targetWidth.value > maxWidth) {
					maxWidth = child.targetWidth.value;
				}
			}
			maxWidth += marginLeft + marginRight;
			totalHeight += marginTop + marginBottom;
			if (children.Count > 1) {
				totalHeight += (children.Count - 1) * padding;
			}

			// A height of 0 means "fit content". With two 40px children, padding 10 and margins
			// 5+5, the height is 40+40+10+10 = 100.
			if (targetHeight.value == 0) {
				targetHeight.value = totalHeight;
			}
			if (targetWidth.value == 0) {
				targetWidth.value = maxWidth;
			}

			(this.holder.transform as RectTransform).sizeDelta = new Vector2(targetWidth.value, targetHeight.value);
		}

		/* total width and height are decided in prior geometry pass.
		 * This function should not change them.
		 * We should also try to update the actual gameobject size.
		 */
		public override void setGeometry(float x, float y, float width, float height) {
			this.setXY(x, y);
			// measure how much of the height has been used. The postition is in pixels
			// measure relative from the top.
			float top = targetHeight.value / 2;
			// apply topMargin
			top -= marginTop;
			/* expand each child */
			foreach (VisualObject child in children) {
				float childWidth = child.targetWidth.value;
				float childHeight = child.targetHeight.value;
				// alignmentPoint spreads the free width; with an inner width of 200 and a 50px
				// child, "center" moves the child 75px from the left margin.
				float childLeft = -targetWidth.value / 2 + marginLeft + alignmentPoint * (targetWidth.value - marginLeft - marginRight - childWidth);
				child.setGeometry(childLeft, top, childWidth, childHeight);
				top -= childHeight;
				top -= padding;
			}
		}
	}

}
