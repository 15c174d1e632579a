/*
 * Holds a tier name for a tier-up display and supplies it to localization through I2WeekName.
 * SetTierName stores the name and then reruns the translation.
 */
using System.Text;
using UnityEngine;

public class LeaderboardsTierUpDisplay : MonoBehaviour
{
	[SerializeField] private DynamicLocalize m_nameLocalization = null;

	private string m_name = string.Empty;

	public void SetTierName(string name)
	{
		m_name = name;
		if (m_nameLocalization != null) {
			m_nameLocalization.DoTranslation();
		}
	}

	public string GetTierName()
	{
		return m_name;
	}

	public void I2WeekName(string variable, StringBuilder builder)
	{
		builder.Append (m_name);
	}
}
