/*
 * On Start, keeps its GameObject active only when the current quality level index is below
 * m_enableQualityValue; with the default 2, levels 0 and 1 show it.
 */
using UnityEngine;

public class EnableObjectForLowQuality : MonoBehaviour
{

    public int m_enableQualityValue = 2;
	
	private void Start()
	{
        int nCurrentQuality = QualitySettings.GetQualityLevel();
        if (nCurrentQuality < m_enableQualityValue)
        {
            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }
}
