/*
 * Fills a text field with a randomly chosen localisation key from the first pool that applies:
 * free gacha when TimeToGacha has run out, otherwise dress rehearsal or no-dress-rehearsal
 * depending on availability, otherwise the text's own content is translated. Only the free gacha
 * branch swaps the OK button for the gacha button.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using BRIBERO;

public class DailyLoginText : MonoBehaviour
{
	[Inject]
	PlayerProfile m_playerProfile;
	
	public Text			m_text;

	public I2Tags		m_I2Tags;

	public GameObject	m_gatchaButton;
	public GameObject	m_okButton;

	public string[]		m_specialOfferGacha	= null;
	public string[]		m_freeGacha			= null;
	public string[]		m_dressRehearsal	= null;
	public string[]		m_NoDressRehearsal	= null;
	

	private void Start()
	{
		Populate(m_text,m_I2Tags);
	}

	/// <summary>
	/// The m_text parameter hides the field of the same name; Start passes the field in.
	/// </summary>
	public virtual void Populate(Text m_text, I2Tags tags)
	{
		m_gatchaButton.SetActive(false);
		m_okButton.SetActive(true);
		if (m_freeGacha != null && m_freeGacha.Length > 0 && m_playerProfile.TimeToGacha <= 0)
		{
			// The int overload of Random.Range excludes the maximum, so the index stays within 0
			// to Length-1.
			m_text.text = DynamicLocalize.Translate(m_freeGacha[Random.Range(0,m_freeGacha.Length)],tags);
			m_gatchaButton.SetActive(true);
			m_okButton.SetActive(false);
		}
		else if (m_dressRehearsal != null && m_dressRehearsal.Length > 0 && BRIBERO.Singleton<GameManager>.Instance.DressRehearsalAvailable)
		{
			m_text.text = DynamicLocalize.Translate(m_dressRehearsal[Random.Range(0, m_dressRehearsal.Length)], tags);
		}
		else if (m_NoDressRehearsal != null && m_NoDressRehearsal.Length > 0 && !BRIBERO.Singleton<GameManager>.Instance.DressRehearsalAvailable)
		{
			m_text.text = DynamicLocalize.Translate(m_NoDressRehearsal[Random.Range(0, m_NoDressRehearsal.Length)], tags);
		}
		else
		{
			m_text.text = DynamicLocalize.Translate(m_text.text, tags);
		}
	}
}
