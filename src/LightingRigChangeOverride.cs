/*
 * While enabled, points the target LightingRigOverride at this component's rig, and restores the
 * rig it saved when disabled.
 */
using UnityEngine;

public class LightingRigChangeOverride : MonoBehaviour
{
    public LightingRigOverride m_targetOverride;
    public LightingRig m_lightingRig;

    private LightingRig m_previousOverride;

    void OnEnable()
    {
        if (m_targetOverride)
        {
            // The saved rig is only put back if the target still exists when disabled.
            m_previousOverride = m_targetOverride.m_lightingRig;
            m_targetOverride.m_lightingRig = m_lightingRig;
        }
        else
        {
            m_previousOverride = null;
        }
    }

    void OnDisable()
    {
        if (m_targetOverride)
        {
            m_targetOverride.m_lightingRig = m_previousOverride;
        }
    }
}
