/*
 * Shows one tier result: the position text, the tier name and the image of the first reward at a
 * given position in a tier config. SetProperties drives the other setters. The name is stored and
 * the translation rerun, so I2WeekName can hand the name to localization.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsTierResultDisplay : MonoBehaviour
{
	[SerializeField] private Image m_rewardImage = null;
	[SerializeField] private Image m_shineImage = null;
	[SerializeField] private Text m_positionText = null;
	[SerializeField] private Text m_positionTextPrefix = null;
	[SerializeField] private Text m_positionTextSuffix = null;
	[SerializeField] private DynamicLocalize m_nameLocalization = null;

	private string m_name = string.Empty;

	public void SetProperties(LeagueTierConfig tier, int positionIndex)
	{
		// positionIndex is passed as both arguments of GetPositionSetText.
		SetPositionText (LeaderboardsLeagueManager.GetPositionSetText(positionIndex, positionIndex));

		SetTierName (tier.name);

		// positionIndex must be a valid index into tier.positions, or the indexer throws.
		LeagueTierPosition position = tier.positions [positionIndex];
		// Only the first reward is pictured. With no rewards, or no sprite returned, the images
		// keep their previous content.
		if (position.rewards.Count > 0) {
			Color colour;
			float scale;
			Sprite sprite = LeaderboardsLeagueManager.Instance.GetRewardImage (position.rewards[0], out colour, out scale);
			if (sprite != null) {
				SetRewardImage (sprite, colour, scale);
			}
		}
	}

    public void SetPositionText (LeagueTierPositionSetTextData textData)
    {
        if (m_positionText != null) {
            m_positionText.text = textData.Text;
        }

		if (m_positionTextPrefix != null) {
			m_positionTextPrefix.text = textData.Prefix;
		}

		if (m_positionTextSuffix != null) {
			m_positionTextSuffix.text = textData.Suffix;
		}
    }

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

    public void SetRewardImage (Sprite image, Color colour, float scale)
    {
        if (m_rewardImage != null) {
            m_rewardImage.sprite = image;
            m_rewardImage.color = colour;
            m_rewardImage.transform.localScale = new Vector3 (scale, scale, scale);
        }

        if (m_shineImage != null) {
            // The shine takes only the sprite, not the colour or the scale.
            m_shineImage.sprite = image;
        }
    }
}
