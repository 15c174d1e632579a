/*
 * Fills a dance card's UI. Populate tints the background and, through PopulateMove, sets the move
 * image and localised move name. PopulateLevel separately shows the level number, the substat
 * count and a meter scaled to the progress fraction.
 */
using FullInspector;
using UnityEngine;
using UnityEngine.UI;

public class DanceCardScript : MonoBehaviour
{
	public Text m_moveName;
	public Image m_moveImage;
	public Image m_subStatMeter;
	public Text m_subStatText;
	public Text m_levelText;
	public Image m_cardBackground;
	public GameObject m_disabled;
	public Image m_tileObject;

	public void Populate(PlayerInventory playerInventory, DanceScript.MoveType moveType, Sprite danceImage, Color backgroundColour)
	{
		DanceScript.DanceType danceType = DanceScript.DanceMoveToDanceType(moveType);
		m_cardBackground.color = backgroundColour;
		PopulateMove(danceType, moveType, danceImage);
	}

	public void PopulateMove(DanceScript.DanceType danceType, DanceScript.MoveType moveType, Sprite danceImage)
	{
		m_moveImage.sprite = danceImage;
		m_moveName.text = DanceScript.DanceMoveToDanceMoveName(moveType);
	}

	public void PopulateLevel(FanLevelManager.CardLevel cardLevel)
	{
		// Example: substat 3 of 10 gives 0.3, shrinking the meter to 30% along x; with zero
		// substats in the level the float division yields Infinity, or NaN for 0/0.
		float percent = (float)cardLevel.m_substat / (float)cardLevel.m_substatsInLevel;

		string levelText = DynamicLocalize.Translate("LEVEL");
		m_levelText.text = levelText + " " + cardLevel.m_level;
		m_subStatText.text = cardLevel.m_substat + "/" + cardLevel.m_substatsInLevel;
		m_subStatMeter.transform.localScale = new Vector3(percent, 1, 1);
	}
}
