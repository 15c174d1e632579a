/*
 * Starts a gacha from a button, either directly with Trigger or through the buy-confirmation
 * panels with ConfirmPurchase. Both refuse while a purchase is in progress or inside the debounce
 * window. They then block input through the canvas group and ask the gacha API to run, with
 * Succeeded and Failed as callbacks. Succeeded clears the progress flag and starts the debounce.
 * Failed clears it, shows the purchase-failed panel and raises m_onPurchaseFailed on the next
 * Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// NOTE: The ms_member variables are static to:
// - prevent the GachaTrigger buttons from being mashed which multiplies events to be sent
// - prevent multiple gacha windows from issuing requests at varying speeds
public class GachaTrigger : MonoBehaviour
{
    public GachaType m_gachaType;
    public CanvasGroup m_canvasGroup;
    public UnityEvent m_onPurchaseFailed;
    static bool ms_inProgress;
    /// <summary>
    /// Unix seconds; IsReady is true only once the clock is past this value.
    /// </summary>
    static int ms_debounceUntilUtc;
    const int ms_debounceSeconds = 5;
    /// <summary>
    /// Frames left before m_onPurchaseFailed fires; 0 means nothing is pending.
    /// </summary>
    int m_onPurchaseFailedDelay = 0;

    PanelDataBuyConfirmationAccess m_buyConfirmation =
        new PanelDataBuyConfirmationAccess();

    PanelDataNotEnoughCurrencyAccess m_notEnoughCurrency =
        new PanelDataNotEnoughCurrencyAccess();

    PanelDataPurchaseFailedAccess m_purchaseFailed =
        new PanelDataPurchaseFailedAccess();

    /// <summary>
    /// Turning off blocksRaycasts stops the canvas group's UI from receiving clicks while a
    /// purchase runs.
    /// </summary>
    void DisableInput()
    {
        if(m_canvasGroup != null)
        {
            m_canvasGroup.blocksRaycasts = false;
        }
    }

    void EnableInput()
    {
        if(m_canvasGroup != null)
        {
            m_canvasGroup.blocksRaycasts = true;
        }
    }

    int GetUtc()
    {
        int utc = GameManager.GetCurrentTime().GetUnixTimestamp();
        return utc;
    }

    bool IsInProgress()
    {
        return ms_inProgress;
    }

    void StartProgress()
    {
        ms_inProgress = true;
    }

    void StopProgress()
    {
        ms_inProgress = false;
    }

    /// <summary>
    /// The comparison is strict: after a success at 1000 the debounce lasts until 1005, so the next
    /// purchase is accepted from second 1006.
    /// </summary>
    bool IsReady()
    {
        return GetUtc() > ms_debounceUntilUtc;
    }

    void StartDebounce()
    {
        ms_debounceUntilUtc = GetUtc() + ms_debounceSeconds;
    }

    void Update()
    {
        // Failed sets this to 1, so the event fires on the following Update, after the failure
        // callback has returned.
        if(m_onPurchaseFailedDelay > 0)
        {
            m_onPurchaseFailedDelay -= 1;
            if (m_onPurchaseFailedDelay == 0)
            {
                m_onPurchaseFailed.Invoke();
            }
        }
    }

    /// <summary>
    /// Asks the gacha API for this bag type's price, used when building the confirmation and
    /// failure panels.
    /// </summary>
    int GetPurchasePrice()
    {
        return GameManager.Instance.m_galvodorApiGacha.
            GetRequiredCurrency(m_gachaType);
    }

    // If the gacha requires payment, issues the call to trigger it immediately
    public void Trigger()
    {
        if(IsInProgress() || !IsReady())
        {
            return;
        }

        StartProgress();
        DisableInput();
        MakePurchase();
    }

    // If the gacha requires payment, checks and confirms with user before
    // triggering it
    public void ConfirmPurchase(GameObject panelDataObject)
    {
        if(IsInProgress() || !IsReady())
        {
            return;
        }

        // All three panel accessors are filled from the same object before the helper chooses
        // which panel to show.
        m_buyConfirmation.
            SetFromObjectContainingPanelData(panelDataObject);

        m_notEnoughCurrency.
            SetFromObjectContainingPanelData(panelDataObject);

        m_purchaseFailed.
            SetFromObjectContainingPanelData(panelDataObject);

        int purchasePrice = GetPurchasePrice();
        bool transient = false;
        bool growIfNecessary = false;
        bool claimDoubleCurrency = true;

        var helper = PurchasePanelsHelper.Purchase(m_buyConfirmation,
                                                   m_notEnoughCurrency,
                                                   purchasePrice,
                                                   transient,
                                                   growIfNecessary,
                                                   claimDoubleCurrency,
                                                   MakePurchase,
                                                   "gacha");

        // A null helper means no panel was opened, so the progress flag and input are left
        // untouched.
        if(helper != null)
        {
            StartProgress();
            DisableInput();

            helper.SetPanelCancelledCallback(PanelCancelled);

            // The confirmation-screen event is sent only when a visible buy-confirmation panel is
            // up.
            if(helper.IsBuyConfirmationPanel() && !helper.IsSubPanelHidden())
            {
                Dictionary<string, object> values =
                    new Dictionary<string, object>()
                    {
                        {"gacha_bag", m_gachaType.ToString()}
                    };

                AnalyticsManager.Instance.SendAnalytics(
                    "gachaConfirmationScreen",
                    values);
            }
        }
    }

    /// <summary>
    /// Passed to the purchase helper as the action to run when the player confirms; returns whether
    /// the API accepted the request.
    /// </summary>
    bool MakePurchase()
    {
        bool purchaseInitiatedSuccessfully =
            GameManager.Instance.m_galvodorApiGacha.
            TriggerGacha(m_gachaType, Succeeded, Failed);

        return purchaseInitiatedSuccessfully;
    }

    /// <summary>
    /// Cancelling any opened panel releases the lock and the input block.
    /// </summary>
    void PanelCancelled()
    {
        StopProgress();
        EnableInput();
    }

    void Succeeded()
    {
        // Free and advert bag types also add one to the daily challenge for collecting a free bag.
        if (m_gachaType == GachaType.Advert ||
            m_gachaType == GachaType.VIPAdvert ||
            m_gachaType == GachaType.VIPFree ||
            m_gachaType == GachaType.Free)
        {
            DailyChallengeManager.Progress(DailyChallengeEntries.Challenge.CollectFreeBagFromSonia, 1);
        }

        StartDebounce();
        StopProgress();
        EnableInput();
    }

    void Failed()
    {
        StopProgress();
        EnableInput();
        m_onPurchaseFailedDelay = 1;

        int purchasePrice = GetPurchasePrice();
        var helper = PurchasePanelsHelper.PurchaseFailed(m_purchaseFailed,
                                                         purchasePrice);

        if(helper != null)
        {
            // While the failure panel is open, the lock and input block are held again until it is
            // cancelled.
            StartProgress();
            DisableInput();
            helper.SetPanelCancelledCallback(PanelCancelled);
        }
    }

    /// <summary>
    /// Returns whether the object was active in the hierarchy before the change, or false for a
    /// null object.
    /// </summary>
    static bool SetActiveHelper(GameObject o, bool active)
    {
        if(o == null)
            return false;

        bool old = o.activeInHierarchy;

        o.SetActive(active);

        return old;
    }

    /// <summary>
    /// Hands the first-time gacha straight to the API, without the progress lock, debounce or input
    /// blocking.
    /// </summary>
    public void TriggerGachaFTUE()
    {
        GameManager.Instance.m_galvodorApiGacha.TriggerGachaFtue();
    }
};
