/*
 * Sets one reward's label by translating the key stored for its reward type. It keeps the dilemma
 * and reward so that the I2 methods can append their values.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using FullInspector;

public class DilemmaResultStringPopulator : BaseBehavior 
{
	public Text m_text;
	public Dictionary<Dilemma.DilemmaRewardType, string> m_rewardTypeStrings;
	
	private I2Tags m_tags;
	private DilemmaInstance m_dilemma;
	private Dilemma.Reward m_reward;

	public void Populate(DilemmaInstance dilemma, Dilemma.Reward reward)
	{
		// The tags component is fetched on every Populate and handed to the translator along with
		// the key.
		m_tags = gameObject.GetComponent<I2Tags> ();
		m_dilemma = dilemma;
		m_reward = reward;

		string valueToShow;
		if (!m_rewardTypeStrings.ContainsKey (reward.m_type)) 
		{
			m_text.text = "[TEXT NOT FOUND]";		
		} 
		else 
		{
			valueToShow = m_rewardTypeStrings [reward.m_type];
			m_text.text = DynamicLocalize.Translate(valueToShow, m_tags);
		}
	}
	
	/// <summary>
	/// Reads m_reward, so it only yields a value after Populate has stored one.
	/// </summary>
	public void I2Amount(string variable, System.Text.StringBuilder builder)
	{
		string dilemmaValue = m_reward.m_amount.ToString();
		builder.Append(dilemmaValue);
	}
	
	public void I2DanceDance(string variable, System.Text.StringBuilder builder)
	{
		string danceValue = "[DANCE FOR CONFIDENCE FROM DILEMMA]";
		builder.Append(danceValue);
	}
	
	public void I2DanceMove(string variable, System.Text.StringBuilder builder)
	{
		// Appends the display name of the dance move held by the dilemma.
		DanceScript.MoveType moveType = m_dilemma.DanceMove;
		string danceMove = DanceScript.DanceMoveToDanceMoveName(moveType);
		builder.Append(danceMove);
	}
}
