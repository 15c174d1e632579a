/*
 * Fills one text label of the dilemma screen from the active dilemma whenever the object is
 * enabled, picking the text by m_textType and translating it with the object's tags. The cost
 * cases also store the choice that I2Amount reads, and I2UserName appends the player's name.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FullInspector;
using Zenject;

public class DilemmaText : BaseBehavior 
{
	public enum DilemmaTextType
	{
		Dilemma,
		ChoiceA,
		ChoiceB,
		ChoiceACost,
		ChoiceBCost,
		Result
	}
	
	public Text m_textObject;
	public DilemmaTextType m_textType;

	private Dilemma.Choice m_choice;

	[Inject]
	private PlayerProfile m_playerProfile;
	
	//holds a look up for the choice cost stings, will need to be serialised to save image.
	public Dictionary<Dilemma.ChoiceCostType, string> m_costTypeStrings;
	
	public void OnEnable()
	{
		string textValue = string.Empty;
		I2Tags tags = gameObject.GetComponent<I2Tags> ();
		// Read on every enable, so the label follows whichever dilemma is active at that moment.
		Dilemma chosenDilemma = DilemmaManager.Instance.ActiveDilemma.m_dailyDilemma;

		switch(m_textType)
		{
		case DilemmaTextType.Dilemma:
			textValue = chosenDilemma.m_text;
			break;
		case DilemmaTextType.ChoiceA:
			textValue = chosenDilemma.m_choices[0].m_text;
			break;
		case DilemmaTextType.ChoiceB:
			// With a single choice the B labels stay empty instead of indexing past the list.
			if (chosenDilemma.m_choices.Count > 1)
			{
				textValue = chosenDilemma.m_choices[1].m_text;
			}
			break;
		case DilemmaTextType.ChoiceACost:
			m_choice = chosenDilemma.m_choices[0];
			if(m_costTypeStrings.ContainsKey(m_choice.m_cost))
			{
				textValue = m_costTypeStrings[m_choice.m_cost];
			}
			// A key mapped to null becomes empty so it is still translated and written.
			if(textValue == null)
			{
				textValue = string.Empty;
			}
			break;
		case DilemmaTextType.ChoiceBCost:
			if (chosenDilemma.m_choices.Count > 1)
			{
				m_choice = chosenDilemma.m_choices[1];
				if(m_costTypeStrings.ContainsKey(m_choice.m_cost))
				{
					textValue = m_costTypeStrings[m_choice.m_cost];
				}
				if(textValue == null)
				{
					textValue = string.Empty;
				}
			}
			break;
		// A null result leaves the text empty, and the response sound is posted either way.
		case DilemmaTextType.Result:
			
			Dilemma.Choice.Result result = DilemmaManager.Instance.GetResult();
			
			if( result != null )
			{
				textValue = result.m_text;
			}
            AkSoundEngine.PostEvent("MaleDancer_Dilemma_response", WwiseAudioEvent.DefaultSoundObject);
            break;
		}

		if(textValue != null)
		{
			string translatedText = DynamicLocalize.Translate(textValue, tags);
			m_textObject.text = translatedText;
		}
	}

	public void I2Amount(string variable, System.Text.StringBuilder builder)
	{
        // m_choice is set only by the cost cases, so this needs a ChoiceACost or ChoiceBCost
        // label.
        string dilemmaValue = m_choice.m_amount.ToString();
        builder.Append(dilemmaValue);
    }
	
	public void I2UserName(string variable, System.Text.StringBuilder builder)
	{
		builder.Append (m_playerProfile.PlayerName);
	}
}
