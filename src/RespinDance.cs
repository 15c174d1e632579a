/*
 * Handles paid respins for either single-move training or full-dance rehearsal, whichever
 * m_coreLoopType currently selects. PaidRespin prices the respin from a per-mode purchase count
 * and hands the purchase to PurchasePanelsHelper with MakePurchase as the callback. On a
 * successful server purchase, Respin raises the UI events and sends analytics, then the count is
 * raised so the next price tier applies. Counts persist in PlayerPrefs, loaded in Start and
 * written on each purchase and on destroy.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class RespinDance : MonoBehaviour
{
	[Inject]
	private Match3Objectives m_match3Objectives;
	[Inject]
	private PlayerProfile m_playerProfile;
	[Inject]
	private PlayerInventory m_playerInventory;
	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;

	[SerializeField]
	private GameObject m_respinTrainingButton;
	[SerializeField]
	private GameObject m_respinRehearsalButton;

	[SerializeField]
	private GameManager.CoreLoopTypeEnum m_coreLoopType;

	[SerializeField]
	private ProDancerPopup m_proDancerPopup;
	[SerializeField]
	private PopupHandler m_proDancerPopupHandler;

	/// <summary>
	/// Respins bought so far in each mode; they select the price tier in SetRespinCost and are
	/// stored under the TrainingRespin and RehearsalRespin PlayerPrefs keys.
	/// </summary>
	private int m_trainingRespinCount = 0;
	private int m_rehearsalRespinCount = 0;

	/// <summary>
	/// Price of the next respin, refreshed by SetRespinCost before each use because the counts and
	/// m_coreLoopType can change between calls.
	/// </summary>
	private int m_respinCost;

	[SerializeField]
	private GameObject m_panelDataObject;
	private PanelDataBuyConfirmationAccess m_buyConfirmation = new PanelDataBuyConfirmationAccess();
	private PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency = new PanelDataNotEnoughCurrencyAccess();
	private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();

	// Use this for initialization
	void Start()
	{
		m_trainingRespinCount = PlayerPrefs.GetInt("TrainingRespin", 0);
		m_rehearsalRespinCount = PlayerPrefs.GetInt("RehearsalRespin", 0);
	}

	public void OnEnable()
	{
		// since we're manually determining which buttons to show and hide, ignore these in FTUE
		if ((FtueStoreState.IsInFTUE() == false))
		{
			int trainingAvailableObjectives = 0;
			int rehearsalAvailableObjectives = 0;
			// A dance counts toward training with at least one obtained move and toward rehearsal
			// with at least two; with one dance holding 1 move and another holding 3, training has
			// 2 candidates and rehearsal 1.
			foreach (DanceScript.DanceType currentDanceType in DanceScript.m_dancesForPublic)
			{
				List<DanceScript.MoveType> movesPoolForDance = DanceScript.GetObtainedMovesPoolForDance(currentDanceType);
				if (movesPoolForDance.Count >= 1)
				{
					trainingAvailableObjectives++;
				}
				if (movesPoolForDance.Count >= 2)
				{
					rehearsalAvailableObjectives++;
				}
			}

			// Buttons are only switched off here, never on; fewer than two candidate dances, or
			// m_useNewDance for training, hides the button.
			if (trainingAvailableObjectives < 2 || m_match3Objectives.m_useNewDance)
			{
				m_respinTrainingButton.SetActive(false);
			}

			if (rehearsalAvailableObjectives < 2)
			{
				m_respinRehearsalButton.SetActive(false);
			}

			if (m_proDancerPopup == null)
				m_proDancerPopup = FindObjectOfType<ProDancerPopup>();
		}
		else
		{
			m_respinTrainingButton.SetActive(false);
			m_respinRehearsalButton.SetActive(false);
		}
	}

    private void OnDestroy()
    {
		PlayerPrefs.SetInt("TrainingRespin", m_trainingRespinCount);
        PlayerPrefs.SetInt("RehearsalRespin", m_rehearsalRespinCount);
	}

	public void PaidRespin()
	{
		SetRespinCost();

		m_buyConfirmation.SetFromObjectContainingPanelData(m_panelDataObject);
		m_notEnoughCurrency.SetFromObjectContainingPanelData(m_panelDataObject);
		m_purchaseFailed.SetFromObjectContainingPanelData(m_panelDataObject);
		// MakePurchase is passed in as the purchase callback, so PurchasePanelsHelper decides
		// whether and when it runs.
		PurchasePanelsHelper resultHelper = PurchasePanelsHelper.Purchase(m_buyConfirmation, m_notEnoughCurrency, m_respinCost, false, false, true, MakePurchase, "respin");

		if( resultHelper.IsNotEnoughCurrencyPanel() == false )
		{
			m_proDancerPopupHandler.EndOnHold();
		}
	}

	private bool MakePurchase()
	{
		bool successful = false;
		// StartCoroutine runs PurchaseRespin only up to its first yield before returning, so
		// successful is true on return only if the success callback ran within that first step.
		StartCoroutine(m_playerProfile.PurchaseRespin(() =>
		{
			// Respin runs before the counter is raised, so its analytics report the count and
			// price this purchase was made at.
			Respin();
			if (m_coreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
			{
				m_trainingRespinCount++;
				PlayerPrefs.SetInt("TrainingRespin", m_trainingRespinCount);
			}
			else if (m_coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
			{
				m_rehearsalRespinCount++;
				PlayerPrefs.SetInt("RehearsalRespin", m_rehearsalRespinCount);
			}
			successful = true;
		}, () =>
		{
			// On failure the failed-purchase panel is shown with the attempted cost and
			// OpenRedRoomProDancer is raised; the counters stay unchanged.
			PurchasePanelsHelper resultHelper = PurchasePanelsHelper.PurchaseFailed(m_purchaseFailed, m_respinCost);
			BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenRedRoomProDancer);
		}, m_coreLoopType));

		return successful;
	}

	public void Respin()
	{
		// Read before the events are raised so it can be set beside the dance read again for
		// new_dance below.
		string previousDance = m_match3Objectives.m_objectiveLists[m_coreLoopType].m_danceType.ToString();

		switch (m_coreLoopType)
		{
			case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
				BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseRedRoomProDancer);
				BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenRespinTraining);
				break;
			case GameManager.CoreLoopTypeEnum.FullDanceTraining:
				BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseRedRoomProDancer);
				BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenRespinRehearsal);
				break;
		}

		int currentPurchaseCount = -1;
		if (m_coreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
		{
			currentPurchaseCount = m_trainingRespinCount;
		}
		else if (m_coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
		{
			currentPurchaseCount = m_rehearsalRespinCount;
		}

		// When called from MakePurchase the count has not yet been raised, so gems_out matches the
		// price just charged.
		SetRespinCost();

		Dictionary<string, object> analyticsData = new Dictionary<string, object>()
		{
			{ "gem_balance", m_playerProfile.HardCurrency },
			{ "gems_out", m_respinCost },
			{ "dance_type", m_coreLoopType.ToString() },
			{ "purchase_count", currentPurchaseCount },
			{ "previous_dance", previousDance },
			{ "new_dance", m_match3Objectives.m_objectiveLists[m_coreLoopType].m_danceType.ToString() },
		};

		AnalyticsManager.Instance.SendAnalytics("purchaseRespin", analyticsData);
	}

	private void SetRespinCost()
	{
		// Tiers follow purchases in the current mode: 0 gives respinCost1, 1 gives respinCost2, 2
		// gives respinCost3, 3 or more gives respinCost4. After two training respins the next one
		// costs respinCost3. Any other mode keeps the count at 0 and pays respinCost1.
		int currentPurchaseCount = 0;
		if (m_coreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
		{
			currentPurchaseCount = m_trainingRespinCount;
		}
		else if (m_coreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
		{
			currentPurchaseCount = m_rehearsalRespinCount;
		}

		if( currentPurchaseCount == 0 )
			m_respinCost = m_galvodorApiGeneral.ServerInfo.respinCost1;
		else if (currentPurchaseCount == 1)
			m_respinCost = m_galvodorApiGeneral.ServerInfo.respinCost2;
		else if (currentPurchaseCount == 2)
			m_respinCost = m_galvodorApiGeneral.ServerInfo.respinCost3;
		else
			m_respinCost = m_galvodorApiGeneral.ServerInfo.respinCost4;
	}

	public void SetTraining()
	{
		m_coreLoopType = GameManager.CoreLoopTypeEnum.SingleMoveTraining;
	}

	public void SetRehearsal()
	{
		m_coreLoopType = GameManager.CoreLoopTypeEnum.FullDanceTraining;
	}

	/// <summary>
	/// Appends the current respin price to builder; the variable argument is not read.
	/// </summary>
	public void I2RespinCost(string variable, StringBuilder builder)
	{
		SetRespinCost();
        builder.Append(m_respinCost.ToString());
	}

	/// <summary>
	/// Appends the localized name of the dance in m_coreLoopType's objective list; the variable
	/// argument is not read.
	/// </summary>
	public void I2DanceType(string variable, StringBuilder builder)
	{
		string danceName = DanceScript.DanceToDanceName(m_match3Objectives.m_objectiveLists[m_coreLoopType].m_danceType);
		danceName = DynamicLocalize.Translate(danceName, null);
		builder.Append(danceName);
	}
}
