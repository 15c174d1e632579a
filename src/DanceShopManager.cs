/*
 * Runs the dance shop popup. It keeps a sorted copy of the dance settings, builds one
 * DanceShopSelect per dance, and sends clicks to a purchase panel for locked dances or an info
 * panel for owned ones. A dance is paid for with diamonds through PurchasePanelsHelper and the
 * player inventory, or as an in-app purchase through ShopManager's static callbacks; both paths
 * end in UnlockDance. m_lastClickedDance links a click to the later purchase callbacks, so a click
 * must set it first. Viewed dances, first opening and the fame map notice are stored in the
 * profile's DanceShopData and saved through UpdateDanceShopKV.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jurassic.Library;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Zenject;

public class DanceShopManager : MonoBehaviour
{
	[Inject] private PlayerInventory m_playerInventory = null;
	[Inject] private PurchasableItemData m_purchasableItemData;
	[Inject] private GameStateVariables m_gameStateVariables;
	[Inject] private PlayerProfile m_playerProfile;
	
	[Inject] private Match3Objectives m_match3Objectives;

	/// <summary>
	/// These three accessors are pointed at the purchase panel's GameObject by SetPanelsData before
	/// every diamond purchase.
	/// </summary>
	private PanelDataBuyConfirmationAccess m_buyConfirmation = new PanelDataBuyConfirmationAccess();
	private PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency = new PanelDataNotEnoughCurrencyAccess();
	private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();

	private static DanceShopManager ms_instance;
	/// <summary>
	/// Holds one select per cached setting, in sorted order. Entries are created on demand and
	/// reused each time the shop is set up, and are never removed.
	/// </summary>
	private List<DanceShopSelect> m_danceSelects = new List<DanceShopSelect>();

	[SerializeField]
	[Header("UI Elements")]
	private Text m_popupTitle = null;
	[SerializeField] private DynamicLocalize m_headingTextLocalize;
	[SerializeField] private I2Tags m_headingTags;
	[SerializeField] private Camera m_uiCamera;
	[SerializeField] private Transform m_danceSelectContainer;
	[SerializeField] private GameObject m_danceShopPopup;
	[SerializeField] private Button m_closeButton;
	[SerializeField] private DanceShopPurchasePanel m_purchasePanel;
	[SerializeField] private DanceInfoPanel m_danceInfoPanel;
	[SerializeField] private DanceShopSelect m_danceSelectPrefab;
	[SerializeField] private GameObject m_dimmer;
	[SerializeField] private TeleTypeText m_headingTextTeletype;
	[SerializeField] private ScrollRect m_scrollRect;

	[SerializeField]
	[Header("Others")]
	private DanceShopSettings m_settings;
	[SerializeField] private DanceCardImages m_referenceCardImages;
	[SerializeField] private DanceMoveImages m_danceMoveImages;
	[SerializeField] private DanceColourData m_danceColourData;
	[SerializeField] private GameEventRaiser m_eventRaiser;
	[SerializeField] private FtueScene m_danceShopFtue;

	/// <summary>
	/// Set when a dance card is clicked. Iap, MakePurchase, the purchase callbacks and UnlockDance
	/// all read this field without checking it.
	/// </summary>
	private DanceShopSelect m_lastClickedDance;

	private const string NEW_DANCE_TERM = "DANCE_SHOP_NEW_DANCE_TEXT";
	private const string DANCE_SELL_TERM = "DANCE_SHOP_SELL_TEXT";
	private const string ALL_DANCES_UNLOCKED_TERM = "DANCE_SHOP_ALL_DANCES_UNLOCKED";
	private const string ALL_FAME_MAP_DANCES_UNLOCKED_TERM = "ALL_FAME_MAP_DANCES_UNLOCKED";
	private const string DANCE_SHOP_DANCE_UNLOCKED_TERM = "DANCE_SHOP_DANCE_UNLOCKED";
	/// <summary>
	/// Copy of m_settings.Elements made in Start. Sorting this list reorders only the copy, and
	/// index i here matches m_danceSelects[i] after SetupAllDances.
	/// </summary>
	private List<DanceShopSettings.DanceSetting> m_cachedSettings;

	public static DanceShopManager Instance
	{
		get { return ms_instance; }
	}

	private void Awake()
	{
		m_cachedSettings = new List<DanceShopSettings.DanceSetting>();

		// Only the first instance becomes the static Instance; later ones leave it unchanged.
		if (ms_instance == null)
		{
			ms_instance = this;
		}

		m_danceShopPopup.gameObject.SetActive(false);
		m_purchasePanel.gameObject.SetActive(false);
		// The prefab reference is a scene template, so it stays hidden;
		// EnsureDanceSelectInstantiated reactivates each clone.
		m_danceSelectPrefab.gameObject.SetActive(false);
		m_danceInfoPanel.gameObject.SetActive(false);
	}

	private void Start()
	{
		m_danceInfoPanel.Initialise();
		m_cachedSettings.AddRange(m_settings.Elements);

		FtueStoreState.FTUEState currentFtueState = FtueStoreState.Instance.getSuperState();

		// During the DanceShop first-time flow the new-dance notification is not raised here, even
		// when there is something new.
		if (currentFtueState != FtueStoreState.FTUEState.DanceShop && ShouldShowShopNotification())
		{
			m_eventRaiser.RaiseEvent("ShowNewDanceNotification");
		}

		m_headingTags.SetVariable("PLAYERNAME", m_playerProfile.PlayerName, false);
	}

	private void OnDestroy()
	{
		UnsubscribeFromIapCallback();
	}

	public void OpenDanceShop()
	{
		m_danceShopPopup.gameObject.SetActive(true);
		m_uiCamera.gameObject.SetActive(true);

		FtueStoreState.FTUEState currentFTUEState = FtueStoreState.Instance.getSuperState();

		// On the very first opening the first-time flow is started and the flag is saved, and the
		// method returns before the dance list is built.
		if (!m_playerProfile.KV.DanceShopData.OpenedShop)
		{
			FtueStoreState.Instance.StartState(FtueStoreState.FTUEState.DanceShop);
			m_danceShopFtue.ResetSubstate();
			m_playerProfile.KV.DanceShopData.OpenedShop = true;
			UpdateDanceShopKV();
			return;
		}

		if (currentFTUEState != FtueStoreState.FTUEState.DanceShop)
		{
			SetupDanceShop();

			// SetupDanceShop has already picked the fame map heading at this point. Setting the
			// flag afterwards means that heading and notification appear only once.
			if (ShouldShowNotificationFromFameMap())
			{
				m_playerProfile.KV.DanceShopData.NotifiedAboutAllFameDancesUnlocked = true;
				UpdateDanceShopKV();
				m_eventRaiser.RaiseEvent("HideNewDanceNotification");
			}
		}
	}

	public void CloseDanceShop()
	{
		m_danceShopPopup.gameObject.SetActive(false);
		m_uiCamera.gameObject.SetActive(false);
		m_purchasePanel.gameObject.SetActive(false);

		// Dropping the reference means a later purchase needs a fresh click to pick a dance.
		if (m_lastClickedDance != null)
		{
			m_lastClickedDance = null;
		}
	}

	public void SetupDanceShop()
	{
		// Sorting happens before SetupAllDances because select i is filled from
		// m_cachedSettings[i].
		SortDances(m_cachedSettings);
		m_scrollRect.horizontalNormalizedPosition = 0.0f;

		bool newDanceAvailable      = SetupAllDances();

		// Heading priority: fame map notice first, then an unviewed new dance, then all dances
		// unlocked, and the sell text otherwise.
		if (ShouldShowNotificationFromFameMap())
		{
			m_headingTextLocalize.m_term = ALL_FAME_MAP_DANCES_UNLOCKED_TERM;
		}
		else if (newDanceAvailable)
		{
			m_headingTextLocalize.m_term = NEW_DANCE_TERM;
		}
		else if (AreAllDancesUnlocked())
		{
			m_headingTextLocalize.m_term = ALL_DANCES_UNLOCKED_TERM;
		}
		else
		{
			m_headingTextLocalize.m_term = DANCE_SELL_TERM;
		}

		m_headingTextLocalize.DoTranslation();
	}

	public void Iap()
	{
		// Both handlers are added for each purchase and removed on success, on failure or in
		// OnDestroy, so that each result is handled once.
		ShopManager.OnPurchaseSuccessCallback += OnIapSuccess;
		ShopManager.OnPurchaseFailedCallback  += OnIapFailed;

		ShopManager.GetInstance().BuyProduct(m_lastClickedDance.CachedSetting.IapId, false);
	}

	public void DiamondPurchase(int cost)
	{
		SetPanelsData();

		PurchasePanelsHelper.Purchase(m_buyConfirmation, m_notEnoughCurrency,
									  cost, false, true, true, MakePurchase, "DanceShopScene");
	}

	/// <summary>
	/// The buy-confirmation, not-enough-currency and purchase-failed accessors all read their panel
	/// data from the same purchase panel object.
	/// </summary>
	private void SetPanelsData()
	{
		m_buyConfirmation.SetFromObjectContainingPanelData(m_purchasePanel.gameObject);
		m_notEnoughCurrency.SetFromObjectContainingPanelData(m_purchasePanel.gameObject);
		m_purchaseFailed.SetFromObjectContainingPanelData(m_purchasePanel.gameObject);
	}

	private void ShowPurchasePanel(DanceShopSelect danceSelect)
	{
		DanceShopSettings.DanceSetting setting = danceSelect.CachedSetting;
		// Setup returns false when the dance's reward card has no purchasable item entry. In that
		// case nothing is shown and m_lastClickedDance keeps its old value.
		if (m_purchasePanel.Setup(setting, m_referenceCardImages.SafeGetLogoImage(setting.DanceType), m_danceMoveImages))
		{
			m_lastClickedDance = danceSelect;

			m_dimmer.gameObject.SetActive(true);
			m_purchasePanel.gameObject.SetActive(true);

			// DancesViewedInShop is a ';'-separated list of DanceType names. Empty pieces are
			// dropped, so "A;;B" gives [A, B].
			string[] viewedDances = m_playerProfile.KV.DanceShopData.DancesViewedInShop.Split(';');

			List<string> viewedDancesList = new List<string>();

			foreach (string viewedDance in viewedDances)
			{
				if (!string.IsNullOrEmpty(viewedDance))
				{
					viewedDancesList.Add(viewedDance);
				}
			}

			string danceString = setting.DanceType.ToString();
			var utc            = GetUtc();
			// A dance counts as new while its NewDanceEndDate, a Unix timestamp, is later than the
			// current time from GetUtc.
			bool willShowTheNewDanceText = setting.NewDanceEndDate > utc;

			// Opening a new, unviewed dance marks it viewed and saves that. The header
			// notification is hidden only if nothing else still needs it.
			if (willShowTheNewDanceText && !viewedDancesList.Contains(danceString))
			{
				viewedDancesList.Add(danceString);

				m_playerProfile.KV.DanceShopData.DancesViewedInShop = string.Join(";", viewedDancesList.ToArray());

				UpdateDanceShopKV();

				SetHeadingText(DANCE_SELL_TERM);

				if (!ShouldShowShopNotification())
				{
					m_eventRaiser.RaiseEvent("HideNewDanceNotification");
				}
			}
		}
	}

	private void ShowDanceInfoPanel(DanceShopSelect danceSelect)
	{
		m_lastClickedDance = danceSelect;

		m_dimmer.gameObject.SetActive(true);
		m_danceInfoPanel.gameObject.SetActive(true);

		m_danceInfoPanel.Setup(m_lastClickedDance.CachedSetting, m_referenceCardImages, m_danceMoveImages, m_danceColourData);
	}

	/// <summary>
	/// Passed to PurchasePanelsHelper.Purchase as its purchase action. It starts the inventory
	/// purchase of one reward card and shows the spinner, and the spinner is turned off in either
	/// inventory callback.
	/// </summary>
	private bool MakePurchase()
	{
		List<PlayerInventory.InventoryItemData> items;

		items = new List<PlayerInventory.InventoryItemData>()
				{
					new PlayerInventory.InventoryItemData(m_lastClickedDance.CachedSetting.RewardCardId, 1)
				};

		StartCoroutine(m_playerInventory.PurchaseDances(items, m_lastClickedDance.CachedSetting, OnDiamondPurchaseSuccess, OnDiamondPurchaseFailure));

		ShopManager.GetInstance().EnableSpinner(true, SpinnerManager.ActivationEnvironment.DanceShopScene);
		return true;
	}

	private void OnDiamondPurchaseSuccess()
	{
		// The matching reward dress is unlocked next to the card; this unlock passes no callbacks.
		List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>()
														{
															new PlayerInventory.InventoryItemData(m_lastClickedDance.CachedSetting.RewardDressId, 1)
														};

		StartCoroutine(m_playerInventory.UnlockItems(items, null, null));

		ShopManager.GetInstance().EnableSpinner(false, SpinnerManager.ActivationEnvironment.DanceShopScene);
		m_playerProfile.RefreshProfileBegin();

		StartCoroutine(UnlockDance());
	}

	private void OnDiamondPurchaseFailure()
	{
		ShopManager.GetInstance().EnableSpinner(false, SpinnerManager.ActivationEnvironment.DanceShopScene);
	}

	private void OnIapSuccess(PurchaseEventArgs args)
	{
		UnsubscribeFromIapCallback();

		// Only a product whose id matches the clicked dance's IapId triggers the unlock; any other
		// successful purchase is ignored here.
		if (args.purchasedProduct.definition.id == m_lastClickedDance.CachedSetting.IapId)
		{
			StartCoroutine(UnlockDance());
		}
	}

	private void OnIapFailed(Product product, PurchaseFailureReason failureReason)
	{
		UnsubscribeFromIapCallback();
	}

	/// <summary>
	/// Plays the unlock sequence. The close button stays hidden from the start until one frame
	/// after DanceBought is raised.
	/// </summary>
	private IEnumerator UnlockDance()
	{
		m_playerProfile.AddNewDanceExternally(m_playerInventory, m_lastClickedDance.CachedSetting.DanceType);

		m_dimmer.gameObject.SetActive(false);
		m_closeButton.gameObject.SetActive(false);
		m_purchasePanel.gameObject.SetActive(false);

		// Waits frame by frame until the clicked card is active in the hierarchy again before
		// animating it.
		while (!m_lastClickedDance.gameObject.activeInHierarchy)
		{
			yield return new WaitForEndOfFrame();
		}

		m_headingTextTeletype.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.3f);

		// Once owned, the card opens the info panel on click instead of the purchase panel, the
		// same as owned dances in SetupAllDances.
		m_lastClickedDance.UnlockDance(ShowDanceInfoPanel);

		m_headingTextLocalize.m_term = DANCE_SHOP_DANCE_UNLOCKED_TERM;
		m_headingTextLocalize.DoTranslation();
		m_headingTextTeletype.gameObject.SetActive(true);

		// The all-unlocked term replaces the unlocked term right away when this purchase completed
		// the set.
		if (AreAllDancesUnlocked())
		{
			m_headingTextLocalize.m_term = ALL_DANCES_UNLOCKED_TERM;
			m_headingTextLocalize.DoTranslation();
		}

		yield return new WaitForSeconds(1.5f);

		m_eventRaiser.RaiseEvent("DanceBought");

		yield return new WaitForEndOfFrame();

		m_closeButton.gameObject.SetActive(true);
	}

	private void UnsubscribeFromIapCallback()
	{
		ShopManager.OnPurchaseSuccessCallback -= OnIapSuccess;
		ShopManager.OnPurchaseFailedCallback  -= OnIapFailed;
	}

	/// <summary>
	/// Owned means the inventory holds any of the setting's reward card. With no cached settings
	/// this returns true.
	/// </summary>
	private bool AreAllDancesUnlocked()
	{
		for (int i = 0; i < m_cachedSettings.Count; i++)
		{
			if (!m_playerInventory.HasAnyOf(m_cachedSettings[i].RewardCardId))
			{
				return false;
			}
		}

		return true;
	}

	private bool ShouldShowShopNotification()
	{
		return PlayerNeedsToViewDance() || ShouldShowNotificationFromFameMap();
	}

	private bool PlayerNeedsToViewDance()
	{
		List<string> viewedDances = new List<string>();
		// Empty pieces are kept here; they do not affect the Contains checks against DanceType
		// names.
		string[] viewedDancesArray = m_playerProfile.KV.DanceShopData.DancesViewedInShop.Split(';');
		foreach (string viewedDance in viewedDancesArray)
		{
			viewedDances.Add(viewedDance);
		}

		for (int i = 0; i < m_cachedSettings.Count; i++)
		{
			var setting                 = m_cachedSettings[i];
			var utc                     = GetUtc();
			var willShowNewDanceText    = setting.NewDanceEndDate > utc;
			var danceViewedInShop       = viewedDances.Contains(setting.DanceType.ToString());
			var hasDance                = m_playerInventory.HasAnyOf(setting.RewardCardId);

			// True as soon as one dance is still in its new window, has not been viewed and is not
			// owned.
			if (willShowNewDanceText && !danceViewedInShop && !hasDance)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True only when every fame map dance is owned and at least one other dance is not owned.
	/// Example: fame dances A and B owned and shop dance C unowned gives true; owning C as well
	/// gives false. It stays false once the notice flag is saved.
	/// </summary>
	private bool ShouldShowNotificationFromFameMap()
	{
		if (m_playerProfile.KV.DanceShopData.NotifiedAboutAllFameDancesUnlocked)
		{
			return false;
		}


		bool    shouldShow = true;
		bool hasAllNonFameMapDances = true;

		for (int i = 0; i < m_cachedSettings.Count; i++)
		{
			var setting = m_cachedSettings[i];

			if (setting.UnlockableOnFameMap)
			{
				if (!m_playerInventory.HasAnyOf(setting.RewardCardId))
				{
					shouldShow = false;
					// One missing fame map dance settles the result, so the loop stops early.
					break;
				}
			}
			else
			{
				hasAllNonFameMapDances = hasAllNonFameMapDances && m_playerInventory.HasAnyOf(setting.RewardCardId);
			}
		}

		return shouldShow && !hasAllNonFameMapDances;
	}

	private bool SetupAllDances()
	{
		string[] viewedDances = m_playerProfile.KV.DanceShopData.DancesViewedInShop.Split(';');

		List<string> viewedDancesList = new List<string>();

		foreach (string viewedDance in viewedDances)
		{
			viewedDancesList.Add(viewedDance);
		}

		bool newDanceFound = false;

		for (int i = 0; i < m_cachedSettings.Count; i++)
		{
			DanceShopSettings.DanceSetting setting = m_cachedSettings[i];

			bool danceUnlocked = m_playerInventory.HasAnyOf(setting.RewardCardId);

			// Called with i rising by one, so at most one new select is created per step.
			EnsureDanceSelectInstantiated(i);

			string danceString = setting.DanceType.ToString();
			var utc = GetUtc();
			bool willShowTheNewDanceText = setting.NewDanceEndDate > utc;
			// Despite its name, danceWasViewed is true when the dance is inside its new window and
			// has not yet been viewed.
			bool danceWasViewed = willShowTheNewDanceText && !viewedDancesList.Contains(danceString);

			Color color       = m_danceColourData.GetDanceColour(setting.DanceType);
			Sprite logoSprite = m_referenceCardImages.SafeGetLogoImage(setting.DanceType);

			if (danceUnlocked)
			{
				m_danceSelects[i].SetupUpDefault(setting, logoSprite, true, willShowTheNewDanceText, danceWasViewed, color, ShowDanceInfoPanel);
			}
			else if (setting.UnlockableOnFameMap)
			{
				// Locked fame map dances get no click handler, so they cannot be bought here.
				m_danceSelects[i].SetupAsFameMapUnlockable(setting, logoSprite, willShowTheNewDanceText, color);
			}
			else
			{
				m_danceSelects[i].SetupUpDefault(setting, logoSprite, danceUnlocked, willShowTheNewDanceText, danceWasViewed, color, ShowPurchasePanel);
			}

			// Only locked dances count towards the new-dance result that chooses the heading.
			if (!danceUnlocked)
			{
				if (willShowTheNewDanceText && !viewedDancesList.Contains(danceString))
				{
					newDanceFound = true;
				}
			}
		}

		return newDanceFound;
	}

	private void EnsureDanceSelectInstantiated(int requiredIndex)
	{
		if (requiredIndex >= m_danceSelects.Count)
		{
			var instance = Instantiate(m_danceSelectPrefab, m_danceSelectContainer);

			instance.gameObject.SetActive(true);
			m_danceSelects.Add(instance);
		}
	}

	/// <summary>
	/// Resulting order: locked before owned. Among locked dances, new ones come first, with the
	/// latest end date first; then fame map dances by rising required fame; then the rest.
	/// Remaining ties use LastSortingOrder, ascending.
	/// </summary>
	private void SortDances(List<DanceShopSettings.DanceSetting> settings)
	{
		//Checks all unowned dance, compares all with each other, then checks the booleans on the dance to decide it there should be any switching of order and in what direction - y is the next setting and x is the current one
		settings.Sort((x, y) =>
		{
			int sortValue = 0;

			bool xUnlocked = m_playerInventory.HasAnyOf(x.RewardCardId);
			bool yUnlocked = m_playerInventory.HasAnyOf(y.RewardCardId);

			if (!xUnlocked && !yUnlocked)
			{
				bool xIsTemporaryNewDance = x.NewDanceEndDate > GetUtc();
				bool yIsTemporaryNewDance = y.NewDanceEndDate > GetUtc();

				if (xIsTemporaryNewDance && yIsTemporaryNewDance)
				{
					// A negative result puts x first, so a later NewDanceEndDate sorts earlier.
					if (x.NewDanceEndDate < y.NewDanceEndDate)
					{
						sortValue = 1;
					}

					if (x.NewDanceEndDate > y.NewDanceEndDate)
					{
						sortValue = -1;
					}
				}
				else if (!xIsTemporaryNewDance && yIsTemporaryNewDance)
				{
					sortValue = 1;
				}
				else if (xIsTemporaryNewDance && !yIsTemporaryNewDance)
				{
					sortValue = -1;
				}

				//Permanent dances
				else if (x.UnlockableOnFameMap && y.UnlockableOnFameMap)
				{
					var x1 = FansManager.Instance.FindFirstFameReward(x.RewardCardId);
					var y1 = FansManager.Instance.FindFirstFameReward(y.RewardCardId);

					// Example: required fame 100 against 250 gives -1, so the 100 dance is listed
					// first.
					sortValue = x1.requiredFame == y1.requiredFame ? 0 :
						(x1.requiredFame <= y1.requiredFame ? -1 : 1);
				}
				else if (!x.UnlockableOnFameMap && y.UnlockableOnFameMap)
				{
					sortValue = 1;
				}
				else if (x.UnlockableOnFameMap && !y.UnlockableOnFameMap)
				{
					sortValue = -1;
				}
			}
			else if (xUnlocked && !yUnlocked)
			{
				// An owned x returns 1, which places it after the locked y.
				sortValue = 1;
			}
			else if (!xUnlocked && yUnlocked)
			{
				sortValue = -1;
			}

			if (sortValue == 0 && x.LastSortingOrder != y.LastSortingOrder)
			{
				sortValue = x.LastSortingOrder <= y.LastSortingOrder ? -1 : 1;
			}

			return sortValue;
		});
	}
	
	/// <summary>
	/// Current game time as an int Unix timestamp, compared with each setting's NewDanceEndDate.
	/// </summary>
	private int GetUtc()
	{
		var now = GameManager.GetCurrentTime();
		var utc = now.GetUnixTimestamp();
		return utc;
	}

	public float GetQuickstepPosition()
	{
		for (int i = 0; i < m_danceSelects.Count; i++)
		{
			if (m_danceSelects[i].CachedSetting.DanceType == DanceScript.DanceType.Quickstep)
			{
				// Gives the Quickstep card's index as a fraction of the list; with 5 selects and
				// Quickstep at index 2, 2 / 4 = 0.5. Returns 1 when no select holds Quickstep.
				return i / (float)(m_danceSelects.Count - 1);
			}
		}

		return 1f;
	}

	private void UpdateDanceShopKV()
	{
		Dictionary<string, object> pairs = new Dictionary<string, object>();
		// The whole DanceShopData object is sent under one key. The update coroutine is started on
		// the OffNodeCoroutine singleton, not on this component.
		pairs.Add("DanceShopData", m_playerProfile.KV.DanceShopData);

		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.UpdateKVs(null, null, pairs));
	}

	public string GetDanceStringFromMove(string moveId)
	{
		// Quickstep is the fallback when no setting's RewardCardId matches moveId; the result is
		// the dance type name plus "_move".
		DanceScript.DanceType danceType = DanceScript.DanceType.Quickstep;

		for (int i = 0; i < m_cachedSettings.Count; i++)
		{
			DanceShopSettings.DanceSetting cachedSetting = m_cachedSettings[i];

			if (cachedSetting.RewardCardId == moveId)
			{
				danceType = cachedSetting.DanceType;
				break;
			}
		}

		return danceType + "_move";
	}

	public void SetHeadingText(string term)
	{
		m_headingTextLocalize.m_term = term;
		m_headingTextLocalize.DoTranslation();

		// The teletype heading is prepared again after the new term is translated, and
		// ShowDanceShopConvo is then raised.
		m_headingTextTeletype.Prepare();

		m_eventRaiser.RaiseEvent(EventManager.EventType.ShowDanceShopConvo.ToString());
	}
}
