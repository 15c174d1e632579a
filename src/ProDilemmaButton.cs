using UnityEngine;

public class ProDilemmaButton : MonoBehaviour 
{
	[SerializeField] 
	private ProDilemmaManager m_proDilemmaManager;

	[SerializeField] 
	private GameObject m_bringToAttention;

	// Use this for initialization
	private void Awake () 
	{
		Animator anim = gameObject.GetComponentInChildren<Animator>();

		FtueStoreState.FTUEState superState = FtueStoreState.Instance.getSuperState();

		//quickly check if this has already been shown today
		if(PlayerPrefs.GetInt("LastProDilemmaDate", -1) == GameManager.GetCurrentTime().DayOfYear &&
			(FtueStoreState.IsInFTUE() == false || superState > FtueStoreState.FTUEState.ProDilemma) || // Show pro dilemma for players that skipped the FTUE in some manner
		   m_proDilemmaManager == null || superState < FtueStoreState.FTUEState.ProDilemma)
		{
			gameObject.SetActive(false);
		}
		else if (anim != null)
		{
			anim.SetTrigger("Notification");
			m_bringToAttention.SetActive(true);
		}
	}

	void OnEnable()
	{
		//quickly check if this has already been shown today
		if(!FtueStoreState.IsInFTUE())
		{
			if(PlayerPrefs.GetInt("LastProDilemmaDate", -1) == GameManager.GetCurrentTime().DayOfYear)
			{
				gameObject.SetActive(false);
			}
		}
	}

	public void OnPress()
	{
		gameObject.SetActive(false);
	}

	public void ShowDilemmaButton()
	{
		gameObject.SetActive(true);
	}
}
