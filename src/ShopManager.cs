/*
 * Runs the in-app store: it finds out which products to sell, registers them with Unity IAP,
 * builds the shop buttons and offer tags, and completes purchases. A refresh asks the DeltaDNA
 * "StoreData" engagement for a schedule URL, picks the active schedule window to get the
 * product-list URL and offer end time, downloads the products (or uses the serialized defaults),
 * copies store ids from the Galvodor API, and then initialises Unity Purchasing. When Unity IAP
 * reports it is ready, OnInitialized builds the UI. A purchase goes from BuyProduct to
 * ProcessPurchase, which starts ValidatePurchase; that coroutine posts the receipt to the backend,
 * updates the profile, records analytics and confirms the transaction. The m_initialising flag is
 * shared by every refresh path so only one refresh runs at a time.
 */
using Facebook.Unity;
using FullInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using BRIBERO;
using Zenject;

/// <summary>
/// Unity IAP calls this class back through IStoreListener: OnInitialized or OnInitializeFailed
/// after each UnityPurchasing.Initialize, ProcessPurchase for each delivered transaction, and
/// OnPurchaseFailed.
/// </summary>
public class ShopManager : BaseBehavior, IStoreListener
{
	/// <summary>
	/// Raised only from ValidatePurchase when the backend profile update succeeded, just before the
	/// pending purchase is confirmed.
	/// </summary>
	public static event Action<PurchaseEventArgs> OnPurchaseSuccessCallback;
	/// <summary>
	/// Raised last in OnPurchaseFailed, after the spinner is hidden and the failure analytics are
	/// sent.
	/// </summary>
	public static event Action<Product, PurchaseFailureReason> OnPurchaseFailedCallback;
	/// <summary>
	/// Raised by BuyProduct when a non-consumable already has a receipt; the purchase is still
	/// initiated afterwards.
	/// </summary>
	public static event Action OnProductAlreadyPurchasedCallback;
	/// <summary>
	/// Receives the result that the Apple restore callback reports.
	/// </summary>
	public static event Action<bool> OnRestorePurchasesCallback;

	/// <summary>
	/// JSON shape read by JsonUtility in FetchSchedule; the raw text is also cached in
	/// StoreSchedule.json.
	/// </summary>
	[Serializable]
	public class Schedule
	{
		public List<ScheduleItem> schedule;
		public bool success;
	}

	[Serializable]
	public class ScheduleItem
	{
		/// <summary>
		/// Unix seconds. A window is active only strictly inside startTime..startTime+duration:
		/// with startTime 1000 and duration 600 it is active for 1000 &lt; t &lt; 1600, and 1600
		/// becomes the offer end time.
		/// </summary>
		public int startTime;
		public int duration;
		/// <summary>
		/// URL of the product list for this window; it becomes m_storeSource.
		/// </summary>
		public string offers = string.Empty;
	}

	[Serializable]
	public class IapItem
	{
		/// <summary>
		/// For the first item this is the gem count shown on the button and used for the gem
		/// flight.
		/// </summary>
		public int quantity;
		public string gacha;
		/// <summary>
		/// "hardcurrency" items are gems. Any other type makes ValidatePurchase sync the inventory,
		/// and types containing "MOVECARD" are reported as move cards.
		/// </summary>
		public string type = "hardcurrency";
	}

	[Serializable]
	public class IapProduct
	{
		/// <summary>
		/// Unity IAP product id. idOriginal names the undiscounted product used to work out the
		/// discount percentage, and storeId is overwritten from the Galvodor list.
		/// </summary>
		public string id;
		public string idOriginal;
		public string storeId;
		public List<IapItem> items;
		/// <summary>
		/// Percentage of extra gems; any nonzero value makes the product an extra-free offer,
		/// unless offerDiscount takes precedence.
		/// </summary>
		public float offerExtraFree;
		public bool offerDiscount;
		/// <summary>
		/// Key into m_productUISetup that selects the button this product is drawn on.
		/// </summary>
		public string buttonTag = string.Empty;
	}

	[Serializable]
	public class IapBlob
	{
		public bool success;
		public List<IapProduct> iaps;
		/// <summary>
		/// Drives the countdown object and whether offer tags follow the offer flags.
		/// </summary>
		public bool displayOffer;
	}

	/// <summary>
	/// The Unity IAP receipt JSON; only Payload is read from it.
	/// </summary>
	[Serializable]
	private class ReceiptBlob
	{
		public string Payload;
	}

	/// <summary>
	/// Request body for the backend purchase endpoint; id is filled in after construction with the
	/// product definition id.
	/// </summary>
	[Serializable]
	class ReceiptBlobGalvodorApi
	{
		public string payload;
		public string transactionId;
		public string id;

		public ReceiptBlobGalvodorApi(ReceiptBlob blob, string tId)
		{
			payload = blob.Payload;
			transactionId = tId;
		}
	}

	[Serializable]
	class ReceiptBlobGalvodorApiAmazonPayload
	{
		public string receiptId;
		public string userId;
		public bool isSandbox;
		public string productId;
	}

	/// <summary>
	/// The receipt payload parsed into json and signature, which are sent as the transaction
	/// receipt fields in the DeltaDNA event.
	/// </summary>
	[Serializable]
	class ReceiptBlobGalvodorApiGooglePayload
	{
		public string json;
		public string signature;
	}

	[Serializable]
	public class ProductUISetup
	{
		public GameObject m_button;
	}
	
	public enum ShopPanelType
	{
		GemShop,
		BundleShop,
		OfferShop
	}

	public enum TransactionOrigin
	{
		Shop,
		Wardrobe,
		Match3,
		Gacha,
		Energy
	}
	
	[Serializable]
	public class PurchasedGacha
	{
		public string GachaType;
		public GalvodorApiGacha.GachaRewards GachaRewards;
	}

	/// <summary>
	/// Profile data returned by the purchase call; it is handed to UpdateProfile, and its gacha
	/// list becomes rewards for OfferShop purchases.
	/// </summary>
	[Serializable]
	public class PurchaseResponse : PlayerProfile.ProfileBlob
	{
		public List<PurchasedGacha> gacha;
	}

	/// <summary>
	/// Buttons keyed by buttonTag. GetProductSetup also tries a product id as the key first.
	/// </summary>
	[SerializeField]
	XDictionary<string, ProductUISetup> m_productUISetup = null;

	/// <summary>
	/// Current product list, either downloaded or m_defaultProducts. In the fallback case it is the
	/// serialized list itself, not a copy, so storeId updates also land in the defaults.
	/// </summary>
	List<IapProduct> m_products = null;
	/// <summary>
	/// Set by UpdateTriggeredOffers. These are registered with the store next to m_products and
	/// searched by FindGalvodorProduct while in OfferShop mode.
	/// </summary>
	List<IapProduct> m_triggeredOffers;
	[SerializeField]
	List<IapProduct> m_defaultProducts = null;
	/// <summary>
	/// Unix seconds; Update starts a new refresh once the current time passes it.
	/// </summary>
	int m_offerEndTime = 0;
	bool m_displayOffer = false;

	/// <summary>
	/// Intended tag states, applied to the registered tags by UpdateOfferTagVisibility.
	/// </summary>
	bool m_showDiamondOfferTag = false;
	bool m_showBundleOfferTag = false;

	/// <summary>
	/// Tags registered through SetOfferTagToEnable; entries that compare equal to null are pruned
	/// during visibility updates.
	/// </summary>
	List<ShopOfferTag> m_offerTag = null;

	[SerializeField]
	GameObject m_shopPanel = null;

	[SerializeField]
	GameObject m_bundlePanel = null;
	
	[SerializeField]
	GameObject m_offerPanel = null;

	[SerializeField]
	GemFlyer m_gemFlyer = null;

	[SerializeField]
	GemFlyerBurst m_gemFlyerBurst = null;

	[SerializeField]
	Camera m_ShopParticleCamera = null;

	[SerializeField]
	GameObject m_gemFlyerTarget = null;

	[SerializeField]
	CurrencyGemTargetPanel m_gemTargetPanel = null;

	[SerializeField]
	GameObject m_shopCanvas = null;

	[SerializeField]
	ShopBundleManager m_shopBundleManager = null;

	[SerializeField]
	Button m_bundlePopupCloseButton = null;

	[SerializeField]
	SpinnerManager m_spinnerManager = null;

	IStoreController m_storeController;
	IExtensionProvider m_storeExtensionProvider;
	
	/// <summary>
	/// Set by Initialise and cleared only by OnInitialized or OnInitializeFailed; while it is set
	/// no new refresh starts and CheckValidBundle reports false.
	/// </summary>
	bool m_initialising = false;
	ShopPanelType m_shopPanelType = ShopPanelType.GemShop;
	/// <summary>
	/// Product-list URL chosen by FetchSchedule; null or empty means PopulateProducts downloads
	/// nothing.
	/// </summary>
	string m_storeSource = string.Empty;
	/// <summary>
	/// Cleared by BuyProduct and set by ValidatePurchase, so a second delivery of the same
	/// transaction id is ignored.
	/// </summary>
	string m_currentTransactionID;
	/// <summary>
	/// Currency code captured at BuyProduct, used when the purchased product's metadata has none.
	/// </summary>
	string m_purchasingCurrencyCode;
	public bool m_disableAfterSpinner = false;

	[SerializeField]
	GameObject m_offerCoundown = null;

	//Analytics
	bool m_notEnoughCurrencyFlow;

	[Inject]
	PlayerProfile m_playerProfile = null;
	[Inject]
	GalvodorApiAdapter m_galvodorApiAdapter = null;
	[Inject]
	AnalyticsHelper m_analyticsHelper = null;
	[Inject]
	PlayerInventory m_playerInventory = null;
	[Inject]
	GameStateVariables m_gameStateVariables = null;

	/// <summary>
	/// The first instance to Awake keeps the slot; only that instance's OnDestroy clears it.
	/// </summary>
	static ShopManager ms_instance = null;

	void Awake()
	{
		if (ms_instance == null)
		{
			ms_instance = this;
		}
	}

	void OnDestroy()
	{
		if (ms_instance == this)
		{
			ms_instance = null;
		}
	}

	public static ShopManager GetInstance()
	{
		return ms_instance;
	}

	/// <summary>
	/// Recomputes which bundle should show. If it differs from the current one and exists, its
	/// button is rebuilt and the bundle tag follows m_displayOffer; no bundle clears the tag flag.
	/// The result re-reads the current bundle after any rebuild and is false while initialising.
	/// </summary>
	public bool CheckValidBundle()
	{
		if (!m_initialising)
		{
			IapProduct newBundle = m_shopBundleManager.GetCurrentBundle();
			IapProduct bundleToCheck = m_shopBundleManager.FindBundleToShow(m_products);
			if (bundleToCheck != newBundle)
			{
				if (bundleToCheck != null)
				{
					GenerateProductUI(bundleToCheck);

					m_showBundleOfferTag = m_displayOffer;
					UpdateOfferTagVisibility();
				}
			}
			if (bundleToCheck == null)
			{
				m_showBundleOfferTag = false;
			}
		}

		return !m_initialising && m_shopBundleManager.GetCurrentBundle() != null;
	}

	public void EnterBundleAnalytic(string fromWhere, bool offerClicked)
	{
		m_shopBundleManager.EnterBundleAnalytic (fromWhere, offerClicked);
	}

	/// <summary>
	/// The stored type also decides which product list FindGalvodorProduct searches and which
	/// branches ValidatePurchase takes.
	/// </summary>
	public void SetShopPanelType(ShopPanelType type)
	{
		m_shopPanelType = type;
		EnableShopPanel();
	}
	
	/// <summary>
	/// Manual refresh with the same guards as Update: no refresh while one is running or while
	/// offline.
	/// </summary>
	public void RefreshOffers()
	{
		if(!m_initialising && Application.internetReachability != NetworkReachability.NotReachable)
			StartCoroutine(Initialise());
	}

	/// <summary>
	/// Checked every frame. A refresh starts when the store is not ready or the offer window has
	/// expired; m_initialising keeps a second coroutine from starting. DeltaDNA must have started
	/// because Initialise requests an engagement from it.
	/// </summary>
	private void Update()
	{
		if (DeltaDNA.DDNA.Instance.HasStarted)
		{
			// Current time as Unix seconds, compared with m_offerEndTime.
			double currentTime = (GameManager.GetCurrentTime() - new DateTime(1970, 1, 1)).TotalSeconds;
			if (!IsInitialised() || currentTime > m_offerEndTime)
			{
				if (!m_initialising && Application.internetReachability != NetworkReachability.NotReachable)
				{
					StartCoroutine(Initialise());
				}
			}
		}
	}

	/// <summary>
	/// Regaining focus forces a refresh, even if the offer window has not expired.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		if (DeltaDNA.DDNA.Instance.HasStarted)
		{
			if (!m_initialising)
			{
				if (hasFocus && Application.internetReachability != NetworkReachability.NotReachable)
				{
					StartCoroutine(Initialise());
				}
			}
		}
	}

	/// <summary>
	/// Fetches the schedule from source, caches good responses, and falls back to the cached copy
	/// otherwise. It then takes the first active window as the store URL and end time.
	/// </summary>
	IEnumerator FetchSchedule(string source)
	{
		string scheduleJSON = null;
		// While the bundle panel is open the current source is kept and the end time is pushed 60
		// seconds later. Otherwise the source is cleared, so a schedule with no active window
		// leaves no product URL.
		if(m_bundlePanel.activeInHierarchy){
			m_offerEndTime += 60;
		}
		else{
			m_storeSource = null;
		}
		// Defers the rest by one frame.
		yield return null;
		if (!string.IsNullOrEmpty(source))
		{
			var www = new WWW(source);
			yield return www;
			scheduleJSON = www.text;
		}

		Schedule blob = new Schedule();
		// A body starting with '<' is markup rather than JSON and is treated like a failed
		// download.
		if (!string.IsNullOrEmpty(scheduleJSON) && scheduleJSON[0] != '<')
		{
			blob = JsonUtility.FromJson<Schedule>(scheduleJSON);
			Save("StoreSchedule.json", scheduleJSON);
		}
		else // failed
		{
			// Falls back to the last schedule saved by a successful download.
			scheduleJSON = Load("StoreSchedule.json");
			blob = JsonUtility.FromJson<Schedule>(scheduleJSON);
		}
		// determine what to use for the store URL
		double currentTime = (GameManager.GetCurrentTime() - new DateTime(1970, 1, 1)).TotalSeconds;
		// The first window containing the current time wins. Windows after it are not checked.
		if (blob != null && blob.success)
		{
			foreach (ScheduleItem item in blob.schedule)
			{
				if(currentTime > item.startTime && currentTime < ((item.startTime) + item.duration))
				{
					m_storeSource = item.offers;
					m_offerEndTime = (item.startTime + item.duration);
					break;
				}
			}
		}
		else
		{
			// Without a usable schedule there is no product URL, and the end time is set 60
			// seconds ahead so Update retries in a minute.
			m_storeSource = null;
			m_offerEndTime = (int) (currentTime + 60);
		}
	}

	/// <summary>
	/// Loops until the Galvodor store-id list comes back with success. Each pass reloads the
	/// product list from m_storeSource (or the defaults), then copies storeId onto local products
	/// with a matching id. The Galvodor blob goes to OfferTriggerManager on every pass, including
	/// failed ones.
	/// </summary>
	IEnumerator PopulateProducts()
	{
		string IAPsJSON = null;
		bool success = false;

		yield return null;
		while(!success)
		{
			double currentTime = (GameManager.GetCurrentTime() - new DateTime(1970, 1, 1)).TotalSeconds;

			if (!string.IsNullOrEmpty(m_storeSource))
			{
				var www = new WWW(m_storeSource);
				yield return www;
				IAPsJSON = www.text;
			}

			// A blob that is never parsed keeps success false and drops into the default branch.
			IapBlob blob = new IapBlob();
			if (!string.IsNullOrEmpty(IAPsJSON) && IAPsJSON[0] != '<')
			{
				blob = JsonUtility.FromJson<IapBlob>(IAPsJSON);
			}

			// If neither a downloaded list nor defaults exist, m_products keeps its previous
			// value.
			if (blob.success)
			{
				m_products = blob.iaps;
				m_displayOffer = blob.displayOffer;
			}
			else if (m_defaultProducts != null)
			{
				m_products = m_defaultProducts;
				m_displayOffer = false;
				// Defaults expire after 60 seconds so Update retries the remote list.
				m_offerEndTime = (int)(currentTime + 60);
			}
			
			string skuString = "/USA";
			// The request path always ends in "/USA".
			GalvodorApiOperation operation = m_galvodorApiAdapter.Download("/iaps/" + m_playerProfile.StoreGalvodorId + skuString, null, null, null);
			yield return StartCoroutine(operation);
			IapBlob nebulaBlob = operation.DeserializeResponse<IapBlob>();
			if (nebulaBlob != null && nebulaBlob.success)
			{
				foreach (IapProduct iap in nebulaBlob.iaps)
				{
					// Galvodor entries with no local product are ignored; local products without a
					// match keep their previous storeId.
					IapProduct localproduct = m_products.Find(x => x.id == iap.id);
					if (localproduct != null)
					{
						localproduct.storeId = iap.storeId;
					}
				}
				success = true;
			}

			OfferTriggerManager.Instance.SetNebulaBlob(nebulaBlob);
		}
	}
	
	/// <summary>
	/// Builds buttons for every non-bundle product plus the single bundle chosen by
	/// ShopBundleManager; other bundles are skipped. The tag flags are collected during the loop
	/// and then applied to the tags in one step.
	/// </summary>
	void GenerateUI()
	{
		if (m_offerCoundown != null)
		{
			m_offerCoundown.SetActive(m_displayOffer);
		}
		
		IapProduct bundleToShow = m_shopBundleManager.FindBundleToShow(m_products);
		bool showDiamondOfferTag = false;
		bool showBundleOfferTag = false;
		foreach (IapProduct product in m_products)
		{
			var type = m_shopBundleManager.GetBundleType(product);
			bool addBundle = type == ShopBundleManager.BundleType.NotBundle || product == bundleToShow;
			if (addBundle)
			{
				if (product == bundleToShow)
				{
					showBundleOfferTag = m_displayOffer;
				}
				else if (product.offerDiscount ||  product.offerExtraFree != 0)
				{
					showDiamondOfferTag = m_displayOffer;
				}
				GenerateProductUI(product);
			}
		}
		m_showDiamondOfferTag = showDiamondOfferTag;
		m_showBundleOfferTag = showBundleOfferTag;
		UpdateOfferTagVisibility();
	}

	/// <summary>
	/// Hides each bundle tag and its countdown when the current bundle contains an item whose type
	/// equals itemId, and clears the bundle flag so later visibility updates keep it hidden.
	/// </summary>
	public void HideBundleIfItemPurchased(string itemId)
	{
		if (m_offerTag != null)
		{
			for (int i = m_offerTag.Count - 1; i >= 0; i--)
			{
				if (m_offerTag [i] != null) {
					if (m_offerTag [i].TagType == ShopOfferTag.ShopOfferTagType.BundleOffer) {
						IapProduct newBundle = m_shopBundleManager.GetCurrentBundle ();
						if (newBundle != null) {
							for (int j = 0; j < newBundle.items.Count; ++j) {
								if (newBundle.items [j].type.Equals (itemId)) {
									m_offerTag [i].gameObject.SetActive (false);
									m_offerTag [i].m_countdown.SetActive (false);
									m_showBundleOfferTag = false;
									break;
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the tag flags to each registered tag. It walks backwards so RemoveAt does not skip
	/// the next entry. Conversion bundles are always shown, without a countdown. A visible bundle
	/// tag sends a show analytic named after its scene.
	/// </summary>
	public void UpdateOfferTagVisibility()
	{
		if (m_offerTag != null)
		{
			for (int i = m_offerTag.Count - 1; i >= 0; i--)
			{
				// Unity's equality makes destroyed tags compare equal to null, so they fall
				// through to the removal branch.
				if (m_offerTag [i] != null) {
					switch (m_offerTag [i].TagType) {
					case ShopOfferTag.ShopOfferTagType.DiamondOffer:
						m_offerTag [i].gameObject.SetActive (m_showDiamondOfferTag);
						break;
					case ShopOfferTag.ShopOfferTagType.BundleOffer:
						bool isConversion = m_shopBundleManager.GetCurrentBundle() != null && m_shopBundleManager.GetBundleType(m_shopBundleManager.GetCurrentBundle()) == ShopBundleManager.BundleType.ConversionBundle;

						m_offerTag [i].gameObject.SetActive (m_showBundleOfferTag || isConversion);
						m_offerTag [i].m_countdown.SetActive (!isConversion);

						if (m_showBundleOfferTag && m_offerTag [i].gameObject.activeInHierarchy) {
							m_shopBundleManager.ShowBundleAnalytic (m_offerTag [i].gameObject.scene.name);
						}
						break;
					}

					// Called once per live tag; the PlayerPrefs check in ForceShowOffer stops it
					// from opening the same bundle twice.
					ForceShowOffer ();
				}
				else
				{
					m_offerTag.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// Outside the first-time flow, opens the bundle screen automatically once for each new bundle
	/// id, remembered under "LastOfferSeen" in PlayerPrefs.
	/// </summary>
	void ForceShowOffer()
	{
		if (!FtueStoreState.IsInFTUE())
		{
			IapProduct bundleToShow = m_shopBundleManager.GetCurrentBundle ();
			if (bundleToShow != null) {
				if (PlayerPrefs.GetString ("LastOfferSeen", string.Empty) != bundleToShow.id) {
					Singleton<GameManager>.Instance.m_eventManager.RaiseEvent (this, EventManager.EventType.HideTopBar);
					ShopScreenManager.ShowBundle ("Forced");
					PlayerPrefs.SetString ("LastOfferSeen", bundleToShow.id);
				}
			}
		}
	}
	
	/// <summary>
	/// Configures the button mapped to product.buttonTag; products without a mapping or adapter are
	/// skipped. The store controller must be initialised, and items must have at least one entry,
	/// because the first item's quantity is read.
	/// </summary>
	void GenerateProductUI(IapProduct product)
	{
		string productId = product.id;

		ProductUISetup setup = null;
		if (m_productUISetup.TryGetValue(product.buttonTag, out setup))
		{
			GameObject button = setup.m_button;
			ShopProductAdapter adapter = button != null ? button.GetComponent<ShopProductAdapter>() : null;
			if (adapter != null)
			{
				Product playerProduct = m_storeController.products.WithID(productId);
				int iapQuantity = product.items[0].quantity;

				if (product.offerDiscount)
				{
					if (product.idOriginal != null)
					{
						Product oldProduct = m_storeController.products.WithID(product.idOriginal);
						Product product2 = m_storeController.products.WithID(product.id);
						if (product2 != null && oldProduct != null)
						{
							float oldPrice = (float)oldProduct.metadata.localizedPrice;
							float priceAfterConversion = (float)product2.metadata.localizedPrice;
							// Rounded discount percentage: an old price of 10.00 and a new price
							// of 7.49 give 74.9 + 0.5 = 75.4, then 75, so the button shows 25.
							int discountPercentage = 100 - (int)((priceAfterConversion / oldPrice * 100f) + 0.5);
							adapter.SetupOfferDiscount(discountPercentage);
							adapter.m_offerDiscount.m_amountOld.text = oldProduct.metadata.localizedPriceString;
						}
					}
				}
				else if (product.offerExtraFree != 0)
				{
					adapter.SetupOfferExtraFree((int)product.offerExtraFree);
					// Adds the extra percentage, then rounds up to a multiple of 5: 110 gems with
					// 25 extra give 137.5, then 27.5 fives, rounded up to 28, so 140 is shown.
					int newIapQuantity = Mathf.CeilToInt((iapQuantity * (product.offerExtraFree + 100) / 100) / 5f) * 5;
					adapter.m_offerExtraFree.m_amountNew.text = newIapQuantity.ToString();
				}
				else
				{
					adapter.SetupDefault();
				}

				adapter.SetupFromProduct(product, playerProduct);

				if (adapter.m_productButton != null)
				{
					// Clearing first keeps repeated rebuilds from stacking handlers, so one click
					// starts one purchase.
					adapter.m_productButton.onClick.RemoveAllListeners();
					adapter.m_productButton.onClick.AddListener(() => BuyProduct(productId, false));
				}
			}
		}
	}

	/// <summary>
	/// Sets the busy flag and asks DeltaDNA for the "StoreData" engagement. The coroutine ends at
	/// once; the rest of the refresh runs in the callback, which reads parameters.source and starts
	/// Setup.
	/// </summary>
	IEnumerator Initialise() 
	{
		m_initialising = true;

		DeltaDNA.Engagement engagement = new DeltaDNA.Engagement("StoreData");
		DeltaDNA.DDNA.Instance.RequestEngagement(engagement, delegate(Dictionary<string, object> response)
			{
				string source = null;
				object val;
				if (response != null && response.TryGetValue("parameters", out val))
				{
					Dictionary<string, object> headers = val as Dictionary<string, object>;
					// When "parameters" or "source" is absent, source stays null and FetchSchedule
					// skips the download and uses the cache.
					object iapSource = (object) 0;
					if (headers.TryGetValue("source", out iapSource))
					{
						source = iapSource.ToString();
					}
				}
				StartCoroutine(Setup(source));
			});
		yield break;
	}

	/// <summary>
	/// Order matters: FetchSchedule sets m_storeSource, PopulateProducts reads it, and the products
	/// must exist before they are registered with Unity IAP.
	/// </summary>
	IEnumerator Setup(string source)
	{
		yield return StartCoroutine (FetchSchedule (source));
		yield return StartCoroutine (PopulateProducts ());
		SetupUnityPuchasing ();
	}

	/// <summary>
	/// Re-initialises Unity Purchasing with both lists; m_products must already be set because it
	/// is iterated unconditionally.
	/// </summary>
	public void UpdateTriggeredOffers(List<IapProduct> newTriggeredOffers)
	{
		m_triggeredOffers = newTriggeredOffers;
		SetupUnityPuchasing();
	}

	/// <summary>
	/// Each call triggers OnInitialized or OnInitializeFailed, which ends the busy state.
	/// </summary>
	void SetupUnityPuchasing()
	{
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		
		AddProductsToBuilder(builder, m_products);
		
		if (m_triggeredOffers != null)
		{
			AddProductsToBuilder(builder, m_triggeredOffers);
		}

		UnityPurchasing.Initialize(this, builder);
	}

	/// <summary>
	/// Non-bundles are registered as consumables and every bundle type as non-consumable, each
	/// mapped to its storeId for the profile's store name.
	/// </summary>
	void AddProductsToBuilder(ConfigurationBuilder builder, List<IapProduct> products)
	{
		foreach (IapProduct iapProduct in products)
		{
			switch (m_shopBundleManager.GetBundleType(iapProduct))
			{
				case ShopBundleManager.BundleType.NotBundle:
					builder.AddProduct(iapProduct.id, ProductType.Consumable, new IDs { { iapProduct.storeId, m_playerProfile.StoreName } });
					break;
				default:
					builder.AddProduct(iapProduct.id, ProductType.NonConsumable, new IDs { { iapProduct.storeId, m_playerProfile.StoreName } });
					break;
			}
		}
	}

	/// <summary>
	/// Completes one delivered transaction. It builds the backend receipt, posts it, updates the
	/// profile, syncs the inventory when non-gem items were bought, refreshes bundle state, records
	/// analytics, and confirms only if the profile update succeeded.
	/// </summary>
	IEnumerator ValidatePurchase(PurchaseEventArgs args)
	{
		ReceiptBlob receiptBlob = JsonUtility.FromJson<ReceiptBlob> (args.purchasedProduct.receipt);
		ReceiptBlobGalvodorApi blobGalvodor = new ReceiptBlobGalvodorApi(receiptBlob, args.purchasedProduct.transactionID);
		ReceiptBlobGalvodorApiGooglePayload androidPayload = JsonUtility.FromJson<ReceiptBlobGalvodorApiGooglePayload>(blobGalvodor.payload);
		blobGalvodor.id = args.purchasedProduct.definition.id;
		string receipt = JsonUtility.ToJson(blobGalvodor);

		// A receipt without a payload is confirmed immediately, with no backend call and no
		// reward.
		if (string.IsNullOrEmpty(blobGalvodor.payload))
		{
			m_storeController.ConfirmPendingPurchase (args.purchasedProduct);
			yield break;
		}

		// Unity IAP can deliver the same transaction again; the repeat exits while this id is
		// still current.
		bool duplicateTransaction = m_currentTransactionID == args.purchasedProduct.transactionID && m_currentTransactionID != null;

		if (duplicateTransaction)
		{
			yield break;
		}
		
		m_currentTransactionID = args.purchasedProduct.transactionID;

		// Snapshot used to derive gems received: 250 before and 750 after gives 500, which is
		// reported as virtual currency and added to totalGoldBought.
		int tempHardCurrency = m_playerProfile.HardCurrency;
		
		GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", "/profiles/"+ m_playerProfile.Profile +"/purchase/" + m_playerProfile.StoreGalvodorId, receipt, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
		yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));
		
		PurchaseResponse response = operation.DeserializeResponse<PurchaseResponse> ();

		// This result gates the success callback and the confirmation; on false the transaction is
		// left pending.
		bool profileUpdateResult = m_playerProfile.UpdateProfile(response);
		
		//Check if we need to update inventory. for LevelPass + gem packages nope, but for Dance or Wardrobe packages yes.
		IapProduct galvodorProduct = FindGalvodorProduct(args.purchasedProduct);
		bool inventorySyncRequired = false;
		// FindGalvodorProduct returns null when the id is not in the list for the current panel
		// type. In that case this loop throws and the coroutine stops before confirmation.
		for (int y = 0; y < galvodorProduct.items.Count; ++y)
		{
			if (galvodorProduct.items[y].type != "hardcurrency")
			{
				inventorySyncRequired = true;
				break;
			}
		}
		if (inventorySyncRequired)
		{
			yield return StartCoroutine(m_playerInventory.Sync());
		}

		// After a bundle purchase the popup is closed, the bundle's rewards are triggered, and the
		// bundle and tags are re-evaluated.
		if(m_shopPanelType == ShopPanelType.BundleShop){
			m_bundlePopupCloseButton.onClick.Invoke ();
		
			IapProduct bundleToRefresh = m_shopBundleManager.GetCurrentBundle();
			if (bundleToRefresh != null)
			{
				Singleton<GameManager>.Instance.m_galvodorApiGacha.TriggerBundle (bundleToRefresh);
			}
			CheckValidBundle ();
			UpdateOfferTagVisibility ();
		}

		int convertedCurrency = 0;
		// Falls back to the currency code captured when the purchase started.
		string currencyCode = args.purchasedProduct.metadata.isoCurrencyCode ?? m_purchasingCurrencyCode;
		if (currencyCode != null)
			convertedCurrency = DeltaDNA.Product.ConvertCurrency (currencyCode, args.purchasedProduct.metadata.localizedPrice);

		if (currencyCode != null)
		{
			DeltaDNA.Product productsReceived = new DeltaDNA.Product();
            int gemsReceived = m_playerProfile.HardCurrency - tempHardCurrency;
            if (gemsReceived > 0) {
                productsReceived.AddVirtualCurrency("Gems", "PREMIUM", m_playerProfile.HardCurrency - tempHardCurrency);
            }

            for (int y = 0; y < galvodorProduct.items.Count; ++y)
			{
				// Move cards are named through DanceShopManager, other non-gem items are listed as
				// "BUNDLE", and gems are already covered by the virtual currency entry.
				if (galvodorProduct.items[y].type.Contains("MOVECARD"))
				{
					string move = DanceShopManager.Instance.GetDanceStringFromMove(galvodorProduct.items[y].type);
					productsReceived.AddItem(move, "moveCard", galvodorProduct.items[y].quantity);
				}
				else if (galvodorProduct.items[y].type != "hardcurrency")
				{
					productsReceived.AddItem(galvodorProduct.items[y].type, "BUNDLE", galvodorProduct.items[y].quantity);
				}
			}

			DeltaDNA.GameEvent transaction = new DeltaDNA.GameEvent("transaction")
				.AddParam("transactionName", args.purchasedProduct.definition.id)
				.AddParam("productID", args.purchasedProduct.definition.id)
				.AddParam("transactionServer", "GOOGLE")
				.AddParam("transactionReceipt", androidPayload.json)
				.AddParam("transactionReceiptSignature", androidPayload.signature)
				.AddParam("shortfall", m_notEnoughCurrencyFlow)
				.AddParam("transactionType", "PURCHASE")
				.AddParam("productsReceived", productsReceived)
				.AddParam("productsSpent", new DeltaDNA.Product().SetRealCurrency(currencyCode, convertedCurrency));

			if (m_shopPanelType == ShopPanelType.OfferShop)
			{
				// Offer purchases carry the triggered offer id as transactionID.
				transaction.AddParam("transactionID", OfferTriggerManager.Instance.GetTriggeredOfferToBuy());
			}

			transaction.AddParam("clientVersion", Application.version);

			DeltaDNA.DDNA.Instance.RecordEvent(transaction);
		}

		if (currencyCode != null)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object> ();
			parameters ["productID"] = args.purchasedProduct.definition.id;
			parameters ["userID"] = m_playerProfile.Profile;
			FB.LogPurchase ((float)args.purchasedProduct.metadata.localizedPrice, currencyCode, parameters);
		}

		if(profileUpdateResult)
		{
			if(OnPurchaseSuccessCallback != null)
				OnPurchaseSuccessCallback(args);

			// Confirmation comes after the success callback, so listeners run while the
			// transaction is still pending.
			m_storeController.ConfirmPendingPurchase(args.purchasedProduct);
											
			m_playerProfile.AnalyticsInfo.APIsPurchasedCount ++;
			m_playerProfile.AnalyticsInfo.totalGoldBought += (m_playerProfile.HardCurrency - tempHardCurrency);

			// For offer purchases, the first hardcurrency item becomes a diamond reward placed
			// ahead of the backend gacha rewards, and the offer flow is told it completed.
			if (m_shopPanelType == ShopPanelType.OfferShop )
			{
				if (response.gacha != null && response.gacha.Count > 0)
				{
					var galvodorGacha = new List<GalvodorApiGacha.GachaRewards>();

					IapItem item = galvodorProduct.items.Find(x => x.type.StartsWith("hardcurrency"));
					if (item != null)
					{
						GalvodorApiGacha.InventoryReward diamond = new GalvodorApiGacha.InventoryReward();
						diamond.id = "FAMEMAP_REWARDS_DIAMONDS";
						diamond.quantity = item.quantity;
						diamond.type = ItemType.Currency;
						galvodorGacha.Add(new GalvodorApiGacha.GachaRewards() { inventoryRewards = new List<GalvodorApiGacha.InventoryReward>() { diamond } });

					}

					for (int i = 0; i < response.gacha.Count; ++i)
					{
						galvodorGacha.Add(response.gacha[i].GachaRewards);
					}
					Singleton<GameManager>.Instance.m_galvodorApiGacha.TriggerDailyOffers(galvodorGacha);
				}

				OfferTriggerManager.Instance.PurchaseCompleted(true);
			}

			Dictionary<string, string> eventValuePurchase = new Dictionary<string, string>();
			eventValuePurchase.Add("af_currency", args.purchasedProduct.metadata.isoCurrencyCode);
			eventValuePurchase.Add("af_revenue", args.purchasedProduct.metadata.localizedPrice.ToString());
			eventValuePurchase.Add("af_quantity", ""+1);
			AppsFlyer.trackRichEvent ("af_purchase", eventValuePurchase);
		}

		// This call, the gem flight and the sound run whether or not the profile update succeeded.
		SeldeVik.BratazoHelper.PurchaseMonetary(args, receiptBlob.Payload, blobGalvodor.id, blobGalvodor.transactionId, blobGalvodor.payload, m_playerProfile.StoreGalvodorId, args.purchasedProduct.metadata.isoCurrencyCode, args.purchasedProduct.metadata.localizedDescription, args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.localizedPriceString, args.purchasedProduct.metadata.localizedTitle);

		FlyGems (args);

		AkSoundEngine.PostEvent ("ui_ECL_purchase_item", WwiseAudioEvent.DefaultSoundObject);
	}

	/// <summary>
	/// Returns the first product whose id matches the store product, searching triggered offers in
	/// OfferShop mode and m_products otherwise; null when none match.
	/// </summary>
	IapProduct FindGalvodorProduct(Product storeProduct)
	{
		if (m_shopPanelType == ShopPanelType.OfferShop)
		{
			for (int i = 0; i < m_triggeredOffers.Count; ++i)
			{
				if (m_triggeredOffers[i].id == storeProduct.definition.id)
				{
					return m_triggeredOffers[i];
				}
			}
		}
		else
		{
			for (int i = 0; i < m_products.Count; ++i)
			{
				if (m_products[i].id == storeProduct.definition.id)
				{
					return m_products[i];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Animates gems from the purchased product's button to the counter. Only products in
	/// m_products with a mapped button animate, and the particle count is quantity / 100 in integer
	/// division, so 550 gems give 5.
	/// </summary>
	void FlyGems(PurchaseEventArgs args)
	{
		if (m_gemFlyer == null)
		{
			return;
		}

		foreach (IapProduct iapProduct in m_products)
		{
			if (iapProduct.id == args.purchasedProduct.definition.id)
			{
				ProductUISetup setup = null;
				if (m_productUISetup.TryGetValue(iapProduct.buttonTag, out setup))
				{
					int gemsQuantity = iapProduct.items[0].quantity;

					GameObject button = setup.m_button;
					int initialHardCurrency = m_playerProfile.HardCurrency;
					// The counter is held at the old balance until the flight ends: 1500 after
					// buying 500 displays 1000.
					int hardCurrencyBeforeFlyers = initialHardCurrency - gemsQuantity;
					
					float totalTime = m_gemFlyerBurst.Spawn(button.transform.position, m_gemFlyerTarget.transform.position, gemsQuantity / 100);
					m_gemTargetPanel.OpenPanelSpecificTime (totalTime + 2.0f);

					// Runs on a separate singleton, so the reset is not tied to this object's
					// coroutines.
					Singleton<OffNodeCoroutine>.Instance.StartCoroutine(DelayGemUpdateCoroutine(totalTime));
					m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = hardCurrencyBeforeFlyers;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Same flight as FlyGems from an arbitrary point, but with quantity passed straight through as
	/// the particle count.
	/// </summary>
	public void FlyParticleGems(Vector3 position, int quantity)
	{
		if (m_gemFlyer == null)
			return;
		int initialHardCurrency = m_playerProfile.HardCurrency;
		int hardCurrencyBeforeFlyers = initialHardCurrency - quantity;

		float totalTime = m_gemFlyerBurst.Spawn(position, m_gemFlyerTarget.transform.position, quantity);
		m_gemTargetPanel.OpenPanelSpecificTime (totalTime + 2.0f);

		Singleton<OffNodeCoroutine>.Instance.StartCoroutine(DelayGemUpdateCoroutine(totalTime));
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = hardCurrencyBeforeFlyers;
	}

	/// <summary>
	/// -1 releases the display override once the flight time has passed; 1.5 seconds later the
	/// currency canvas is closed, within the panel's totalTime + 2 seconds.
	/// </summary>
	IEnumerator DelayGemUpdateCoroutine(float time)
	{
		yield return new WaitForSeconds(time);
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
		yield return new WaitForSeconds(1.5f);
		Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseSimpleCurrencyCanvas);
	}

	/// <summary>
	/// True only after OnInitialized has stored both objects.
	/// </summary>
	public bool IsInitialised()
	{
		return m_storeController != null && m_storeExtensionProvider != null;
	}

	public bool IsInitialising()
	{
		return m_initialising;
	}

	/// <summary>
	/// Does nothing while a spinner is already showing, so a second tap during a purchase is
	/// ignored. Every path that does not start a purchase hides the spinner again, and in OfferShop
	/// mode it also reports the offer purchase as failed, including when the tap was ignored.
	/// </summary>
	public void BuyProduct(string productId, bool notEnoughCurrencyFlow)
	{
		bool purchaseTriggered = false;

		// Clearing the id means the next delivered transaction is never mistaken for a repeat.
		m_currentTransactionID = null;
		
		if(!IsSpinnerActive())
		{
			EnableSpinner(true, SpinnerManager.ActivationEnvironment.ShopScene);

			//Analytics
			m_notEnoughCurrencyFlow = notEnoughCurrencyFlow;

			try
			{
				if(IsInitialised())
				{
					Product product = m_storeController.products.WithID(productId);
					if(product != null && product.availableToPurchase)
					{
						this.m_purchasingCurrencyCode = product.metadata.isoCurrencyCode;
						purchaseTriggered = true;
						if (product.definition.type == ProductType.Consumable || !product.hasReceipt)
						{
							m_storeController.InitiatePurchase(product);
						}
						else
						{
							if(OnProductAlreadyPurchasedCallback != null)
								OnProductAlreadyPurchasedCallback();
							
							m_storeController.InitiatePurchase(product);
						}
					}
					else
					{
						EnableSpinner(false, SpinnerManager.ActivationEnvironment.ShopScene);
					}
				}
				else
				{
					EnableSpinner(false, SpinnerManager.ActivationEnvironment.ShopScene);
				}
			}
			catch(Exception)
			{
				EnableSpinner(false, SpinnerManager.ActivationEnvironment.ShopScene);
			}
		}
			
		if (!purchaseTriggered && m_shopPanelType == ShopPanelType.OfferShop)
		{
			OfferTriggerManager.Instance.PurchaseCompleted(false);
		}
	}

	/// <summary>
	/// The controller is stored before GenerateUI because button setup looks up store products; the
	/// busy flag is cleared only after the UI is built.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_storeController = controller;
		m_storeExtensionProvider = extensions;

		GenerateUI ();

		m_initialising = false;
	}

	/// <summary>
	/// Uses the Apple extension, so the store must be initialised; the spinner stays up until the
	/// restore callback runs.
	/// </summary>
	public void RestorePurchases()
	{
		EnableSpinner(true, SpinnerManager.ActivationEnvironment.ShopScene);
		
		m_storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions(
			delegate(bool result)
			{
				if(OnRestorePurchasesCallback != null)
					OnRestorePurchasesCallback(result);
				
				EnableSpinner(false, SpinnerManager.ActivationEnvironment.ShopScene);
			});
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		m_initialising = false;
	}
	
	/// <summary>
	/// Returning Pending keeps the transaction open until ValidatePurchase confirms it; the spinner
	/// is hidden right away while validation continues.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		StartCoroutine(ValidatePurchase(args));

		EnableSpinner(false, SpinnerManager.ActivationEnvironment.ShopScene);
		return PurchaseProcessingResult.Pending;
	}
	
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		if (m_shopPanelType == ShopPanelType.OfferShop)
		{
			OfferTriggerManager.Instance.PurchaseCompleted(false);
		}
		
		EnableSpinner(false, SpinnerManager.ActivationEnvironment.ShopScene);
		
		// A user cancellation is reported as "cncl" and every other reason as "fail".
		var analyticParams = new Dictionary<string, object>
		{
			{"productID", product.definition.storeSpecificId},
			{"iapMessage", failureReason == PurchaseFailureReason.UserCancelled ? "cncl" : "fail"}
		};
		
		AnalyticsManager.Instance.SendAnalytics("iapFailed", analyticParams);
		
		if(OnPurchaseFailedCallback != null)
			OnPurchaseFailedCallback(product, failureReason);
	}

	/// <summary>
	/// Hides every button, syncs each one with its configured product, then shows only the best
	/// match for requiredQuantity, or the first button with an adapter when no pack is large
	/// enough. Packs of 100, 500 and 1200 with 300 required show the 500 button.
	/// </summary>
	public ShopProductAdapter UpdateGemsButtons(List<GameObject> gemsButtons, int requiredQuantity)
	{
		if (gemsButtons == null || gemsButtons.Count == 0)
		{
			return null;
		}

		ShopProductAdapter bestMatch = FindOne(requiredQuantity);
		ShopProductAdapter firstInList = null;
		GameObject firstInListButton = null;
		ShopProductAdapter correctReturnedAdapter = null;
		GameObject correctReturnedButton = null;

		foreach (GameObject gemsButton in gemsButtons)
		{
			gemsButton.SetActive(false);

			ShopProductAdapter gemsAdapter = gemsButton.GetComponent<ShopProductAdapter>();

			if (gemsAdapter != null)
			{
				string gemsProductId = gemsAdapter.m_productId;

				if (firstInList == null)
				{
					firstInList = gemsAdapter;
					firstInListButton = gemsButton;
				}
				if (bestMatch != null && gemsProductId == bestMatch.m_productId)
				{
					correctReturnedAdapter = gemsAdapter;
					correctReturnedButton = gemsButton;
				}

				ShopProductAdapter productSetup = GetProductSetup(gemsProductId);
				if (productSetup != null)
				{
					SetShopProductAdapter(productSetup, gemsAdapter);
				}
			}
		}

		GameObject activeButton;
		ShopProductAdapter returnedAdapter;
		if (correctReturnedAdapter == null)
		{
			if (firstInList == null) // no cheapest panel found, nothing works
			{
				return null;
			}

			returnedAdapter = firstInList;
			activeButton = firstInListButton;
		}
		else
		{
			returnedAdapter = correctReturnedAdapter;
			activeButton = correctReturnedButton;
		}
		activeButton.SetActive(true);

		return returnedAdapter;
	}

	/// <summary>
	/// Rewrites a single button with the smallest pack covering requiredQuantity; returns false
	/// when there is no button or no pack.
	/// </summary>
	public bool UpdateGemsButton(ShopProductAdapter gemsButton, int requiredQuantity)
	{
		if (gemsButton == null)
		{
			return false;
		}

		ShopProductAdapter bestMatch = FindOne(requiredQuantity);
		if (bestMatch == null)
		{
			return false;
		}

		// update the only current active button
		SetShopProductAdapter(bestMatch, gemsButton);

		return true;
	}

	/// <summary>
	/// Copies the offer setup and display fields from source to destination, looking up offer data
	/// by the source's product id.
	/// </summary>
	void SetShopProductAdapter(ShopProductAdapter source, ShopProductAdapter destination)
	{
		// copy old values from the new button
		IapProduct shopProduct = m_products.Find(x => x.id == source.m_productId);
		if (shopProduct != null)
		{
			if (shopProduct.offerDiscount && m_storeController.products.WithID(shopProduct.idOriginal) != null)
			{
				float oldPrice = (float)m_storeController.products.WithID(shopProduct.idOriginal).metadata.localizedPrice;
				float priceAfterConversion = (float)m_storeController.products.WithID(shopProduct.id).metadata.localizedPrice;
				int discountPercentage = 100 - (int)((priceAfterConversion / oldPrice * 100f) + 0.5);
				destination.SetupOfferDiscount(discountPercentage);
				destination.m_offerDiscount.m_amountOld.text = m_storeController.products.WithID(shopProduct.idOriginal).metadata.localizedPriceString;
			}
			else if (shopProduct.offerExtraFree != 0)
			{
				destination.SetupOfferExtraFree((int)shopProduct.offerExtraFree);
				// The extra-free amount here is the source quantity rounded up to a multiple of 5:
				// 132 shows 135.
				destination.m_offerExtraFree.m_amountNew.text = (Mathf.CeilToInt(source.m_productQuantity / 5f) * 5).ToString();
			}
			else
			{
				destination.SetupDefault();
			}
		}
		destination.m_productImage = source.m_productImage;
		destination.m_productText.text = source.m_productText.text;
		destination.m_priceText.text = source.m_priceText.text;
		destination.m_productQuantity = source.m_productQuantity;
		destination.m_productId = source.m_productId;
	}
	
	/// <summary>
	/// Treats the argument as a button tag first, then as a product id whose buttonTag is looked
	/// up.
	/// </summary>
	public ShopProductAdapter GetProductSetup(string productId)
	{
		ProductUISetup setup = null;
		if (!m_productUISetup.TryGetValue(productId, out setup))
		{
			productId = m_products.Find(x => x.id == productId).buttonTag;
			if (!m_productUISetup.TryGetValue(productId, out setup))
			{
				return null;
			}
		}

		GameObject button = setup.m_button;
		if (button == null)
		{
			return null;
		}

		ShopProductAdapter adapter = button.GetComponent<ShopProductAdapter>();
		if (adapter == null)
		{
			return null;
		}

		return adapter;
	}

	/// <summary>
	/// Considers only products with a button tag and exactly one hardcurrency item, and picks the
	/// smallest positive quantity at least requiredQuantity; ties keep the earlier product. A
	/// required value of 0 or less returns the smallest pack.
	/// </summary>
	ShopProductAdapter FindOne(int requiredQuantity)
	{
		if (m_products == null)
		{
			return null;
		}

		ShopProductAdapter bestMatch = null;
		int value = 0;
		foreach (IapProduct iapProduct in m_products)
		{
			string productId = iapProduct.id;

			if (!string.IsNullOrEmpty(iapProduct.buttonTag) &&
				iapProduct.items.Count == 1 &&
				iapProduct.items[0].type == "hardcurrency")
			{
				ShopProductAdapter productSetup = GetProductSetup(iapProduct.buttonTag);
				if (productSetup != null)
				{
					int quantity = iapProduct.items[0].quantity;
					if (quantity > 0 && quantity >= requiredQuantity && (bestMatch == null || quantity < value))
					{
						bestMatch = productSetup;
						value = quantity;
					}
				}
			}
		}

		return bestMatch;
	}

	/// <summary>
	/// Returns the absolute end time in Unix seconds, not the time remaining.
	/// </summary>
	public int GetOfferCountdown()
	{
		return m_offerEndTime;
	}

	public bool GetDisplayOffer()
	{
		return m_displayOffer;
	}

	/// <summary>
	/// Registers each tag once and applies the current flags to it at once.
	/// </summary>
	public void SetOfferTagToEnable(ShopOfferTag offerTag)
	{
		if (m_offerTag == null)
		{
			m_offerTag = new List<ShopOfferTag>();
		}
		if (!m_offerTag.Contains(offerTag))
		{
			m_offerTag.Add(offerTag);
		}

		UpdateOfferTagVisibility();
	}

	public void EnableSpinner(bool enable, SpinnerManager.ActivationEnvironment environment)
	{
		if (enable)
		{
			m_spinnerManager.ShowSpinner(environment);
		}
		else
		{
			m_spinnerManager.HideSpinner(environment);
		}
	}

	public bool IsSpinnerActive()
	{
		return m_spinnerManager.IsActive();
	}

	/// <summary>
	/// Files live under Application.persistentDataPath; Load returns an empty string when the file
	/// is absent.
	/// </summary>
	static void Save(string name, string data)
	{
		string path = System.IO.Path.Combine(Application.persistentDataPath, name);
		File.WriteAllText(path, data);
	}

	static string Load(string name)
	{
		string path = System.IO.Path.Combine(Application.persistentDataPath, name);

		if (File.Exists(path))
		{
			return File.ReadAllText(path);
		}

		return string.Empty;
	}

	/// <summary>
	/// All three panels are turned off first so exactly one, the one for the current type, ends up
	/// active.
	/// </summary>
	public void EnableShopPanel()
	{
		m_shopPanel.SetActive(false);
		m_bundlePanel.SetActive(false);
		m_offerPanel.SetActive(false);

		switch (m_shopPanelType)
		{
		case ShopPanelType.GemShop:
			m_shopPanel.SetActive(true);
			break;
		case ShopPanelType.BundleShop:
			m_bundlePanel.SetActive(true);
			break;
		case ShopPanelType.OfferShop:
			m_offerPanel.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// Null until Unity IAP has initialised.
	/// </summary>
	public Product GetProductFromId(string productId)
	{
		if (m_storeController != null)
		{
			return m_storeController.products.WithID(productId);
		}

		return null;
	}

	public IapProduct GetIapProductFromId(string productId)
	{
		if (m_products != null)
		{
			return m_products.Find(x => x.id == productId);
		}

		return null;
	}
}
