/*
 * Drives one item slot in a wardrobe or shop grid, showing a thumbnail, ownership and level state,
 * a rarity background, and buy, discount, free and exclusive overlays. The thumbnail comes either
 * from a PNG string loaded through TextureAsset or from a ThumbnailGenerator. It is fetched only
 * while the slot is visible, has no thumbnail and delay is off. Update starts at most one
 * generator request at a time, and m_requestInProgress stays set until ThumbnailRequestFinished is
 * called. AssignThumbnail copies the delivered render into a pooled texture, which is handed back
 * when the slot is culled unless a _Cache size was chosen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ThumbnailItem : MonoBehaviour
{
    /// <summary>
    /// Chooses the copy size in AssignThumbnail; each _Cache variant picks the same size as its
    /// plain twin but also sets m_keepTexture, so the texture is kept when the slot is culled.
    /// </summary>
    public enum ThumbnailSize
    {
        RenderTextureSize,
        RenderTextureSize_Cache,
        ImageSize,
        ImageSize_Cache,
        NextPower2,
        NextPower2_Cache,
        Fixed256x256,
        Fixed256x256_Cache,
        Fixed512x512,
        Fixed512x512_Cache

    }
    //------------------------------------------------
    // structure
    //------------------------------------------------
	[SerializeField]
	Button		m_button;
	[SerializeField]
	Image		m_defaultImage;
	[SerializeField]
	RawImage	m_itemImage;
	[SerializeField]
	GameObject	m_gotItemPanel;
    [SerializeField]
    GameObject m_notGotItemPanel;
    [SerializeField]
	GameObject	m_equippedItemPanel;
	[SerializeField]
	GameObject	m_commonRarityPanel;
	[SerializeField]
    GameObject  m_rareRarityPanel;
	[SerializeField]
	GameObject	m_legendaryRarityPanel;
	[SerializeField]
    Image       m_subStatMeter;
    [SerializeField]
    Text m_subStatText;
	[SerializeField]
	Text 		m_levelText;
	[SerializeField] 
	Text 		m_nameText;
	
	[UnityEngine.SerializeField]
	GameObject  m_buyButton;
	[UnityEngine.SerializeField]
	GameObject  m_secondBuyButton;
	[SerializeField]
	Image		m_unselectableImage;
	[SerializeField]
	Image       m_newItemImage;
	[SerializeField]
	Text		 m_buyCost;
    [SerializeField]
    Text m_discountOriginalCost;
    [SerializeField]
    Text m_discountNewCost;
    [SerializeField]
    Text m_discountPercent;
    [SerializeField]
	GameObject	m_buyTitle;
	[SerializeField]
	Text		m_buyTitleText;

    [SerializeField]
    GameObject m_costRoot;
    [SerializeField]
    GameObject m_freeRoot;
    [SerializeField]
    GameObject m_discountCostRoot;
    [SerializeField]
    GameObject m_discountOfferRoot;
    [SerializeField]
    GameObject m_exclusiveRoot;

    [HideInInspector]
    public CharacterCustomisation.Part m_part;
    [HideInInspector]
    public AccessoryPlacement m_accessoryPlacement;
    [HideInInspector]
    public string m_itemId;
    [HideInInspector]
    public string m_pngString;
	
    [HideInInspector]
    public int m_internalId;

	//------------------------------------------------
	// thumbnail generator reference
	//------------------------------------------------
	ThumbnailGenerator m_thumbnailGenerator;

    //------------------------------------------------
    // thumbnail data
    //------------------------------------------------
    [HideInInspector]
    public ItemRarity m_rarity;
    [HideInInspector]
	public DanceScript.DanceType m_danceType;
    
    // variables used when updating to render the RenderTexture on the dress image
    bool m_valid;
    /// <summary>
    /// Set by Abort and never cleared here, so once set IsValid stays false and Update starts no
    /// further requests.
    /// </summary>
    bool m_abort;
    /// <summary>
    /// True from the moment a generator request is sent until ThumbnailRequestFinished; while true
    /// Update does nothing at all, including returning textures.
    /// </summary>
    bool m_requestInProgress;
    /// <summary>
    /// Whether the RawImage currently shows a thumbnail; ReturnTexture clears it so Update will
    /// request or assign again when the slot is next visible.
    /// </summary>
    bool m_hasThumbnail;
    bool m_keepTexture;     // once the texture is set don't return it, it will always be around
    /// <summary>
    /// Starts true, so no thumbnail is loaded or requested until SetDelayThumbnail(false) is
    /// called.
    /// </summary>
    bool m_delayThumbnail = true;

    [HideInInspector]
    public int m_cameraIndex;       // used to select the camera node


    // texture settings
    RenderTexture m_renderTexture;
    /// <summary>
    /// Created once from m_pngString and kept; after ReturnTexture clears the image, the same asset
    /// is reassigned on the next visible Update, and while it exists the generator is never asked.
    /// </summary>
    TextureAsset m_pngAsset;
    /// <summary>
    /// Pixel size of the RawImage rect, read once in Start; used for ImageSize and NextPower2
    /// copies and for the UV aspect.
    /// </summary>
    int m_imageWidth;
    int m_imageHeight;

    //------------------------------------------------
    // button listener list
    //------------------------------------------------

    List<UnityAction> m_buttonListeners = new List<UnityAction>();
    /// <summary>
    /// These lists record which listeners were added through AddListenerHelper, so the same
    /// delegate is not added twice and OnDestroy knows what to remove.
    /// </summary>
    List<UnityAction> m_buyButtonListeners = new List<UnityAction>();
    List<UnityAction> m_secondBuyButtonListeners = new List<UnityAction>();



    //------------------------------------------------
    // Nullable helpers
    //------------------------------------------------

    // Setters

    static bool SetActiveHelper(GameObject o, bool active)
    {
        // Each helper returns false instead of acting when the reference is unassigned, so callers
        // can ignore optional serialized fields; the result reports whether anything was done.
        if (o == null)
            return false;

        o.SetActive(active);
        return true;
    }
    static bool SetActiveHelper(Image image, bool active)
    {
        if (image == null)
            return false;

        return SetActiveHelper(image.gameObject, active);
    }
    // Getters
    static bool IsActiveHelper(GameObject o)
    {
        if (o == null)
            return false;

        // activeSelf ignores parents, so this reports true for an object whose own flag is on even
        // if a parent is inactive.
        return o.activeSelf;
    }
    static bool IsActiveHelper(Image image)
    {
        if (image == null)
            return false;

        // Unlike the GameObject overload, Image.IsActive also requires the component to be enabled
        // and active in the hierarchy.
        return image.IsActive();
    }

    // Other
    static bool SetInteractableHelper(Button button, bool interactable)
    {
        if (button == null)
            return false;

        button.interactable = interactable;
        return true;
    }
    static bool AddListenerHelper(Button button, UnityAction listener, List<UnityAction> listeners)
    {
        if (button == null)
            return false;

        // A delegate already in the list is rejected, so adding the same method twice does not
        // make one click fire it twice.
        if (listeners.Contains(listener))
            return false;


        listeners.Add(listener);
        button.onClick.AddListener(listener);
        return true;
    }
    static bool AddListenerHelper(GameObject button, UnityAction listener, List<UnityAction> listeners)
    {
        if (button == null)
            return false;
        
        // GetComponent may return null, in which case the Button overload returns false.
        return AddListenerHelper(button.GetComponent<Button>(), listener, listeners);
       
    }
    static void RemoveListenersHelper(Button button, List<UnityAction> listeners)
    {
        if (button != null)
        {
            foreach (UnityAction listener in listeners)
            {
                button.onClick.RemoveListener(listener);
            }

            // After the tracked listeners are removed, every remaining onClick listener is dropped
            // too, including any added elsewhere.
            button.onClick.RemoveAllListeners();
        }

        // The list is cleared even when the button is missing, so it never holds listeners past
        // this call.
        listeners.Clear();
    }
    static void RemoveListenersHelper(GameObject button, List<UnityAction> listeners)
    {
        RemoveListenersHelper(button != null ? button.GetComponent<Button>():null, listeners);
    }


    //------------------------------------------------
    // Update Loop Functions
    //------------------------------------------------

    void Start()
    {
        m_valid = true;
        m_abort = false;
        m_requestInProgress = false;
        m_hasThumbnail = false;
        m_keepTexture = false;

        if (m_itemImage != null)
        {
            // Rect size is truncated to int, e.g. a 127.8 wide rect gives 127.
            m_imageWidth = (int)m_itemImage.rectTransform.rect.width;
            m_imageHeight = (int)m_itemImage.rectTransform.rect.height;
        }
    }

    void OnDestroy()
    {
        m_valid = false;
        // Gives any pooled render texture back to the generator before the object goes away.
        ReturnTexture();

        RemoveListenersHelper(m_button, m_buttonListeners);
        RemoveListenersHelper(m_buyButton, m_buyButtonListeners);
        RemoveListenersHelper(m_secondBuyButton, m_secondBuyButtonListeners);

        // clear texts
        if (m_buyCost != null)
            m_buyCost.text = null;

        if (m_levelText != null)
            m_levelText.text = null;

        if (m_subStatText != null)
            m_subStatText.text = null;
    }

    public void ReturnTexture()
    {
        if (m_itemImage != null)
        {
            m_itemImage.texture = null;
            m_itemImage.enabled = false;
        }

        // Only generator-supplied copies are stored in m_renderTexture; a PNG texture is just
        // cleared from the image while its asset stays in m_pngAsset.
        if (m_renderTexture != null)
        {
            // return the render texture to the generator
            ThumbnailGenerator tg = GetThumbnailGenerator();

            if (tg != null)
                tg.ReturnRenderTexture(m_renderTexture);

            m_renderTexture = null;
        }

        m_hasThumbnail = false;
    }

    public void EnableDefaultImage(bool enable)
    {
        if (m_defaultImage != null)
            m_defaultImage.enabled = enable;
    }

    public bool IsValid()
    {
        // False after OnDestroy, after Abort, or when no RawImage is assigned; Update only works
        // while this holds.
        return m_valid && !m_abort && gameObject != null && m_itemImage != null;
    }

    public void Abort()
    {
        m_abort = true;
    }

    public bool IsVisible()
    {
        bool visible = false;

        CanvasRenderer canvasRender = GetComponent<CanvasRenderer>();
        // Visibility is taken from the CanvasRenderer cull flag on this same GameObject.
        if (canvasRender.cull != true)
        {
            visible = true;
        }

        return visible;
    }

    public void SetDelayThumbnail(bool delayThumbnail)
    {
        m_delayThumbnail = delayThumbnail;
    }

    void Update()
    {
        // don't start another request until the current request is finished
        if (!m_requestInProgress && IsValid())
        {
            bool visible = IsVisible();

            // if visible and doesn't have a thumbnail
            if (visible && !m_hasThumbnail && !m_delayThumbnail)
            {
                // The asset is created once; a null or empty m_pngString falls through to the
                // generator path.
                if (!string.IsNullOrEmpty(m_pngString) && m_pngAsset == null)
                    m_pngAsset = new TextureAsset(m_pngString);

                if (m_pngAsset != null)
                {
                    // Until the asset finishes loading nothing is assigned and the check repeats
                    // next frame; m_requestInProgress is not used on this path.
                    if (m_pngAsset.IsDone())
                    {
                        m_itemImage.texture = m_pngAsset.GetAsset();
                        m_itemImage.enabled = true;
                        EnableDefaultImage(false);
                        m_hasThumbnail = true;
                    }
                }
                else
                {
                    ThumbnailGenerator tg = GetThumbnailGenerator();

                    if (tg != null)
                    {
                        // Set before the request so a later frame does not send a second one; it
                        // is cleared only by ThumbnailRequestFinished.
                        m_requestInProgress = true;
                        EnableDefaultImage(true);
                        tg.ThumbnailRequest(this);
                    }
                }
            }
            // else if invisible and has a thumbnail return the RenderTexture to the generator
            else if (!visible && m_hasThumbnail && !m_keepTexture)
            {
                ReturnTexture();
                // The placeholder shows again until a new thumbnail arrives.
                EnableDefaultImage(true);
            }
        }
    }

    public void ThumbnailRequestFinished()
    {
        // Does not touch m_hasThumbnail; if AssignThumbnail was not called, the next visible
        // Update sends a new request.
        m_requestInProgress = false;
    }

    public void AssignThumbnail(RenderTexture renderTexture, ThumbnailSize thumbnailSize)
    {
        // Any texture already held is returned first, so each item holds at most one pooled render
        // texture.
        ReturnTexture();
        EnableDefaultImage(false);

        // assign the render texture to our thumbnail spot
        ThumbnailGenerator tg = GetThumbnailGenerator();

        // If the image, source or generator is missing, the item is left with no thumbnail and
        // with the default image disabled.
        if (m_itemImage != null && renderTexture != null && tg != null)
        {
            // Defaults to the image size, which is also what NextPower2 rounds up from.
            int copyWidth = m_imageWidth;
            int copyHeight = m_imageHeight;

            // choose the texture size we get assigned to our thumbnail
            switch (thumbnailSize)
            {
                case ThumbnailSize.RenderTextureSize:
                case ThumbnailSize.RenderTextureSize_Cache:
                    copyWidth = renderTexture.width;
                    copyHeight = renderTexture.height;
                    break;
                    
                case ThumbnailSize.ImageSize:
                case ThumbnailSize.ImageSize_Cache:
                    copyWidth = m_imageWidth;
                    copyHeight = m_imageHeight;
                    break;

                case ThumbnailSize.NextPower2:
                case ThumbnailSize.NextPower2_Cache:
                    // E.g. a 100x150 image gives a 128x256 copy.
                    copyWidth = NextPowerTwo(copyWidth);
                    copyHeight = NextPowerTwo(copyHeight);
                    break;

                case ThumbnailSize.Fixed256x256:
                case ThumbnailSize.Fixed256x256_Cache:
                    copyWidth = 256;
                    copyHeight = 256;
                    break;

                case ThumbnailSize.Fixed512x512:
                case ThumbnailSize.Fixed512x512_Cache:
                    copyWidth = 512;
                    copyHeight = 512;
                    break;
            }

            // once it has a texture, don't return it
            switch (thumbnailSize)
            {
                case ThumbnailSize.RenderTextureSize_Cache:
                case ThumbnailSize.ImageSize_Cache:
                case ThumbnailSize.NextPower2_Cache:
                case ThumbnailSize.Fixed256x256_Cache:
                case ThumbnailSize.Fixed512x512_Cache:
                    m_keepTexture = true;
                    break;

                default:
                    m_keepTexture = false;
                    break;
            }

            // The copy keeps the source depth and format; only its size follows the choice above,
            // and Graphics.Blit scales the source to fill it.
            RenderTexture tempRender = tg.RequestRenderTexture(copyWidth, copyHeight, renderTexture.depth, renderTexture.format);
            Graphics.Blit(renderTexture, tempRender);

            m_itemImage.enabled = true;
            m_itemImage.texture = tempRender;
            m_renderTexture = tempRender;  // make room for a new request

            // scale the uv to account of the difference in size for the uv map
            float itemAspect = m_imageWidth / (float)m_imageHeight;
            float edgeAlter = (1.0f - itemAspect) * 0.5f;
            Rect uvRect = m_itemImage.uvRect;
            uvRect.x = edgeAlter;
            uvRect.width = itemAspect;
            m_itemImage.uvRect = uvRect;

            m_hasThumbnail = true;
        }
    }

    /// <summary>
    /// Smallest power of two not below value: 100 gives 128, 128 stays 128, and 0 or a negative
    /// value gives 1.
    /// </summary>
    int NextPowerTwo(int value)
    {
        int power = 1;
        while (power < value)
        {
            power *= 2;
        }

        return power;
    }

    //------------------------------------------------
    // populate the thumbnail details
    //------------------------------------------------
    public void Populate(PlayerInventory playerInventory)
    {
        // Only Clothing is filled in; other parts leave the item unchanged.
        switch (m_part)
        {
            case CharacterCustomisation.Part.Clothing: PopulateClothing(playerInventory); break;
        }
    }

    void PopulateClothing(PlayerInventory playerInventory)
    {
        // Get the quantity
        var q = DressLevelManager.Instance.GetQuantity(playerInventory, m_itemId);
        // The level, sub-stat and sub-stats-in-level values come from the level manager; their
        // ratio drives the gauge width below.
        var l = DressLevelManager.Instance.GetLevelForQuantity(q, m_rarity);
        float subLevelRatio = (float)l.m_substat / (float)l.m_substatsInLevel;

        // With a quantity of zero only the panels switch; level and sub-stat texts keep whatever
        // they showed before.
        if (q == 0)
        {
            SetGotItemPanelActive(false);
            SetNotGotItemPanelActive(true);
        }
        else
        {
            SetGotItemPanelActive(true);
            SetNotGotItemPanelActive(false);
            // Get our max level
            int maxLevel = DressLevelManager.Instance.GetMaxLevel(m_rarity);

            // level text
            if (m_levelText != null)
            {
                int level = l.m_level;

                // don't go past the max level
                if (level > maxLevel)
                    level = maxLevel;

                m_levelText.text = level.ToString();
            }
            // sub stat text and gauge
            if (l.m_level >= maxLevel)
            {
                if (m_subStatText != null)
                    m_subStatText.text = DynamicLocalize.Translate("DANCE_LEVEL_MAX");

                if (m_subStatMeter != null)
                    m_subStatMeter.transform.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                if (m_subStatText != null)
                    m_subStatText.text = l.m_substat.ToString() + "/" + l.m_substatsInLevel.ToString();

                if (m_subStatMeter != null)
                    m_subStatMeter.transform.localScale = new Vector3(subLevelRatio, 1, 1);
            }
        }

        // Rarity panels are set on every call, owned or not; any rarity not named here turns all
        // three off.
        SetActiveHelper(m_commonRarityPanel, m_rarity == ItemRarity.Common);
        SetActiveHelper(m_rareRarityPanel, m_rarity == ItemRarity.Rare);
        SetActiveHelper(m_legendaryRarityPanel, m_rarity == ItemRarity.Legendary || m_rarity == ItemRarity.Exclusive);     // treat exclusive as legendary for background 
    }

    //------------------------------------------------
    // assign equipped image
    //------------------------------------------------
    public void SetEquipped(bool equipped)
    {
        SetActiveHelper(m_equippedItemPanel, equipped);
    }
    public void SetGotItemPanelActive(bool active)
    {
        SetActiveHelper(m_gotItemPanel, active);
    }
    public void SetNotGotItemPanelActive(bool active)
    {
        SetActiveHelper(m_notGotItemPanel, active);
    }
    public void AddButtonListener(UnityAction listener)
    {
        AddListenerHelper(m_button, listener, m_buttonListeners);
    }
    public void SetButtonInteractable(bool interactable)
    {
        SetInteractableHelper(m_button, interactable);
    }
    public void SetBuyButtonActive(bool active)
    {
        SetActiveHelper(m_buyButton, active);
    }
    public void AddBuyButtonListener(UnityAction listener)
    {
        AddListenerHelper(m_buyButton, listener, m_buyButtonListeners);
    }
    public GameObject GetBuyButton()
    {
        return m_buyButton;
    }
    public bool IsBuyButtonActive()
    {
        return IsActiveHelper(m_buyButton);
    }
    public bool AddSecondBuyButtonListener(UnityAction listener)
    {
        return AddListenerHelper(m_secondBuyButton, listener, m_secondBuyButtonListeners);
    }
    public GameObject GetSecondBuyButton()
    {
        return m_secondBuyButton;
    }
    public bool IsSecondBuyButtonActive()
    {
        return IsActiveHelper(m_secondBuyButton);
    }
    public bool HasUnselectableImage()
    {
        return m_unselectableImage != null;
    }
    public bool IsUnselectableImageActive()
    {
        return IsActiveHelper(m_unselectableImage);
    }
    public void SetUnselectableImageActive(bool active)
    {
        SetActiveHelper(m_unselectableImage, active);
    }
    public void SetNewItemImageActive(bool active)
    {
        SetActiveHelper(m_newItemImage, active);
    }
    public bool HasBuyCost()
    {
        return m_buyCost != null;
    }
    public void SetBuyCostText(string text)
    {
        if (m_buyCost != null)
            m_buyCost.text = text;
    }
    public void SetDiscountCostText(int original, int discounted)
    {
        if (m_discountOriginalCost != null)
            m_discountOriginalCost.text = original.ToString();

        if (m_discountNewCost != null)
            m_discountNewCost.text = discounted.ToString();

        if(m_discountPercent != null)
        {
            I2Tags i2Tag = m_discountPercent.gameObject.GetComponent<I2Tags>();
            // Whole-percent saving by integer division, e.g. 200 down to 150 gives 25, and 3 down
            // to 2 gives 33.
            string percent = (((original - discounted) * 100) / original).ToString();

            // The percent is passed as a variable on the I2Tags component so the translated string
            // can place it.
            i2Tag.SetVariable("DISCOUNT", percent);

            string text = DynamicLocalize.Translate("OFFER_DISCOUNTED_PRICE", i2Tag);

            m_discountPercent.text = text;
        }
    }

    public void SetBuyTitleText(string text)
    {
        if (m_buyTitleText != null)
            m_buyTitleText.text = text;
    }
    public void SetName(string text)
    {
        if (m_nameText != null)
            m_nameText.text = text;
    }
    public void SetBuyTitleActive(bool active)
    {
        SetActiveHelper(m_buyTitle, active);
    }
    public bool IsBuyTitleActive()
    {
        return IsActiveHelper(m_buyTitle);
    }
    public void SetSecondBuyButtonActive(bool active)
    {
        SetActiveHelper(m_secondBuyButton, active);
    }


    //------------------------------------------------
    // thumbnail generator reference
    //------------------------------------------------
    public void SetThumbnailGenerator(ThumbnailGenerator thumbnailGenerator)
    {
        m_thumbnailGenerator = thumbnailGenerator;
    }
    ThumbnailGenerator GetThumbnailGenerator()
    {
        return m_thumbnailGenerator;
    }

    public void SetFree(bool free, bool discounted = false)
    {
        // Free wins over discounted: free shows only the free root, discounted and not free shows
        // both discount roots, and neither shows the normal cost root.
        if (m_freeRoot != null)
            m_freeRoot.SetActive(free);

        if (m_costRoot != null)
            m_costRoot.SetActive(!free && !discounted);

        if (m_discountCostRoot != null)
            m_discountCostRoot.SetActive(free? false : discounted);

        if (m_discountOfferRoot != null)
            m_discountOfferRoot.SetActive(free ? false : discounted);
    }

    public void SetExclusive(bool exclusive)
    {
        if (m_exclusiveRoot != null)
            m_exclusiveRoot.SetActive(exclusive);
    }

    public bool IsExclusiveActive()
    {
        if (m_exclusiveRoot == null)
            return false;

        return m_exclusiveRoot.activeSelf;
    }
}
