using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SeldeVik
{
	/// <summary>
	/// Shows the engine's messages as popup windows on the SDK's object (the embedding script's,
	/// whose Canvas the game turns on while a popup sequence is open). A sequence keeps one modal
	/// background; each message gets its own window on it, a BratazoWindow2 for messages of
	/// version "2" and a BratazoWindow otherwise, scaled down to fit the screen. Between messages a
	/// waiting spinner may turn.
	/// </summary>
	public class BratazoPopupManager : MonoBehaviour
	{
		private static BratazoPopupManager __instance = null;
		private static Stylesheet2 stylesheet2 = null;

		private Dictionary<string, object> stylesheet = null;
		private PopupResources resources = null;
		private BratazoPopup currentPopup = null;
		private Image background = null;
		private Image waiting = null;
		private float waitingAngle = 0f;

		/// <summary>
		/// The scene's manager; one is added to the embedding script's object when there is none.
		/// Null before the engine has been started.
		/// </summary>
		public static BratazoPopupManager instance
		{
			get
			{
				if (__instance == null) {
					__instance = FindObjectOfType<BratazoPopupManager>();
				}
				if (__instance == null) {
					MonoBehaviour es = BratazoEngine.instance.embeddingScript;
					if (es != null) {
						__instance = es.gameObject.AddComponent<BratazoPopupManager>();
					}
				}
				return __instance;
			}
		}

		/// <summary>
		/// Version 2 styles: a list of elements, each naming its element type in "type" (e.g.
		/// "TextElement") with an optional "cls", or a dictionary from "Type/cls" (or "Type") to
		/// the element's fields. Elements of that type and class take the fields they leave unset
		/// from it.
		/// </summary>
		public static void setStylesheet2(object styles)
		{
			Stylesheet2 s = new Stylesheet2();
			if (styles is Dictionary<string, object>) {
				foreach (KeyValuePair<string, object> kv in (Dictionary<string, object>) styles) {
					Dictionary<string, object> d = kv.Value as Dictionary<string, object>;
					if (d != null) {
						string[] parts = kv.Key.Split(new char[] {'/'}, 2);
						d = new Dictionary<string, object>(d);
						d["type"] = parts[0];
						addStyle(s, d, parts.Length > 1 ? parts[1] : null);
					}
				}
			} else if (styles is List<object>) {
				foreach (object o in (List<object>) styles) {
					Dictionary<string, object> d = o as Dictionary<string, object>;
					if (d != null) {
						addStyle(s, d, d.ContainsKey("cls") ? d["cls"] as string : null);
					}
				}
			}
			stylesheet2 = s;
		}

		private static void addStyle(Stylesheet2 s, Dictionary<string, object> d, string cls)
		{
			try {
				DocElement proto = (DocElement) Deserializer.instantiateFromData(typeof(DocElement), d);
				if (proto.GetType() != typeof(DocElement)) {
					s.setStyle(proto.GetType().ToString(), cls ?? string.Empty, proto);
				}
			} catch (Exception e) {
				Logger.debug("BratazoPopupManager.setStylesheet2: bad style " + d["type"] + ": " + e.Message);
			}
		}

		public void setStylesheet(Dictionary<string, object> s)
		{
			stylesheet = s;
		}

		public BratazoWindow2 getCurrentPopup()
		{
			return currentPopup as BratazoWindow2;
		}

		private PopupResources popupResources()
		{
			if (resources == null) {
				resources = GetComponent<PopupResources>();
				if (resources == null) {
					resources = gameObject.AddComponent<PopupResources>();
				}
				resources.fillMissing();
			}
			return resources;
		}

		public void enterPopupSequence()
		{
			if (background != null) {
				return;
			}
			background = new GameObject("BratazoPopupBackground", typeof(CanvasRenderer)).AddComponent<Image>();
			background.rectTransform.SetParent(transform);
			background.rectTransform.anchorMin = Vector2.zero;
			background.rectTransform.anchorMax = Vector2.one;
			background.rectTransform.sizeDelta = Vector2.zero;
			background.rectTransform.localPosition = Vector3.zero;
			background.color = popupResources().m_modalBackgroundColor;
		}

		public void exitPopupSequence()
		{
			destroyWindow();
			stopWaitingAnimation();
			if (background != null) {
				Destroy(background.gameObject);
			}
			background = null;
		}

		/// <summary>
		/// Removes the current window and anything it built on the background.
		/// </summary>
		public void destroyWindow()
		{
			if (background != null) {
				Transform t = background.transform;
				for (int i = t.childCount - 1; i >= 0; --i) {
					Destroy(t.GetChild(i).gameObject);
				}
			}
			if (currentPopup != null) {
				Destroy(currentPopup.gameObject);
			}
			currentPopup = null;
		}

		public void startWaitingAnimation()
		{
			if (waiting != null) {
				return;
			}
			waiting = new GameObject("BratazoWaiting", typeof(CanvasRenderer)).AddComponent<Image>();
			waiting.sprite = popupResources().m_waitingSpinner;
			waiting.rectTransform.SetParent(transform);
			waiting.rectTransform.sizeDelta = new Vector2(64f, 64f);
			waiting.rectTransform.localPosition = Vector3.zero;
			waitingAngle = 0f;
		}

		public void stopWaitingAnimation()
		{
			if (waiting != null) {
				Destroy(waiting.gameObject);
			}
			waiting = null;
		}

		void Update()
		{
			if (waiting != null) {
				waitingAngle = (waitingAngle - 180f * Time.deltaTime) % 360f;
				waiting.rectTransform.localRotation = Quaternion.Euler(0f, 0f, waitingAngle);
			}
		}

		/// <summary>
		/// Builds the message's window; each button press goes to cb. A window that cannot be
		/// built is removed and reported as a closePopup press, so the engine's sequence ends.
		/// </summary>
		public void ShowMessage(BratazoMessage msg, Func<Dictionary<string, object>, object> cb)
		{
			destroyWindow();
			enterPopupSequence();
			PopupResources pr = popupResources();
			PopupContext2 pc = new PopupContext2();
			pc.stylesheet = stylesheet2 != null ? stylesheet2 : new Stylesheet2();
			pc.screenWidth = Screen.width;
			pc.screenHeight = Screen.height;
			pc.orientation = Screen.width > Screen.height ? WindowOrientation.WindowLandscape : WindowOrientation.WindowPortrait;
			pc.availablePopupWidth = pc.orientation == WindowOrientation.WindowLandscape ? PopupContext.landscapeWidth : PopupContext.portraitWidth;

			GameObject go = new GameObject("BratazoPopup", typeof(AudioSource));
			go.transform.SetParent(transform);
			try {
				if ("2".Equals(msg.version)) {
					BratazoWindow2 w = go.AddComponent<BratazoWindow2>();
					if (stylesheet != null) {
						w.setStylesheet(stylesheet);
					}
					BratazoWindow2.instance = w;
					currentPopup = w;
				} else {
					BratazoWindow w = go.AddComponent<BratazoWindow>();
					if (stylesheet != null) {
						w.setStylesheet(stylesheet);
					}
					BratazoWindow.instance = w;
					currentPopup = w;
				}
				currentPopup.BuildMessage(pc, pr, background, msg, cb);
				fitToScreen(currentPopup.finalSize());
			} catch (Exception e) {
				Logger.debug("BratazoPopupManager.ShowMessage: cannot build the window: " + e, Logger.Priority.INFO);
				destroyWindow();
				if (cb != null) {
					cb(new Dictionary<string, object> { {"action", "closePopup"} });
				}
			}
		}

		private void fitToScreen(Vector2 size)
		{
			if (size.x <= 0f || size.y <= 0f || Screen.width <= 0 || Screen.height <= 0) {
				return;
			}
			float scale = Mathf.Min(1f, Mathf.Min(Screen.width * 0.95f / size.x, Screen.height * 0.95f / size.y));
			Transform t = background.transform;
			for (int i = 0; i < t.childCount; ++i) {
				t.GetChild(i).localScale = new Vector3(scale, scale, 1f);
			}
		}
	}
}
