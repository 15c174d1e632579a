// Stand-in for the Android device plugins (AndroidPermissionsManager, AndroidPermissionCallback, GooglePlayDownloader,
// LocalNotification). The platform here is not Android: calls do nothing and answer null/0/false.
using System;

public class AndroidPermissionCallback
{
    public AndroidPermissionCallback(Action<string> onGrantedCallback, Action<string> onDeniedCallback) { }
}

public static class AndroidPermissionsManager
{
    public static bool IsPermissionGranted(string permissionName) { return false; }

    /// <summary>No platform asks the user here, so neither callback is called.</summary>
    public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback) { }
}

public static class GooglePlayDownloader
{
    /// <summary>No external storage: null.</summary>
    public static string GetExpansionFilePath() { return null; }
    public static string GetMainOBBPath(string expansionFilePath) { return null; }
    public static string GetPatchOBBPath(string expansionFilePath) { return null; }
    public static int GetObbVersion() { return 0; }
    public static string GetObbPackage() { return null; }
    public static void FetchOBB() { }
}

public static class LocalNotification
{
    public static void SendNotification(int id, long delay, string title, string message) { }
    public static void CancelNotification(int id) { }
    public static void CancelAllNotifications() { }
}
