/*
 * Draws a rectangular outline as four solid quads in the element's local space, with per-side
 * widths and a color taken from a BorderSpec. setBorderSpec parses the spec's string widths into
 * fields and marks the vertices dirty, so Unity later calls OnPopulateMesh, which builds left,
 * right, bottom and top strips from the RectTransform's rect and pivot. Widths persist between
 * calls, so a side left out of a later spec keeps its earlier value.
 */
namespace SeldeVik
{
	using UnityEngine;
	using UnityEngine.UI;
	using System.Globalization;

	// Border: holds an image and a border with

	[ExecuteInEditMode]
	public class Border: MaskableGraphic {
		private BorderSpec borderSpec = null;

		public Color borderColor = Color.black;

		private float allWidth;
		private float topWidth;
		private float bottomWidth;
		private float leftWidth;
		private float rightWidth;

		public Border() {
		}

		public void setBorderSpec(BorderSpec bs) {
			this.borderSpec = bs;
			// A null spec is stored but changes neither widths nor color, and does not mark the
			// mesh dirty.
			if (this.borderSpec == null) {
				return;
			}
			if (this.borderSpec.color != null) {
				this.borderColor = new Color(this.borderSpec.color.r, this.borderSpec.color.g, this.borderSpec.color.b, this.borderSpec.color.a);
			}
			if (this.borderSpec.all != null) {
				// "all" takes precedence, so the per-side values are ignored when it is present.
				// Invariant culture makes "1.5" parse the same in every locale, and a malformed
				// string throws FormatException.
				allWidth = (float)double.Parse(this.borderSpec.all, CultureInfo.InvariantCulture);
				topWidth = allWidth;
				bottomWidth = allWidth;
				leftWidth = allWidth;
				rightWidth = allWidth;
			} else {
				if (this.borderSpec.top != null) {
					topWidth = (float)double.Parse(this.borderSpec.top, CultureInfo.InvariantCulture);
				}
				if (this.borderSpec.bottom != null) {
					bottomWidth = (float)double.Parse(this.borderSpec.bottom, CultureInfo.InvariantCulture);
				}
				if (this.borderSpec.left != null) {
					leftWidth  = (float)double.Parse(this.borderSpec.left, CultureInfo.InvariantCulture);
				}
				if (this.borderSpec.right != null) {
					rightWidth = (float)double.Parse(this.borderSpec.right, CultureInfo.InvariantCulture);
				}
			}
			// Without this the new widths would not reach the mesh until something else dirtied
			// the graphic.
			SetVerticesDirty();
		}

		/// <summary>
		/// Corners go (x1,y1), (x2,y1), (x2,y2), (x1,y2), winding round the rectangle in the order
		/// AddUIVertexQuad expects.
		/// </summary>
		private UIVertex[] makeQuad(Color c, float x1, float y1, float x2, float y2) {
			UIVertex[] vh = new UIVertex[4];
			vh[0] = UIVertex.simpleVert;
			vh[0].position = new Vector2(x1, y1);
			vh[0].color = c;

			vh[1] = UIVertex.simpleVert;
			vh[1].position = new Vector2(x2, y1);
			vh[1].color = c;

			vh[2] = UIVertex.simpleVert;
			vh[2].position = new Vector2(x2, y2);
			vh[2].color = c;

			vh[3] = UIVertex.simpleVert;
			vh[3].position = new Vector2(x1, y2);
			vh[3].color = c;
			return vh;
		}

		protected override void OnPopulateMesh(Mesh toFill) {
			base.OnPopulateMesh(toFill);
			VertexHelper vh = new VertexHelper(toFill);
			toFill.Clear();

			// Edges are relative to the pivot, and local y grows upward, so "top" holds the lower
			// edge and "bottom" the upper one; a 200x50 rect with pivot (0.5, 0.5) gives left
			// -100, right 100, top -25, bottom 25.
			float left = (0f - this.rectTransform.pivot.x) * this.rectTransform.rect.width;
			float top = (0f - this.rectTransform.pivot.y) * this.rectTransform.rect.height;
			float right = (1f - this.rectTransform.pivot.x) * this.rectTransform.rect.width;
			float bottom = (1f - this.rectTransform.pivot.y) * this.rectTransform.rect.height;

			UIVertex[] verts = null;

			// left side
			verts = makeQuad(borderColor, left, top, left + leftWidth, bottom);

			// Side strips span the full height and the bottom and top strips span the full width,
			// so each corner is covered twice.
			vh.AddUIVertexQuad(verts);

			// right side
			verts = makeQuad(borderColor, right - rightWidth, top, right, bottom);
			vh.AddUIVertexQuad(verts);

			// bottom
			verts = makeQuad(borderColor, left, top, right, top + bottomWidth);
			vh.AddUIVertexQuad(verts);

			// top
			verts = makeQuad(borderColor, left, bottom- topWidth, right, bottom);
			vh.AddUIVertexQuad(verts);
			vh.FillMesh(toFill);
		}
	}
	
}
