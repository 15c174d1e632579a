/*
 * Tracks time-limited shop offers unlocked by triggers. On start and whenever the app regains
 * focus, it downloads the trigger list from the server. It then polls once a second until a
 * product list arrives through SetNebulaBlob, caches the products that triggers name, and rebuilds
 * the active triggers from the player profile. Active triggers are keyed by trigger id and mirror
 * the triggered and subsequent offers saved in PlayerProfile; remaining time is trigger time plus
 * duration minus the current Unix time. RegisterEvent listeners hear each trigger id that becomes
 * active, and BuyOffer and PurchaseCompleted bracket one purchase at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Zenject;

public class OfferTriggerManager : MonoBehaviour
{
    [SerializeField]
    private OfferTriggerResponseBlob m_response;

    [Inject]
    private GalvodorApiAdapter m_galvodorApiAdapter;

    [Inject]
    PlayerProfile m_playerProfile;

    /// <summary>
    /// Set by the most recent Awake and read through Instance by other components, such as the
    /// countdown UI.
    /// </summary>
    private static OfferTriggerManager ms_instance;
    /// <summary>
    /// contains trigger ids and offer ids
    /// </summary>
    private Dictionary<string, ActiveTriggers> m_activatedTriggers;
    /// <summary>
    /// Server products keyed by product id, holding only ids that some trigger names as its
    /// OfferId.
    /// </summary>
    private Dictionary<string, ShopManager.IapProduct> m_offersFromServer;
    /// <summary>
    /// Supplied from outside via SetNebulaBlob and set back to null by GetOffersFromServer once it
    /// has been read.
    /// </summary>
    private ShopManager.IapBlob m_nebulaBlob;
    private Action<string> m_newOfferEvent;
    private Action<bool> m_purchaseCompleteCalback;

    /// <summary>
    /// Trigger id of the offer being bought; cleared only after a successful purchase.
    /// </summary>
    private string m_triggerOfferToBuyId;

    private bool m_offersLoaded;

    /// <summary>
    /// Stops a second download from starting while one is in flight, e.g. when focus returns during
    /// the start-up fetch.
    /// </summary>
    private bool m_busy;
    /// <summary>
    /// True between BuyOffer and PurchaseCompleted; while it is set, further BuyOffer calls are
    /// ignored.
    /// </summary>
    private bool m_currentlyBuying;
    public static OfferTriggerManager Instance
    {
        get
        {
            return ms_instance;
        }
    }

    #region Unity Callbacks

    void Awake()
    {
        ms_instance = this;
        m_activatedTriggers = new Dictionary<string, ActiveTriggers>();
        m_offersFromServer = new Dictionary<string, ShopManager.IapProduct>();
    }

    void Start()
    {
        GetCurrentOffers();
    }

    /// <summary>
    /// Regaining focus fetches the triggers again, so offers that expired in the background are
    /// removed from the profile on the next cache pass.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            GetCurrentOffers();
        }
    }
    #endregion

    /// <summary>
    /// While a purchase is in flight the call does nothing and its callback is never invoked. The
    /// trigger id must be active, because its offer id is read directly from m_activatedTriggers.
    /// </summary>
    public void BuyOffer(string triggerId, Action<bool> callback)
    {
        if (!m_currentlyBuying)
        {
            m_currentlyBuying = true;
            m_triggerOfferToBuyId = triggerId;
            m_purchaseCompleteCalback = callback;
            ShopManager.GetInstance().BuyProduct(m_activatedTriggers[triggerId].OfferId, false);
        }
    }

    /// <summary>
    /// On success the trigger is dropped from the profile and the active set, so it no longer
    /// shows. On failure the id is kept and GetTriggeredOfferToBuy still returns it. The callback
    /// runs even if no purchase was in progress, and it is cleared so it fires at most once.
    /// </summary>
    public void PurchaseCompleted(bool success)
    {
        if (m_currentlyBuying)
        {
            m_currentlyBuying = false;
            if (!string.IsNullOrEmpty(m_triggerOfferToBuyId))
            {
                if (success)
                {
                    m_playerProfile.RemoveTriggeredOffer(m_triggerOfferToBuyId);
                    m_activatedTriggers.Remove(m_triggerOfferToBuyId);
                    m_triggerOfferToBuyId = string.Empty;
                }
            }
        }
        if (m_purchaseCompleteCalback != null)
        {
            m_purchaseCompleteCalback(success);
            m_purchaseCompleteCalback = null;
        }
    }

    public string GetTriggeredOfferToBuy()
    {
        return m_triggerOfferToBuyId;
    }

    /// <summary>
    /// Activates every trigger whose type matches the unlocked dance; an unknown dance name maps to
    /// OfferTriggerType.None and matches only triggers of that type.
    /// </summary>
    public void TriggerDanceOffer(string danceType)
    {
        List<OfferTrigger> offerTrigger = GetOfferTriggersFromDanceType(danceType);
        if (offerTrigger.Count > 0)
        {
            for (int i = 0; i < offerTrigger.Count; i++)
            {
                OfferTrigger trigger = offerTrigger[i];
                TriggerOffer(trigger);
            }
        }
    }

    /// <summary>
    /// Seconds left, clamped at zero: triggered at 1000 with a duration of 3600 gives 600 when now
    /// is 4000. A null or inactive id gives 0.
    /// </summary>
    public int GetRemainingTime(string triggerId)
    {
        int remainingTime = 0;
        if (triggerId != null && m_activatedTriggers.ContainsKey(triggerId))
        {
            remainingTime = m_activatedTriggers[triggerId].TriggerTime + m_activatedTriggers[triggerId].Duration - GetUtc();
            remainingTime = remainingTime >= 0 ? remainingTime : 0;
        }
        return remainingTime;
    }

    /// <summary>
    /// Picks the active trigger with the fewest seconds left, skipping expired ones. With none left
    /// it returns an empty string, and on a tie the first key found wins.
    /// </summary>
    public string GetLeastTimeTrigger()
    {
        int leastTime = int.MaxValue;
        string leastTimeTrigger = string.Empty;
        Dictionary<string, ActiveTriggers>.KeyCollection keys = m_activatedTriggers.Keys;
        foreach (string key in keys)
        {
            int trigTime = m_activatedTriggers[key].TriggerTime + m_activatedTriggers[key].Duration - GetUtc();
            if (trigTime > 0 && trigTime < leastTime)
            {
                leastTime = trigTime;
                leastTimeTrigger = key;
            }
        }
        return leastTimeTrigger;
    }

    /// <summary>
    /// Returns null when the trigger is not active or its product never arrived from the server.
    /// </summary>
    public ShopManager.IapProduct GetOffer(string triggerId)
    {
        ShopManager.IapProduct offer = null;
        if (m_activatedTriggers.ContainsKey(triggerId))
        {
            string offerId = m_activatedTriggers[triggerId].OfferId;
            if (m_offersFromServer.ContainsKey(offerId))
            {
                offer = m_offersFromServer[offerId];
            }
        }
        return offer;
    }

    public void SetNebulaBlob(ShopManager.IapBlob nebulaBlob)
    {
        m_nebulaBlob = nebulaBlob;
    }

    public void RegisterEvent(Action<string> newEvent)
    {
        m_newOfferEvent += newEvent;
    }

    public void UnregisterEvent(Action<string> newEvent)
    {
        m_newOfferEvent -= newEvent;
    }

    /// <summary>
    /// Expired entries are skipped here but left in m_activatedTriggers.
    /// </summary>
    public List<ActiveTriggers> GetActiveTriggers()
    {
        Dictionary<string, ActiveTriggers>.KeyCollection keys = m_activatedTriggers.Keys;
        List<ActiveTriggers> triggerList = new List<ActiveTriggers>();
        foreach (string key in keys)
        {
            if (GetRemainingTime(key) > 0)
            {
                triggerList.Add(m_activatedTriggers[key]);
            }
        }
        return triggerList;
    }

    private void GetCurrentOffers()
    {
        StartCoroutine(GetDataFromServer());
    }

    /// <summary>
    /// Products are cached before this runs, so TriggerOffer and TryAddTriggeredOffers can check
    /// m_offersFromServer. When the old-player path fires, saved and subsequent triggers are not
    /// restored in that pass.
    /// </summary>
    private void CacheTriggeredOffers()
    {
        if (!TryTriggerOfferForOldPlayers())
        {
            TryAddTriggeredOffers();
            TryTriggerSubsequentOffers();
        }
        m_offersLoaded = true;
    }

    /// <summary>
    /// A profile with no saved triggered or subsequent offers, but whose reward notifications
    /// include Charleston, starts the cycle from the InitialCycle trigger.
    /// </summary>
    private bool TryTriggerOfferForOldPlayers()
    {
        List<PlayerProfile.TriggeredOffer> triggeredOffers = m_playerProfile.GetTriggeredOffers();
        List<PlayerProfile.TriggeredOffer> subsequentOffers = m_playerProfile.GetSubsequentOffers();
        bool inventoryUnlocked = m_playerProfile.KV.InvRewardNotifications.Contains("Charleston");
        bool wasTriggered = false;
        if (triggeredOffers.Count == 0 && subsequentOffers.Count == 0)
        {
            if (inventoryUnlocked)
            {
                OfferTrigger subsequentTrigger = m_response.triggers.Find(x => x.TriggerType == OfferTriggerType.InitialCycle);
                TriggerSubsequentOffer(subsequentTrigger);
                wasTriggered = true;
            }
        }
        return wasTriggered;
    }

    private void TryAddTriggeredOffers()
    {
        List<PlayerProfile.TriggeredOffer> triggeredOffers = m_playerProfile.GetTriggeredOffers();
        if (triggeredOffers.Count > 0)
        {
            // Each saved offer is rebuilt with its original trigger time, so its countdown
            // continues from when it first fired.
            for (int i = triggeredOffers.Count - 1; i >= 0; --i)
            {
                PlayerProfile.TriggeredOffer triggeredOffer = triggeredOffers[i];
                OfferTrigger offerTrigger = GetOfferTrigger(triggeredOffer.TriggerId);
                // Saved ids that are no longer in the server's trigger list are skipped and left
                // in the profile.
                if (offerTrigger == null)
                {
                    continue;
                }
                ActiveTriggers activeTrigger = CreateActiveTrigger(offerTrigger, triggeredOffer.TriggerTime);
                int remTime = activeTrigger.TriggerTime + activeTrigger.Duration - GetUtc();
                // Expired entries leave both the profile and the active set: triggered at 1000
                // with a duration of 600 gives -100 when now is 1700, so that entry goes.
                if (remTime <= 0)
                {
                    m_playerProfile.RemoveTriggeredOffer(triggeredOffer.TriggerId);
                    if (m_activatedTriggers.ContainsKey(triggeredOffer.TriggerId))
                    {
                        m_activatedTriggers.Remove(triggeredOffer.TriggerId);
                    }
                }
                else if (m_offersFromServer.ContainsKey(offerTrigger.OfferId))
                {
                    // An entry that is already active is kept, but the event is raised again so
                    // listeners refresh.
                    if (!m_activatedTriggers.ContainsKey(triggeredOffer.TriggerId))
                    {
                        m_activatedTriggers.Add(triggeredOffer.TriggerId, activeTrigger);
                    }
                    RaiseNewOfferEvent(triggeredOffer.TriggerId);
                }
            }
        }
    }

    private void TryTriggerSubsequentOffers()
    {
        List<PlayerProfile.TriggeredOffer> offers = m_playerProfile.GetSubsequentOffers();
        for (int i = offers.Count - 1; i >= 0; --i)
        {
            PlayerProfile.TriggeredOffer offer = offers[i];
            OfferTrigger offerTrigger = GetOfferTrigger(offer.TriggerId);
            // A subsequent offer fires once its saved time plus the trigger's delay has passed;
            // saved at 1000 with a delay of 86400, it fires after 87400.
            if (offerTrigger != null && offer.TriggerTime + offerTrigger.Delay < GetUtc())
            {
                TriggerSubsequentOffer(offerTrigger);
            }
        }
    }

    /// <summary>
    /// Queues each follow-up trigger in the profile, stamped with the current time, which
    /// TryTriggerSubsequentOffers later compares against the delay.
    /// </summary>
    private void SaveSubsequentOffers(OfferTrigger trigger)
    {
        if (trigger.SubsequentTriggers != null && trigger.SubsequentTriggers.Count > 0)
        {
            for (int i = 0; i < trigger.SubsequentTriggers.Count; i++)
            {
                PlayerProfile.TriggeredOffer triggerOffer = CreateTriggeredOffer(trigger.SubsequentTriggers[i]);
                m_playerProfile.AddSubsequentTrigger(triggerOffer);
            }
        }
    }

    /// <summary>
    /// A trigger with no offer id acts as a group and recursively fires each of its subsequent
    /// triggers instead of an offer. Its pending profile entry is removed first.
    /// </summary>
    private void TriggerSubsequentOffer(OfferTrigger offerTrigger)
    {
        m_playerProfile.RemoveSubsequentTrigger(offerTrigger.TriggerId);
        if (string.IsNullOrEmpty(offerTrigger.OfferId))
        {
            List<string> subsequentTriggers = offerTrigger.SubsequentTriggers;
            for (int i = 0; i < subsequentTriggers.Count; i++)
            {
                OfferTrigger subsequentTrigger = GetOfferTrigger(subsequentTriggers[i]);
                TriggerSubsequentOffer(subsequentTrigger);
            }
        }
        else
        {
            TriggerOffer(offerTrigger);
        }
    }

    private void TriggerOffer(OfferTrigger offerTrigger)
    {
        // Does nothing if the product is unknown or the trigger is already active, so triggering
        // the same id again neither resets its timer nor queues its follow-ups twice.
        if (m_offersFromServer.ContainsKey(offerTrigger.OfferId) && !m_activatedTriggers.ContainsKey(offerTrigger.TriggerId))
        {
            PlayerProfile.TriggeredOffer triggerOffer = CreateTriggeredOffer(offerTrigger.TriggerId);
            ActiveTriggers activeTrigger = CreateActiveTrigger(offerTrigger, triggerOffer.TriggerTime);
            m_activatedTriggers.Add(offerTrigger.TriggerId, activeTrigger);

            // Persisting the start time lets TryAddTriggeredOffers restore the same countdown on a
            // later load.
            m_playerProfile.AddTriggeredOffer(triggerOffer);

            SaveSubsequentOffers(offerTrigger);
            RaiseNewOfferEvent(triggerOffer.TriggerId);
        }
    }
    private void RaiseNewOfferEvent(string triggerId)
    {
        if (m_newOfferEvent != null)
        {
            m_newOfferEvent(triggerId);
        }
    }

    private PlayerProfile.TriggeredOffer CreateTriggeredOffer(string triggerId)
    {
        PlayerProfile.TriggeredOffer triggerOffer = new PlayerProfile.TriggeredOffer();
        triggerOffer.TriggerId = triggerId;
        triggerOffer.TriggerTime = GetUtc();
        return triggerOffer;
    }

    private ActiveTriggers CreateActiveTrigger(OfferTrigger trigger, int triggerTime)
    {
        ActiveTriggers activeTrigger = new ActiveTriggers();
        activeTrigger.TriggerId = trigger.TriggerId;
        activeTrigger.OfferId = trigger.OfferId;
        activeTrigger.TriggerTime = triggerTime;
        activeTrigger.Duration = trigger.Duration;
        return activeTrigger;
    }

    private List<OfferTrigger> GetOfferTriggersFromDanceType(string danceType)
    {
        OfferTriggerType triggerType = DanceTypeToTriggerType(danceType);

        List<OfferTrigger> selectedTriggers = new List<OfferTrigger>();
        List<OfferTrigger> triggers = m_response.triggers;
        for (int i = 0; i < triggers.Count; i++)
        {
            if (triggers[i].TriggerType == triggerType)
            {
                selectedTriggers.Add(triggers[i]);
            }
        }
        return selectedTriggers;
    }

    private OfferTriggerType DanceTypeToTriggerType(string danceType)
    {
        OfferTriggerType triggerType = OfferTriggerType.None;
        switch (danceType)
        {
            case "Quickstep": triggerType = OfferTriggerType.QuickstepUnlock; break;
            case "Jive": triggerType = OfferTriggerType.JiveUnlock; break;
            case "Tango": triggerType = OfferTriggerType.TangoUnlock; break;
            case "Salsa": triggerType = OfferTriggerType.SalsaUnlock; break;
            case "VWaltz": triggerType = OfferTriggerType.WaltzUnlock; break;
            case "Charleston": triggerType = OfferTriggerType.CharlestonUnlock; break;
        }
        return triggerType;
    }

    /// <summary>
    /// Unix seconds from the game's clock; all trigger times, durations and delays are compared in
    /// this unit.
    /// </summary>
    private int GetUtc()
    {
        return GameManager.GetCurrentTime().GetUnixTimestamp();
    }

    /// <summary>
    /// Returns null for an unknown id. Most callers dereference the result without checking.
    /// </summary>
    private OfferTrigger GetOfferTrigger(string triggerId)
    {
        // Linear search; the first trigger with a matching id wins.
        OfferTrigger offerTrigger = null;
        List<OfferTrigger> offerTriggers = m_response.triggers;
        for (int i = 0; i < offerTriggers.Count; i++)
        {
            if (offerTriggers[i].TriggerId == triggerId)
            {
                offerTrigger = offerTriggers[i];
                break;
            }
        }
        return offerTrigger;
    }

    private IEnumerator GetDataFromServer()
    {
        // A call made while a download is running returns at once without fetching.
        if (!m_busy)
        {
            m_busy = true;

            var operation = m_galvodorApiAdapter.Download("/offers", m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
            yield return BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(operation);
            // Cleared before parsing, so a failed or unparsable response still allows the next
            // fetch.
            m_busy = false;
            OfferTriggerResponseBlob response = operation.DeserializeResponse<OfferTriggerResponseBlob>();
            if (response != null)
            {
                if (response.success)
                {
                    // An unsuccessful or unparsable response keeps the previous trigger list.
                    m_response = response;
                    StartCoroutine(GetOffersFromServer());
                }
            }
        }
    }

    private IEnumerator GetOffersFromServer()
    {
        yield return null;
        bool success = false;
        // Loops until a successful blob is processed. An unsuccessful blob is discarded and the
        // loop waits for another, so this coroutine keeps polling every second until one arrives.
        while (!success)
        {
            if (m_nebulaBlob != null)
            {
                if (m_nebulaBlob.success)
                {
                    CacheAllOffers();
                    CacheTriggeredOffers();
                    success = true;
                }
                m_nebulaBlob = null;
            }
            else
            {
                yield return new WaitForSeconds(1);
            }
        }
    }

    private void CacheAllOffers()
    {
        List<ShopManager.IapProduct> availableOffers = new List<ShopManager.IapProduct>();
        // Sorts each product three ways. Products named as a trigger's OfferId are cached, and
        // marked as a discount when that trigger names an original id. Products named only as some
        // trigger's OfferOriginalId go to the shop but are not cached, and all others are dropped.
        foreach (ShopManager.IapProduct iap in m_nebulaBlob.iaps)
        {
            OfferTrigger offer = m_response.triggers.Find(x => x.OfferId == iap.id);
            if (offer != null)
            {
                // The first cached instance of a product id is kept; later downloads do not
                // overwrite it.
                if (!m_offersFromServer.ContainsKey(iap.id))
                {
                    if (!string.IsNullOrEmpty(offer.OfferOriginalId))
                    {
                        iap.idOriginal = offer.OfferOriginalId;
                        iap.offerDiscount = true;
                    }

                    m_offersFromServer.Add(iap.id, iap);
                }
                availableOffers.Add(iap);
            }
            else if (m_response.triggers.Find(x => x.OfferOriginalId == iap.id) != null)
            {
                availableOffers.Add(iap);
            }
        }
        ShopManager.GetInstance().UpdateTriggeredOffers(availableOffers);
    }

    /// <summary>
    /// Shape of the /offers response that GetDataFromServer deserializes and stores in m_response.
    /// </summary>
    [Serializable]
    class OfferTriggerResponseBlob
    {
        public bool success;
        public List<OfferTrigger> triggers;
    }
}
