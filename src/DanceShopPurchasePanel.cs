/*
 * Fills the purchase panel for one dance. It shows the diamond price from PurchasableItemData and,
 * when ShopManager has a store product for the dance's IapId, an in-app purchase button with its
 * price and discount. Both buttons only forward to DanceShopManager, which does the buying.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UI.Sources;
using UnityEngine.Events;
using Zenject;

public class DanceShopPurchasePanel : ShopProductAdapter
{
    [Inject] private PurchasableItemData m_purchasableItemData;

    [SerializeField] [Header("Dance move Purchase Panel")] private DanceInfoPanel m_danceInfoDisplayer;

    [SerializeField] private TextWithIcon m_diamondPriceText;
    [SerializeField] private Button m_buyWithDiamondsButton;
    [SerializeField] private Button m_iapButton;
    [SerializeField] private DanceShopManager m_danceShopManager;
    [SerializeField] private Image m_logo;

    private Action<DanceShopSettings.DanceSetting> m_diamondPurchase;
    private Action<DanceShopSettings.DanceSetting> m_iap;
    private DanceShopSettings.DanceSetting m_cachedSetting;
    /// <summary>
    /// Kept from Setup so that DiamondPurchase can pass its hardCurrencyCost to the manager.
    /// </summary>
    private PurchasableItemData.PurchasableItemInfo m_itemInfo;

    private void Awake()
    {
        m_iapButton.onClick.AddListener(Iap);
        m_buyWithDiamondsButton.onClick.AddListener(DiamondPurchase);
    }

    public bool Setup(DanceShopSettings.DanceSetting setting, Sprite logo, DanceMoveImages danceMoveImages)
    {
        m_logo.sprite = logo;
        
    	m_cachedSetting = setting;
	    
	    // Ui
	    m_danceInfoDisplayer.Setup(setting, danceMoveImages);

        // With no purchasable entry for the reward card, Setup returns false and DanceShopManager
        // does not open the panel.
        m_itemInfo = GetPurchasableItem(setting.RewardCardId);
        if (m_itemInfo != null)
        {
			var sb = new System.Text.StringBuilder();
			// The price text is the diamond symbol followed by the diamond cost.
			m_diamondPriceText.I2Image("DIAMOND_SYMBOL", sb);
			sb.Append(m_itemInfo.hardCurrencyCost);
			m_diamondPriceText.text = sb.ToString();
	    }
	    else
        {
            return false;
        }
        
        //Store info
        Product product = ShopManager.GetInstance().GetProductFromId(setting.IapId);
        var iapProduct = ShopManager.GetInstance().GetIapProductFromId(setting.IapId);
        // When either store lookup fails, the in-app button is hidden, but true is still returned
        // so the diamond purchase stays available.
        if (product == null || iapProduct == null)
        {
            m_iapButton.gameObject.SetActive(false);
            return true;
        }

		m_iapButton.gameObject.SetActive(true);
		SetupFromProduct(iapProduct, product);
	    SetupDiscount(iapProduct, product);

        return true;
    }

    private void DiamondPurchase() 
    {
        if (m_danceShopManager != null)
            m_danceShopManager.DiamondPurchase(m_itemInfo.hardCurrencyCost);
    }

    private void Iap()
    {
        if (m_danceShopManager != null)
            m_danceShopManager.Iap();
    }

    #region PurchasableItemData

    private PurchasableItemData.PurchasableItemInfo GetPurchasableItem(string itemId)
    {
        PurchasableItemData.PurchasableItemInfo resultInfo;

        // Looks up the reward card id in the purchasable item table and returns null when it is
        // absent.
        if (m_purchasableItemData.Items.TryGetValue(itemId, out resultInfo))
        {
            return resultInfo;
        }

        return null;
    }

    #endregion

    void SetupDiscount(ShopManager.IapProduct product, Product storeProduct)
    {
	    if (product.offerDiscount)
	    {
		    Int32 percentage = 0;
		    // The discount is measured against the product named by idOriginal. Without it, the
		    // old price is hidden and no percentage is set.
		    Product originalProduct = ShopManager.GetInstance().GetProductFromId(product.idOriginal);
		    if (originalProduct == null)
		    {
			    m_priceTextOld.gameObject.SetActive(false);
			    return;
		    }

		    float now  = (float) storeProduct.metadata.localizedPrice;
		    float from = (float) originalProduct.metadata.localizedPrice;

		    // Truncated toward zero; from 10 and now 7.99 gives 20.1, shown as 20.
		    percentage = (Int32) ((from - now) / from * 100.0f);

		    SetupOfferDiscount(percentage);
		    m_offerDiscount.m_amountOld.text = from.ToString();
		    m_priceTextOld.gameObject.SetActive(true);
	    }
	    else
	    {
		    m_priceTextOld.gameObject.SetActive(false);
	    }
    }
}
