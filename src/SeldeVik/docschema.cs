/*
 * Schema classes for document UI elements, each a DocElement except ListItem, which is a
 * BratazoObject. They carry public styling and content fields such as fonts, colors, images and
 * values. BeginScroll and EndScroll have no fields, so only their type tells them apart.
 */
using System.Collections.Generic;
using SeldeVik;
using UnityEngine;

namespace SeldeVik
{

	public class ButtonElement : DocElement
	{
		public string font;
		public int fontSize;
		public ColorSpec textColor;
		public string imageNormal;
		public string imagePressed;
		public string label;
	}

	public class TextInputElement : DocElement
	{
		public string font;
		public int fontSize;
		public ColorSpec textColor;
		public string frame;
		public ColorSpec background;
		public string margin;
		public MarginSpec margins;
		public string value;
		public string placeholder;
		public ColorSpec placeholderColor;
		public string contentType;
	}

	public class CheckboxElement : DocElement
	{
		public string imageOn;
		public string imageOff;
		public string value;
	}

	public class ImageList : DocElement
	{
		public List<ImageElement> imageElements;
	}

	public class BeginScroll : DocElement 
	{
	}

	public class EndScroll : DocElement 
	{
	}

	public class ItemList : DocElement
	{
		public List<ListItem> items;
		/// <summary>
		/// The action is an untyped string-keyed dictionary, so its keys are not checked here, and
		/// each ListItem can also carry its own action.
		/// </summary>
		public Dictionary<string, System.Object> action;
		public string populateFrom;
	}

	public class ListItem : BratazoObject
	{
		public string image;
		public string title;
		public string subtitle;
		public Dictionary<string, System.Object> action;
	}

	public class InputElement : DocElement 
	{
		public string id;
		public string value;
		public string description;
		public string placeholder;
		public string contentType;
		public bool secure;
	}
}
