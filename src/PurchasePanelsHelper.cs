/*
 * Drives the purchase pop-ups. The static Purchase and PurchaseFailed entry points choose a panel
 * by comparing cost with the player's hard currency, build a PanelSettings and hand it to that
 * panel's component through Set. Set resets per-panel state, localises the message and shows the
 * panel. Update then watches the shop screen open and close, retries the buy-gems setup until the
 * shop manager is ready, and on the second frame after Set runs any automatic purchase. Shop,
 * cancel, return-items and text callbacks must be set after Purchase returns, because Set clears
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SeldeVik;
using I2.Loc;
using UI.Sources;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

public class PurchasePanelsHelper : MonoBehaviour
{
    // Dependancies
    [Inject]
    private PlayerProfile m_playerProfile;
    [Inject]
    private GalvodorApiGeneral m_galvodorApiGeneral;

    // Inspector
    [SerializeField]
    private GameObject m_localiseTextId;
    [SerializeField]
    private List<GameObject> m_visibleItems = new List<GameObject>();

    [SerializeField]
    private GameObject m_returnItemsButton;

    [SerializeField]
    private GameObject m_buyGemsPanel;
    [SerializeField]
    private List<BuyGemsButton> m_buyGemsButtons;
    /// <summary>
    /// Rebuilt by ProcessBuyGemsButtons from m_buyGemsButtons; it holds only the button objects
    /// wired to GetNow and is the list UpdateGemsButtons receives.
    /// </summary>
    private List<GameObject> m_buyGemsButtonsObjects = new List<GameObject>();

    [SerializeField]
    private UnityEvent m_onPurchaseStarted;

    // Callbacks
    public delegate bool MakePurchaseCallback();
    public delegate void ReturnItemsCallback();
    public delegate void PanelCancelledCallback();
    public delegate void ShopOpenedCallback(bool byPlayer);
    public delegate void ShopClosedCallback(bool byPlayer);
    /// <summary>
    /// Returns true when it has appended the value itself, which makes GetCostString skip the
    /// built-in substitutions.
    /// </summary>
    public delegate bool StringBuilderCallback(PurchasePanelsHelper script, string name, StringBuilder value);

    // Settings
    class PanelSettings
    {
        public enum PanelType
        {
            BuyConfirmation,
            NotEnoughCurrency,
            PurchaseFailed,
            None,
        }

        public MakePurchaseCallback m_makePurchase;

        public bool m_hideSubPanel;
        public bool m_openShop;
        public bool m_closeWhenShopOpened;
        public bool m_closeWhenShopClosed;
        public bool m_autoMakePurchase;
        public bool m_enableBuyGems;

        public GameObject m_panelObject;
        public string m_localiseId;

        public int m_cost = -1;

        public string m_fromWhere = string.Empty;

        public PanelType m_panelType = PanelType.None;

        public PanelSettings(int cost, MakePurchaseCallback makePurchase)
        {
            m_cost = cost;
            m_makePurchase = makePurchase;
        }
    };

    /// <summary>
    /// Starts as a placeholder with no panel object and type None, so the Is...Panel checks return
    /// false before any Set call.
    /// </summary>
    private PanelSettings m_panelSettings = new PanelSettings(-1, null);
    /// <summary>
    /// Stays set while the buy-gems buttons wait for the shop manager; Update keeps calling
    /// UpdateBuyGems until it clears.
    /// </summary>
    bool m_updateBuyGems = false;
    ShopProductAdapter m_buyGems = null;
    bool m_buyGemsButtonsProcessed = false;
    TextWithIcon m_textWithIcon = null;
    ReturnItemsCallback m_returnItems = null;
    PanelCancelledCallback m_panelCancelled = null;
    ShopOpenedCallback m_shopOpened = null;
    ShopClosedCallback m_shopClosed = null;
    StringBuilderCallback m_stringModifier = null;
    /// <summary>
    /// Stays at -1 until Set runs; Set resets it to 0, and Update counts frames from there, acting
    /// only on frames 1 and 2.
    /// </summary>
    int m_updateCounter = -1;
    /// <summary>
    /// Last seen state of the shop screen, which lets Update run its opened or closed handling only
    /// when the state changes.
    /// </summary>
    bool m_isShopOpen = false;
    /// <summary>
    /// Makes the insufficient-funds analytic fire at most once per Set, whichever exit path reaches
    /// it first.
    /// </summary>
    bool m_notEnoughCurrencyAnalyticDone = false;
    bool m_textWithIconActive = true;

    void Start()
    {
    }

    /// <summary>
    /// Unhooks GetNow from the buy-gems buttons; it does nothing if they were never wired.
    /// </summary>
    void OnDestroy()
    {
        ProcessBuyGemsButtons(false);
    }

    void Update()
    {
        // Each branch runs only on the frame the shop screen changes state; the callbacks receive
        // true here because the change was detected, not started by EnterShop.
        var active = ShopScreenManager.IsShopActive();
        if (active && m_isShopOpen == false)
        {
            m_isShopOpen = active;
            if (m_shopOpened != null)
            {
                m_shopOpened(true);
            }
            if (m_panelSettings.m_closeWhenShopOpened)
            {
                // Recorded before PanelCancelled and ClosePanel so the analytic result is
                // "shop-opened"; those calls also report "close", but the once-only flag drops it.
                NotEnoughCurrencyAnalytic("shop-opened");

                PanelCancelled();
                ClosePanel();
            }
        }
        else if (active == false && m_isShopOpen == true)
        {
            m_isShopOpen = active;
            if (m_shopClosed != null)
            {
                m_shopClosed(true);
            }
            if (m_panelSettings.m_closeWhenShopClosed)
            {
                PanelCancelled();
                ClosePanel();
            }
        }

        if (m_updateBuyGems == true)
        {
            UpdateBuyGems();
        }

        if (m_updateCounter >= 0)
        {
            m_updateCounter += 1;
            // Frame 1 after Set shows the text-with-icon object that Set hid while relocalising.
            // Frame 2 performs the automatic purchase for panels that Purchase flagged as within
            // the auto-payment threshold, then hides the panel. Later frames keep counting but do
            // nothing.
            switch (m_updateCounter)
            {
                case 1:
                    {
                        if (m_textWithIconActive == false)
                        {
                            if (m_textWithIcon != null)
                            {
                                m_textWithIcon.gameObject.SetActive(true);
                            }
                            m_textWithIconActive = true;
                        }
                    }
                    break;
                case 2:
                    {
                        if (m_panelSettings.m_autoMakePurchase == true)
                        {
                            MakePurchase();
                            ClosePanel();
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Only reported for not-enough-currency panels. Example: a cost of 50 with 20 gems gives
    /// gem_balance 20 and gems_short 30; pack_offered is the quantity of the pack UpdateBuyGems
    /// chose, or "0" if none.
    /// </summary>
    void NotEnoughCurrencyAnalytic(string title)
    {
        if (m_notEnoughCurrencyAnalyticDone == false && IsNotEnoughCurrencyPanel())
        {
            var details = new Dictionary<string, object>();
            details.Add("gem_balance", GetHardCurrency());
            details.Add("gems_short", (m_panelSettings.m_cost - GetHardCurrency()));
            details.Add("pack_offered", (m_buyGems == null) ? "0" : m_buyGems.m_productQuantity.ToString());
            details.Add("result", title);

            AnalyticsManager.Instance.SendAnalytics("insufficientFundsExit", details);
            m_notEnoughCurrencyAnalyticDone = true;
        }
    }

    /// <summary>
    /// A call for the state already in force returns at once. With true, it collects each button
    /// object, points its ShopProductAdapter at the product id the shop manager resolves from the
    /// configured key, and adds GetNow as a click listener. With false, it removes that listener
    /// and leaves the object list empty.
    /// </summary>
    void ProcessBuyGemsButtons(bool process)
    {
        if (m_buyGemsButtonsProcessed == process)
        {
            return;
        }

        m_buyGemsButtonsObjects = new List<GameObject>();

        foreach (var item in m_buyGemsButtons)
        {
            if (item == null)
            {
                continue;
            }

            var go = item.m_button;
            if (go == null)
            {
                continue;
            }

            if (process == true)
            {
                m_buyGemsButtonsObjects.Add(go);

                var shopProductAdapter = go.GetComponent<ShopProductAdapter>();
                if (shopProductAdapter != null)
                {
                    shopProductAdapter.m_productId = ShopManager.GetInstance().GetProductSetup(item.m_productId).m_productId;
                }
            }

            var button = go.GetComponent<Button>();
            if (button != null)
            {
                if (process == true)
                {
                    button.onClick.AddListener(GetNow);
                }
                else
                {
                    button.onClick.RemoveListener(GetNow);
                }
            }
        }

        m_buyGemsButtonsProcessed = process;
    }

    /// <summary>
    /// Does nothing until the shop manager exists and has finished initialising, leaving
    /// m_updateBuyGems set so Update retries next frame. The shortfall passed on is cost minus
    /// balance, e.g. 120 - 45 = 75; the buy-gems panel only appears if UpdateGemsButtons returned a
    /// product.
    /// </summary>
    void UpdateBuyGems()
    {
        var shopManager = ShopManager.GetInstance();
        if (shopManager != null && shopManager.IsInitialising() == false && shopManager.IsInitialised() == true)
        {
            int gemCost = m_panelSettings.m_cost - GetHardCurrency();
            ProcessBuyGemsButtons(true);

            if (m_buyGemsButtonsObjects.Count > 0)
            {
                m_buyGems = shopManager.UpdateGemsButtons(m_buyGemsButtonsObjects, gemCost);
            }

            if (m_buyGems != null && m_buyGemsPanel != null)
            {
                m_buyGemsPanel.SetActive(true);
            }

            m_updateBuyGems = false;
        }
    }

    public static PurchasePanelsHelper GetScript(GameObject panelObject)
    {
        return panelObject != null ? panelObject.GetComponent<PurchasePanelsHelper>() : null;
    }

    public static PurchasePanelsHelper GetScript(PanelDataAccess panelData)
    {
        return GetScript(panelData.m_panelObject);
    }

    /// <summary>
    /// Returns null without showing anything when cost is 0 or less, or when neither panel has this
    /// component. A balance at or above cost picks the buy-confirmation panel; otherwise the
    /// not-enough-currency panel is used. Developer options can force the shortfall path or force
    /// the panel to show.
    /// </summary>
    public static PurchasePanelsHelper Purchase(PanelDataBuyConfirmationAccess buyConfirmation, PanelDataNotEnoughCurrencyAccess notEnoughCurrency, int cost, bool multipleItems, bool forceShowPanel, bool enableBuyGems, MakePurchaseCallback makePurchase, string fromWhere)
    {
        if (cost <= 0)
        {
            return null;
        }

        var purchaseScript = GetScript(buyConfirmation);
        var notEnoughCurrencyScript = GetScript(notEnoughCurrency);
        if (purchaseScript == null && notEnoughCurrencyScript == null)
        {
            Debug.LogFormat("[purchase]: Purchase no panel scripts?");
            return null;
        }

        var panelSettings = new PanelSettings(cost, makePurchase);
        panelSettings.m_fromWhere = fromWhere;

        var hardCurrency = (purchaseScript != null) ? purchaseScript.GetHardCurrency() : notEnoughCurrencyScript.GetHardCurrency();
        bool buyConfirm = hardCurrency >= cost;

        if (DevOptions.ShouldPurchasesNotHaveEnoughCurrency() == true)
        {
            buyConfirm = false;
        }
        if (DevOptions.ShouldPurchasesAlwaysConfirm() == true)
        {
            forceShowPanel = true;
        }

        PanelDataAccess panelData;
        PurchasePanelsHelper script;
        if (buyConfirm == true)
        {
            panelData = buyConfirmation;
            script = purchaseScript;
            panelSettings.m_localiseId = (!multipleItems ? "POPUP_PURCHASE_SINGLE" : "POPUP_PURCHASE_MULTIPLE");
            // Costs up to the server's auto-payment threshold skip confirmation: the panel is
            // activated with its visible items hidden, and Update buys on frame 2. Example: a cost
            // of 30 with a threshold of 50 buys automatically unless forceShowPanel is set.
            if (!forceShowPanel && cost <= script.GetAutoPaymentThreshold())
            {
                panelSettings.m_hideSubPanel = true;
                panelSettings.m_autoMakePurchase = true;
            }
            panelSettings.m_panelType = PanelSettings.PanelType.BuyConfirmation;
        }
        else
        {
            panelData = notEnoughCurrency;
            panelSettings.m_localiseId = (!multipleItems ? "POPUP_NOT_ENOUGH_CURRENCY_SINGLE" : "POPUP_NOT_ENOUGH_CURRENCY_MULTIPLE");
            script = notEnoughCurrencyScript;
            // With buy-gems or a forced panel, the dialog is shown and closes if the player opens
            // the shop; otherwise it stays hidden, sends the player straight to the shop and
            // closes when the shop closes.
            if (enableBuyGems == true || forceShowPanel == true)
            {
                panelSettings.m_enableBuyGems = enableBuyGems;
                panelSettings.m_closeWhenShopOpened = true;
            }
            else
            {
                panelSettings.m_hideSubPanel = true;
                panelSettings.m_openShop = true;
                panelSettings.m_closeWhenShopClosed = true;
            }
            panelSettings.m_panelType = PanelSettings.PanelType.NotEnoughCurrency;

            // Sets the shop panel type to GemShop before Set or the player can open the shop from
            // this panel.
            ShopManager.GetInstance().SetShopPanelType(ShopManager.ShopPanelType.GemShop);
        }
        panelSettings.m_panelObject = panelData.m_panelObject;

        script.Set(panelSettings);

        return script;
    }

    /// <summary>
    /// Shows the failure message for the given cost; there is no purchase callback and no shop
    /// behaviour, so its flags all stay false.
    /// </summary>
    public static PurchasePanelsHelper PurchaseFailed(PanelDataPurchaseFailedAccess purchaseFailed, int cost)
    {
        var script = GetScript(purchaseFailed);
        if (script == null)
        {
            Debug.LogFormat("[purchase]: PurchaseFailed - no panel script?");
            return null;
        }

        var panelSettings = new PanelSettings(cost, null);

        panelSettings.m_localiseId = "POPUP_PURCHASE_FAILED";
        panelSettings.m_panelObject = purchaseFailed.m_panelObject;
        panelSettings.m_panelType = PanelSettings.PanelType.PurchaseFailed;

        script.Set(panelSettings);

        return script;
    }

    /// <summary>
    /// Every flag and counter from the previous use is reset so stale callbacks or analytics state
    /// never carry over. The closing order matters: the panel is shown, the shop state is sampled,
    /// and only then may EnterShop open the shop.
    /// </summary>
    void Set(PanelSettings panelSettings)
    {
        m_panelSettings = panelSettings;

        m_textWithIcon = m_localiseTextId.GetComponent<TextWithIcon>();
        m_returnItems = null;
        m_panelCancelled = null;
        m_shopOpened = null;
        m_shopClosed = null;
        m_stringModifier = null;
        m_updateCounter = 0;
        m_textWithIconActive = false;
        m_updateBuyGems = false;
        m_notEnoughCurrencyAnalyticDone = false;

        var localiseId = panelSettings.m_localiseId;
        if (string.IsNullOrEmpty(localiseId) == false && m_localiseTextId != null)
        {
            var localise = m_localiseTextId.GetComponent<Localize>();
            if (localise != null)
            {
                // After relocalising, the text-with-icon is rebuilt and then hidden; Update shows
                // it again on the next frame.
                localise.SetTerm(localiseId, null);
                localise.OnLocalize(true);

                if (m_textWithIcon != null)
                {
                    m_textWithIcon.OnModifyLocalization();
                    m_textWithIcon.gameObject.SetActive(false);
                }
            }
        }

        EnableReturnItemsButton(false);

        foreach (var item in m_visibleItems)
        {
            if (item != null)
            {
                // A hidden sub-panel leaves the panel object active with its listed items off,
                // which IsPanelActive treats as not showing.
                item.SetActive(!panelSettings.m_hideSubPanel);
            }
        }

        m_buyGems = null;
        if (m_buyGemsPanel != null)
        {
            m_buyGemsPanel.SetActive(false);
        }
        if (m_panelSettings.m_enableBuyGems == true)
        {
            if (m_buyGemsButtons.Count > 0)
            {
                m_updateBuyGems = true;
            }

            // Tried at once; if the shop manager is not ready, the flag stays set and Update keeps
            // trying.
            if (m_updateBuyGems == true)
            {
                UpdateBuyGems();
            }
        }

        m_panelSettings.m_panelObject.SetActive(true);

        // Sampled before EnterShop so Update does not report a shop that was already open as a new
        // opening.
        m_isShopOpen = ShopScreenManager.IsShopActive();

        if (m_panelSettings.m_openShop == true)
        {
            EnterShop();
        }
    }

    public static bool IsPanelActive(PanelDataAccess panelData)
    {
        if (panelData == null)
        {
            return false;
        }
        else if (panelData.m_panelObject == null)
        {
            return false;
        }
        else if (panelData.m_panelObject.activeSelf == false)
        {
            return false;
        }

        var panelScript = GetScript(panelData);
        if (panelScript == null)
        {
            return false;
        }
        // An active panel with a hidden sub-panel counts as inactive, since the player sees none
        // of its items.
        if (panelScript.m_panelSettings.m_hideSubPanel == true)
        {
            return false;
        }

        return true;
    }

    public void SetShopOpenedCallback(ShopOpenedCallback shopOpened)
    {
        m_shopOpened = shopOpened;
    }

    public void SetShopClosedCallback(ShopClosedCallback shopClosed)
    {
        m_shopClosed = shopClosed;
    }

    /// <summary>
    /// The result of ShowShop is kept as the shop state; the callback and the "shop" analytic run
    /// only when the shop actually opened, with false because this code opened it.
    /// </summary>
    public void EnterShop()
    {
        if (m_isShopOpen == false)
        {
            m_isShopOpen = ShopScreenManager.ShowShop(m_panelSettings.m_fromWhere);
            if (m_isShopOpen == true)
            {
                if (m_shopOpened != null)
                {
                    m_shopOpened(false);
                }
                NotEnoughCurrencyAnalytic("shop");
            }
        }
    }

    /// <summary>
    /// The purchase callback reports whether the purchase began; m_onPurchaseStarted fires only
    /// when it returns true.
    /// </summary>
    public void MakePurchase()
    {
        if (m_panelSettings.m_makePurchase != null && m_panelSettings.m_makePurchase())
        {
            if (m_onPurchaseStarted != null)
            {
                m_onPurchaseStarted.Invoke();
            }
        }
    }

    public void EnableReturnItemsButton(bool enable)
    {
        if (m_returnItemsButton != null)
        {
            m_returnItemsButton.SetActive(enable);
        }
    }

    public void SetReturnItemsCallback(ReturnItemsCallback returnItems)
    {
        m_returnItems = returnItems;
    }

    public void ReturnItems()
    {
        if (m_returnItems != null)
        {
            m_returnItems();
        }
    }

    public void SetPanelCancelledCallback(PanelCancelledCallback panelCancelled)
    {
        m_panelCancelled = panelCancelled;
    }

    /// <summary>
    /// Both PanelCancelled and ClosePanel report "close", but after the first report per Set the
    /// flag blocks the rest, so an earlier, more specific result wins.
    /// </summary>
    public void PanelCancelled()
    {
        if (m_panelCancelled != null)
        {
            m_panelCancelled();
        }
        NotEnoughCurrencyAnalytic("close");
    }

    public void ClosePanel()
    {
        if (m_panelSettings.m_panelObject != null)
        {
            m_panelSettings.m_panelObject.SetActive(false);
        }
        NotEnoughCurrencyAnalytic("close");
    }

    public void SetStringModifierCallback(StringBuilderCallback stringModifierCallback)
    {
        m_stringModifier = stringModifierCallback;
    }

    /// <summary>
    /// A modifier that returns false falls through to the defaults, so it can handle some names and
    /// leave the rest.
    /// </summary>
    public void GetCostString(string name, StringBuilder value)
    {
        if (m_stringModifier != null && m_stringModifier(this, name, value) == true)
        {
            return;
        }

        StringModifier(name, value);
    }

    /// <summary>
    /// NEEDED is cost minus balance: a cost of 50 with 20 gems gives 30, and with 80 gems it would
    /// give -30. Unknown names append nothing.
    /// </summary>
    public void StringModifier(string name, StringBuilder value)
    {
        switch (name)
        {
            case "COST": case "ITEMCOST":
                {
                    value.Append(m_panelSettings.m_cost);
                }
                break;
            case "NEEDED":
                {
                    value.Append(m_panelSettings.m_cost - GetHardCurrency());
                }
                break;
            case "COINSYMBOL":
                {
                    if (m_textWithIcon != null)
                    {
                        Debug.LogFormat("[PurchasePanelsHelper]: GetCostString '{0}'", name);
                        m_textWithIcon.I2Image(name, value);
                    }
                    else if (m_localiseTextId != null)
                    {
                        m_textWithIcon = m_localiseTextId.GetComponent<TextWithIcon>();
                    }
                }
                break;
        }
    }

    public int GetHardCurrency()
    {
        return m_playerProfile.HardCurrency;
    }

    public int GetAutoPaymentThreshold()
    {
        return m_galvodorApiGeneral.ServerInfo.autoPaymentThreshold;
    }

    /// <summary>
    /// Works only after UpdateBuyGems has chosen a product and while the shop manager is
    /// initialised; "buy" is recorded before PanelCancelled and ClosePanel can record "close".
    /// </summary>
    public void GetNow()
    {
        if (m_buyGems != null)
        {
            var shopManager = ShopManager.GetInstance();
            if (shopManager != null && shopManager.IsInitialising() == false && shopManager.IsInitialised() == true)
            {
                shopManager.BuyProduct(m_buyGems.m_productId, IsNotEnoughCurrencyPanel());
                NotEnoughCurrencyAnalytic("buy");
                PanelCancelled();
                ClosePanel();
            }
        }
    }

    public bool IsBuyConfirmationPanel()
    {
        return m_panelSettings != null && m_panelSettings.m_panelType == PanelSettings.PanelType.BuyConfirmation;
    }

    public bool IsNotEnoughCurrencyPanel()
    {
        return m_panelSettings != null && m_panelSettings.m_panelType == PanelSettings.PanelType.NotEnoughCurrency;
    }

    public bool IsPurchaseFailedPanel()
    {
        return m_panelSettings != null && m_panelSettings.m_panelType == PanelSettings.PanelType.PurchaseFailed;
    }

    public bool IsSubPanelHidden()
    {
        return m_panelSettings != null && m_panelSettings.m_hideSubPanel == true;
    }

    /// <summary>
    /// Inspector entry for a buy-gems button; m_productId is the key resolved through
    /// ShopManager.GetProductSetup when the buttons are wired.
    /// </summary>
    [Serializable]
    public class BuyGemsButton
    {
        public GameObject m_button;
        public string m_productId;
        public string m_shopNameHint;
    };
}
