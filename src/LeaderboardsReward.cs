/*
 * Fills one reward card in the leaderboard rewards UI from a position set's display data: the
 * position range text, the quantity and an optional rarity label, a two-part fill bar, and the
 * reward sprite with its tint. SetProperties is the entry point. It picks one reward from the set
 * by index, derives a rarity key for spin rewards, and passes the results to SetQuantity and
 * SetRewardImage. Cards can be chained through m_nextReward, so a caller can walk sibling cards
 * and fill each one with a later reward of the same set.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsReward : MonoBehaviour
{
	[SerializeField] private Text m_positionSetText = null;
	[SerializeField] private Text m_positionSetPrefixText = null;
	[SerializeField] private Text m_positionSetSuffixText = null;
	[SerializeField] private GameObject[] m_clothesInfo = null;
	[SerializeField] private Text m_quantityText = null;
	[SerializeField] private Text m_rarityText = null;
	[SerializeField] private Image m_rewardImage = null;
	[SerializeField] private Image m_shineImage = null;
	[SerializeField] private Image m_swooshImage = null;
	[SerializeField] private GameObject m_rewardBadge = null;
	[SerializeField] private Image[] m_tintElements = null;
	[SerializeField] private Image m_fillGold = null;
	[SerializeField] private Image m_fillGreen = null;
	/// <summary>
	/// Fraction of the bar width that the gold fill always covers; the green fill spans this
	/// fraction plus a share of the remainder.
	/// </summary>
	[SerializeField] private float m_fillSplit = 0.3f;
	/// <summary>
	/// Any quantity at or above this value fills the green bar completely.
	/// </summary>
	[SerializeField] private int m_maximumDresses = 30;
	/// <summary>
	/// Next card in a chain of sibling cards; null ends the chain.
	/// </summary>
	[SerializeField] private LeaderboardsReward m_nextReward;
	public void SetProperties (LeagueTierPositionSetDisplayData displayData, int rewardIndex = 0)
	{
		SetPositionSetText (displayData.TextData);

		// If rewardIndex is past the end of the rewards list, only the position text is set and
		// the rest of the card keeps its previous values.
		if (displayData.Data.rewards.Count > rewardIndex) {
			LeagueTierPositionRewardItem item = displayData.Data.rewards[rewardIndex];
			string suffixInfo = string.Empty;

			// Rarity of dress, piggybacked on the I2 translation Rarity system.
			switch (item.type) {
			case "SingleSpin":
				// The id must split into exactly two non-empty parts, and the second part names an
				// ItemRarity, matched without regard to case. Any other part count leaves
				// suffixInfo empty and the clothes info objects unchanged.
				string[] parts = item.id.Split (LeaderboardsLeagueManager.RewardIdElementSeperators, System.StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2) {
					try {
						// An unknown rarity name makes Enum.Parse throw, and the catch leaves
						// suffixInfo empty, so no rarity text is shown. Otherwise the key is
						// "RARITY_" followed by the enum name in upper case.
						ItemRarity rarity = (ItemRarity)System.Enum.Parse (typeof(ItemRarity), parts[1], true);
						suffixInfo = string.Format ("RARITY_{0}", rarity.ToString().ToUpper());
					} catch {}

					// Show a clothing only reward the right instruction text.
					if (m_clothesInfo != null) {
						// The match is case-sensitive. Clothes info objects are shown when the
						// first part begins with "CLOTHES" and hidden otherwise.
						bool isClothingType = parts[0].StartsWith ("CLOTHES");
						foreach (GameObject o in m_clothesInfo) {
							if (o != null) {
								o.SetActive (isClothingType);
							}
						}
					}
				}

				break;

			default:
				break;
			}

			SetQuantity (item.quantity, suffixInfo);

			Color colour;
			float scale;
			// The league manager supplies the tint and scale. If it returns no sprite, the image,
			// shine, swoosh and tint elements keep their previous state.
			Sprite sprite = LeaderboardsLeagueManager.Instance.GetRewardImage (item, out colour, out scale);
			if (sprite != null) {
				SetRewardImage (sprite, colour, scale);
			}
		}
	}

	public LeaderboardsReward NextReward()
	{
		return m_nextReward;
	}

	public void SetRewardBadgeActive (bool active, int badgeLevel = -1)
	{
		if (m_rewardBadge != null) {
			m_rewardBadge.SetActive (active);
			// -1 leaves the badge's level elements unchanged, so only its active state is set.
			if (badgeLevel != -1) {
				LeaderboardsBadgeController badgeController = m_rewardBadge.GetComponent<LeaderboardsBadgeController>();
				if (badgeController != null) {
					badgeController.DisplayBadgeLevelElements (badgeLevel, false);
				}
			}
		}
	}

    public void SetPositionSetText (LeagueTierPositionSetTextData textData)
    {
        if (m_positionSetText != null) {
            m_positionSetText.text = textData.Text;
        }

		if (m_positionSetPrefixText != null) {
			m_positionSetPrefixText.text = textData.Prefix;
		}

		if (m_positionSetSuffixText != null) {
			m_positionSetSuffixText.text = textData.Suffix;
		}
    }

	public void SetQuantity(int quantity, string suffix)
	{
		if (m_quantityText != null) {
			m_quantityText.text = quantity.ToString ();
		}

		if (m_rarityText != null) {
			string rarity = string.Empty;
			// A null or empty suffix gives blank rarity text instead of a translation.
			if (!string.IsNullOrEmpty (suffix)) {
				rarity = DynamicLocalize.Translate (suffix, null);
			}
			m_rarityText.text = rarity;
		}

		// Fill in the percentage bar of dress setup
		if (m_fillGold != null) {
			m_fillGold.transform.localScale = new Vector3 (m_fillSplit, 1.0f, 1.0f);
		}

		if (m_fillGreen != null) {
			// Example with m_fillSplit 0.3 and m_maximumDresses 30: quantity 15 gives percentage
			// 0.5 and width 0.7 * 0.5 + 0.3 = 0.65. Quantity 0 gives 0.3, the same width as the
			// gold fill. Quantity 30 or more, or a maximum of 0 or less, gives the full width of
			// 1.0.
			float totalRemainderWidth = 1.0f - m_fillSplit;
			float percentage = 1.0f;
			if ((quantity < m_maximumDresses) && (m_maximumDresses > 0)) {
				percentage = (float)quantity / (float)m_maximumDresses;
			}
			float totalWidth = (totalRemainderWidth * percentage) + m_fillSplit;
			m_fillGreen.transform.localScale = new Vector3 (totalWidth, 1.0f, 1.0f);
		}
	}

    public void SetRewardImage (Sprite image, Color colour, float scale)
    {
		if (m_rewardImage != null) {
			m_rewardImage.sprite = image;
			m_rewardImage.color = colour;
			// The scale is applied equally on all three axes.
			m_rewardImage.transform.localScale = new Vector3 (scale, scale, scale);
		}

		if (m_shineImage != null) {
			// The shine takes only the sprite and keeps its own colour; the swoosh takes only the
			// colour.
			m_shineImage.sprite = image;
		}

		if (m_swooshImage != null) {
			m_swooshImage.color = colour;
		}

		// Apply the colour to the tint elements
		if (m_tintElements != null) {
			int counter = m_tintElements.Length;
			for (int i = 0; i < counter; i++) {
				m_tintElements[i].color = colour;
			}
		}
    }
}
