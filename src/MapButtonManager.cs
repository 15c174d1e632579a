/*
 * Shows and hides the map screen's day buttons from the GameManager singleton's DayType and the
 * injected player profile. Start subscribes to GameManager events, runs the daily checks, clears
 * the core-loop score data and lays out the buttons; OnDestroy drops the subscription.
 * FixupButtons first hides every day button and then reveals the one for the current day type.
 * Update then re-runs the energy check every frame, so on show days the show button and the
 * no-energy button follow PlayerProfile.CanDoDancing. The live-show popup event is raised only
 * while LiveShowPopupTriggered is false, and the flag is set as the event fires.
 */
using UnityEngine;
using BRIBERO;
using Zenject;

public class MapButtonManager : MonoBehaviour {

    [Inject]
    private PlayerProfile m_playerProfile;

    [Inject]
    private GameStateVariables m_gameStateVariables;

    [Inject]
    private PlayerInventory m_playerInventory;

    /// <summary>
    /// Only the CanDoDancing value is ever assigned in this class, and UpdateButtonsInteractable
    /// acts only while the property holds that value.
    /// </summary>
    public enum RedRoomCanDoDancing
    {
        CanDoDancing,
        FtuePopup,
        ThisWeeksDance,
        LowPriorityFtuePopup,
        DilemmaResultPending,
        NewRedRoomDilemma
    }

    public RedRoomCanDoDancing CanDoDancing { get; set; }

    private void Awake()
    {
        // Rehearsal is unlocked once stars reach the threshold, e.g. 5 stars with 5 required gives
        // true.
        BRIBERO.Singleton<GameManager>.Instance.DressRehearsalAvailable = (m_playerProfile.Stars >= BRIBERO.Singleton<GameManager>.Instance.CoreLoopStarsRequiredForRehearsal);

        // Falls back to a GameEventRaiser on the same object when none was set in the inspector.
        if (m_gameEventRaiser == null)
        {
            m_gameEventRaiser = gameObject.GetComponent<GameEventRaiser>();
        }
    }

    

    void Start()
    {
        Singleton<GameManager>.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
        Singleton<GameManager>.Instance.CheckDailyEvents();
        Singleton<GameManager>.Instance.m_coreLoopScoreData = null;

        FixupButtons();
    }

    private void OnDestroy()
    {
        // Skips the unsubscribe when the GameManager or its event manager no longer exists during
        // teardown.
        if (BRIBERO.Singleton<GameManager>.Instance != null && BRIBERO.Singleton<GameManager>.Instance.m_eventManager != null)
        {
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
        }
    }

    void Update()
    {
        UpdateButtonsInteractable();
    }
    void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
    {
        // Only DayHasChanged is handled, and every other event type is ignored.
        switch (eventArgs.Event)
        {

            case EventManager.EventType.DayHasChanged:
                {
                    // Buttons are re-laid out for the new day before checking whether that day
                    // offers a live show.
                    FixupButtons();

                    if (LiveShowAvailable() && !Singleton<GameManager>.Instance.LiveShowPopupTriggered)
                    {
                        Singleton<GameManager>.Instance.LiveShowPopupTriggered = true;
                        Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.LiveShowAvailablePopup);
                    }
                    break;
                }

        }
    }

    [Space(10)]
    public GameObject m_liveStageNotAvailableButton;
    public GameObject m_levelFullDanceFinalButton;

    public GameObject m_weekendNoEnergyButton;

    [Space(10)]
    public UnityEngine.UI.Button m_advanceDayButton;
    public UnityEngine.UI.Button m_danceNoEnergyButton;

    public UnityEngine.Events.UnityEvent[] m_eventsOnActive;

    public GameObject m_gatchaButton;
    public GameObject m_fansPopup;

    [SerializeField]
    private GameEventRaiser m_gameEventRaiser;


    public void FixupButtons()
    {

        // All three day buttons are hidden first, so at most one day-type button stays visible
        // after the switch.
        if (m_liveStageNotAvailableButton != null)
        {
            m_liveStageNotAvailableButton.gameObject.SetActive(false);
        }


        if (m_levelFullDanceFinalButton != null)
        {
            m_levelFullDanceFinalButton.gameObject.SetActive(false);
        }

        if (m_weekendNoEnergyButton != null)
        {
            m_weekendNoEnergyButton.gameObject.SetActive(false);
        }
        
        // Resetting to CanDoDancing lets UpdateButtonsInteractable apply the energy check.
        CanDoDancing = RedRoomCanDoDancing.CanDoDancing;

        CanDoDancing = RedRoomCanDoDancing.CanDoDancing;
       
        // Any day type other than the three listed leaves every day button hidden.
        switch (Singleton<GameManager>.Instance.DayType)
        {
            case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
            case GameManager.CoreLoopTypeEnum.FullDanceTraining:
            {
                    if (m_liveStageNotAvailableButton != null)
                    {
                        m_liveStageNotAvailableButton.gameObject.SetActive(true);
                    }

                    break;
                }

            case GameManager.CoreLoopTypeEnum.FullDanceShow:
            {
                    if (m_levelFullDanceFinalButton != null)
                    {
                        m_levelFullDanceFinalButton.gameObject.SetActive(true);
                    }

                    break;
                }
        }


        // The advance-day button is hidden on every call, whatever the day type.
        if (m_advanceDayButton != null)
        {
            m_advanceDayButton.gameObject.SetActive(false);
        }

        // Applies the energy check at once rather than waiting for the next Update.
        UpdateButtonsInteractable();
    }

    public void OnSceneTransitionIn()
    {
        // Unlike the day-change path, this one also holds back the popup while the FTUE is
        // running.
        if (LiveShowAvailable() && !Singleton<GameManager>.Instance.LiveShowPopupTriggered && !FtueStoreState.IsInFTUE())
        {
            Singleton<GameManager>.Instance.LiveShowPopupTriggered = true;
            Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.LiveShowAvailablePopup);
        }
        if (m_eventsOnActive != null)
        {
            foreach (var eventToTrigger in m_eventsOnActive)
            {
                eventToTrigger.Invoke();
            }
        }

        if (m_gameStateVariables.m_newFans)
        {
            var fansPopup = m_fansPopup.GetComponent<PopupHandler>();

            // The following setup only happens if the fans popup actually opens at its priority.
            if (fansPopup.OpenIfHighEnoughPriority(false))
            {
                FameMap.StartFullyOpen = true;
                // The currency display starts below the real balance by the pending increase, e.g.
                // 120 held with an increase of 20 gives a target of 100.
                m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_playerProfile.HardCurrency - m_gameStateVariables.m_hardCurrencyIncreaseBy;
            }
        }

    }

    public void UpdateButtonsInteractable()
    {
        // On a FullDanceShow day the show button and the no-energy button are toggled against each
        // other, and the live-stage button is hidden again. Other day types are left as
        // FixupButtons set them.
        if (CanDoDancing == RedRoomCanDoDancing.CanDoDancing)
        {
            switch (Singleton<GameManager>.Instance.DayType)
            {
                case GameManager.CoreLoopTypeEnum.FullDanceShow:
                    EnergyDependantButton(GameManager.CoreLoopTypeEnum.FullDanceShow, m_levelFullDanceFinalButton, m_weekendNoEnergyButton);

                    if (m_liveStageNotAvailableButton != null)
                    {
                        m_liveStageNotAvailableButton.gameObject.SetActive(false);
                    }
                    break;
            }
        }

    }

    bool LiveShowAvailable()
    {
        // True only on FullDanceShow days when the profile reports a show is available.
        if (Singleton<GameManager>.Instance.DayType != GameManager.CoreLoopTypeEnum.FullDanceShow)
        {
            return false;
        }

        return m_playerProfile.ShowAvailable;
    }

    public void EnergyDependantButton(GameManager.CoreLoopTypeEnum type, GameObject available, GameObject unavailable)
    {
        // The two objects are shown exclusively of each other from one energy check, and a null
        // object is skipped.
        var can = m_playerProfile.CanDoDancing(type);

        if (available != null)
        {
            available.SetActive(can);
        }
        if (unavailable != null)
        {
            unavailable.SetActive(!can);
        }
    }

    public void CheckWithGameManager()
    {
    }

    public void ResetGameManager()
    {
        Singleton<GameManager>.Instance.ResetFlowAndScore();
    }

    public void SetCoreLoopSingleMoveTraining()
    {
        // This sets CoreLoopType, not the DayType that the button logic reads.
        Singleton<GameManager>.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.SingleMoveTraining;
    }

    public void SetCoreLoopFullDanceTraining()
    {
        Singleton<GameManager>.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceTraining;
    }

    public void SetCoreLoopFullDanceFinal()
    {
        Singleton<GameManager>.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceShow;
    }
}
