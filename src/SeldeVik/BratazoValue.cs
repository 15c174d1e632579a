/*
 * Holds two small value types for the popup layout code. Dimension pairs a number with a unit and
 * decodes strings such as "23px", "12%", "min" or "fill". BratazoValue wraps an object and reads
 * or writes it as a string-keyed dictionary or an int-indexed list. A lookup that misses returns a
 * shared wrapper around null, while a selector whose type does not fit the wrapped collection
 * returns plain null.
 */
using System.Collections.Generic;
using SeldeVik;
using SeldeVik.MiniJSON;
using Color = UnityEngine.Color;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace SeldeVik
{
	public class Dimension {
		public float value;
		public Unit unit;

		public Dimension(float _value, Unit _unit) {
			value = _value;
			unit = _unit;
		}

		/**
		 * decodes strings like 23px, 12%, min, fill into Dimensions objects
		 */
		public Dimension(string s) {
			// "min" becomes 0 px rather than Unit.MIN, so str() renders it "0px"; a zero value is
			// what the containers' computeSize replaces with the content size.
			if (s == "min") {
				this.value = 0;
				this.unit = Unit.PX;
			}
			else if (s == "fill") {
				this.value = 0;
				this.unit = Unit.FILL;
			}
			else if (s.EndsWith("%")) {
				// "12%" strips the sign and gives value 12 in PCT; Int32.Parse rejects "12.5%"
				// with FormatException, and a null string throws at EndsWith.
				this.value = System.Int32.Parse(s.Substring(0, s.Length - 1));
				this.unit = Unit.PCT;
			}
			else if (s.EndsWith("px")) {
				this.value = System.Int32.Parse(s.Substring(0, s.Length - 2));
				this.unit = Unit.PX;
			}
			else {
				// A bare number such as "40" is read as pixels.
				this.value = System.Int32.Parse(s);
				this.unit = Unit.PX;
			}
		}

		// constructor from an integer, style px
		public Dimension(int i) {
			this.value = i;
			this.unit = Unit.PX;
		}

		public string str() {
			// The float uses default formatting, e.g. 23 in PX gives "23px", while MIN and FILL
			// discard the number.
			string res = "" + this.value;
			switch(this.unit) {
			case Unit.PX:
				res += "px";
				break;
			case Unit.PCT:
				res += "%";
				break;
			case Unit.MIN:
				res = "min";
				break;
			case Unit.FILL:
				res = "fill";
				break;
			}
			return res;
		}
	}

	public class BratazoValue {

		private object value;
		/// <summary>
		/// Returned for misses, so callers can tell a missing key or index from a selector that
		/// does not fit.
		/// </summary>
		private static BratazoValue nullValue = new BratazoValue(null);

		public BratazoValue(object o) {
			this.value = o;
		}

		public static void fromJson(string json) {
			var v = Json.Deserialize(json);
		}

		public static void fromObject(object o) {
		}

		public static BratazoValue dict() {
			return new BratazoValue(new Dictionary<string,object>());
		}

		public static BratazoValue list() {
			return new BratazoValue(new List<object>());
		}

		public BratazoValue set(object sel, object value) {
			// Writes only when the wrapped value is a Dictionary and the selector a string;
			// otherwise nothing changes. Returning this lets calls chain, and a null selector
			// throws at GetType.
			System.Type t1 = this.value == null ? null : this.value.GetType(); // from this object
			System.Type t2 = sel.GetType(); // index is int or string
			if (t1 != null && t1.IsGenericType && t1.GetGenericTypeDefinition() == typeof(Dictionary<,>) && t2 == typeof(string)) {
				Dictionary<string, object> d = (Dictionary<string, object>) this.value;
				d[(string)sel] = value;
			}
			return this;
		}

		public object get(object sel) {
			System.Type t1 = this.value.GetType(); // from this object
			System.Type t2 = sel.GetType(); // index is int or string

			/* list conditions */
			if (t1.IsGenericType && t1.GetGenericTypeDefinition() == typeof(List<>) && t2 == typeof(int)) {
				int listSize = (this.value as List<object>).Count;
				// Only the upper bound is checked, e.g. index 3 in a 3-item list gives nullValue;
				// a hit returns the raw element, not a wrapper.
				if ((int)sel < listSize) {
					return (this.value as List<object>)[(int)sel];
				}
				else {
					return nullValue;
				}
			}

			/* dictionary condition */
			if (t1.IsGenericType && t1.GetGenericTypeDefinition() == typeof(Dictionary<,>) && t2 == typeof(string)) {
				var d = (Dictionary<string, object>)this.value;
				if (d.ContainsKey((string)sel)) {
					return d[(string)sel];
				}
				else {
					return nullValue;
				}
			}

			// Neither a list with an int nor a dictionary with a string matched.
			return null;
		}
	}

}
