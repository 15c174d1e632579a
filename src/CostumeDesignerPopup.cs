/*
 * Runs the costume designer popup, which recommends dresses and matching shoes, accessories,
 * amulets, makeup and hair, then saves the outfit the player picks. OpenSelectionWindow clears
 * earlier thumbnails, loads the customisation catalogues, picks three dress IDs in ChooseDresses
 * and builds thumbnail items through Populate, whose click listeners all route into ButtonClicked.
 * Clicks edit two working CharacterData copies taken from the player profile.
 * CountRecommendedEquipment turns the recommended extras that are worn into a bonus stored on the
 * profile. DoneButtonPressed hands the copies to a quit script for saving and sends one analytics
 * event built from snapshots taken on entry and exit; the catalogue fields are set only in
 * OpenSelectionWindow, so most other methods need it to have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using Zenject;

public class CostumeDesignerPopup : MonoBehaviour
{
    // Gets updated by dependency injection
    [Inject] private PlayerInventory        m_playerInventory;
    [Inject] private PlayerProfile          m_playerProfile;
    [Inject] private Match3Objectives       m_match3Objectives;
    [Inject] private AnalyticsHelper        m_analyticsHelper;
    [Inject] private DressForDanceLog       m_dressForDanceLog;
    /// <summary>
    /// Its Sync coroutine is started in Awake, and Start waits on that same run.
    /// </summary>
    [Inject] private PurchasableItemData    m_purchasableItemData;

    public Animator m_choicePanel;
    public UnityEvent   m_commonGoToRehearsal;
    public UnityEvent   m_commonGoToLiveShow;
    public GameObject   m_referenceThumbnailItem;
    public GameObject   m_referenceAccessoryThumbnailItem;
    public GameObject   m_referenceShoesThumbnailItem;
    public GameObject   m_referenceMakeupThumbnailItem;
    public GameObject   m_referenceHairThumbnailItem;
    public GameObject   m_mostRecentPanel;
    public GameObject   m_optimalPanel;
    public GameObject   m_optimalPanel2;
    public GameObject   m_accessoryPanel;
    /// <summary>
    /// Each time OpenSelectionWindow runs, every object here is hidden when the core loop is
    /// FullDanceShow and shown otherwise; a null array is skipped.
    /// </summary>
    public GameObject[] m_disabledOnFullShow;
    public DressPopulatorSupport m_mostRecentDressBonuses;
    public DressPopulatorSupport m_optimalDressBonuses;
    public DressPopulatorSupport m_optimalDressBonuses2;

    [SerializeField] private ThumbnailGenerator     m_thumbnailGenerator;
    /// <summary>
    /// Filled on every open; the male link below is loaded only when the partner pro dancer is not
    /// male, because then hair comes from it.
    /// </summary>
    CharacterCustomisationLink   m_femaleCustomisationData;
    [SerializeField] private CharacterCustomisation m_referenceCharacter;
    CharacterCustomisationLink   m_maleCustomisationData;
    /// <summary>
    /// These catalogues are assigned from the female customisation data in OpenSelectionWindow and
    /// stay null until it first runs, so Populate, ChooseDresses, ChooseAccessories and the shoe
    /// checks all depend on that call.
    /// </summary>
    ClothingDataInterface        m_clothingRecipes;
    ShoesDataInterface           m_shoes;
    AccessoryDataInterface       m_accessories;
    AmuletDataInterface          m_amulets;
    MakeupDataInterface          m_makeup;
    /// <summary>
    /// Set from the female data when the partner is male and from the male data otherwise, which
    /// matches the CharacterData copy that WearItem and ResetItemToOriginal write hairId into.
    /// </summary>
    HairDataInterface            m_hair;
    /// <summary>
    /// Working copies that clicks edit. They are refreshed through CopyNonNullValues from the
    /// profile on each open and handed to the quit scripts on exit. The profile's own characters
    /// stay as the originals that ResetItemToOriginal and WearItem read back from.
    /// </summary>
    CharacterData                m_femaleCharacterData = new CharacterData();
    CharacterData                m_maleCharacterData = new CharacterData();
    /// <summary>
    /// Every thumbnail that Populate creates is added here. ButtonClicked,
    /// CountRecommendedEquipment and OnPurchasedOK walk this list, and ClearItems returns each
    /// texture and destroys each item.
    /// </summary>
    List<ThumbnailItem>          m_itemScripts = new List<ThumbnailItem>();
    List<GameObject>             m_clones = new List<GameObject>();

    /// <summary>
    /// Found with FindObjectOfType on each open; CountRecommendedEquipment, IsBetter and
    /// ChooseAccessories read its parameters and ratings without a null check.
    /// </summary>
    RecommendsScript m_recommendsScript;

    public WardrobeQuitScript m_quitToWardrobeScript;
    public WardrobeQuitScript m_quitToMatch3Script;
    public GameObject m_dressPanel;
    public GameObject m_dressText;
    public GameObject m_recommendedAccessoryPanel;
    public GameObject m_recommendedAccessoryText;
    public GameObject m_objectives;
    public CanvasGroup m_canvasGroup;
    public GameObject m_doneButton;
    public GameObject m_crossWardrobeFansBooster;
    public DynamicLocalize m_crossWardrobeDanceText;
    public EnableBasedOnDance m_enableBasedOnDance;
    public DanceObjective m_danceObjective;
    
    [SerializeField] private Text m_extraMovesText;

    /// <summary>
    /// Holds the sync started in Awake so that Start can yield on the same Coroutine rather than
    /// start a second sync.
    /// </summary>
    Coroutine               m_purchasableItemDataSyncing;
    /// <summary>
    /// The three dress-slot thumbnails, destroyed and rebuilt by OpenSelectionWindow.
    /// m_equippedItem is the clothing thumbnail last clicked; while it is null the done button
    /// stays hidden and DoneButtonPressed does nothing.
    /// </summary>
    ThumbnailItem           m_mostRecentItem;
    ThumbnailItem           m_optimalItem;
    ThumbnailItem           m_optimalItem2;
    ThumbnailItem           m_equippedItem;

    /// <summary>
    /// Dress IDs are chosen by ChooseDresses, and the m_recommend IDs by ChooseAccessories;
    /// OpenSelectionWindow nulls all of them first.
    /// </summary>
    string                  m_mostRecentID;
    string                  m_optimalID;
    string                  m_optimalID2;
    string                  m_recommendShoes;
    string                  m_recommendMakeup;
    string                  m_recommendAccessory;
    string                  m_recommendAmulet;
    string                  m_recommendHair;

    FtueStoreState          ftueStore;
    /// <summary>
    /// Both are set only by SetupForFtueObjectives. The first makes OpenSelectionWindow load FTUE
    /// objectives, and the second makes ChooseDresses use fixed dress IDs.
    /// </summary>
    bool                    m_forceFtueObjectives;
    bool                    m_forceFtueRecommendation;

    [SerializeField] WardrobePurchases          m_wardrobePurchases;

    void Awake()
    {
        // Awake runs before any Start, so the sync is already under way by the time Start yields
        // on its handle.
        m_purchasableItemDataSyncing = StartCoroutine(m_purchasableItemData.Sync());
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine, so yielding a Coroutine suspends it until
    /// the sync begun in Awake completes.
    /// </summary>
    IEnumerator Start()
    {
        ftueStore = FtueStoreState.Instance;
        // Wait for PurchasableItemData to sync
        yield return m_purchasableItemDataSyncing;
    }

    void OnDestroy()
    {
        // Thumbnails hand back their textures before the popup goes away.
        ClearItems();
    }

    void OnEnable()
    {
        // Subscribed while enabled and removed in OnDisable, so purchase results reach this popup
        // only while it is active and never after it is disabled or destroyed.
        m_wardrobePurchases.OnPurchasedOK += OnPurchasedOK;
    }

    void OnDisable()
    {
        m_wardrobePurchases.OnPurchasedOK -= OnPurchasedOK;
    }

    void ClearItems()
    {
        foreach (var item in m_itemScripts)
        {
            // The texture is returned before Destroy, while the ThumbnailItem is still usable.
            item.ReturnTexture();
            Destroy(item.gameObject);
        }
        m_itemScripts.Clear();

        foreach (var clone in m_clones)
        {
            Destroy(clone);
        }
        m_clones.Clear();
    }

    public void OpenSelectionWindow()
    {
        // Pending thumbnail requests from an earlier opening are aborted before the items they
        // would fill are destroyed below; the generator is then pointed at the reference
        // character.
        m_thumbnailGenerator.AbortCurrentRequests();

        m_thumbnailGenerator.SetCustom(m_referenceCharacter);

        // The three slot thumbnails are destroyed and their references cleared, so later null
        // checks and Populate results start fresh.
        if (m_mostRecentItem != null)
        {
            Destroy(m_mostRecentItem.gameObject);
            m_mostRecentItem = null;
        }

        if (m_optimalItem != null)
        {
            Destroy(m_optimalItem.gameObject);
            m_optimalItem = null;
        }

        if (m_optimalItem2 != null)
        {
            Destroy(m_optimalItem2.gameObject);
            m_optimalItem2 = null;
        }

        // These must be reset here because ChooseDresses fills each dress ID only while it is
        // still null; otherwise the picks from the previous opening would stay.
        m_mostRecentID        = null;
        m_optimalID           = null;
        m_optimalID2          = null;
        m_recommendShoes      = null;
        m_recommendAccessory  = null;
        m_recommendAmulet     = null;
        m_recommendMakeup     = null;
        m_recommendHair       = null;

        m_equippedItem        = null;

        ClearItems();

        // Hidden until ButtonClicked sets an equipped dress.
        EnableDoneButton(false);

        if (m_forceFtueObjectives)
        {
            // FTUE objectives are loaded before ChooseDresses reads m_objectiveLists for the
            // current core loop type, so the dress picks follow them.
            m_match3Objectives.ChooseFtueObjectives(GameManager.Instance.CoreLoopType, true);

            //set custom message
            m_danceObjective.InitialPopulation();
        }

        m_choicePanel.SetBool("isHidden", false);

        m_recommendsScript = FindObjectOfType<RecommendsScript>();

        // Clothes, shoes, accessories, amulets and makeup always come from the female
        // customisation data; only hair depends on the partner.
        m_femaleCustomisationData = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
        m_clothingRecipes         = m_femaleCustomisationData.Data.m_clothes;
        m_shoes                   = m_femaleCustomisationData.Data.m_shoes;
        m_accessories             = m_femaleCustomisationData.Data.m_accessories;
        m_amulets                 = m_femaleCustomisationData.Data.m_amulets;
        m_makeup                  = m_femaleCustomisationData.Data.m_makeup;

        bool partnerIsMale        = ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer);
        if (partnerIsMale)
        {
            m_hair = m_femaleCustomisationData.Data.m_hair;
        }
        else
        {
            m_maleCustomisationData = CharacterCustomisationGlobal.Instance.MaleCharacterCustomisation;
            m_hair                  = m_maleCustomisationData.Data.m_hair;
        }

        // Must run before the Populate calls below, which build thumbnails from the IDs it sets.
        ChooseDresses();

        // The working copies are refreshed from the profile before the entry analytics snapshot,
        // so that snapshot compares recommendations against what is worn right now.
        m_femaleCharacterData.CopyNonNullValues(m_playerProfile.FemaleCharacter);
        m_maleCharacterData.CopyNonNullValues(m_playerProfile.MaleCharacter);

        // Store current wardrobe status for later comparison
        CacheAnalytics(m_analyticOnEntry);

        // The last argument becomes ThumbnailItem.m_internalId: 0 for the most recent dress, 1 for
        // both optimal dresses, and 3 shoes, 4 makeup, 5 accessory or amulet, 6 hair below.
        // Populate returns null for an unknown ID, so a slot reference can stay null.
        m_mostRecentItem = Populate(CharacterCustomisation.Part.Clothing, m_mostRecentPanel, m_mostRecentID, 0);
        m_optimalItem    = Populate(CharacterCustomisation.Part.Clothing, m_optimalPanel,    m_optimalID, 1);
        m_optimalItem2   = Populate(CharacterCustomisation.Part.Clothing, m_optimalPanel2, m_optimalID2, 1);

        if (m_recommendAccessory != null)
            Populate(CharacterCustomisation.Part.Accessory, m_accessoryPanel, m_recommendAccessory, 5);

        if (m_recommendAmulet != null)
            Populate(CharacterCustomisation.Part.Amulet, m_accessoryPanel, m_recommendAmulet, 5);

        if (m_recommendMakeup != null)
            Populate(CharacterCustomisation.Part.Makeup, m_accessoryPanel, m_recommendMakeup, 4);

        if (m_recommendShoes != null)
            Populate(CharacterCustomisation.Part.Shoes, m_accessoryPanel, m_recommendShoes, 3);

        if (m_recommendHair != null)
            Populate(CharacterCustomisation.Part.Hair, m_accessoryPanel, m_recommendHair, 6);

        // Also writes m_optimalID to the profile as DesignerRecommendsDress, along with the
        // current bonus.
        CountRecommendedEquipment();

        // Each call with a known dress ID overwrites m_femaleCharacterData.clothingId, so after
        // these three the working copy holds the last valid ID among them. DoneButtonPressed later
        // replaces it with the dress actually clicked.
        PopulateBonuses(m_mostRecentDressBonuses, m_mostRecentID);
        PopulateBonuses(m_optimalDressBonuses, m_optimalID);
        PopulateBonuses(m_optimalDressBonuses2, m_optimalID2);

        // Compares the current core loop with FullDanceShow to decide which objects in
        // m_disabledOnFullShow are shown.
        bool isFullDanceRoutine = GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow;
        if (m_disabledOnFullShow != null)
        {
            foreach (GameObject gobj in m_disabledOnFullShow)
            {
                gobj.SetActive(!isFullDanceRoutine);
            }
        }

        // Zero marks the decision timer as unset, so the time of the first open is recorded and
        // the visit count restarts. Later opens keep the original time until ResetAnalyticsInfo
        // zeroes it again.
        if (m_playerProfile.AnalyticsInfo.dressDecisionTime == 0.0f)
        {
            m_playerProfile.AnalyticsInfo.dressDecisionTime = Time.time;
            m_playerProfile.AnalyticsInfo.numWardrobeVisits = 0;
        }
    }

    public void InvokeCommonGoToRehearsal()
    {
        m_commonGoToRehearsal.Invoke();
    }

    /// <summary>
    /// Both training loop types go to rehearsal and a full dance show goes to the live show; any
    /// other loop type invokes nothing.
    /// </summary>
    public void InvokeCommonGoToMatch3Actions()
    {
        switch (GameManager.Instance.CoreLoopType)
        {
            case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
                m_commonGoToRehearsal.Invoke();
                break;

            case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                m_commonGoToRehearsal.Invoke();
                break;

            case GameManager.CoreLoopTypeEnum.FullDanceShow:
                m_commonGoToLiveShow.Invoke();
                break;
        }
    }

    /// <summary>
    /// Looks up itemID in the catalogue for part, clones the matching reference prefab, wires its
    /// click script and ThumbnailItem, and registers the item in m_itemScripts. It returns null and
    /// creates nothing when the ID is not in that catalogue. Amulets use the accessory prefab.
    /// Clothing is shown unequipped and filled from the inventory, while other parts go through
    /// m_wardrobePurchases, which works out ownership, equipped state and pricing.
    /// </summary>
    private ThumbnailItem Populate(CharacterCustomisation.Part part, GameObject parent, string itemID, int internalID)
    {
        CustomDataBase recipe = null;
        GameObject     thumb  = null;

        switch (part)
        {
            case CharacterCustomisation.Part.Clothing:
            {
                ClothingRecipe item = null;
                if (!m_clothingRecipes.TryGetItem(itemID, out item))
                    return null;

                recipe = item;
                thumb  = Instantiate(m_referenceThumbnailItem);
                break;
            }

            case CharacterCustomisation.Part.Shoes:
            {
                ShoesRecipe item = null;
                if (!m_shoes.TryGetShoe(itemID, out item))
                    return null;

                recipe = item;
                thumb  = Instantiate(m_referenceShoesThumbnailItem);
                break;
            }

            case CharacterCustomisation.Part.Accessory:
            {
                AccessoryRecipe item = null;
                if (!m_accessories.TryGetAccessory(itemID, out item))
                    return null;

                recipe = item;
                thumb  = Instantiate(m_referenceAccessoryThumbnailItem);
                break;
            }

            case CharacterCustomisation.Part.Amulet:
            {
                AccessoryRecipe item = null;
                if (!m_amulets.TryGetAmulet(itemID, out item))
                    return null;

                recipe = item;
                thumb  = Instantiate(m_referenceAccessoryThumbnailItem);
                break;
            }

            case CharacterCustomisation.Part.Makeup:
            {
                MakeupRecipe item = null;
                if (!m_makeup.TryGetItem(itemID, out item))
                    return null;

                recipe = item;
                thumb  = Instantiate(m_referenceMakeupThumbnailItem);
                break;
            }

            case CharacterCustomisation.Part.Hair:
            {
                HairRecipe item = null;
                if (!m_hair.TryGetHair(itemID, out item))
                    return null;

                recipe = item;
                // With no hair prefab assigned, the makeup prefab is used, and the field keeps
                // that assignment for later calls.
                if (m_referenceHairThumbnailItem == null)
                    m_referenceHairThumbnailItem = m_referenceMakeupThumbnailItem;

                thumb  = Instantiate(m_referenceHairThumbnailItem);
                break;
            }
        }

        // The current dress IDs are copied into the click script when it is created, so later
        // changes to the fields are not seen by existing thumbnails.
        thumb.GetComponent<WardrobeClickScript>().m_analyticsHelper = m_analyticsHelper;
        thumb.GetComponent<WardrobeClickScript>().m_playerProfile = m_playerProfile;
        thumb.GetComponent<WardrobeClickScript>().m_mostRecentID = m_mostRecentID;
        thumb.GetComponent<WardrobeClickScript>().m_optimalID = m_optimalID;
        thumb.GetComponent<WardrobeClickScript>().m_optimalID2 = m_optimalID2;
        thumb.GetComponent<WardrobeClickScript>().m_inDesignerPopup = true;

        // SetParent with worldPositionStays false keeps local values. SetSiblingIndex(0) puts each
        // new thumbnail first, so in the accessory panel the last item populated (hair) appears
        // before shoes, makeup, amulet and accessory.
        thumb.transform.position = Vector3.zero;
        thumb.transform.SetParent(parent.transform, false);
        thumb.transform.SetSiblingIndex(0);

        ThumbnailItem itemScript = thumb.GetComponent<ThumbnailItem>();
        m_itemScripts.Add(itemScript);

        itemScript.SetThumbnailGenerator(m_thumbnailGenerator);

        // Thumbnail metadata comes from the recipe; m_itemId is what OnPurchasedOK and
        // CountRecommendedEquipment later match against.
        itemScript.m_part       = part;
        itemScript.m_pngString  = recipe.m_thumbnail;
        itemScript.m_itemId     = itemID;
        itemScript.m_internalId = internalID;
        itemScript.m_rarity     = recipe.m_rarity;
        itemScript.m_danceType  = recipe.m_dance;

		if (part == CharacterCustomisation.Part.Clothing)
		{
			// Clothing starts unequipped; only ButtonClicked marks a dress as equipped.
			itemScript.SetEquipped (false);
            itemScript.SetDelayThumbnail(false);
			itemScript.Populate(m_playerInventory);
			itemScript.AddButtonListener(() =>{ ButtonClicked(itemScript, part, itemID);});
		}
		else
		{
            // The working female copy is passed by ref to PopulateItem. The thumbnail shows as
            // equipped if the male copy wears it or PopulateItem reports it as owned.
            bool itemOwned = m_wardrobePurchases.PopulateItem(itemScript, ref m_femaleCharacterData, itemID, recipe);
            itemScript.SetEquipped(m_wardrobePurchases.IsEquipped(itemScript, ref m_maleCharacterData) || itemOwned);
            itemScript.AddButtonListener(()=> {ButtonClicked(itemScript, part, itemID);});
            itemScript.SetDelayThumbnail(false);
            m_wardrobePurchases.PopulatePricing(itemScript, itemID);
		}
        return itemScript;
    }

    /// <summary>
    /// Takes effect only if called before OpenSelectionWindow, which reads both flags.
    /// </summary>
    public void SetupForFtueObjectives()
    {
        m_forceFtueObjectives = true;
        m_forceFtueRecommendation = true;
    }

    /// <summary>
    /// Does nothing when the support is null or the dress ID is unknown. Otherwise it sets the
    /// working clothingId and, when a populator exists, localizes that dress's bonus labels,
    /// linking the cross-wardrobe fans icon.
    /// </summary>
    void PopulateBonuses(DressPopulatorSupport populatorSupport, string clothingID)
    {
        if (populatorSupport == null)
            return;

        ClothingRecipe hints = null;
        if (!m_clothingRecipes.TryGetItem(clothingID, out hints))
            return;

        m_femaleCharacterData.clothingId = clothingID;

        if (populatorSupport.m_populator != null)
        {
            populatorSupport.m_labels.m_crossWardrobeFansIcon = m_crossWardrobeFansBooster;
            populatorSupport.m_populator.PerformLocalization(m_femaleCharacterData, hints, populatorSupport.m_labels, m_clothingRecipes);
        }
    }

    /// <summary>
    /// Click handler for every thumbnail. A dress click makes that dress the equipped one,
    /// refreshes bonuses and moves on to the accessory panel. An extra's click toggles it: a worn
    /// item goes back to the player's original, while an unworn item is worn if owned or else shows
    /// its buy options.
    /// </summary>
    void ButtonClicked(ThumbnailItem itemScript, CharacterCustomisation.Part type, string itemId)
	{
		switch (type)
		{
			case CharacterCustomisation.Part.Clothing:
			{
                // During the FTUE only the optimal dress responds; other dress clicks are ignored.
                if (FtueStoreState.IsInFTUE() && itemId != m_optimalID)
                {
                    return;
                }

                if (itemScript != m_equippedItem)
                {
                    if (m_equippedItem != null)
                    {
                        m_equippedItem = null;
                    }

                    m_equippedItem = itemScript;
                }

                // Exactly one clothing thumbnail ends equipped, the clicked one. Buy prompts on
                // the extras are hidden.
                foreach (var script in m_itemScripts)
                {
                    if (script.m_part == CharacterCustomisation.Part.Clothing)
                    {
                        script.SetEquipped(script == m_equippedItem);
                        itemScript.SetButtonInteractable(true);
                    }
                    else
                    {
                        script.SetBuyTitleActive(false);
                        script.SetSecondBuyButtonActive(false);
                    }
                }

                if (m_equippedItem != null)
                {
                    ClothingRecipe hints;
                    m_clothingRecipes.TryGetItem(itemId, out hints);
                    // Bonuses for the clicked dress are always shown in the most-recent panel,
                    // whichever slot it came from, and this also sets the working clothingId to
                    // it.
                    PopulateBonuses(m_mostRecentDressBonuses, itemId);
                    if (m_enableBasedOnDance != null && hints != null)
                    {
                        m_enableBasedOnDance.SetDance(hints.m_dance);
                    }
                    if (m_crossWardrobeDanceText != null)
                    {
                        m_crossWardrobeDanceText.DoTranslation();
                    }
                }

                // m_equippedItem is always set by this point. During the FTUE,
                // EnableAccessoryPanel calls DoneButtonPressed straight away, so one click on the
                // optimal dress finishes the popup.
                EnableAccessoryPanel(m_equippedItem != null);
                EnableDoneButton(m_equippedItem != null);

                break;
			}
			
			// First re-syncs every extra's equipped flag from both working copies and hides all
			// buy prompts, then handles the clicked item.
			case CharacterCustomisation.Part.Hair:
			case CharacterCustomisation.Part.Shoes:
			case CharacterCustomisation.Part.Makeup:
			case CharacterCustomisation.Part.Amulet:
			case CharacterCustomisation.Part.Accessory:
			{
                foreach (var script in m_itemScripts)
                {
                    if (script.m_part != CharacterCustomisation.Part.Clothing)
                    {
                        bool equipped = m_wardrobePurchases.IsEquipped(script, ref m_femaleCharacterData) ||
                                        m_wardrobePurchases.IsEquipped(script, ref m_maleCharacterData);
                        script.SetEquipped(equipped);
                        script.SetBuyTitleActive(false);
                        script.SetSecondBuyButtonActive(false);
                    }
                }

                bool itemEquipped = m_wardrobePurchases.IsEquipped(itemScript, ref m_femaleCharacterData) ||
                                    m_wardrobePurchases.IsEquipped(itemScript, ref m_maleCharacterData);

				// An item already worn is taken off by restoring the player's original for that
				// slot. Shoes are kept when the dress requires athletic shoes. The equipped state
				// is queried again afterwards, because the original may be the same item.
				if (itemEquipped)
				{
                    bool resetItem = true;
                    if (type == CharacterCustomisation.Part.Shoes)
                    {
                        string shoeId = AthleticShoesRequired();
                        if(shoeId != null)
                        {
                            resetItem = false;
                        }
                    }

                    if (resetItem)
                    {
                        ResetItemToOriginal(type, itemScript.m_accessoryPlacement);
                    }

                    bool equippedClone = 
                        m_wardrobePurchases.IsEquipped(itemScript, ref m_femaleCharacterData) ||
                        m_wardrobePurchases.IsEquipped(itemScript, ref m_maleCharacterData);

                    itemScript.SetEquipped(equippedClone);
					itemScript.SetBuyTitleActive(false);
					itemScript.SetSecondBuyButtonActive(false);
					itemScript.SetButtonInteractable(true);
				}
				else
				{
                    // An item counts as owned when the inventory holds at least one or when it has
                    // no purchasable info at all, as with items that are not sold.
                    int quantity = BRIBERO.Singleton<DressLevelManager>.Instance.GetQuantity(m_playerInventory,itemScript.m_itemId);
                    var info = m_wardrobePurchases.GetPurchasableItemInfo(itemId);
                    bool itemOwned = quantity > 0 || info == null;

                    if (itemOwned)
					{
                        WearItem(type, itemScript.m_itemId, itemScript.m_accessoryPlacement);

                        itemScript.SetEquipped(true);
						itemScript.SetBuyTitleActive(false);
						itemScript.SetSecondBuyButtonActive(false);
						itemScript.SetButtonInteractable(true);
					}
					else
					{
						itemScript.SetEquipped(false);
						itemScript.SetBuyTitleActive(true);
						itemScript.SetSecondBuyButtonActive(true);
					}
				}

                // The boost is recounted after every extra click, so the profile bonus always
                // matches what is worn now.
                CountRecommendedEquipment();
                
                break;
			}
		}
	}

    /// <summary>
    /// During the FTUE this finishes straight away through DoneButtonPressed and skips the panel
    /// swap. Otherwise it shows either the dress panel or the accessory panel. When enabling, it
    /// needs m_equippedItem to be set, because it picks extras from that dress. m_dressText and
    /// m_recommendedAccessoryText are used without their own null checks.
    /// </summary>
    public void EnableAccessoryPanel(bool enable)
    {
        if (FtueStoreState.IsInFTUE())
        {
            DoneButtonPressed();
            return;
        }

        if (m_dressPanel != null)
        {
            m_dressPanel.SetActive(!enable);
            m_dressText.SetActive(!enable);
        }

        if (m_recommendedAccessoryPanel != null)
        {
            m_recommendedAccessoryPanel.SetActive(enable);
            m_recommendedAccessoryText.SetActive(enable);
        }

        if (m_objectives != null)
        {
            m_objectives.SetActive(!enable);
        }

        if (enable)
        {
            ChooseAccessories(m_equippedItem.m_itemId);

            // Forced athletic shoes are put in the working copy before the shoe thumbnail is
            // built, so the thumbnail shows as equipped.
            CheckForAthleticShoesWorn();

            if (m_recommendAccessory != null)
                Populate(CharacterCustomisation.Part.Accessory, m_accessoryPanel, m_recommendAccessory, 5);

            if (m_recommendAmulet != null)
                Populate(CharacterCustomisation.Part.Amulet, m_accessoryPanel, m_recommendAmulet, 5);

            if (m_recommendMakeup != null)
                Populate(CharacterCustomisation.Part.Makeup, m_accessoryPanel, m_recommendMakeup, 4);

            if (m_recommendShoes != null)
                Populate(CharacterCustomisation.Part.Shoes, m_accessoryPanel, m_recommendShoes, 3);

            if (m_recommendHair != null)
                Populate(CharacterCustomisation.Part.Hair, m_accessoryPanel, m_recommendHair, 6);

            CountRecommendedEquipment();
        }
    }

    private void EnableDoneButton(bool enable)
    {
        if (m_doneButton != null)
        {
            m_doneButton.SetActive(enable);
        }
    }
    /// <summary>
    /// Ignored until a dress is chosen. It then blocks further input, fixes the dress in the
    /// working copy and logs the recommendation, or advances the FTUE state during the FTUE. It
    /// drops mismatched athletic shoes, saves and quits. The exit snapshot is taken after
    /// clothingId is set, so the dress slot's equipped flag reflects the final choice.
    /// </summary>
    public void DoneButtonPressed()
    {
        if (m_equippedItem == null)
        {
            return;
        }
        m_canvasGroup.interactable = false;

        m_femaleCharacterData.clothingId = m_equippedItem.m_itemId;

        if (FtueStoreState.IsInFTUE() == false)
        {
            Match3Objectives.ObjectiveList objectives = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];
            DanceScript.DanceType recipeType = objectives.m_danceType;

            m_dressForDanceLog.LogRecentDress(m_dressForDanceLog.GerardRecommendsList, recipeType, m_optimalID);
        }
        else
        {
            FtueStoreState.Instance.SuperStateIncrement();
        }
        
        CheckForAthleteShoesRemoval();

        m_quitToMatch3Script.BeginSaveAndQuit(m_femaleCharacterData, m_maleCharacterData);
        CacheAnalytics(m_analyticOnExit);
        SendAnalytics();
    }

    /// <summary>
    /// When worn shoes are of dance type Any but the chosen dress has a specific dance, the shoes
    /// fall back to the profile's default character shoes and the boost is recounted. Example:
    /// shoes forced for an Any dress, then a ballroom-type dress chosen, leads to the default
    /// shoes. Nothing happens if either ID is unknown.
    /// </summary>
    void CheckForAthleteShoesRemoval()
    {
        string inputClothingId = m_femaleCharacterData.clothingId;
        string shoeId = m_femaleCharacterData.shoesId;
        ShoesRecipe shoeRecipe = null;
        var success = m_shoes.TryGetShoe(shoeId, out shoeRecipe);

        ClothingRecipe clothingRecipe = null;
        var success2 = m_clothingRecipes.TryGetItem(inputClothingId, out clothingRecipe);

        if(shoeRecipe!=null && clothingRecipe!=null)
        {
            if(shoeRecipe.m_dance == DanceScript.DanceType.Any && clothingRecipe.m_dance != DanceScript.DanceType.Any)
            {
                // reset to default
                m_femaleCharacterData.shoesId = m_playerProfile.GetDefaultCharacterData().shoesId;
                CountRecommendedEquipment();
            }
        }
    }

    /// <summary>
    /// Puts the required shoes into the working copy when the dress asks for them, then recounts
    /// the boost.
    /// </summary>
    void CheckForAthleticShoesWorn()
    {
        string shoeId = AthleticShoesRequired();
        if(shoeId != null)
        {
            m_femaleCharacterData.shoesId = shoeId;
            CountRecommendedEquipment();
        }
    }

    /// <summary>
    /// Only a known dress whose dance type is Any asks the reference character for a shoe that
    /// matches its dance and SKU from the shoe catalogue. It returns that shoe ID, or null in every
    /// other case.
    /// </summary>
    string AthleticShoesRequired()
    {
        string inputClothingId = m_femaleCharacterData.clothingId;
        ClothingRecipe clothingRecipe = null;
        var success = m_clothingRecipes.TryGetItem(inputClothingId, out clothingRecipe);


        if(clothingRecipe != null)
        {
            if(clothingRecipe.m_dance == DanceScript.DanceType.Any)
            {
                string itemId = m_referenceCharacter.GetItemIdForDance(m_shoes.GetEnumerator(), clothingRecipe, clothingRecipe.m_dance, clothingRecipe.m_sku); ;
                if(itemId != null)
                {
                    return itemId;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Only the dress is restored to the player's original. Other edits in the working copies are
    /// passed to the wardrobe quit script as they are.
    /// </summary>
    public void BeginQuitToWardrobe()
    {
        ResetItemToOriginal(CharacterCustomisation.Part.Clothing, AccessoryPlacement.Head);

        m_canvasGroup.interactable = false;

        m_quitToWardrobeScript.BeginSaveAndQuit(m_femaleCharacterData, m_maleCharacterData);
    }

    /// <summary>
    /// Replays a click on the first thumbnail whose ID matches the purchase, so ButtonClicked
    /// checks ownership again and wears the item if it is now owned.
    /// </summary>
    void OnPurchasedOK(WardrobePurchases.PurchaseInfo purchaseInfo)
    {
        foreach (var script in m_itemScripts)
        {
            if (script.m_itemId == purchaseInfo.itemId)
            {
                ButtonClicked(script, script.m_part, script.m_itemId);
                return;
            }
        }
    }

    /// <summary>
    /// During the FTUE the bonus is 0. Otherwise each thumbnail worn in either working copy adds
    /// its part's amount; clothing adds nothing. Example: with shoes and makeup worn and amounts of
    /// 5 and 3, the bonus is 8. The result and m_optimalID are written to the profile, where
    /// I2ExtraMoves reads the bonus.
    /// </summary>
    void CountRecommendedEquipment()
    {
        RecommendBoostParameters boosts = m_recommendsScript.m_recommendsParameters.m_recommendBoosts;
        int boost = 0;
        if(FtueStoreState.IsInFTUE())
        {
            boost = 0;
        }
        else
        {
            foreach (var script in m_itemScripts)
            {
                bool equipped = m_wardrobePurchases.IsEquipped(script, ref m_femaleCharacterData) ||
                                m_wardrobePurchases.IsEquipped(script, ref m_maleCharacterData);

                if (equipped)
                {
                    switch (script.m_part)
                    {
                        case CharacterCustomisation.Part.Clothing:
                            break;

                        case CharacterCustomisation.Part.Shoes:
                            boost += boosts.m_amountFromShoes;
                            break;

                        case CharacterCustomisation.Part.Makeup:
                            boost += boosts.m_amountFromMakeup;
                            break;

                        case CharacterCustomisation.Part.Amulet:
                            boost += boosts.m_amountFromAmulet;
                            break;

                        case CharacterCustomisation.Part.Accessory:
                            boost += boosts.m_amountFromAccessory;
                            break;

                        case CharacterCustomisation.Part.Hair:
                            boost += boosts.m_amountFromHair;
                            break;
                    }
                }
            }
        }
        
        m_playerProfile.DesignerRecommendsDress = m_optimalID;
        m_playerProfile.DesignerRecommendsBonus = boost;
    }

    /// <summary>
    /// Copies the slot's value back from the profile's saved characters. The accessory list is
    /// copied into a new List, so later edits never change the profile's list. Hair is restored on
    /// whichever character wears it, as decided by the partner.
    /// </summary>
    void ResetItemToOriginal(CharacterCustomisation.Part type, AccessoryPlacement accessoryPlacement)
    {
        switch (type)
        {
            case CharacterCustomisation.Part.Clothing:
                m_femaleCharacterData.clothingId = m_playerProfile.FemaleCharacter.clothingId;
                break;
            case CharacterCustomisation.Part.Shoes:
                m_femaleCharacterData.shoesId = m_playerProfile.FemaleCharacter.shoesId;
                break;
            case CharacterCustomisation.Part.Makeup:
                m_femaleCharacterData.makeupId = m_playerProfile.FemaleCharacter.makeupId;
                break;
            case CharacterCustomisation.Part.Amulet:
                m_femaleCharacterData.amuletId = m_playerProfile.FemaleCharacter.amuletId;
                break;
            case CharacterCustomisation.Part.Accessory:
                m_femaleCharacterData.accessoryIds = new List<string>(m_playerProfile.FemaleCharacter.accessoryIds);
                break;
            case CharacterCustomisation.Part.Hair:
                bool partnerIsMale = ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer);
                if (partnerIsMale)
                {
                    m_femaleCharacterData.hairId = m_playerProfile.FemaleCharacter.hairId;
                }
                else
                {
                    m_maleCharacterData.hairId = m_playerProfile.MaleCharacter.hairId;
                }
                break;
        }
    }

    /// <summary>
    /// Writes itemId into the working copy's slot for that part; hair goes to whichever character
    /// the partner decides.
    /// </summary>
    void WearItem(CharacterCustomisation.Part type, string itemId, AccessoryPlacement accessoryPlacement)
    {
        switch (type)
        {
            case CharacterCustomisation.Part.Clothing:
                m_femaleCharacterData.clothingId = itemId;
                break;
            case CharacterCustomisation.Part.Shoes:
                m_femaleCharacterData.shoesId = itemId;
                break;
            case CharacterCustomisation.Part.Makeup:
                m_femaleCharacterData.makeupId = itemId;
                break;
            case CharacterCustomisation.Part.Amulet:
                m_femaleCharacterData.amuletId = itemId;
                break;
            case CharacterCustomisation.Part.Hair:
                {
                    bool partnerIsMale = ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer);
                    if (partnerIsMale)
                    {
                        m_femaleCharacterData.hairId = itemId;
                    }
                    else
                    {
                        m_maleCharacterData.hairId = itemId;
                    }
                }
                break;
            // The list is rebuilt from the profile's original each time, so an accessory picked
            // earlier in this session is dropped. The first accessory with the same placement is
            // replaced, or else the new one is appended. Example: original [A on head]; clicking B
            // on head gives [B]; clicking C on neck gives [A, C]. An ID not in the catalogue is
            // appended.
            case CharacterCustomisation.Part.Accessory:
                if (m_playerProfile.FemaleCharacter.accessoryIds != null)
                {
                    m_femaleCharacterData.accessoryIds = new List<string>(m_playerProfile.FemaleCharacter.accessoryIds); 

                    AccessoryRecipe inputRecipe = null;
                    bool replacedAccessory = false;

                    if(m_accessories.TryGetAccessory(itemId, out inputRecipe))
                    { 
                        //find if we have the same accessory type and replace it
                        
                        for (int i = 0; i < m_femaleCharacterData.accessoryIds.Count && !replacedAccessory; i++)
                        {
                            AccessoryRecipe recipe;
                            if (m_accessories.TryGetAccessory(m_femaleCharacterData.accessoryIds[i], out recipe))
                            {
                                if (inputRecipe.m_placement == recipe.m_placement)
                                {
                                    m_femaleCharacterData.accessoryIds[i] = itemId;
                                    replacedAccessory = true;
                                }
                            }
                        }
                    }

                    //if we don't have an accessory of this type, just add this one
                    if (replacedAccessory == false)
                    {
                        m_femaleCharacterData.accessoryIds.Add (itemId);
                    }
                }
                else
                {
                    m_femaleCharacterData.accessoryIds = new List<string>();
                    m_femaleCharacterData.accessoryIds.Add(itemId);
                }
                break;
        }
    }

    /// <summary>
    /// Picks the three dress IDs for the dance of the current objective, or for the forced dance.
    /// The most recent is the current dress if it suits that dance or Any, or otherwise one from
    /// the last-worn log. Owned dresses of that exact dance fill the empty slots, then replace
    /// optimal picks that IsBetter rates higher. FTUE overrides and fallbacks fill anything still
    /// null.
    /// </summary>
    void ChooseDresses()
    {
        ClothingRecipe optimalRecipe  = null;
        ClothingRecipe optimalRecipe2 = null;

        // Objective lists for both full-dance loop types are ensured before indexing by the
        // current loop type.
        m_match3Objectives.EnsureObjective(GameManager.CoreLoopTypeEnum.FullDanceTraining);
        m_match3Objectives.EnsureObjective(GameManager.CoreLoopTypeEnum.FullDanceShow);
        Match3Objectives.ObjectiveList objectives = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];
        DanceScript.DanceType danceType = objectives.m_danceType;
        if (m_match3Objectives.m_forceDance)
        {
            danceType = m_match3Objectives.m_forcedDance;
        }
        if (m_enableBasedOnDance != null)
        {
            m_enableBasedOnDance.SetDance(danceType);
        }
            CharacterData characterCopy = m_playerProfile.FemaleCharacter;
            string itemId = characterCopy.clothingId;
            ClothingRecipe recipe = null;
            // If the current dress is not in the catalogue, the default character's dress decides
            // the dance check below, while itemId keeps the current dress ID.
            m_clothingRecipes.TryGetItem(itemId, out recipe);
            if (recipe == null)
            {
                CharacterData defaultCharacter = m_playerProfile.GetDefaultCharacterData();
                m_clothingRecipes.TryGetItem(defaultCharacter.clothingId, out recipe);
        }
        
        if (recipe.m_dance == danceType || recipe.m_dance == DanceScript.DanceType.Any)
            {
                m_mostRecentID = itemId;
            }
        else
            m_mostRecentID = m_dressForDanceLog.GetRecentDress (m_dressForDanceLog.LastWornList, danceType);

        foreach (var iter in m_clothingRecipes)
        {
            ClothingRecipe clothingRecipe = iter.Value;
            DanceScript.DanceType dt = clothingRecipe.m_dance;
            if (dt == danceType)
            {
                string id = iter.Key;
                // Any quantity other than zero counts as owned.
                int quantity = BRIBERO.Singleton<DressLevelManager>.Instance.GetQuantity(m_playerInventory, id);
                bool owned = (quantity !=0);

                if (owned)
                {
                    // Each owned dress fills the first empty slot it is not already in, in the
                    // order most recent, then optimal, then second optimal.
                    if (m_mostRecentID == null)
                        m_mostRecentID = id;
                    else if (m_optimalID == null && m_mostRecentID != id)
                        m_optimalID = id;
                    else if (m_optimalID2 == null && m_optimalID != id && m_mostRecentID != id)
                        m_optimalID2 = id;

                    // The first two distinct owned recipes seed the comparison; from the third on,
                    // a dress replaces an optimal pick only if IsBetter says so and it does not
                    // sit in another slot.
                    if (optimalRecipe == null)
                    {
                        optimalRecipe = clothingRecipe;
                    }
                    else if (optimalRecipe2 == null && (optimalRecipe != clothingRecipe))
                    {
                        optimalRecipe2 = clothingRecipe;
                    }
                    else if (IsBetter(id, clothingRecipe, m_optimalID, optimalRecipe, objectives) && m_optimalID2 != id && m_mostRecentID != id)
                    {
                        optimalRecipe = clothingRecipe;
                        m_optimalID = id;
                    }
                    else if (IsBetter(id, clothingRecipe, m_optimalID2, optimalRecipe2, objectives) && m_optimalID != id && m_mostRecentID != id)
                    {
                        optimalRecipe2 = clothingRecipe;
                        m_optimalID2 = id;
                    }
                }
            }
        }

        // FTUE recommendations replace everything chosen above with fixed IDs.
        if (m_forceFtueRecommendation)
        {
            m_mostRecentID = "CLOTHES1";
            m_optimalID = "CLOTHES4";
            m_optimalID2 = "CLOTHES16";
        }

        // An empty optimal slot falls back to the most recent dress, or to the first fixed FTUE
        // dress ID when there is none.
        if (m_optimalID == null)
        {
            if (m_optimalID == null)
            {
                m_optimalID = !string.IsNullOrEmpty(m_mostRecentID) ? m_mostRecentID : "CLOTHES1";
            }
        }

        if (m_optimalID2 == null)
        {
            if (m_optimalID2 == null)
            {
                m_optimalID2 = !string.IsNullOrEmpty(m_mostRecentID) ? m_mostRecentID : "CLOTHES1";
            }
        }

        // If there is still no most recent dress, it mirrors the optimal one, so all three IDs end
        // non-null.
        if (m_mostRecentID == null)
        {
            m_mostRecentID = m_optimalID;
        }
    }

    /// <summary>
    /// With the time at zero, the next OpenSelectionWindow starts the decision timer again.
    /// </summary>
    public void ResetAnalyticsInfo()
    {
        m_playerProfile.AnalyticsInfo.dressDecisionTime = 0.0f;
        m_playerProfile.AnalyticsInfo.numWardrobeVisits = 0;
    }

    /// <summary>
    /// A null old recipe always loses and a null new recipe never wins. Otherwise the new dress
    /// must rate strictly higher; ties keep the old one. Outside the FTUE, a new dress found in the
    /// recommendations log is rejected when the old one is not logged or has a lower log value.
    /// Example: new rated 12 against old 10, with the new logged at 2 and the old at -1, keeps the
    /// old dress.
    /// </summary>
    bool IsBetter(string newId, ClothingRecipe newRecipe, string oldId, ClothingRecipe oldRecipe, Match3Objectives.ObjectiveList objectives)
    {
        if (oldRecipe == null)
            return true;
        
        if (newRecipe == null)
            return false;

        float oldBonuses = m_recommendsScript.RateBonuses(m_playerInventory, oldId, oldRecipe, objectives);
        float newBonuses = m_recommendsScript.RateBonuses(m_playerInventory, newId, newRecipe, objectives);

        bool pick = (newBonuses > oldBonuses);
		
        // Avoid picking recently recommended dresses again.
        if (pick)
        {
            if(FtueStoreState.IsInFTUE() == false)
            {
                int newPriority = m_dressForDanceLog.IsRecentDress(m_dressForDanceLog.GerardRecommendsList, objectives.m_danceType, newId);
                if (newPriority != -1)
                {
                    int oldPriority = m_dressForDanceLog.IsRecentDress(m_dressForDanceLog.GerardRecommendsList, objectives.m_danceType, oldId);
                    if (oldPriority == -1 || newPriority > oldPriority)
                    {
                        pick = false;
                    }
                }
            }       
        }

        return pick;
    }

    /// <summary>
    /// Picks one extra per part for the given dress from the catalogue items that suit its tags and
    /// filter and that may be recommended. Parts with no candidates fall back to defaults from the
    /// recommends parameters. The ID must be in the clothing catalogue, because the recipe is used
    /// without a null check.
    /// </summary>
    void ChooseAccessories(string clothingId)
    {
        // The seed is the dress name hash plus the log's change counter, so the same dress with
        // the same counter gives the same picks on every opening.
        int hash = Animator.StringToHash(clothingId);
        hash += m_dressForDanceLog.GetChangeCounter(m_dressForDanceLog.GerardRecommendsList);
        System.Random randomizer = new System.Random(hash);

        ClothingRecipe clothingRecipe = null;
        m_clothingRecipes.TryGetItem(clothingId, out clothingRecipe);

        // Empty outfit tags are passed on as null to IsSuitable.
        string[] dressTags = !String.IsNullOrEmpty(clothingRecipe.m_outfitTags) 
                             ? clothingRecipe.m_outfitTags.Split (ClothingTags.m_delimiterChars) 
                             : null;
        string outfitFilter = clothingRecipe.m_outfitFilter;
        
        List<string> shoesids = new List<string>();
        List<string> accessoryids = new List<string>();
        List<string> amuletids = new List<string>();
        List<string> makeupids = new List<string>();
        List<string> hairids = new List<string>();

        bool isMale = ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer);

        // A dress of dance type Any takes the shoe matched to it as the only candidate, which
        // skips the tag scan below.
        if(clothingRecipe.m_dance == DanceScript.DanceType.Any)
        {
            string recommendEncourage = m_referenceCharacter.GetItemIdForDance(m_shoes.GetEnumerator(), clothingRecipe, clothingRecipe.m_dance, clothingRecipe.m_sku) ;
            if(recommendEncourage!=null)
            {
                shoesids.Add(recommendEncourage);
            }
        }

        if (shoesids.Count == 0)
        {
            foreach (var kv in m_shoes)
            {
                var recipe = kv.Value;
                // In the tag scan, shoes of dance type Any are never candidates.
                if (recipe.m_dance != DanceScript.DanceType.Any
                    &&  ClothingTags.IsSuitable(dressTags, outfitFilter, CharacterCustomisation.Part.Shoes, kv.Key, recipe, m_playerProfile, m_playerInventory) != ClothingTags.MatchType.NoMatch
                    && CanBeRecommended(kv.Key, kv.Value))
                {
                    shoesids.Add(kv.Key);
                }
            }
        }

        foreach (var kv in m_accessories)
        {
            var recipe = kv.Value;
            if (ClothingTags.IsSuitable(dressTags, outfitFilter, CharacterCustomisation.Part.Accessory, kv.Key, recipe, m_playerProfile, m_playerInventory) != ClothingTags.MatchType.NoMatch
                && CanBeRecommended(kv.Key, kv.Value))
            {
                accessoryids.Add(kv.Key);
            }
        }

        foreach (var kv in m_amulets)
        {
            var recipe = kv.Value;
            if (ClothingTags.IsSuitable(dressTags, outfitFilter, CharacterCustomisation.Part.Amulet, kv.Key, recipe, m_playerProfile, m_playerInventory) != ClothingTags.MatchType.NoMatch
                && CanBeRecommended(kv.Key, kv.Value))
            {
                amuletids.Add(kv.Key);
            }
        }

        foreach (var kv in m_makeup)
        {
            var recipe = kv.Value;
            if (ClothingTags.IsSuitable(dressTags, outfitFilter, CharacterCustomisation.Part.Makeup, kv.Key, recipe, m_playerProfile, m_playerInventory) != ClothingTags.MatchType.NoMatch
                && CanBeRecommended(kv.Key, kv.Value))
            {
                makeupids.Add(kv.Key);
            }
        }

        foreach (var kv in m_hair)
        {
            var recipe = kv.Value;
            if (ClothingTags.IsSuitable(dressTags, outfitFilter, CharacterCustomisation.Part.Hair, kv.Key, recipe, m_playerProfile, m_playerInventory) != ClothingTags.MatchType.NoMatch
                && CanBeRecommended(kv.Key, kv.Value))
            {
                hairids.Add(kv.Key);
            }
        }

        int accessoriesCount = accessoryids.Count + amuletids.Count;

        // The draws happen in a fixed order: shoes, then accessory, amulet, makeup and hair. Each
        // draw advances the same Random, so adding, removing or reordering a draw changes every
        // later pick for the same seed.
        if (shoesids.Count > 0)
        {
            int choice = randomizer.Next(0, shoesids.Count);
            m_recommendShoes = shoesids[choice];
        }
        else
        {
            m_recommendShoes = m_recommendsScript.m_recommendsParameters.m_defaultShoes;
        }

        // This branch runs when the partner is male, and then both an accessory and an amulet may
        // be chosen from their candidates.
        if (isMale)
        {
            if (accessoryids.Count + amuletids.Count > 0)
            {
                if (accessoryids.Count > 0)
                {
                    int choice = randomizer.Next(0, accessoryids.Count);
                    m_recommendAccessory = accessoryids[choice];
                }

                if (amuletids.Count > 0)
                {
                    int choice = randomizer.Next(0, amuletids.Count);
                    m_recommendAmulet = amuletids[choice];
                }
            }
            else 
            {
                if ( string.IsNullOrEmpty(m_recommendsScript.m_recommendsParameters.m_defaultAmulet) )
                {
                    m_recommendAccessory = m_recommendsScript.m_recommendsParameters.m_defaultAccessory;
                    m_recommendAmulet = m_recommendsScript.m_recommendsParameters.m_defaultAmulet;
                }
            }
        }
        else
        {
            // With a partner who is not male, the accessory and the amulet each fall back to their
            // own default when they have no candidates.
            if (accessoryids.Count > 0)
            {
                int choice = randomizer.Next(0, accessoryids.Count);
                m_recommendAccessory = accessoryids[choice];
            }
            else
            {
                m_recommendAccessory = m_recommendsScript.m_recommendsParameters.m_defaultAccessory;
            }

            if (amuletids.Count > 0)
            {
                int choice = randomizer.Next(0, amuletids.Count);
                m_recommendAmulet = amuletids[choice];
            }
            else
            {
                m_recommendAmulet = m_recommendsScript.m_recommendsParameters.m_defaultAmulet;
            }
        }

        if (makeupids.Count > 0)
        {
            int choice = randomizer.Next(0, makeupids.Count);
            m_recommendMakeup = makeupids[choice];
        }
        else
        {
            m_recommendMakeup = m_recommendsScript.m_recommendsParameters.m_defaultMakeup;
        }

        if (hairids.Count > 0)
        {
            int choice = randomizer.Next(0, hairids.Count);

            m_recommendHair = hairids[choice];
        }
        else
        {
            if(isMale)
            {
                m_recommendHair = m_recommendsScript.m_recommendsParameters.m_defaultFemaleHair;
            }
            else
            {
                m_recommendHair = m_recommendsScript.m_recommendsParameters.m_defaultMaleHair;
            }
        }

        // Logs the chosen extras, with "(null)" for any left unset.
        Debug.Log("Recommendations: Shoes:" + ((m_recommendShoes == null) ? "(null)" : m_recommendShoes) +
                                 " Makeup:" + ((m_recommendMakeup == null) ? "(null)" : m_recommendMakeup) +
                                 " (Amulet:" + ((m_recommendAmulet == null) ? "(null)" : m_recommendAmulet) +
                                 " Access:" + ((m_recommendAccessory == null) ? "(null)" : m_recommendAccessory) + ")");
    }

    /// <summary>
    /// Exclusive items may be recommended only when the player already holds one; every other
    /// rarity always may.
    /// </summary>
    bool CanBeRecommended(string itemId, CustomDataBase recipe)
    {
        if (recipe.m_rarity == ItemRarity.Exclusive)
        {
            bool hasItem = m_playerInventory.HasAnyOf(itemId);
            return hasItem;
        }
        return true;
    }

    // Analytics Cache need to keep track what items player owned when he enter the wardrobe and when he exit
    void CacheAnalytics(AnalyticCache cache)
    {
        // Slots are 0 shoes, 1 accessory (or the amulet when no accessory is recommended), 2
        // makeup, 3 hair and 4 the optimal dress. SendAnalytics reads them by these indices, and
        // the equipped checks look only at the female working copy.
        CacheAnalytic(ref cache.m_entry[0], m_recommendShoes, m_femaleCharacterData.shoesId == m_recommendShoes);

        if (m_recommendAccessory != null)
        {
            bool equipped = m_femaleCharacterData.accessoryIds != null && m_femaleCharacterData.accessoryIds.Contains(m_recommendAccessory);
            CacheAnalytic(ref cache.m_entry[1], m_recommendAccessory, equipped);
        }
        else
        {
            CacheAnalytic(ref cache.m_entry[1], m_recommendAmulet, m_femaleCharacterData.amuletId == m_recommendAmulet);
        }

        CacheAnalytic(ref cache.m_entry[2], m_recommendMakeup, m_femaleCharacterData.makeupId == m_recommendMakeup);
        CacheAnalytic(ref cache.m_entry[3], m_recommendHair, m_femaleCharacterData.hairId == m_recommendHair);

        CacheAnalytic(ref cache.m_entry[4], m_optimalID, m_femaleCharacterData.clothingId == m_optimalID);
    }

    /// <summary>
    /// A null ID is recorded as "?", not owned and not equipped. Otherwise ownership means an
    /// inventory quantity greater than zero.
    /// </summary>
    void CacheAnalytic(ref AnalyticCacheEntry cache, string id, bool equipped)
    {
        if (id == null)
        {
            cache.id = "?";
            cache.m_owned = false;
            cache.m_equipped = false;
        }
        else
        {
            cache.id = id;
            cache.m_owned = BRIBERO.Singleton<DressLevelManager>.Instance.GetQuantity(m_playerInventory, id) > 0;
            cache.m_equipped = equipped;
        }
    }

    /// <summary>
    /// Holds five snapshot slots. Because the entries are structs, CacheAnalytic takes ref
    /// m_entry[i] so that its writes land in the array element rather than in a copy.
    /// </summary>
    class AnalyticCache
    {
        public AnalyticCacheEntry[] m_entry = new AnalyticCacheEntry[5];
    }

    struct AnalyticCacheEntry
    {
        public string   id;
        public bool     m_owned;
        public bool     m_equipped;
    }

    /// <summary>
    /// The entry snapshot is taken on open and the exit snapshot on done; both are reused and
    /// overwritten by each later opening.
    /// </summary>
    AnalyticCache m_analyticOnEntry = new AnalyticCache();
    AnalyticCache m_analyticOnExit = new AnalyticCache();

    /// <summary>
    /// Compares the entry and exit snapshots for slots 0 to 3 and the dress slot 4, and sends one
    /// event that holds IDs from the exit snapshot, flags from the entry snapshot, and the derived
    /// codes.
    /// </summary>
    void SendAnalytics()
    {
        // -1: removed, 0: no change, 1: added
        int[] purchased = new int[4];

        int[] equipdress = new int[5];

        for (int i = 0; i < 4; i++)
        {
            purchased[i] = 0;
            if (m_analyticOnEntry.m_entry[i].m_owned) purchased[i] = -1;
            if (!m_analyticOnEntry.m_entry[i].m_owned && m_analyticOnExit.m_entry[i].m_owned) purchased[i] = 1;

            // Final-wear codes: 1 worn on entry, 2 put on during this visit, 3 gained but not
            // worn, 0 otherwise. The checks run in that order, so an item worn on entry is always
            // 1.
            equipdress[i] = 0;
            if (m_analyticOnEntry.m_entry[i].m_equipped)
            {
                equipdress[i] = 1;
            }
            else if (!m_analyticOnEntry.m_entry[i].m_equipped && m_analyticOnExit.m_entry[i].m_equipped)
            {
                equipdress[i] = 2;
            }
            else if (!m_analyticOnEntry.m_entry[i].m_owned && m_analyticOnExit.m_entry[i].m_owned 
                                                           && !m_analyticOnExit.m_entry[i].m_equipped)
            {
                equipdress[i] = 3;
            }
        }

        // Outfit choice: 1 = unchanged, 2 = changed, 3 = new outfit acquisition
		int outfit_choice = 3;

        // Traced on slot 4: worn at entry and exit gives 1, worn only at exit gives 2, and
        // anything else keeps 3.
        if (m_analyticOnEntry.m_entry[4].m_equipped && m_analyticOnExit.m_entry[4].m_equipped) outfit_choice = 1;
        if (!m_analyticOnEntry.m_entry[4].m_equipped && m_analyticOnExit.m_entry[4].m_equipped) outfit_choice = 2;

        // Keys item1 to item4 map to slots 0 to 3. outfit_choice is sent as a string, and
        // dress_count is the inventory quantity of the exit dress, or 0 when the inventory has no
        // entry for it.
        Dictionary<string, object> param = new Dictionary<string, object>
        {
            { "item1_id", m_analyticOnExit.m_entry[0].id},
            { "item1_preown", m_analyticOnEntry.m_entry[0].m_owned},
            { "item1_prewear", m_analyticOnEntry.m_entry[0].m_equipped},
            { "item1_purchased", purchased[0]},
            { "item1_finalwear", equipdress[0]},

            { "item2_id", m_analyticOnExit.m_entry[1].id},
            { "item2_preown", m_analyticOnEntry.m_entry[1].m_owned},
            { "item2_prewear", m_analyticOnEntry.m_entry[1].m_equipped},
            { "item2_purchased", purchased[1]},
            { "item2_finalwear", equipdress[1]},

            { "item3_id", m_analyticOnExit.m_entry[2].id},
            { "item3_preown", m_analyticOnEntry.m_entry[2].m_owned},
            { "item3_prewear", m_analyticOnEntry.m_entry[2].m_equipped},
            { "item3_purchased", purchased[2]},
            { "item3_finalwear", equipdress[2]},

            { "item4_id", m_analyticOnExit.m_entry[3].id},
            { "item4_preown", m_analyticOnEntry.m_entry[3].m_owned},
            { "item4_prewear", m_analyticOnEntry.m_entry[3].m_equipped},
            { "item4_purchased", purchased[3]},
            { "item4_finalwear", equipdress[3]},

            { "outfit_choice", outfit_choice.ToString()},
            { "dress_id", m_analyticOnExit.m_entry[4].id},
            { "dress_count", m_playerInventory.Items.ContainsKey(m_analyticOnExit.m_entry[4].id) ? m_playerInventory.Items[m_analyticOnExit.m_entry[4].id].quantity : 0},
		};

        AnalyticsManager.Instance.SendAnalytics("finishedClothingRecommend", param);
    }

    /// <summary>
    /// Appends the bonus stored by CountRecommendedEquipment as text; the variable argument is not
    /// read.
    /// </summary>
    public void I2ExtraMoves(string variable, System.Text.StringBuilder builder)
    {
        var str = m_playerProfile.DesignerRecommendsBonus.ToString();
        builder.Append(str);
    }
}
