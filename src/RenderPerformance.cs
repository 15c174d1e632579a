/*
 * Singleton front end for Application.targetFrameRate, in which a one-way override flag locks out
 * normal changes.
 */
using UnityEngine;
using BRIBERO;

public class RenderPerformance : Singleton<RenderPerformance>
{
    public int TargetFrameRate
    {
        get
        {
            return Application.targetFrameRate;
        }
        set
        {
            // After any OverrideFrameRate assignment the flag never clears, so these sets are
            // ignored.
            if (!m_bFrameRateOverride)
            {
                Application.targetFrameRate = value;
            }
        }
    }
    private bool m_bFrameRateOverride;

    public int OverrideFrameRate
    {
        set
        {
            m_bFrameRateOverride = true;
            Application.targetFrameRate = value;
        }
    }
}
