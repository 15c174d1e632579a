/*
 * Holds scene references and tuning values for the gacha reward screen as Inspector-set fields. It
 * has no logic of its own, so the code that reads these fields decides what they do.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaRewardUIAdapter : MonoBehaviour
{
	public Text m_rewardText = null;
	public Text m_oldQuantityText = null;
	public Text m_addedQuantityText = null;
	public Text m_totalQuantityText = null;
	public Image m_cardsRemainingImage = null;
	public GameObject m_cardsRemainingPanel = null;
	public Text m_cardsRemainingText = null;
	public Text m_cardsCounterText = null;
	public Image m_rewardImage = null;
	public Button m_retryButton = null;
	public Button m_quitButton = null;
	public Button m_nextButton = null;

	public GameObject m_dressObject = null;
	public GameObject m_danceCardPanel = null;
	public GameObject m_dressInfoPanel = null;
	public DanceCardImages m_danceImages = null;
	public CharacterCustomisation m_dressCustom = null;
	public Camera m_dressCamera = null;

	public GameObject m_hintFingerBox = null;
	public GameObject m_hintFingerNext = null;
	public float m_hintFingerTime = 10.0f;

	public GameObject m_itemPanel = null;

	[System.Serializable]
	public class DressRarityObject
	{
		/// <summary>
		/// Pairs a rarity with its object, so the Inspector can list objects by rarity.
		/// </summary>
		public ItemRarity m_rarity;
		public GameObject m_object;
	};
	public DressRarityObject[] m_referenceDressIcons = null;
	public DressRarityObject[] m_referenceDressBlobs = null;

	[System.Serializable]
	public class ItemObject
	{
		/// <summary>
		/// Wraps a single object so that arrays of it appear as Inspector lists.
		/// </summary>
		public GameObject m_object;
	};
	public ItemObject[] m_referenceItemIcons = null;
	public ItemObject[] m_referenceItemBlobs = null;

	public PopupHandler m_popupHandler = null;

	/// <summary>
	/// The defaults give the leaderboard popup a higher number than the normal one.
	/// </summary>
	public int m_leaderboardGachaPopupPriority = 10;
	public int m_normalGachaPopupPriority = 1;

	public float m_blobXInterval = 50;
	public float m_blobDelay = 5.0f;
	public float m_blobTimeInterval = 0.25f;
	public float m_blobMovementTime = 0.5f;
}
