/*
 * Runs gacha bag openings and then reveals their rewards one at a time on the gacha screen.
 * Rewards arrive from several entry points: TriggerGacha and TriggerGachaFtue send a request to
 * the game server through the API adapter; the two leaderboard coroutines are handed rewards
 * directly; TriggerBundle and TriggerDailyOffers build reward lists on the client and pass them
 * through ManageGachaRewards. Each route ends in GachaSuccess or HandleSingleGacha. Those two
 * build the icon and blob visuals, start the blob animation, copy the displayable rewards into
 * m_activeRewards and precompute fan boosts with CountDressFanLevels. After that, each OnClickNext
 * runs SetupNextReward, which shows m_activeRewards[m_rewardIndex] and advances the index; after
 * the last reward, DelayedOkayButton offers quit or retry. The static busy flag guards against
 * overlapping requests, and the reveal methods rely on m_activeRewards and m_startingFanBoosts
 * being rebuilt together for each batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;
using UnityEngine.UI;
using SeldeVik;
using System.Linq;

public class GalvodorApiGacha : MonoBehaviour
{
    /// <summary>
    /// Public inspector references to the dress label data and its populator; they are only
    /// declared here and nothing in this component reads them.
    /// </summary>
    public DressStringPopulator.DressLabels m_dressLabels;
    public DressStringPopulator m_dressStringPopulator;

    /// <summary>
    /// Cleared while SetupNextReward is running and set again when it ends, so clicks that arrive
    /// during the asynchronous dress swap are ignored instead of starting a second reveal.
    /// </summary>
    bool m_canShowNextReward = true;

    [Inject]
    GalvodorApiAdapter m_galvodorApiAdapter;
    [Inject]
    GalvodorApiGeneral m_galvodorApiGeneral;
    [Inject]
    PlayerProfile m_playerProfile;
    [Inject]
    PlayerInventory m_playerInventory;
    [Inject]
    AnalyticsHelper m_analyticsHelper;
    [Inject]
    GalvodorApiLeaderboard m_galvodorApiLeaderboard;

    /// <summary>
    /// Static, so it is shared by every instance. It is set while a server gacha request is in
    /// flight, and TriggerGacha and TriggerBundle refuse to start while it is true.
    /// </summary>
    public static bool GalvodorApiGachaBusy { get; private set; }

    [SerializeField]
    FtueScene m_ftueScene;
    [SerializeField]
    UIManager m_uiManager;
    [SerializeField]
    CanvasGroup m_selectionCanvasGroup;
    [SerializeField]
    PrizeIconLookup m_priceIconLookup;
    [SerializeField]
    Image m_bagImage;
    [SerializeField]
    GachaPresentSwapper m_newBagImage;
    [SerializeField]
    Image m_smallbagImage;
    [SerializeField]
    GachaPresentSwapper m_newSmallBagImage;
    [SerializeField]
    Button m_bagButton;
    [SerializeField]
    GachaRewardUIAdapter m_gachaRewardAdapter;
    /// <summary>
    /// Link to the female character customisation data, resolved in Start. It supplies the
    /// clothing, shoe and accessory tables used for lookups here.
    /// </summary>
    CharacterCustomisationLink m_characterData;
    [SerializeField]
    GachaBackground m_gachaBackground;
    [SerializeField]
    GachaItemPanel m_gachaItemPanel;
    [SerializeField]
    GameObject m_gachaObject;

    /// <summary>
    /// Request body for a paid or advert gacha. JsonUtility writes the enum field as its integer
    /// value.
    /// </summary>
    [Serializable]
    public class GachaPostData
    {
        public GachaType gachaType;
        public GachaPostData(GachaType type)
        {
            gachaType = type;
        }
    }

    /// <summary>
    /// One granted item as the server reports it: the item id, its category and how many copies
    /// were added.
    /// </summary>
    [Serializable]
    public class InventoryReward
    {
        public string id;
        public ItemType type;
        public int quantity;
    }

    [Serializable]
    public class GachaRewards
    {
        public List<InventoryReward> inventoryRewards;
    }

    /// <summary>
    /// Payload of a successful gacha response. When needsProfileUpdate is true, profile carries the
    /// server's copy of the player profile to apply locally.
    /// </summary>
    [Serializable]
    public class GachaData
    {
        public GachaRewards rewards;
        public bool needsProfileUpdate;
        public PlayerProfile.ProfileInfo profile;
    }

    /// <summary>
    /// Top-level response. A null result or success == false sends the caller down the failure
    /// path.
    /// </summary>
    [Serializable]
    public class GachaResponseBlob
    {
        public bool success;
        public GachaData gachaData;
    }

    /// <summary>
    /// Registers this component on the GameManager singleton and creates the list that
    /// HandleSingleGacha reads. Because the list starts empty, calling HandleSingleGacha before any
    /// batch is queued just hides the gacha object (index 0 equals count 0).
    /// </summary>
    void Awake()
    {
        BRIBERO.Singleton<GameManager>.Instance.m_galvodorApiGacha = this;
        m_currentGachaRewards = new List<GachaRewards>();
    }

    ClothingDataInterface m_clothingData;
    /// <summary>
    /// The filtered reward list for the current reveal; SetupNextReward indexes into it with
    /// m_rewardIndex.
    /// </summary>
    GachaRewards m_activeRewards;
    /// <summary>
    /// Bag type of the last GachaSuccess, read by DelayedOkayButton to choose between the quit and
    /// retry buttons.
    /// </summary>
    GachaType m_activeGachaType;
    /// <summary>
    /// Canvas registered by SetLeaderboardCanvasToHide. It is hidden while a leaderboard prize
    /// shows and turned back on by ReshowLeaderboardCanvas.
    /// </summary>
    GameObject m_leaderboardCanvas;

    /// <summary>
    /// Live clones of the reference icon and blob templates for the current batch. They are
    /// destroyed and cleared before each new batch is built.
    /// </summary>
    List<GameObject> m_dressIcons = new List<GameObject>();
    List<GameObject> m_dressBlobs = new List<GameObject>();

    /// <summary>
    /// Maps a dress rarity to a string key. Indexing with a rarity that is not listed here throws
    /// KeyNotFoundException in SetupNextReward.
    /// </summary>
    Dictionary<ItemRarity, string> m_rarityTermLookup = new Dictionary<ItemRarity, string>() {
        { ItemRarity.Common, "RARITY_COMMON" },
        { ItemRarity.Rare , "RARITY_RARE" },
        { ItemRarity.Legendary, "RARITY_LEGENDARY" },
        { ItemRarity.Exclusive, "EXCLUSIVE_ITEM_LABEL" },
    };

    /// <summary>
    /// Position in m_activeRewards of the next reward to reveal. It is reset to 0 by DoGacha,
    /// ZeroRewardIndex and HandleSingleGacha.
    /// </summary>
    int m_rewardIndex;
    /// <summary>
    /// When true, DelayedOkayButton shows quit instead of retry whatever the bag type, and
    /// GachaSuccess shows only the results view.
    /// </summary>
    bool m_requiresShopHiddenOverride;
    /// <summary>
    /// Parallel to m_activeRewards and filled by CountDressFanLevels. Each slot holds the wardrobe
    /// fan figure for that reward's dance before the reward is counted.
    /// </summary>
    int[] m_startingFanBoosts;
    /// <summary>
    /// Handle of the pending hint-finger coroutine, kept so HintFingerReset can stop it before
    /// scheduling another.
    /// </summary>
    IEnumerator m_runningHintFinger;
    CharacterCustomisation m_femaleCustomisation;
    CharacterCustomisation m_maleCustomisation;

    /// <summary>
    /// Caches the female clothing table and hides every reference template so that only clones
    /// appear on screen.
    /// </summary>
    void Start()
    {
        m_characterData = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
        m_clothingData = m_characterData.Data.m_clothes;
        foreach (var dressIcon in m_gachaRewardAdapter.m_referenceDressIcons)
        {
            dressIcon.m_object.SetActive(false);
        }
        foreach (var dressBlob in m_gachaRewardAdapter.m_referenceDressBlobs)
        {
            dressBlob.m_object.SetActive(false);
        }
        foreach (var itemIcon in m_gachaRewardAdapter.m_referenceItemIcons)
        {
            itemIcon.m_object.SetActive(false);
        }
        foreach (var blob in m_gachaRewardAdapter.m_referenceItemBlobs)
        {
            blob.m_object.SetActive(false);
        }
        // Only player-controlled customisations are kept, sorted by IsMale. If several players of
        // one gender exist, the last one found wins.
        CharacterCustomisation[] femaleCustomisations = FindObjectsOfType<CharacterCustomisation>();
        foreach (var custom in femaleCustomisations)
        {
            if (!custom.IsPlayer)
            {
                continue;
            }
            if (!custom.IsMale)
            {
                m_femaleCustomisation = custom;
            }
            else
            {
                m_maleCustomisation = custom;
            }
        }
    }

    /// <summary>
    /// Lets other code restart the reveal sequence from the first reward without rebuilding the
    /// batch.
    /// </summary>
    public void ZeroRewardIndex()
    {
        m_rewardIndex = 0;
    }

    /// <summary>
    /// Paid or advert gacha flow. It clears the previous batch, posts the bag type to the profile's
    /// gacha endpoint and waits on the adapter's repeating wait.
    /// </summary>
    IEnumerator DoGacha(GachaType type, Action onSuccess, Action onFailure)
    {
        m_activeRewards = null;
        m_rewardIndex = 0;

        // Raised before the upload and lowered as soon as the wait ends, before the response is
        // parsed.
        GalvodorApiGachaBusy = true;

        string gachaDataJson = JsonUtility.ToJson(new GachaPostData(type));
        GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", "/profiles/" + m_playerProfile.Profile + "/gacha", gachaDataJson,
                                                                     m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

        GalvodorApiGachaBusy = false;

        GachaResponseBlob data = operation.DeserializeResponse<GachaResponseBlob>();
        // On success the order matters: the local inventory is updated before GachaSuccess runs.
        // CountDressFanLevels and SetupNextReward read post-gacha quantities from the inventory
        // and subtract the reward quantity to recover the earlier values.
        if (data != null && data.success)
        {
			m_playerInventory.AddRewardsToLocalInventory(data.gachaData.rewards);

			if (data.gachaData.needsProfileUpdate)
			{
				// Do this as what is in the reward may be a change (but has not been updated in our local profile)
				PlayerProfile.ProfileBlob blob = new PlayerProfile.ProfileBlob();
				blob.success = true;
				blob.profile = data.gachaData.profile;
				// The result of UpdateProfile is checked, but nothing is done when it returns
				// false.
				if (!m_playerProfile.UpdateProfile(blob))
				{
					// Dodgy shite is afoot!
				}
			}

            GachaSuccess(data.gachaData.rewards, type, false, false);

            // Re-reads the bag's configured cost for analytics only; the affordability check has
            // already happened in TriggerGacha.
            GalvodorApiGeneral.GachaData gachaData = m_galvodorApiGeneral.ServerInfo.GetGachaDataForType(type);
            int cost = gachaData.cost;

            string dressIDs = string.Empty;
            int gemsIn = 0;
            // Splits rewards for tracking. Currency quantities are summed into gemsIn, and every
            // other item is appended as "id : quantity,". For example, one clothing item X with
            // quantity 1 and a currency reward of 50 give dress_id "X : 1," and gems_in 50. With
            // no non-currency rewards, dress_id is reported as "No Prize".
            if (data.gachaData.rewards.inventoryRewards.Count > 0)
            {
                for (int i = 0; i < data.gachaData.rewards.inventoryRewards.Count; ++i)
                {
                    if(data.gachaData.rewards.inventoryRewards[i].type == ItemType.Currency)
                    {
                        gemsIn += data.gachaData.rewards.inventoryRewards[i].quantity;
                    }
                    else
                    {
                        dressIDs += string.Format("{0} : {1},", 
                            data.gachaData.rewards.inventoryRewards[i].id, data.gachaData.rewards.inventoryRewards[i].quantity);
                    }
                }
            }

            Dictionary<string, object> trackingData = new Dictionary<string, object> {
                { "gacha_bag", type.ToString() },
                { "gem_balance", m_playerProfile.HardCurrency },
                { "dress_id", string.IsNullOrEmpty(dressIDs) ? "No Prize" : dressIDs }
            };

            // Advert bags are recorded as one advert spent at price 1 with the "advert" currency
            // label. All other bags record their gem cost.
            if (type == GachaType.Advert)
            {
                trackingData.Add("adverts_out", 1);
                BratazoHelper.PurchaseSoft("gacha_bag", type.ToString(), 1, 1, "advert", JsonUtility.ToJson(data.gachaData.rewards));
            }
            else
            {
                trackingData.Add("gems_out", cost);
                BratazoHelper.PurchaseSoft("gacha_bag", type.ToString(), 1, cost, "gems", JsonUtility.ToJson(data.gachaData.rewards));
            }
            if(gemsIn > 0)
            {
                trackingData.Add("gems_in", gemsIn);
            }

            BratazoHelper.BlockBratazo();
            AnalyticsManager.Instance.SendAnalytics("purchaseGachaBag", trackingData);

            // onSuccess runs only after the rewards are applied, the presentation has started and
            // analytics have been sent.
            if (onSuccess != null)
            {
                onSuccess();
            }
        }
        else
        {
            GachaFailure(onFailure);
        }
    }

    /// <summary>
    /// First-time-user flow. It sends an empty PUT to the profile's ftue gacha endpoint and applies
    /// any returned profile, but it does not present the server's reward list.
    /// </summary>
    IEnumerator DoGachaFtue()
    {
        GalvodorApiGachaBusy = true;

        GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("PUT", "/profiles/" + m_playerProfile.Profile + "/gacha/ftue", "{}",
                                                                     m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

        GachaResponseBlob data = operation.DeserializeResponse<GachaResponseBlob>();
        if (data != null && data.success)
        {
			if (data.gachaData.needsProfileUpdate)
			{
				// Do this as what is in the reward may be a change (but has not been updated in our local profile)
				PlayerProfile.ProfileBlob blob = new PlayerProfile.ProfileBlob();
				blob.success = true;
				blob.profile = data.gachaData.profile;
				if (!m_playerProfile.UpdateProfile(blob))
				{
					// Dodgy shite is afoot!
				}
			}

            // Builds the displayed rewards on the client. It takes every clothing item that is
            // unlocked by default, not practice-only, not CLOTHES1 or CLOTHES9, and already
            // present in the inventory, each with quantity 1.
            GachaRewards fakeReward = new GachaRewards();
            fakeReward.inventoryRewards = new List<InventoryReward>();

            foreach (KeyValuePair<string, ClothingRecipe> dress in m_clothingData)
            {
                if (!dress.Value.m_unlockedByDefault)
                    continue;

                if (dress.Value.m_practiceOnly)
                    continue;

                if (dress.Key == "CLOTHES1")
                    continue;

                if (dress.Key == "CLOTHES9")
                    continue;

                if (!m_playerInventory.Items.ContainsKey(dress.Key))
                    continue;

                InventoryReward newReward = new InventoryReward();
                newReward.id = dress.Key;
                newReward.quantity = 1;
                newReward.type = ItemType.Clothing;

                fakeReward.inventoryRewards.Add(newReward);
            }

            // In FTUE, we don't record user currency, we just pretend they got the items and the actual logic
            // is done in the FTUE scripts. Hacky but this function is only used in the FTUE.
            GachaSuccess(fakeReward, GachaType.Free, false, false);
        }
        else
        {
            // Passes a null callback, so the only visible effect is that raycasts are unblocked on
            // the selection canvas.
            GachaFailure(null);
        }

        // Unlike DoGacha, this flow clears the busy flag only after the result has been handled.
        GalvodorApiGachaBusy = false;
    }

    /// <summary>
    /// Stores a canvas to hide during a leaderboard prize reveal; see ReshowLeaderboardCanvas.
    /// </summary>
    public void SetLeaderboardCanvasToHide(GameObject canvas)
    {
        m_leaderboardCanvas = canvas;
    }

    /// <summary>
    /// Restores the stored canvas if it still exists, then forgets it so a later call does nothing.
    /// </summary>
    public void ReshowLeaderboardCanvas()
    {
        if(m_leaderboardCanvas)
        {
            m_leaderboardCanvas.SetActive(true);
        }
        m_leaderboardCanvas = null;
    }

    /// <summary>
    /// Shared presentation setup after rewards are known. It builds the icons and blobs, themes the
    /// bag and background for the bag type, arms the box hint finger, picks the UI mode and
    /// prepares m_activeRewards and m_startingFanBoosts for SetupNextReward.
    /// </summary>
    void GachaSuccess(GachaRewards rewards, GachaType type, bool requiresShopHiddenOverride, bool showLeaderboardPrize)
    {
        SetupDressIcons(rewards);
        SetupDressBlobs(rewards);

        // The icon and blob lists must be built before this coroutine reads m_dressBlobs.
        StartCoroutine(AnimateDressBlobs(rewards));

        m_bagImage.overrideSprite = m_priceIconLookup.GetBagIcon(type);
        m_newBagImage.SwapGachaPresentLevel(type);
        m_newSmallBagImage.SwapGachaPresentLevel(type);

        if (m_gachaBackground != null)
        {
            m_gachaBackground.SetBoxBackground(type);
        }

        HintFingerReset(true, m_gachaRewardAdapter.m_hintFingerBox);

        m_smallbagImage.overrideSprite = m_priceIconLookup.GetBagIcon(type);
        m_gachaRewardAdapter.m_cardsRemainingImage.overrideSprite = m_priceIconLookup.GetBagIcon(type);

        m_requiresShopHiddenOverride = requiresShopHiddenOverride;

        // Leaderboard prize reveals skip both normal UI paths and use ShowLeaderboardGachaPrize
        // further down. Star bags, or an override, show only the results; other bags hide the
        // gacha pick.
        if (!showLeaderboardPrize)
        {
            if (!RequiresGachaShopHidden(type) && !m_requiresShopHiddenOverride)
            {
                m_uiManager.HideGachaPick();
            }
            else
            {
                m_uiManager.JustShowGachaResults();
            }
        }

        // Swap server driven data for client data
        m_activeRewards = new GachaRewards();
        m_activeRewards.inventoryRewards = new List<InventoryReward>();
        foreach (var reward in rewards.inventoryRewards)
        {
            switch (reward.type)
            {
                case ItemType.Clothing:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                case ItemType.DanceMove:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                case ItemType.Currency:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                case ItemType.ProDancer:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                case ItemType.Accessory:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        // Must run after m_activeRewards is rebuilt, because it sizes m_startingFanBoosts from
        // that list.
        CountDressFanLevels();

        m_activeGachaType = type;

        // Leaderboard prizes use their own popup priority, show the small bag and hide any
        // registered leaderboard canvas. Normal reveals use the normal priority.
        if (showLeaderboardPrize)
        {
            m_gachaRewardAdapter.m_popupHandler.SetPriority(m_gachaRewardAdapter.m_leaderboardGachaPopupPriority);
            m_smallbagImage.gameObject.SetActive(true);

            if(m_leaderboardCanvas != null)
            {
                m_leaderboardCanvas.SetActive(false);
            }

            m_uiManager.ShowLeaderboardGachaPrize();
        }
        else
        {
            m_gachaRewardAdapter.m_popupHandler.SetPriority(m_gachaRewardAdapter.m_normalGachaPopupPriority);
        }
    }

    /// <summary>
    /// Stops any pending finger coroutine first. In the FTUE it returns at that point, leaving
    /// finger visibility untouched. Otherwise it hides both fingers and, if appearAfterTime is set,
    /// schedules fingerToAppear to show after m_hintFingerTime.
    /// </summary>
    void HintFingerReset(bool appearAfterTime, GameObject fingerToAppear)
    {
        if (m_runningHintFinger != null)
        {
            StopCoroutine(m_runningHintFinger);
            m_runningHintFinger = null;
        }

        if (FtueStoreState.IsInFTUE())
        {
            return;
        }

        if (m_gachaRewardAdapter.m_hintFingerBox != null)
        {
            m_gachaRewardAdapter.m_hintFingerBox.SetActive(false);
        }
        if (m_gachaRewardAdapter.m_hintFingerNext != null)
        {
            m_gachaRewardAdapter.m_hintFingerNext.SetActive(false);
        }
        if (appearAfterTime)
        {
            m_runningHintFinger = HintFingerUpdate(fingerToAppear);
            StartCoroutine(m_runningHintFinger);
        }
    }

    /// <summary>
    /// The finger is only switched on if it still exists and is currently inactive when the delay
    /// ends.
    /// </summary>
    IEnumerator HintFingerUpdate(GameObject fingerToAppear)
    {
        yield return new WaitForSeconds(m_gachaRewardAdapter.m_hintFingerTime);

        if (fingerToAppear != null && !fingerToAppear.activeSelf)
        {
            fingerToAppear.SetActive(true);
        }
    }

    /// <summary>
    /// Clones one icon template per reward, in reward order. Clothing picks the first dress icon
    /// whose rarity matches the recipe. Dance moves use dress icon 0, currency uses item icon 0,
    /// pro dancers use item icon 6, and accessories choose an item icon by id prefix. A reward
    /// whose recipe, rarity or prefix finds no template adds no icon.
    /// </summary>
    void SetupDressIcons(GachaRewards rewards)
    {
        ClearDressIcons();

        foreach (var reward in rewards.inventoryRewards)
        {
            switch (reward.type)
            {
                case ItemType.Clothing:
                    {
                        ClothingRecipe dressRecipe = null;
                        if (m_clothingData.TryGetItem(reward.id, out dressRecipe))
                        {
                            foreach (var bottle in m_gachaRewardAdapter.m_referenceDressIcons)
                            {
                                if (bottle.m_rarity == dressRecipe.m_rarity)
                                {
                                    GameObject iconInstance = GameObject.Instantiate(bottle.m_object);
                                    iconInstance.SetActive(true);
                                    // Parenting with worldPositionStays false places the clone
                                    // under the template's parent with the template's local
                                    // layout.
                                    iconInstance.transform.SetParent(bottle.m_object.transform.parent, false);
                                    m_dressIcons.Add(iconInstance);
                                    break;
                                }
                            }
                        }
                        break;
                    }
                case ItemType.DanceMove:
                    {
                        var referenceDressIconObject = m_gachaRewardAdapter.m_referenceDressIcons[0];
                        GameObject iconInstance = GameObject.Instantiate(referenceDressIconObject.m_object);
                        iconInstance.SetActive(true);
                        iconInstance.transform.SetParent(referenceDressIconObject.m_object.transform.parent, false);
                        m_dressIcons.Add(iconInstance);
                        break;
                    }
                case ItemType.Trophy:
                    {
                        break;
                    }
                case ItemType.Currency:
                    {
                        var referenceItemIconObject = m_gachaRewardAdapter.m_referenceItemIcons[0];
                        GameObject iconInstance = GameObject.Instantiate(referenceItemIconObject.m_object);
                        iconInstance.SetActive(true);
                        iconInstance.transform.SetParent(referenceItemIconObject.m_object.transform.parent, false);
                        m_dressIcons.Add(iconInstance);
                        break;
                    }
                case ItemType.ProDancer:
                    {
                        var referenceItemIconObject = m_gachaRewardAdapter.m_referenceItemIcons[6];
                        GameObject iconInstance = GameObject.Instantiate(referenceItemIconObject.m_object);
                        iconInstance.SetActive(true);
                        iconInstance.transform.SetParent(referenceItemIconObject.m_object.transform.parent, false);
                        m_dressIcons.Add(iconInstance);
                        break;
                    }
                // Prefixes are tested in order, so ids starting with HAIRCLR fall under HAIR and
                // EYECLR ids under EYE. An unmatched prefix leaves the template null and skips the
                // icon.
                case ItemType.Accessory:
                    {
                        GachaRewardUIAdapter.ItemObject referenceItemIconObject = null;
                        if (reward.id.StartsWith("SHOES"))
                        {
                            referenceItemIconObject = m_gachaRewardAdapter.m_referenceItemIcons[1];
                        }
                        else if (reward.id.StartsWith("HAIR"))
                        {
                            referenceItemIconObject = m_gachaRewardAdapter.m_referenceItemIcons[2];
                        }
                        else if (reward.id.StartsWith("MAKEUP"))
                        {
                            referenceItemIconObject = m_gachaRewardAdapter.m_referenceItemIcons[3];
                        }
                        else if (reward.id.StartsWith("AMULET"))
                        {
                            referenceItemIconObject = m_gachaRewardAdapter.m_referenceItemIcons[4];
                        }
                        else if (reward.id.StartsWith("ACCESSORY"))
                        {
                            referenceItemIconObject = m_gachaRewardAdapter.m_referenceItemIcons[5];
                        }
                        else if (reward.id.StartsWith("EYE"))
                        {
                            referenceItemIconObject = m_gachaRewardAdapter.m_referenceItemIcons[7];
                        }
                        if(referenceItemIconObject != null)
                        {
                            GameObject iconInstance = GameObject.Instantiate(referenceItemIconObject.m_object);
                            iconInstance.SetActive(true);
                            iconInstance.transform.SetParent(referenceItemIconObject.m_object.transform.parent, false);
                            m_dressIcons.Add(iconInstance);
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Destroys every clone from the previous batch and empties the list, so stale icons never line
    /// up with new reward positions.
    /// </summary>
    void ClearDressIcons()
    {
        foreach (var icon in m_dressIcons)
        {
            GameObject.Destroy(icon);
        }
        m_dressIcons.Clear();
    }

    /// <summary>
    /// Mirrors SetupDressIcons for the flying blobs, except that dance moves and trophies get no
    /// blob. Clones start inactive; AnimateDressBlob activates each one when its turn comes.
    /// </summary>
    void SetupDressBlobs(GachaRewards rewards)
    {
        ClearDressBlobs();

        foreach (var reward in rewards.inventoryRewards)
        {
            switch (reward.type)
            {
                case ItemType.Clothing:
                    {
                        ClothingRecipe dressRecipe = null;
                        if (m_clothingData.TryGetItem(reward.id, out dressRecipe))
                        {
                            foreach (var blob in m_gachaRewardAdapter.m_referenceDressBlobs)
                            {
                                if (blob.m_rarity == dressRecipe.m_rarity)
                                {
                                    GameObject blobInstance = GameObject.Instantiate(blob.m_object);
                                    blobInstance.SetActive(false);
                                    blobInstance.transform.SetParent(blob.m_object.transform.parent, false);
                                    m_dressBlobs.Add(blobInstance);
                                    break;
                                }
                            }
                        }
                        break;
                    }
                case ItemType.Currency:
                    {
                        var referenceItemBlobObject = m_gachaRewardAdapter.m_referenceItemBlobs[0];
                        GameObject blobInstance = GameObject.Instantiate(referenceItemBlobObject.m_object);
                        blobInstance.SetActive(false);
                        blobInstance.transform.SetParent(referenceItemBlobObject.m_object.transform.parent, false);
                        m_dressBlobs.Add(blobInstance);
                        break;
                    }
                case ItemType.ProDancer:
                    {
                        var referenceItemBlobObject = m_gachaRewardAdapter.m_referenceItemBlobs[6];
                        GameObject blobInstance = GameObject.Instantiate(referenceItemBlobObject.m_object);
                        blobInstance.SetActive(false);
                        blobInstance.transform.SetParent(referenceItemBlobObject.m_object.transform.parent, false);
                        m_dressBlobs.Add(blobInstance);
                        break;
                    }
                case ItemType.Accessory:
                    {
                        GachaRewardUIAdapter.ItemObject referenceItemBlobObject = null;
                        if (reward.id.StartsWith("SHOES"))
                        {
                            referenceItemBlobObject = m_gachaRewardAdapter.m_referenceItemBlobs[1];
                        }
                        else if (reward.id.StartsWith("HAIR"))
                        {
                            referenceItemBlobObject = m_gachaRewardAdapter.m_referenceItemBlobs[2];
                        }
                        else if (reward.id.StartsWith("MAKEUP"))
                        {
                            referenceItemBlobObject = m_gachaRewardAdapter.m_referenceItemBlobs[3];
                        }
                        else if (reward.id.StartsWith("AMULET"))
                        {
                            referenceItemBlobObject = m_gachaRewardAdapter.m_referenceItemBlobs[4];
                        }
                        else if (reward.id.StartsWith("ACCESSORY"))
                        {
                            referenceItemBlobObject = m_gachaRewardAdapter.m_referenceItemBlobs[5];
                        }
                        else if (reward.id.StartsWith("EYE"))
                        {
                            referenceItemBlobObject = m_gachaRewardAdapter.m_referenceItemBlobs[7];
                        }
                        if (referenceItemBlobObject != null)
                        {
                            GameObject blobInstance = GameObject.Instantiate(referenceItemBlobObject.m_object);
                            blobInstance.SetActive(false);
                            blobInstance.transform.SetParent(referenceItemBlobObject.m_object.transform.parent, false);
                            m_dressBlobs.Add(blobInstance);
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Called before each new batch and on every OnClickNext, so blobs from the previous step
    /// disappear before the next reward is shown.
    /// </summary>
    void ClearDressBlobs()
    {
        foreach (var blob in m_dressBlobs)
        {
            GameObject.Destroy(blob);
        }
        m_dressBlobs.Clear();
    }

    /// <summary>
    /// After m_blobDelay the big bag opens, then each blob is launched m_blobTimeInterval apart.
    /// Targets are spaced m_blobXInterval apart and centred on zero: with 4 blobs and an interval
    /// of 100, origin is -200 and the targets are -200, -100, 0 and 100.
    /// </summary>
    IEnumerator AnimateDressBlobs(GachaRewards rewards)
    {
        yield return new WaitForSeconds(m_gachaRewardAdapter.m_blobDelay);
        m_newBagImage.OpenBox();

        // The blob count is read once here; blobs added later in this batch are not animated.
        float origin = -m_dressBlobs.Count * m_gachaRewardAdapter.m_blobXInterval * 0.5f;

        for (int blobIndex = 0; blobIndex < m_dressBlobs.Count; ++blobIndex)
        {
            float targetX = origin + blobIndex * m_gachaRewardAdapter.m_blobXInterval;
            StartCoroutine(AnimateDressBlob(m_dressBlobs[blobIndex], targetX));
            yield return new WaitForSeconds(m_gachaRewardAdapter.m_blobTimeInterval);
        }
    }

    /// <summary>
    /// Moves a blob from its current local position by targetX along x over m_blobMovementTime.
    /// Vector3.Lerp clamps t / time to 1, so a final frame that overshoots still lands exactly on
    /// endPosition.
    /// </summary>
    IEnumerator AnimateDressBlob(GameObject blob, float targetX)
    {
        var rect = blob.GetComponent<Transform>();
        Vector3 originPosition = rect.localPosition;
        Vector3 startPosition = new Vector3(originPosition.x, rect.localPosition.y, rect.localPosition.z);
        Vector3 endPosition = new Vector3(startPosition.x + targetX, startPosition.y, startPosition.z);

        blob.SetActive(true);

        float t = 0;
        while (t < m_gachaRewardAdapter.m_blobMovementTime)
        {
            t += Time.deltaTime;
            Vector3 pos = Vector3.Lerp(startPosition, endPosition, t / m_gachaRewardAdapter.m_blobMovementTime);
            // Stops the animation if the blob has been destroyed mid-flight, for example by
            // ClearDressBlobs when the player taps next.
            if(rect == null)
            {
                yield break;
            }
            rect.localPosition = pos;
            yield return null;
        }
    }

    /// <summary>
    /// Re-enables raycasts on the selection canvas group before invoking the optional caller
    /// callback.
    /// </summary>
    void GachaFailure(Action onFailure)
    {
        m_selectionCanvasGroup.blocksRaycasts = true;
        if (onFailure != null)
        {
            onFailure();
        }
    }

    /// <summary>
    /// Advances the reveal unless a previous SetupNextReward is still running. In the FTUE it also
    /// steps the scene's sub-state.
    /// </summary>
    public void OnClickNext()
    {
        if (m_canShowNextReward)
        {
            ClearDressBlobs();

            StartCoroutine(SetupNextReward());
            
            if (m_ftueScene != null && FtueStoreState.IsInFTUE())
            {
                m_ftueScene.TriggerIncrementSubState();
            }
        }
    }

    /// <summary>
    /// True for the three star bag types. These bags end with a quit button and show only results,
    /// instead of offering a retry.
    /// </summary>
    private bool RequiresGachaShopHidden(GachaType type)
    {
        return type == GachaType.OneStar || type == GachaType.TwoStars || type == GachaType.ThreeStars;
    }

    /// <summary>
    /// Reveals m_activeRewards[m_rewardIndex]. It resets all panels, updates the counters, closes
    /// the previous icon and opens the current one, fills the quantity texts and the type-specific
    /// panel, then increments the index. When the last reward has been shown, it swaps the next
    /// button for the delayed okay button.
    /// </summary>
    IEnumerator SetupNextReward()
    {
        Debug.Log("SetupNextReward");
        m_canShowNextReward = false;
        m_gachaRewardAdapter.m_nextButton.gameObject.SetActive(true);
        m_gachaRewardAdapter.m_quitButton.gameObject.SetActive(false);
        m_gachaRewardAdapter.m_retryButton.gameObject.SetActive(false);
        m_gachaRewardAdapter.m_dressCamera.gameObject.SetActive(false);
        m_gachaRewardAdapter.m_dressObject.SetActive(false);
        m_gachaRewardAdapter.m_danceCardPanel.SetActive(false);
        m_gachaRewardAdapter.m_itemPanel.SetActive(false);
        if (m_gachaRewardAdapter.m_cardsCounterText != null)
        {
            // Shows a one-based position: at index 0 of 3 rewards the counter reads "1/3" and the
            // remaining text reads "2".
            m_gachaRewardAdapter.m_cardsCounterText.text = (m_rewardIndex+1).ToString() + "/" + m_activeRewards.inventoryRewards.Count.ToString();
        }
        if (m_gachaRewardAdapter.m_cardsRemainingText != null)
        {
            int cardsRemaining = m_activeRewards.inventoryRewards.Count - m_rewardIndex - 1;
            m_gachaRewardAdapter.m_cardsRemainingText.text = cardsRemaining.ToString();
        }

        // Icons are looked up by reward position. The bounds checks keep the lookup inside
        // m_dressIcons when fewer icons than rewards were created.
        if (m_rewardIndex > 0 && m_rewardIndex-1 < m_dressIcons.Count)
        {
            var previousIcon = m_dressIcons[m_rewardIndex-1];
            var animator = previousIcon.GetComponent<Animator>();
            animator.SetTrigger("Done");
        }

        if (m_rewardIndex < m_activeRewards.inventoryRewards.Count)
        {
            // The next-button finger is armed only when at least one more reward follows this one.
            bool needHintFinger = (m_rewardIndex < m_activeRewards.inventoryRewards.Count - 1);
            HintFingerReset(needHintFinger, m_gachaRewardAdapter.m_hintFingerNext);

            if (m_rewardIndex < m_dressIcons.Count)
            {
                var nextIcon = m_dressIcons[m_rewardIndex];
                var animator = nextIcon.GetComponent<Animator>();
                animator.SetTrigger("Opening");
            }

            InventoryReward reward = m_activeRewards.inventoryRewards[m_rewardIndex];
            
            m_gachaRewardAdapter.m_rewardImage.overrideSprite = m_priceIconLookup.GetPrizeIcon(reward.type);
            m_gachaRewardAdapter.m_rewardImage.gameObject.SetActive(true);

            bool reportError = false;
            string errorString = string.Empty;

            // Missing inventory entries are recorded in errorString, and for clothing the text is
            // shown in place of the dress name.
            if (!m_playerInventory.Items.ContainsKey(reward.id))
            {
                reportError = true;
                errorString += "NOT INVITEM:";
            }

            // The inventory already includes this reward, so the quantity before the gacha is
            // total minus reward quantity. For example, an inventory of 3 with a reward of 1 shows
            // "2", "+1" and "=3". A single copy of an exclusive dress counts as
            // DressLevelManager.ExclusiveDressCount.
            int totalQuantity = (!m_playerInventory.Items.ContainsKey(reward.id)) ? 0 : m_playerInventory.Items[reward.id].quantity;
            if(totalQuantity == 1 && reward.type == ItemType.Clothing && BRIBERO.Singleton<DressLevelManager>.Instance.ExclusiveDressCheck(reward.id))
            {
                totalQuantity = DressLevelManager.ExclusiveDressCount;
            }
            int oldQuantity = totalQuantity - reward.quantity;
            if(m_gachaRewardAdapter.m_oldQuantityText != null)
            {
                m_gachaRewardAdapter.m_oldQuantityText.text = oldQuantity.ToString();
            }
            if(m_gachaRewardAdapter.m_addedQuantityText != null)
            {
                m_gachaRewardAdapter.m_addedQuantityText.text = "+" + reward.quantity.ToString();
            }
            if(m_gachaRewardAdapter.m_totalQuantityText != null)
            {
                m_gachaRewardAdapter.m_totalQuantityText.text = "=" + totalQuantity.ToString();
            }

            m_gachaRewardAdapter.m_dressInfoPanel.SetActive(false);
            m_gachaRewardAdapter.m_danceCardPanel.SetActive(false);

            // The dress model swap is awaited before the dress, camera and info panel are shown,
            // so the new outfit is in place when they appear.
            if (reward.type == ItemType.Clothing)
            {
                // Show the dress on a dummy object and turn it on
                yield return StartCoroutine(m_gachaRewardAdapter.m_dressCustom.SwapPartAndCompleteAsync(CharacterCustomisation.Part.Clothing, reward.id));
                m_gachaRewardAdapter.m_dressObject.SetActive(true);
                m_gachaRewardAdapter.m_dressCamera.gameObject.SetActive(true);
                m_gachaRewardAdapter.m_dressInfoPanel.SetActive(true);

                // A first-time dress (old quantity 0) plays the spin at normal speed. A repeat
                // sets the same trigger but freezes the animator at speed 0, and Update(0) applies
                // that pose immediately.
                if (oldQuantity == 0)
                {
                    Animator animator = m_gachaRewardAdapter.m_dressObject.GetComponent<Animator>();
                    animator.SetTrigger("SpinTrigger");
                    animator.speed = 1.0f;
                }
                else
                {
                    Animator animator = m_gachaRewardAdapter.m_dressObject.GetComponent<Animator>();
                    animator.SetTrigger("SpinTrigger");
                    animator.speed = 0.0f;
                    animator.Update(0.0f);
                }

                ClothingRecipe dressRecipe = null;
                // An unknown dress id falls back to the CLOTHES1 recipe, so the panel and the
                // rarity lookups below still have a recipe.
                if (!m_clothingData.TryGetItem(reward.id, out dressRecipe))
                {
                    reportError = true;
                    errorString += "NOT DRESS:";
                    m_clothingData.TryGetItem("CLOTHES1", out dressRecipe);
                }

                // Show dress and info pane
                GachaDressPanel gachaDressPanel = m_gachaRewardAdapter.m_dressInfoPanel.GetComponent<GachaDressPanel>();
                // m_startingFanBoosts must have been filled by CountDressFanLevels for this batch,
                // or the index lookup fails.
                gachaDressPanel.SetDressValues(dressRecipe, oldQuantity, totalQuantity, m_startingFanBoosts[m_rewardIndex]);

                if (reportError)
                {
                    gachaDressPanel.m_dressNameText.text = "ERR:" + errorString + reward.id;
                }

                // Adjust camera target height - Hacky!
                var bounds = m_gachaRewardAdapter.m_dressCustom.m_topRenderer.localBounds;
                var cameraPos = m_gachaRewardAdapter.m_dressCamera.transform.position;
                cameraPos.y = (bounds.min.y + bounds.max.y) * 0.5f + m_gachaRewardAdapter.m_dressObject.transform.position.y;
                m_gachaRewardAdapter.m_dressCamera.transform.position = cameraPos;
                
                if (m_gachaBackground != null)
                {
                    m_gachaBackground.SetDressBackground(dressRecipe.m_rarity);
                }

                string rarityTerm = m_rarityTermLookup[dressRecipe.m_rarity];
                // Exclusive dresses reuse the Legendary sound event; other rarities use their own
                // name in the event string.
                string dressRarity = dressRecipe.m_rarity == ItemRarity.Exclusive ? ItemRarity.Legendary.ToString() : dressRecipe.m_rarity.ToString();
                AkSoundEngine.PostEvent("ui_ECL_gacha_dress_" + dressRarity, WwiseAudioEvent.DefaultSoundObject);
            }
            else if (reward.type == ItemType.DanceMove)
            {
                m_gachaRewardAdapter.m_danceCardPanel.SetActive(true);
                DanceScript.TryGetDanceMoveFromUniqueID(reward.id, out DanceScript.MoveType copyMove);
                m_gachaRewardAdapter.m_danceCardPanel.GetComponent<GachaCardPanel>().SetCardValues(copyMove, oldQuantity, totalQuantity);
            }
            else if (reward.type == ItemType.Accessory || reward.type == ItemType.Currency || reward.type == ItemType.ProDancer)
            {
                if (m_gachaBackground != null)
                {
                    m_gachaBackground.SetDressBackground(ItemRarity.Legendary);
                }
                AkSoundEngine.PostEvent("ui_ECL_gacha_dress_" + ItemRarity.Legendary.ToString(), WwiseAudioEvent.DefaultSoundObject);
                m_gachaRewardAdapter.m_itemPanel.SetActive(true);

                m_gachaItemPanel.SetupReward(reward.type, reward.id, reward.quantity);
            }

            m_rewardIndex++;
        }

        // Also reached when the index was already past the end, so an extra call re-arms the okay
        // button.
        if (m_rewardIndex >= m_activeRewards.inventoryRewards.Count)
        {
            m_gachaRewardAdapter.m_nextButton.gameObject.SetActive(false);
            StartCoroutine(DelayedOkayButton());
            HintFingerReset(false, null);
        }

        m_canShowNextReward = true;
    }

    /// <summary>
    /// Computes, for each clothing reward, the wardrobe fan figure for its dance before that reward
    /// is counted. The figures accumulate in reward order within the dance. Example: two dresses of
    /// dance D with contributions of +3 and +2, and a final multiplier of 10, give a starting
    /// figure of 5, so the first reward shows 5 and the second shows 8.
    /// </summary>
    private void CountDressFanLevels()
    {
        Dictionary<DanceScript.DanceType, int> wardrobeFansToAddPerDance 
            = new Dictionary<DanceScript.DanceType, int>();
        Dictionary<DanceScript.DanceType, int> initialWardrobeStarsPerDance 
            = new Dictionary<DanceScript.DanceType, int>();

        int[] wardrobeFanDeltas = new int[m_activeRewards.inventoryRewards.Count];
        m_startingFanBoosts = new int[m_activeRewards.inventoryRewards.Count];

        DanceScript.DanceType[] dances = new DanceScript.DanceType[m_activeRewards.inventoryRewards.Count];

        for (int i = 0; i < m_activeRewards.inventoryRewards.Count; ++i)
        {
            InventoryReward reward = m_activeRewards.inventoryRewards[i];
            if (reward.type == ItemType.Clothing)
            {
                ClothingRecipe dressRecipe = null;
                // Unknown ids fall back to the CLOTHES1 recipe, the same fallback SetupNextReward
                // uses.
                if (!m_clothingData.TryGetItem(reward.id, out dressRecipe))
                {
                    m_clothingData.TryGetItem("CLOTHES1", out dressRecipe);
                }

                // This is a hack as the server gives out these exclusive items one at a time so it gets treated as empty >.<
                if(dressRecipe.m_rarity == ItemRarity.Exclusive && reward.quantity == 1)
                {
                    reward.quantity = DressLevelManager.ExclusiveDressCount;
                }

                // The inventory already holds the rewarded copies. Subtracting the reward quantity
                // gives the pre-gacha count, and the difference between the two contributions is
                // this reward's fan delta.
                int initialInventoryItems = BRIBERO.Singleton<DressLevelManager>.Instance.GetQuantity(m_playerInventory, reward.id);
                int preGachaInventoryItems = initialInventoryItems - reward.quantity;

                int postGachaWardrobeFans = GetWardrobeBoostContribution(dressRecipe, initialInventoryItems);
                int preGachaWardrobeFans = GetWardrobeBoostContribution(dressRecipe, preGachaInventoryItems);

                if (wardrobeFansToAddPerDance.ContainsKey(dressRecipe.m_dance))
                {
                    wardrobeFansToAddPerDance[dressRecipe.m_dance] += (postGachaWardrobeFans - preGachaWardrobeFans);
                }
                else
                {
                    wardrobeFansToAddPerDance[dressRecipe.m_dance] = (postGachaWardrobeFans - preGachaWardrobeFans);
                }

                dances[i] = dressRecipe.m_dance;
                wardrobeFanDeltas[i] = postGachaWardrobeFans - preGachaWardrobeFans;
            }
            else
            {
                wardrobeFanDeltas[i] = 0;
            }
        }

        // The starting figure per dance is the post-gacha multiplier from DressLevelManager minus
        // the summed deltas for that dance in this batch.
        foreach (var dance in wardrobeFansToAddPerDance.Keys)
        {
            int finalStarsForOutfits = BRIBERO.Singleton<DressLevelManager>.Instance.GetWardrobeFanMultiplier(m_playerInventory, dance, m_clothingData);
            int initialWardrobeStars = finalStarsForOutfits - wardrobeFansToAddPerDance[dance];
            initialWardrobeStarsPerDance[dance] = initialWardrobeStars;
        }

        // Walks the rewards in order, giving each one the running figure for its dance and then
        // adding its own delta. Non-clothing slots stay 0.
        for (int i = 0; i < m_activeRewards.inventoryRewards.Count; ++i)
        {
            InventoryReward reward = m_activeRewards.inventoryRewards[i];
            if (reward.type == ItemType.Clothing)
            {
                m_startingFanBoosts[i] = initialWardrobeStarsPerDance[dances[i]];
                initialWardrobeStarsPerDance[dances[i]] += wardrobeFanDeltas[i];
            }
        }
    }

    /// <summary>
    /// Returns 0 for zero copies. Otherwise it converts quantity to a dress level and reads the
    /// CrossWardrobeFans bonus at a zero-based index: level 3 reads index 2, and level 0 or below
    /// reads index 0.
    /// </summary>
    private int GetWardrobeBoostContribution(ClothingRecipe dressRecipe, int quantity)
    {
        if(quantity == 0)
        {
            return 0;
        }
        // starts at dress level 1
        DressLevelManager.DressLevel dressLevel = BRIBERO.Singleton<DressLevelManager>.Instance.GetLevelForQuantity(quantity, dressRecipe.m_rarity);
        int dressLevelIndex = (dressLevel.m_level <= 0) ? 0 : (dressLevel.m_level - 1);
        int boostAmount = dressRecipe.GetBonusAmount(dressLevelIndex, CostumeBonusType.CrossWardrobeFans);
        return boostAmount;
    }

    /// <summary>
    /// Waits one second after the last reveal, clears the icon row, then shows quit for star bags
    /// or when the override is set, and retry otherwise.
    /// </summary>
    IEnumerator DelayedOkayButton()
    {
        yield return new WaitForSeconds(1.0f);

        ClearDressIcons();

        if (RequiresGachaShopHidden(m_activeGachaType) || m_requiresShopHiddenOverride)
        {
            m_gachaRewardAdapter.m_quitButton.gameObject.SetActive(true);
        }
        else
        {
            m_gachaRewardAdapter.m_retryButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Checks run in order: the dev forced-failure option, the busy flag, the advert cooldown, the
    /// bag data and then affordability. A busy rejection returns false without calling onFailure;
    /// every other rejection calls GachaFailure. A true return only means the request coroutine has
    /// started.
    /// </summary>
    public bool TriggerGacha(GachaType type, Action onSuccess, Action onFailure)
    {
        if(DevOptions.ShouldPurchasesAlwaysFail())
        {
            GachaFailure(onFailure);
            return false;
        }

        if (GalvodorApiGachaBusy)
        {
            return false;
        }

        if (type == GachaType.Advert)
        {
            // Advert bags can only be opened once TimeToGacha has reached 0.
            if (m_playerProfile.TimeToGacha > 0)
            {
                GachaFailure(onFailure);
                return false;
            }
        }

        GalvodorApiGeneral.GachaData gachaData = m_galvodorApiGeneral.ServerInfo.GetGachaDataForType(type);
        if (gachaData != null)
        {
            if (gachaData.cost > m_playerProfile.HardCurrency)
            {
                Debug.LogErrorFormat("[gacha]: TriggerGacha '{0}', not enough currency (cost={1}, hard currency={2})", type.ToString(), gachaData.cost, m_playerProfile.HardCurrency);
                GachaFailure(onFailure);
                return false;
            }
        } else
        {
            GachaFailure(onFailure);
            return false;
        }

        // Adds the cost to the spend total before the request is sent, whatever the server result
        // turns out to be.
        m_playerProfile.AnalyticsInfo.totalGoldSpend += gachaData.cost;

        StartCoroutine(DoGacha(type, onSuccess, onFailure));
        return true;
    }

    /// <summary>
    /// Returns 0 for advert bags, -1 when the bag data is unknown or not yet downloaded, and the
    /// configured cost otherwise.
    /// </summary>
    public int GetRequiredCurrency(GachaType type)
    {
        if(type == GachaType.Advert)
            return 0;

        GalvodorApiGeneral.GachaData gachaData = m_galvodorApiGeneral.ServerInfo.GetGachaDataForType(type);
        if (gachaData == null)
        {
            Debug.LogErrorFormat("[gacha]: GetRequiredCurrency - tried to find cost of unknown type='{0}' (or data has not downloaded yet!)", type.ToString());
            return -1;
        }

        return gachaData.cost;
    }

    /// <summary>
    /// Starts the FTUE gacha without any of TriggerGacha's checks.
    /// </summary>
    public void TriggerGachaFtue()
    {
        StartCoroutine(DoGachaFtue());
    }

    /// <summary>
    /// Waits one frame, then presents the given rewards with the shop-hidden override, so the
    /// sequence ends with a quit button.
    /// </summary>
    public IEnumerator TriggerGachaLeaderboard(GachaRewards rewards, GachaType type)
    {
        yield return null;
        GachaSuccess(rewards, type, true, false);
    }

    /// <summary>
    /// Presents a leaderboard prize with the override and leaderboard layout, then starts a league
    /// sync, marks the result state InProgress and saves the leaderboard results.
    /// </summary>
    public IEnumerator TriggerLeaderboardPrize(GachaRewards rewards, GachaType type)
    {
        yield return null;
        GachaSuccess(rewards, type, true, true);

        // Finished with results, start preseason
        LeaderboardsLeagueManager.Instance.StartSync();
        GalvodorApiLeaderboard.LeaderboardsResultState = LeaderboardsResultManager.LeaderboardDisplayState.InProgress;
        m_galvodorApiLeaderboard.SaveLeaderboardResultsData();
    }

    /// <summary>
    /// Casts an integer straight to GachaType and triggers it with no callbacks.
    /// </summary>
    public void TriggerGacha_Debug(int type)
    {
        TriggerGacha((GachaType)type, null, null);
    }

    GachaRewards m_testCache;

    /// <summary>
    /// Turns a shop product into a client-side reward batch and presents it as a Premium3 bag. Item
    /// types starting with "hardcurrency" become a currency reward with a fixed id; CLOTHES and
    /// PRODANCER prefixes map to their own types; everything else is treated as an accessory.
    /// </summary>
    public bool TriggerBundle(ShopManager.IapProduct product)
    {
        GachaRewards fakeReward = new GachaRewards();
        fakeReward.inventoryRewards = new List<InventoryReward>();

        foreach (ShopManager.IapItem item in product.items)
        {
            bool skipItem = false;
            InventoryReward newReward = new InventoryReward();
            if (item.type.StartsWith("hardcurrency"))
            {
                newReward.id = "FAMEMAP_REWARDS_DIAMONDS";
                newReward.type = ItemType.Currency;
            }
            else if (item.type.StartsWith("CLOTHES"))
            {
                newReward.id = item.type;
                newReward.type = ItemType.Clothing;
            }
            else if (item.type.StartsWith("PRODANCER"))
            {
                newReward.id = item.type;
                newReward.type = ItemType.ProDancer;
            }
            else
            {
                newReward.id = item.type;
                newReward.type = ItemType.Accessory;
            }

            if(!skipItem)
            {
                newReward.quantity = item.quantity;
                fakeReward.inventoryRewards.Add(newReward);
            }
        }

        GachaType type = GachaType.Premium3;

        // Checked after the list has been built, so a busy rejection returns false with nothing
        // presented or equipped.
        if (GalvodorApiGachaBusy)
        {
            return false;
        }

        m_testCache = fakeReward;


        List<GachaRewards> fakeRewards = new List<GachaRewards>();
        fakeRewards.Add(fakeReward);
        ManageGachaRewards(fakeRewards, type);

        // Applies the bundle items to the player's character data. A male partner pro dancer
        // begins a customisation change with the updated female data and swaps the female model;
        // otherwise the updated male data is applied to the male model.
        CharacterData data = m_playerProfile.MaleCharacter;
        CharacterData data2 = m_playerProfile.FemaleCharacter;
        UpdateWithBundleItems(fakeReward, ref data2, ref data);
        if(ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer))
        {
            m_playerProfile.BeginCustomisationChange(data2, m_playerProfile.MaleCharacter);
            StartCoroutine(m_femaleCustomisation.SwapCharacterAsync(data2));
        }
        else
        {
            m_playerProfile.BeginCustomisationChange(m_playerProfile.FemaleCharacter, data);
            StartCoroutine(m_maleCustomisation.SwapCharacterAsync(data));
        }

        return true;
    }

    /// <summary>
    /// Presents a caller-supplied list of batches using the Premium3 bag look.
    /// </summary>
    public void TriggerDailyOffers(List<GalvodorApiGacha.GachaRewards> rewards)
    {
        ManageGachaRewards(rewards, GachaType.Premium3);
    }

    #region DECADANCE POP UP SYSTEM
    //Decadance Just holds 1. So our List Will Only ever be a size of 1.
    private int m_currentGachaIndex;
    private GachaType m_currentGachaType;
    private List<GachaRewards> m_currentGachaRewards;

    /// <summary>
    /// Stores the batch list and bag type, resets the batch position and presents the first batch
    /// at once.
    /// </summary>
    void ManageGachaRewards(List<GachaRewards> rewards, GachaType type)
    {
        m_currentGachaIndex = 0;
        m_currentGachaType = type;
        m_currentGachaRewards = rewards;
        HandleSingleGacha(); //We will only ever have to run this once. However, as we will also only ever have one gift, we keep it a list.
    }

    /// <summary>
    /// Presents the next queued batch and advances the batch position. Once every batch has been
    /// consumed, a call hides m_gachaObject instead. It mirrors GachaSuccess with the override
    /// forced on, the gacha pick always hidden and an OpenGachaBagSimple event raised.
    /// </summary>
    public void HandleSingleGacha()
    {
        if(m_currentGachaIndex == m_currentGachaRewards.Count)
        {
            m_gachaObject.gameObject.SetActive(false);
            return;
        }

        m_rewardIndex = 0;
        GachaRewards rewards = m_currentGachaRewards[m_currentGachaIndex];
        m_currentGachaIndex++;

        m_requiresShopHiddenOverride = true;

        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenGachaBagSimple);

        SetupDressIcons(rewards);
        SetupDressBlobs(rewards);

        StartCoroutine(AnimateDressBlobs(rewards));

        m_bagImage.overrideSprite = m_priceIconLookup.GetBagIcon(m_currentGachaType);
        m_newBagImage.SwapGachaPresentLevel(m_currentGachaType);
        m_newSmallBagImage.SwapGachaPresentLevel(m_currentGachaType);

        if (m_gachaBackground != null)
        {
            m_gachaBackground.SetBoxBackground(m_currentGachaType);
        }

        HintFingerReset(true, m_gachaRewardAdapter.m_hintFingerBox);

        m_smallbagImage.overrideSprite = m_priceIconLookup.GetBagIcon(m_currentGachaType);
        m_gachaRewardAdapter.m_cardsRemainingImage.overrideSprite = m_priceIconLookup.GetBagIcon(m_currentGachaType);

        m_uiManager.HideGachaPick();

        // Swap server driven data for client data
        m_activeRewards = new GachaRewards();
        m_activeRewards.inventoryRewards = new List<InventoryReward>();
        foreach (var reward in rewards.inventoryRewards)
        {
            switch (reward.type)
            {
                case ItemType.Clothing:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                case ItemType.DanceMove:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                case ItemType.Currency:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                case ItemType.ProDancer:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                case ItemType.Accessory:
                    {
                        m_activeRewards.inventoryRewards.Add(reward);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        // Runs after m_activeRewards is rebuilt, as in GachaSuccess, so the reveal can index
        // m_startingFanBoosts.
        CountDressFanLevels();

        m_gachaRewardAdapter.m_popupHandler.SetPriority(m_gachaRewardAdapter.m_normalGachaPopupPriority);
    }

    #endregion

    #region MULTI ATHLETICS

    /// <summary>
    /// For clothing whose dance is Any, asks the female customisation for the paired shoe id from
    /// the shoe table. It returns null when the recipe is unknown, the dance is specific or no pair
    /// exists.
    /// </summary>
    string CheckForAthleticShoes(string clothesId)
    {
        ClothingRecipe itemData = null;
        ShoesDataOp datas = m_characterData.Data.m_shoes;
        if (m_clothingData.TryGetItem(clothesId, out itemData))
        {
            if(itemData.m_dance == DanceScript.DanceType.Any)
            {
                string pairedShoeId = m_femaleCustomisation.GetItemIdForDance(datas.GetEnumerator(), itemData, itemData.m_dance, itemData.m_sku);
                if(pairedShoeId != null)
                {
                    return pairedShoeId;
                }
            }
        }
        return null;
    }


    /// <summary>
    /// Equips rewards onto the given character data in reward order. Clothing sets the outfit and
    /// any paired shoes. A shoe reward is applied only if the current outfit has no paired shoes,
    /// so which one wins depends on whether the clothing reward comes before or after the shoes.
    /// </summary>
    public void UpdateWithBundleItems(GachaRewards items, ref CharacterData dataFemale, ref CharacterData dataMale)
    {
        foreach (var reward in items.inventoryRewards)
        {
            switch (reward.type)
            {
                case ItemType.Clothing:
                {
                    dataFemale.clothingId = reward.id;
                    string shoes = CheckForAthleticShoes(reward.id);
                    if(shoes != null)
                    {
                        dataFemale.shoesId = shoes;
                    }
                }
                break;
                case ItemType.Accessory:
                {
                    if (reward.id.StartsWith("SHOES"))
                    {
                        if(CheckForAthleticShoes(dataFemale.clothingId) == null)
                        {
                            dataFemale.shoesId = reward.id;
                        }
                    }
                    else if (reward.id.StartsWith("AMULET"))
                    {
                        dataFemale.amuletId = reward.id;
                    }
                    else if (reward.id.StartsWith("ACCESSORY"))
                    {
                        // Accessories with the same placement as the new one are removed first,
                        // then the new id is added if it is not already present.
                        AccessoryRecipe accessoryData = null;
                        if (m_characterData.Data.m_accessories.TryGetAccessory(reward.id, out accessoryData))
                        {
                            for (int i = 0; i < dataFemale.accessoryIds.Count; ++i)
                            {
                                AccessoryRecipe recipe = null;
                                m_characterData.Data.m_accessories.TryGetAccessory(dataFemale.accessoryIds[i], out recipe);
                                if (accessoryData.m_placement == recipe.m_placement)
                                {
                                    dataFemale.accessoryIds.Remove(dataFemale.accessoryIds[i]);
                                }
                            }
                            if(!dataFemale.accessoryIds.Contains(reward.id))
                            {
                                dataFemale.accessoryIds.Add(reward.id);
                            }
                        }
                    }
                    else if (reward.id.StartsWith("HAIRCLR"))
                    {
                        if (reward.id.StartsWith("HAIRCLRM"))
                        {
                            dataMale.accessoryIds.Add(reward.id);
                        }
                        else
                        {
                            dataFemale.accessoryIds.Add(reward.id);
                        }
                    }
                    else if (reward.id.StartsWith("HAIR"))
                    {
                        if (reward.id.StartsWith("HAIRM"))
                        {
                            dataMale.accessoryIds.Add(reward.id);
                        }
                        else
                        {
                            dataFemale.accessoryIds.Add(reward.id);
                        }
                    }
                    else if (reward.id.StartsWith("MAKEUP"))
                    {
                        if (reward.id.StartsWith("MAKEUPM"))
                        {
                            dataMale.accessoryIds.Add(reward.id);
                        }
                        else
                        {
                            dataFemale.accessoryIds.Add(reward.id);
                        }
                    }
                    else if (reward.id.StartsWith("EYECLR"))
                    {
                        if (reward.id.StartsWith("EYECLRM"))
                        {
                            dataMale.accessoryIds.Add(reward.id);
                        }
                        else
                        {
                            dataFemale.accessoryIds.Add(reward.id);
                        }
                    }
                }
                break;
            }
        }
    }
    #endregion
}
