/*
 * Drives the map-screen offer wall button and the popup that reports its rewards by listening to
 * the shared OfferWall instance. The button appears once content is loaded and the engagement
 * allows it, and it is hidden while the wall is open. Any positive balance, at startup or after
 * the wall closes, is spent through the offer wall, and the returned amount is granted as hard
 * currency with a reward popup. A zero balance after closing shows a no-reward popup instead, and
 * m_afterOfferWallClosed carries the closed state to the next balance event.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UI.Sources;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using BRIBERO;

public class OfferWallRewardsManager : MonoBehaviour
{
    [Inject]
    private PlayerProfile m_playerProfile;
    [Inject]
    private GameStateVariables m_gameStateVariables;

    [SerializeField]
    private Button m_offerWallButton;
    [SerializeField]
    private GemParticlesFlyerHelper m_gemFlyer;

    [SerializeField]
    private GameObject m_offerWallPopup;
    [SerializeField]
    private Text m_popupTitle;
    [SerializeField]
    private Text m_popupText;
    [SerializeField]
    private Button m_popupButton;
    [SerializeField]
    private TextWithIcon m_popupButtonText;

    private OfferWall m_offerWall;
    private bool m_afterOfferWallClosed;

    void Start()
    {
        // During the FTUE nothing is subscribed and m_offerWall stays null, which lets OnDestroy
        // skip unsubscribing.
        if (FtueStoreState.IsInFTUE())
        {
            m_offerWallButton.gameObject.SetActive(false);
            return;
        }

        m_offerWall = OfferWall.Instance;

        if (m_offerWallButton != null)
        {
            m_offerWallButton.onClick.AddListener(ShowOfferWall);
            m_offerWallButton.gameObject.SetActive (false);
        }
        
        // State that arrived before this scene started is applied here, because the events
        // subscribed below only report later changes.
        if (m_offerWall.IsOfferWallReady())
        {
            OnOfferWallLoaded();
        }

        if (m_offerWall.CurrentBalance > 0)
        {
            OnBalanceLoaded();
        }

        m_offerWall.OnOfferwallAbTest += OnAbTest;
        m_offerWall.OnOffersLoaded += OnOfferWallLoaded;
        m_offerWall.OnBalance += OnBalanceLoaded;
        m_offerWall.OnOfferWallClosed += OnOfferWallClosed;
    }

    void OnDestroy()
    {
        if (m_offerWall != null)
        {
            m_offerWall.OnOfferwallAbTest -= OnAbTest;
            m_offerWall.OnOffersLoaded -= OnOfferWallLoaded;
            m_offerWall.OnBalance -= OnBalanceLoaded;
            m_offerWall.OnOfferWallClosed -= OnOfferWallClosed;
        }
    }

    #region Event Handling

    private void OnAbTest(bool showOfferWall)
    {
        m_offerWallButton.gameObject.SetActive(showOfferWall);
    }

    /// <summary>
    /// Before any close, the exchange waits until no popup is showing, then hides the top bar and
    /// starts the spinner itself. After a close, OnOfferWallClosed has already done both, so the
    /// exchange starts at once.
    /// </summary>
    private void OnBalanceLoaded()
    {
        if (m_offerWall.CurrentBalance > 0)
        {
            if (!m_afterOfferWallClosed)
            {
                PopupManager.Instance.RegisterOnNoPopup(() =>
                {
                    GameManager gameManager = Singleton<GameManager>.Instance;
                    gameManager.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);

                    ShopManager.GetInstance().EnableSpinner(true, SpinnerManager.ActivationEnvironment.MapScene);

                    m_offerWall.ExchangeVirtualBalanceIntoReal(OnExchangeDone);
                });
            }
            else
            {
                m_offerWall.ExchangeVirtualBalanceIntoReal(OnExchangeDone);
            }
        }
        else
        {
            // A zero balance at startup stays silent, and only a zero after closing the wall tells
            // the player there was nothing to collect.
            if (m_afterOfferWallClosed)
            {
                ShowNoRewardPopup();
                ShopManager.GetInstance().EnableSpinner(false, SpinnerManager.ActivationEnvironment.MapScene);
            }
        }

        // The flag is cleared so later balance refreshes are handled as ordinary ones rather than
        // as the result of a close.
        if (m_afterOfferWallClosed)
        {
            m_afterOfferWallClosed = false;
        }
    }

    private void OnOfferWallLoaded()
    {
        if (OfferWall.Instance.AllowedToShowOfferWall)
        {
            m_offerWallButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Prepares for the exchange that the delayed balance fetch will start by hiding the top bar,
    /// turning the spinner on and setting the flag.
    /// </summary>
    private void OnOfferWallClosed()
    {
        m_offerWallButton.gameObject.SetActive(false);
        ShopManager.GetInstance().EnableSpinner(true, SpinnerManager.ActivationEnvironment.MapScene);

        GameManager gameManager = Singleton<GameManager>.Instance;
        gameManager.m_eventManager.RaiseEvent(this, EventManager.EventType.HideTopBar);

        m_afterOfferWallClosed = true;
    }

    /// <summary>
    /// diamondAmount is the balance spent by the offer wall, and analytics logs the hard currency
    /// held before the grant. When nothing was earned, the no-reward popup is skipped if the popup
    /// is already open, and the spinner stops in every case.
    /// </summary>
    private void OnExchangeDone(int diamondAmount)
    {
        if (diamondAmount > 0)
        {
            OfferWallCollect(m_playerProfile.HardCurrency, diamondAmount);

            m_gemFlyer.FreezeGemCurrency();

            StartCoroutine(m_playerProfile.GiveCurrency(diamondAmount, "offerwall"));
            ShowRewardPopup();
        }
        else if (!m_offerWallPopup.activeInHierarchy)
        {
            ShowNoRewardPopup();
        }

        ShopManager.GetInstance().EnableSpinner(false, SpinnerManager.ActivationEnvironment.MapScene);
    }

    #endregion //Event Handling

    #region Popup

    /// <summary>
    /// Runs inside the spend callback before OfferWall stores the post-spend balance, so the
    /// CurrentBalance shown in the button text is the amount just spent.
    /// </summary>
    private void ShowRewardPopup()
    {
        SetText(m_popupTitle, "EARNED_OFFER_WALL_REWARD_TITLE");
        SetText(m_popupText, "EARNED_OFFER_WALL_REWARD_TEXT");
        SetText(m_popupButtonText, "LEADERBOARD_BUTTON_COLLECT_PRIZE");

        // Appending gems icon and amount to translated text
        m_popupButtonText.text += " " + m_offerWall.CurrentBalance + "  <DIAMONDS IMAGE>";
        TextWithIcon.m_currentlyPopulatingDynamicText = m_popupButtonText;

        I2Tags i2Tags = m_popupButtonText.GetComponent<I2Tags>();
        m_popupButtonText.text = DynamicLocalize.ReplaceVariables (m_popupButtonText.text, i2Tags);
        
        // Replacing the click event drops listeners left over from an earlier reward or no-reward
        // popup.
        m_popupButton.onClick = new Button.ButtonClickedEvent();
        m_popupButton.onClick.AddListener(() =>
        {
            GameManager gameManager = Singleton<GameManager>.Instance;
            gameManager.m_eventManager.RaiseEvent(this, EventManager.EventType.ShowTopBar);

            m_gemFlyer.SpawnGems(m_offerWallPopup.gameObject);

            // Clearing the event makes a second tap during the close delay do nothing, so gems fly
            // only once.
            m_popupButton.onClick = new Button.ButtonClickedEvent();
            StartCoroutine(ClosePopupAfterDelay());
        });

        m_offerWallPopup.SetActive(true);
    }

    /// <summary>
    /// Uses the same popup objects as the reward version and swaps in its own texts and click
    /// listener.
    /// </summary>
    private void ShowNoRewardPopup()
    {
        SetText(m_popupTitle, "OFFER_WALL_NO_REWARDS_TITLE");
        SetText(m_popupText, "OFFER_WALL_NO_REWARDS_TEXT");
        SetText(m_popupButtonText, "BUTTON_CONTINUE");
        SetText(m_popupButtonText, "BUTTON_CONTINUE");

        m_popupButton.onClick = new Button.ButtonClickedEvent();
        m_popupButton.onClick.AddListener(() =>
        {
            m_offerWallPopup.SetActive(false);

            GameManager gameManager = Singleton<GameManager>.Instance;
            gameManager.m_eventManager.RaiseEvent(this, EventManager.EventType.ShowTopBar);
        });

        m_offerWallPopup.SetActive(true);
    }

    /// <summary>
    /// key and variable are optional, and the tag variable is set only when both are non-empty. The
    /// text is then translated through the object's I2Tags component.
    /// </summary>
    private void SetText(Text uiText, string text, string key = "", string variable = "")
    {
        I2Tags i2Tags = uiText.GetComponent<I2Tags>();

        if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(variable))
            i2Tags.SetVariable(key, variable);
    
        uiText.text = DynamicLocalize.Translate(text, i2Tags);
    }

    /// <summary>
    /// Keeps the popup active for half a second after the collect tap.
    /// </summary>
    private IEnumerator ClosePopupAfterDelay()
    {
        float delay = 0.5f;
        yield return new WaitForSeconds(delay);
        m_offerWallPopup.SetActive(false);
    }

    #endregion //Popup

    #region Analytics

    private void OfferWallCollect(int gemBalance, int gemsIn)
    {
        var par = new Dictionary<string, object>
        {
            {"gem_balance", gemBalance},
            {"gems_in", gemsIn}
        };

        AnalyticsManager.Instance.SendAnalytics("offerWallCollect", par);
    }

    /// <summary>
    /// The button is hidden while the wall opens and shown again if no content was ready.
    /// </summary>
    private void ShowOfferWall()
    {
        m_offerWallButton.gameObject.SetActive(false);
        if (!m_offerWall.ShowOfferWall())
        {
            m_offerWallButton.gameObject.SetActive(true);
        }
    }

    #endregion
}
