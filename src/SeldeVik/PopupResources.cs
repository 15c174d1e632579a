/*
 * Holds the assets the popup windows are drawn with, assigned on the component. Once fillMissing
 * has run, no sprite field is null. Each sprite is filled on its own, so sprites already set are
 * kept.
 */
using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// The sprites, font, colours and click sound the popup windows are drawn with, set on the
	/// SDK's object. fillMissing gives every sprite left unset a plain one, because the windows
	/// read sprite borders.
	/// </summary>
	public class PopupResources : MonoBehaviour
	{
		public Sprite m_windowBackground;
		public Sprite m_contentBackground;
		public Sprite m_scrollBackground;
		public Sprite m_buttonNormal;
		public Sprite m_buttonPressed;
		public Sprite m_closeButtonNormal;
		public Sprite m_closeButtonPressed;
		public Sprite m_textFieldNormal;
		public Sprite m_textFieldFocused;
		public Sprite m_toggleOn;
		public Sprite m_toggleOff;
		public Sprite m_logoFrame;
		public Sprite m_placeholderImage;
		public Sprite m_solidWhiteSprite;
		public Sprite m_transparentSprite;
		public Sprite m_waitingSpinner;

		public Font m_font;

		public Color m_windowTitleColor = Color.white;
		public Color m_windowContentColor = new Color(0.2f, 0.2f, 0.2f, 1f);
		public Color m_buttonLabelColor = Color.white;
		public Color m_textFieldTextColor = Color.black;
		public Color m_textFieldPlaceholderColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public Color m_modalBackgroundColor = new Color(0f, 0f, 0f, 0.5f);

		public AudioClip buttonClick;

		/// <summary>
		/// Returns s unchanged when it is set. Otherwise it wraps a new 4 by 4 texture in a sprite
		/// covering the whole texture, with its pivot in the centre. Each call makes its own
		/// texture, so the fallbacks share none.
		/// </summary>
		private static Sprite plain(Sprite s)
		{
			// Unity's overloaded equality makes a destroyed sprite compare equal to null, so it is
			// replaced too.
			if (s != null) {
				return s;
			}
			Texture2D t = new Texture2D(4, 4);
			return Sprite.Create(t, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
		}

		/// <summary>
		/// Calling it again changes nothing, because every field is then non-null.
		/// </summary>
		public void fillMissing()
		{
			m_windowBackground = plain(m_windowBackground);
			m_contentBackground = plain(m_contentBackground);
			m_scrollBackground = plain(m_scrollBackground);
			m_buttonNormal = plain(m_buttonNormal);
			m_buttonPressed = plain(m_buttonPressed);
			m_closeButtonNormal = plain(m_closeButtonNormal);
			m_closeButtonPressed = plain(m_closeButtonPressed);
			m_textFieldNormal = plain(m_textFieldNormal);
			m_textFieldFocused = plain(m_textFieldFocused);
			m_toggleOn = plain(m_toggleOn);
			m_toggleOff = plain(m_toggleOff);
			m_logoFrame = plain(m_logoFrame);
			m_placeholderImage = plain(m_placeholderImage);
			m_solidWhiteSprite = plain(m_solidWhiteSprite);
			m_transparentSprite = plain(m_transparentSprite);
			m_waitingSpinner = plain(m_waitingSpinner);
		}
	}
}
