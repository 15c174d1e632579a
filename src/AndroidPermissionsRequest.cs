/*
 * Drives the startup permission flow for a configured list of Android permissions, using the
 * sibling AndroidPermissionsHandler. Setup in Start must run before CheckPermissions or
 * RequestPermissions, because it fills the handler reference and the working lists.
 * CheckPermissions either tells the splash screen manager that permissions are settled or opens
 * the primary popup. RequestPermissions asks for every still-required permission and waits for all
 * answers. It then runs the same check and opens the denied popup on failure.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using AndroidPermissionType = AndroidPermissionsHandler.AndroidPermissionType;

[RequireComponent(typeof(AndroidPermissionsHandler))]
public class AndroidPermissionsRequest : MonoBehaviour
{

    public void RequestPermissions()
    {
        StartCoroutine(StartRequestPermissions());
    }

    private IEnumerator StartRequestPermissions()
    {
        yield return RequestRequiredPermissions();
        if(HasPermissions()) m_splashScreenManager.RegisterReason(SplashScreenManager.ReasonToWait.AndroidPermissions);
        else m_deniedPopup.OpenNativePopup();
    }

    private IEnumerator RequestRequiredPermissions()
    {
        // Cleared so counts left from an earlier round cannot end the wait below too early.
        m_acceptedPermissions.Clear();
        m_deniedPermissions.Clear();

        // The wait ends once every request has answered with one callback. Off Android the grants
        // arrive inside the loop itself, and an empty list ends the wait immediately.
        var requestCount = m_requiredPermissions.Count;
        foreach (var permission in m_requiredPermissions)
        {
            m_androidPermissionsHandler.OnPermissionRequired(permission, () => PermissionGranted(permission), () => PermissionDenied(permission));
        }

        while (m_acceptedPermissions.Count + m_deniedPermissions.Count != requestCount) yield return null;

        // delete accepted permissions from the list
        foreach (var permission in m_acceptedPermissions) m_requiredPermissions.Remove(permission);
    }

    public void CheckPermissions()
    {
        if (!HasPermissions()) m_primaryPopup.OpenNativePopup();
        else m_splashScreenManager.RegisterReason(SplashScreenManager.ReasonToWait.AndroidPermissions);
    }

    private bool HasPermissions()
    {
        bool permissionsGranted = true;
        foreach (var permission in m_requiredPermissions)
        {
            // CheckPermission is evaluated before the &&, so every permission is queried; an empty
            // list yields true.
            permissionsGranted = (m_androidPermissionsHandler.CheckPermission(permission)) && permissionsGranted;
        }
        return permissionsGranted;
    }

    private void PermissionGranted(AndroidPermissionType perm)
    {
        m_acceptedPermissions.Add(perm);
    }

    private void PermissionDenied(AndroidPermissionType perm)
    {
        m_deniedPermissions.Add(perm);
    }

    void Start()
    {
        Setup();
    }

    private void Setup()
    {
        m_androidPermissionsHandler = GetComponent<AndroidPermissionsHandler>();
        // This shares the serialized list rather than copying it, so removing accepted permissions
        // also shrinks m_permissions.
        m_requiredPermissions = m_permissions;
        m_acceptedPermissions = new List<AndroidPermissionType>();
        m_deniedPermissions = new List<AndroidPermissionType>();
    }

    [SerializeField]
    private SplashScreenManager m_splashScreenManager;

    [SerializeField]
    private NativePopup m_primaryPopup;
    [SerializeField]
    private NativePopup m_deniedPopup;

    [SerializeField]
    private AndroidPermissionsHandler m_androidPermissionsHandler;

    [SerializeField]
    private List<AndroidPermissionType> m_permissions;

    private List<AndroidPermissionType> m_requiredPermissions;
    private List<AndroidPermissionType> m_acceptedPermissions;
    private List<AndroidPermissionType> m_deniedPermissions;
}
