/*
 * Builds a modal popup window out of Unity UI objects from a server message: a title, an optional
 * content block, text, images, lists, text inputs, a scrollable region and a row of action
 * buttons. BuildMessage appends every element as a child of one window image, in message order.
 * CascadeElements then walks those children twice, first to add up the window height and wrap an
 * over-tall span in a masked ScrollRect, then through PopulateCascade to place each child top to
 * bottom. Button and list-item callbacks pass action dictionaries back to the caller's callback.
 * Input values are collected into those dictionaries at click time from the shared Fields state.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Reflection;
using System.Collections.Generic;

namespace SeldeVik
{
	[RequireComponent (typeof(AudioSource))]
	public class BratazoWindow : BratazoPopup {
		AudioSource audio;
		/// <summary>
		/// Shared build state: the window root, the boundary marker images the layout passes look
		/// for, and the input and toggle records that button callbacks read back.
		/// </summary>
		private Fields m_fields = new Fields();

		[SerializeField]
		private WindowOrientation m_orient = WindowOrientation.WindowPortrait;
		public Sprite[] m_causeCategories;

		// STYLESHEET
		private int listItemHeight = 75;
		/// <summary>
		/// Tallest span, in pixels, that a BeginScroll/EndScroll region may take before
		/// CascadeElements turns it into a masked scroll view of exactly this height.
		/// </summary>
		private int listHeight = 300;
		private int headerFontSize = 30;
		private int headerFontPaddingTop = 5;
		private int headerFontPaddingBottom = 10;
		private int subheaderFontSize = 25;
		private int textFontSize = 18;
		private int buttonFontSize = 20;
		/// <summary>
		/// Row height for image strips; CascadeImages also divides by it to work out how many image
		/// widths fit side by side.
		/// </summary>
		private int imageHeight = 120;
		private int buttonHeight = 48;
		/// <summary>
		/// Horizontal insets: windowPaddingX is taken off each side for the content background, and
		/// windowContentPaddingX is taken off again for the elements inside it; see the width
		/// properties at the end of the class.
		/// </summary>
		private int windowContentPaddingX = 20;
		private int windowPaddingX = 60;
		/// <summary>
		/// Half of the top-plus-bottom padding; CascadeElements starts its height sum from twice
		/// this value.
		/// </summary>
		private int windowPaddingY = 30;
		private int elementPadding = 10;
		private int contentHeader = 10;
		private int contentFooter = 10;
		private int windowPortraitWidth = 500;
		private int windowLandscapeWidth = 700;
		/// <summary>
		/// Distance of the close button's centre in from the window's top-right corner, in
		/// window-local units.
		/// </summary>
		private int closeButtonOffsetX = 76;
		private int closeButtonOffsetY = 32;
		private float modalBackgroundAlpha = 0.5f;
		private float buttonVolume = 0.7f;
		private DeviceOrientation curOrient = DeviceOrientation.Portrait;
		private float finalWidth;
		private float finalHeight;

		public BratazoWindow() {
			Logger.debug("BRATAZOWINDOW");
		}

		public GameObject Window { get { return m_fields.window ? m_fields.window.gameObject : null; } }
		/// <summary>
		/// forcePortrait only applies once a window has been built; before that, the serialized
		/// m_orient is returned.
		/// </summary>
		public WindowOrientation Orient { get { return (m_fields != null && m_fields.window != null) ? (m_fields.forcePortrait ? WindowOrientation.WindowPortrait : m_orient) : m_orient; } }
		public static BratazoWindow instance;

		private PopupResources popupResources;
		private PopupContext popupContext;
		
		private List<Cause> causes;
		private List<Game> games;
		private List<User> friends;
		private List<NewsItem> news;

		private BratazoMessage __msg = null;

		private System.Func<Dictionary<string, object>, object> __cb = null;
		
		/// <summary>
		/// Assigns private instance fields of this class by name through reflection, so any key
		/// matching a private field name, not only the stylesheet values, is written. Values for
		/// int fields must arrive boxed as long and values for float fields as double, because the
		/// unboxing casts below throw InvalidCastException on any other boxed type. Values for
		/// other fields are assigned as they are. Unknown keys are only logged.
		/// </summary>
		public void setStylesheet(Dictionary<string, object> stylesheet) {
			foreach(string key in stylesheet.Keys) {
				FieldInfo t = GetType().GetField(key, BindingFlags.NonPublic | BindingFlags.Instance);
				if (t != null) {
					Logger.debug("KarmaWindow.setStylesheet: " + key + " = " + stylesheet[key]);
					System.Type type = t.FieldType;
					if (type.Equals(typeof(int)))
						t.SetValue(this, (int)((long)stylesheet[key]));
					else if (type.Equals(typeof(float)))
						t.SetValue(this, (float)((double)stylesheet[key]));
					else
						t.SetValue(this, (stylesheet[key]));
				} else {
					Logger.debug("KarmaWindow.setStylesheet: Field not found: " + key);
				}
			}
		}
			
		public virtual void Awake () {
			Logger.debug("KarmaWindow.Awake " + GetInstanceID());
			audio = GetComponent<AudioSource> ();
		}
		
		/// <summary>
		/// Gives the canvas a GraphicRaycaster so its buttons receive clicks. It adds standalone
		/// and touch input modules only when the scene has none, so repeated windows don't stack
		/// modules.
		/// </summary>
		private void init () {
			Logger.debug("BratazoWindow.init");
			gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
			audio = GetComponent<AudioSource> ();
			if (FindObjectOfType<UnityEngine.EventSystems.StandaloneInputModule> () == null){
				gameObject.AddComponent<UnityEngine.EventSystems.StandaloneInputModule> ();
			}
			if (FindObjectOfType<UnityEngine.EventSystems.TouchInputModule> () == null){
				gameObject.AddComponent<UnityEngine.EventSystems.TouchInputModule> ();
			}
		}
		
		void Update () {
			
		}

		/// <summary>
		/// Destroys the window image's GameObject and with it every element built under it; the
		/// background image passed in as parent is left in place.
		/// </summary>
		public void Cleanup() {
			if (m_fields.window) {
				UnityEngine.Object.Destroy(m_fields.window.gameObject);
			}
		}
		
		// Override to build message from server
		public override void BuildMessage(PopupContext pc, PopupResources pr, Image parent, Dictionary<string, object> msg, System.Func<Dictionary<string, object>,object> cb) {
			// Handle message data
			BratazoMessage km = (BratazoMessage)Deserializer.instantiateFromData(typeof(BratazoMessage), msg);
			// The dictionary form is deserialized into a BratazoMessage first, so both overloads
			// build the same way.
			BuildMessage(pc, pr, parent, km, cb);
		}
		
		/// <summary>
		/// Each Cascade call adds its objects as the next child of the window, so the order of
		/// calls here is the top-to-bottom order on screen. CascadeElements must run last, because
		/// it measures and positions whatever children exist at that point. The content, scroll and
		/// marker images are zero-height siblings whose positions in the child list bound the
		/// regions that the layout passes treat specially.
		/// </summary>
		public override void BuildMessage(PopupContext pc, PopupResources pr, Image parent, BratazoMessage km, System.Func<Dictionary<string, object>,object> cb) {
			// Store available data
			m_fields.background = parent;
			popupResources = pr;
			popupContext = pc;
			
			// Create the window
			m_fields.window = AddImage ("Window", popupResources.m_windowBackground, m_fields.background.transform);
			m_fields.window.rectTransform.anchoredPosition = Vector2.zero;
			m_fields.window.type = Image.Type.Sliced;
			
			Logger.debug("SHOW MESSAGE " + km.title);
			
			m_fields.forcePortrait = km.forcePortraitMode;
			// Narrowing availablePopupWidth changes WindowWidth and every width derived from it
			// for the rest of this build.
			if (km.forcePortraitMode) {
				// Force window width to portrait width
				popupContext.availablePopupWidth = PopupContext.portraitWidth;
			}
			
			// Add the standard title bar
			CascadeText (km.title, 30, null);
			// An empty text with a font size of headerFontPaddingBottom acts as a spacer below the
			// title.
			CascadeText (string.Empty, headerFontPaddingBottom, null);
			
			bool hasContent = false;
			m_fields.contentMarker = null;
			if (km.content != null)
			{
				foreach (DocElement element in km.content) {
					// The content background is inserted lazily, just before the first element, so
					// a message without content has no content block and no content marker.
					if (!hasContent) {
						StartCascadeContent ();
						hasContent = true;
					}
					if (element is TextElement) {
						TextElement textElement = (TextElement)element;
						CascadeText (textElement.text, textElement.fontSize, textElement.alignment);
					} else if (element is ImageList) {
						Logger.debug("GOT IMAGE");
						ImageList imageList = (ImageList)element;
						List<BratazoImage> images = new List<BratazoImage>();
						if (imageList.imageElements != null) {
							foreach (ImageElement imageElement in imageList.imageElements) {
								// A missing width or height becomes 0; a non-numeric string makes
								// int.Parse throw.
								int width = (imageElement.width == null ? 0 : int.Parse(imageElement.width));
								int height = (imageElement.height == null ? 0 : int.Parse(imageElement.height));
								BratazoImage image = new BratazoImage ();
								image.name = imageElement.url;
								image.width = width;
								image.height = height;
								images.Add(image);
							}
							CascadeImages (images.ToArray ());
						}
					} else if (element is BeginScroll) {
						StartCascadeScroll ();
					} else if (element is EndScroll) {
						FinishCascadeScroll ();
					} else if (element is ItemList) {
						List<BratazoListElement> elements = new List<BratazoListElement>();
						
						// Add item list items from server
						ItemList itemList = (ItemList)element;
						
						// The causes, games and news lists are fields of this class and must be
						// non-null when a list names them, because iterating a null list throws
						// NullReferenceException.
						if (itemList.populateFrom == "causes") {
							foreach (Cause cause in causes) {
								// The id is copied into a per-iteration local so each item's
								// delegate sends its own id and not the last one in the loop.
								string causeId = cause.causeId;
								elements.Add (new BratazoListElement {
									title = cause.name,
									image = cause.image,
									cb = delegate {
										if (itemList.action != null) {
											if (itemList.action.ContainsKey("evt")) {
												Dictionary <string, object> evt = (Dictionary<string, object>)itemList.action["evt"];
												// The evt dictionary is shared by every item of this
												// list; each click writes its own id into it just
												// before calling the callback.
												evt["id"] = causeId;
											}
											cb(itemList.action);
											if (itemList.action.ContainsKey("evt"))
												itemList.action["id"] = null;
										}
									}
								});
							}
						} else if (itemList.populateFrom == "games") {
							foreach (Game game in games) {
								string gameId = game.gameId;
								elements.Add (new BratazoListElement {
									title = game.name,
									image = game.image,
									cb = delegate {
										if (itemList.action != null) {
											if (itemList.action.ContainsKey("evt")) {
												Dictionary <string, object> evt = (Dictionary<string, object>)itemList.action["evt"];
												evt["id"] = gameId;
											}
											cb(itemList.action);
											if (itemList.action.ContainsKey("evt"))
												itemList.action["id"] = null;
										}
									}
								});
							}
						} else if (itemList.populateFrom == "newsfeed") {
							foreach (NewsItem newsItem in news) {
								string itemId = newsItem.itemId;
								elements.Add (new BratazoListElement {
									title = newsItem.title,
									image = (newsItem.image == null ? null : newsItem.image.url),
									subtitle = string.Empty,
									cb = delegate {
										if (itemList.action != null) {
											if (itemList.action.ContainsKey("evt")) {
												Dictionary <string, object> evt = (Dictionary<string, object>)itemList.action["evt"];
												evt["id"] = itemId;
											}
											cb(itemList.action);
											if (itemList.action.ContainsKey("evt"))
												itemList.action["id"] = null;
										}
									}
								});
							}
						} else {
							if (itemList.items != null) {
								foreach (ListItem li in itemList.items) {
									// The title and action are copied to locals so each delegate
									// keeps its own item's values.
									string label = li.title;
									Dictionary<string, object> act = li.action;
									elements.Add (new BratazoListElement {
										title = li.title,
										image = li.image,
										subtitle = li.subtitle,
										cb = delegate {
											Logger.debug("Clicked on " + label);
											if (act != null) {
												cb(act);
											}
										}
									});
								}
							}
						}
						
						CascadeList (elements.ToArray ());
					} else if (element is InputElement) {
						InputElement input = (InputElement)element;
						BratazoTextInput textInput = new BratazoTextInput();
						textInput.id = input.id; textInput.placeholder = input.placeholder; textInput.description = input.description;
						textInput.value = input.value; textInput.secure = input.secure; textInput.contentType = input.contentType;
						textInput.validation = InputField.CharacterValidation.None;
						CascadeTextInput(textInput);
					} 
				}
			}
			
			BratazoButton closeButton = null;
			
			// The content marker closes the content block after the last element. Both layout
			// passes rely on it to size the content background.
			if (hasContent) {
				FinishCascadeContent();
			}
			
			List<BratazoButton> buttons = new List<BratazoButton>();
			
			// km.actions must be non-null. Each button's delegate captures its own action
			// dictionary a and writes into it on each click.
			foreach(Dictionary<string, object> action in km.actions) {
				Dictionary<string, object> a = action;
				BratazoButton button = new BratazoButton();
				button.label = (string)a["label"];
				button.cb = delegate {
					// Playing the click needs audio, which Awake sets from the required
					// AudioSource.
					if(!BratazoEngine.instance.isMuted) audio.PlayOneShot (popupResources.buttonClick, buttonVolume);
					Logger.debug("BUTTON PRESSED " + a["label"] + " " + a["action"] + " cb " + cb);
					// Update any input fields
					Dictionary <string, object> evt = new Dictionary<string, object>();
					// Each registered input's current text is written into the action dictionary
					// under the input's id. Later clicks overwrite earlier values, so the callback
					// sees the form as it stands at the moment of the click.
					foreach (BratazoTextInput input in m_fields.inputFields) {
						string id = input.id;
						string value = input.inputField.text;
						Logger.debug("Form parameter: " + id + " " + (input.secure ? "***" : value));
						a[id] = value;
					}
					evt["type"] = "buttonClicked";
					evt["action"] = a["action"];
					if (cb != null)
						cb(a);
				};
				// An action labelled "$closeButton" is left out of the button row and becomes the
				// callback of the corner close icon instead.
				if (button.label == "$closeButton") {
					closeButton = button;
				} else {
					buttons.Add(button);
				}
			}
			CascadeButtons (buttons);
			CascadeElements (closeButton == null ? null : closeButton.cb);
		}
		
		/// <summary>
		/// Cross-fades every Graphic under the object to white RGB while keeping each one's current
		/// alpha, over animationTime seconds, with the time scale applied.
		/// </summary>
		private void CrossFadeAlpha (GameObject gameObject, float target, float animationTime) {
			Logger.debug("Crossfading");
			foreach (Graphic aGraphic in gameObject.GetComponentsInChildren<Graphic>()){
				//Set the target to be original one for target color
				Color tarColor = new Color (1.0f, 1.0f, 1.0f, aGraphic.color.a);
				//CrossFade the img color
				aGraphic.CrossFadeColor(tarColor, animationTime, false, true);
			}
		}
		
		/// <summary>
		/// First pass: sums the heights of the window's children, the way PopulateCascade will
		/// stack them, and records where the scroll span begins and ends. If that span is taller
		/// than listHeight, its children are moved into a masked ScrollRect of height listHeight.
		/// The window is then sized and laid out, a scrollbar is attached when a ScrollRect exists,
		/// and the close button is placed.
		/// </summary>
		private void CascadeElements(UnityEngine.Events.UnityAction closeButton) {

			// Starts with top and bottom padding and takes back one elementPadding, since each
			// child adds its height plus one padding. With the defaults this is 2*30 - 10 = 50.
			float contentHeight = 2 * windowPaddingY - elementPadding;
			float backgroundStart = 0f, backgroundEnd = 0f;
			
			// Calculate final window size after all elements are added
			foreach (RectTransform rect in m_fields.window.rectTransform) {
				// The scroll and scroll-marker images only record positions in the running sum;
				// they add no height themselves.
				if (m_fields.scroll && rect == m_fields.scroll.rectTransform) {
					// Store background start
					backgroundStart = contentHeight;
					continue;
				} else if (m_fields.scrollMarker && rect == m_fields.scrollMarker.rectTransform) {
					// Store window marker
					backgroundEnd = contentHeight;
					continue;
				} else if (m_fields.content && rect == m_fields.content.rectTransform) {
					contentHeight += contentHeader;
				}
				else if (m_fields.contentMarker && rect == m_fields.contentMarker.rectTransform) {
					contentHeight += contentFooter;
				}
				// Add the listed height of the rect to the window height;
				float itemHeight = rect.GetComponent<Text>() ? LayoutUtility.GetPreferredHeight(rect) : rect.rect.height;
				contentHeight += itemHeight + elementPadding;
			}
			// backgroundEnd stays 0 unless a scroll marker was found, so without an EndScroll this
			// branch needs a span of more than listHeight counted from the top.
			if (backgroundEnd - backgroundStart > (float)listHeight) {
				// Scroll needed
				List<RectTransform> scrollContent = null;
				// Collects the siblings strictly between the scroll image and the scroll marker,
				// in order; these are the rows that will move into the scroll view.
				foreach (RectTransform rect in m_fields.window.rectTransform) {
					if (rect == m_fields.scroll.rectTransform) {
						// Start collecting
						scrollContent = new List<RectTransform>();
					} else if (rect == m_fields.scrollMarker.rectTransform) {
						// Stop collecting
						break;
					} else {
						if (scrollContent != null) {
							scrollContent.Add(rect);
						}
					}
				}
				if (scrollContent != null) {
					// Do scrolling
					float contentHeight2 = (backgroundEnd - backgroundStart);
					
					Image outerContent = AddImage ("Outer Content", null, m_fields.scroll.transform);
					// The red colour is not shown, because the Mask added below has
					// showMaskGraphic set to false.
					outerContent.color = Color.red;
					outerContent.gameObject.AddComponent<LayoutElement> ().preferredWidth = WindowContentWidth;
					
					LayoutGroup contentLayout = AddLayout<HorizontalLayoutGroup> (m_fields.scroll.gameObject);
					contentLayout.padding = new RectOffset (10, 10, 2, 2);
					Image innerContent = AddImage ("Inner Content", popupResources.m_transparentSprite, outerContent.transform);
					innerContent.color = Color.clear;
					
					// Shifts the inner content down so its top edge lines up with the top of the
					// listHeight viewport. For example, with a span of 500 the shift is
					// -0.5*(500-300) - 10 = -110.
					innerContent.rectTransform.position += new Vector3 (0f, -0.5f * (contentHeight2 - listHeight) - elementPadding, 0f);
					innerContent.rectTransform.sizeDelta = new Vector2(WindowContentWidth, contentHeight2 + elementPadding);
					
					outerContent.gameObject.AddComponent<Mask> ();
					outerContent.gameObject.GetComponent<Mask> ().showMaskGraphic = false;
					
					m_fields.scroll.rectTransform.sizeDelta = new Vector2 (WindowContentWrapperWidth, listHeight);
					
					ScrollRect scrollRect = outerContent.gameObject.AddComponent<ScrollRect> ();
					scrollRect.horizontal = false;
					scrollRect.content = innerContent.rectTransform;
					
					// Shift content to mask
					foreach (RectTransform contentItem in scrollContent) {
						// Reparenting moves the rows out of the window's child list, so the second
						// layout pass over the window no longer sees them.
						contentItem.SetParent (innerContent.rectTransform);
					}
					// Lays out the moved rows inside the inner content with no top padding, using
					// the span height measured in the first pass.
					PopulateCascade(innerContent.rectTransform, 0f, contentHeight2);
					
					// Swaps the full span for the viewport height plus one padding. With a span of
					// 500: contentHeight += 300 - 500 + 10 = -190.
					contentHeight += listHeight - contentHeight2 + elementPadding;
				}
			}
			
			m_fields.window.rectTransform.sizeDelta = new Vector2 (WindowWidth, contentHeight);
			m_fields.window.rectTransform.localScale = new Vector3 (1f, 1f, 1.0f);
			PopulateCascade (m_fields.window.rectTransform, windowPaddingY, contentHeight);
			if (m_fields.scroll && m_fields.scroll.gameObject.GetComponentInChildren<ScrollRect> ()) {
				Image scrollbarHolder = AddImage ("Scrollbar Holder", popupResources.m_solidWhiteSprite, m_fields.window.transform);
				scrollbarHolder.color = Color.gray;
				// Places a 10-unit-wide track centred 5 units in from the scroll area's right
				// edge, so the track's right edge meets that edge and it spans the same height.
				scrollbarHolder.transform.position = m_fields.scroll.transform.position + new Vector3 (m_fields.scroll.rectTransform.sizeDelta.x * 0.5f - 5, 0, 0);
				scrollbarHolder.rectTransform.sizeDelta = new Vector2 (10, m_fields.scroll.rectTransform.sizeDelta.y);
				
				Image thumb = AddImage ("Thumb", popupResources.m_solidWhiteSprite, scrollbarHolder.transform);
				thumb.transform.position = scrollbarHolder.transform.position;
				thumb.color = new Color (0.75f, 0.75f, 0.75f);
				// The handle starts at zero size; once assigned as handleRect, the Scrollbar
				// drives its anchors.
				thumb.rectTransform.sizeDelta = Vector2.zero;
				
				Scrollbar scrollbar = scrollbarHolder.gameObject.AddComponent<Scrollbar> ();
				scrollbar.targetGraphic = thumb;
				scrollbar.handleRect = thumb.rectTransform;
				scrollbar.direction = Scrollbar.Direction.BottomToTop;
				m_fields.scroll.GetComponentInChildren<ScrollRect> ().verticalScrollbar = scrollbar;
			}
			
			// finalSize reports these values, so it returns zero until a message has been built.
			finalWidth = WindowWidth;
			finalHeight = contentHeight;
			float orthographicHeight = Screen.width <= Screen.height ? Screen.height : Screen.width;
			float orthographicWidth = Screen.width >= Screen.height ? Screen.height : Screen.width;
			if (closeButton != null) {
				// Local position relative to the window centre. For a 500 x 400 window this is
				// (250-76, 200-32) = (174, 168), near the top-right corner.
				AddCloseButton ("CloseButton", m_fields.window.transform, new Vector2 (WindowWidth * 0.5f - closeButtonOffsetX, contentHeight * 0.5f - closeButtonOffsetY), closeButton);
			}
		}
		
		/// <summary>
		/// Holds the references the build and layout steps share. content/contentMarker and
		/// scroll/scrollMarker are pairs of sibling images; the layout passes find them by
		/// reference to bound the content background and the scroll span.
		/// </summary>
		private class Fields {
			public Image background;
			public Image window;
			public Image content;
			public Image contentMarker;
			public Image scroll;
			public Image scrollMarker;
			
			public bool forcePortrait;
			
			public List<BratazoTextInput> inputFields = new List<BratazoTextInput>();
			public List<BratazoToggle> toggles = new List<BratazoToggle>();
		}
		
		class BratazoButton {
			public string label;
			public UnityEngine.Events.UnityAction cb;
		}
		class BratazoTextInput {
			public string id, value, description, placeholder;
			public InputField.CharacterValidation validation;
			public bool secure;
			public string contentType;
			public InputField inputField;
		}
		class BratazoToggle {
			public string id;
			public bool value;
			public string description;
			public Toggle toggle;
		}
		class BratazoImage {
			public string name;
			public int width, height;
		}
		
		struct BratazoLabeledImage {
			public string name;
			public string image;
		}
		
		struct BratazoListElement {
			public BratazoLabeledImage[] categories;
			public string image;
			public string title;
			public string subtitle;
			public UnityEngine.Events.UnityAction cb;
		}
		
		public override Vector2 finalSize() {
			return new Vector2(finalWidth, finalHeight);
		}
		
		/// <summary>
		/// Created with zero height; PopulateCascade later resizes and repositions it to cover
		/// everything up to the content marker.
		/// </summary>
		private void StartCascadeContent () {
			m_fields.content = AddImage ("Content", popupResources.m_contentBackground, m_fields.window.transform);
			m_fields.content.rectTransform.sizeDelta = new Vector2 (WindowContentWrapperWidth, 0f);
			m_fields.content.type = Image.Type.Sliced;
		}
		
		private void FinishCascadeContent() {
			m_fields.contentMarker = AddImage ("ContentMarker", null, m_fields.window.transform);
			m_fields.contentMarker.rectTransform.sizeDelta = new Vector2 (WindowContentWidth, 0f);
		}

		/// <summary>
		/// Starts at zero height. PopulateCascade skips it while it stays zero, which is the case
		/// when the span fits without scrolling.
		/// </summary>
		private void StartCascadeScroll() {
			m_fields.scroll = AddImage ("Scroll", popupResources.m_scrollBackground, m_fields.window.transform);
			m_fields.scroll.type = Image.Type.Sliced;
			m_fields.scroll.rectTransform.sizeDelta = new Vector2(WindowContentWrapperWidth, 0f);
		}
		
		private void FinishCascadeScroll() {
			m_fields.scrollMarker = AddImage ("ScrollMarker", null, m_fields.window.transform);
			m_fields.scrollMarker.rectTransform.sizeDelta = new Vector2 (WindowContentWidth, 0f);
		}
		
		/// <summary>
		/// Builds a row with a right-aligned label taking 30% of the content width and an input
		/// field taking 70%. The record is registered in inputFields so button callbacks can read
		/// the field's text. A "password" type masks input, "email" asks for an email keyboard, and
		/// any other non-null type leaves the field's default input type.
		/// </summary>
		private void CascadeTextInput(BratazoTextInput textInput) {
			Image textInputContainer = AddImage ("TextInput", null, m_fields.window.transform);
			AddLayout<HorizontalLayoutGroup> (textInputContainer.gameObject);
			textInputContainer.color = Color.clear;
			textInputContainer.rectTransform.sizeDelta = new Vector2(WindowContentWidth, buttonHeight);
			Text textInputDescription = AddText ("Label", textInput.description, textInputContainer.transform, textFontSize);
			// Elements placed inside an open content block get the content colour. Elements
			// outside it, or added after the marker, get the title colour.
			textInputDescription.color = (!m_fields.content || m_fields.contentMarker) ? popupResources.m_windowTitleColor : popupResources.m_windowContentColor;
			textInputDescription.alignment = TextAnchor.MiddleRight;
			textInputDescription.gameObject.AddComponent<LayoutElement> ().preferredWidth = WindowContentWidth * 0.3f;
			InputField inputField = AddInputField("Input", textInput.value, textInput.placeholder, textInputContainer.transform);
			inputField.characterValidation = textInput.validation;
			if (textInput.contentType != null) {
				if (textInput.contentType == "password") {
					inputField.inputType = InputField.InputType.Password;
					
				} else if (textInput.contentType == "email") {
					inputField.inputType = InputField.InputType.Standard;
					inputField.keyboardType = TouchScreenKeyboardType.EmailAddress;
				}
			} else {
				inputField.inputType = InputField.InputType.Standard;
			}
			inputField.gameObject.AddComponent<LayoutElement> ().preferredWidth = WindowContentWidth * 0.7f;
			
			textInput.inputField = inputField;
			m_fields.inputFields.Add(textInput);
		}
		
		/// <summary>
		/// Builds a row with a label taking half the width and a grid cell holding a square
		/// checkbox of buttonHeight. The toggle is registered in the toggles list.
		/// </summary>
		private void CascadeCheckbox(BratazoToggle toggle) {
			Image checkboxContainer = AddImage ("Toggle", null, m_fields.window.transform);
			AddLayout<HorizontalLayoutGroup> (checkboxContainer.gameObject);
			checkboxContainer.color = Color.clear;
			checkboxContainer.rectTransform.sizeDelta = new Vector2(WindowContentWidth, buttonHeight);
			Text textInputDescription = AddText ("Label", toggle.description, checkboxContainer.transform, textFontSize);
			textInputDescription.color = (!m_fields.content || m_fields.contentMarker) ? popupResources.m_windowTitleColor : popupResources.m_windowContentColor;
			textInputDescription.alignment = TextAnchor.MiddleRight;
			textInputDescription.gameObject.AddComponent<LayoutElement> ().preferredWidth = WindowContentWidth * 0.5f;
			GameObject layoutGO = new GameObject ("Layout");
			layoutGO.gameObject.AddComponent<LayoutElement> ().preferredWidth = WindowContentWidth * 0.5f;
			GridLayoutGroup layout = layoutGO.AddComponent<GridLayoutGroup> ();
			layout.cellSize = new Vector2 (buttonHeight, buttonHeight);
			layout.transform.SetParent (checkboxContainer.transform);
			Toggle checkBox = AddCheckbox("Checkbox", toggle.value, layout.transform);
			toggle.toggle = checkBox;
			m_fields.toggles.Add(toggle);
		}
		
		/// <summary>
		/// Adds full-content-width text whose height follows its preferred size. Alignment defaults
		/// to centred and is changed only for "left", "right" or "center"; other values keep the
		/// centred default.
		/// </summary>
		private void CascadeText(string text, int fontSize, string alignment) {
			Text cascadeText = AddText ("Text", text, m_fields.window.transform, fontSize);
			ContentSizeFitter fitter = cascadeText.gameObject.AddComponent<ContentSizeFitter> ();
			cascadeText.color = (!m_fields.content || m_fields.contentMarker) ? popupResources.m_windowTitleColor : popupResources.m_windowContentColor;
			fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			cascadeText.rectTransform.sizeDelta = new Vector2(WindowContentWidth, 0);
			cascadeText.alignment = TextAnchor.MiddleCenter;
			// Align?
			if (alignment != null) {
				switch (alignment) {
				case "left":	cascadeText.alignment = TextAnchor.MiddleLeft; break;
				case "right":	cascadeText.alignment = TextAnchor.MiddleRight; break;
				case "center":	cascadeText.alignment = TextAnchor.MiddleCenter; break;
				}
			}
		}

		private void CascadeImages(BratazoImage[] images) {
			// Counts how many square imageHeight slots fit in the content width, minus each
			// image's width/height ratio; a positive remainder means the images fit in one row.
			// With a content width of 340 and a height of 120 that gives 2.83, and two square
			// images leave 0.83, so they go side by side. A zero height gives an infinite or NaN
			// ratio, which makes the test false.
			float imageSpace = ((float)WindowContentWidth / (float)imageHeight);
			// Determine size of each image
			foreach (BratazoImage image in images) {
				imageSpace -= ((float)image.width / (float)image.height);

				Logger.debug ("IMAGE: " + image.name);
			}
			
			// Add images into a space
			GameObject collection = CascadeItemCollection (images.Length, imageHeight, IsLandscape || (imageSpace > 0));
			foreach (BratazoImage image in images) {
				// The placeholder sprite is shown until ImageLoader fetches the image from the URL
				// stored in the name.
				Image img = AddImage ("Image", popupResources.m_placeholderImage, collection.transform);
				img.rectTransform.sizeDelta = new Vector2 (imageHeight, imageHeight);
				img.preserveAspect = true;
				
				ImageLoader imageLoader = img.gameObject.AddComponent<ImageLoader>();
				imageLoader.uiImage = img;
				imageLoader.imageURL = image.name;
				imageLoader.square = false;
			}
		}
		
		private void CascadeButtons(List<BratazoButton> actions) {
			// Buttons go in one row in landscape and are stacked vertically otherwise.
			GameObject collection = CascadeItemCollection (actions.Count, buttonHeight, IsLandscape);
			// Draw buttons in grid alignment
			foreach (BratazoButton action in actions) {
				AddButton(action.label, action.label, action.cb, collection.transform);
			}
		}
		
		/// <summary>
		/// The collection is sized so that the layout passes reserve the right height. A horizontal
		/// row is one item tall. A vertical stack is count items plus the gaps between them, e.g. 3
		/// buttons: 48*3 + 10*2 = 164.
		/// </summary>
		private GameObject CascadeItemCollection(int count, float itemHeight, bool landscape) {
			GameObject collection = new GameObject ("Collection");
			if (landscape) {
				HorizontalLayoutGroup layout = AddLayout<HorizontalLayoutGroup> (collection);
				layout.transform.SetParent (m_fields.window.transform);
				(collection.transform as RectTransform).sizeDelta = new Vector2(WindowContentWidth, itemHeight);
			} else {
				VerticalLayoutGroup layout = AddLayout<VerticalLayoutGroup> (collection);
				layout.transform.SetParent (m_fields.window.transform);
				layout.spacing = elementPadding;
				(collection.transform as RectTransform).sizeDelta = new Vector2(WindowContentWidth, itemHeight * count + elementPadding * (count-1));
			}
			return collection;
		}
		
		private void CascadeList(BratazoListElement[] elements) {
			// The flag becomes true after the first item, so a 2-unit black separator is inserted
			// before every item except the first.
			bool first = false;
			foreach (BratazoListElement item in elements) {
				// Split
				if (first) {
					Image splitter = AddImage("Separator", popupResources.m_solidWhiteSprite, m_fields.window.transform);
					splitter.color = Color.black;
					splitter.rectTransform.sizeDelta = new Vector2(WindowContentWrapperWidth, 2f);
				}
				AddListItem(item, m_fields.window.transform);
				first = true;
			}
		}

		

		/// <summary>
		/// Stacks the parent's children top to bottom starting padding below the parent's top edge,
		/// and centres each one horizontally on the parent. A child of height h, with y already
		/// used above it, is centred at parent.y + (height-h)/2 - y. With height 400, h 30 and y 30
		/// the centre is 155 above the parent's centre, so its top sits 30 below the parent's top.
		/// Positions are set in world space.
		/// </summary>
		private void PopulateCascade(RectTransform parent, float padding, float height) {

			float contentHeight = padding;
			float backgroundStart = 0f;
			foreach (RectTransform rect in parent) {
				// A scroll image still at zero height means no scroll view was built; it is
				// skipped so its span's rows flow in normally.
				if (m_fields.scroll && rect == m_fields.scroll.rectTransform && m_fields.scroll.rectTransform.sizeDelta.y == 0) {
					continue;
				} else if (m_fields.scrollMarker && rect == m_fields.scrollMarker.rectTransform) {
					continue;
				} else if (m_fields.content && rect == m_fields.content.rectTransform) {
					// Store background start
					backgroundStart = contentHeight;
					contentHeight += contentHeader;
				}
				else if (m_fields.contentMarker && rect == m_fields.contentMarker.rectTransform) {
					// Sizes the content background to cover everything from its start down to this
					// marker, then centres it on that span in the same way as the items.
					m_fields.content.rectTransform.sizeDelta = new Vector2(WindowContentWrapperWidth, contentHeight - backgroundStart);
					m_fields.content.rectTransform.position = new Vector2(parent.position.x, parent.position.y + (height - (contentHeight - backgroundStart)) * 0.5f-backgroundStart);
					contentHeight += contentFooter + elementPadding;
					continue;
				}
				// Determine individual spaces
				float itemHeight = rect.GetComponent<Text>() ? LayoutUtility.GetPreferredHeight(rect) : rect.rect.height;
				rect.position = new Vector2(parent.position.x, parent.position.y + (height - itemHeight) * 0.5f - contentHeight);
				contentHeight += itemHeight + elementPadding;
			}
		}
		
		/// <summary>
		/// Builds one clickable list row: a framed icon on the left and a details column on the
		/// right with a title and an optional subtitle. ImageLoader fills the icon from the
		/// element's image URL, and the whole row is the button that fires the element's callback.
		/// </summary>
		private void AddListItem(BratazoListElement element, Transform parent) {
			Image listItem = AddImage ("Item", popupResources.m_solidWhiteSprite, parent);
			listItem.color = Color.clear;
			listItem.transform.SetParent (parent);
			listItem.rectTransform.sizeDelta = new Vector2 (WindowContentWidth, listItemHeight);
			AddLayout<HorizontalLayoutGroup> (listItem.gameObject);
			
			Image frame = AddImage ("Frame", popupResources.m_logoFrame, listItem.transform);
			frame.preserveAspect = true;
			frame.type = Image.Type.Simple;
			frame.gameObject.AddComponent<LayoutElement> ().preferredWidth = listItemHeight - elementPadding;
			frame.gameObject.GetComponent<LayoutElement> ().minHeight = listItemHeight - elementPadding;
			VerticalLayoutGroup frameLayout = frame.gameObject.AddComponent<VerticalLayoutGroup> ();
			frameLayout.padding = new RectOffset (6, 6, 6, 6);
			
			//Set image
			Image icon = AddImage ("Icon", popupResources.m_placeholderImage, frame.transform);
			icon.preserveAspect = true;
			icon.type = Image.Type.Simple;
			
			Image details = AddImage ("Details", popupResources.m_solidWhiteSprite, listItem.transform);
			details.transform.SetParent (listItem.transform);
			details.gameObject.AddComponent<LayoutElement> ().preferredWidth = WindowContentWidth - listItemHeight - elementPadding * 2;
			AddLayout<VerticalLayoutGroup> (details.gameObject).spacing = 5;
			
			Text title = AddText ("Name", element.title, details.transform, 20);
			title.color = popupResources.m_windowContentColor;
			title.alignment = TextAnchor.MiddleLeft;
			
			// shorten text if necessary
			float width = WindowContentWidth - listItemHeight - 70;
			int l = element.title != null?element.title.Length:0;
			float preferredWidth = LayoutUtility.GetPreferredWidth(title.rectTransform);
			// Drops one character at a time from the original title, trims trailing spaces and
			// appends "..." until the text fits. Titles whose width is 100 or less are never
			// shortened.
			while (preferredWidth > width && preferredWidth > 100) {
				title.text = element.title.Substring(0, --l);
				while(title.text.EndsWith(" ")) {
					title.text = title.text.Substring(0, title.text.Length-1);
				}
				// add ... at the end;
				title.text += "...";
				preferredWidth = LayoutUtility.GetPreferredWidth(title.rectTransform);
			}
			
			if (!string.IsNullOrEmpty(element.subtitle)) {
				// With a subtitle, the title moves to the bottom of its half and the subtitle to
				// the top of its half, so the two sit together around the middle of the row.
				title.alignment = TextAnchor.LowerLeft;
				Text subtitle = AddText ("Subtitle", element.subtitle, details.transform, 15);
				subtitle.color = popupResources.m_windowContentColor;
				subtitle.alignment = TextAnchor.UpperLeft;
			}
			
			ImageLoader imageLoader = listItem.gameObject.AddComponent<ImageLoader>();
			imageLoader.uiImage = icon;
			imageLoader.imageURL = element.image;
			
			Button button = listItem.gameObject.AddComponent<Button>();
			button.targetGraphic = listItem;
			button.onClick.AddListener(element.cb);
		}
		
		private Image AddImage (string name, Sprite sprite, Transform parent) {
			// Creates the GameObject with a CanvasRenderer before adding the Image. Passing a null
			// sprite, as the marker images do, still yields a valid Image.
			Image image = new GameObject (name, typeof(CanvasRenderer)).AddComponent<Image>();
			image.rectTransform.SetParent (parent);
			image.sprite = sprite;
			return image;
		}
		
		/// <summary>
		/// The off sprite is the Toggle's target graphic and the child "Toggled" image is its check
		/// graphic, which the Toggle shows only while it is on.
		/// </summary>
		private Toggle AddCheckbox (string name, bool state, Transform parent) {
			Image image = AddImage (name, popupResources.m_toggleOff, parent);
			image.type = Image.Type.Simple;
			image.preserveAspect = true;
			AddLayout<VerticalLayoutGroup> (image.gameObject);
			Image toggled = AddImage ("Toggled", popupResources.m_toggleOn, image.transform);
			toggled.type = Image.Type.Simple;
			toggled.preserveAspect = true;
			
			Toggle toggle = image.gameObject.AddComponent<Toggle>();
			toggle.targetGraphic = image;
			toggle.transition = Selectable.Transition.SpriteSwap;
			toggle.isOn = state;
			toggle.graphic = toggled;
			
			return toggle;
		}
		
		private Button AddCloseButton(string name, Transform parent, Vector2 position, UnityEngine.Events.UnityAction cb) {
			Image image = AddImage (name, popupResources.m_closeButtonNormal, parent);
			image.type = Image.Type.Sliced;
			Button button = image.gameObject.AddComponent<Button> ();
			button.spriteState = new SpriteState { pressedSprite = popupResources.m_closeButtonPressed };
			button.targetGraphic = image;
			button.onClick.AddListener (cb);
			button.transition = Selectable.Transition.SpriteSwap;
			image.rectTransform.localPosition = position;
			// Drawn at half scale; the position passed in is already in the window's local space.
			image.rectTransform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			return button;
		}
		
		private Button AddButton(string name, string label, UnityEngine.Events.UnityAction cb, Transform parent) {
			Image image = AddImage (name, popupResources.m_buttonNormal, parent);
			image.type = Image.Type.Sliced;
			Button button = image.gameObject.AddComponent<Button>();
			button.spriteState = new SpriteState {pressedSprite = popupResources.m_buttonPressed};
			button.targetGraphic = image;
			button.onClick.AddListener (cb);
			button.transition = Selectable.Transition.SpriteSwap;
			AddLayout<VerticalLayoutGroup> (image.gameObject);
			Text labelText = AddText ("Label", label, image.transform, buttonFontSize);
			labelText.color = popupResources.m_buttonLabelColor;
			return button;
		}
		
		private Text AddInputFieldText(string name, string label, Transform parent) {
			Text text = AddText(name, label, parent, buttonFontSize);
			text.alignment = TextAnchor.UpperLeft;
			text.supportRichText = false;
			text.color = popupResources.m_textFieldTextColor;
			return text;
		}
		
		private InputField AddInputField(string name, string value, string placeholder, Transform parent) {
			Image image = AddImage (name, popupResources.m_textFieldNormal, parent);
			InputField input = image.gameObject.AddComponent<InputField>();
			image.type = Image.Type.Sliced;
			input.spriteState = new SpriteState {pressedSprite = popupResources.m_textFieldFocused, highlightedSprite = popupResources.m_textFieldFocused};
			input.targetGraphic = image;
			input.transition = Selectable.Transition.SpriteSwap;
			
			HorizontalLayoutGroup t = AddLayout<HorizontalLayoutGroup> (image.gameObject);
			t.padding = new RectOffset(5,5,5,0);
			
			input.textComponent = AddInputFieldText("Label", value, image.transform);
			input.textComponent.alignment = TextAnchor.MiddleLeft;
			AddLayout<HorizontalLayoutGroup> (input.textComponent.gameObject);
			// The placeholder is a child of the text component, so it shares the text's layout
			// area.
			input.placeholder = AddInputFieldText("Placeholder", placeholder, input.textComponent.transform);
            input.placeholder.color = popupResources.m_textFieldPlaceholderColor;
			((Text)input.placeholder).alignment = TextAnchor.MiddleLeft;
			
			return input;
		}
		
		private Text AddText(string name, string label, Transform parent, int fontSize) {	
			Text text = new GameObject (name).AddComponent<Text>();
			text.text = label;
			text.font = popupResources.m_font;
			text.fontSize = fontSize;
			text.alignment = TextAnchor.MiddleCenter;
			text.rectTransform.SetParent (parent);
			return text;
		}
		
		private float WindowWidth { get { return popupContext.availablePopupWidth; } }
		/// <summary>
		/// Content width inside both paddings; with a 500-wide window: 500 - (60+20)*2 = 340.
		/// </summary>
		private float WindowContentWidth { get { return WindowWidth - (windowPaddingX + windowContentPaddingX) * 2; } }
		/// <summary>
		/// Width of the content and scroll backgrounds; with a 500-wide window: 500 - 60*2 = 380.
		/// </summary>
		private float WindowContentWrapperWidth { get { return WindowWidth - windowPaddingX *2; } }
		private bool IsLandscape {
			get {
				// Reads the device screen orientation, not the window's Orient setting.
				return Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight;
			}
		}
	}
}
