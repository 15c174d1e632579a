/*
 * Fills a scroll window with one panel per dance. Clicking a panel replaces the panels with move
 * cards for that dance. Each fill destroys the clones recorded in m_cloneCards and deactivates
 * every child of the scroll window, so the inactive template prefabs stay hidden. The back buttons
 * are swapped to match the view: the dance list shows the back-to-redroom button and the move list
 * shows back-to-dances. The injected player inventory is passed to each panel and card.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FullInspector;
using Zenject;
using BRIBERO;
public class StatsScreenScript : BaseBehavior
{
	[Inject] PlayerInventory m_playerInventory;

	public DanceCardImages m_danceImages;
	public DanceMoveImages m_moveSolidImages;
	public GameObject m_scrollWindow;

	public GameObject m_backToDancesButton;
	public GameObject m_backToRedroomButton;

	public GameObject m_dancePrefab;
	public GameObject m_movePrefab;

	public GameObject m_title;

	public bool m_showEmptyDances;

	private List<GameObject> m_cloneCards = new List<GameObject>();

	private void Start()
	{
		// hack to disable prefabs // do not delete :
		m_dancePrefab.SetActive(false);
		m_movePrefab.SetActive(false);
	}

	public void PopulateDancesOnEvent()
	{
		PopulateDances();
	}

	private void CleanScrollWindow()
	{
		// Children are deactivated rather than destroyed, so objects this script did not create
		// are kept.
		for (int i = 0; i < m_scrollWindow.transform.childCount; i++)
		{
			m_scrollWindow.transform.GetChild(i).gameObject.SetActive(false);
		}
	}

	private void DestroyClonedCards()
	{
		// Only objects instantiated here are destroyed; the list is then cleared so they are not
		// destroyed twice.
		for (int i = 0; i < m_cloneCards.Count; i++)
		{
			Destroy(m_cloneCards[i]);
		}
		m_cloneCards.Clear();
	}


	private void PopulateDanceCards(DanceScript.DanceType danceType)
	{
		DestroyClonedCards();
		CleanScrollWindow();

		GameObject cardCopy;
		Sprite logoImage = null;
		List<DanceScript.MoveType> danceMoves = null;

		logoImage = m_danceImages.SafeGetUnlockedLogoImage(danceType);
		danceMoves = DanceScript.GetMovesPoolForDance(danceType);

		m_title.GetComponent<Text>().text = DanceScript.DanceToDanceName(danceType);

        for (int j = 0; j < danceMoves.Count; j++)
		{
			DanceScript.MoveType moveType = danceMoves[j];
			cardCopy = Instantiate(m_movePrefab) as GameObject; // make a clone of m_movePrefab
			m_cloneCards.Add(cardCopy.gameObject);
			DanceCardScript danceCard = cardCopy.GetComponent<DanceCardScript>();
			if (danceCard != null)
			{
				Color col = Color.black;
				// On a missing key TryGetValue writes default(Color), which is transparent black,
				// into col.
				m_danceImages.m_backgroundColours.TryGetValue(DanceScript.DanceMoveToDanceMoveIndex(moveType), out col);

				Sprite weapon = null;
				m_danceImages.m_gems.TryGetValue(DanceScript.GetObjectiveTypeForDanceMove(moveType), out weapon);
				danceCard.m_tileObject.sprite = weapon;

				string uniqueID = DanceScript.GenerateUniqueID(danceMoves[j]);
				// A move whose unique ID is not in the inventory gets its disabled overlay shown.
				if (!m_playerInventory.Items.ContainsKey(uniqueID))
				{
					danceCard.m_disabled.SetActive(true);
				}

				// The dance logo is the fallback image when there is no move image set.
				Sprite image = m_danceImages.SafeGetUnlockedLogoImage(danceType);
				if (m_moveSolidImages != null)
				{
					image = m_moveSolidImages.SafeGetImage(moveType);
				}

				danceCard.Populate(m_playerInventory, moveType, image, col);
			}
			// The template is inactive, so each clone starts inactive and must be switched on.
			// SetParent with false keeps the card's local layout values, and SetAsLastSibling
			// keeps the pool order.
			cardCopy.SetActive(true);
			cardCopy.transform.SetParent(m_scrollWindow.transform, false);
			cardCopy.transform.SetAsLastSibling();
		}
	}

	public void PopulateDances()
	{
		DestroyClonedCards();
		CleanScrollWindow();
		m_title.GetComponent<Text>().text = DynamicLocalize.Translate("TITLE_DANCE_ABILITY");
		m_backToDancesButton.SetActive(false);
		m_backToRedroomButton.SetActive(true);
		foreach (DanceScript.DanceType type in DanceScript.m_dancesForPublic)
		{
			AddDanceCard(type);
		}
	}

	public bool AddDanceCard(DanceScript.DanceType danceType)
	{
		int noofObtained = DanceScript.GetNoofObtainedMovesForDance(danceType);
		// Dances with no obtained moves are skipped and return false, unless m_showEmptyDances is
		// set.
		if (!m_showEmptyDances && noofObtained == 0)
		{
			return false;
		}

		GameObject obj = Instantiate(m_dancePrefab) as GameObject; // make a clone of m_dancePrefab
		m_cloneCards.Add(obj.gameObject);

		DanceInformationPanel panel = obj.GetComponent<DanceInformationPanel>();
		if (panel != null)
		{
			panel.Populate(m_playerInventory, danceType, m_danceImages.SafeGetUnlockedLogoImage(danceType), false);
		}

		obj.SetActive(true);
		obj.transform.SetParent(m_scrollWindow.transform, false);
		obj.transform.SetAsLastSibling();

		// The lambda captures danceType, so each panel's button opens its own dance.
		panel.GetButton().onClick.AddListener(() =>
		{
			DanceButtonClicked(danceType);
		});

		return true;
	}

	private void DanceButtonClicked(DanceScript.DanceType danceType)
	{
		PopulateDanceCards(danceType);

		m_backToDancesButton.SetActive(true);
		m_backToRedroomButton.SetActive(false);
	}
}
