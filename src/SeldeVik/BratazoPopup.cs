using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SeldeVik
{
	/// <summary>
	/// Base of the popup windows. BuildMessage builds the window for a message under parent, the
	/// popup's modal background, and reports each button press to cb with the pressed action;
	/// finalSize gives the built window's size.
	/// </summary>
	public abstract class BratazoPopup : MonoBehaviour
	{
		public abstract void BuildMessage(PopupContext pc, PopupResources pr, Image parent,
			Dictionary<string, object> msg, Func<Dictionary<string, object>, object> cb);

		public abstract void BuildMessage(PopupContext pc, PopupResources pr, Image parent,
			BratazoMessage km, Func<Dictionary<string, object>, object> cb);

		public abstract Vector2 finalSize();

		/// <summary>
		/// Adds a layout group whose children are centred.
		/// </summary>
		protected T AddLayout<T>(GameObject go) where T : LayoutGroup
		{
			T layout = go.AddComponent<T>();
			layout.childAlignment = TextAnchor.MiddleCenter;
			return layout;
		}
	}
}
