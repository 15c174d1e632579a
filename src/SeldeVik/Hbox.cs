namespace SeldeVik
{
	using UnityEngine;
	using UnityEngine.UI;
	using System.Globalization;


	// Hbox: A visual container that lays out a set of children left to right.
	// The y-position of the children is set according to the alignment.
	// 

	public class Hbox: VisualContainer {
		private float padding = 10f;
		private Color backgroundColor = Color.clear;
		// there can be an inner margin from the relevant border in the 
		// input node (but can be overridden by the ini file)
		private float margin = 0f;
		public float marginLeft;
		public float marginRight;

		// style params
		public float marginTop;     // postprocessing pixel values
		public float marginBottom;
		/// <summary>
		/// 0 means top and 1 means bottom; alignment values that are not recognised leave it at 0.
		/// </summary>
		private float alignmentPoint; // fraction along the height

		// visible params
		private Border holder;
		private Border border;
		private BorderSpec borderSpec;
		private MarginSpec marginSpec;
		private string name;

		public Hbox(HboxElement he) {
			this.init(he);
		}

		public Hbox(string _name, float width, float height, string alignment) :
			this(_name, new Dimension(width, Unit.PX), new Dimension(height, Unit.PX), alignment) {
		}
			
		public Hbox(string _name, Dimension width, Dimension height, string alignment) {
			this.name = _name;
			this.targetWidth = width;
			this.targetHeight = height;
			GameObject go = new GameObject(_name);
			this.holder = go.AddComponent<Border>();
			this.holder.color = backgroundColor;
			if (alignment != null) {
				switch (alignment) {
				case "top":
					this.alignmentPoint = 0;
					break;
				case "center":
					this.alignmentPoint = 0.5F;
					break;
				case "bottom":
					this.alignmentPoint = 1;
					break;
				default:
					break;
				}
			}
		}

		public Hbox init(HboxElement he) {
			base.init(he);
			// we expect that the personal dimensions have already been decoded.
			if (he.alignment != null) {
				switch (he.alignment) {
				case "top":
					this.alignmentPoint = 0;
					break;
				case "center":
					this.alignmentPoint = 0.5F;
					break;
				case "bottom":
					this.alignmentPoint = 1;
					break;
				default:
					this.alignmentPoint = 0;
					break;
				}
			}
			if (he.padding != null) {
				this.padding = (float)double.Parse(he.padding, CultureInfo.InvariantCulture);
			}
			if (he.backgroundColor != null) {
				this.backgroundColor = new Color(he.backgroundColor.r, he.backgroundColor.g, he.backgroundColor.b, he.backgroundColor.a);
			}

			if (he.margins != null) {
				this.marginSpec = he.margins;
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
			} else if (he.margin != null) {
				this.margin = (float)double.Parse(he.margin, CultureInfo.InvariantCulture);
				this.marginLeft = this.margin;
				this.marginRight = this.margin;
				this.marginTop = this.margin;
				this.marginBottom = this.margin;
			}

			borderSpec = he.border;

			// create image and mask GameObjects
			this.realise();

			// create children
			if (he.children != null) {
				foreach (DocElement childElement in he.children) {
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

		/** The Hbox should be set as a child of the Border, but the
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
			float totalWidth = 0;
			float maxHeight = 0;
			foreach (VisualObject child in children) {
				// Unlike Vbox, children are sized against the full width, so a 50% child ignores
				// the margins and padding.
				child.computeSize(targetWidth, targetHeight);
				totalWidth += child.targetWidth.value;
				if (child.targetHeight.value > maxHeight) {
					maxHeight = child.targetHeight.value;
				}
			}
			totalWidth += marginLeft + marginRight;
			if (children.Count > 1) {
				totalWidth += (children.Count - 1) * padding;
			}
			maxHeight += marginTop + marginBottom;

			// A width of 0 means "fit content". Three 30px children, padding 10 and margins 5+5
			// give 30*3+20+10 = 120.
			if (targetWidth.value == 0) {
				targetWidth.value = totalWidth;
			}
			if (targetHeight.value == 0) {
				targetHeight.value = maxHeight;
			}
			(this.holder.transform as RectTransform).sizeDelta = new Vector2(targetWidth.value, targetHeight.value);
		}

		/* total width and height are decided in prior geometry pass.
		 * This function should not change them.
		 * We should also try to update the actual gameobject size.
		 */
		public override void setGeometry(float x, float y, float width, float height) {
			this.setXY(x, y);

			// first, get the total width of all the children;
			float totalWidth = 0;
			foreach (VisualObject v in children) {
				float childWidth = v.targetWidth.value;
				float childHeight = v.targetHeight.value;
				totalWidth += childWidth;
			}

			totalWidth += marginLeft + marginRight;
			// With no children this adds -padding; it only matters for fillWidth, which stays 0
			// when there are no fill children.
			totalWidth += (children.Count - 1) * padding;

			// convert the FILL elements to PX
			int numOfFillChildren = 0;
			foreach (VisualObject v in children) {
				if (v is VisualFill || v.targetWidth.unit == Unit.FILL) {
					numOfFillChildren++;
				}
			}

			float fillWidth = 0;
			if (numOfFillChildren > 0) {
				// The slack is split evenly. With a width of 300, 240 used and 2 fill children,
				// each gets 30, and the fill children's own widths are already counted in the 240.
				fillWidth = (width - totalWidth) / numOfFillChildren;
			}
			// if fillWidth is -ve, then we are too small anyway. Let it collapse
			if (fillWidth < 0) {
				fillWidth = 0;
			}

			// Only VisualFill children are resized; other children with FILL width count toward
			// the split but keep their width.
			foreach (VisualObject v in children) {
				if (v is VisualFill) {
					v.targetWidth.unit = Unit.PX;
					v.targetWidth.value = fillWidth;
				} else if (v.targetWidth.unit == Unit.FILL) {
				}
			}

			/* expand each child */
			float tx = -targetWidth.value / 2;
			tx += marginLeft;
			foreach (VisualObject v in children) {
				float childWidth = v.targetWidth.value;
				float childHeight = v.targetHeight.value;
				// ty is the child's top edge: 0 sticks it below marginTop and 1 makes its bottom
				// touch marginBottom.
				float ty = targetHeight.value / 2 - marginTop - alignmentPoint * (targetHeight.value - marginTop - marginBottom - childHeight);
				v.setGeometry(tx, ty, childWidth, childHeight);
				tx += childWidth;
				tx += padding;
			}
		}
	}
}
