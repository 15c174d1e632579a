/*
 * Drives a dance selection tile. Populate records the dance type and fills the image, name and
 * background colour, then PopulateLevel shows the dance level and toggles the locked and unlocked
 * objects. Once Populate has cached the layout components, Update keeps the tile's preferred width
 * proportional to its current height.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DanceInformationPanel : MonoBehaviour
{
	[SerializeField]
	private Text m_levelText;

	[SerializeField]
	private Text m_danceText;

	[SerializeField]
	private Image m_danceImage;

	[SerializeField]
	private Button m_button;

	[SerializeField]
	private Image m_background;

	[SerializeField]
	private DanceColourData m_danceColours;

	[SerializeField]
	private GameObject[] m_lockedObjects;

	[SerializeField]
	private GameObject[] m_unlockedObjects;

	public Button GetButton()
	{
		return m_button;
	}

	public DanceScript.DanceType DanceType
	{
		get;
		set;
	}

	public bool IsLocked
	{
		get;
		set;
	}

	private LayoutElement m_layoutElement;
	private RectTransform m_rectTransform;

	public void Populate(PlayerInventory playerInventory, DanceScript.DanceType danceType, Sprite danceImage, bool notEnoughMoves)
	{
		DanceType = danceType;

		if (m_danceImage != null)
		{
			m_danceImage.overrideSprite = danceImage;
		}
		if (m_danceText != null)
		{
			m_danceText.text = DanceScript.DanceToDanceName(danceType);
		}
		m_background.color = m_danceColours.GetDanceColour(danceType);

		// PopulateLevel reads DanceType, so the property must already be set, as above.
		PopulateLevel(playerInventory, notEnoughMoves);

		// Caching happens last, so Update does not resize the tile until Populate has run.
		m_rectTransform = gameObject.GetComponent<RectTransform>();
		m_layoutElement = gameObject.GetComponent<LayoutElement>();
	}

	public void PopulateLevel(PlayerInventory playerInventory, bool notEnoughMoves)
	{
		string levelText = DynamicLocalize.Translate("LEVEL");
		List<DanceScript.MoveType> dance = DanceScript.GetMovesPoolForDance(DanceType);
		int danceLevel = FanLevelManager.Instance.GetDanceLevel(DanceType);
		m_levelText.text = levelText + " " + danceLevel;

		// Level 0 always locks; otherwise the lock follows notEnoughMoves.
		if (danceLevel == 0)
		{
			IsLocked = true;
		}
		else
		{
			IsLocked = notEnoughMoves;
		}

		foreach(GameObject lockedObject in m_lockedObjects)
		{
			if (lockedObject != null)
			{
				lockedObject.SetActive(IsLocked);
			}
		}

		foreach (GameObject unlockedObject in m_unlockedObjects)
		{
			if (unlockedObject != null)
			{
				unlockedObject.SetActive(!IsLocked);
			}
		}
	}

	public void Update()
	{
		if (m_layoutElement != null && m_rectTransform != null)
		{
			// Scales width by height over preferredHeight: minWidth 100, height 300 and
			// preferredHeight 200 give 150.
			m_layoutElement.preferredWidth = m_layoutElement.minWidth * m_rectTransform.rect.height / m_layoutElement.preferredHeight;
		}
	}
}
