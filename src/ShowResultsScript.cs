/*
 * Fills the show results screen once at Start from GameManager's SundayShowScoreData. It sets
 * judge scores, the total and the new-fans count. Each UI field is null-checked before use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BRIBERO;

public class ShowResultsScript : MonoBehaviour
{
	[System.Serializable]
	public class Judge
	{
		public GameObject m_rootObject;
		public Text m_judgeScoreTxt;
	}

	[SerializeField]
	private List<Judge> m_judges;

	[SerializeField]
	private Text m_totalScoreText;

	[SerializeField]
	private Text m_newFansText;

	// Use this for initialization
	void Start()
	{
		SundayShowScoreData data = Singleton<GameManager>.Instance.m_sundayShowScoreData;
		for (int i = 0; i < m_judges.Count; i++)
        {
			// There is one slot per score, and any extra slots are hidden. With five judge slots
			// and three scores, slots 3 and 4 are turned off. Scores beyond the number of slots
			// are not shown.
			if(i < data.m_judgeScores.Length)
			{
				if(m_judges[i].m_rootObject != null)
				{
					m_judges[i].m_rootObject.SetActive(true);
				}
				if(m_judges[i].m_judgeScoreTxt != null)
				{
					m_judges[i].m_judgeScoreTxt.text = data.m_judgeScores[i].ToString();
				}
			}
			else
			{
				if(m_judges[i].m_rootObject != null)
				{
					m_judges[i].m_rootObject.SetActive(false);
				}
			}
        }

		if(m_totalScoreText != null)
		{
			m_totalScoreText.text = data.m_judgeScoreTotal.ToString();
		}

		if(m_newFansText != null)
		{
			m_newFansText.text = data.m_newFans.ToString();
		}
	}

    // Update is called once per frame
    void Update()
	{
	}
}
