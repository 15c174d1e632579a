/*
 * Keeps a local copy of the player's inventory as item id to quantity, and keeps it in step with
 * the game server through coroutines that download, unlock, zero and buy items. Each server-facing
 * coroutine first takes m_syncBlock through a SyncBlock.Locker, sends or fetches JSON over the
 * profile's inventory or purchase routes, and changes Items only after the reply reports success.
 * Sync does nothing while another locked operation holds the block, but it retries its own
 * download every second until the server answers. AddRewardsToLocalInventory and ZeroAlItems, by
 * contrast, start without taking the lock themselves.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Zenject;

public class PlayerInventory : MonoBehaviour, PlayerInventoryInterface
{
     /// <summary>
     /// One inventory row as sent to and read from the server; quantity is a delta when unlocking
     /// or buying, and is not read by the zero route's local update.
     /// </summary>
     [Serializable] public class InventoryItemData
    {
        public string id;
        public int quantity;

        public InventoryItemData()
        {

        }

        public InventoryItemData(string newId, int newQuantity)
        {
            id = newId;
            quantity = newQuantity;
        }
    }

    /// <summary>
    /// Reply shape of the inventory download; success stays false unless the reply sets it, so
    /// UpdateInventory rejects an empty or partial reply.
    /// </summary>
    [Serializable] public class InventoryBlob
    {
        public bool success = false;
        public List<InventoryItemData> items = new List<InventoryItemData>();
    }

    /// <summary>
    /// JsonUtility serializes objects rather than bare lists, so the list is wrapped in a field
    /// named items to form the request body for the unlock, zero and purchase routes.
    /// </summary>
    [Serializable] public class UnlockPostData
    {
        public List<InventoryItemData> items = new List<InventoryItemData>();
        public UnlockPostData(List<InventoryItemData> newItems)
        {
            items = newItems;
        }
    }

    /// <summary>
    /// Shared reply for unlock, zero and purchase; success marks the call as handled and
    /// failedItems names the ids the server turned down.
    /// </summary>
    [Serializable] public class UnlockResponseBlob
    {
        public bool success;
        public List<InventoryItemData> failedItems = new List<InventoryItemData>();
    }

    /// <summary>
    /// Local entry holding only a count; the id lives as the key in Items, so the class can be
    /// built from a server row or a gacha reward alike.
    /// </summary>
    public class InventoryItemInfo
    {
        public int quantity;

        public InventoryItemInfo(InventoryItemData item)
        {
            quantity = item.quantity;
        }

        public InventoryItemInfo(GalvodorApiGacha.InventoryReward item)
        {
            quantity = item.quantity;
        }
    }

    /// <summary>
    /// Created in Awake, so it is null until then; a zeroed item keeps its key with quantity 0
    /// rather than being removed.
    /// </summary>
    public Dictionary<string, InventoryItemInfo> Items { get; private set; }
    /// <summary>
    /// True while any locked coroutine holds m_syncBlock; Sync uses it to skip rather than queue
    /// behind another operation.
    /// </summary>
    public bool Busy { get { return m_syncBlock.Locked(); } }

    [Inject]
    PurchasableItemData m_purchasableItemData;

    [Inject]
    AnalyticsHelper m_analyticsHelper;
    
    public static PlayerInventory Instance;

    [Inject]
    GalvodorApiAdapter m_galvodorApiAdapter;

    [Inject]
    PlayerProfile m_playerProfile;

    SyncBlock m_syncBlock = new SyncBlock();

    public void Awake()
    {
        // Each Awake overwrites the static, so the last PlayerInventory to wake is the one
        // Instance returns.
        Instance = this;
        Items = new Dictionary<string, InventoryItemInfo>();
    }

    public IEnumerator Sync()
    {
        // A call made while the block is held returns at once without downloading, so callers
        // cannot rely on fresh data after it ends.
        if (!Busy)
        {
            SyncBlock.Locker locker = new SyncBlock.Locker();
            yield return locker.Lock(m_syncBlock, "PlayerInventory Sync");

            bool success = false;
            // Retries until a reply parses with success true, waiting one second between tries,
            // and holds the lock for the whole loop so no unlock or purchase can interleave with
            // the refresh.
            do
            {
                var operation = m_galvodorApiAdapter.Download(
                    "/inventories/" + m_playerProfile.Profile,
                    m_playerProfile.Id,
                    m_playerProfile.Secret,
                    m_playerProfile.Profile
                );

                yield return StartCoroutine(operation);

                InventoryBlob data = operation.DeserializeResponse<InventoryBlob>();

                success = UpdateInventory(data);
                if (!success)
                    yield return new WaitForSeconds(1);
            }
            while (!success);

            // Released only after a successful download, since the loop above has no other exit.
            locker.Unlock();
        }
    }

    /// <summary>
    /// Replaces the whole local inventory with the server's list; a null or unsuccessful blob
    /// leaves Items untouched and returns false so Sync retries. Ids in the list must be unique,
    /// since Dictionary.Add throws on a repeated key.
    /// </summary>
    public bool UpdateInventory(InventoryBlob data)
    {
        if (data != null && data.success)
        {
            Items.Clear();

            foreach (var i in data.items)
                Items.Add(i.id, new InventoryItemInfo(i));

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Adds gacha rewards straight into Items without a server call or the lock. A reward counts as
    /// new when the id is absent or its count was 0; for example an entry at 0 receiving 2 becomes
    /// 2 and, if it is clothing, is highlighted in the wardrobe.
    /// </summary>
    public void AddRewardsToLocalInventory(GalvodorApiGacha.GachaRewards rewards)
    {
        if (rewards == null)
            return;

        foreach (var itemReward in rewards.inventoryRewards)
        {
            bool isNewInventoryEntry = false;

            // check if present
            InventoryItemInfo existingItem = null;
            if (Items.TryGetValue(itemReward.id, out existingItem))
            {
                // check if we're going from zero to non-zero quantity, for "new" items
                isNewInventoryEntry = ((existingItem.quantity == 0) && (itemReward.quantity != 0));

                existingItem.quantity += itemReward.quantity;
            }
            else
            {
                isNewInventoryEntry = true;
                Items.Add(itemReward.id, new InventoryItemInfo(itemReward));
            }

            if (isNewInventoryEntry)
            {
                switch (itemReward.type)
                {
                    case ItemType.Clothing:
                        {
                            WardrobePurchases.HighlightItem(itemReward.id);
                            break;
                        }
                }
            }
        }
    }

    // the purpose of this method is to ensure a user is set
    // to a certian count of the ftue dances however many times
    // the are downloaded. this is a failsafe measure to prevent
    // abuse of this flow.
    public IEnumerator ZeroFTUEItems(int qs1Got, int qs2Got, int jv1Got)
    {
        List<InventoryItemData> removeItems = new List<InventoryItemData>();
        List<InventoryItemData> gainItems = new List<InventoryItemData>();

        // Jive step 1 and quickstep spin are treated as owned or not: a zero count from the caller
        // zeroes any owned copy, and a nonzero count unlocks one copy only when none is owned.
        string jiveStep1Key = DanceScript.GenerateUniqueID(DanceScript.MoveType.JiveStep1);
        InventoryItemData jiveStep1Item = new InventoryItemData(jiveStep1Key, 1);
        bool gotInventoryJS1 = HasAnyOf(jiveStep1Key);
        if (jv1Got == 0)
        {
            if (gotInventoryJS1)
                removeItems.Add(jiveStep1Item);
        }
        else
        {
            if (!gotInventoryJS1)
                gainItems.Add(jiveStep1Item);
        }

        string quickStepSpinKey = DanceScript.GenerateUniqueID(DanceScript.MoveType.QuickstepSpin);
        InventoryItemData quickstepSpin = new InventoryItemData(quickStepSpinKey, 1);
        bool gotInventoryQS2 = HasAnyOf(quickStepSpinKey);
        if (qs2Got == 0)
        {
            if (gotInventoryQS2)
                removeItems.Add(quickstepSpin);
        }
        else
        {
            if (!gotInventoryQS2)
                gainItems.Add(quickstepSpin);
        }

        string quickStepHopScotch = DanceScript.GenerateUniqueID(DanceScript.MoveType.QuickstepHopScotch);
        InventoryItemData quickStepHopScotchItem = new InventoryItemData(quickStepHopScotch, 1);
        // Hop scotch is capped rather than toggled: if the player holds more than qs1Got, the item
        // is zeroed and then qs1Got is unlocked again. For example 3 held with qs1Got 1 gives zero
        // then +1, leaving 1; 2 held with qs1Got 0 is only zeroed; holding qs1Got or fewer changes
        // nothing.
        int inventoryQS1 = GetQuantityOf(quickStepHopScotch);
        if (inventoryQS1 > qs1Got)
        {
            removeItems.Add(quickStepHopScotchItem);
            if (qs1Got > 0)
            {
                InventoryItemData new2QS1 = new InventoryItemData(quickStepHopScotch, qs1Got);
                gainItems.Add(new2QS1);
            }
        }       

        // Zeroing runs before unlocking, because unlocking adds to the current count; reversed,
        // the re-added hop scotch amount would be wiped.
        if (removeItems.Count > 0)
            yield return StartCoroutine(ZeroItems(removeItems, null, null));

        if (gainItems.Count > 0)
            yield return StartCoroutine(UnlockItems(gainItems, null, null)); 
    }

    /// <summary>
    /// Asks the server to grant the listed quantities and, on success, adds them locally; the lock
    /// is held across the network wait so Sync and other locked calls cannot interleave. On a
    /// failed or unreadable reply nothing local changes and only onFailure runs.
    /// </summary>
    public IEnumerator UnlockItems(List<InventoryItemData> items, Action onSuccess = null, Action onFailure = null)
    {
        SyncBlock.Locker locker = new SyncBlock.Locker();
        yield return locker.Lock(m_syncBlock, "UnlockItems");

        string data = JsonUtility.ToJson(new UnlockPostData(items));
       
        var operation = m_galvodorApiAdapter.Upload(
            "POST",
            "/inventories/" + m_playerProfile.Profile,
            data,
            m_playerProfile.Id,
            m_playerProfile.Secret,
            m_playerProfile.Profile
        );

        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

        var resp = operation.DeserializeResponse<UnlockResponseBlob>();
        if (resp != null && resp.success)
        {
            HandleUnlockItemsResponseInSyncBlock(items, resp);

            if (onSuccess != null)
                onSuccess();
        }
        else
        {
            if (onFailure != null)
                onFailure();
        }

        locker.Unlock();
    }

    /// <summary>
    /// Locked wrapper for applying an unlock reply that was obtained elsewhere, for callers that do
    /// not already hold m_syncBlock.
    /// </summary>
    public IEnumerator HandleUnlockItemsResponse(List<InventoryItemData> items, UnlockResponseBlob resp)
    {
        SyncBlock.Locker locker = new SyncBlock.Locker();
        yield return locker.Lock(m_syncBlock, "HandleUnlockItemsResponse");

        HandleUnlockItemsResponseInSyncBlock(items, resp);

        locker.Unlock();
    }

    /// <summary>
    /// Expects the caller to hold the lock. Removes rejected ids from the caller's list in place,
    /// then adds each remaining quantity; for example items A×1 and B×2 with B failed adds only 1
    /// to A, and the caller's list is left holding only A.
    /// </summary>
    public void HandleUnlockItemsResponseInSyncBlock(List<InventoryItemData> items, UnlockResponseBlob resp)
    {
        if (resp.failedItems != null)
        {
            foreach (var failed in resp.failedItems)
                items.RemoveAll(item => item.id == failed.id);
        }

        foreach (var i in items)
        {
            InventoryItemInfo existingItem = null;
            if (Items.TryGetValue(i.id, out existingItem))
                existingItem.quantity += i.quantity;
            else
                Items.Add(i.id, new InventoryItemInfo(i));
        }
    }
	/// <summary>
	/// Sends every current key to the zero route; the quantity 1 is only filler, since ZeroItems
	/// sets each accepted entry to 0 whatever amount was sent. The coroutine is started and not
	/// awaited.
	/// </summary>
	public void ZeroAlItems()
    {
        List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>();

        foreach(KeyValuePair<string, PlayerInventory.InventoryItemInfo> kvp in Items)
        {
            PlayerInventory.InventoryItemData itemToBeZeroed = new PlayerInventory.InventoryItemData(kvp.Key, 1);
            items.Add(itemToBeZeroed);
        }

        StartCoroutine(ZeroItems(items, null, null));
    }

    /// <summary>
    /// Zeroes the listed items on the server, then sets each accepted id that already exists
    /// locally to 0; ids the server rejected, or that are not in Items, are left as they are.
    /// </summary>
    public IEnumerator ZeroItems(List<InventoryItemData> items, Action onSuccess = null, Action onFailure = null)
    {
        SyncBlock.Locker locker = new SyncBlock.Locker();
        yield return locker.Lock(m_syncBlock, "ZeroItems");

        string data = JsonUtility.ToJson(new UnlockPostData(items));
        
        var operation = m_galvodorApiAdapter.Upload(
            "POST",
            "/inventories/" + m_playerProfile.Profile + "/zero",
            data,
            m_playerProfile.Id,
            m_playerProfile.Secret,
            m_playerProfile.Profile
        );

        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

        var resp = operation.DeserializeResponse<UnlockResponseBlob>();
        if (resp != null && resp.success)
        {
            if (resp.failedItems != null)
            {
                foreach (var failed in resp.failedItems)
                    items.RemoveAll(item => item.id == failed.id);
            }

            foreach (var i in items)
            {
                InventoryItemInfo existingItem = null;
                if (Items.TryGetValue(i.id, out existingItem))
                    existingItem.quantity = 0;
            }

            if (onSuccess != null)
                onSuccess();
        }
        else
        {
            if (onFailure != null)
                onFailure();
        }

        locker.Unlock();
    }

    public IEnumerator PurchaseItems(List<InventoryItemData> items, GameObject viaButton , Action<GameObject> onSuccess, Action onFailure)  
    {
        SyncBlock.Locker locker = new SyncBlock.Locker();
        yield return locker.Lock(m_syncBlock, "PurchaseItems");

        // The early exit must unlock before yield break, or m_syncBlock would stay held and Busy
        // would stay true.
        if (DevOptions.ShouldPurchasesAlwaysFail())
        {
            if (onFailure != null)
                onFailure();

            locker.Unlock();
            yield break;
        }

        string data = JsonUtility.ToJson(new UnlockPostData(items));
        
        var operation = m_galvodorApiAdapter.Upload(
            "POST",
            "/profiles/" + m_playerProfile.Profile + "/purchaseforhardcurrency",
            data,
            m_playerProfile.Id,
            m_playerProfile.Secret,
            m_playerProfile.Profile
        );

        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

        var resp = operation.DeserializeResponse<UnlockResponseBlob>();

        // Any entry in failedItems makes the whole call report failure, and Items is not updated
        // for any of the listed items in that branch.
        if (resp != null && resp.success)
        {
            // its possible we couldnt buy anything
            if (resp.failedItems != null && resp.failedItems.Count > 0)
            {
                foreach (var id in resp.failedItems)
                    items.Remove(id);

                if (onFailure != null)
                    onFailure();
            }
            else
            {
                // On full success each bought quantity is added locally; an id seen for the first
                // time also asks the shop to hide its bundle before the entry is created.
                foreach (var i in items)
                {
                    InventoryItemInfo existingItem = null;
                    if (Items.TryGetValue(i.id, out existingItem))
                    {
                        existingItem.quantity += i.quantity;
                    }
                    else
                    {
                        ShopManager.GetInstance().HideBundleIfItemPurchased(i.id);
                        Items.Add(i.id, new InventoryItemInfo(i));
                    }             
                    PurchasableItemData.PurchasableItemInfo item = null;
                    // The cost sent to analytics and to PurchaseSoft is read from the purchasable
                    // item table by id.
                    m_purchasableItemData.Items.TryGetValue(i.id, out item);

                    Dictionary<string, object> analyticsParams = new Dictionary<string, object>
                    {
                        { "gem_balance", m_playerProfile.HardCurrency },
                        { "gems_out", item.hardCurrencyCost },
                        { "accessory_id", i.id },
                        { "gender", (ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer)) ? "FEMALE" : "MALE" }
                    };

                    AnalyticsManager.Instance.SendAnalytics("purchaseAccessories", analyticsParams);
                    SeldeVik.BratazoHelper.PurchaseSoft(i.id, i.id, i.quantity, item.hardCurrencyCost, "gems", "");
                }

                // The button that started the purchase is handed back so the caller can update
                // that specific control.
                if (onSuccess != null)
                    onSuccess(viaButton);
            }
        }
        else
        {
            if (onFailure != null)
                onFailure();
        }

        locker.Unlock();
    }

    /// <summary>
    /// Same purchase flow and route as PurchaseItems, differing only in the analytics event, which
    /// names the dance and carries the store product id from the setting, and in a success callback
    /// with no argument.
    /// </summary>
    public IEnumerator PurchaseDances(List<InventoryItemData> items, DanceShopSettings.DanceSetting setting, Action onSuccess, Action onFailure)
    {
        SyncBlock.Locker locker = new SyncBlock.Locker();
        yield return locker.Lock(m_syncBlock, "PurchaseItems");

        if (DevOptions.ShouldPurchasesAlwaysFail())
        {
            if (onFailure != null)
                onFailure();

            locker.Unlock();
            yield break;
        }

        string data = JsonUtility.ToJson(new UnlockPostData(items));
        
        var operation = m_galvodorApiAdapter.Upload(
            "POST",
            "/profiles/" + m_playerProfile.Profile + "/purchaseforhardcurrency",
            data,
            m_playerProfile.Id,
            m_playerProfile.Secret,
            m_playerProfile.Profile
        );

        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

        var resp = operation.DeserializeResponse<UnlockResponseBlob>();

        if (resp != null && resp.success)
        {
            // its possible we couldnt buy anything
            if (resp.failedItems != null && resp.failedItems.Count > 0)
            {
                foreach (var id in resp.failedItems)
                    items.Remove(id);

                if (onFailure != null)
                    onFailure();
            }
            else
            {
                foreach (var i in items)
                {
                    InventoryItemInfo existingItem = null;
                    if (Items.TryGetValue(i.id, out existingItem))
                    {
                        existingItem.quantity += i.quantity;
                    }
                    else
                    {
                        ShopManager.GetInstance().HideBundleIfItemPurchased(i.id);
                        Items.Add(i.id, new InventoryItemInfo(i));
                    }

                    PurchasableItemData.PurchasableItemInfo item = null;
                    m_purchasableItemData.Items.TryGetValue(i.id, out item);


                    Dictionary<string, object> analyticsParams = new Dictionary<string, object>
                    {
                        { "gem_balance", m_playerProfile.HardCurrency },
                        { "gems_out", item.hardCurrencyCost },
                        { "itemName", DanceShopManager.Instance.GetDanceStringFromMove(i.id) },
                        { "productID", setting.IapId },
                        { "gender", (ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer)) ? "FEMALE" : "MALE" }
                    };
                    
                    AnalyticsManager.Instance.SendAnalytics("purchaseDance", analyticsParams);
                    SeldeVik.BratazoHelper.PurchaseSoft(i.id, i.id, i.quantity, item.hardCurrencyCost, "gems", "");
                }

                if (onSuccess != null)
                    onSuccess();
            }
        }
        else
        {
            if (onFailure != null)
                onFailure();
        }

        locker.Unlock();
    }

    /// <summary>
    /// Returns 0 for an unknown id, so callers cannot tell an item never owned from one that was
    /// zeroed.
    /// </summary>
    public int GetQuantityOf(string itemId)
    {
        InventoryItemInfo item;
        if (Items.TryGetValue(itemId, out item))
        {
            return item.quantity;
        }

        return 0;
    }

    /// <summary>
    /// Counts only positive quantities, so a zeroed entry that is still in Items reads as not
    /// owned.
    /// </summary>
    public bool HasAnyOf(string itemId)
    {
        int quantity = GetQuantityOf(itemId);

        return quantity > 0;
    }
}
