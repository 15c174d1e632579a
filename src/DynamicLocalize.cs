/*
 * Fills a UI Text from a stored term, either by localizing it through I2 and then substituting
 * angle-bracket tags, or by substituting tags alone. Start finds the Text and I2Tags on the same
 * object and translates once, and Update can repeat the pass every frame. Before each pass it
 * points the shared TextWithIcon.m_currentlyPopulatingDynamicText at its Text and flags a
 * TextWithIcon. Icon callbacks reached during substitution then know which text to build into.
 */
using I2.Loc;
using UI.Sources;
using UnityEngine;

using UnityEngine.UI;

public class DynamicLocalize : MonoBehaviour
{
	public Text m_text;
	public string m_term;
	/// <summary>
	/// Static, so it applies to every instance: when no I2Tags is given, the global variable table
	/// is used instead.
	/// </summary>
	public static bool m_nullTagsUseGlobal = true;
	public bool m_alwaysUpdateText;
	public I2Tags m_i2Tags;

	public bool m_justI2Tags = true;
	public bool m_translateOnStart = true;

	void Start()
	{
		if (m_text == null)
		{
			m_text = GetComponent<Text>();
		}
		if (m_i2Tags == null)
		{
			m_i2Tags = GetComponent<I2Tags>();
		}
		if (m_text != null && m_translateOnStart)
		{
			DoTranslation();
		}
	}

	void Update()
	{
		if (m_alwaysUpdateText)
		{
			DoTranslation();
		}
	}

	public void DoTranslation()
	{
		TextWithIcon.m_currentlyPopulatingDynamicText = m_text;
		if ((m_text as TextWithIcon) != null)
		{
			var textWithIcon = (m_text as TextWithIcon);
			textWithIcon.OnModifyLocalization();
		}

		// An empty term is taken from the Text's current contents once, and later passes reuse it,
		// so the original tagged text survives the Text being overwritten.
		if (string.IsNullOrEmpty(m_term)) {
			m_term = m_text.text;
		}
		if (m_justI2Tags)
		{
			m_text.text = ReplaceVariables(m_term, m_i2Tags);
		}
		else
		{
			if (m_text)
			{
				m_text.text = Translate(m_term, m_i2Tags);
			}
			else
			{
				m_term = Translate(m_term, m_i2Tags);
			}
		}
	}

	public void SetTerm(string term)
	{
		m_justI2Tags = false;
		m_term = term;
		DoTranslation();
	}

	public void SetTagString(string tagString)
	{
		m_justI2Tags = true;
		m_term = tagString;
		DoTranslation();
	}

	public static string Translate(string term, I2Tags tags = null)
	{
		if (string.IsNullOrEmpty(term)) return string.Empty;

		// Get the translation
		string res = ScriptLocalization.Get(term);
		// An empty lookup result falls back to the term text itself, so tags written inside an
		// untranslated term are still replaced.
		if (res.Length == 0) {
			res = term;
		}

		// Replace any Tags
		if (tags != null) {
			res = tags.ReplaceVariables(ref res);
		} else if (m_nullTagsUseGlobal) {
			res = I2Tags.ReplaceGlobalVariables(ref res);
		}

		return res;
	}

	public static string ReplaceVariables(string localised, I2Tags tags)
	{
		// Sometimes Localize.Get returns null, so use String.Empty instead
		if (string.IsNullOrEmpty(localised))    return string.Empty;

		if (tags != null) {
			localised = tags.ReplaceVariables(ref localised);
		} else if (m_nullTagsUseGlobal) {
			localised = I2Tags.ReplaceGlobalVariables(ref localised);
		}
		return localised;
	}

	public string ParseAndTranslate(string term)
	{
		// Walks '<...>' tags from the left. Color tags are stepped over by moving one past their
		// '<'. Every other tag is replaced by its translation, and the scan then restarts from
		// index 0. Example: in "a<br>b" the tag "br" becomes "<br>", is passed to Translate, and
		// the result is spliced in place of the five characters "<br>".
		for (int tagBegin = term.IndexOf("<"); tagBegin != -1; tagBegin = term.IndexOf("<", tagBegin))
		{
			int tagEnd = term.IndexOf(">", tagBegin);
			if (tagEnd != -1)
			{
				string tag = term.Substring(tagBegin + 1, tagEnd - tagBegin - 1);
				if (tag.Contains("color"))
				{
					tagBegin++;
				}
				else
				{
					if (tag.Equals("br"))
					{
						tag = "<br>";
					}
					// SetTerm also shows the translation on m_text; choice labels rely on that.
					SetTerm(tag);
					term = term.Remove(tagBegin, tagEnd - tagBegin + 1);
					term = term.Insert(tagBegin, Translate(tag, m_i2Tags));
					tagBegin = 0;
				}
			}
			else
			{
				break;
			}
		}
		return term;
	}
}
