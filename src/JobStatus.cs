/*
 * Drives a loading progress bar's UI: a fill image, a centred status text, and byte and file
 * texts. Status messages are kept as a stack of localization IDs, so the centred text shows the
 * most recently pushed ID still present. The download-info methods hide the centred text while
 * byte and file details are shown, then clear those details and restore it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class JobStatus
{
	private List<string> m_states = new List<string>();
	private Text m_progressBarCenteredText;
	private Text m_progressBarBytesText;
	private Text m_progressBarFileText;
	private Image m_progressBarFill;

	public JobStatus(Text progressBarCenteredText, Text progressBarBytesText, Text progressBarFileText, Image progressBarFill)
	{
		m_progressBarCenteredText = progressBarCenteredText;
		m_progressBarBytesText = progressBarBytesText;
		m_progressBarFileText = progressBarFileText;		
		m_progressBarFill = progressBarFill;
	}	

	public void SetPercentageDone(float percentage)
	{
        
		// Image.fillAmount runs from 0 to 1, so callers pass a fraction, such as 0.25 for a
		// quarter done, not a percent.
		m_progressBarFill.fillAmount = percentage;
	}

	public void PushStateLocalized(string stringID)
	{
		m_states.Add(stringID);
		SetStateLocalized(m_states[m_states.Count-1]);
	}

	public void PopStateLocalized(string stringID)
	{
		// List.Remove drops only the first matching ID. With pushes A, B, A, popping A leaves B,
		// A, so A is still shown.
		m_states.Remove(stringID);
		if(m_states.Count > 0)
		{
			SetStateLocalized(m_states[m_states.Count-1]);
		}
		else
		{
			SetState(string.Empty);
		}
	}

	public void SetState(string message)
	{		
		m_progressBarCenteredText.text = message;
	}

	public void SetStateLocalized(string stringID )
	{
		SetState(DynamicLocalize.Translate(stringID));
	}

	public void JobStart(string name, float startTime)
	{
	}

	public void JobEnd(string name, float startTime, float endTime)
	{
	}
    
    public void StartDownloadInfo()
    {
        m_progressBarCenteredText.gameObject.SetActive(false);
    }

    public void ClearDownloadInfo()
    {
        m_progressBarBytesText.text = string.Empty;
        m_progressBarFileText.text = string.Empty;
        m_progressBarCenteredText.gameObject.SetActive(true);
    }
}
