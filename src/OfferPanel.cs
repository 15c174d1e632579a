/*
 * Drives the shop's offer panel, paging through the active offer triggers. On enable it fetches
 * the triggers, orders them by expiry and shows the soonest. PopulateProduct then fills in price,
 * styling, discount and item icons for that trigger's product, and points the countdown and buy
 * button at it. The next and previous buttons move a clamped index and hide themselves at the
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class OfferPanel : ShopProductAdapter
{
	[Header("Scripts and Values")]
	[SerializeField] private OfferSettings m_offerSettings;

	[SerializeField] private OfferInfo m_offerInfo;

	[SerializeField] private DailyOfferCountdown m_countdown;

	[SerializeField] private DynamicLocalize m_dynamicDiscountLocalize;

	[SerializeField] private string m_defaultOfferTerm = "BUNDLE_OFFER_TAG";

	[SerializeField] private int m_intItemCountBreakPoint;

	[SerializeField] private int m_maxItemsForPlusImage;

	[Header("UI Elements")]
	[SerializeField] private Image m_backgroundImage;

	[SerializeField] private GameObject m_defaultOfferGirl;

	[SerializeField] private GameObject m_diamondsOfferGirl;

	[SerializeField] private GameObject m_plus;

	[SerializeField] private Text m_diamondsOfferText;

	[SerializeField] private Text m_title;

	[Header("Buttons")]
	[SerializeField] private Button m_buyOffer;
	[SerializeField] private Button m_nextOfferButton;
	[SerializeField] private Button m_previousOfferButton;
	[SerializeField] private Button m_infoButton;

	[Header("GameObjects")]
	[SerializeField] private GameObject m_offerItemPrefab;
	[SerializeField] private GameObject m_firstRow;
	[SerializeField] private GameObject m_secondRow;
	[SerializeField] private GameObject m_discountSticker;

	private List<OfferItemIcon> m_firstRowItems;
	private List<OfferItemIcon> m_secondRowItems;
	private List<ActiveTriggers> m_activeTriggers;
	private ShopManager.IapProduct m_product;
	private int m_currentOfferIndex;
	private int m_firstRowItemsCount;
	private int m_secondRowItemsCount;
	/// <summary>
	/// The buy listener reads this at click time, so the click buys the offer currently displayed.
	/// </summary>
	private string m_triggeredOfferId;

	private void Awake()
	{
		// Created in Awake because OnEnable, which Unity calls after Awake, already fills icons
		// into these lists.
		m_firstRowItems = new List<OfferItemIcon>();
		m_secondRowItems = new List<OfferItemIcon>();
	}

	private void Start()
	{
		if (m_buyOffer != null) {
			m_buyOffer.onClick.AddListener(delegate {
				OfferTriggerManager.Instance.BuyOffer(m_triggeredOfferId, PurchaseCallback);
			});
		}
		if (m_nextOfferButton != null) {
			m_nextOfferButton.onClick.AddListener(NextOffer);
		}
		if (m_previousOfferButton != null) {
			m_previousOfferButton.onClick.AddListener(PreviousOffer);
		}
		if (m_infoButton != null) {
			m_infoButton.onClick.AddListener(OfferInfo);
		}
	}

	private void OnEnable()
	{
		m_currentOfferIndex = 0;
		m_activeTriggers = OfferTriggerManager.Instance.GetActiveTriggers();
		// Sorts ascending by TriggerTime + Duration: a trigger at 100 lasting 50 (150) comes
		// before one at 120 lasting 60 (180).
		m_activeTriggers.Sort((ActiveTriggers x, ActiveTriggers y) => {
			int expirationX = x.TriggerTime + x.Duration;
			int expirationY = y.TriggerTime + y.Duration;
			if (expirationX == expirationY) {
				return 0;
			}
			if (expirationX > expirationY) {
				return 1;
			}
			return -1;
		});
		if (m_nextOfferButton != null) {
			bool shouldShowButton = m_activeTriggers.Count > 1;
			m_nextOfferButton.gameObject.SetActive(shouldShowButton);
		}
		if (m_previousOfferButton != null) {
			m_previousOfferButton.gameObject.SetActive(false);
		}

		// Needs at least one active trigger; an empty list throws here.
		PopulateProduct(m_activeTriggers[0].TriggerId);
	}

	private void PopulateProduct(string triggerId)
	{
		m_product = OfferTriggerManager.Instance.GetOffer(triggerId);
		Product storeProduct = ShopManager.GetInstance().GetProductFromId(m_product.id);
		SetupFromProduct(m_product, storeProduct);
		SetupFromSettings(m_product);
		SetupDiscount(m_product, storeProduct);
		SetupIcons(m_product.items);
		m_triggeredOfferId = triggerId;
		m_countdown.SetTriggerId(triggerId);
	}

	private void SetupIcons(List<ShopManager.IapItem> items)
	{
		// A leading hard currency item is shown as diamond text by SetupFromSettings, so it is
		// left out of the icons. GetRange makes a new list, so the product's own list is
		// untouched.
		if (items[0].type == "hardcurrency") {
			items = items.GetRange(1, items.Count - 1);
		}
		// Every pooled icon is hidden first so that extras from a larger offer stay hidden.
		for (int i = 0; i < m_firstRowItems.Count; i++) {
			m_firstRowItems[i].Hide();
		}
		for (int i = 0; i < m_secondRowItems.Count; i++) {
			m_secondRowItems[i].Hide();
		}
		int firstCount = 0, secondCount = 0;
		// Above the break point the items split over two rows and the second row takes the odd
		// one: 5 items give 2 and 3. Otherwise all items go on the second row.
		if (items.Count > m_intItemCountBreakPoint) {
			m_firstRow.SetActive(true);
			firstCount = (items.Count / 2);
			secondCount = ((items.Count + 1) / 2);
		} else {
			m_firstRow.SetActive(false);
			secondCount = items.Count;
		}

		FillInLackingIcons(m_firstRowItems, m_firstRow.transform, firstCount);
		FillInLackingIcons(m_secondRowItems, m_secondRow.transform, secondCount);

		int totalIndex = 0;
		// totalIndex carries over, so the first row takes the leading items and the second row the
		// rest.
		for (int i = 0; i < firstCount; i++) {
			m_firstRowItems[i].SetupIcon(items[totalIndex]);
			totalIndex++;
		}
		for (int i = 0; i < secondCount; i++) {
			m_secondRowItems[i].SetupIcon(items[totalIndex]);
			totalIndex++;
		}
	}

	/// <summary>
	/// Only grows the pool and never shrinks it; icons beyond the count stay hidden.
	/// </summary>
	private void FillInLackingIcons(List<OfferItemIcon> offerItemIcons, Transform parent, int numbersNeeded)
	{
		int diff = numbersNeeded - offerItemIcons.Count;
		if (diff > 0) {
			for (int i = 0; i < diff; i++) {
				GameObject newIcon = Instantiate(m_offerItemPrefab, parent);
				offerItemIcons.Add(newIcon.GetComponent<OfferItemIcon>());
			}
		}
	}

	private void SetupFromSettings(ShopManager.IapProduct product)
	{
		OfferSettings.OfferSetting setting = m_offerSettings.m_offerSettings.Find(x => x.m_offerId == product.id);
		// With no settings entry, the previous offer's background, figures and title remain.
		if (setting != null) {
			m_backgroundImage.color = setting.m_backgroundColor;
			if (product.items[0].type == "hardcurrency") {
				m_diamondsOfferText.text = product.items[0].quantity.ToString();
				m_defaultOfferGirl.SetActive(false);
				m_diamondsOfferGirl.SetActive(true);
				// The item count here includes the currency item.
				if (product.items.Count <= m_maxItemsForPlusImage) {
					m_plus.SetActive(true);
				} else {
					m_plus.SetActive(false);
				}
			} else {
				m_defaultOfferGirl.SetActive(true);
				m_diamondsOfferGirl.SetActive(false);
				m_plus.SetActive(false);
			}

			string setName = DynamicLocalize.Translate(setting.m_title);
			// Falls back to the default term when the offer title translates to null or empty.
			if (string.IsNullOrEmpty(setName)) {
				m_title.text = DynamicLocalize.Translate(m_defaultOfferTerm);
			} else {
				m_title.text = setName;
			}
		}
	}

	private void SetupDiscount(ShopManager.IapProduct product, Product storeProduct)
	{
		if (product.offerDiscount) {
			int discountPercentage = 0;
			Product oldProduct = ShopManager.GetInstance().GetProductFromId(product.idOriginal);
			// Without the original store product there is no old price to compare, so the old
			// price and the sticker are hidden.
			if (oldProduct == null) {
				m_priceTextOld.gameObject.SetActive(false);
				m_discountSticker.SetActive(false);
				return;
			}
			float newPrice = (float)storeProduct.metadata.localizedPrice;
			float oldPrice = (float)oldProduct.metadata.localizedPrice;
			// For example, old 9.99 and new 4.99 give 50.05, which the int cast truncates to 50.
			discountPercentage = (int)(((oldPrice - newPrice) / oldPrice) * 100);
			SetupOfferDiscount(discountPercentage);
			m_offerDiscount.m_amountOld.text = oldPrice.ToString();
			m_priceTextOld.gameObject.SetActive(true);
			m_discountSticker.SetActive(true);
			m_dynamicDiscountLocalize.DoTranslation();
		} else {
			m_priceTextOld.gameObject.SetActive(false);
			m_discountSticker.SetActive(false);
		}
	}

	private void PurchaseCallback(bool success)
	{
		if (success) {
			ShopScreenManager.HideShop();
		}
	}

	private void PreviousOffer()
	{
		int newIndex = m_currentOfferIndex - 1;
		m_currentOfferIndex = newIndex;
		// Clamps at the first offer and hides the previous button there; stepping back always
		// makes the next button visible.
		if (m_currentOfferIndex <= 0) {
			m_currentOfferIndex = 0;
			if (m_previousOfferButton != null) {
				m_previousOfferButton.gameObject.SetActive(false);
			}
		}
		m_nextOfferButton.gameObject.SetActive(true);
		PopulateProduct(m_activeTriggers[m_currentOfferIndex].TriggerId);
	}

	private void NextOffer()
	{
		int newIndex = m_currentOfferIndex + 1;
		m_currentOfferIndex = newIndex;
		// Clamps at the last offer: with 3 triggers, moving from index 1 to 2 hides the next
		// button.
		if (m_currentOfferIndex >= m_activeTriggers.Count - 1) {
			m_currentOfferIndex = m_activeTriggers.Count - 1;
			if (m_nextOfferButton != null) {
				m_nextOfferButton.gameObject.SetActive(false);
			}
		}
		m_previousOfferButton.gameObject.SetActive(true);
		PopulateProduct(m_activeTriggers[m_currentOfferIndex].TriggerId);
	}

	private void OfferInfo()
	{
		// Passes the title already shown so that the popup heading matches the panel.
		m_offerInfo.ShowOfferInfo(m_product, m_title.text);
	}

}
