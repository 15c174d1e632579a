/*
 * Shows a dance level number on the results screen and raises it by one each time IncrementLevel
 * is called. Populate stores the starting level, resets the counter, fires the open event and
 * hides the "+" label. Each increment adds one to the counter, redraws the number, fires the
 * increase event and shows "+1" for half a second. Any level that reaches FanLevelManager's
 * maximum is shown by relocalizing through I2Tags instead of as a number.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using Zenject;
using BRIBERO;

public class ResultsDanceLevelText : MonoBehaviour
{
	public Text m_justNumberText;     // fans: xxx
	[SerializeField]
	private Text m_justNumberIncrementText;  // +xxx

	[SerializeField] private I2Tags m_tags;

	public UnityEvent m_openEvent;
	public UnityEvent m_increaseEvent;
	public UnityEvent m_closeEvent;

	private DanceScript.DanceType m_danceType;
	private int m_startingLevel;
	private int m_levelCounter;

	public void Populate(DanceScript.DanceType danceType, int danceLevelNow, int totalCardLevelsAdded)
	{
		m_danceType = danceType;
		m_startingLevel = danceLevelNow;
		m_levelCounter = 0;

		if (m_openEvent != null)
		{
			m_openEvent.Invoke();
		}

		if (m_justNumberIncrementText != null)
		{
			m_justNumberIncrementText.enabled = false;
		}


		SetLevelText(danceLevelNow);
	}

	public void SetAsLocked()
	{
		// This needs a DynamicLocalize on the same GameObject. The term is changed first so that
		// Relocalize picks up the locked text.
		DynamicLocalize localize = GetComponent<DynamicLocalize> ();
		localize.m_term = "MENU_LOCKED";
		m_tags.Relocalize ();
	}

	public void IncrementLevel()
	{
		// Only the starting level is checked here, and the counter itself has no cap. With a
		// maximum of 10 and a start of 9, the first increment reaches 10 and SetLevelText shows
		// the localized text instead of "10".
		if (m_startingLevel >= Singleton<FanLevelManager>.Instance.GetMaxLevel())
		{
			return;
		}
		
		m_levelCounter++;

		if (m_justNumberText != null)
		{
			int levelAfterIncrement = m_startingLevel + m_levelCounter;
			SetLevelText(levelAfterIncrement);
		}



		if (m_increaseEvent != null)
		{
			m_increaseEvent.Invoke();
		}

		if (m_justNumberIncrementText != null)
		{
			// The label always reads "+1" because each call adds exactly one level.
			m_justNumberIncrementText.text = string.Format ("+{0}", 1);
			m_justNumberIncrementText.enabled = true;

			// Every call starts its own half-second timer, and that timer hides the label when it
			// ends.
			StartCoroutine(UpdateAfterDelay ());
		}
	}

	private void SetLevelText(int level)
	{
		if (level < Singleton<FanLevelManager>.Instance.GetMaxLevel())
		{
			m_justNumberText.text = level.ToString();
		}
		else
		{
			m_tags.Relocalize();
		}
	}

	private IEnumerator UpdateAfterDelay()
	{
		yield return new WaitForSeconds (.5f);
		m_justNumberIncrementText.enabled = false;
	}

	public void Close()
	{
		if (m_closeEvent != null)
		{
			m_closeEvent.Invoke();
		}
	}
}
