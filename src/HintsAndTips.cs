/*
 * Cycles random localized hints on a UI panel. Each hint goes into the image-free text field, or
 * into the with-image field with its tutorial image shown. A coroutine then waits the set delay
 * and picks a different hint, forming a loop for as long as the object stays active. With fewer
 * than two hints, the panel's GameObject is turned off instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using FullInspector;

public class HintsAndTips : BaseBehavior 
{
	public class Hint
	{
		public string m_stringID;
		public GameObject m_tutorialImage;
	}

	public List<Hint> m_hintList;

	[SerializeField] Text m_hintTextFieldNoImage;
	[SerializeField] Text m_hintTextFieldWithImage;
	[SerializeField] GameObject m_tutorialImage;
	[SerializeField] float m_delayBetweenHints;
	private int m_currentHint = -1;


	void Start () 
	{
		ClearHints();
		GenerateHint();
		
	}

	public void GenerateHint()
	{
		int count = m_hintList != null ? m_hintList.Count : 0;

		if (m_hintList != null && count > 1)
		{
			count = m_hintList.Count;


			// This rerolls until the index differs from the one shown. Because count is at least 2
			// the loop ends; on the first call m_currentHint is -1, so one roll is enough.
			int newHint = m_currentHint;

			while (newHint == m_currentHint)
			{
				newHint = UnityEngine.Random.Range(0, count);
			}

			m_currentHint = newHint;

			ClearHints();

			if (m_hintList[newHint].m_tutorialImage != null) //if the hint has an associated tutorial image then we need to change the text field
			{
				m_hintTextFieldWithImage.text = DynamicLocalize.Translate(m_hintList[newHint].m_stringID);
				m_hintTextFieldNoImage.gameObject.SetActive(false);
				m_hintTextFieldWithImage.gameObject.SetActive(true);
				m_hintList[newHint].m_tutorialImage.gameObject.SetActive(true);
			}
			else  //if there isnt an imageassociated with the hint then we just need this text field up
			{
				m_hintTextFieldNoImage.text = DynamicLocalize.Translate(m_hintList[newHint].m_stringID);
				m_hintTextFieldNoImage.gameObject.SetActive(true);
				m_hintTextFieldWithImage.gameObject.SetActive(false);
			}

			// The coroutine calls GenerateHint again when it finishes, which starts the next wait.
			StartCoroutine(WaitAndUpdate(m_delayBetweenHints));
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	void ClearHints()
	{
		// Only the no-image field is emptied here; the with-image field is overwritten whenever it
		// is shown.
		m_hintTextFieldNoImage.text = string.Empty;

		if (m_hintList != null)
		{
			foreach (Hint hint in m_hintList)
			{
				if (hint.m_tutorialImage != null)
				{
					hint.m_tutorialImage.SetActive(false);
				}
			}
		}


	}

	public IEnumerator WaitAndUpdate(float waitTime) 
	{ 		
		
		// Any key press zeroes the remaining time, so the hint changes on the next frame. For
		// example, with a 5 second delay and a key pressed at 2 seconds, the next hint appears
		// about 2 seconds in.
		do 
		{ 
			waitTime -= Time.deltaTime; 

			if (Input.anyKeyDown)
			{
				waitTime = 0.0f;
			}

			yield return null; 
		} 
		while (waitTime > 0.0f); 

		GenerateHint();
	} 
}
