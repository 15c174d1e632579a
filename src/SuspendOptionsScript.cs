/*
 * Keeps the spline camera's position across scene reloads in static fields: SetRestoreRequired
 * stores the flag and the camera's current fraction, and the next instance's Start puts the
 * fraction back if the flag is set.
 */
using UnityEngine;
using BRIBERO;

public class SuspendOptionsScript : MonoBehaviour
{
    static private  bool        m_restoreRequired;
    static private  float       m_splineCameraPosition;

    SwipeSplineCamera FindCamera()
    {
        return FindObjectOfType<SwipeSplineCamera>();
    }

    public void SetRestoreRequired(bool required)
    {
        m_restoreRequired                   = required;

        SwipeSplineCamera splineCamera      = FindCamera();

        if (splineCamera != null)
        {
            m_splineCameraPosition          = splineCamera.CurrentFraction;
        }
    }

    public static bool IsRestoreRequired()
    {
        return m_restoreRequired;
    }

    void Start()
    {
        if(m_restoreRequired)
        {
            SwipeSplineCamera splineCamera  = FindCamera();
            if (splineCamera != null)
            {
                splineCamera.CurrentFraction = m_splineCameraPosition;
            }
        }
    }

    /// <summary>
    /// After its first frame the flag is cleared and the object deactivates itself, so a restore
    /// happens at most once.
    /// </summary>
    void Update()
    {
        m_restoreRequired                   = false;
        gameObject.SetActive(false);
    }
}
