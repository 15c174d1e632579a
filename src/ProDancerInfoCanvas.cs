/*
 * Drives a pro dancer info panel that shows a dancer's image and text, then offers a free swap, a
 * paid swap, a purchase or an ability upgrade depending on PurchaseType. Populate stores the
 * request, and Repopulate sets the visible object groups, the cost display and the button
 * listeners. A paid click hides the panel and hands off to PurchasePanelsHelper with MakePurchase
 * as the callback. MakePurchase runs PlayerProfile.PurchaseProDancer on the off-node coroutine
 * runner and routes success or failure to handlers that unlock inventory items, refresh abilities,
 * raise events and send analytics. m_proDancer, m_purchaseType and m_cost are shared state that
 * each entry point overwrites before those handlers read them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProDancerInfoCanvas : MonoBehaviour
{
    /// <summary>
    /// m_swapObjects are active for Swap and Buy, m_currentObjects only for Instant, and
    /// m_instantObjects only for Instant with a positive cost; null entries in any of the three
    /// arrays are skipped.
    /// </summary>
    [SerializeField] private GameObject[] m_swapObjects;
    [SerializeField] private GameObject[] m_currentObjects;
    [SerializeField] private GameObject[] m_instantObjects;
    /// <summary>
    /// m_freeObject is shown for a cost of 0, m_paidObject with m_paidCostText for any cost other
    /// than 0 and -1, and neither for -1.
    /// </summary>
    [SerializeField] private GameObject m_freeObject;
    [SerializeField] private GameObject m_paidObject;
    [SerializeField] private Button m_freeButton;
    [SerializeField] private Button m_paidButton;
    [SerializeField] private Image m_proImage;
    [SerializeField] private Text m_proInfoText;
    [SerializeField] private Text m_paidCostText;
    /// <summary>
    /// m_rootObject is the whole panel, while m_uiObject is its content, which stays hidden during
    /// an upgrade started through InstantUpgradeClicked so the root can come back without it.
    /// </summary>
    [SerializeField] private GameObject m_rootObject;
    [SerializeField] private CanvasGroup m_canvasGroup;
    [SerializeField] private GameObject m_uiObject;
    [SerializeField] private ProDancerAbilityRender m_abilityRender;
    [SerializeField] private GameObject m_panelDataObject;
    
    public enum PurchaseType
    {
        Swap,
        Buy,
        Instant
    };

    public event Action<ProDancers.ProDancer, PurchaseType> OnDancerSwapSuccess;
    public event Action<ProDancers.ProDancer, PurchaseType> OnDancerSwapFail;
    public event Action<ProDancers.ProDancer, PurchaseType> OnInstantSuccess;
    /// <summary>
    /// m_purchaseType, m_cost and m_proDancer are overwritten by Populate, PaidButtonClicked and
    /// FreeSwapButtonClicked and read later by the result handlers, so a new request before a
    /// purchase finishes changes what those handlers see.
    /// </summary>
    private PurchaseType m_purchaseType = PurchaseType.Swap;
    private int m_cost;
    private ProDancers.ProDancer m_proDancer;
    private bool m_freeSwap;
    private ProDancerCosts m_costs;
    /// <summary>
    /// Set only by InstantUpgradeClicked and cleared only by Populate; while true, the panel
    /// content stays hidden across the purchase, and a successful upgrade closes the panel instead
    /// of refreshing it.
    /// </summary>
    private bool m_upgradeDirectFromMainMenu = false;
    private PanelDataBuyConfirmationAccess m_buyConfirmation = new PanelDataBuyConfirmationAccess();
    private PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency = new PanelDataNotEnoughCurrencyAccess();
    private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();
    /// <summary>
    /// Filled by ProDancerAbilities.GetAbilityLevels; its m_upgradeCost becomes the Instant cost,
    /// and its m_upgradeChemistry is the quantity added after a successful upgrade.
    /// </summary>
    private CurrentProDancerAbilities m_currentProDancerAbilities = new CurrentProDancerAbilities();
    private List<ProDancerAbilityButton> m_abilityButtons = new List<ProDancerAbilityButton>();

    [Zenject.Inject]
    private PlayerProfile m_playerProfile;
    [Zenject.Inject]
    private PlayerInventory m_playerInventory;
    [Zenject.Inject]
    private GalvodorApiGeneral m_galvodorApiGeneral;
    
    /// <summary>
    /// Clears m_upgradeDirectFromMainMenu, so a panel opened here refreshes after a successful
    /// upgrade instead of closing.
    /// </summary>
    public void Populate(ProDancers.ProDancer dancer, PurchaseType purchaseType, bool freeSwap, ProDancerCosts costs)
    {
        m_proDancer = dancer;
        m_purchaseType = purchaseType;
        m_freeSwap = freeSwap;
        m_costs = costs;
        m_upgradeDirectFromMainMenu = false;
        Repopulate();
    }

    /// <summary>
    /// Rebuilds the whole panel from the stored fields; it also runs again after a successful
    /// in-panel upgrade to show the new levels and next cost.
    /// </summary>
    void Repopulate()
    {
        // We operate a swap-in, swap-out method
        // If we're displaying the info as part of the buy/swap UI then we show the appropriate swap/buy stuff
        // Otherwise we're displaying the contents of the pro as part of the spotlight system so we need to show
        // the appropriate "current contents" stuff
        if (m_swapObjects != null)
        {
            foreach (GameObject g in m_swapObjects)
            {
                if (g != null)
                {
                    g.SetActive(m_purchaseType != PurchaseType.Instant);
                }
            }
        }

        if (m_currentObjects != null)
        {
            foreach (GameObject g in m_currentObjects)
            {
                if (g != null)
                {
                    g.SetActive(m_purchaseType == PurchaseType.Instant);
                }
            }
        }


        // Set the dancer image and info box
        if (m_proImage != null)
        {
            m_proImage.sprite = m_proDancer.m_proImage;
        }

        m_proInfoText.text = DynamicLocalize.Translate(m_proDancer.m_infoTerm, null);

        m_rootObject.SetActive(true);
        m_uiObject.SetActive(true);

        // Hook up the buttons based on the operation they need to do
        m_paidButton.onClick.RemoveAllListeners();
        // Both buttons lose their listeners first because Repopulate can run many times on the
        // same buttons; without this, each run would add another purchase handler.
        m_freeButton.onClick.RemoveAllListeners();

        m_canvasGroup.interactable = true;

        // -1 means no cost was chosen; it stays -1 only if m_purchaseType matches no case below,
        // and the display switch then hides both price objects.
        int cost = -1;
        // Get up-to-date levels
        ProDancerAbilities.GetAbilityLevels(m_galvodorApiGeneral, m_playerInventory, m_proDancer, m_currentProDancerAbilities);
            
        // The Instant case relies on the ability levels just read, so the read has to come before
        // this switch.
        switch (m_purchaseType)
        {
            case PurchaseType.Instant:
                // This is the "make pro purchase visible" mode
                cost = m_currentProDancerAbilities.m_upgradeCost;
                // The lambdas capture the local cost, fixed at this call, but read m_proDancer and
                // m_purchaseType only when clicked, so they see any later change to those fields.
                m_paidButton.onClick.AddListener(() => { PaidButtonClicked(m_proDancer, m_purchaseType, cost); });
                break;

            case PurchaseType.Buy:
                cost = m_costs.m_buyCost;
                m_paidButton.onClick.AddListener(() => { PaidButtonClicked(m_proDancer, m_purchaseType, cost); });
                break;

            case PurchaseType.Swap:
                // A free swap uses only the free button and skips the purchase flow; the paid
                // button gets no listener in that case.
                if (m_freeSwap)
                {
                    cost = 0;
                    m_freeButton.onClick.AddListener(() => { FreeSwapButtonClicked(m_proDancer); });
                }
                else
                {
                    cost = m_costs.m_swapCost;
                    m_paidButton.onClick.AddListener(() => { PaidButtonClicked(m_proDancer, m_purchaseType, cost); });
                }

                break;
        }

        if (m_instantObjects != null)
        {
            foreach (GameObject g in m_instantObjects)
            {
                if (g != null)
                {
                    // Both Instant mode and a positive cost are needed; for example, an upgrade
                    // cost of 0 shows the free object but keeps these hidden.
                    g.SetActive(m_purchaseType == PurchaseType.Instant && cost > 0);
                }
            }
        }

        // Example: Buy with m_buyCost 250 takes the default branch, writing "250" to
        // m_paidCostText and showing only the paid object.
        switch (cost)
        {
            case -1:
                m_freeObject.SetActive(false);
                m_paidObject.SetActive(false);
                break;
            
            case 0:
                m_freeObject.SetActive(true);
                m_paidObject.SetActive(false);
                break;
            
            default:
                m_paidCostText.text = cost.ToString();
                m_freeObject.SetActive(false);
                m_paidObject.SetActive(true);
                break;
        }
        
        if (m_abilityRender != null)
        {
            m_abilityRender.Populate(m_proDancer);
        }
    }

    /// <summary>
    /// Hides the panel, stores the request for the later handlers, points the three panel accessors
    /// at m_panelDataObject and starts the confirmation flow with MakePurchase as the callback that
    /// performs the purchase.
    /// </summary>
    private void PaidButtonClicked(ProDancers.ProDancer dancer, PurchaseType purchaseType, int cost)
    {
        if (m_upgradeDirectFromMainMenu == true)
        {
            // We're deliberately closing this window so the main menu window is still on the screen. The root
            // window only closed when the purchase is successful (or cancelled).
            m_uiObject.SetActive(false);
            m_canvasGroup.interactable = false;
            m_rootObject.SetActive(false);
        }
        else
        {
            m_canvasGroup.interactable = false;
            m_rootObject.SetActive(false);
        }

        // Stored because MakePurchase and the result handlers read these fields, not the
        // arguments.
        m_cost = cost;
        m_purchaseType = purchaseType;
        m_proDancer = dancer;

        m_buyConfirmation.SetFromObjectContainingPanelData(m_panelDataObject);
        m_notEnoughCurrency.SetFromObjectContainingPanelData(m_panelDataObject);
        m_purchaseFailed.SetFromObjectContainingPanelData(m_panelDataObject);
        
        PurchasePanelsHelper.Purchase(m_buyConfirmation, m_notEnoughCurrency, cost, false, false, true,
            MakePurchase, "chemistry");
    }

    /// <summary>
    /// Entry point for an upgrade started outside this panel. The flag makes the later handlers
    /// keep the content hidden and close rather than refresh on success. The ability levels are
    /// read here because Repopulate does not run on this path, and AddChemistryCoroutine needs
    /// m_upgradeChemistry.
    /// </summary>
    public void InstantUpgradeClicked(ProDancers.ProDancer dancer, int cost)
    {
        m_upgradeDirectFromMainMenu = true;
        ProDancerAbilities.GetAbilityLevels(m_galvodorApiGeneral, m_playerInventory, dancer, m_currentProDancerAbilities);
        PaidButtonClicked(dancer, PurchaseType.Instant, cost);
    }

    /// <summary>
    /// Shows the root again, keeping m_uiObject hidden on the main-menu path, and starts
    /// PlayerProfile.PurchaseProDancer with success and failure callbacks that dispatch on
    /// m_purchaseType.
    /// </summary>
    bool MakePurchase()
    {
        if (m_upgradeDirectFromMainMenu == true)
        {
            // We're deliberately leaving this turned off so when success/failure is clicked it redisplays the Upgrade window
            m_rootObject.SetActive(true);
            m_uiObject.SetActive(false);
        }
        else
        {
            m_rootObject.SetActive(true);
        }

        // Unity's StartCoroutine returns at the coroutine's first yield, so this stays false
        // unless the success callback has already run by then.
        bool successful = false;
        // Make sure this is on the offline node otherwise the offline node won't know about the movement
        BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.PurchaseProDancer(() =>
        {
            switch (m_purchaseType)
            {
                case PurchaseType.Buy:
                    BuySuccess();
                    break;
                
                case PurchaseType.Swap:
                    SwapSuccess();
                    break;
                
                case PurchaseType.Instant:
                    InstantSuccess();
                    break;
            }

            successful = true;
        }, () =>
        {
            // Each failure handler closes the panel; after that, the purchase-failed panel is
            // shown with the stored cost.
            switch (m_purchaseType)
            {
                case PurchaseType.Buy:
                    BuyFail();
                    break;

                case PurchaseType.Swap:
                    SwapFail();
                    break;

                case PurchaseType.Instant:
                    InstantFail();
                    break;
            }

            PurchasePanelsHelper.PurchaseFailed(m_purchaseFailed, m_cost);
        }, m_purchaseType, m_cost));
        
        return successful;
    }

    /// <summary>
    /// Completes a free swap at once with a cost of 0 and no purchase request.
    /// </summary>
    void FreeSwapButtonClicked(ProDancers.ProDancer dancer)
    {
        m_proDancer = dancer;
        m_cost = 0;
        m_purchaseType = PurchaseType.Swap;
        SwapSuccess();
    }

    /// <summary>
    /// Analytics are sent as soon as the purchase succeeds, while the unlock coroutine keeps
    /// running; gem_balance is the hard currency at that moment.
    /// </summary>
    void BuySuccess()
    {
        BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(UnlockProDancerObjectCoroutine(m_proDancer));
            
        var properties = new Dictionary<string, object>
        {
            {"dancer_id", m_proDancer.m_id},
            {"gems_out", m_cost},
            {"gem_balance", m_playerProfile.HardCurrency}
        };
        AnalyticsManager.Instance.SendAnalytics("purchaseProDancer", properties);
        SeldeVik.BratazoHelper.PurchasePro(m_proDancer, m_cost, m_playerProfile.HardCurrency);
    }

    /// <summary>
    /// Adds one unit of the dancer's inventory item and, once UnlockItems finishes, runs
    /// SwapSuccess, so buy listeners get OnDancerSwapSuccess with type Buy.
    /// </summary>
    private IEnumerator UnlockProDancerObjectCoroutine(ProDancers.ProDancer dancer)
    {
        List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>();
        PlayerInventory.InventoryItemData itemData = new PlayerInventory.InventoryItemData(dancer.m_inventoryId, 1);
        items.Add(itemData);
        yield return m_playerInventory.UnlockItems(items, null, null);
        SwapSuccess();
    }

    /// <summary>
    /// Buy failures go through the swap failure path, so OnDancerSwapFail carries type Buy.
    /// </summary>
    void BuyFail()
    {
        SwapFail();
    }

    /// <summary>
    /// Shared by free swaps, paid swaps and completed buys; the event is raised before abilities
    /// are updated and the panel is closed.
    /// </summary>
    void SwapSuccess()
    {
        OnDancerSwapSuccess?.Invoke(m_proDancer, m_purchaseType);
        // Pass through false just in case it needs to be turned off
        ProDancers.Instance.UpdateCurrentProDancerAbilities(m_playerProfile, m_galvodorApiGeneral, m_playerInventory, m_proDancer, false);
        CloseWindow();

        // Only Swap logs swapProDancer here; buys already logged purchaseProDancer in BuySuccess.
        if (m_purchaseType == PurchaseType.Swap)
        {
            var properties = new Dictionary<string, object>
            {
                {"dancer_id", m_proDancer.m_id},
                {"gems_out", m_cost},
                {"gem_balance", m_playerProfile.HardCurrency}
            };
            AnalyticsManager.Instance.SendAnalytics("swapProDancer", properties);
        }
    }

    void SwapFail()
    {
        OnDancerSwapFail?.Invoke(m_proDancer, m_purchaseType);
        CloseWindow();
    }

    /// <summary>
    /// Nothing changes in the window here; AddChemistryCoroutine closes or refreshes the panel
    /// after the items are added.
    /// </summary>
    void InstantSuccess()
    {
        BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(AddChemistryCoroutine(m_proDancer));
    }

    /// <summary>
    /// Adds m_upgradeChemistry units of the dancer's inventory item, then recomputes abilities. A
    /// panel opened through InstantUpgradeClicked closes, while one opened through Populate
    /// repopulates, reading the new levels and showing the next upgrade cost. OnInstantSuccess is
    /// raised last, after the panel has changed.
    /// </summary>
    private IEnumerator AddChemistryCoroutine(ProDancers.ProDancer dancer)
    {
        List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>();
        PlayerInventory.InventoryItemData itemData = new PlayerInventory.InventoryItemData(dancer.m_inventoryId, m_currentProDancerAbilities.m_upgradeChemistry);
        items.Add(itemData);
        yield return m_playerInventory.UnlockItems(items, null, null);

        ProDancers.Instance.UpdateCurrentProDancerAbilities(m_playerProfile, m_galvodorApiGeneral, m_playerInventory, dancer, false);

        if (m_upgradeDirectFromMainMenu == true)
        {
            CloseWindow();
        }
        else
        {
            Repopulate();
        }

        OnInstantSuccess?.Invoke(m_proDancer, m_purchaseType);
    }

    /// <summary>
    /// Instant failures only close the panel and raise no event.
    /// </summary>
    void InstantFail()
    {
        CloseWindow();
    }

    /// <summary>
    /// Only the root is hidden; m_uiObject and the canvas group keep their state until Repopulate
    /// resets them.
    /// </summary>
    void CloseWindow()
    {
        m_rootObject.SetActive(false);
    }
}
