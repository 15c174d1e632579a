// Stand-in for the Android device plugins (AndroidPermissionsManager, AndroidPermissionCallback, GooglePlayDownloader,
// LocalNotification). The platform here is not Android: calls do nothing and answer null/0/false; local
// notifications are recorded as scheduled until cancelled.
using System;
using System.Collections.Generic;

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
    public class Notification { public int Id; public long Delay; public string Title, Message; }

    /// <summary>The notifications scheduled and not cancelled, by id.</summary>
    public static readonly Dictionary<int, Notification> Scheduled = new Dictionary<int, Notification>();

    public static void SendNotification(int id, long delay, string title, string message) { Scheduled[id] = new Notification { Id = id, Delay = delay, Title = title, Message = message }; }
    public static void CancelNotification(int id) { Scheduled.Remove(id); }
    public static void CancelAllNotifications() { Scheduled.Clear(); }
}
