/*
 * Maps a fixed set of Android permission kinds to their manifest permission strings and requests
 * them at run time through AndroidPermissionsManager. OnPermissionRequired calls CheckPermission
 * first. Only when the permission is missing does it translate the enum and forward to
 * OnRequestPermission; otherwise the granted callback runs at once. Off Android every check
 * reports true, so callers get granted synchronously and no request is made.
 */
using UnityEngine;
using FullInspector;

public class AndroidPermissionsHandler : BaseBehavior
{
    /// <summary>
    /// GetPermissionFromEnum translates each member to its string constant, so a new member needs a
    /// matching constant and switch case.
    /// </summary>
    public enum AndroidPermissionType
    {
        INTERNET_PERMISSION,
        WAKE_LOCK_PERMISSION,
        NETWORK_STATE_PERMISSION,
        WIFI_STATE_PERMISSION,
        READ_STORAGE_PERMISSION,
        WRITE_STORAGE_PERMISSION,
        ACCOUNTS_PERMISSION
    }

    private const string INTERNET_PERMISSION= "android.permission.INTERNET";
    private const string WAKE_LOCK_PERMISSION = "android.permission.WAKE_LOCK";
    private const string NETWORK_STATE_PERMISSION = "android.permission.ACCESS_NETWORK_STATE";
    private const string WIFI_STATE_PERMISSION = "android.permission.ACCESS_WIFI_STATE";
    private const string READ_STORAGE_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";
    private const string WRITE_STORAGE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";
    private const string ACCOUNTS_PERMISSION = "android.permission.GET_ACCOUNTS";

    /// <summary>
    /// Both callbacks are optional. When the permission is already held, only granted can fire and
    /// denied is never called.
    /// </summary>
    public void OnPermissionRequired(AndroidPermissionType requiredPermission, System.Action granted = null, System.Action denied = null)
    {
        if (!CheckPermission(requiredPermission))
        {
            var permission = GetPermissionFromEnum(requiredPermission);
            OnRequestPermission(permission, granted, denied);
        }
        else if (granted != null)
        {
            granted();
        }
    }

    public bool CheckPermission(AndroidPermissionType requiredPermission)
    {

        // Any non-Android platform, the editor included, counts as granted.
        if (Application.platform != RuntimePlatform.Android) return true;
        var permission = GetPermissionFromEnum(requiredPermission);
        return AndroidPermissionsManager.IsPermissionGranted(permission);
    }

    public void OnRequestPermission(string requiredPermission, System.Action granted = null, System.Action denied = null)
    {
        // The manager takes an array, so the single permission is wrapped. The callbacks ignore
        // the permission name they receive and just invoke the caller's actions.
        string[] permissions = { requiredPermission };
        var callbacks = new AndroidPermissionCallback(
            grantedPermission => { if (granted != null) granted(); },
            deniedPermission => { if (denied != null) denied(); }
        );
        AndroidPermissionsManager.RequestPermission(permissions, callbacks);
    }

    private string GetPermissionFromEnum(AndroidPermissionType requiredPermission)
    {
        switch (requiredPermission)
        {
            case AndroidPermissionType.INTERNET_PERMISSION:
                return INTERNET_PERMISSION;
            case AndroidPermissionType.WAKE_LOCK_PERMISSION:
                return WAKE_LOCK_PERMISSION;
            case AndroidPermissionType.NETWORK_STATE_PERMISSION:
                return NETWORK_STATE_PERMISSION;
            case AndroidPermissionType.WIFI_STATE_PERMISSION:
                return WIFI_STATE_PERMISSION;
            case AndroidPermissionType.READ_STORAGE_PERMISSION:
                return READ_STORAGE_PERMISSION;
            case AndroidPermissionType.WRITE_STORAGE_PERMISSION:
                return WRITE_STORAGE_PERMISSION;
            case AndroidPermissionType.ACCOUNTS_PERMISSION:
                return ACCOUNTS_PERMISSION;
            default:
                // Reached only for values outside the declared enum, such as a cast integer.
                return null;
        }
    }
}
