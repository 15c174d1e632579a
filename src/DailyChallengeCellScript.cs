/*
 * Drives one row of the daily challenge list. Prepare hands it the challenge and player state,
 * Populate sets the texts, slider, claim button and image, and Update keeps the progress text and
 * timer in step each frame. A claim press hides the button, opens the currency panel, launches
 * flying gems and asks the player profile for the reward. The success callback marks the reward
 * taken and starts a countdown that deactivates the row once the gem particles are gone, while the
 * failure callback restores the button. Two static counters shared by every row keep the currency
 * display consistent across overlapping claims.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DailyChallengeCellScript : MonoBehaviour
{
    PlayerProfile m_playerProfile;

    [SerializeField]
    Text m_challengeText;
    [SerializeField]
    GameObject m_timer;
    [SerializeField]
    Slider m_progressSlider;
    [SerializeField]
    Text m_progressSliderText;
    [SerializeField]
    Text m_rewardCount;
    [SerializeField]
    GameObject m_buttonContainer;
    [SerializeField]
    GameObject m_collectedContainer;
    [SerializeField]
    Button m_button;
    [SerializeField]
    Image m_backgoundImage;
    [SerializeField]
    GameObject m_gem;
    [SerializeField]
    GameObject m_defaultImage;
    [SerializeField]
    DailyChallengeImages m_imageLookup;

    [SerializeField]
    GemFlyerBurst m_gemBurst;
    [SerializeField]
    Camera m_gamParticleCamera;

    [SerializeField]
    public UnityEngine.Events.UnityEvent m_onClaimSuccessfulEvent;
    [SerializeField]
    public UnityEngine.Events.UnityEvent m_onClaimFailedEvent;

    ActiveChallenge m_activeChallenge;
    /// <summary>
    /// Starts at -1 so the first Update writes the progress text even when progress is 0.
    /// </summary>
    int m_challengeProgress = -1;
    /// <summary>
    /// Set while a ClaimReward request is outstanding. ButtonClicked ignores presses until
    /// ClaimSuccessful or ClaimFailed clears it.
    /// </summary>
    bool m_claimingInProgress;

    bool m_topCell;

    bool m_progressSliderTextEnabled;

    /// <summary>
    /// Seconds left before the row deactivates itself after a successful claim. Any positive value
    /// also blocks further presses.
    /// </summary>
    float m_disableAfterParticleEffectFinishes;
    /// <summary>
    /// Counts Update calls. Prepare sets it to 5, and on the fifth call the timer text's alpha is
    /// forced to 1.
    /// </summary>
    int m_setTimerTextAlphaDelay;
    
    GameStateVariables m_gameStateVariables;

    /// <summary>
    /// Shared by all rows. It counts gem-update coroutines still in their first wait, and the
    /// currency override is cleared only when it drops to 0.
    /// </summary>
    static int m_flyingGemsOverrideCurrency = 0;
    /// <summary>
    /// Shared by all rows. It counts gem-update coroutines that have not finished, and the currency
    /// canvas closes only when it reaches 0.
    /// </summary>
    static int m_flyingGemsHoldingCurrencyOpen = 0;

    void Awake()
    {
        // Awake runs once per component, so the click handler is registered a single time however
        // often the row is prepared.
        m_button.onClick.AddListener(() =>
        {
            ButtonClicked();
        });
    }

    /// <summary>
    /// Must run before Populate or a button press, since both read the stored challenge, profile
    /// and state variables.
    /// </summary>
    public void Prepare(ActiveChallenge activeChallenge, PlayerProfile playerProfile, GameStateVariables gameStateVariables, bool topCell)
    {
        m_activeChallenge = activeChallenge;
        m_playerProfile = playerProfile;
        m_gameStateVariables = gameStateVariables;
        m_topCell = topCell;

        m_setTimerTextAlphaDelay = 5;
    }

    public void PrepareGemEffect(CurrencyGemTargetPanel gemTargetPanel, Camera gemParticleCamera)
    {
        m_gamParticleCamera = gemParticleCamera;
    }

    void OnDisable()
    {
    }

    void Update()
    {
        if (m_progressSliderTextEnabled && m_progressSliderText != null && m_activeChallenge != null)
        {
            int currentProgress = m_activeChallenge.GetProgress();
            // Rewrites the label only when the value changes; progress going from 2 to 3 with
            // threshold 5 writes "3/5" once.
            if (currentProgress != m_challengeProgress)
            {
                m_challengeProgress = currentProgress;
                m_progressSliderText.text = string.Format("{0}/{1}", currentProgress, m_activeChallenge.GetThreshold());
                
            }
        }

        if (m_timer != null)
        {
            // Re-evaluated every frame so the timer follows the manager's answer, and only the top
            // row ever shows it.
            m_timer.SetActive(m_topCell && DailyChallengeManager.ShouldDisplayRemainingTime());
            
            if (m_setTimerTextAlphaDelay > 0)
            {
                m_setTimerTextAlphaDelay--;
                if(m_setTimerTextAlphaDelay == 0)
                {
                    Text text = m_timer.GetComponent<Text>();
                    if (text != null)
                        text.color = new Color(text.color.r, text.color.g, text.color.b, 1.0f);
                }
            }
        }

        if (m_disableAfterParticleEffectFinishes > 0.0f)
        {
            m_disableAfterParticleEffectFinishes -= Time.deltaTime;
            if (m_disableAfterParticleEffectFinishes <= 0.0f)
            {
		        // Deactivates the row only when the burst has no live particles. Otherwise the
		        // countdown is reset to 0.01, so the check repeats on the next frame that uses up
		        // that time.
		        if (m_gemBurst.AnyActiveParticles() == false)
		        {
		            gameObject.SetActive(false);
		            m_disableAfterParticleEffectFinishes = 0.0f;
		        }
		        else
		        {
		            m_disableAfterParticleEffectFinishes = 0.01f; // apparently you can't sync exactly with the time, so we check every 10 ms, see if there is still a particle effect in progress, if not, we finish
		        }
		    }
        }
    }

    public void SetCellBackgroundColour(Color colour)
    {
        if (m_backgoundImage != null)
        {
            m_backgoundImage.color = colour;
        }       
    }

    public void Populate()
    {
        // Requires Prepare to have run. Completed rows hide the slider and show either the
        // collected marker or, if the reward is still unclaimed, the claim button and gem.
        // Incomplete rows show no button and fill the slider to progress/threshold, so 3 of 5
        // gives 0.6.
        DailyChallengeEntries.Challenge activeChallenge = m_activeChallenge.GetChallenge();

        DailyChallengeEntries.DailyChallengeEntry entry = DailyChallengeManager.FindDefinition(activeChallenge);
        if (entry != null)
        {
            m_challengeText.text = DynamicLocalize.Translate(entry.m_description);
        }

        m_rewardCount.text = m_activeChallenge.GetGems().ToString();

        bool hasCompleted = m_activeChallenge.HasCompleted();
        bool rewardTaken = m_activeChallenge.GetRewardTaken();

        if (hasCompleted)
        {
            m_progressSlider.gameObject.SetActive(false);
            m_progressSliderText.gameObject.SetActive(false);
            m_progressSliderTextEnabled = false;
            if (rewardTaken)
            {
                m_buttonContainer.SetActive(false);
                m_collectedContainer.SetActive(true);
                m_gem.SetActive(false);
            }
            else
            {
                m_buttonContainer.SetActive(true);
                m_collectedContainer.SetActive(false);
                m_gem.SetActive(true);
            }
        }
        else
        {
            m_progressSlider.value = (float)m_activeChallenge.GetProgress() / (float)m_activeChallenge.GetThreshold();
            m_progressSlider.gameObject.SetActive(true);
            m_progressSliderText.gameObject.SetActive(true);
            m_progressSliderTextEnabled = true;
            m_buttonContainer.SetActive(false);
            m_collectedContainer.SetActive(false);
            m_gem.SetActive(true);
        }

        bool useDefaultImage = true;
        // A challenge-specific image takes precedence over the default. Images are only switched
        // on here, never off.
        if (m_imageLookup != null)
        {
            GameObject image = m_imageLookup.GetImage(activeChallenge);
            if (image != null)
            {
                image.SetActive(true);
                useDefaultImage = false;
            }
        }
        if (useDefaultImage && m_defaultImage != null)
        {
            m_defaultImage.SetActive(true);
        }

        // A row whose reward was already taken is hidden entirely, after its contents have been
        // set.
        if (rewardTaken)
        {
            gameObject.SetActive(false);
        }
    }
   
    public void Repopulate()
    {
        Populate();
    }
    void ButtonClicked()
    {
        AkSoundEngine.PostEvent("ui_ECL_button_generic", WwiseAudioEvent.DefaultSoundObject);

        if (m_claimingInProgress == true)
            return; // we are still waiting for a previous 'Claim' or to finish
        if (m_disableAfterParticleEffectFinishes > 0.0f)
            return; // we are still either waiting to close, or the particle effect is running

        AkSoundEngine.PostEvent("ui_ECL_button_generic", WwiseAudioEvent.DefaultSoundObject);

        if (m_playerProfile == null)
            return;

        // Set before any effect starts, so a second press during the request is ignored.
        m_claimingInProgress = true;

        m_buttonContainer.SetActive(false);
        m_gem.SetActive(false);
        m_rewardCount.gameObject.SetActive(false);

        OpenGemPanel();
        // Sets the displayed hard-currency target to the balance read before the claim.
        // DelayGemUpdateCoroutine resets it to -1 after the given delay.
        m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_playerProfile.HardCurrency;
        
        // Runs on the OffNodeCoroutine singleton rather than on this row, because a Unity
        // coroutine stops when its object is deactivated and the row deactivates itself after a
        // successful claim.
        BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(DelayGemUpdateCoroutine(1.0f));

        GameObject iconObject = ShopScreenManager.Instance.GetGemsBarIcon();
        Vector3 guiPos = iconObject.transform.position;

        // The gems bar icon's transform position is treated as a screen point and converted to
        // world space through the particle camera, giving the burst its destination.
        Vector3 worldTo = (m_gamParticleCamera.ScreenToWorldPoint(guiPos));

        m_gemBurst.Spawn(m_gem.transform.position, worldTo, m_activeChallenge.GetGems());
        
        // The reward is identified by the challenge enum's name, and both callbacks clear
        // m_claimingInProgress.
        m_playerProfile.ClaimReward(m_activeChallenge.GetChallenge().ToString(), m_activeChallenge.IsLifetimeChallenge(), () =>
            {
                ClaimSuccessful(); //  delayed call now
            },()=>{
                ClaimFailed();
            
            });
        
    }

    /// <summary>
    /// For two claims 0.5 s apart, the first coroutine drops the override count from 2 to 1 at 1 s
    /// and leaves the override alone. The second drops it to 0 at 1.5 s and resets it. The holding
    /// count reaches 0 at 3 s, when the canvas closes.
    /// </summary>
    IEnumerator DelayGemUpdateCoroutine(float time)
    {
        // here we could have multiple simultaneous coroutines fighting against eachother
        // - one overriding currency - after time, to synchronize with gem re-tract
        // - another re-triggering shop panel in case the first one disabled said panel

        // we use flyingGems count-up here (and later-on, count-down) to allow multiple overlapping DelayGemUpdateCoroutine without un-synchronizing which causes behaviours seen in MOB-5013

        m_flyingGemsOverrideCurrency++;
        m_flyingGemsHoldingCurrencyOpen++;

        yield return new WaitForSeconds(time);

        m_flyingGemsOverrideCurrency--;
        if(m_flyingGemsOverrideCurrency == 0)
        {
            m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
        }

        yield return new WaitForSeconds(1.5f); // should be a little while after the animations i think?

        m_flyingGemsHoldingCurrencyOpen--;

        if(m_flyingGemsHoldingCurrencyOpen == 0)
        {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseSimpleCurrencyCanvas);
        }
    }

    void OpenGemPanel()
    {
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenSimpleCurrencyCanvas);
    }

    void ClaimSuccessful()
    {
        // Records the reward in the manager before anything else. The success event and its sounds
        // fire only when the event is assigned, and the countdown set below also blocks presses
        // until Update deactivates the row.
        DailyChallengeManager.RewardTaken(m_activeChallenge.GetChallenge());

        if (m_onClaimSuccessfulEvent != null)
        {
            m_onClaimSuccessfulEvent.Invoke();

            AkSoundEngine.PostEvent("ui_ECL_collect_gem", m_gem.gameObject);
            AkSoundEngine.PostEvent("ui_ECL_fame_pipUp", m_gem.gameObject);
        }

        m_claimingInProgress = false;
        m_disableAfterParticleEffectFinishes = 1.5f; // give a little chance for the effects to show
    }

    void ClaimFailed()
    {
        if (m_onClaimFailedEvent != null)
        {
            m_onClaimFailedEvent.Invoke();
        }

        m_claimingInProgress = false;

        // Shows the controls hidden by ButtonClicked again so the player can retry.
        m_buttonContainer.SetActive(true);
        m_gem.SetActive(true);
        m_rewardCount.gameObject.SetActive(true);
    }


}
