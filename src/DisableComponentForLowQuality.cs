/*
 * On enable, disables the assigned behaviour when the current quality level is below the
 * threshold; the default 2 affects levels 0 and 1.
 */
using UnityEngine;

public class DisableComponentForLowQuality : MonoBehaviour
{
	public Behaviour m_componentToDisable;
	public int m_disableQualityValue = 2;

	void OnEnable()
	{
		int quality = QualitySettings.GetQualityLevel();

		if (quality < m_disableQualityValue && m_componentToDisable)
			m_componentToDisable.enabled = false;
	}
}
