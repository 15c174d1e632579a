/*
 * Builds a scrollable list of dance cards for one of three contexts (training respin, rehearsal
 * respin or live show dance choice) and wires each card's button to the matching action. A public
 * Populate method sets the mode and the minimum move count, and PopulateDancesCommon then clears
 * the old cards and calls AddDanceCard for each public dance. Locked cards open the locked popup,
 * which explains either missing moves or missing fans. Unlocked cards either set the show dance
 * and fire the chosen events, or run a respin coroutine that regenerates objectives while input is
 * disabled and then fires OK or Fail events. The mode and the minimum must be set before cards are
 * added, because AddDanceCard reads both.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BRIBERO;
using FullInspector;
using Zenject;

public class DanceSelectPopup : BaseBehavior
{
	[Inject]
	private PlayerProfile m_playerProfile = null;
	[Inject]
	private PlayerInventory m_playerInventory = null;
	[Inject]
	private Match3Objectives m_match3Objectives = null;

    [SerializeField]
    private DanceCardImages m_danceImages = null;

    [SerializeField]
    private GameObject m_scrollWindow = null;
    [SerializeField]
    private GameObject m_backToRedroomButton = null;
    [SerializeField]
    private GameObject m_dancePrefab = null;

    /// <summary>
    /// Move count a dance needs in order to be unlocked. Each Populate method overwrites it (1 for
    /// training respin, 2 otherwise), so the inspector value only matters if AddDanceCard is called
    /// before any of them.
    /// </summary>
    [SerializeField]
    private int m_minimumMovesForDance = 2;

    /// <summary>
    /// When false, dances below the move minimum get no card at all, except Quickstep. When true,
    /// they get locked cards that are moved to the end of the list.
    /// </summary>
    [SerializeField]
    private bool m_showEmptyDances = false;

    [SerializeField]
    private EventsCollection m_danceChosenEvents = null;
    [SerializeField]
    private EventsCollection m_respinChosenEventsTrainingOK = null;
    [SerializeField]
    private EventsCollection m_respinChosenEventsTrainingFail = null;
    [SerializeField]
    private EventsCollection m_respinChosenEventsRehearsalOK = null;
    [SerializeField]
    private EventsCollection m_respinChosenEventsRehearsalFail = null;

    [SerializeField]
    private GameObject m_respinHeading = null;
    [SerializeField]
    private GameObject m_liveShowHeading = null;
    [SerializeField]
    private GameObject m_backButtonRoot = null;

    [SerializeField]
    private DanceSelectLockedPopup m_lockedPopup = null;

    /// <summary>
    /// Cards created by AddDanceCard. PopulateDancesCommon destroys them and clears this list
    /// before rebuilding, so repeated populates do not stack duplicate cards.
    /// </summary>
    private System.Collections.Generic.List<GameObject> m_cloneCards = new System.Collections.Generic.List<GameObject>();

    enum SelectDanceType
    {
        TrainingRespin,
        RehearsalRespin,
        LiveShowDance,
    };

    private SelectDanceType m_selectDanceType;

    void Start()
    {
        // The prefab stays inactive as a template; each clone is activated on its own in
        // AddDanceCard.
        m_dancePrefab.SetActive( false );
        m_lockedPopup.EnablePopup( false );
    }

    public void PopulateForTrainingRespin()
    {
        // Training respin needs only one obtained move, so a dance with a single move is
        // selectable here but locked in rehearsal and live show.
        m_minimumMovesForDance = 1;

        m_selectDanceType = SelectDanceType.TrainingRespin;

        m_respinHeading.SetActive( true );
        m_liveShowHeading.SetActive( false );
        m_backButtonRoot.SetActive( false );

        // Passing false makes AddDanceCard use the training logo set; the other two modes pass
        // true and use the unlocked show logos.
        PopulateDancesCommon( false );
    }

    public void PopulateForRehearsalRespin()
    {
        m_minimumMovesForDance = 2;

        m_selectDanceType = SelectDanceType.RehearsalRespin;

        m_respinHeading.SetActive( true );
        m_liveShowHeading.SetActive( false );
        m_backButtonRoot.SetActive( false );

        PopulateDancesCommon( true );
    }

    public void PopulateDances()
    {
        PopulateDancesLiveShow();
    }

    public void PopulateDancesLiveShow()
    {
        m_minimumMovesForDance = 2;

        m_selectDanceType = SelectDanceType.LiveShowDance;

        m_respinHeading.SetActive( false );
        m_liveShowHeading.SetActive( true );
        m_backButtonRoot.SetActive( true );

        PopulateDancesCommon( true );
    }

    void PopulateDancesCommon( bool isLiveShow )
    {
        if( m_lockedPopup != null )
        {
            m_lockedPopup.EnablePopup( false );
        }

        // Object.Destroy takes effect at the end of the frame, so the clones are still children
        // when CleanScrollWindow deactivates everything under the scroll window.
        DestroyClonedCards();
        CleanScrollWindow();

        if( m_backToRedroomButton != null )
        {
            m_backToRedroomButton.SetActive( true );
        }

        for( var i = 0; i < DanceScript.m_dancesForPublic.Length; i++ )
        {
            DanceScript.DanceType dance = DanceScript.m_dancesForPublic[i];
            AddDanceCard( dance, isLiveShow );
        }

        // Moving each locked card to the last sibling keeps unlocked cards first and locked ones
        // in their relative order at the end. Example: A(locked), B, C(locked), D becomes B, D, A,
        // C.
        if( m_showEmptyDances )
        {
            //move all empty dances to end of list of cards
            for( var i = 0; i < m_cloneCards.Count; i++ )
            {
                var diPanel = m_cloneCards[i].GetComponent<DanceInformationPanel>();
                if( diPanel != null &&
                    diPanel.IsLocked )
                {
                    m_cloneCards[i].transform.SetAsLastSibling();
                }
            }
        }

        var sr = m_scrollWindow.GetComponent<ScrollRect>();
        // The scroll rect is enabled only when there are three or more cards; with zero to two
        // cards it is disabled.
        sr.enabled = (m_cloneCards.Count > 2);
    }

    void CleanScrollWindow()
    {
        for( var i = 0; i < m_scrollWindow.transform.childCount; i++ )
        {
            m_scrollWindow.transform.GetChild( i ).gameObject.SetActive( false );
        }
    }

    void DestroyClonedCards()
    {
        for( int i = 0; i < m_cloneCards.Count; i++ )
        {
            Object.Destroy( m_cloneCards[i] );
        }
        m_cloneCards.Clear(); 
    }

    public bool AddDanceCard( DanceScript.DanceType danceType, bool isLiveShow )
    {
        int movecount = DanceScript.GetNoofObtainedMovesForDance( danceType );

        // Example: with a minimum of 2 (rehearsal or live show), a dance with one obtained move is
        // locked; with a minimum of 1 (training respin), it is not.
        bool lockDance = ( movecount < m_minimumMovesForDance );

        //if not to show empty dances, dont add
        if( danceType != DanceScript.DanceType.Quickstep &&
            m_showEmptyDances == false )
        {
            if( lockDance )
            {
                return false;
            }
        }

        var clone = Object.Instantiate( m_dancePrefab );
        m_cloneCards.Add( clone );
        var diPanel = clone.GetComponent<DanceInformationPanel>();
        if( diPanel != null )
        {
            // If the matching logo dictionary lacks this dance, Populate is skipped and the card
            // keeps the prefab's default contents.
            if( isLiveShow )
            {
                if( m_danceImages.m_logoImagesUnlocked.ContainsKey( danceType ) )
                {
                    diPanel.Populate(m_playerInventory, danceType, m_danceImages.SafeGetUnlockedLogoImage(danceType), lockDance);
                }
            }
            else
            {
                if (m_danceImages.m_trainingLogoImages.ContainsKey(danceType))
                {
                    diPanel.Populate(m_playerInventory, danceType, m_danceImages.SafeGetUnlockedTrainingLogo(danceType), lockDance);
                }
            }
        }
        clone.SetActive( true );
        // Passing false keeps the clone's local layout values instead of preserving its world
        // position under the new parent.
        clone.transform.SetParent( m_scrollWindow.transform, false );

        clone.transform.SetAsLastSibling();

        // The lock state is read back from the panel after Populate rather than taken from
        // lockDance directly.
        if( diPanel.IsLocked )
        {
            // A dance with at least one move but fewer than the minimum is treated as locked by
            // moves; a dance with no moves falls through to the fan check.
            if( lockDance == true &&
                movecount > 0 )
            {
                diPanel.GetButton().onClick.AddListener(() =>
                    {
                        OpenNeedTwoMovesPanel( danceType );
                    }
                );
            }
            else
            {
                // The fan requirement comes from the first fame reward for this dance's first move
                // card. If no such reward exists, the locked card gets no click listener.
                string identifier = "MOVECARD" + DanceScript.DanceToDanceNameAbbreviation( danceType ) + "1";
                RewardItem rewardItem = FansManager.Instance.FindFirstFameReward( identifier );

                if( rewardItem != null )
                {
                    long fansNeeded = rewardItem.requiredFame;

                    diPanel.GetButton().onClick.AddListener(() =>
                        {
                            OpenNotEnoughFansPanel( danceType, fansNeeded );
                        }
                    );
                }
            }
        }
        else
        {
            // The mode is read here, when the card is built, so each card keeps the action of the
            // mode it was built in; each lambda captures that card's danceType.
            switch( m_selectDanceType )
            {
                case SelectDanceType.TrainingRespin:
                    diPanel.GetButton().onClick.AddListener(() =>
                        {
                            DanceButtonClickedRespin( GameManager.CoreLoopTypeEnum.SingleMoveTraining, danceType );
                        }
                    );
                    break;

                case SelectDanceType.RehearsalRespin:
                    diPanel.GetButton().onClick.AddListener(() =>
                        {
                            DanceButtonClickedRespin( GameManager.CoreLoopTypeEnum.FullDanceTraining, danceType );
                        }
                    );
                    break;

                case SelectDanceType.LiveShowDance:
                    diPanel.GetButton().onClick.AddListener(() =>
                        {
                            DanceButtonClicked( danceType );
                        }
                    );
                    break;
            }
        }

        return true;
    }

    private void OpenNeedTwoMovesPanel( DanceScript.DanceType danceType )
    {
        m_lockedPopup.SetupForMoves( danceType );
    }

    private void OpenNotEnoughFansPanel( DanceScript.DanceType danceType, long fansNeeded )
    {
        // The current fan count is read from the profile at click time, not when the card was
        // built.
        m_lockedPopup.SetupForFans( danceType, fansNeeded, m_playerProfile.Fans );
    }
        
    private void DanceButtonClickedRespin( GameManager.CoreLoopTypeEnum coreLoopType, DanceScript.DanceType danceType )
    {
        // Keeps a reference to the current event system so it can be re-enabled after the
        // coroutine even if EventSystem.current changes in the meantime. Disabling it blocks
        // further input while objectives are generated.
        var eventSystem = EventSystem.current;
        EventSystem.current.enabled = false;

        // The coroutine runs on a singleton host rather than on this component, so it does not
        // depend on this object staying active.
        Singleton<OffNodeCoroutine>.Instance.StartCoroutine( RespinCoroutine( coreLoopType, danceType, eventSystem ) );
    }

    System.Collections.IEnumerator RespinCoroutine( GameManager.CoreLoopTypeEnum coreLoopType, DanceScript.DanceType danceType, EventSystem eventSystem )
    {
        // Forcing the dance makes objective generation use it; the force is cleared only after
        // ChooseObjectives has run.
        m_match3Objectives.ForceDance( true, danceType );
        yield return Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.GenerateAndSetObjectives(m_playerInventory, m_match3Objectives, coreLoopType, false, null, null));

        eventSystem.enabled = true;

        // Potentially, we're changing scenes at the end of the UI sequence, which disrupts the
        // global (null) EventSystem.current setting.  Restore it in that case.
        if( EventSystem.current == null )
        {
            EventSystem.current = eventSystem;
        }

        m_match3Objectives.ChooseObjectives( coreLoopType );
        m_match3Objectives.ForceDance( false, danceType );

        // canDoThis decides whether the OK or the Fail event set fires for the two respin loop
        // types; any other loop type fires nothing.
        bool canDoThis = m_playerProfile.CanDoDancing( coreLoopType );

        switch( coreLoopType )
        {
            case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
                if( canDoThis )
                {
                    m_respinChosenEventsTrainingOK.TriggerEventsCollection();
                }
                else
                {
                    m_respinChosenEventsTrainingFail.TriggerEventsCollection();
                }
                break;

            case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                if( canDoThis )
                {
                    m_respinChosenEventsRehearsalOK.TriggerEventsCollection();
                }
                else
                {
                    m_respinChosenEventsRehearsalFail.TriggerEventsCollection();
                }
                break;
        }
    }

    private void DanceButtonClicked( DanceScript.DanceType danceType )
    {
        // The show dance must be set before ChooseObjectives, so the full dance show objectives
        // are chosen for this dance.
        m_match3Objectives.ShowDanceType = danceType;

        m_match3Objectives.ChooseObjectives( GameManager.CoreLoopTypeEnum.FullDanceShow );

        if( m_danceChosenEvents != null )
        {
            m_danceChosenEvents.TriggerEventsCollection();
        }
    }
}
