/*
 * Switches stage lighting between a danger look and a safe look. The on and off methods set the
 * RedSpot and RedPoint animator bools on two lights and pass the matching low-quality ambient
 * colour to the lighting rig. The idle method fires idle triggers instead and leaves the ambient
 * as it is.
 */
using UnityEngine;

public class DangerZoneLights : MonoBehaviour
{
    [SerializeField]
    private Animator m_redSpot;
    [SerializeField]
    private Animator m_redPoint;
    [SerializeField]
    LightingRig m_lightingRig;
    [SerializeField]
    Color m_safeLowQualityAmbient;
    [SerializeField]
    Color m_dangerLowQualityAmbient;
    
    /// <summary>
    /// These parameter hashes are computed once for each instance; the animator controllers must
    /// define parameters with exactly these names for SetBool and SetTrigger to take effect.
    /// </summary>
    int m_redSpotHash = Animator.StringToHash("RedSpot");
    int m_redPointHash = Animator.StringToHash("RedPoint");

    int m_redSpotIdle = Animator.StringToHash("RedSpotIdle");
    int m_redPointIdle = Animator.StringToHash("RedPointIdle");

    private void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Turns on red spot and red point
    /// </summary>
    public void DangerZoneLightsOn()
    {
        m_redSpot.SetBool(m_redSpotHash, true);
        m_redPoint.SetBool(m_redPointHash, true);
        m_lightingRig.SetUnlitExtraCharacterAmbient(m_dangerLowQualityAmbient);
    }

    /// <summary>
    /// Turns off red spot and red point
    /// </summary>
    public void DangerZoneLightsOff()
    {
        m_redSpot.SetBool(m_redSpotHash, false);
        m_redPoint.SetBool(m_redPointHash, false);
        m_lightingRig.SetUnlitExtraCharacterAmbient(m_safeLowQualityAmbient);
    }

	public void DangerZoneLightsIdle()
	{
		m_redSpot.SetTrigger(m_redSpotIdle);
		m_redPoint.SetTrigger(m_redPointIdle);
	}
}
