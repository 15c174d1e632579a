/*
 * Static wrappers around native functions linked into the player under the __Internal library
 * name. Each wrapper forwards its arguments unchanged and returns the native result, so calls only
 * resolve where that native code is linked in.
 */
using System.Runtime.InteropServices;

public class IOSBridge
{
	[DllImport ("__Internal")] private static extern void _AddAlertBox(string title, string text);
	public static void AddAlertBox(string title, string text)
	{
		_AddAlertBox(title, text);
	}

	[DllImport ("__Internal")] private static extern void _GDPR_TermsBox(string title, string text, string button1, string button2, string gameObjectName);
	public static void GDPRTermsPopup(string title, string text, string button1, string button2, string gameObjectName)
	{
		_GDPR_TermsBox(title, text, button1, button2, gameObjectName);
	}

	[DllImport ("__Internal")] private static extern bool _GameCenterSetup();
	/// <summary>
	/// The bool returned by the native setup call is discarded here; use IsSetupComplete to query
	/// the state.
	/// </summary>
	public static void GameCenterSetup()
	{
		_GameCenterSetup();
	}

	[DllImport ("__Internal")] private static extern string  _GameCenterGetKey(string key);
	public static string GameCenterGetKey(string key)
	{
		return _GameCenterGetKey(key);
	}

	[DllImport ("__Internal")] private static extern bool _IsSetupComplete();
	public static bool IsSetupComplete()
	{
		return _IsSetupComplete();
	}

	[DllImport ("__Internal")] private static extern int _SecondsFromGMT();
	public static int SecondsFromGMT()
	{
		return _SecondsFromGMT(); 
	}

	[DllImport ("__Internal")] private static extern string _GetCountryCode();
	public static string GetCountryCode()
	{
		return _GetCountryCode(); 
	}
}
