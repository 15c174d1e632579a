/*
 * Keeps a panel active for a timed spell; once the time runs out, it stays open in
 * m_minStableTimer steps while the linked cash text is still counting.
 */
using UnityEngine;

public class CurrencyGemTargetPanel : MonoBehaviour {

	[SerializeField]
	public GameObject m_gemTarget;

	[SerializeField]
	public CashTextUpdater m_cashUpdater;

	private float m_timer;

	[SerializeField]
	public float m_timeToHoldOpen = 2.0f;
	
	[SerializeField]
	public float m_minStableTimer = 0.1f;

	public void OpenPanelDefaultTime()
	{
		OpenPanelSpecificTime(m_timeToHoldOpen);
	}

	public void CloseNow()
	{
		ClosePanel();
	}

	public void OpenPanelSpecificTime(float seconds)
	{
		// Only lengthens the hold: with 1.5 s remaining, a request for 1 s keeps 1.5 s.
		if(m_timer < seconds)
		{
			m_timer = seconds;
		}
		OpenPanel();
	}

	void Update()
	{
		if (m_timer > 0.0f)
		{
			m_timer -= Time.deltaTime;

			if(m_timer <= 0.0f)
			{
				if (m_cashUpdater != null && !m_cashUpdater.StableValue)
				{
					m_timer = m_minStableTimer;
				}
				else
				{
					ClosePanel();
				}
			}
		}
    }

	void OpenPanel()
	{
		gameObject.SetActive(true);
	}

	void ClosePanel()
	{
		m_timer = 0.0f;
		gameObject.SetActive(false);
	}
}
