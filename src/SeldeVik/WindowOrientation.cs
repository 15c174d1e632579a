namespace SeldeVik
{
	/// <summary>
	/// Layout a popup window is built for; the popup manager picks it from the screen's shape.
	/// </summary>
	public enum WindowOrientation
	{
		WindowPortrait,
		WindowLandscape
	}
}
