/*
 * Plays the judge score panel in steps: each AdvanceState call fires the next animator trigger,
 * giving four judge reveals and then the total. The first call also fills the four score texts,
 * the total and the new fans count from the game manager's show score data. m_state goes back to
 * zero whenever the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class JudgesSplitPanelScript : MonoBehaviour {

	[SerializeField]
	private Animator m_individualPanelAnimator;
	[SerializeField]
	private Animator m_totalPanelAnimator;

	//Animation Hashes
	private int m_judgeScore1Hash = Animator.StringToHash("Judge1");
	private int m_judgeScore2Hash = Animator.StringToHash("Judge2");
	private int m_judgeScore3Hash = Animator.StringToHash("Judge3");
	private int m_judgeScore4Hash = Animator.StringToHash("Judge4");
	private int m_judgeTotalHash = Animator.StringToHash("TotalScore");

	[SerializeField]
	private Text[] m_scoreTexts;
	[SerializeField]
	private Text m_totalScoreText;
	[SerializeField]
	private Text m_newFansText;

	
	private int m_state = 0;

	void OnEnable()
	{
		Reset ();
	}

	public void Reset()
	{
		m_state = 0;

	}
	
	//Each time the judges give their score, move on to the next animation
	public void AdvanceState()
	{
		switch(m_state){
						case 0:
						//Get scores somewhere around here
						GrabScores ();
							m_individualPanelAnimator.SetTrigger(m_judgeScore1Hash);
							break;
					case 1:
							m_individualPanelAnimator.SetTrigger(m_judgeScore2Hash);
							break;
					case 2:
						m_individualPanelAnimator.SetTrigger(m_judgeScore3Hash);
							break;
					case 3:
						m_individualPanelAnimator.SetTrigger(m_judgeScore4Hash);
							break;
					case 4:
							m_totalPanelAnimator.SetTrigger(m_judgeTotalHash);
							break;
				}
				m_state++;
			}

	SundayShowScoreData m_scoreData;
	private void GrabScores()
	{
		m_scoreData = BRIBERO.Singleton<GameManager>.Instance.m_sundayShowScoreData;
		SetScoreText (0);
		SetScoreText (1);
		SetScoreText (2);
		SetScoreText (3);
		SetTotalText ();
		SetFansText ();
	}



	/// <summary>
	/// Skips indexes past the end of either the text array or the score array, and skips empty text
	/// slots.
	/// </summary>
	private void SetScoreText(int index)
	{
		if(m_scoreTexts==null || index >= m_scoreTexts.Length || index >= m_scoreData.m_judgeScores.Length){return;}

		if (m_scoreTexts [index] != null) {
			m_scoreTexts [index].text = m_scoreData.m_judgeScores[index].ToString();
		}
	}

	private void SetTotalText()
	{
		if (m_totalScoreText != null) {
			m_totalScoreText.text = m_scoreData.m_judgeScoreTotal.ToString ();
		}
	}

	private void SetFansText()
	{
		if(m_newFansText !=null){
			m_newFansText.text = m_scoreData.m_newFans.ToString();
		}
	}
}
