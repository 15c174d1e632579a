/*
 * Wraps a single Tapjoy offer wall placement and the player's virtual currency balance held there.
 * Initialise asks DeltaDNA whether the wall may be shown, fetches the balance and requests
 * placement content. While the component is enabled, the SDK's static events update the loaded
 * flag and the cached balance and are re-raised as this class's own events. Closing the wall
 * triggers a delayed balance fetch and a fresh content request, and spending hands the spent
 * amount back through a stored callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;
using UnityEngine;
using BRIBERO;

public class OfferWall : MonoBehaviour
{
    [SerializeField]
    private string m_offerWallPlacementTag;

    private static OfferWall s_instance;

    public int CurrentBalance { get { return m_currentBalance; } }

    private Action<int> m_onSpentCurrencyCallback;
    private TapjoyUnity.TJPlacement m_offerWallPlacement;
    private bool m_initialised;
    private bool m_offersAreLoaded;
    private bool m_requestedEngagement;
    private int m_currentBalance;

    public static OfferWall Instance => s_instance;

    public event Action OnOffersLoaded;
    public event Action<bool> OnOfferwallAbTest;
    public event Action OnBalance;
    public event Action OnOfferWallClosed;

    public bool AllowedToShowOfferWall { get; private set; }

    /// <summary>
    /// The first instance becomes the shared one, and any later instance removes this component at
    /// once.
    /// </summary>
    private void Awake()
    {
        if (s_instance == null)
        {
            s_instance = this;
        }
        else
        {
            DestroyImmediate(this);
        }
    }

    /// <summary>
    /// Returning to the app refreshes the balance only after Initialise has run, and not while
    /// loaded offers are waiting to be shown.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus && m_initialised && !m_offersAreLoaded)
        {
            TapjoyUnity.Tapjoy.GetCurrencyBalance();
        }
    }

    /// <summary>
    /// Handlers are tied to the enable state, so balance and placement responses that arrive while
    /// the component is disabled are not handled.
    /// </summary>
    private void OnEnable()
    {
        TapjoyUnity.TJPlacement.OnContentReady += HandlePlacementContentReady;
        TapjoyUnity.TJPlacement.OnContentDismiss += HandlePlacementContentDismiss;
        TapjoyUnity.Tapjoy.OnGetCurrencyBalanceResponse += HandleGetCurrencyBalanceResponse;
        TapjoyUnity.Tapjoy.OnGetCurrencyBalanceResponseFailure += HandleGetCurrencyBalanceResponseFailure;
        TapjoyUnity.Tapjoy.OnSpendCurrencyResponse += SpendCurrencySuccess;
        TapjoyUnity.Tapjoy.OnSpendCurrencyResponseFailure += SpendCurrencyFailed;
    }

    private void OnDisable()
    {
        TapjoyUnity.TJPlacement.OnContentReady -= HandlePlacementContentReady;
        TapjoyUnity.TJPlacement.OnContentDismiss -= HandlePlacementContentDismiss;
        TapjoyUnity.Tapjoy.OnGetCurrencyBalanceResponse -= HandleGetCurrencyBalanceResponse;
        TapjoyUnity.Tapjoy.OnGetCurrencyBalanceResponseFailure -= HandleGetCurrencyBalanceResponseFailure;
        TapjoyUnity.Tapjoy.OnSpendCurrencyResponse -= SpendCurrencySuccess;
        TapjoyUnity.Tapjoy.OnSpendCurrencyResponseFailure -= SpendCurrencyFailed;
    }

    public bool IsOfferWallReady()
    {
        bool result = false;
        if (m_offerWallPlacement != null)
        {
            result = m_offerWallPlacement.IsContentReady();
        }
            
        return result;
    }

    /// <summary>
    /// Returns whether content is still ready after the attempt, and a ready placement sends the
    /// enter event before it is shown. m_offerWallPlacement must already have been created by
    /// Initialise.
    /// </summary>
    public bool ShowOfferWall()
    {
        if (m_offerWallPlacement.IsContentReady())
        {
            EnterOfferWallAnalytic();

            m_offerWallPlacement.ShowContent();
        }

        return m_offerWallPlacement.IsContentReady();
    }

    /// <summary>
    /// Spends the whole cached balance. The callback is stored for SpendCurrencySuccess or
    /// SpendCurrencyFailed, and a second call made before a response replaces it.
    /// </summary>
    public void ExchangeVirtualBalanceIntoReal(Action<int> onSpentCurrencyCallback)
    {
        m_onSpentCurrencyCallback = onSpentCurrencyCallback;
        TapjoyUnity.Tapjoy.SpendCurrency(m_currentBalance);
    }

    /// <summary>
    /// Each part runs only once however often this is called, because the engagement request and
    /// the SDK setup have separate flags.
    /// </summary>
    public void Initialise()
    {
        if (!m_requestedEngagement)
        {
            m_requestedEngagement = true;

            Engagement engagement = new Engagement("OfferWall");

            DDNA.Instance.RequestEngagement(engagement, (Dictionary<string, object> response) =>
            {
                object parameters = null;

                // Without a parameters entry the flag keeps its value and no A/B event is raised.
                if (response != null && response.TryGetValue("parameters", out parameters))
                {
                    Dictionary<string, object> parametersDict = parameters as Dictionary<string, object>;

                    object showOfferwallObj = 0;
                    bool allowedToShowOfferWall = false;

                    if (parametersDict.TryGetValue("visible", out showOfferwallObj))
                    {
                        // bool.Parse accepts only true or false in any letter case, and throws on
                        // any other text.
                        allowedToShowOfferWall = bool.Parse(showOfferwallObj.ToString());
                    }

                    AllowedToShowOfferWall = allowedToShowOfferWall;

                    if (OnOfferwallAbTest != null)
                    {
                        OnOfferwallAbTest(allowedToShowOfferWall);
                    }
                }
            });
        }

        if (!m_initialised)
        {
            m_initialised = true;
            TapjoyUnity.Tapjoy.GetCurrencyBalance();
            LoadOfferWall();
        }
    }

    private void LoadOfferWall()
    {
        m_offerWallPlacement = TapjoyUnity.TJPlacement.CreatePlacement(m_offerWallPlacementTag);
        m_offerWallPlacement.RequestContent();
    }

    /// <summary>
    /// Only the wall's own placement counts, so other placements raising the shared static event
    /// are ignored.
    /// </summary>
    private void HandlePlacementContentReady(TapjoyUnity.TJPlacement placement)
    {
        if (m_offerWallPlacement == placement)
        {
            m_offersAreLoaded = true;
            if (OnOffersLoaded != null)
            {
                OnOffersLoaded();
            }
        }
    }

    private void HandlePlacementContentDismiss(TapjoyUnity.TJPlacement placement)
    {
        if (m_offerWallPlacement == placement)
        {
            ExitOfferWall();

            if (OnOfferWallClosed != null)
            {
                OnOfferWallClosed();
            }

            // Marks the offers unloaded, fetches the balance after a pause and requests new
            // content for the next opening.
            m_offersAreLoaded = false;
            StartCoroutine(GetCurrencyBalanceAfterDelay());
            LoadOfferWall();
        }
    }

    private void HandleGetCurrencyBalanceResponse(string currencyName, int balance)
    {
        m_currentBalance = balance;

        if (OnBalance != null)
        {
            OnBalance();
        }
    }

    /// <summary>
    /// A failed fetch is treated as a zero balance, so listeners still receive OnBalance.
    /// </summary>
    private void HandleGetCurrencyBalanceResponseFailure(string error)
    {
        m_currentBalance = 0;

        if (OnBalance != null)
        {
            OnBalance();
        }
    }

    /// <summary>
    /// The callback gets the balance from before the spend, and only then is the new balance
    /// stored. For example, with 40 cached and the SDK reporting 0 left, the callback receives 40,
    /// and CurrentBalance still reads 40 during that call.
    /// </summary>
    private void SpendCurrencySuccess(string currencyName, int balance)
    {
        m_onSpentCurrencyCallback((m_currentBalance));
        m_currentBalance = balance;
    }

    /// <summary>
    /// The caller receives 0, and the balance is fetched again to bring the cached value back in
    /// step.
    /// </summary>
    private void SpendCurrencyFailed(string error)
    {
        m_onSpentCurrencyCallback(0);
        TapjoyUnity.Tapjoy.GetCurrencyBalance();
    }

    private IEnumerator GetCurrencyBalanceAfterDelay()
    {
        yield return new WaitForSeconds(3.5f);
        TapjoyUnity.Tapjoy.GetCurrencyBalance();
    }
    
    #region Analytics
    private void EnterOfferWallAnalytic()
    {
        var par = new Dictionary<string, object>
        {
            {"current_screen", ScenePackageManager.Instance.GetCurrentSceneName()}
        };

        AnalyticsManager.Instance.SendAnalytics("enterOfferwall", par);
    }

    private void ExitOfferWall()
    {
        var par = new Dictionary<string, object>();
        AnalyticsManager.Instance.SendAnalytics("exitOfferwall", par);
    }
    #endregion //Analytics
}
