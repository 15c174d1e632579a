/*
 * Drives a wardrobe screen. It shows one character part at a time as a scrolling list of thumbnail
 * buttons, lets the player try items on a female and a male character rig, and passes pricing,
 * purchase and close requests to WardrobePurchases. Awake picks the recipe sources from the global
 * customisation data, and Start waits for the purchasable item sync before it works out the
 * new-item badges. Each Show method prepares a sorter and calls SetupScreenAndPopulate, which
 * picks the visible rig, clears the old thumbnails and calls Populate to filter, sort and
 * instantiate items whose clicks go to ButtonClicked. A clicked item is kept until the rig's
 * swap-complete callback plays a showcase animation, and closing either confirms the cost of
 * tried-on items or returns the wardrobe to how it was.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using BRIBERO;
using Zenject;
using FullInspector;

/// <summary>
/// Subscribes to rig and purchase events in OnEnable and unsubscribes in OnDisable. Most public
/// Show and Filter methods are meant as UI button targets that rebuild or filter the single shared
/// list of thumbnails.
/// </summary>
public class WardrobeContentPopulator : BaseBehavior
{
    [Inject] private Match3Objectives m_match3Objectives;
    [Inject] private GalvodorApiGeneral m_galvodorApiGeneral;

    [SerializeField] private CharacterCustomisation m_femaleCharCustomisation;
    [SerializeField] private CharacterCustomisation m_maleCharCustomisation;
    [SerializeField] private Animator m_femaleCharAnimator;
    [SerializeField] private Animator m_maleCharAnimator;
    /// <summary>
    /// The rig that item clicks act on. SetupScreenAndPopulate sets it on every tab change, and
    /// OnPartSwapped also fills in the animator if no tab has been opened yet.
    /// </summary>
    private CharacterCustomisation m_currentCharCustomisation;
    private Animator m_currentCharAnimator;
    [SerializeField] private ThumbnailGenerator m_thumbnailGenerator;
    /// <summary>
    /// Per-part UI setup. Each part passed to SetupScreenAndPopulate, Populate or the filter
    /// methods is looked up here, so every such part needs an entry.
    /// </summary>
    [SerializeField] private XDictionary<CharacterCustomisation.Part, WardrobeSetup> m_wardrobeSetups;
    /// <summary>
    /// Its activeSelf is passed to the availability check for every listed item, and its
    /// IncrementIfActive component is called on every thumbnail click.
    /// </summary>
    [SerializeField] private GameObject m_ftueChecker;
    [SerializeField] private GameObject m_ftueManager;

    [SerializeField] private bool m_debugDresses;
    /// <summary>
    /// When false, clicking a clothing item with a purchased quantity of zero or less fires
    /// m_unobtainedDressChosen and does not swap the dress on.
    /// </summary>
    [SerializeField] private bool m_wearUnobtainedDresses;
    [SerializeField] private UnityEvent m_unobtainedDressChosen;
    [SerializeField] private UnityEvent m_exclusiveItemChosen;
    [SerializeField] private UnityEvent m_nextExclusiveItemChosen;
    /// <summary>
    /// Fired when shoes are clicked while outfit-matched shoes are worn, that is while
    /// m_shoesMatchingOutfit is non-empty. The shoe swap is then refused.
    /// </summary>
    [SerializeField] private UnityEvent m_shoesChosenWhileMatched;
    [SerializeField] private RotationHelper m_characterRotation;
    /// <summary>
    /// Update also switches this on when the B key is pressed. It turns on the per-frame report and
    /// the Populate and ButtonClicked logs.
    /// </summary>
    [SerializeField] private bool m_characterCustomisationLogging;

    [SerializeField] private WardrobePurchases m_wardrobePurchases;
    [SerializeField] private NewItemHighlights m_newItemHighlights;
    [SerializeField] private EnableBasedOnDance m_enableBasedOnDance;

    [SerializeField] private BoosterIcon m_crossWardrobeFansBooster;
    [SerializeField] private Text m_crossWardrobeFansBoostText;

    [SerializeField] private WardrobeProDancerPopulator m_wardrobeProDancerPopulator; 

    /// <summary>
    /// UI for one wardrobe part. The activation buttons are filter tabs indexed by filterIndex, the
    /// prefab is cloned once per listed item under the scroll rect, and the sort keys are handed to
    /// the sorter's Prepare.
    /// </summary>
    [System.Serializable]
    public class WardrobeSetup
    {
        public GameObject m_overallPanel;
        public Button[] m_activationButton;
        public GameObject m_itemPrefab;
        public ScrollRect m_scrollRect;
        public WardrobeSorter.WardrobeSortBy[] m_sortBy;
    }

	/// <summary>
	/// New-item badges. UpdateHighlightedItems fills the hidden flags, and EnableAll turns them
	/// into active states on the top-level tab badges and the sub-tab badges.
	/// </summary>
	[System.Serializable]
	public class NewItemHighlights
	{
		public GameObject m_topDresses;

		public GameObject m_topShoes;

		public GameObject m_topHairStyle;

		public GameObject m_topBodyCustom;

		public GameObject m_topAccessories;

		public GameObject m_topDressesFTUE;

		public GameObject m_topAccessoriesFTUE;

		public GameObject m_topBodyCustomFTUE;

		public GameObject m_subQuickstep;

		public GameObject m_subTango;

		public GameObject m_subJive;

		public GameObject m_subCharleston;

		public GameObject m_subSalsa;

		public GameObject m_subWaltz;

		public GameObject m_subHairStyles;

		public GameObject m_subHairColors;

		public GameObject m_subHeadAccessories;

		public GameObject m_subFaceShapes;

		public GameObject m_subSkinColours;

		public GameObject m_subEyeColours;

		public GameObject m_subMakeup;

        public GameObject m_subMaleMakeup;

        public GameObject m_subEarrings;

		public GameObject m_subBracelets;

		public GameObject m_subAmulets;

		/// <summary>
		/// Runtime flags, one per sub-category. They are recomputed from the recipe data on each
		/// UpdateHighlightedItems after ResetAll, so they are never saved in the scene.
		/// </summary>
		[HideInInspector] public bool m_quickstep;

		[HideInInspector] public bool m_tango;

		[HideInInspector] public bool m_jive;

		[HideInInspector] public bool m_charleston;

		[HideInInspector] public bool m_salsa;

		[HideInInspector] public bool m_waltz;

		[HideInInspector] public bool m_shoes;

		[HideInInspector] public bool m_hairStyles;

		[HideInInspector] public bool m_hairColours;

		[HideInInspector] public bool m_headAccessories;

		[HideInInspector] public bool m_faceShapes;

		[HideInInspector] public bool m_skinColours;

		[HideInInspector] public bool m_eyeColours;

		[HideInInspector] public bool m_makeup;

        [HideInInspector] public bool m_maleMakeup;

        [HideInInspector] public bool m_earrings;

		[HideInInspector] public bool m_bracelets;

		[HideInInspector] public bool m_amulets;

		/// <summary>
		/// Clears every flag, so that a category with no highlighted item left loses its badge on
		/// the next EnableAll.
		/// </summary>
		public void ResetAll()
        {
            m_quickstep = false;
            m_tango = false;
            m_jive = false;
            m_charleston = false;
            m_salsa = false;
            m_waltz = false;
            m_shoes = false;
            m_hairStyles = false;
            m_hairColours = false;
            m_headAccessories = false;
            m_faceShapes = false;
            m_skinColours = false;
            m_eyeColours = false;
            m_makeup = false;
            m_maleMakeup = false;
            m_earrings = false;
            m_bracelets = false;
            m_amulets = false;
        }

		/// <summary>
		/// A top-level badge is on when any of its sub-category flags is set. Dresses, body
		/// customisation and accessories each send that result either to the FTUE badge or to the
		/// regular badge, depending on the tutorial state. For example, with m_jive true outside
		/// FTUE, m_topDresses and m_subJive turn on, m_topDressesFTUE turns off, and the other
		/// dance sub-badges turn off.
		/// </summary>
		public void EnableAll(bool malePro)
		{
			var ftue = FtueStoreState.IsInFTUE();
			// dresses
			var dress = m_quickstep
						 || m_tango
						 || m_jive
						 || m_charleston
						 || m_salsa
						 || m_waltz;

			Enable(m_topDresses, ftue ? false : dress);
			Enable(m_topDressesFTUE, ftue ? dress : false);
			Enable(m_subQuickstep, m_quickstep);
			Enable(m_subTango, m_tango);
			Enable(m_subJive, m_jive);
			Enable(m_subCharleston, m_charleston);
			Enable(m_subSalsa, m_salsa);
			Enable(m_subWaltz, m_waltz);
			// shoes
			Enable(m_topShoes, m_shoes);

			// body customisation
			Enable(m_topHairStyle, m_hairStyles || m_hairColours || m_headAccessories);
			Enable(m_subHairStyles, m_hairStyles);
			Enable(m_subHairColors, m_hairColours);
			Enable(m_subHeadAccessories, m_headAccessories);

			// Male makeup counts toward the body-customisation badge only when malePro is false.
			// With only m_maleMakeup set and malePro true, m_topBodyCustom stays off, but
			// m_subMaleMakeup is still passed true.
			var customisation = (m_faceShapes || m_skinColours || m_eyeColours || m_makeup);
			if (malePro) {
                // ignored
            } else {
                customisation |= m_maleMakeup;
            }

            Enable(m_topBodyCustom, ftue ? false : customisation);
            Enable(m_topBodyCustomFTUE, ftue ? customisation : false);
            Enable(m_subFaceShapes, m_faceShapes);
            Enable(m_subSkinColours, m_skinColours);
            Enable(m_subEyeColours, m_eyeColours);
			Enable(m_subMakeup, m_makeup);
            Enable(m_subMaleMakeup, m_maleMakeup);

			// accessories
			var accessories = m_earrings || m_bracelets || m_amulets;
            Enable(m_topAccessories, ftue ? false : accessories);
            Enable(m_topAccessoriesFTUE, ftue ? accessories : false);
            Enable(m_subEarrings, m_earrings);
            Enable(m_subBracelets, m_bracelets);
            Enable(m_subAmulets, m_amulets);
        }

        /// <summary>
        /// Skips unassigned badge slots. While FtueStoreState reports the tutorial, it deactivates
        /// every badge it is given, whatever the requested value.
        /// </summary>
        private void Enable(GameObject newItemHighlight, bool active)
        {
            if (newItemHighlight != null) {
                if(FtueStoreState.IsInFTUE()){
                    active = false;
                }
                newItemHighlight.SetActive(active);
            }
        }
    }

    /// <summary>
    /// Snapshots of the saved profile characters, taken at each Populate. OnRemovePreviewItems uses
    /// them to tell original items from tried-on ones.
    /// </summary>
    private CharacterData m_originalFemaleCharacterData;
    private CharacterData m_originalMaleCharacterData;

    /// <summary>
    /// Recipe sources chosen once in Awake. All listing, filtering, outfit matching and
    /// highlighting read from these fields.
    /// </summary>
    private ClothingDataInterface m_clothingRecipes;
    private ShoesDataInterface m_shoesRecipes;
    private HairDataInterface m_hairRecipes;
    private HeadDataInterface m_headRecipes;
    private MakeupDataInterface m_femaleMakeupRecipes;
    private MakeupDataInterface m_maleMakeupRecipes;
    private AmuletDataInterface m_amuletRecipes;
    private AccessoryDataInterface m_accessoryRecipes;

    [Inject] private PlayerInventory m_playerInventory;

	[Inject] private PlayerProfile m_playerProfile;

    [Inject] private PurchasableItemData m_purchasableItemData;

    /// <summary>
    /// One sorter per part, reused across tab switches. Each Show method calls Prepare again before
    /// Populate sorts with it.
    /// </summary>
    private WardrobeSorter.ClothingRecipeSorter m_clothingSorter = new WardrobeSorter.ClothingRecipeSorter();
    private WardrobeSorter.RecipeSorter<ShoesRecipe> m_shoesSorter = new WardrobeSorter.RecipeSorter<ShoesRecipe>();
    private WardrobeSorter.RecipeSorter<HairRecipe> m_hairSorter = new WardrobeSorter.RecipeSorter<HairRecipe>();
    private WardrobeSorter.RecipeSorter<MakeupRecipe> m_makeupSorter = new WardrobeSorter.RecipeSorter<MakeupRecipe>();
    private WardrobeSorter.RecipeSorter<HairColorRecipe> m_hairClrSorter = new WardrobeSorter.RecipeSorter<HairColorRecipe>();
    private WardrobeSorter.RecipeSorter<HeadRecipe> m_headSorter = new WardrobeSorter.RecipeSorter<HeadRecipe>();
    private WardrobeSorter.RecipeSorter<SkinColorRecipe> m_skinClrSorter = new WardrobeSorter.RecipeSorter<SkinColorRecipe>();
    private WardrobeSorter.RecipeSorter<EyeColorRecipe> m_eyeClrSorter = new WardrobeSorter.RecipeSorter<EyeColorRecipe>();
    private WardrobeSorter.RecipeSorter<AccessoryRecipe> m_amuletSorter = new WardrobeSorter.RecipeSorter<AccessoryRecipe>();
    private WardrobeSorter.RecipeSorter<AccessoryRecipe> m_AccessoriesSorter = new WardrobeSorter.RecipeSorter<AccessoryRecipe>();
    /// <summary>
    /// The live thumbnail buttons, used by filtering and click handling. m_clones holds instances
    /// whose prefab has no ThumbnailItem. ClearItems empties both lists.
    /// </summary>
    private List<ThumbnailItem> m_itemScripts = new List<ThumbnailItem>();
    private List<GameObject> m_clones = new List<GameObject>();


    /// <summary>
    /// The item the player last clicked successfully. OnPartSwapped reads it to pick a showcase
    /// animation and then sets it back to null.
    /// </summary>
    [System.NonSerialized] private ThumbnailItem swappedInItem;

    /// <summary>
    /// Animator state names played in turn. Each list has its own counter below.
    /// </summary>
    [SerializeField] public string[] m_animListShowDress;
    [SerializeField] public string[] m_animListShowDressLegendary;
    [SerializeField] public string[] m_animListShowFace;
    [SerializeField] public string[] m_animListPurchaseItem;
    /// <summary>
    /// Round-robin counters. Before use, a counter past the last index wraps to 0: with a list of
    /// three names it plays index 0, 1, 2, then sees 3 &gt; 2 and plays index 0 again.
    /// </summary>
    private int m_showDressCount = 0;
    private int m_showDressLegendaryCount = 0;
    private int m_showFaceCount = 0;
    private int m_purchaseItemAnimCount = 0;

    private bool m_closeWardrobeAfterPurchase = true;

    private AnimatorStateInfo m_currentState;
    /// <summary>
    /// Animator parameter and tag hashes, computed once when the object is constructed.
    /// </summary>
    private int m_showPartID = Animator.StringToHash("ShowPart");
    private int m_dressRarity = Animator.StringToHash("DressRarity");
    private int m_showRandomDress = Animator.StringToHash("ShowRandomDress");
    private int m_wardrobeTrigger = Animator.StringToHash("WardrobeTrigger");
    /// <summary>
    /// Compared against the current state's tagHash, so only states tagged "idle" count as idle for
    /// the showcase and accessory animations.
    /// </summary>
    private int m_idleHash = Animator.StringToHash("idle");
    private int m_armCorrective = Animator.StringToHash("TurnOnArmCorrective");
    private int m_wardrobeAccessory = Animator.StringToHash("WardrobeShowAccessory");

    /// <summary>
    /// Placement last applied by FilterAccessories. Starting at -1 makes the first call with any
    /// real placement rebuild the accessory list.
    /// </summary>
    private int m_previousAccessoryPlacement = -1;

    /// <summary>
    /// When non-empty, outfit-matched shoes are on and this holds the shoe id to put back once the
    /// outfit no longer matches. Awake seeds it with the default shoes if the saved shoes are an
    /// Any-dance pair.
    /// </summary>
    private string m_shoesMatchingOutfit;

    /// <summary>
    /// Last logged report text and a counter that numbers each distinct report. Update logs only
    /// when the text changes.
    /// </summary>
    private string m_currentReport = string.Empty;
    private int m_currentReportChangeCounter = 0;

    /// <summary>
    /// Debug aid. B turns logging on and clears the last report, so the next frame logs a full
    /// report. While logging is on, E dumps every purchasable item's hard currency cost. Each frame
    /// the code rebuilds a report of the female rig, the saved profile and the current try-on cost.
    /// </summary>
    private void Update()
	{
        if (Input.GetKeyDown(KeyCode.B))
        {
            m_characterCustomisationLogging = true;
            m_currentReport = string.Empty;
        }

        if (m_characterCustomisationLogging)
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                Debug.LogFormat("[wardrobe]: purchasableItemData count={0}", m_purchasableItemData.Items.Count);
                foreach (var kvp in m_purchasableItemData.Items) {
                    var info = kvp.Value;
                    Debug.LogFormat("[wardrobe]: '{0}' hardCurrencyCost='{1}'", kvp.Key, info.hardCurrencyCost);
                }
            }

            var report = new List<string>();
            report.Add(string.Format("Current Character Info='{0}'", m_femaleCharCustomisation.m_currentCharacterInfo.GetIds()));
            var data = m_playerProfile.FemaleCharacter;
            report.Add(string.Format("Player Profile Character='{0}'", data.GetIds()));

            // Recomputes TryingOn and TryingOnWouldCost from both rigs every frame while logging,
            // so the report matches what is worn. It passes false as the last argument, where
            // CloseWardrobe and SelfiePurchase pass true.
            m_wardrobePurchases.UpdateTryingOnCost(ref m_femaleCharCustomisation.m_currentCharacterInfo, ref m_maleCharCustomisation.m_currentCharacterInfo, false);

            // Builds a comma-separated summary such as "a(10), b(5)". It stays empty when nothing
            // is tried on, and then the " - '...'" suffix is left off.
            string trying = string.Empty;
            foreach (var a in m_wardrobePurchases.TryingOn)
            {
                if (!string.IsNullOrEmpty(trying)) {
                    trying += ", ";
                }

                trying += string.Format("{0}({1})", a.itemId, a.cost);
            }
            report.Add(string.Format("Trying on value={0}{1}", m_wardrobePurchases.TryingOnWouldCost, (!string.IsNullOrEmpty(trying) ? string.Format(" - '{0}'", trying) : string.Empty)));
            
            var merged = string.Join("\n", report.ToArray());
            // Logs only when the report changes, so an unchanged wardrobe doesn't fill the log
            // every frame. Each line of the report is tagged with the same change number.
            if (merged != m_currentReport)
            {
                m_currentReport = merged;
                ++m_currentReportChangeCounter;

                foreach (var item in report)
                {
                    Debug.LogFormat("[wardrobe]: #{0} = {1}", m_currentReportChangeCounter, item);
                }
            }
        }
    }

    /// <summary>
    /// Bound to the male rig's OnSwapComplete in OnEnable.
    /// </summary>
    private void OnMalePartSwapped()
    {
        OnPartSwapped(m_maleCharAnimator);
    }

    /// <summary>
    /// Bound to the female rig's OnSwapComplete in OnEnable.
    /// </summary>
    private void OnFemalePartSwapped()
    {
        OnPartSwapped(m_femaleCharAnimator);
    }

    /// <summary>
    /// Runs after a rig finishes a part swap. If a clicked item is pending and the swapping rig is
    /// idle and not in transition, it triggers WardrobeTrigger on both rigs and crossfades both to
    /// a showcase state chosen by part and rarity. The pending item is cleared either way, so one
    /// click gives at most one showcase, and swaps with no pending item play nothing.
    /// </summary>
    private void OnPartSwapped(Animator animator)
    {
        if (m_currentCharAnimator == null) {
            m_currentCharAnimator = animator;
        }

        m_currentState = animator.GetCurrentAnimatorStateInfo(0);
        if (swappedInItem != null)
        {
        	var part = swappedInItem.m_part;
        	var rarity = swappedInItem.m_rarity;
        	var dance = swappedInItem.m_danceType;
            if (m_currentState.tagHash == m_idleHash && !animator.IsInTransition(0))
            {
                m_femaleCharAnimator.SetTrigger(m_wardrobeTrigger);
                m_maleCharAnimator.SetTrigger(m_wardrobeTrigger);
                switch(part) 
                {
                    // Dresses turn off the arm-corrective bool on the current rig before they
                    // play.
                    case CharacterCustomisation.Part.Clothing:
                        m_currentCharAnimator.SetBool(m_armCorrective, false);

                        switch(rarity)
                        {
                            // Common and Rare dresses share the same name list and counter, so
                            // they take turns through one sequence.
                            case ItemRarity.Common:
                                if (m_showDressCount > m_animListShowDress.Length - 1) {
                                    m_showDressCount = 0;
                                }
                                PlayWardrobeAnim(m_animListShowDress[m_showDressCount], 0f);
                                ++m_showDressCount;
                                break;
                            case ItemRarity.Rare:
                                if (m_showDressCount > m_animListShowDress.Length - 1) {
                                    m_showDressCount = 0;
                                }
                                PlayWardrobeAnim(m_animListShowDress[m_showDressCount], 0f);
                                ++m_showDressCount;
                                break;
                            case ItemRarity.Legendary:
                            case ItemRarity.Exclusive:
                                if (m_showDressLegendaryCount > m_animListShowDressLegendary.Length - 1) {
                                    m_showDressLegendaryCount = 0;
                                }
                                PlayWardrobeAnim(m_animListShowDressLegendary[0], 0f);
                                ++m_showDressLegendaryCount;
                                break;
                        }
                        break;

                    // Shoes get only the WardrobeTrigger set above and no showcase state.
                    case CharacterCustomisation.Part.Shoes:
                        break;

                    // Head, hair and makeup all share the face list and counter, with a 0.1
                    // transition rather than 0.
                    case CharacterCustomisation.Part.Head:
                        if (m_currentState.tagHash == m_idleHash && !animator.IsInTransition(0)) 
                        {
                            if (m_showFaceCount > m_animListShowFace.Length - 1) {
                                m_showFaceCount = 0;
                            }
                            PlayWardrobeAnim(m_animListShowFace[m_showFaceCount], 0.1f);
                            ++m_showFaceCount;
                        }
                        break;

                    case CharacterCustomisation.Part.Hair:
                        if (m_currentState.tagHash == m_idleHash && !animator.IsInTransition(0))
                        {
                            if (m_showFaceCount > m_animListShowFace.Length - 1) {
                                m_showFaceCount = 0;
                            }
                            PlayWardrobeAnim(m_animListShowFace[m_showFaceCount], 0.1f);
                            ++m_showFaceCount;
                        }
                        break;

                    case CharacterCustomisation.Part.Makeup:
                        if (m_currentState.tagHash == m_idleHash && !animator.IsInTransition(0))
                        {
                            if (m_showFaceCount > m_animListShowFace.Length - 1) {
                                m_showFaceCount = 0;
                            }
                            PlayWardrobeAnim(m_animListShowFace[m_showFaceCount], 0.1f);
                            ++m_showFaceCount;
                        }
                        break;

                }
            }
            swappedInItem = null;
        }
    }

    /// <summary>
    /// Raised once every queued purchase succeeds. It leaves the wardrobe only when the confirm
    /// dialog was opened by CloseWardrobe, not by SelfiePurchase.
    /// </summary>
    private void OnAllPurchasedOK()
    {
        if (m_closeWardrobeAfterPurchase) {
            CloseWardrobeAndLeave();
        }
    }

    /// <summary>
    /// Plays the next purchase animation on both rigs for each item bought, using the same
    /// wrap-around as the other lists.
    /// </summary>
    private void OnPurchasedOK(WardrobePurchases.PurchaseInfo purchaseInfo)
    {
        if (m_purchaseItemAnimCount > m_animListPurchaseItem.Length - 1) {
            m_purchaseItemAnimCount = 0;
        }
        PlayWardrobeAnim(m_animListPurchaseItem[m_purchaseItemAnimCount], 0f);
        ++m_purchaseItemAnimCount;
    }

    /// <summary>
    /// Crossfades both rigs to the same named state, so the visible and hidden rigs stay in step.
    /// Layer -1 lets the Animator pick the layer by state name, the transition time is normalized,
    /// and a missing animator is skipped.
    /// </summary>
    private void PlayWardrobeAnim(string animStateName, float animTransitionTime)
    {
        if (m_femaleCharAnimator != null) {
            m_femaleCharAnimator.CrossFade(animStateName, animTransitionTime, -1, 0f);
        }

        if (m_maleCharAnimator != null) {
            m_maleCharAnimator.CrossFade(animStateName, animTransitionTime, -1, 0f);
        }
    }

    /// <summary>
    /// These subscriptions mirror OnDisable. m_wardrobePurchases is used without a null check, so
    /// it must be assigned.
    /// </summary>
    private void OnEnable()
    {
        if (m_femaleCharCustomisation != null)
        {
            m_femaleCharCustomisation.OnSwapComplete += OnFemalePartSwapped;
        }

        if (m_maleCharCustomisation != null)
        {
            m_maleCharCustomisation.OnSwapComplete += OnMalePartSwapped;
        }

        m_wardrobePurchases.OnAllPurchasedOK += OnAllPurchasedOK;
        m_wardrobePurchases.OnPurchasedOK += OnPurchasedOK;
        m_wardrobePurchases.OnRemovePreviewItems += OnRemovePreviewItems;
    }

    private void OnDisable()
    {
        if (m_femaleCharCustomisation != null)
        {
            m_femaleCharCustomisation.OnSwapComplete -= OnFemalePartSwapped;
        }

        if (m_maleCharCustomisation != null)
        {
            m_maleCharCustomisation.OnSwapComplete -= OnMalePartSwapped;
        }

        m_wardrobePurchases.OnAllPurchasedOK -= OnAllPurchasedOK;
        m_wardrobePurchases.OnPurchasedOK -= OnPurchasedOK;
        m_wardrobePurchases.OnRemovePreviewItems -= OnRemovePreviewItems;
    }

    /// <summary>
    /// Handle to the purchasable item sync started in Awake, so that Start can wait for it to
    /// finish.
    /// </summary>
    private Coroutine m_purchasableItemDataSyncing;

    /// <summary>
    /// Starts the purchasable item sync and chooses the recipe sources. With a male partner pro
    /// dancer, hair and head come from the female data, and otherwise from the male data. Clothing,
    /// shoes, amulets and accessories always come from the female data, and each makeup source from
    /// its own gender.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_purchasableItemDataSyncing = StartCoroutine(m_purchasableItemData.Sync());

		var globalFemale = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
		var femaleData = globalFemale != null ? globalFemale.Data : null;

		var globalMale = CharacterCustomisationGlobal.Instance.MaleCharacterCustomisation;
        var maleData = globalMale != null ? globalMale.Data : null;

        if (ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer))
        {
            m_clothingRecipes = femaleData.m_clothes;
            m_shoesRecipes = femaleData.m_shoes;
            m_hairRecipes = femaleData.m_hair;
            m_headRecipes = femaleData.m_head;
            m_femaleMakeupRecipes = femaleData.m_makeup;
            m_maleMakeupRecipes = maleData.m_makeup;
            m_amuletRecipes = femaleData.m_amulets;
            m_accessoryRecipes = femaleData.m_accessories;
        }
        else
        {
            m_clothingRecipes = femaleData.m_clothes;
            m_shoesRecipes = femaleData.m_shoes;
            m_hairRecipes = maleData.m_hair;
            m_headRecipes = maleData.m_head;
            m_femaleMakeupRecipes = femaleData.m_makeup;
            m_maleMakeupRecipes = maleData.m_makeup;
            m_amuletRecipes = femaleData.m_amulets;
            m_accessoryRecipes = femaleData.m_accessories;
        }

		// If the saved female shoes are an Any-dance pair, the default character's shoes are kept
		// as the pair to put back when the player picks an outfit without matching shoes.
		var shoesId = m_playerProfile.FemaleCharacter.shoesId;
		ShoesRecipe shoesRecipe;
		m_shoesRecipes.TryGetShoe(shoesId, out shoesRecipe);
		if(shoesRecipe != null && shoesRecipe.m_dance == DanceScript.DanceType.Any)
		{
			m_shoesMatchingOutfit = m_playerProfile.GetDefaultCharacterData().shoesId;
		}
    }

    /// <summary>
    /// As a coroutine, Start yields until the Awake sync coroutine ends, so the badges are first
    /// computed after the sync.
    /// </summary>
    private IEnumerator Start()
    {
        yield return m_purchasableItemDataSyncing;
        
        UpdateHighlightedItems();
    }

    /// <summary>
    /// Opening entry point. The wardrobe always starts on the clothing tab.
    /// </summary>
    public void Initialise()
    {
        ShowClothing();
    }

    /// <summary>
    /// Returns each thumbnail's texture before destroying its object. Unity's Destroy takes effect
    /// at the end of the frame, but both lists are emptied at once, so new items never mix with old
    /// ones.
    /// </summary>
    private void ClearItems()
    {
        foreach (var itemScript in m_itemScripts)
        {
            itemScript.ReturnTexture();
            Destroy(itemScript.gameObject);
        }
        m_itemScripts.Clear();


        foreach (var clone in m_clones)
        {
            Destroy(clone);
        }
        m_clones.Clear();
    }

    /// <summary>
    /// Switches to one part's tab. It picks and shows one rig, clears the old list, resets the
    /// thumbnail generator, rotation, filter buttons and panels, then calls Populate. copyValues
    /// true lets the thumbnail generator use the current rig's customisation, and false passes
    /// null.
    /// </summary>
    private void SetupScreenAndPopulate<T>(CharacterCustomisation.Part part, IEnumerator<KeyValuePair<string, T>> recipes, IComparer<WardrobeSorter.RecipeKeyVal<T>> comparer,
                                           bool copyValues, int filterIndex = 0, bool maleChoice = false)
    {
		bool isMaleAnimator;

        // With a male partner, every part uses the female rig. Otherwise clothing, shoes, amulets
        // and accessories use the female rig, makeup follows maleChoice, and all other parts use
        // the male rig. For example, ShowMaleMakeup passes maleChoice true, so it shows the male
        // rig unless the partner is male.
        if (ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer))
        {
            isMaleAnimator = false;
        }
        else
        {
            switch (part) 
            {
                case CharacterCustomisation.Part.Clothing:
                case CharacterCustomisation.Part.Shoes:
                case CharacterCustomisation.Part.Amulet:
                case CharacterCustomisation.Part.Accessory:
                    isMaleAnimator = false;
                    break;

                case CharacterCustomisation.Part.Makeup:
                    isMaleAnimator = maleChoice;
                    break;


                default:
                    isMaleAnimator = true;
                    break;
            }
        }

        // disable the gameobject so that it doesn't show idle shoes animation when swopping the character
        if (isMaleAnimator)
        {
            m_femaleCharAnimator.gameObject.SetActive(false);
            m_maleCharAnimator.gameObject.SetActive(true);
            m_currentCharAnimator = m_maleCharAnimator;
            m_currentCharCustomisation = m_maleCharCustomisation;
        }
        else
        {
            m_femaleCharAnimator.gameObject.SetActive(true);
            m_maleCharAnimator.gameObject.SetActive(false);
            m_currentCharAnimator = m_femaleCharAnimator;
            m_currentCharCustomisation = m_femaleCharCustomisation;
        }
        
        ClearItems();
        
        // Drops the thumbnail requests still pending from the previous tab before the new items
        // queue their own.
        m_thumbnailGenerator.AbortCurrentRequests();
        m_thumbnailGenerator.SetCustom(copyValues ? m_currentCharCustomisation : null);

        if (m_characterRotation != null)
        {
            m_characterRotation.ResetRotation();
        }

        // Re-enables every filter button and hides every panel. Only the chosen part's panel is
        // shown again below, with its selected filter button greyed out.
        foreach(var setup in m_wardrobeSetups.Values) 
        {
            for (int i = 0; i < setup.m_activationButton.Length; i++) 
            {
                if (setup.m_activationButton[i] != null) {
                    setup.m_activationButton[i].interactable = true;
                }
            }
            
		    setup.m_overallPanel.SetActive(false);
        }

        var setups = m_wardrobeSetups[part];
        // Scrolls the new list back to its start.
        setups.m_scrollRect.normalizedPosition = Vector2.zero;

		var panelAActive = true;
		var panelBActive = true;

		if(panelAActive) 
		{
            // filterIndex must be a valid index into the part's m_activationButton array.
            // ShowMaleMakeup passes 1, so the Makeup setup needs at least two entries.
            if (setups.m_activationButton[filterIndex] != null) {
                setups.m_activationButton[filterIndex].interactable = false;
            }
        }

		if(panelBActive) 
		{
			// turn on our panel - scrollrect etc
			setups.m_overallPanel.SetActive(true);

			// populate AFTER these - because populate is calling thumbnail generator coroutines so it better be ON!
			Populate(part, recipes, comparer);
		}
    }

    /// <summary>
    /// Asks WardrobeItemAvailablity whether the item may be listed, passing the FTUE checker's
    /// active state, the profile and the inventory.
    /// </summary>
    private bool WardrobeSorterItemShowCheck(string key, CharacterCustomisation.Part part, CustomDataBase item)
    {
        return WardrobeItemAvailablity.ShowableToPlayer(key, part, item, m_ftueChecker.activeSelf, m_playerProfile, m_playerInventory);
    }

    /// <summary>
    /// Takes new snapshots of the profile characters, gathers the recipes that pass the
    /// availability check, sorts them and creates one thumbnail per recipe. Values that are not
    /// CustomDataBase are skipped.
    /// </summary>
    private void Populate<T>(CharacterCustomisation.Part part, IEnumerator<KeyValuePair<string, T>> recipes, IComparer<WardrobeSorter.RecipeKeyVal<T>> comparer)
    {
        // remember character data to undo custom preview char customisations by part if this wardrobe is closed
        m_originalFemaleCharacterData = m_playerProfile.FemaleCharacter;
        m_originalMaleCharacterData = m_playerProfile.MaleCharacter;

        var unsortedList = new List<WardrobeSorter.RecipeKeyVal<T>>();

        // i counts accepted items only, so m_dictionaryIndex is the position among shown items
        // before sorting. If entries A, B and C arrive and B is filtered out, A gets 0 and C gets
        // 1.
        int i = 0;
        while (recipes.MoveNext())
        {
            var pair = recipes.Current;
            var item = pair.Value as CustomDataBase;
            if (item == null) {
                continue;
            }

            if (!WardrobeSorterItemShowCheck(pair.Key, part, item)) {
                continue;
            }

            var kv = new WardrobeSorter.RecipeKeyVal<T>();
            kv.m_dictionaryIndex = i;
            kv.m_key = pair.Key;
            kv.m_value = pair.Value;
            unsortedList.Add(kv);
            i++;
        }

        // With a null comparer, items keep the enumerator's order.
        if (comparer != null)
        {
            unsortedList.Sort(comparer);
        }

        if (m_characterCustomisationLogging)
        {
            Debug.LogFormat("[wardrobe]: Populate type={0}", part.ToString());
        }

        // Position after sorting. It is used for the object name suffix and as the item's internal
        // id for metrics.
        var orderedListing = -1;
        foreach (var kv in unsortedList)
        {
            orderedListing++;
            var value = kv.m_value as CustomDataBase;
            var itemId = kv.m_key;

            var m_wardrobeSetup = m_wardrobeSetups[part];

            var obj = Instantiate(m_wardrobeSetup.m_itemPrefab);
            obj.transform.SetParent(m_wardrobeSetup.m_scrollRect.transform, false);
            obj.name = m_wardrobeSetup.m_itemPrefab.name + "_" + orderedListing;

            var itemScript = obj.GetComponent<ThumbnailItem>();
            // Prefab instances without a ThumbnailItem are kept only so that ClearItems can
            // destroy them. They get no listeners or pricing.
            if (itemScript == null)
            {
                obj.SetActive(true);
                m_clones.Add(obj);
                continue;
            }

            // Clothing and accessory thumbnails start inactive with delayed thumbnails.
            // FilterItems or FilterAccessories later activate the matching ones and clear the
            // delay, while other parts show at once.
            var delay = true;
            if (part == CharacterCustomisation.Part.Clothing || part == CharacterCustomisation.Part.Accessory)
            {
                obj.SetActive(false);
            }
            else
            {
                obj.SetActive(true);
                delay = false;
            }

            itemScript.SetDelayThumbnail(delay);

            itemScript.SetButtonInteractable(true);
            itemScript.SetThumbnailGenerator(m_thumbnailGenerator);
            itemScript.m_part = part;
            itemScript.m_itemId = itemId;
            itemScript.m_pngString = value.m_thumbnail;

            // supply internalIndex for metrics
            itemScript.m_internalId = orderedListing;

            // Uses the current rig's live data, or the female snapshot if no rig is set.
            // PopulateItem's return value only feeds the log below.
            var charData = m_currentCharCustomisation != null ? m_currentCharCustomisation.m_currentCharacterInfo : m_originalFemaleCharacterData;
            var equipped = m_wardrobePurchases.PopulateItem(itemScript, ref charData, itemId, value);

            // universal anim set
            if (m_currentCharAnimator != null)
            {
                // Reads the current rig's state once per item. The Accessory case below uses it.
                m_currentState = m_currentCharAnimator.GetCurrentAnimatorStateInfo(0);
            }

            // Clothing, shoes, hair and head clear the accessory-pose bool on both rigs. Hair
            // colour, eyes, skin, makeup and amulet leave it as it is. Accessories set it on the
            // current rig, and when that rig is idle they also crossfade both rigs to
            // WardrobeAccessory. All of this repeats for every listed item.
            switch(part) 
            {
                case CharacterCustomisation.Part.Clothing:
					if(m_femaleCharAnimator != null) {
						m_femaleCharAnimator.SetBool(m_wardrobeAccessory, false);
					}

					if(m_maleCharAnimator != null) {
						m_maleCharAnimator.SetBool(m_wardrobeAccessory, false);
					}
					break;
					
                case CharacterCustomisation.Part.Shoes:
					if(m_femaleCharAnimator != null) {
						m_femaleCharAnimator.SetBool(m_wardrobeAccessory, false);
					}

					if(m_maleCharAnimator != null) {
						m_maleCharAnimator.SetBool(m_wardrobeAccessory, false);
					}
					break;

                case CharacterCustomisation.Part.Hair:
					if(m_femaleCharAnimator != null) {
						m_femaleCharAnimator.SetBool(m_wardrobeAccessory, false);
					}

					if(m_maleCharAnimator != null) {
						m_maleCharAnimator.SetBool(m_wardrobeAccessory, false);
					}
					break;

                case CharacterCustomisation.Part.HairClr:
                    break;

                case CharacterCustomisation.Part.Head:
					if(m_femaleCharAnimator != null) {
						m_femaleCharAnimator.SetBool(m_wardrobeAccessory, false);
					}

					if(m_maleCharAnimator != null) {
						m_maleCharAnimator.SetBool(m_wardrobeAccessory, false);
					}
					break;

                case CharacterCustomisation.Part.Eyes:
                case CharacterCustomisation.Part.EyeClr:
                    break;

                case CharacterCustomisation.Part.SkinClr:
                    break;

                case CharacterCustomisation.Part.Makeup:
                    break;

                case CharacterCustomisation.Part.Amulet:
                    break;

                case CharacterCustomisation.Part.Accessory:
                    if (m_currentState.tagHash == m_idleHash && !m_currentCharAnimator.IsInTransition(0)) 
                    {
                        PlayWardrobeAnim("WardrobeAccessory", 0.1f);
                        if (m_currentCharAnimator != null) {
	                        m_currentCharAnimator.SetBool(m_wardrobeAccessory, true);
                        }
                    }
                    else
                    {
                        if (m_currentCharAnimator != null) {
                            m_currentCharAnimator.SetBool(m_wardrobeAccessory, true);
                        }
                    }
                    break;
            }

            if (m_characterCustomisationLogging) {
                Debug.LogFormat("[wardrobe]: itemId='{0}', idx='{1}', isEquiped={2}", itemId, orderedListing, equipped.ToString());
            }

            // itemScript and itemId are declared inside the loop, so each closure captures its own
            // item. The second listener advances the tutorial substate when the FTUE checker is
            // active.
            itemScript.AddButtonListener(delegate { ButtonClicked(itemScript, part, itemId); });
            itemScript.AddButtonListener(delegate
            {
                // wardrobe button click tutorial transition
                m_ftueChecker.GetComponent<IncrementIfActive>().IncreaseSubstateIfActive();
            });

            m_wardrobePurchases.PopulatePricing(itemScript, itemId);

            // Exclusive items the player owns none of are marked exclusive. ButtonClicked then
            // refuses to equip them and raises an exclusive event instead.
            if(value != null && value.m_rarity == ItemRarity.Exclusive && !m_playerInventory.HasAnyOf(itemId)) {
                itemScript.SetExclusive(true);
            }

            m_itemScripts.Add(itemScript);
        }
    }

    /// <summary>
    /// Decides whether a click may equip the item. The checks are: a clothing item not yet obtained
    /// (unless wearing is allowed), an exclusive item, or shoes while outfit shoes are matched. On
    /// success it updates the equipped markers, swaps the part, refreshes badges, remembers the
    /// item for the showcase and handles outfit-matched shoes. On refusal it makes the button
    /// interactable again.
    /// </summary>
    private void ButtonClicked(ThumbnailItem itemScript, CharacterCustomisation.Part part, string itemId)
    {
        var accessoryPlacement = itemScript.m_accessoryPlacement;

        if (m_characterCustomisationLogging) {
            Debug.LogFormat("[wardrobe]: ButtonClicked part='{0}', itemId={1}", part.ToString(), itemId);
        }

        var success = true;
        if (part == CharacterCustomisation.Part.Clothing && !m_wearUnobtainedDresses)
        {
            var quantity = m_wardrobePurchases.GetPurchasedQuantity(itemId);
            if(quantity <= 0) {
                success = false;

                if (m_unobtainedDressChosen != null) {
                    m_unobtainedDressChosen.Invoke();
                }
            }
        }
        
        // The exclusive check comes first, so an exclusive shoe raises only the exclusive event,
        // not m_shoesChosenWhileMatched. The next exclusive in line raises its own event.
        if (itemScript.IsExclusiveActive()) {
            if(itemScript.m_itemId.Equals(Exclusives.Instance.GetNextExclusiveItemId())) {
                if (m_nextExclusiveItemChosen != null) {
                    m_nextExclusiveItemChosen.Invoke();
                }
            } else if (m_exclusiveItemChosen != null) {
                m_exclusiveItemChosen.Invoke();
            }

            success = false;
        } else if (part == CharacterCustomisation.Part.Shoes && !string.IsNullOrEmpty(m_shoesMatchingOutfit)) {
			if(m_shoesChosenWhileMatched != null) {
				m_shoesChosenWhileMatched.Invoke();
			}
			success = false;
		}

        if (success)
        {
            // do any button changes
            foreach (var otherItemScript in m_itemScripts)
            {
                var equiped = false;
                if (otherItemScript.m_part == CharacterCustomisation.Part.Accessory && m_currentCharCustomisation != null)
                {
                    equiped = m_currentCharCustomisation.m_currentCharacterInfo.accessoryIds.Contains(otherItemScript.m_itemId) && otherItemScript.m_accessoryPlacement != accessoryPlacement;
                }
                otherItemScript.SetEquipped(equiped);
                otherItemScript.SetBuyTitleActive(equiped);
            }

            itemScript.SetEquipped(true);
            itemScript.SetBuyTitleActive(true);

            // swap character customisation
            if (m_currentCharCustomisation != null) {
                m_currentCharCustomisation.SwapPartAndComplete(part, itemId);
            }

			//	This is a single solution that seems to work towards unhighlighting purchased items
			WardrobePurchases.DontHighlightItem(itemId, false);
			// Recomputes every badge flag right away, so the tab badges reflect the change made by
			// the line above.
			UpdateHighlightedItems();

            itemScript.SetNewItemImageActive(false);

            // Picked up by OnPartSwapped when a rig reports a completed swap.
            swappedInItem = itemScript;

			// shoes are at the same time selected if outfit has matching shoes
			if(part == CharacterCustomisation.Part.Clothing)
			{
				// Four cases. If shoes were matched and the new outfit has none, the saved shoes
				// go back on and the saved id is cleared. If none were matched and the new outfit
				// has shoes, the current shoes are saved. If both hold, the saved id is kept and
				// the new matching pair goes on. If neither holds, the shoes are left alone. Only
				// an Any-dance clothing recipe looks up matching shoes.
				string selectedShoesItemId = null; // the shoes we will be swapped in

				ClothingRecipe recipe = null;
				if(m_clothingRecipes.TryGetItem(itemId, out recipe))
				{
					if(recipe.m_dance == DanceScript.DanceType.Any)
					{
                        var shoesId = m_femaleCharCustomisation.GetItemIdForDance<ShoesRecipe>(m_shoesRecipes.GetEnumerator(), recipe, recipe.m_dance, recipe.m_sku);
                        selectedShoesItemId = shoesId;
					}
				}

				if(!string.IsNullOrEmpty(m_shoesMatchingOutfit) && string.IsNullOrEmpty(selectedShoesItemId))
				{
					// swap back first selected shoes because the matching outfit is not matching anymore
					selectedShoesItemId = m_shoesMatchingOutfit;
					m_shoesMatchingOutfit = null;
				}
				else if(string.IsNullOrEmpty(m_shoesMatchingOutfit) && !string.IsNullOrEmpty(selectedShoesItemId))
				{
					// save current shoes id
					m_shoesMatchingOutfit = m_femaleCharCustomisation.m_currentCharacterInfo.shoesId;
				}

				if(!string.IsNullOrEmpty(selectedShoesItemId))
				{
					// swap matching outfit shoes
					m_femaleCharCustomisation.SwapPartAndComplete(CharacterCustomisation.Part.Shoes, selectedShoesItemId);
				}
			}
        }
        else
        {
            // A refused click leaves the rig unchanged, and the button is made interactable again
            // so the player can click it later.
            var button = itemScript.GetComponent<Button>();
            if (button != null) {
                button.interactable = true;
            }
        }
    }

	/// <summary>
	/// Filters clothing to the dance of the current core loop's objective list.
	/// </summary>
	public void FilterUsingThisWeeksDance()
	{
		var danceType = m_match3Objectives.m_objectiveLists[Singleton<GameManager>.Instance.CoreLoopType].m_danceType;
		FilterItems((int)danceType);
	}

	/// <summary>
	/// Takes an int so UI events can call it. A value that is a defined DanceType shows only
	/// clothing whose recipe has that dance, and any other value shows every item. Ids not found
	/// among the clothing recipes are hidden. Hidden items give back their texture and show the
	/// default image.
	/// </summary>
	public void FilterItems(int danceType)
	{
        if (Enum.IsDefined(typeof(DanceScript.DanceType), danceType))
        {
            var dance = (DanceScript.DanceType)danceType;
            if(m_enableBasedOnDance != null) {
                m_enableBasedOnDance.SetDance(dance);
            }

            if(m_crossWardrobeFansBoostText != null) {
                // The multiplier is a percentage, so 125 shows "+25%" and 100 shows "+0%".
                var fanMultiplier = Singleton<DressLevelManager>.Instance.GetWardrobeFanMultiplier(m_playerInventory, dance, m_clothingRecipes);
                var boostPercent = fanMultiplier - 100;
                m_crossWardrobeFansBoostText.text = "+" + boostPercent + "%";
            }

            if(m_crossWardrobeFansBooster != null) {
                m_crossWardrobeFansBooster.gameObject.SetActive(true);
            }

            foreach (var itemScript in m_itemScripts)
            {
                var filtered = false;
				ClothingRecipe recipe = null;
				if(m_clothingRecipes.TryGetItem(itemScript.m_itemId, out recipe))
				{
                    if(recipe.m_dance == dance) {
                        filtered = true;
                    }
                }

                if (filtered)
                {
                    itemScript.gameObject.SetActive(true);
                    itemScript.SetDelayThumbnail(false);
                }
                else
                {
                    itemScript.gameObject.SetActive(false);
                    itemScript.ReturnTexture();
                    itemScript.EnableDefaultImage(true);
                }
            }
        }
        else
        {
            // all
            EnableAllItems();

            if (m_crossWardrobeFansBooster != null) {
                m_crossWardrobeFansBooster.gameObject.SetActive(false);
            }
        }

        var setups = m_wardrobeSetups[CharacterCustomisation.Part.Clothing];
        setups.m_scrollRect.normalizedPosition = Vector2.zero;

        // Reset the scroller so that it snaps back to the edge if it has been scrolled out of bounds
        setups.m_scrollRect.velocity = new Vector2(100f, 0);
    }

    /// <summary>
    /// Rebuilds the list when it doesn't hold accessories or the placement has changed, remembering
    /// the placement. ShowAccessories calls back into this method, and on that inner call the
    /// stored placement matches, so the nesting stops after one rebuild. An empty list skips the
    /// rebuild. Afterwards a defined AccessoryPlacement keeps only items at that placement that the
    /// current rig doesn't exclude, and any other value shows all.
    /// </summary>
    public void FilterAccessories(int accessoryPlacement)
    {
        if (m_itemScripts.Count > 0)
        {
            if (m_itemScripts[0].m_part != CharacterCustomisation.Part.Accessory || m_previousAccessoryPlacement != accessoryPlacement)
            {
                m_previousAccessoryPlacement = accessoryPlacement;
                ShowAccessories(accessoryPlacement);
            }
        }
        if (Enum.IsDefined(typeof(AccessoryPlacement), accessoryPlacement))
        {
            var placement = (AccessoryPlacement)accessoryPlacement;

            foreach (var itemScript in m_itemScripts)
            {
                var filtered = false;
                AccessoryRecipe accessoryRecipe = null;
                if (m_accessoryRecipes.TryGetAccessory(itemScript.m_itemId, out accessoryRecipe))
                {
                    if (accessoryRecipe.m_placement == placement && m_currentCharCustomisation != null && !m_currentCharCustomisation.IsAccessoryExcluded(itemScript.m_itemId)) {
                        filtered = true;
                    }
                }

                if (filtered)
                {
                    itemScript.gameObject.SetActive(true);
                    itemScript.SetDelayThumbnail(false);
                }
                else
                {
                    itemScript.gameObject.SetActive(false);
                    itemScript.ReturnTexture();
                    itemScript.EnableDefaultImage(true);
                }
            }
        }
        else
        {
            EnableAllItems();
        }

        var setups = m_wardrobeSetups[CharacterCustomisation.Part.Accessory];
        setups.m_scrollRect.normalizedPosition = Vector2.zero;

        // Reset the scroller so that it snaps back to the edge if it has been scrolled out of bounds
        setups.m_scrollRect.velocity = new Vector2(100f, 0);
    }

    /// <summary>
    /// Shows every listed item and clears its thumbnail delay. It is used when a filter value isn't
    /// a defined enum member.
    /// </summary>
    private void EnableAllItems()
    {
        foreach (var itemScript in m_itemScripts)
        {
            itemScript.gameObject.SetActive(true);
            itemScript.SetDelayThumbnail(false);
        }
    }

	/// <summary>
	/// Hides every listed item, whatever part is shown.
	/// </summary>
	public void HideClothing()
	{
		foreach (var itemScript in m_itemScripts)
		{
			itemScript.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// Each Show method first prepares its sorter with the inventory, the part's sort keys and the
    /// purchasable data, because Populate sorts with that sorter. Clothing, shoes and amulets pass
    /// copyValues false, and the face-related parts and accessories pass true.
    /// </summary>
    public void ShowClothing()
    {
        m_clothingSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.Clothing].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.Clothing, m_clothingRecipes.GetEnumerator(), m_clothingSorter, false);
    }

    public void ShowShoes()
    {
        m_shoesSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.Shoes].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.Shoes, m_shoesRecipes.GetEnumerator(), m_shoesSorter, false);
    }

    public void ShowHairStyles()
    {
        m_hairSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.Hair].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.Hair, m_hairRecipes.GetEnumerator(), m_hairSorter, true);
    }

    public void ShowHairColours()
    {
        m_hairClrSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.HairClr].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.HairClr, m_hairRecipes.GetColourEnumerator(), m_hairClrSorter, true);
    }

    public void ShowMakeup()
    {
        m_makeupSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.Makeup].m_sortBy, m_purchasableItemData);
        // Female and male makeup share the Makeup setup and sorter. Female uses filter button 0
        // with maleChoice false, and male uses button 1 with maleChoice true.
        SetupScreenAndPopulate(CharacterCustomisation.Part.Makeup, m_femaleMakeupRecipes.GetEnumerator(), m_makeupSorter, true, 0, false);
    }

    public void ShowMaleMakeup()
    {
        m_makeupSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.Makeup].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.Makeup, m_maleMakeupRecipes.GetEnumerator(), m_makeupSorter, true, 1, true);
    }

    public void ShowHeadShapes()
    {
        m_headSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.Head].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.Head, m_headRecipes.GetEnumerator(), m_headSorter, true);
    }

    public void ShowSkinColours()
    {
        m_skinClrSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.SkinClr].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.SkinClr, m_headRecipes.GetSkinEnumerator(), m_skinClrSorter, true);
    }

    public void ShowEyeColours()
    {
        m_eyeClrSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.EyeClr].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.EyeClr, m_headRecipes.GetEyeEnumerator(), m_eyeClrSorter , true);
    }

    public void ShowAmulets()
    {
        m_amuletSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.Amulet].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.Amulet, m_amuletRecipes.GetEnumerator(), m_amuletSorter, false);
    }

    /// <summary>
    /// filterIndex is used both as the filter button index and as the AccessoryPlacement value
    /// passed to FilterAccessories.
    /// </summary>
    public void ShowAccessories(int filterIndex)
    {
        m_AccessoriesSorter.Prepare(m_playerInventory, m_wardrobeSetups[CharacterCustomisation.Part.Accessory].m_sortBy, m_purchasableItemData);
        SetupScreenAndPopulate(CharacterCustomisation.Part.Accessory, m_accessoryRecipes.GetEnumerator(), m_AccessoriesSorter, true, filterIndex);
        FilterAccessories(filterIndex);
    }

    /// <summary>
    /// Leaves through the first WardrobeQuitScript among this object's children, and does nothing
    /// if there is none.
    /// </summary>
    private void CloseWardrobeAndLeave()
    {
		var ws = gameObject.GetComponentInChildren<WardrobeQuitScript>();
		if(ws) ws.SaveAndQuit();
    }

    /// <summary>
    /// For each tried-on item, every field on both rigs that holds it goes back to the snapshot
    /// value, or to the default when the snapshot already held it. Only the female rig has its
    /// shoes checked. It then notifies the pro dancer populator and leaves if the dialog came from
    /// CloseWardrobe.
    /// </summary>
    public void OnRemovePreviewItems()
    {
        var femaleDefaultData = m_playerProfile.GetDefaultCharacterData();
        var maleDefaultData = m_playerProfile.GetDefaultPartnerCharacterData();

        foreach (var tryOn in m_wardrobePurchases.TryingOn)
        {
            var itemId = tryOn.itemId;

            CheckAccessories(ref m_femaleCharCustomisation.m_currentCharacterInfo, itemId, ref m_originalFemaleCharacterData, ref femaleDefaultData);

            CheckPreviewItem(ref m_femaleCharCustomisation.m_currentCharacterInfo.shoesId, itemId, m_originalFemaleCharacterData.shoesId, femaleDefaultData.shoesId);

            CheckPreviewItem(ref m_femaleCharCustomisation.m_currentCharacterInfo.amuletId, itemId, m_originalFemaleCharacterData.amuletId, femaleDefaultData.amuletId);
            CheckPreviewItem(ref m_femaleCharCustomisation.m_currentCharacterInfo.hairClrId, itemId, m_originalFemaleCharacterData.hairClrId, femaleDefaultData.hairClrId);
            CheckPreviewItem(ref m_femaleCharCustomisation.m_currentCharacterInfo.makeupId, itemId, m_originalFemaleCharacterData.makeupId, femaleDefaultData.makeupId);
            CheckPreviewItem(ref m_femaleCharCustomisation.m_currentCharacterInfo.hairId, itemId, m_originalFemaleCharacterData.hairId, femaleDefaultData.hairId);
            CheckPreviewItem(ref m_femaleCharCustomisation.m_currentCharacterInfo.eyesClrId, itemId, m_originalFemaleCharacterData.eyesClrId, femaleDefaultData.eyesClrId);

            CheckAccessories(ref m_maleCharCustomisation.m_currentCharacterInfo, itemId, ref m_originalMaleCharacterData, ref maleDefaultData);

            CheckPreviewItem(ref m_maleCharCustomisation.m_currentCharacterInfo.amuletId, itemId, m_originalMaleCharacterData.amuletId, maleDefaultData.amuletId);
            CheckPreviewItem(ref m_maleCharCustomisation.m_currentCharacterInfo.hairId, itemId, m_originalMaleCharacterData.hairId, maleDefaultData.hairId);
            CheckPreviewItem(ref m_maleCharCustomisation.m_currentCharacterInfo.hairClrId, itemId, m_originalMaleCharacterData.hairClrId, maleDefaultData.hairClrId);
            CheckPreviewItem(ref m_maleCharCustomisation.m_currentCharacterInfo.eyesClrId, itemId, m_originalMaleCharacterData.eyesClrId, maleDefaultData.eyesClrId);
            CheckPreviewItem(ref m_maleCharCustomisation.m_currentCharacterInfo.makeupId, itemId, m_originalMaleCharacterData.makeupId, maleDefaultData.makeupId);
        }

        m_wardrobeProDancerPopulator.OnRemovePreviewItems();

        if (m_closeWardrobeAfterPurchase)
        {
            CloseWardrobeAndLeave();
        }
    }

    /// <summary>
    /// Changes the field only when it is non-empty and equals itemId. If the snapshot also held
    /// that item, the field gets the default; otherwise it gets the snapshot value. For example,
    /// with original hair "h1" and trying "h2", the field becomes "h1".
    /// </summary>
    public void CheckPreviewItem(ref string toResetOnMatch, string itemId, string original, string defaultItemId)
    {
        if (!string.IsNullOrEmpty(toResetOnMatch) && toResetOnMatch == itemId)
        {
            if (original == itemId)
            {
                toResetOnMatch = defaultItemId;
            }
            else
            {
                toResetOnMatch = original;
            }
        }
    }

    /// <summary>
    /// Same rule as CheckPreviewItem for accessories, except that the whole accessory set is copied
    /// from the default or the snapshot, not a single id.
    /// </summary>
    public void CheckAccessories(ref CharacterData toResetOnMatch, string itemId, ref CharacterData originalData, ref CharacterData defaultData)
    {
        if (toResetOnMatch.accessoryIds != null && toResetOnMatch.accessoryIds.Contains(itemId))
        {
            if (originalData.accessoryIds != null && originalData.accessoryIds.Contains(itemId))
            {
                toResetOnMatch.CopyAccessoryValues(defaultData);
            }
            else
            {
                toResetOnMatch.CopyAccessoryValues(originalData);
            }
        }
    }

    /// <summary>
    /// Does nothing while any character is still streaming. Otherwise it recomputes the try-on cost
    /// and, if anything unowned is worn, opens the confirm dialog set to leave afterwards. With
    /// nothing to buy it leaves at once.
    /// </summary>
    public void CloseWardrobe()
    {
        // ignore if characters are still streaming
        if (CharacterCustomisation.ActiveStreamingCharacters > 0) {
            return;
        }

        m_wardrobePurchases.UpdateTryingOnCost(ref m_femaleCharCustomisation.m_currentCharacterInfo, ref m_maleCharCustomisation.m_currentCharacterInfo, true);

        if (m_wardrobePurchases.TryingOn.Count > 0)
        {
            KeepConfirmDialog(m_wardrobePurchases.TryingOnWouldCost, true);
        }
        else
        {
            CloseWardrobeAndLeave();
        }
    }

    /// <summary>
    /// Like CloseWardrobe but stays in the wardrobe after buying. With nothing to buy, it runs the
    /// success events right away when they are given.
    /// </summary>
    public void SelfiePurchase(EventsCollection eventsOnSuccess)
    {
        m_wardrobePurchases.UpdateTryingOnCost(ref m_femaleCharCustomisation.m_currentCharacterInfo, ref m_maleCharCustomisation.m_currentCharacterInfo, true);

        if (m_wardrobePurchases.TryingOn.Count > 0)
        {
            KeepConfirmDialog(m_wardrobePurchases.TryingOnWouldCost, false);
        }
        else if (eventsOnSuccess != null)
        {
            eventsOnSuccess.TriggerEventsCollection();
        }
    }

    private void KeepConfirmDialog(int cost, bool closeWardrobeAfterPurchase)
    {
        // Read later by OnAllPurchasedOK and OnRemovePreviewItems to decide whether to leave the
        // wardrobe.
        m_closeWardrobeAfterPurchase = closeWardrobeAfterPurchase;

        m_wardrobePurchases.KeepConfirmDialog(cost, closeWardrobeAfterPurchase);
    }

    /// <summary>
    /// Rebuilds every badge flag from the recipe sources and then applies them. Head accessories
    /// count only Head placement, earrings only LeftEar, and bracelets only RightWrist. If
    /// m_wardrobePurchases is null all flags stay false, but EnableAll still runs and switches the
    /// badges off.
    /// </summary>
    private void UpdateHighlightedItems()
    {
        m_newItemHighlights.ResetAll();

        if (m_wardrobePurchases != null)
        {
            m_newItemHighlights.m_shoes = ShouldHighlight(m_shoesRecipes.GetEnumerator(), CharacterCustomisation.Part.Shoes);
            m_newItemHighlights.m_hairStyles = ShouldHighlight(m_hairRecipes.GetEnumerator(), CharacterCustomisation.Part.Hair);
            m_newItemHighlights.m_hairColours = ShouldHighlight(m_hairRecipes.GetColourEnumerator(), CharacterCustomisation.Part.HairClr);
            m_newItemHighlights.m_headAccessories = ShouldHighlightAccessories(m_accessoryRecipes.GetEnumerator(), AccessoryPlacement.Head);
            m_newItemHighlights.m_faceShapes = ShouldHighlight(m_headRecipes.GetEnumerator(), CharacterCustomisation.Part.Head);
            m_newItemHighlights.m_skinColours = ShouldHighlight(m_headRecipes.GetSkinEnumerator(), CharacterCustomisation.Part.SkinClr);
            m_newItemHighlights.m_eyeColours = ShouldHighlight(m_headRecipes.GetEyeEnumerator(), CharacterCustomisation.Part.EyeClr);
            m_newItemHighlights.m_makeup = ShouldHighlight(m_femaleMakeupRecipes.GetEnumerator(), CharacterCustomisation.Part.Makeup);
            m_newItemHighlights.m_maleMakeup = ShouldHighlight(m_maleMakeupRecipes.GetEnumerator(), CharacterCustomisation.Part.Makeup);
            m_newItemHighlights.m_earrings = ShouldHighlightAccessories(m_accessoryRecipes.GetEnumerator(), AccessoryPlacement.LeftEar);
            m_newItemHighlights.m_bracelets = ShouldHighlightAccessories(m_accessoryRecipes.GetEnumerator(), AccessoryPlacement.RightWrist);
            m_newItemHighlights.m_amulets = ShouldHighlight(m_amuletRecipes.GetEnumerator(), CharacterCustomisation.Part.Amulet);

            UpdateHighlightedDresses();
        }

        var isMale = ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer);
        m_newItemHighlights.EnableAll(isMale);
    }

    /// <summary>
    /// Sets the flag for a highlighted dress's dance. Dances outside these six cases, Any included,
    /// set no flag.
    /// </summary>
    private void UpdateHighlightedDresses()
    {
        var part = CharacterCustomisation.Part.Clothing;
        var iter = m_clothingRecipes.GetEnumerator();
        while (iter.MoveNext())
        {
            var kvp = iter.Current;
            var recipe = kvp.Value;
            if (ShouldHighlight(recipe as CustomDataBase, kvp.Key, part))
            {
                switch (recipe.m_dance)
                {
                    case DanceScript.DanceType.Quickstep:
                        m_newItemHighlights.m_quickstep = true;
                        break;
                    case DanceScript.DanceType.ArgentineTango:
                        m_newItemHighlights.m_tango = true;
                        break;
                    case DanceScript.DanceType.Jive:
                        m_newItemHighlights.m_jive = true;
                        break;
                    case DanceScript.DanceType.Charleston:
                        m_newItemHighlights.m_charleston = true;
                        break;
                    case DanceScript.DanceType.Salsa:
                        m_newItemHighlights.m_salsa = true;
                        break;
                    case DanceScript.DanceType.Waltz:
                        m_newItemHighlights.m_waltz = true;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Outside FTUE it stops at the first highlighted item. During FTUE it checks every item, so
    /// the per-item check, which can mark items not to highlight, runs for each of them.
    /// </summary>
    private bool ShouldHighlight<T>(IEnumerator<KeyValuePair<string, T>> recipes, CharacterCustomisation.Part part)
    {
        var ftue = FtueStoreState.IsInFTUE();
        var result = false;
        while (recipes.MoveNext())
        {
            var pair = recipes.Current;
            var item = pair.Value as CustomDataBase;
            if (ShouldHighlight(item, pair.Key, part))
            {
                result = true;
                if (!ftue) {
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Same scan as ShouldHighlight but only over accessory recipes at the given placement. Other
    /// values are skipped before the per-item check.
    /// </summary>
    private bool ShouldHighlightAccessories<T>(IEnumerator<KeyValuePair<string, T>> recipes, AccessoryPlacement placement)
    {
        var ftue = FtueStoreState.IsInFTUE();
        var result = false;
        while (recipes.MoveNext())
        {
            var pair = recipes.Current;
            var item = pair.Value as AccessoryRecipe;
            if (item == null || item.m_placement != placement) {
                continue;
            }
            
            if (ShouldHighlight(item, pair.Key, CharacterCustomisation.Part.Accessory))
            {
                result = true;
                if (!ftue) {
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// An item is highlighted only if it exists, may be listed, is flagged by WardrobePurchases,
    /// and (for clothing) is in the inventory. During FTUE, items not on the highlight include list
    /// are marked not to highlight and then checked again.
    /// </summary>
    private bool ShouldHighlight(CustomDataBase customDataBase, string itemId, CharacterCustomisation.Part part)
    {
        if (customDataBase == null) {
            return false;
        }
        
        if (!WardrobeSorterItemShowCheck(itemId, part, customDataBase)) {
            return false;
        }

        // Whether the item should be highlighted but ignoring if the item 
        // has been purchased already
        if (!WardrobePurchases.ShouldHighlight(itemId, m_wardrobePurchases.HasItemBeenPurchased(itemId))) {
            return false;
        }

        if (part == CharacterCustomisation.Part.Clothing)
        {
            // Don't highlight anything for clothing that the player doesn't have in their inventory
            var hasAnyOfAsset = m_playerInventory.HasAnyOf(itemId);
            if (!hasAnyOfAsset) {
                return false;
            }
        }

        var ftue = FtueStoreState.IsInFTUE();
        if (ftue && !WardrobePurchases.IsItemIncludedForHighlight(itemId))
        {
            WardrobePurchases.DontHighlightItem(itemId, true);
            if (!WardrobePurchases.ShouldHighlight(itemId, m_wardrobePurchases.HasItemBeenPurchased(itemId))) {
                return false;
            }
        }

        return true;
    }
}
