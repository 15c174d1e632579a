/*
 * Replaces tags in its Text using only the given I2Tags, once at Start and optionally every frame,
 * with no global fallback and no stored term.
 */
using UI.Sources;
using UnityEngine;
using UnityEngine.UI;

public class LocalizeForTags : MonoBehaviour {

	public bool m_alwaysUpdateText;
	public I2Tags m_i2Tags;

	public Text m_text;

    void Start()
    {
		DoTranslation();
    }

	void Update()
	{
		if (m_alwaysUpdateText)
		{
			DoTranslation();
		}
	}

    void DoTranslation()
    {
		// The result overwrites the source text, so a resolved tag is gone on the next pass.
		m_text.text = ReplaceVariables(m_text.text, m_i2Tags);
	}

	public static string ReplaceVariables(string localised, I2Tags tags)
	{
		// Sometimes Localize.Get returns null, so use String.Empty instead
		if (string.IsNullOrEmpty(localised)) return string.Empty;

		if (tags != null) {
			localised = tags.ReplaceVariables(ref localised);
		}
		return localised;
	}
}
