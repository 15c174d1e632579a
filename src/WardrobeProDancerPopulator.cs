using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using FullInspector;
using UnityEngine.UI;

/// <summary>
/// Lists partner pros matching the partner's sex and shows their prices. It keeps the preview
/// dancers, and later the profile's partner, in step with the picked pro.
/// </summary>
public class WardrobeProDancerPopulator : BaseBehavior 
{
	[SerializeField] GameObject m_overallPanel;
	[SerializeField] GameObject m_itemPrefab;
	[SerializeField] ScrollRect m_scrollRect;
	[SerializeField] Animator m_maleAnim;
	[SerializeField] Animator m_femaleAnim;
	[SerializeField] CharacterCustomisation m_maleCharCustomisation;
	[SerializeField] CharacterCustomisation m_femaleCharCustomisation;
	[SerializeField] Text m_headerNameText;
	[SerializeField] ProDancerInfoCanvas m_infoCanvas;
	[SerializeField] ProDancerAbilityRender m_abilityRender;
    [SerializeField] CanvasGroup m_wholeCanvasGroup;
    [SerializeField] GameObject m_ftueButton;
    [SerializeField] GameObject m_actualButton;

    [SerializeField] WardrobePurchases m_wardrobePurchases;

    private static string m_ftuePrefName = "PROWARDROBE_FTUE";

    ProDancerCosts m_defaultCosts;

	[Inject]
	PlayerInventory m_playerInventory;

	[Inject]
	PlayerProfile m_playerProfile;

	[Inject]
	GalvodorApiGeneral m_galvodorApiGeneral;

	List<ThumbnailItem> m_itemScripts = new List<ThumbnailItem>();

	bool m_swappingPro=false;

	/// <summary>
	/// This is static so ProSorter can read it. SetupCosts refills it, so Start must run before
	/// Populate sorts or prices anything.
	/// </summary>
	static Dictionary<string,ProDancerCosts> m_proDancerCosts = new Dictionary<string, ProDancerCosts>();

	bool m_choosingProAsCouple=false;
	Quaternion m_originalCoupleRotation;

	string m_dressToMatch;
	bool m_refreshMaleOutfit = false;

    // When using the pro selection panel in the game, there is an 'original pro dancer'
    // i.e. your pro dancer as you walked into the game.
    // If you change to someone else, and then choose to buy, you have to pay the full cost.
    // If you choose the original pro again, but now for free, we have to make up some sort of
    // record, otherwise if you choose to swap to some other pro for free, you'd have a choice
    // of 2 free pro changes.
    // So we use the game difference between buy and select, to indicate you are pulling
    // back to the original pro to make the next swap free.
    bool m_originalValid=false;
	ProDancers.ProDancer m_originalPro;
	ProDancers.ProDancer m_currentPro;

	// _selfieRestore is necessary since we're freezing the game during a selfie,
	// but need to store these values when swapping anyway
	bool m_selfieRestoreMale;
	bool m_selfieRestoreFemale;

    float m_lerpTime;

    /// <summary>
    /// Owned pros come before unowned ones. Unowned pros sort by buy cost, then by name. Owned pros
    /// of type original or aliana come first, and the rest sort by name.
    /// </summary>
    public class ProSorter : IComparer<ProDancers.ProDancer>
    {
        PlayerInventory m_playerInventory;

         public ProSorter()
        {
        }

        /// <summary>
        /// Must be called before Sort, because Compare reads this inventory.
        /// </summary>
        public void Prepare(PlayerInventory playerInventory)
        {
            m_playerInventory = playerInventory;
        }

        public int Compare(ProDancers.ProDancer a, ProDancers.ProDancer b)
        {
            int countA = m_playerInventory.GetQuantityOf(a.m_inventoryId);
            int countB = m_playerInventory.GetQuantityOf(b.m_inventoryId);

            // Any pro missing from m_proDancerCosts makes these lookups throw
            // KeyNotFoundException.
            if (countA == 0 && countB == 0)
            {
                // Two locked, go by cost
                int costA = WardrobeProDancerPopulator.m_proDancerCosts[a.m_id].m_buyCost;
                int costB = WardrobeProDancerPopulator.m_proDancerCosts[b.m_id].m_buyCost;
                if ( costA != costB)
                    return costA - costB;
                else
                    return string.Compare(a.m_name, b.m_name);

            } else if( countA == 0 || countB == 0)
            {
                // If either owned, go with the owner
                return countB - countA;
            } else if (a.m_proType == ProDancers.ProDancerType.alonzo || a.m_proType == ProDancers.ProDancerType.aliana)
            {
                // Two owned, default then alpha
                if (b.m_proType == ProDancers.ProDancerType.alonzo || b.m_proType == ProDancers.ProDancerType.aliana)
                    return string.Compare(a.m_name, b.m_name);
                return -1;
            } else if( b.m_proType == ProDancers.ProDancerType.alonzo || b.m_proType == ProDancers.ProDancerType.aliana )
            {
                return 1;
            } else
            {
                return string.Compare(a.m_name, b.m_name);
            }
        }
    }

    ProSorter m_proSorter = new ProSorter();

    // Use this for initialization
    void Start () 
	{
		m_currentPro = m_playerProfile.PartnerProDancer;
		m_originalPro = m_playerProfile.PartnerProDancer;
		m_originalValid = true;

		m_infoCanvas.OnDancerSwapSuccess += OnSwapSuccess;
		m_infoCanvas.OnDancerSwapFail += OnSwapFail;
		m_infoCanvas.OnInstantSuccess += OnInstantSuccess;



		m_originalCoupleRotation = m_femaleAnim.gameObject.transform.parent.localRotation;

		SetupCosts();

        // A nonzero pref means Populate has already run once. During the tutorial the actual
        // button is always shown.
        bool showingActual = !(PlayerPrefs.GetInt(m_ftuePrefName, 0) == 0);
        if (FtueStoreState.IsInFTUE())
        {
            showingActual = true;
        }
        m_actualButton.SetActive(showingActual);
        m_ftueButton.SetActive(!showingActual);
    }

    public void Populate()
    {
        bool firstTime = !(PlayerPrefs.GetInt(m_ftuePrefName, 0) == 0);
        // The pref is set on the first Populate, so every later Start shows the actual button.
        if (!firstTime)
        {
            PlayerPrefs.SetInt(m_ftuePrefName, 1);
            PlayerPrefs.Save();
        }

        ClearItems();

        // Use count
        m_proSorter.Prepare(m_playerInventory);

        // Get from db, specifically for visibility, not friends etc
        List<ProDancers.ProDancer> candidatePros = ProDancers.Instance.GetWardrobeVisibleProDancersMatchingSex(m_playerProfile.PartnerProDancer, m_playerInventory);

        // Sorted list
        candidatePros.Sort(m_proSorter);

	
		// Get current, then populate the list
		for( int i=0 ; i<candidatePros.Count ; i++ )
		{
			// This first pass fills the header and ability pips before any items exist.
			// m_itemScripts is empty after ClearItems, so PopulateCurrent wires no upgrade button
			// here; RefreshPrices does that below.
			ProDancers.ProDancer proDancer = candidatePros[i];

			bool currentMatchesPro = proDancer.m_id == m_currentPro.m_id;
			if( currentMatchesPro )
				PopulateCurrent( proDancer );
		}

        // Now items and buttons
        for ( int i=0 ; i<candidatePros.Count ; i++ )
        {
            ProDancers.ProDancer dancer = candidatePros[i];
            // Count stands for no clothing part.
            CharacterCustomisation.Part part = CharacterCustomisation.Part.Count;

            // Create the items
            GameObject item = Instantiate (m_itemPrefab) as GameObject;
            item.transform.SetParent (m_scrollRect.transform, false);
            item.name = m_itemPrefab.name + "_" + i;

            ThumbnailItem itemScript = item.GetComponent<ThumbnailItem> ();

            // Set up the details for what this item is
            itemScript.SetDelayThumbnail (false); //ie set button to be active once it has the thumbnail
            itemScript.SetButtonInteractable (true);
            itemScript.SetThumbnailGenerator (null);
            itemScript.m_part = part;
            itemScript.m_itemId = dancer.m_id;
            itemScript.m_pngString = dancer.m_thumbnail;
            itemScript.m_internalId = i;

            // Both buttons share ButtonClicked. It uses the buy title state to choose between
            // previewing the pro and opening the info canvas.
            itemScript.AddButtonListener (() =>
                {
                    ButtonClicked (itemScript, dancer);
                });
            itemScript.AddSecondBuyButtonListener (() =>
                {
                    ButtonClicked (itemScript, dancer);
                });

            bool isCurrent = dancer == m_currentPro;
            bool isOriginalPro = dancer == m_originalPro;

            itemScript.SetEquipped(isCurrent);

            itemScript.SetName(dancer.m_name);

            // The original pro gets no buy button, since it is already the partner.
            itemScript.SetBuyButtonActive(!isOriginalPro);
            itemScript.SetBuyTitleActive(isOriginalPro?false:isCurrent);

            bool gotAny = GotAny(dancer);

            if (gotAny)
            {
                SetBuyButtonText(itemScript, "POPUP_SWAP");
            } else
            {
                SetBuyButtonText(itemScript, "BUTTON_BUY");
            }

            // Uses price and gotany, also sets upgrade if original
            RefreshPrices(itemScript, dancer);
            m_itemScripts.Add(itemScript);
        }

        // Restores the position recorded every frame in Update, so repopulating keeps the list
        // where it was.
        m_scrollRect.normalizedPosition = new Vector2(m_scrollpos, 0.0f);

}

    void RefreshPrices(ThumbnailItem itemScript, ProDancers.ProDancer dancer)
    {
        bool gotAny = GotAny(dancer);
        itemScript.SetGotItemPanelActive(gotAny);

        if (gotAny)
        {
            if (IsFreeSwapTime())
            {
                itemScript.SetFree(true,false);
            }
            else
            {
                itemScript.SetFree(false,false);
                itemScript.SetBuyCostText(m_proDancerCosts[dancer.m_id].m_swapCost.ToString());
            }
        }
        else
        {
            // A buy cost below the DEFAULT entry shows as a sale with both prices. For example, a
            // default of 500 and a pro at 300 show 500 and 300.
            if (m_proDancerCosts[dancer.m_id].m_buyCost < m_defaultCosts.m_buyCost)
            {
                itemScript.SetFree(false, true);
                // SALE item
                itemScript.SetDiscountCostText(m_defaultCosts.m_buyCost, m_proDancerCosts[dancer.m_id].m_buyCost);
            }
            else
            {
                itemScript.SetFree(false, false);
                itemScript.SetBuyCostText(m_proDancerCosts[dancer.m_id].m_buyCost.ToString());
            }
        }

        // Only the original pro can show the instant upgrade button; every other row hides it.
        if( dancer == m_originalPro)
        {
            SetupInstantProButton(itemScript, dancer);
        } else
        {
            ProSelectionItem proSelectionItem = itemScript.gameObject.GetComponent<ProSelectionItem>();

            proSelectionItem.m_upgradeButton.gameObject.SetActive(false);
        }
    }

    void UpgradeButtonClicked(ProDancers.ProDancer dancer, int cost)
    {
        m_infoCanvas.InstantUpgradeClicked(dancer,cost);
    }

    void PopulateCurrent(ProDancers.ProDancer dancer)
    {
        m_currentPro = dancer;

        // Dancer name
        if (m_headerNameText!=null)
        {
            m_headerNameText.text = dancer.m_name;
            I2Tags.SetGlobalVariable("SELECTED_PRO_DANCER_NAME", dancer.m_name, false);
        }
        
        // Ability pips
        if (m_abilityRender != null)
        {
            m_abilityRender.Populate(dancer);
        }

        // If we're swapping to the original pro, update its upgrade button status
        if (dancer == m_originalPro)
        {
            for( int i=0 ; i<m_itemScripts.Count ; i++ )
            {
                if (m_itemScripts[i].m_itemId == dancer.m_id)
                {
                    SetupInstantProButton(m_itemScripts[i], dancer);
                }
            }
        }
    }

    Button m_proUpgradeButton=null;

    void SetupInstantProButton(ThumbnailItem itemScript, ProDancers.ProDancer dancer)
    {
        // Only one upgrade button is wired at a time. The previous one loses its listeners first,
        // so it cannot upgrade a pro it no longer shows.
        if (m_proUpgradeButton != null)
        {
            m_proUpgradeButton.onClick.RemoveAllListeners();
            m_proUpgradeButton = null;
        }

        ProSelectionItem proSelectionItem = itemScript.gameObject.GetComponent<ProSelectionItem>();
        CurrentProDancerAbilities currentProDancerAbilities = new CurrentProDancerAbilities();
        ProDancerAbilities.GetAbilityLevels(m_galvodorApiGeneral, m_playerInventory, dancer, currentProDancerAbilities);


        if ( currentProDancerAbilities.m_upgradeCost>0 )
        {
            // Upgrading widget
            proSelectionItem.m_upgradeButton.gameObject.SetActive(true);

            // The cost is captured here, so the listener passes the value that was displayed.
            int cost = currentProDancerAbilities.m_upgradeCost;
            proSelectionItem.m_upgradeCost.text = cost.ToString();

            m_proUpgradeButton = proSelectionItem.m_upgradeButton;
            m_proUpgradeButton.onClick.AddListener(() =>
            {
                UpgradeButtonClicked(dancer, cost);
            });

        }
        else
        {
            // Normal
            proSelectionItem.m_upgradeButton.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        if (m_femaleCharCustomisation!=null && m_femaleCharCustomisation.CurrentClothes != null)
        {
            // Just match the male to the female outfit by string
            if (m_femaleCharCustomisation.CurrentClothes.m_name != m_dressToMatch)
            {
                m_dressToMatch = m_femaleCharCustomisation.CurrentClothes.m_name;
                m_refreshMaleOutfit = true;
            }
        }

        if (m_refreshMaleOutfit)
        {
            if (CharacterCustomisation.ActiveStreamingCharacters == 0)
            {
                m_refreshMaleOutfit = false;
                if (ProDancers.Instance.IsMale(m_currentPro))
                {
                    m_maleCharCustomisation.BeginInitialiseMaleWardrobe(m_maleCharCustomisation.m_currentCharacterInfo, m_femaleCharCustomisation.CurrentClothes, m_currentPro);
                } else
                {
                    // When the current pro is female, null is passed, so the male is dressed
                    // without a pro.
                    m_maleCharCustomisation.BeginInitialiseMaleWardrobe(m_maleCharCustomisation.m_currentCharacterInfo, m_femaleCharCustomisation.CurrentClothes, null);
                }
            }
        }

        m_scrollpos = m_scrollRect.normalizedPosition.x;

    }

    float m_scrollpos;

    public void ClearItems()
    {
        foreach (ThumbnailItem itemScript in m_itemScripts)
        {
            itemScript.ReturnTexture();
            Destroy(itemScript.gameObject);
        }
        m_itemScripts.Clear();
    }

    void ButtonClicked(ThumbnailItem itemScript, ProDancers.ProDancer dancer)
    {
        // Clicks are ignored while SwapTo runs. Otherwise the first click on a pro previews it and
        // shows its buy or swap title, and a second click while the title is shown opens the info
        // canvas.
        if (m_swappingPro)
        {
            return;
        }

        // Hide buy buttons on other pros
        for (int i = 0; i < m_itemScripts.Count; i++)
        {
            ThumbnailItem otherItem = m_itemScripts[i];
            if (otherItem != itemScript)
            {
                otherItem.SetBuyTitleActive(false);
                otherItem.SetSecondBuyButtonActive(false);
            }
        }

        bool gotAny = GotAny(dancer);

        if( !gotAny )
        {
            if (!itemScript.IsBuyTitleActive())
            {
                SetBuyButtonText(itemScript, "BUTTON_BUY");
                itemScript.SetBuyTitleActive(true);
                itemScript.SetSecondBuyButtonActive(true);
				if( dancer != m_currentPro )
                	BeginSwapTo(dancer);
            }
            else
            {
                // Reached only on a second click, after the first click previewed this pro.
                m_infoCanvas.Populate(dancer, ProDancerInfoCanvas.PurchaseType.Buy, IsFreeSwapTime(), m_proDancerCosts[dancer.m_id]);
            }
        }
        else
 {
            // If the pro is the Original Pro, lets give it special treatment
            if(dancer == m_originalPro)
            {
                // If you already have the original pro, it's no different from clicking on it in the toolbar
                // We'll also make it an instant swap and changes the display on the info canvas
                if ( dancer != m_currentPro)                
                    BeginSwapTo(dancer);
                else
                    m_infoCanvas.Populate(dancer, ProDancerInfoCanvas.PurchaseType.Instant, IsFreeSwapTime(), m_proDancerCosts[dancer.m_id]);
            }
            else
            {
                SetBuyButtonText(itemScript, "POPUP_SWAP");
                if (!itemScript.IsBuyTitleActive())
                {
                    itemScript.SetBuyTitleActive(true);
                    itemScript.SetSecondBuyButtonActive(true);
                    if (dancer != m_currentPro)
                        BeginSwapTo(dancer);
                }
                else
                {
                    m_infoCanvas.Populate(dancer, ProDancerInfoCanvas.PurchaseType.Swap, IsFreeSwapTime(), m_proDancerCosts[dancer.m_id]);
                }
            }
        }
    }

    public void WardrobePurchasesSuccess()
    {
        ProDancers.Instance.UpdateCurrentProDancerAbilities(m_playerProfile, m_galvodorApiGeneral, m_playerInventory, m_currentPro, false);
        OnSwapSuccess(m_currentPro, ProDancerInfoCanvas.PurchaseType.Buy);
    }

	void OnSwapSuccess( ProDancers.ProDancer proDancer , ProDancerInfoCanvas.PurchaseType purchaseType )
	{
		BeginSetPlayerProfileDancer (proDancer);

		// The bought or swapped pro becomes the new original. From now on, ShowingOriginalPro and
		// CostOfCurrentPro treat it as free.
		m_originalPro = proDancer;
		m_originalValid = true;

        // This is read before a buy clears it. A buy that used up the free swap then refreshes
        // every row's price, not just the bought one.
        bool wasFreeSwap = m_playerProfile.ProDancerSwapIsFree;
        if ( purchaseType == ProDancerInfoCanvas.PurchaseType.Buy)
        {
            m_playerProfile.ProDancerSwapIsFree = false;
        }

        if (wasFreeSwap)
        {
            // Refresh all prices
            foreach ( ThumbnailItem itemScript in m_itemScripts)
            {
                ProDancers.ProDancer dancer = ProDancers.Instance.GetProDancer(itemScript.m_itemId);
                RefreshPrices(itemScript, dancer);
            }
        } else  if( purchaseType == ProDancerInfoCanvas.PurchaseType.Buy )
        {
            // Just the one bought
            foreach (ThumbnailItem itemScript in m_itemScripts)
            {
                if (itemScript.m_itemId == proDancer.m_id)
                {
                    RefreshPrices(itemScript, proDancer);
                }
            }
        }
    }

	void OnSwapFail( ProDancers.ProDancer proDancer , ProDancerInfoCanvas.PurchaseType purchaseType )
	{
	}

    void OnInstantSuccess(ProDancers.ProDancer proDancer, ProDancerInfoCanvas.PurchaseType purchaseType)
    {
        PopulateCurrent(proDancer);
    }

	void SetBuyButtonText( ThumbnailItem itemScript , string term )
	{
		string buttonText = DynamicLocalize.Translate(term);
		itemScript.SetBuyTitleText(buttonText);
	}


	bool GotAny( ProDancers.ProDancer dancer )
	{
		bool gotAny = m_playerInventory.HasAnyOf(dancer.m_inventoryId);
		return gotAny;
	}

	void RefreshEquipped()
	{
		for( int i=0 ; i<m_itemScripts.Count ; i++ )
		{
			bool match = m_itemScripts[i].m_itemId == m_currentPro.m_id;
			m_itemScripts[i].SetEquipped(match);
		}
	}

	void BeginSwapTo( ProDancers.ProDancer dancer )
	{
		OffNodeCoroutine.Instance.StartCoroutine(SwapTo(dancer));
	}

	IEnumerator SwapTo( ProDancers.ProDancer dancer )
	{
		// Both the flag and the canvas stay locked until streaming ends and the triggers are set.
		// Every path reaches the unlock at the end, so an early exit would leave the picker
		// unusable.
		m_swappingPro = true;
		m_wholeCanvasGroup.interactable = false;

		PopulateCurrent(dancer);

		RefreshEquipped();

		if ( ProDancers.Instance.IsMale(dancer))
		{
			// When swapping to a male, we'll use all his default stuff
			m_maleCharCustomisation.BeginInitialiseMaleWardrobe(dancer.m_characterData, m_femaleCharCustomisation.CurrentClothes, dancer);
		}
		else
		{
			// When swapping to a female, we'll keep the current clothes and accessories on

            CharacterData tempCharData = new CharacterData();

            // Start with the out fit
            tempCharData.CopyNonNullValues(dancer.m_characterData);

            // Copy back the current clothes, accessories and jewelry
            tempCharData.clothingId = m_femaleCharCustomisation.m_currentCharacterInfo.clothingId;
            tempCharData.shoesId = m_femaleCharCustomisation.m_currentCharacterInfo.shoesId;
            tempCharData.amuletId = m_femaleCharCustomisation.m_currentCharacterInfo.amuletId;
            if (m_femaleCharCustomisation.m_currentCharacterInfo.accessoryIds != null)
            {
                // A fresh list is built so the preview does not share the current outfit's
                // accessory list.
                tempCharData.accessoryIds = new List<string>();
                for (int i = 0; i < m_femaleCharCustomisation.m_currentCharacterInfo.accessoryIds.Count; i++)
                {
                    tempCharData.accessoryIds.Add(m_femaleCharCustomisation.m_currentCharacterInfo.accessoryIds[i]);
                }
            }
             
            m_femaleCharCustomisation.BeginInitialiseFemaleWardrobe(tempCharData, dancer);

		}

		// Wait for the streaming of details to be finished for both
		while (CharacterCustomisation.ActiveStreamingCharacters > 0)
		{
			yield return null;
		}

		// The trigger follows m_currentPro, which PopulateCurrent set to dancer above.
		if (!ProDancers.Instance.IsMale(m_currentPro))
		{
			m_maleAnim.SetTrigger ("proSelectFemale");
			m_femaleAnim.SetTrigger ("proSelectFemale");
		} else
		{
			m_maleAnim.SetTrigger ("proSelect");
			m_femaleAnim.SetTrigger ("proSelect");
		}

		m_swappingPro = false;
		m_wholeCanvasGroup.interactable = true;
	}

	void BeginSetPlayerProfileDancer( ProDancers.ProDancer dancer )
	{
		OffNodeCoroutine.Instance.StartCoroutine(SetPlayerProfileDancer(dancer));
		m_originalPro = dancer;

		// Only the current pro's row shows the owned panel and equipped mark, and all buy titles
		// are hidden.
		for (int i = 0; i < m_itemScripts.Count; i++)
		{
			ThumbnailItem itemScript = m_itemScripts[i];
			bool currentMatchesPro = itemScript.m_itemId == m_currentPro.m_id;
			itemScript.SetGotItemPanelActive( currentMatchesPro );
			m_itemScripts[i].SetEquipped(currentMatchesPro);
			itemScript.SetBuyButtonActive(!currentMatchesPro);
			itemScript.SetBuyTitleActive( false );
		}

	}

	IEnumerator SetPlayerProfileDancer( ProDancers.ProDancer dancer )
	{
		m_playerProfile.PartnerCharacterID = dancer.m_id;
		// Waits until the profile reports the new id before publishing the name tag.
		while (m_playerProfile.PartnerCharacterID != dancer.m_id)
		{
			yield return null;
		}
		I2Tags.SetGlobalVariable("PRO_DANCER_NAME", dancer.m_name, false);
	}

	void SetupCosts()
	{
		// Pros who should currently be shown by gender
		List<ProDancers.ProDancer> candidatePros = ProDancers.Instance.GetWardrobeVisibleProDancersMatchingSex(m_playerProfile.PartnerProDancer, m_playerInventory);

		// Only pros visible now get an entry, and Populate lists the same set.
		m_proDancerCosts.Clear();
		foreach( ProDancers.ProDancer candidate in candidatePros )
		{
			ProDancerCosts costs = m_galvodorApiGeneral.ServerInfo.GetProDancerCosts(candidate.m_id);
			m_proDancerCosts[candidate.m_id] = costs;
		}

        // DEFAULT costs are the reference price that decides whether a pro shows as a sale.
        m_defaultCosts = m_galvodorApiGeneral.ServerInfo.GetProDancerCosts("DEFAULT");
    }

	bool IsFreeSwapTime()
	{
		return m_playerProfile.ProDancerSwapIsFree;
	}

	#region EndOfRoundCalls

	public void CoupleAnimations()
	{
		m_maleAnim.gameObject.SetActive(true);
		m_femaleAnim.gameObject.SetActive(true);
		m_femaleAnim.SetBool("WardrobeShowAccessory", false);
		m_maleAnim.CrossFade("coupleIdle", m_lerpTime);
		m_femaleAnim.CrossFade("coupleIdle", m_lerpTime);

		m_choosingProAsCouple = true;
	
	}

	public void SingleAnimations()
	{
		if (m_choosingProAsCouple)
		{
			// Pick a default idle
			m_femaleAnim.CrossFade("Idle_001", m_lerpTime);
			m_maleAnim.CrossFade("Idle_001", m_lerpTime);
		}

		m_choosingProAsCouple = false;
	}

	public bool ShowingOriginalPro()
	{
		// Until an original is recorded, whatever is shown counts as the original.
		if (!m_originalValid)
		{
			// Not been in toolbar before selecting catsuit
			return true;
		}

		if (m_originalPro == m_currentPro)
		{
			return true;
		}

		return false;
	}

	public int CostOfCurrentPro()
	{
        // Note - this works out the original pro swap back as FREE all the time, maybe it shouldn't. The store welcome scene will take care of that, all pros are free there
		if (m_originalValid && m_currentPro==m_originalPro)
		{
			return 0;
		}

		bool gotAny = GotAny(m_currentPro);
		if (gotAny)
		{
			if (IsFreeSwapTime())
				return 0;

			return m_proDancerCosts[m_currentPro.m_id].m_swapCost;
		}

		return m_proDancerCosts[m_currentPro.m_id].m_buyCost;
	}

	public bool BuyingCurrentPro()
	{
		// The original pro and owned pros are never a purchase; only an unowned, non-original pro
		// is.
		if (m_originalValid && m_currentPro == m_originalPro)
			return false;

		bool gotAny = GotAny(m_currentPro);
		if (gotAny)
		{
			return false;
		}

		return true;
	}

	public ProDancers.ProDancer CurrentlyShowing()
	{
		return m_currentPro;
	}

	public void ForceToOriginalPro()
	{
		if (m_originalValid && m_currentPro != m_originalPro)
		{
			BeginSwapTo(m_originalPro);
		}
	}

	public void StartOfSelfie()
	{
		// Active states are saved so EndOfSelfie can restore them after the selfie changes them.
		m_selfieRestoreMale = m_maleAnim.gameObject.activeSelf;
		m_selfieRestoreFemale = m_femaleAnim.gameObject.activeSelf;

		// During selfie we only show the pro
		bool currentIsMale = ProDancers.Instance.IsMale(m_currentPro);
		m_maleAnim.gameObject.SetActive( !currentIsMale );
		m_femaleAnim.gameObject.SetActive( currentIsMale );
	}

	public void EndOfSelfie()
	{
		m_maleAnim.gameObject.SetActive(m_selfieRestoreMale);
		m_femaleAnim.gameObject.SetActive(m_selfieRestoreFemale);

		// In couple mode both dancers are forced active, whatever was saved, and the couple pose
		// is rebuilt a frame later.
		if (m_choosingProAsCouple)
		{
			m_maleAnim.gameObject.SetActive(true);
			m_femaleAnim.gameObject.SetActive(true);

			// For reasons unknown, we need to have the male active for a frame before we set up the coupleshift, else it breaks
			StartCoroutine(EndOfSelfieCoroutine());

			// We need to reset the male to idle, since its hands can end up all over the dance floor
			m_maleAnim.gameObject.transform.localEulerAngles = Vector3.zero;
			m_femaleAnim.gameObject.transform.localEulerAngles = Vector3.zero;

			// Restore this so that the couple shot works
			m_femaleAnim.gameObject.transform.parent.localRotation = m_originalCoupleRotation;
		}

	}

	IEnumerator EndOfSelfieCoroutine()
	{
		// End of frame
		yield return null;

		CoupleAnimations();

	}

    public void OnRemovePreviewItems()
    {
        // Reverts to the off pro
        CharacterCustomisation customisation = !ProDancers.Instance.IsMale(m_originalPro) ? m_femaleCharCustomisation : m_maleCharCustomisation;
        var otherSexDressItem = m_originalPro;

        customisation.m_currentCharacterInfo.headId = otherSexDressItem.m_characterData.headId;
        customisation.m_currentCharacterInfo.hairId = otherSexDressItem.m_characterData.hairId;
        customisation.m_currentCharacterInfo.eyesId = otherSexDressItem.m_characterData.eyesId;
        customisation.m_currentCharacterInfo.skinClrId = otherSexDressItem.m_characterData.skinClrId;
        customisation.m_currentCharacterInfo.eyesClrId = otherSexDressItem.m_characterData.eyesClrId;
        customisation.m_currentCharacterInfo.hairClrId = otherSexDressItem.m_characterData.hairClrId;

        if (ProDancers.Instance.IsMale(otherSexDressItem))
        {
            customisation.m_currentCharacterInfo.makeupId = otherSexDressItem.m_characterData.makeupId;
        }
        else if (customisation.m_currentCharacterInfo.makeupId == m_currentPro.m_characterData.makeupId)
        {
            // If they've got makeup on and we're setting it back, remove it - otherwise else its a different sex pro, so leave current 'makeup off' settings
            customisation.m_currentCharacterInfo.makeupId = otherSexDressItem.m_characterData.makeupId;
        }

    }
}
#endregion
