/*
 * Drives a limited-stock exclusive offer: it fetches the current and upcoming offer from the
 * server, shows a top-bar button with the remaining count, fills a panel with a stock slider and
 * item thumbnail, and runs the purchase request. GetExclusives stores the response in
 * m_currentExclusives, then runs SetupExclusive, UpdateExclusive and CheckExclusive in that order.
 * CheckExclusive starts a GetRemaining poller that refreshes the purchased count every 60 seconds
 * while stock is left. Both requests share m_syncBlock so they do not run at once. Update polls
 * the thumbnail load and refetches once the upcoming offer's start time passes, and FixedUpdate
 * animates the slider down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;

using Zenject;

public class Exclusives : MonoBehaviour
{
    [InjectAttribute] private GalvodorApiAdapter m_galvodorApiAdapter;
    [InjectAttribute] private PlayerProfile m_playerProfile;
    [InjectAttribute] private PlayerInventory m_playerInventory;

    /// <summary>
    /// Set by the first instance to run Start; later instances destroy their own game object.
    /// </summary>
    private static Exclusives m_instance;

    [Header("Button")]
    [SerializeField] private GameObject m_button;
    [SerializeField] private Animator m_buttonAnimator;
    [SerializeField] private GameObject m_buttonRemaining;
    [SerializeField] private Text m_buttonRemainingText;

    [Header("Panel")]
    [SerializeField] private Slider m_slider;
    [SerializeField] private DynamicLocalize m_sliderLocalize;
    [SerializeField] private float m_lerpTime = 1;
    [SerializeField] private Image m_itemImage;
    [SerializeField] private DynamicLocalize m_itemDescription;
    [SerializeField] private GameObject m_buyButton;

    private SyncBlock m_syncBlock = new SyncBlock();
    /// <summary>
    /// Last successful /exclusives/current response; null until the first fetch succeeds, which is
    /// what the public getters and Update test for.
    /// </summary>
    private ExclusiveResponseBlob m_currentExclusives;
    /// <summary>
    /// Offer and remaining count snapshotted when a purchase starts, so the request and its
    /// analytics use them even if a refetch replaces m_currentExclusives meanwhile.
    /// </summary>
    private ExclusiveOffer m_purchasing;
    private int m_purchasingRemaining;
    /// <summary>
    /// limit minus purchased of the current offer; for example limit 50 with 12 purchased gives 38.
    /// </summary>
    private int m_remaining;
    /// <summary>
    /// Loop condition of the GetRemaining poller; UpdateExclusive sets it to whether stock remains,
    /// so polling ends once the offer sells out.
    /// </summary>
    private bool m_currentlyChecking;

    /// <summary>
    /// Offer id the running poller watches; CheckExclusive compares against it so refetching the
    /// same offer does not start a second poller.
    /// </summary>
    private string m_currentID;
    private IEnumerator m_currentChecker;
    private CharacterCustomisationLink m_character;
    private TextureAsset m_pngAsset;
    /// <summary>
    /// Starts true so RenderThumbnail does nothing until GetThumbnail requests a texture.
    /// </summary>
    private bool m_thumbnailLoaded = true;

    /// <summary>
    /// Slider animation state: while set, FixedUpdate moves the slider from m_lastItemCount to
    /// m_remaining over m_lerpTime seconds counted from m_timeStartedLerp.
    /// </summary>
    private bool m_isLerping;
    private float m_timeStartedLerp;
    private float m_lastItemCount;

    /// <summary>
    /// Seconds left before Update may refetch again after the upcoming offer's start time has
    /// passed.
    /// </summary>
    private float m_timeOutForExclusive;

    /// <summary>
    /// Name from the last recipe GetThumbnail found; it is not cleared when a lookup fails, so it
    /// can keep an older item's name.
    /// </summary>
    private string m_exclusiveName;

    private PanelDataBuyConfirmationAccess m_buyConfirmation = new PanelDataBuyConfirmationAccess();
    private PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency = new PanelDataNotEnoughCurrencyAccess();
    private PanelDataPurchaseFailedAccess m_purchaseFailed = new PanelDataPurchaseFailedAccess();

    public static Exclusives Instance { get { return m_instance; } }

    [Serializable]
    public class ExclusiveOffer
    {
        public string id;
        public string item;
        public int limit;
        /// <summary>
        /// A value of -1 means the time was not supplied; Update only schedules a refetch when
        /// next.startTime is above zero, and GetNextTime compares it with a Unix timestamp.
        /// </summary>
        public int startTime = -1;
        public int endTime = -1;
        public int cost = -1;
    }

    [Serializable]
    public class ExclusiveState
    {
        public int purchased;
    }

    [Serializable]
    public class ExclusiveResponseBlob
    {
        /// <summary>
        /// current is the offer on sale now and next the upcoming one; an empty id marks either as
        /// absent.
        /// </summary>
        public ExclusiveOffer current;
        public ExclusiveState currentState;
        public ExclusiveOffer next;
        public bool success;
    }

    public class RemainingResponseBlob
    {
        public ExclusiveState state;
        public bool success;
    }

    public class PurchaseResponseBlob
    {
        public bool success;
    }

    private void Start()
    {
        if (m_instance == null)
        {
            m_instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        m_button.SetActive(false);
        // The fetch runs on the OffNodeCoroutine host rather than on this component.
        OffNodeCoroutine.Instance.StartCoroutine(GetExclusives());
    }

    private void CheckExclusive()
    {
        // Only a new non-empty current id replaces the poller; the same id seen again on a refetch
        // leaves the running poller alone.
        if (string.IsNullOrEmpty(m_currentExclusives.current.id) == false && m_currentID != m_currentExclusives.current.id)
        {
            if (m_currentChecker != null)
            {
                // Stops the old poller on the shared host that started it.
                OffNodeCoroutine.Instance.StopCoroutine(m_currentChecker);
            }
            m_currentID = m_currentExclusives.current.id;
            m_currentChecker = GetRemaining(m_currentID);
            OffNodeCoroutine.Instance.StartCoroutine(m_currentChecker);
        }
    }

    private IEnumerator GetExclusives()
    {
        SyncBlock.Locker locker = new SyncBlock.Locker();
        // Waits for the shared block so this request and a GetRemaining poll never overlap; the
        // block is released at the end whether or not the response succeeded.
        yield return locker.Lock(m_syncBlock, "GetExclusives");

        GalvodorApiOperation operation = m_galvodorApiAdapter.Download("/exclusives/current", m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
        yield return OffNodeCoroutine.Instance.StartCoroutine(operation);

        ExclusiveResponseBlob response = operation.DeserializeResponse <ExclusiveResponseBlob>();

        if (response != null && response.success)
        {
            m_currentExclusives = response;
            m_remaining = m_currentExclusives.current.limit - m_currentExclusives.currentState.purchased;
            SetupExclusive();
            UpdateExclusive();
            // Order matters: UpdateExclusive sets m_currentlyChecking before CheckExclusive starts
            // the poller, whose loop exits at once if the flag is false.
            CheckExclusive();
        }

        locker.Unlock();
    }

    private IEnumerator GetRemaining(string watchID)
    {
        while (m_currentlyChecking)
        {
            // Waits a full minute before each poll, so the first check comes 60 seconds after the
            // poller starts; the loop condition is read again only after the wait and the request.
            yield return new WaitForSeconds(60);

            SyncBlock.Locker locker = new SyncBlock.Locker();
            yield return locker.Lock(m_syncBlock, "GetRemaining");

            GalvodorApiOperation operation = m_galvodorApiAdapter.Download("/exclusives/watch/" + watchID, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
            yield return StartCoroutine(operation);

            RemainingResponseBlob response = operation.DeserializeResponse<RemainingResponseBlob>();

            if (response != null && response.success)
            {
                // Only the purchased count is replaced; the offer itself, including its limit,
                // stays from the last full fetch.
                m_currentExclusives.currentState = response.state;
                m_remaining = m_currentExclusives.current.limit - m_currentExclusives.currentState.purchased;
                UpdateExclusive();
            }

            locker.Unlock();
        }
    }

    private void SetupExclusive()
    {
        // Must be set before GetThumbnail, which looks items up in this character's data.
        m_character = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;

        // Three display states: an offer on sale, an upcoming offer with the slider pinned full
        // and no buy button, or nothing, which hides the top-bar button.
        if (string.IsNullOrEmpty(m_currentExclusives.current.id) == false)
        {
            m_button.SetActive(true);

            m_slider.maxValue = m_currentExclusives.current.limit;
            m_slider.value = m_remaining;

            m_itemDescription.SetTerm("EXCLUSIVES_POPUP_CONTENT");
            // The slider label switches to the sold-out term once m_remaining reaches zero or
            // below.
            m_sliderLocalize.SetTerm(m_remaining > 0 ? "EXCLUSIVES_POPUP_AMOUNT_REMAINING" : "SOLD_OUT");

            GetThumbnail(m_currentExclusives.current.item);

            m_buyButton.SetActive(m_remaining > 0);
        }
        else if (string.IsNullOrEmpty(m_currentExclusives.next.id) == false)
        {
            m_button.SetActive(true);

            m_slider.maxValue = 1;
            m_slider.value = 1;

            m_itemDescription.SetTerm("EXCLUSIVE_ITEM_SOON");
            m_sliderLocalize.SetTerm("EXCLUSIVES_POPUP_STARTS_IN");

            GetThumbnail(m_currentExclusives.next.item);

            m_buyButton.SetActive(false);
        }
        else
        {
            m_button.SetActive(false);

            m_slider.maxValue = 1;
            m_slider.value = 1;

            m_sliderLocalize.SetTerm("POPUP_COMING_SOON_HEADER");

            m_buyButton.SetActive(false);
        }
    }

    public void RefreshTopBarButtonEnable()
    {
        // Applies the same visibility rule as SetupExclusive without touching the panel; the
        // button stays hidden while no response has arrived.
        bool enableButton = false;

        if (m_currentExclusives != null)
        {
            if (string.IsNullOrEmpty(m_currentExclusives.current.id) == false)
            {
                enableButton = true;
            }
            else if (string.IsNullOrEmpty(m_currentExclusives.next.id) == false)
            {
                enableButton = true;
            }
        }

        m_button.SetActive(enableButton);
    }

    private void UpdateExclusive()
    {
        m_currentlyChecking = m_remaining > 0;

        UpdateButton();
        UpdatePanel();
    }

    private void UpdateButton()
    {
        // The count badge and Notification trigger show only while the current offer has stock;
        // otherwise the badge is hidden and Normal is triggered.
        if (string.IsNullOrEmpty(m_currentExclusives.current.id) == false && m_remaining > 0)
        {
            m_buttonRemaining.SetActive(true);
            m_buttonRemainingText.text = m_remaining.ToString();
            m_buttonAnimator.SetTrigger("Notification");
        }
        else
        {
            m_buttonRemaining.SetActive(false);
            m_buttonRemainingText.text = "!";
            m_buttonAnimator.SetTrigger("Normal");
        }
    }

    private void UpdatePanel()
    {
        if (string.IsNullOrEmpty(m_currentExclusives.current.id) == false)
        {
            // Only a drop in stock starts an animation, from the slider's present value; for
            // example slider 40 and remaining 38 animate from 40 to 38.
            if (m_slider.value > m_remaining)
            {
                m_isLerping = true;
                m_timeStartedLerp = Time.time;
                m_lastItemCount = m_slider.value;
            }

            m_buyButton.SetActive(m_remaining > 0);
        }
        else
        {
            m_buyButton.SetActive(false);
        }
    }

    private void FixedUpdate()
    {
        if (m_isLerping)
        {
            float timeSinceStarted = Time.time - m_timeStartedLerp;
            float percentageComplete = timeSinceStarted / m_lerpTime;

            // With m_lerpTime 1, a start of 40 and remaining 38, after 0.5 s the slider shows 39;
            // Mathf.Lerp clamps the fraction, so the last step lands exactly on m_remaining.
            m_slider.value = Mathf.Lerp(m_lastItemCount, m_remaining, percentageComplete);

            if (percentageComplete >= 1.0f)
            {
                m_isLerping = false;
            }
        }
    }

    public int GetNextTime()
    {
        int currentTime = GameManager.GetCurrentTime().GetUnixTimestamp();
        int showExclusiveTime = m_currentExclusives.next.startTime - currentTime;

        // Seconds until the upcoming offer starts, clamped at zero; start 1000 and now 940 give
        // 60, while start 900 gives 0.
        return showExclusiveTime <= 0 ? 0 : showExclusiveTime;
    }

    public void PurchaseExclusiveItem(GameObject panelDataObject)
    {
        // Nothing to buy before the first successful fetch.
        if (m_currentExclusives == null || m_currentExclusives.current == null)
        {
            return;
        }

        // Setup buy confirmation panel data.
        m_buyConfirmation.SetFromObjectContainingPanelData(panelDataObject);

        // Setup not enough currency panel data.
        m_notEnoughCurrency.SetFromObjectContainingPanelData(panelDataObject);

        // Setup purchase failed panel data.
        m_purchaseFailed.SetFromObjectContainingPanelData(panelDataObject);

        m_purchasing = m_currentExclusives.current;
        m_purchasingRemaining = m_remaining;

        int costAmount = m_currentExclusives.current.cost;

        bool preserveAmount = false;
        bool hideAmount1 = false;
        bool useDefaultInstructions = true;
        // MakePurchase is handed to the helper as the action that starts the server request, with
        // the offer's cost as the price.
        PurchasePanelsHelper purchaseHelper = PurchasePanelsHelper.Purchase(
            m_buyConfirmation,
            m_notEnoughCurrency,
            costAmount,
            preserveAmount,
            hideAmount1,
            useDefaultInstructions,
            MakePurchase,
            "gacha");

        if ((purchaseHelper != null) && purchaseHelper.IsBuyConfirmationPanel() && !purchaseHelper.IsSubPanelHidden())
        {
        }
    }

    private bool MakePurchase()
    {
        StartCoroutine(PurchaseExclusiveProcess());
        // Returns true as soon as the request coroutine starts; the purchase outcome is not
        // reported through this value.
        return true;
    }

    private IEnumerator PurchaseExclusiveProcess()
    {
        if (m_purchasing == null)
        {
            yield break;
        }

        // POSTs an empty JSON body to the purchase route for the snapshotted offer id.
        GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", "/exclusives/purchase/" + m_purchasing.id, "{}", m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

        PurchaseResponseBlob response = operation.DeserializeResponse<PurchaseResponseBlob>();

        if (response != null && response.success)
        {
            Dictionary<string, object> analyticsEvent = new Dictionary<string, object>
            {
                { "gem_balance", m_playerProfile.HardCurrency },
                { "gems_out", m_purchasing.cost },
                { "accessory_id", m_purchasing.item },
                { "remaining", m_purchasingRemaining }
            };

            AnalyticsManager.Instance.SendAnalytics("purchaseExclusive", analyticsEvent);

            // Builds a one-item bundle holding quantity 1 of the bought item for TriggerBundle.
            ShopManager.IapProduct currentItem = new ShopManager.IapProduct();
            currentItem.items = new System.Collections.Generic.List<ShopManager.IapItem>();

            ShopManager.IapItem item = new ShopManager.IapItem();
            item.quantity = 1;
            item.type = m_purchasing.item;

            currentItem.items.Add(item);
            // Inventory is synced with the server before the bundle is triggered.
            yield return StartCoroutine(m_playerInventory.Sync());

            GameManager.Instance.m_galvodorApiGacha.TriggerBundle(currentItem);

            analyticsEvent = new Dictionary<string, object>
                {
                    { "gem_balance", m_playerProfile.HardCurrency },
                    { "gems_out", m_currentExclusives.current.cost },
                    { "accessory_id", m_currentExclusives.current.item },
                    { "remaining", m_currentExclusives.current.limit - m_currentExclusives.currentState.purchased }
                };
            SeldeVik.BratazoHelper.PurchaseExclusive(analyticsEvent);
        }

        // Runs after success and failure alike, so the remaining count and offer state are
        // refreshed from the server either way.
        StartCoroutine(GetExclusives());
    }

    /// <summary>
    /// Supplies values for localisation placeholders; AMOUNT with 38 remaining of 50 appends 38/50,
    /// and any other variable appends nothing.
    /// </summary>
    public void I2TagValue(string variable, StringBuilder builder)
    {
        switch (variable)
        {
            case "AMOUNT":
                builder.Append(m_remaining + "/" + m_currentExclusives.current.limit);
                break;

            case "COST":
                builder.Append(m_currentExclusives.current.cost.ToString());
                break;

            case "EXCLUSIVE_ITEM":
                builder.Append(GetItemName());
                break;
        }
    }

    private string GetItemName()
    {
        if (string.IsNullOrEmpty(m_exclusiveName) == false)
        {
            return m_exclusiveName;
        }

        // Fallback when no recipe name has been found.
        return "exclusive item";
    }

    private void Update()
    {
        // Polled every frame so the thumbnail appears as soon as its asset finishes loading.
        RenderThumbnail();

        // Once the upcoming offer's start time has passed, refetches at most every 60 seconds
        // until a response no longer carries that past start time.
        if (m_timeOutForExclusive <= 0)
        {
            if (m_currentExclusives != null && m_currentExclusives.next.startTime > 0 && GetNextTime() <= 0)
            {
                m_timeOutForExclusive = 60;
                StartCoroutine(GetExclusives());
            }
        }
        else
        {
            m_timeOutForExclusive -= Time.deltaTime;
        }

        // Hides the button if the checking flag is set while no response is held.
        if (m_currentlyChecking && m_currentExclusives == null)
        {
            m_currentlyChecking = false;
            m_button.SetActive(false);
        }
    }

    private void GetThumbnail(string itemID)
    {
        string thumbnailId = string.Empty;

        // Strips digits and hyphens to get the item category, for example SHOES-12 becomes SHOES;
        // an id with no matching case leaves recipe null.
        string tag = Regex.Replace(itemID, @"[\d-]", string.Empty);

        CustomDataBase recipe = null;

        switch (tag)
        {
            case "SHOES":
                m_character.Data.m_shoes.TryGetShoe(itemID, out ShoesRecipe shoe);
                recipe = shoe;
                break;
            case "HAIRCLR":
                m_character.Data.m_hair.TryGetHairColour(itemID, out HairColorRecipe hairColor);
                recipe = hairColor;
                break;
            case "HAIR":
                m_character.Data.m_hair.TryGetHair(itemID, out HairRecipe hair);
                recipe = hair;
                break;
            case "MAKEUP":
                m_character.Data.m_makeup.TryGetItem(itemID, out MakeupRecipe item);
                recipe = item;
                break;
            case "AMULET":
                m_character.Data.m_amulets.TryGetAmulet(itemID, out AccessoryRecipe amulet);
                recipe = amulet;
                break;
            case "ACCESSORY":
                m_character.Data.m_accessories.TryGetAccessory(itemID, out AccessoryRecipe accessory);
                recipe = accessory;
                break;
            case "EYECLR":
                m_character.Data.m_head.TryGetEyeColor(itemID, out EyeColorRecipe eyeColor);
                recipe = eyeColor;
                break;
            case "CLOTHES":
                m_character.Data.m_clothes.TryGetItem(itemID, out ClothingRecipe clothing);
                recipe = clothing;
                break;
        }

        // Without a recipe the name and thumbnail are left as they were.
        if (recipe != null)
        {
            thumbnailId = recipe.m_thumbnail;
            m_exclusiveName = recipe.m_name;
        }

        if (string.IsNullOrEmpty(thumbnailId) == false)
        {
            m_thumbnailLoaded = false;
            m_pngAsset = new TextureAsset(thumbnailId);
            // Called at once in case the asset is already loaded; otherwise Update keeps retrying.
            RenderThumbnail();
        }
    }

    private void RenderThumbnail()
    {
        // Runs only while a requested thumbnail is pending; if the asset yields no texture the
        // flag stays false and the check repeats each frame.
        if (!m_thumbnailLoaded && m_pngAsset != null && m_pngAsset.IsDone())
        {
            Texture texture = null;
            texture = m_pngAsset.GetAsset() as Texture;

            if (texture != null)
            {
                // The sprite covers the whole texture with its pivot at the centre.
                m_itemImage.sprite = Sprite.Create(texture as Texture2D,
                                                    new Rect(0, 0, texture.width, texture.height),
                                                    new Vector2(0.5f, 0.5f));
                m_thumbnailLoaded = true;
            }
        }
    }

    public string GetCurrentExclusiveItemId()
    {
        if (m_currentExclusives != null)
        {
            return m_currentExclusives.current.item;
        }

        // Empty until the first successful fetch.
        return string.Empty;
    }

    public string GetNextExclusiveItemId()
    {
        if (m_currentExclusives != null)
        {
            return m_currentExclusives.next.item;
        }

        return string.Empty;
    }
}
