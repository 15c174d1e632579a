namespace SeldeVik
{
	/// <summary>
	/// What a popup window is built for: the width it may take (portraitWidth or landscapeWidth,
	/// by the screen's shape; a message may force the portrait width), the orientation and the
	/// screen size.
	/// </summary>
	public class PopupContext
	{
		public static float portraitWidth = 500f;
		public static float landscapeWidth = 700f;

		public float availablePopupWidth = portraitWidth;
		public WindowOrientation orientation = WindowOrientation.WindowPortrait;
		public float screenWidth;
		public float screenHeight;

		public PopupContext()
		{
		}
	}
}
