/*
 * Shows either the VIP or the non-VIP object based on the player profile, and switches to non-VIP
 * on the frame when remaining VIP time reaches zero. During FTUE the bar deactivates itself.
 */
using UnityEngine;

public class VIPBar : MonoBehaviour
{
	[SerializeField]
	private GameObject m_notVIP;
	[SerializeField]
	private GameObject m_VIP;

	private bool	   m_isVIP;

	private void OnEnable()
	{
		SetupBar();
	}

	private void Update()
	{
		UpdateTimer();
	}
	
	public void SetupBar()
	{
        if (FtueStoreState.IsInFTUE())
        {
            gameObject.SetActive(false);
            return;
        }
        
        // Cached so UpdateTimer only reacts to the expiry of a VIP state this bar has shown.
        m_isVIP = PlayerProfile.Instance.IsVIP();
		m_notVIP.SetActive(!m_isVIP);
		m_VIP.SetActive   (m_isVIP);
	}

	private void UpdateTimer()
	{
		int time = PlayerProfile.Instance.RemainingVIPTime();
		// SetupBar re-reads IsVIP, so once that reads false this stops firing each frame.
		if(m_isVIP && time <= 0)
		{
			GachaManager.Instance.UpdateAvailable();
			SetupBar();
		}
	}
}
