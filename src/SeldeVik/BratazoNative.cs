using System.Globalization;

namespace SeldeVik
{
	/// <summary>
	/// Bridge to the device's native side. Off device there is no native side, so the answers come
	/// from the .NET runtime.
	/// </summary>
	public static class BratazoNative
	{
		/// <summary>
		/// The user's preferred language as a culture name such as "en-US"; "en" when the runtime
		/// has no culture set.
		/// </summary>
		public static string getPreferredLanguage()
		{
			string name = CultureInfo.CurrentUICulture.Name;
			return string.IsNullOrEmpty(name) ? "en" : name;
		}
	}
}
