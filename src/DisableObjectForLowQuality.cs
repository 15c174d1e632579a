/*
 * Hides its GameObject at Start when Unity's quality level is below the threshold.
 */
using UnityEngine;

public class DisableObjectForLowQuality : MonoBehaviour
{
	public int m_disableQualityValue = 2;

	void Start ()
	{
		int quality = QualitySettings.GetQualityLevel ();
		if (quality < m_disableQualityValue) {
			gameObject.SetActive (false);
		}
	}
}
