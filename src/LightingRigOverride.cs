/*
 * Runs the assigned rig for the frames this camera renders, then restores the current stacked
 * rig's shader globals afterwards.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class LightingRigOverride : MonoBehaviour
{
    [SerializeField]
    public LightingRig m_lightingRig;

    void OnPreRender()
    {
        if (m_lightingRig)
        {
            m_lightingRig.EnableThisFrame();
        }
    }

    void OnPostRender()
    {
        if (m_lightingRig)
        {
            LightingRig.ReapplyCurrent();
        }
    }
}
