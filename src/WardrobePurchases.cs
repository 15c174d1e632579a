/*
 * Prices, highlights and buys wardrobe items shown as thumbnails, and buys the whole set of items
 * being tried on. PopulatePricing and PopulateItem set up each ThumbnailItem with its cost text,
 * its buy-button listeners that lead to PurchaseItem, its equipped state and its "new" highlight.
 * A single purchase stores its details in m_currentPurchaseInfo and shows a confirmation panel
 * whose confirm callback is MakePurchase; the inventory coroutine then calls PurchasedOK or
 * PurchasedFailed, which read that same field. The try-on path, KeepConfirmDialog then
 * MakeAllPurchase then MakePurchasesOfAllMissingItems, relies on UpdateTryingOnCost having filled
 * m_tryingOn and m_tryingOnWouldCost first. Highlight state lives in two static PlayerPrefs-backed
 * sets shared by every instance.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using FullInspector;
using BRIBERO;

public partial class WardrobePurchases : BaseBehavior
{
    [Inject] private PlayerInventory m_playerInventory;
    [Inject] private PlayerProfile m_playerProfile;
    [Inject] private PurchasableItemData m_purchasableItemData;

    [SerializeField] private bool m_characterCustomisationLogging = false;
    [SerializeField] private GameObject m_ftueChecker = null;
    [SerializeField] private GameObject m_purchasePanelsData = null;
    [SerializeField] public I2Tags m_I2Tags;
    [SerializeField] private WardrobeProDancerPopulator m_wardrobeProDancerPopulator;
    /// <summary>
    /// Rebuilt by UpdateTryingOnCost; each entry is an unowned item, or the shown pro dancer, that
    /// is currently worn in preview and would be bought by MakePurchasesOfAllMissingItems.
    /// </summary>
    private List<PurchaseInfo> m_tryingOn = new List<PurchaseInfo>();
    /// <summary>
    /// Maps a description key, either a localisation id or a pro dancer's name, to the summed cost
    /// of the tried-on items under that key; StringModifier renders it into the keep dialog.
    /// </summary>
    private XDictionary<string, int> m_tryingOnDescription = new XDictionary<string, int>();
    /// <summary>
    /// The three panel accessors are refilled from m_purchasePanelsData by SetPanelsData before
    /// each dialog is shown.
    /// </summary>
    private PanelDataBuyConfirmationAccess m_buyConfirmation = new PanelDataBuyConfirmationAccess();
    private PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency = new PanelDataNotEnoughCurrencyAccess();
    private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();
    /// <summary>
    /// Holds one purchase at a time: PurchaseItem overwrites it, and PurchasedOK and
    /// PurchasedFailed read whatever it holds when they run.
    /// </summary>
    private PurchaseInfo m_currentPurchaseInfo;
    private int m_tryingOnWouldCost = 0;
    private int m_purchaseCost;
    private AccessoryDataInterface m_accessoryRecipes = null;
 
    /// <summary>
    /// Caches the accessory recipes from the female customisation data; when either the link or its
    /// data is missing, m_accessoryRecipes stays null.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        CharacterCustomisationLink c = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
        CharacterCustomisationData data = (c != null) ? c.Data : null;
        if (data != null)
            m_accessoryRecipes = data.m_accessories;
    }

    /// <summary>
    /// Comma-separated item ids treated as old items; IsOldItem splits it into ms_oldItemsLookup on
    /// first use, and ShouldHighlight never highlights these unless they are in the include set.
    /// </summary>
    private const string ms_oldItems = "CLOTHES1,CLOTHES2,CLOTHES3,CLOTHES4,CLOTHES5,CLOTHES6,CLOTHES7,CLOTHES8,CLOTHES10,CLOTHES11,CLOTHES12,CLOTHES13,CLOTHES14,CLOTHES15,CLOTHES16,CLOTHES17,CLOTHES18,CLOTHES19,CLOTHES20,CLOTHES21,CLOTHES22,CLOTHES23,CLOTHES24,CLOTHES25,CLOTHES26,CLOTHES27,CLOTHES28,CLOTHES29,CLOTHES30,CLOTHES31,CLOTHES32,CLOTHES33,CLOTHES34,CLOTHES35,CLOTHES36,CLOTHES37,CLOTHES38,CLOTHES39,CLOTHES40,CLOTHES41,CLOTHES42,CLOTHES43,CLOTHES44,CLOTHES45,CLOTHES46,CLOTHES47,CLOTHES48,CLOTHES49,CLOTHES50,CLOTHES51,CLOTHES52,CLOTHES53,CLOTHES54,CLOTHES55,CLOTHES56,CLOTHES57,CLOTHES58,CLOTHES59,CLOTHES60,CLOTHES61,CLOTHES62,CLOTHES63,CLOTHES64,CLOTHES65,CLOTHES66,CLOTHES67,CLOTHES68,CLOTHES69,CLOTHES70,CLOTHES71,CLOTHES72,CLOTHES73,CLOTHES74,CLOTHES75,CLOTHES76,CLOTHES77,CLOTHES78,CLOTHES79,CLOTHES98,CLOTHES99,CLOTHES100,CLOTHES101,CLOTHES102,CLOTHES103,CLOTHES104,CLOTHES105,CLOTHES106,CLOTHES107,CLOTHES108,CLOTHES109,SHOES1,SHOES2,SHOES3,SHOES4,SHOES5,SHOES6,SHOES7,SHOES8,SHOES9,SHOES10,SHOES11,SHOES12,SHOES13,SHOES14,SHOES15,SHOES16,SHOES17,SHOES18,SHOES19,SHOES20,SHOES21,SHOES22,SHOES23,SHOES24,SHOES25,SHOES26,SHOES27,SHOES28,SHOES29,SHOES30,SHOES31,SHOES32,SHOES33,SHOES34,SHOES35,SHOES36,SHOES37,SHOES38,SHOES39,SHOES40,SHOES41,SHOES42,SHOES43,SHOES44,HAIR1,HAIR2,HAIR3,HAIR4,HAIR5,HAIR6,HAIR7,HAIR8,HAIR9,HAIR10,HAIR12,HAIR13,HAIRCLR1,HAIRCLR2,HAIRCLR3,HAIRCLR4,HAIRCLR5,HAIRCLR6,HAIRCLR7,HAIRCLR8,HAIRCLR9,HAIRCLR10,HAIRCLR11,HAIRCLR12,HAIRCLR13,HAIRCLR14,HAIRCLR15,HAIRCLR16,HAIRCLR17,HAIRCLR18,HAIRCLR19,HAIRCLR20,HAIRCLR21,HAIRCLR22,HAIRCLR23,HAIRCLR24,HAIRCLR25,HAIRCLR26,HAIRCLR27,HEAD1,HEAD2,HEAD3,HEAD4,HEAD5,HEAD6,SKINCLR1,SKINCLR2,SKINCLR3,SKINCLR4,SKINCLR7,SKINCLR6,SKINCLR5,SKINCLR8,SKINCLR9,SKINCLR10,EYECLR1,EYECLR2,EYECLR3,EYECLR4,EYECLR5,EYECLR6,EYECLR7,EYECLR8,EYECLR9,MAKEUP1,MAKEUP3,MAKEUP2,MAKEUP4,MAKEUP5,MAKEUP6,MAKEUP7,MAKEUP8,MAKEUP9,MAKEUP10,MAKEUP11,MAKEUP12,MAKEUP13,MAKEUP14,MAKEUP15,MAKEUP16,MAKEUP17,MAKEUP18,MAKEUP19,MAKEUP22,MAKEUP23,MAKEUP24,MAKEUP25,MAKEUP26,MAKEUP27,MAKEUP28,MAKEUP29,MAKEUP30,MAKEUP31,MAKEUP32,MAKEUP34,MAKEUP33,MAKEUP35,MAKEUP36,MAKEUP37,MAKEUP38,MAKEUP40,MAKEUP41,MAKEUP42,MAKEUP43,MAKEUP44,MAKEUP45,AMULET1,AMULET2,AMULET3,AMULET4,AMULET5,AMULET6,AMULET7,AMULET8,AMULET9,AMULET10,AMULET11,AMULET12,AMULET13,AMULET14,AMULET16,AMULET17,AMULET19,AMULET20,ACCESSORY1,ACCESSORY2,ACCESSORY3,ACCESSORY4,ACCESSORY5,ACCESSORY6,ACCESSORY7,ACCESSORY8,ACCESSORY9,ACCESSORY10,ACCESSORY11,ACCESSORY12,ACCESSORY13,ACCESSORY14,ACCESSORY15,ACCESSORY16,ACCESSORY17,ACCESSORY18,ACCESSORY19,ACCESSORY20,ACCESSORY21,ACCESSORY22,ACCESSORY23,ACCESSORY24,ACCESSORY25,ACCESSORY28,ACCESSORY29,ACCESSORY31,ACCESSORY32,ACCESSORY33,ACCESSORY34,ACCESSORY35,ACCESSORY36,ACCESSORY37,ACCESSORY38,ACCESSORY39,ACCESSORY40,ACCESSORY41,ACCESSORY42,ACCESSORY43,ACCESSORY44,ACCESSORY45,ACCESSORY46,ACCESSORY47,ACCESSORY48,ACCESSORY49,ACCESSORY50,ACCESSORY51,ACCESSORY52,ACCESSORY53,ACCESSORY54,ACCESSORY55,ACCESSORY56,ACCESSORY57,ACCESSORY58,ACCESSORY59";
    private static Dictionary<string, string> ms_oldItemsLookup = null;
    /// <summary>
    /// Include set holds ids forced to show the "new" bubble; the exclude set below holds ids that
    /// should no longer show it.
    /// </summary>
    private static PrefsList ms_highlightInclude = new PrefsList("newGiftItems");
    private static PrefsList ms_highlightExclude = new PrefsList("triedOnNewItems");
    /// <summary>
    /// A set of item ids persisted as one '+'-separated PlayerPrefs string, loaded lazily on the
    /// first Contains and rewritten in full on every change.
    /// </summary>
    public class PrefsList
    {
        public PrefsList(string prefsKey)
        {
            m_prefsKey = prefsKey;
        }
        private string m_prefsKey;
        private Dictionary<string, string> m_lookups;
        /// <summary>
        /// Loads only once per instance; empty segments and repeated ids are skipped, so "+A+B+"
        /// splits into "", "A", "B", "" and yields the set {A, B}.
        /// </summary>
        private void Prepare()
        {
            if (m_lookups == null)
            {
                m_lookups = new Dictionary<string, string>();
                string itemIds = PlayerPrefs.GetString(m_prefsKey, string.Empty);
                string[] items = itemIds.Split(new char[] { '+' });
                foreach (string itemId in items)
                {
                    if (string.IsNullOrEmpty(itemId))
                        continue;
                    if (m_lookups.ContainsKey(itemId))
                        continue;
                    m_lookups.Add(itemId, itemId);
                }
            }
        }
        /// <summary>
        /// Writes a leading and trailing '+', so {A, B} becomes "+A+B+"; Prepare's empty-segment
        /// skip reads that back correctly.
        /// </summary>
        private void Write()
        {
            string all = "+";
            foreach (KeyValuePair<string, string> kvp in m_lookups)
            {
                all += kvp.Key + "+";
            }
            PlayerPrefs.SetString(m_prefsKey, all);
        }
        public bool Contains(string itemId)
        {
            Prepare();
            return m_lookups.ContainsKey(itemId);
        }
        /// <summary>
        /// Contains runs first so m_lookups is loaded before use; an id that is already present
        /// returns false and nothing is written.
        /// </summary>
        public bool AddItem(string itemId)
        {
            if (Contains(itemId))
                return false;
            m_lookups.Add(itemId, itemId);
            Write();
            return true;
        }
        /// <summary>
        /// An id that is absent returns false without touching PlayerPrefs.
        /// </summary>
        public bool RemoveItem(string itemId)
        {
            if (!Contains(itemId))
                return false;
            m_lookups.Remove(itemId);
            Write();
            return true;
        }
    }
    /// <summary>
    /// Keeps both button objects and their active states from before a purchase, so the callbacks
    /// can restore them afterwards.
    /// </summary>
    public struct PurchaseInfo
    {
        public string itemId;
        public int cost;
        public GameObject buyButton;
        public bool buyButtonActive;
        public GameObject secondBuyButton;
        public bool secondBuyButtonActive;
    }
    public event Action OnAllPurchasedOK;
    public event Action<PurchaseInfo> OnPurchasedOK;
    public event Action OnRemovePreviewItems;
    public List<PurchaseInfo> TryingOn
    {
        get { return m_tryingOn; }
        private set { m_tryingOn = value; }
    }
    public int TryingOnWouldCost
    {
        get { return m_tryingOnWouldCost; }
        private set { m_tryingOnWouldCost = value; }
    }

    /// <summary>
    /// Sets the buy button and highlight for one thumbnail; report only feeds the optional log line
    /// at the end.
    /// </summary>
    public void PopulatePricing(ThumbnailItem itemScript, string itemId)
    {
        bool ftueIsOver = !FtueStoreState.IsInFTUE();
        string report = "???";
        // Without a buy-cost button the pricing branch is skipped, but the highlight section still
        // runs.
        if (itemScript.HasBuyCost())
        {
            if (HasItemBeenPurchased(itemId))
            {
                itemScript.SetBuyButtonActive(false);
                report = "[-] already purchased";
            }
            else if (itemScript.m_rarity == ItemRarity.Exclusive)
            {
                itemScript.SetBuyButtonActive(false);
                report = "[-] artificially-priced exclusive item";
            }
            else
            {
                // Items without an entry in the purchasable data fall to the else branch and get
                // no price.
                PurchasableItemData.PurchasableItemInfo info = GetPurchasableItemInfo(itemId);
                if (info != null)
                {
                    int cost = info.hardCurrencyCost;
                    itemScript.SetBuyCostText(cost.ToString());
                    // The listener captures itemId, itemScript and the cost at populate time;
                    // PurchaseItem checks CanPurchaseItem again at click time.
                    itemScript.AddBuyButtonListener(() =>
                    {
                        PurchaseItem(itemId, itemScript, cost);
                    });
                    if (itemScript.HasUnselectableImage())
                    {
                        if (ftueIsOver)
                        {
                            itemScript.SetUnselectableImageActive(false);
                            report = "[+++] ftue has ended";
                        }
                        else
                        {
                            // During FTUE a priced item is shown as unselectable, and both its
                            // button and its buy button are disabled.
                            itemScript.SetUnselectableImageActive(true);
                            itemScript.SetButtonInteractable(false);
                            itemScript.SetBuyButtonActive(false);
                            report = "[-] ftue still ongoing";
                        }
                    }
                    else
                    {
                        report = "[?] unselectable image missing";
                    }
                    // The second buy button is registered whether or not FTUE is over; the
                    // returned bool only changes the log text.
                    if (itemScript.AddSecondBuyButtonListener(() =>
                    {
                        PurchaseItem(itemId, itemScript, cost);
                    }))
                    {
                        report += ", second buy button registered";
                    }
                    else
                    {
                        report += " [missing or invalid second buy button]";
                    }
                }
                else
                {
                    // With no price info the buy button is hidden; during FTUE the second button
                    // instead advances the FTUE substate through IncrementIfActive on
                    // m_ftueChecker.
                    itemScript.SetBuyButtonActive(false);
                    report = "[-] no purchasable item info";
                    if (!ftueIsOver && (m_ftueChecker != null)
                        && itemScript.AddSecondBuyButtonListener(() =>
                        {
                            m_ftueChecker.GetComponent<IncrementIfActive>().IncreaseSubstateIfActive();
                        }))
                    {
                        report += ", second buy button registered ftue checker";
                    }
                }
            }
        }
        else
        {
            report = "[-] no 'BuyCost' button";
        }
        {   // highlight section
            bool hasBeenPurchased = HasItemBeenPurchased(itemId);
            // ShouldHighlight decides the bubble, but unowned clothing is always forced to no
            // highlight below.
            bool highlight = ShouldHighlight(itemId, HasItemBeenPurchased(itemId));
            if ((itemScript.m_part == CharacterCustomisation.Part.Clothing) && !hasBeenPurchased)
            {   // we did not remove this code but instead purchased all clothes so have removed the very rare possibility that the user did not give the dancer any clothes
                // leaving this intact under the old logic with makes the "new" bubble appear on the default clothes of the user does not give the dancer any clothes at all
                highlight = false;
            }
            itemScript.SetNewItemImageActive(highlight);
        }
        if (m_characterCustomisationLogging) Debug.LogFormat("[wardrobe]: itemId='{0}', {1}", itemId, report);
    }

    /// <summary>
    /// Compares the thumbnail's id with the character's field for the matching part; accessories
    /// are a membership check on the character's list, and any other part returns false.
    /// </summary>
    public bool IsEquipped(ThumbnailItem itemScript, ref CharacterData characterData)
    {
        CharacterCustomisation.Part part = itemScript.m_part;
        string itemId = itemScript.m_itemId;
        bool itemIsEquipped = false;
        switch (part)
        {
            case CharacterCustomisation.Part.Clothing:
                itemIsEquipped = itemId == characterData.clothingId;
                break;
            case CharacterCustomisation.Part.Shoes:
                itemIsEquipped = itemId == characterData.shoesId;
                break;
            case CharacterCustomisation.Part.Hair:
                itemIsEquipped = itemId == characterData.hairId;
                break;
            case CharacterCustomisation.Part.HairClr:
                itemIsEquipped = itemId == characterData.hairClrId;
                break;
            case CharacterCustomisation.Part.Head:
                itemIsEquipped = itemId == characterData.headId;
                break;
            case CharacterCustomisation.Part.EyeClr:
                itemIsEquipped = itemId == characterData.eyesClrId;
                break;
            case CharacterCustomisation.Part.Eyes:
                itemIsEquipped = itemId == characterData.eyesId;
                break;
            case CharacterCustomisation.Part.SkinClr:
                itemIsEquipped = itemId == characterData.skinClrId;
                break;
            case CharacterCustomisation.Part.Makeup:
                itemIsEquipped = itemId == characterData.makeupId;
                break;
            case CharacterCustomisation.Part.Amulet:
                itemIsEquipped = itemId == characterData.amuletId;
                break;
            case CharacterCustomisation.Part.Accessory:
                itemIsEquipped = characterData.HasAccessory(itemId);
                break;
            default:
                break;
        }
        return itemIsEquipped;
    }

    /// <summary>
    /// Copies camera index, rarity and dance type from itemBase, which must be non-null because it
    /// is read without a check; placement is copied only for AccessoryRecipe items.
    /// </summary>
    public bool PopulateItem(ThumbnailItem itemScript, ref CharacterData characterData, string itemId, CustomDataBase itemBase)
    {        
        CharacterCustomisation.Part part = itemScript.m_part;
        bool itemIsEquipped = IsEquipped(itemScript, ref characterData);
        if (itemBase is AccessoryRecipe)
        {
            itemScript.m_accessoryPlacement = (itemBase as AccessoryRecipe).m_placement;
        }
        itemScript.m_cameraIndex = itemBase.m_cameraIndex;
        itemScript.m_rarity = itemBase.m_rarity;
        itemScript.m_danceType = itemBase.m_dance;
        itemScript.SetEquipped(itemIsEquipped);
        itemScript.Populate(m_playerInventory);
        // The buy title is shown only on the equipped item.
        itemScript.SetBuyTitleActive(itemIsEquipped);
        return itemIsEquipped;
    }

    public int GetPurchasedQuantity(string itemId)
    {
        // Ownership is read through DressLevelManager rather than directly from the inventory
        // dictionary.
        return Singleton<DressLevelManager>.Instance.GetQuantity(m_playerInventory, itemId);
    }
    public bool HasItemBeenPurchased(string itemId)
    {
        return GetPurchasedQuantity(itemId) > 0;
    }
    /// <summary>
    /// Returns null when the id has no entry in the purchasable item data.
    /// </summary>
    public PurchasableItemData.PurchasableItemInfo GetPurchasableItemInfo(string itemId)
    {
        PurchasableItemData.PurchasableItemInfo info = null;
        if (m_purchasableItemData.Items.TryGetValue(itemId, out info))
            return info;
        return null;
    }
    /// <summary>
    /// Purchasable only if the item is not yet owned and has price info.
    /// </summary>
    public bool CanPurchaseItem(string itemId)
    {
        if (HasItemBeenPurchased(itemId))
            return false;
        if (GetPurchasableItemInfo(itemId) == null)
            return false;
        return true;
    }
    /// <summary>
    /// Builds the lookup on the first call; the keys and values are the same id.
    /// </summary>
    public static bool IsOldItem(string itemId) {
        if (ms_oldItemsLookup == null) {
            ms_oldItemsLookup = new Dictionary<string, string>();
            string[] akeys = ms_oldItems.Split(new char[] { ',' });
            foreach (string k in akeys) {
                ms_oldItemsLookup.Add(k, k);
            }
        }
        return ms_oldItemsLookup.ContainsKey(itemId);
    }
    public static bool IsItemIncludedForHighlight(string itemId)
    {
        return ms_highlightInclude.Contains(itemId);
    }
    public static bool IsItemExcludedForHighlight(string itemId)
    {
        return ms_highlightExclude.Contains(itemId);
    }
    /// <summary>
    /// Does nothing during FTUE; otherwise moves the id from the exclude set to the include set, so
    /// ShouldHighlight returns true for it.
    /// </summary>
    public static void HighlightItem(string itemId)
    {
        if (FtueStoreState.IsInFTUE())
            return;
        ms_highlightExclude.RemoveItem(itemId);
        ms_highlightInclude.AddItem(itemId);
    }
    /// <summary>
    /// Old items are added to the exclude set only when allowOldItem is set, since ShouldHighlight
    /// already returns false for them once they leave the include set.
    /// </summary>
    public static void DontHighlightItem(string itemId, bool allowOldItem = false)
    {
        bool isOldItem = IsOldItem(itemId);
        if (allowOldItem || !isOldItem)
            ms_highlightExclude.AddItem(itemId);
        ms_highlightInclude.RemoveItem(itemId);
    }
    /// <summary>
    /// Precedence: the include set wins over everything; after that, an old, owned or excluded item
    /// returns false. For example, a new unowned item never tried on returns true, and after
    /// DontHighlightItem it returns false.
    /// </summary>
    public static bool ShouldHighlight(string itemId, bool hasBeenPurchased)
    {
        bool isOldItem = IsOldItem(itemId);
        bool includeFromHighlight = IsItemIncludedForHighlight(itemId);
        bool excludeFromHighlight = IsItemExcludedForHighlight(itemId);
        if (includeFromHighlight)
            return true;
        if (isOldItem)
            return false;
        if (hasBeenPurchased)
            return false;
        if (excludeFromHighlight)
            return false;
        return true;
    }

    /// <summary>
    /// Splits m_tryingOn into the pro dancer entry and ordinary items. The pro dancer is bought
    /// first, and the items only after it succeeds; if it fails, PurchasedAllFailed runs and no
    /// items are bought.
    /// </summary>
    public void MakePurchasesOfAllMissingItems() // check each missing item and purchase it if still needed
    {
        List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>();
        bool purchaseCurrentProDancer = false;
        bool unlockCurrentProDancer = false;
        foreach (PurchaseInfo pi in m_tryingOn)
        {
            string itemId = pi.itemId;
            bool addItemToInventoryAsPurchased = true;
            // Pro dancer entries never go into the inventory list; BuyingCurrentPro picks the
            // unlock branch, and otherwise the swap branch is taken.
            if (ProDancers.Instance.IsProDancer(itemId))
            {
                // The analytics data is built before any purchase, so gem_balance is the balance
                // before spending.
                Dictionary<string, object> analyticsData = new Dictionary<string, object> { { "dancer_id", itemId },
                { "gems_out", m_wardrobeProDancerPopulator.CostOfCurrentPro() }, { "gem_balance", m_playerProfile.HardCurrency } };
                if (m_wardrobeProDancerPopulator.BuyingCurrentPro())
                {
                    unlockCurrentProDancer = true;
                    addItemToInventoryAsPurchased = false;
                    AnalyticsManager.Instance.SendAnalytics("purchaseProDancer", analyticsData);
                }
                else
                {
                    purchaseCurrentProDancer = true;
                    addItemToInventoryAsPurchased = false;
                    AnalyticsManager.Instance.SendAnalytics("swapProDancer", analyticsData);
                }
            }
            if (addItemToInventoryAsPurchased)
            {
                PlayerInventory.InventoryItemData data = new PlayerInventory.InventoryItemData(itemId, 1);
                items.Add(data);
            }
        }
        // The swap flag is checked first; AddCostOfProDancer adds at most one pro dancer entry per
        // rebuild.
        if (purchaseCurrentProDancer)
        {
            StartCoroutine(m_playerProfile.PurchaseProDancer(() =>
            {
                m_wardrobeProDancerPopulator.WardrobePurchasesSuccess();
                BeginPurchaseItems(items);
            },
                () =>
            {
                PurchasedAllFailed();
            }, ProDancerInfoCanvas.PurchaseType.Swap, m_wardrobeProDancerPopulator.CostOfCurrentPro()));
        }
        else if (unlockCurrentProDancer)
        {
            StartCoroutine(m_playerProfile.PurchaseProDancer(() =>
            {
                // Started on the OffNodeCoroutine singleton, so the coroutine's lifetime follows
                // that object rather than this behaviour.
                Singleton<OffNodeCoroutine>.Instance.StartCoroutine(UnlockProThenPurchaseItems(items));
            },
                () =>
            {
                PurchasedAllFailed();
            }, ProDancerInfoCanvas.PurchaseType.Swap, m_wardrobeProDancerPopulator.CostOfCurrentPro()));
        }
        else
        {
            BeginPurchaseItems(items);
        }
    }

    /// <summary>
    /// Unlocks the inventory id of the pro dancer currently shown, waits for that coroutine to
    /// finish, then notifies the populator and buys the remaining items.
    /// </summary>
    private IEnumerator UnlockProThenPurchaseItems(List<PlayerInventory.InventoryItemData> items)
    {
        List<PlayerInventory.InventoryItemData> proItems = new List<PlayerInventory.InventoryItemData>();
        PlayerInventory.InventoryItemData itemData = new PlayerInventory.InventoryItemData(m_wardrobeProDancerPopulator.CurrentlyShowing().m_inventoryId, 1);
        proItems.Add(itemData);
        yield return StartCoroutine(m_playerInventory.UnlockItems(proItems, null, null));
        m_wardrobeProDancerPopulator.WardrobePurchasesSuccess();
        BeginPurchaseItems(items);
    }


    private void BeginPurchaseItems(List<PlayerInventory.InventoryItemData> items)
    {
       // An empty list counts as success at once, for example when only a pro dancer was being
       // tried on.
       if (items.Count == 0)
        {
            PurchasedAllOK(null);
        }
        else
        {
            StartCoroutine(m_playerInventory.PurchaseItems(items, null, PurchasedAllOK, PurchasedAllFailed));
        }
    }

    /// <summary>
    /// The buyButton parameter is ignored; it exists to match the PurchaseItems success callback.
    /// </summary>
    public void PurchasedAllOK(GameObject buyButton) 
    {
        m_playerProfile.RefreshProfileBegin(); // refresh the wallet / money count
        if (OnAllPurchasedOK != null)
            OnAllPurchasedOK();
    }

    public void PurchasedAllFailed() 
    {
        PurchaseFailedDialog(m_tryingOnWouldCost);
    }

    /// <summary>
    /// Hides both buy buttons while the purchase runs. PurchasedFailed restores both to their
    /// stored states, and PurchasedOK restores only the second one. It returns true for the
    /// confirmation panel's callback.
    /// </summary>
    public bool MakePurchase()
    {
        PlayerInventory.InventoryItemData data = new PlayerInventory.InventoryItemData(m_currentPurchaseInfo.itemId, 1);
        List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>();
        items.Add(data);
        if (m_currentPurchaseInfo.buyButton != null)
            m_currentPurchaseInfo.buyButton.SetActive(false);
        if (m_currentPurchaseInfo.secondBuyButton != null)
            m_currentPurchaseInfo.secondBuyButton.SetActive(false);
        StartCoroutine(m_playerInventory.PurchaseItems(items, m_currentPurchaseInfo.buyButton, PurchasedOK, PurchasedFailed));
        return true;
    }

    /// <summary>
    /// The first buy button stays hidden because the item is now owned; the wallet refresh is
    /// started before listeners hear of the purchase.
    /// </summary>
    public void PurchasedOK(GameObject buyButton)
    {
        if (m_currentPurchaseInfo.secondBuyButton != null)
            m_currentPurchaseInfo.secondBuyButton.SetActive(m_currentPurchaseInfo.secondBuyButtonActive);
        m_playerProfile.RefreshProfileBegin(); // refresh the wallet / money count
        if (OnPurchasedOK != null)
            OnPurchasedOK(m_currentPurchaseInfo);
    }

    public void PurchasedFailed()
    {
        if (m_currentPurchaseInfo.buyButton != null)
            m_currentPurchaseInfo.buyButton.SetActive(m_currentPurchaseInfo.buyButtonActive);
        if (m_currentPurchaseInfo.secondBuyButton != null)
            m_currentPurchaseInfo.secondBuyButton.SetActive(m_currentPurchaseInfo.secondBuyButtonActive);
        PurchaseFailedDialog(m_currentPurchaseInfo.cost);
    }

    /// <summary>
    /// Records the item and its button states, then only opens the confirmation panel; nothing is
    /// bought until the panel calls MakePurchase.
    /// </summary>
    public void PurchaseItem(string itemId, ThumbnailItem itemScript, int cost)
    {
        if (!CanPurchaseItem(itemId))
        {
            Debug.LogFormat("PurchaseItem - cannot purchase item='{0}'", itemId);
            return;
        }

        m_currentPurchaseInfo.itemId = itemId;
        m_currentPurchaseInfo.cost = cost;
        m_currentPurchaseInfo.buyButton = itemScript.GetBuyButton();
        m_currentPurchaseInfo.buyButtonActive = itemScript.IsBuyButtonActive();
        m_currentPurchaseInfo.secondBuyButton = itemScript.GetSecondBuyButton();
        m_currentPurchaseInfo.secondBuyButtonActive = itemScript.IsSecondBuyButtonActive();

        BuyConfirmationDialog(cost);
    }
    
    /// <summary>
    /// NEEDED is cost minus balance; a cost of 50 with 30 hard currency appends 20. COINSYMBOL
    /// appends nothing.
    /// </summary>
    public void GetCostString(string name, StringBuilder value)
    {
        switch (name)
        {
            case "COST":
                value.Append(m_purchaseCost);
                break;
            case "NEEDED":
                value.Append(m_purchaseCost-m_playerProfile.HardCurrency);
                break;
            case "COINSYMBOL":
                break;
        }
    }

    private void SetPanelsData()
    {
        m_buyConfirmation.SetFromObjectContainingPanelData(m_purchasePanelsData);
        m_notEnoughCurrency.SetFromObjectContainingPanelData(m_purchasePanelsData);
        m_purchaseFailed.SetFromObjectContainingPanelData(m_purchasePanelsData);
    }

    // used in the normal mode
    private void BuyConfirmationDialog(int cost)
    {
        SetPanelsData();
        bool closeWardrobeAfterPurchase = false;
        bool buyAllButton = false;
        bool buyButton = true;
        // The single-item dialog passes false and no buy-all button, and uses MakePurchase as its
        // confirm action.
        PurchasePanelsHelper script = PurchasePanelsHelper.Purchase(m_buyConfirmation, m_notEnoughCurrency, cost, closeWardrobeAfterPurchase, buyAllButton, buyButton, MakePurchase, "wardrobe - one item");
    }

    // used in the try-on mode
    public void KeepConfirmDialog(int cost, bool closeWardrobeAfterPurchase)
    {
        SetPanelsData();
        // Whether more than one item is kept goes in the argument where the single-item dialog
        // passes closeWardrobeAfterPurchase; that parameter here only enables the return-items
        // button.
        bool multipleItems = m_tryingOn.Count > 1;
        bool buyAllButton = true;
        bool buyButton = true;
        PurchasePanelsHelper script = PurchasePanelsHelper.Purchase(m_buyConfirmation, m_notEnoughCurrency, cost, multipleItems, buyAllButton, buyButton, MakeAllPurchase, "wardrobe - multiple items");
        // When the helper returns null, no description expansion or return-items callback is
        // attached.
        if (script != null)
        {
            script.SetStringModifierCallback(StringModifier);
            if (closeWardrobeAfterPurchase)
            {
                script.EnableReturnItemsButton(true);
            }
            script.SetReturnItemsCallback(RemovePreviewItems);
        }
    }

    public void RemovePreviewItems()
    {
        if (OnRemovePreviewItems != null)
            OnRemovePreviewItems();
    }

    /// <summary>
    /// Expands DESCRIPTION into text such as "\n\n&lt;hair style&gt; &lt;coin&gt; 30, &lt;shoes&gt;
    /// &lt;coin&gt; 20\n", with each key translated. It returns true for DESCRIPTION even when the
    /// map is empty and nothing is appended, and false for any other name.
    /// </summary>
    private bool StringModifier(PurchasePanelsHelper script, string name, StringBuilder value)
    {
        switch (name)
        {
            case "DESCRIPTION":
                if (m_tryingOnDescription.Count > 0)
                {
                    value.Append("\n\n");
                    bool first = true;
                    foreach (KeyValuePair<string, int> kvp in m_tryingOnDescription)
                    {
                        string description = kvp.Key;
                        string descriptionLocalized = DynamicLocalize.Translate(description, m_I2Tags);
                        if (!first) value.Append(", ");
                        first = false;
                        value.Append(descriptionLocalized + " ");
                        script.StringModifier("COINSYMBOL", value);
                        value.Append(" " + kvp.Value.ToString());
                    }
                    value.Append("\n");
                }
                return true;
        }
        return false;
    }

    private void PurchaseFailedDialog(int cost)
    {
        SetPanelsData();
        // The failure panel is shown only when the panel data supplied an object.
        if(m_purchaseFailed.m_panelObject)
        {
            m_purchaseFailed.m_panelObject.SetActive(true);
        }
    }

    /// <summary>
    /// Always returns true to the panel; the real outcome arrives later through OnAllPurchasedOK or
    /// the failure dialog.
    /// </summary>
    public bool MakeAllPurchase()
    {
        MakePurchasesOfAllMissingItems();
        return true;
    }
}
