/*
 * Runs the post-match results screen. ObjectivesStart reads the GameManager's core loop type and
 * score data and starts SequenceFlow, which builds one row per star objective. After that, a
 * StateType machine takes over, moved along by Update, AdvanceState, coroutines and the FTUE
 * callbacks. In SingleMoveTraining, earned stars fly into the dress rehearsal panel. Then
 * InitialiseRewards shows the move cards and dance progress, and the cards and stars go to the
 * server in one BatchPost. In other loop types, the fan count is multiplied per awarded objective,
 * then posted to the server and the leaderboard. Any key press sets m_stateSkipPressed, which each
 * phase clears at its start. Every path ends in Waiting, which runs the continue events once.
 */
using AkUtilities;
using FullInspector;
using SeldeVik;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Scene behaviour for the objectives and rewards page. ObjectivesStart must be called to begin;
/// until then m_objectivesVisible is false and Update only ticks the particle helper.
/// </summary>
public class ObjectiveSceneScript : BaseBehavior
{
    /// <summary>
    /// Enabled when m_success is true and disabled otherwise, by EnableResultObjects; m_failObjects
    /// gets the opposite state.
    /// </summary>
    [SerializeField]
    public GameObject[] m_successObjects;

    [SerializeField]
    public GameObject[] m_failObjects;

    /// <summary>
    /// Tint given to completed stars, both the objective-row stars and the rehearsal slots once a
    /// flying star lands.
    /// </summary>
    [SerializeField]
    private Color m_starCompleteColour;

    /// <summary>
    /// Objective-type to sprite lookup. When it is unassigned, PopulateStepObjective fills it in
    /// with FindObjectOfType.
    /// </summary>
    public ObjectiveImages m_gemImages;

    public ObjectiveColours m_objectiveColours;

    public DanceMoveImages m_moveSilhouetteImages;

    public DanceMoveImages m_moveSolidImages;

	[Inject]
	 private AnalyticsHelper m_analyticsHelper = null;

    public Text m_newFansText;

    [SerializeField]
    private GameObject m_ftueChecker;

    /// <summary>
    /// Template rows and icons that are cloned with Instantiate. PreObjectiveClear deactivates them
    /// so that only the activated clones show.
    /// </summary>
    [SerializeField]
    private GameObject m_referenceObjective;

    [SerializeField]
    private GameObject m_referenceStar;

    [SerializeField]
    private GameObject m_referenceStarParticle;

    [SerializeField]
    private GameObject m_referenceFansX;

    [SerializeField] 
    private Color m_failedStarTextColour;

    [SerializeField] 
    private Color m_succeededStarTextColour;

    [SerializeField]
    private GameObject m_activeStar;

    /// <summary>
    /// Hint lines under the reward cards. InitialiseRewards fills them in order through a running
    /// feedbackCount and never writes past the array length.
    /// </summary>
    [SerializeField]
    private Text[] m_feedbackText;

    /// <summary>
    /// One ResultCard object per move in the dance's move pool, indexed in the same order as
    /// DanceScript.GetMovesPoolForDance.
    /// </summary>
    [SerializeField]
    private GameObject[] m_rewardsObjList;

    /// <summary>
    /// Row slots for star objectives. SequenceFlow fills at most this many, and the code addresses
    /// slots 0, 1 and 2 directly, so at least three are expected.
    /// </summary>
    [SerializeField]
    private ObjectiveContainer[] m_objectiveContainers;

    [SerializeField]
    private GameObject m_dressRehearsalContainer;

    [SerializeField]
    private GameObject m_dressRehearsalStarsParent;

    [SerializeField]
    private GameObject m_dressRehearsalLockRoot;

    [SerializeField]
    private Canvas m_canvas;

    [SerializeField]
    private DanceProgressUI m_danceProgressUI;

    [SerializeField]
    private GameObject m_tapToContinue;

    [SerializeField]
    private GameObject m_rewardsContainer;

    [SerializeField]
    private GameObject m_objectiveContainer;

    [SerializeField]
    private Slider m_multiplierSlider;

    public GameObject m_starsPanel;

    public GameObject m_fansPanel;

    public GameObject m_continueButton;

    public GameObject m_bigInvisibleButton;

    public GameObject m_prizeBags;

    public GameObject m_unlockPanel;

    public GameObject m_unlockedCard;

    /// <summary>
    /// Anchor for the reward cards. InitialiseRewards spaces each card along x from
    /// m_unlocksStackPosition, which falls back to this anchor when unset.
    /// </summary>
    public GameObject m_stackPosition;

    public GameObject m_unlocksStackPosition;

    public GameObject m_dressFanBoosterPanel;
    public Text m_dressFanBoosterText;

    public DanceLevelProgressBar[] danceLevelProgressBar;

    /// <summary>
    /// Replaced with a fresh list by PreObjectiveClear, so it only holds cards added since the last
    /// clear.
    /// </summary>
    [HideInInspector]
    public List<UnlockedCard> m_unlockedCards;

    public float m_timeOnObjectives;

    public float m_timeForStarBar;

    public float m_timeOnStars;

    public float m_timeOnFinale;

    public RuntimeAnimatorController m_pingInController;

    public RuntimeAnimatorController m_pingOutController;

    [SerializeField]
    private Animator m_unlockAnim;

    [SerializeField]
    private Animator m_animateFansPanel;

    public UnityEvent m_trainingFailContinueEvents;

    public UnityEvent m_rehearsalFailContinueEvents;

    public UnityEvent m_trainingSuccessContinueEvents;
    public UnityEvent m_rehearsalSuccessContinueEvents;

    public UnityEvent m_ftueRehearsal;

    public UnityEvent m_ftueTraining;

    public UnityEvent m_ftueSecondRehearsal;

    public UnityEvent m_ftuePassLevelUp;

    public UnityEvent m_ftuePassUnlockDance;

    public int m_objectivesCompleted;

    [SerializeField]
    private ParticleTransitionHelper m_particleTransitionSetup = null;

    [SerializeField]
    private I2Tags m_i2Tags = null;

    public float m_timeBeforeStart = 0.5f;
    public float m_starObjectiveInterval = 0.5f;
    public float m_timeBetweenObjectivesAndRehearsalUnlock = 0.5f;
    public float m_rehearsalTimeBeforeStars = 0.5f;
    public float m_rehearsalTimeBetweenStars = 0.5f;
    public float m_starFlyTime = 0.5f;
    /// <summary>
    /// The code adds m_extraTimeToSeeRehearsalPopup to this field when a flight unlocks the
    /// rehearsal, so its value can grow while the object lives.
    /// </summary>
    public float m_timeAfterLastStarLaunch = 1.0f; // in addition to rehearsalTimeBetweenStars
    public float m_extraTimeToSeeRehearsalPopup = 2.0f;
    public float m_timeBeforeCardLevelling = 0.5f;
    public float m_timeBetweenCardLevelling = 1.0f;
    public float m_timeInAnimationToShowLevelIncrease = 0.5f;
    public float m_timeToHoldLevelledCards = 2.0f;
    public float m_timeBetweenDanceLevels = 0.5f;
    public float m_timeOnFinalDanceLevel = 2.0f;
    public float m_timeBetweenCardUnlocks = 1.0f;
    public float m_timeAfterCardUnlocks = 1.5f;
    public float m_timeBetweenCardAnimAndBarFill = 0.5f;
    public float m_timeAfterObjectivesInRehearsal = 1.0f;
    public float m_timeBlankAfterFans = 0.5f;
    /// <summary>
    /// Horizontal spacing of reward cards; with 120, the cards sit at +0, +120 and +240 from the
    /// stack anchor.
    /// </summary>
    public float m_rewardCardXInterval = 40;
    public float m_unlockCardXInterval = 120;
    public float m_initialFansPerSecond = 100;
    public float m_fansPerSecondsMultiplier = 10;

    /// <summary>
    /// Current phase of the result screen. Only SetState writes it, and SetState also resets
    /// m_stateTime and runs the entry actions for the phase.
    /// </summary>
    private StateType m_state;

    /// <summary>
    /// Seconds since the last SetState. Update only counts it while the objectives are visible, and
    /// Update uses it for the timed exits from RehearsalPostRewards and Finale.
    /// </summary>
    private float m_stateTime;

    private bool m_rehearsal;

    private bool m_success;

    /// <summary>
    /// Number of fans shown in the text. It starts at the raw rehearsal score, rises with each
    /// multiplier in ApplyFansMultiplier, and ends at m_totalFansToAward times the dress
    /// multiplier.
    /// </summary>
    private int m_fansRenderTarget;

    /// <summary>
    /// Fans earned before the dress multiplier. DetermineFansIncrease computes it, and it is zero
    /// outside the rehearsal loop.
    /// </summary>
    private int m_totalFansToAward;

    private float m_starBarPosition;

    private float m_starBarTarget;

    /// <summary>
    /// Count of FlyStarParticle coroutines still in flight. SequenceFlow waits until it drops back
    /// to zero before it advances.
    /// </summary>
    private int m_flyingStarCount;

    private int m_playerObjectiveMatchedTiles;

    private int m_bonusTimeObjectiveMatchedTiles;

    /// <summary>
    /// Step rows indexed by overall step index, sized from m_stepsAchieved so that rows from every
    /// star objective fit in one array.
    /// </summary>
    private GameObject[] m_objectiveObjList;

    /// <summary>
    /// Completed stars built in the training objective rows, in creation order. SequenceFlow flies
    /// them one by one to the matching m_destStars slot.
    /// </summary>
    private List<GameObject> m_sourceStars = new List<GameObject>();

    /// <summary>
    /// Empty rehearsal slots the player has not yet filled. Index i receives the flight from
    /// m_sourceStars[i].
    /// </summary>
    private List<GameObject> m_destStars = new List<GameObject>();

    private float m_currentFansPerSecond;
    private float m_rendereredFans;

    private bool m_skipServerCode;

    /// <summary>
    /// Guard so that RunContinueEvents, and the scene change it can push, happens at most once.
    /// </summary>
    private bool m_continueEventsRun;

    /// <summary>
    /// Set as the last step of SequenceFlow. The RehearsalRewards state polls it to know when the
    /// objective rows have been hidden.
    /// </summary>
    private bool m_sequenceFlowComplete;

    /// <summary>
    /// Values read by the I2 parameter callbacks at the bottom of this class. They must be assigned
    /// before DynamicLocalize.Translate is called, because the callbacks read them during the
    /// translation.
    /// </summary>
    private DanceScript.MoveType m_newDanceMoveToTranslate;

    private DanceScript.MoveType m_previousDanceMoveToTranslate;

    private DanceScript.MoveType m_nextDanceMoveToTranslate;

    private int m_moveUpgradeLevelToTranslate;

    private DanceScript.DanceType m_danceTypeToTranslate;

    private int m_danceUpgradeLevelToTranslate;

    private int m_unlockAnimHash = Animator.StringToHash("removeLock");

    private int m_feedbackTextAnimHash = Animator.StringToHash("start");

    /// <summary>
    /// Outstanding ClaimReward calls. ClaimRewards increments it per level, both callbacks
    /// decrement it, and InitialiseRewards waits for it to reach zero.
    /// </summary>
    private int m_claimsInProgress = 0;

    private TrainingScoreParameters m_trainingScoreParameters;

    public static uint AUDIOSTATE_TRAINING = ShortIDGenerator.Compute("Train");

    private bool m_star1SndPlayed;
    private bool m_star2SndPlayed;
    private bool m_star3SndPlayed;
    private bool m_starFillSound;
    private bool m_barFillPlaying;
    /// <summary>
    /// Keeps AdvanceState in the Rewards state from starting a second
    /// AwardStarsToPlayerAndAdvanceState.
    /// </summary>
    private bool m_rewardsStateCoroutineSpawned;

    /// <summary>
    /// Reset the screen and cache the Match3Script singleton, which RunningFtue and
    /// RunningSecondRehearsalFtue read later.
    /// </summary>
    private void Start()
    {
        PreObjectiveClear();
        m_Match3Script = Match3Script.Instance;
        m_awardStars = null;
    }

    /// <summary>
    /// Puts the shown UI back into its blank state. It hides templates, reward cards and objective
    /// slots, empties the hint text and the unlocked card list, and zeroes the multiplier slider.
    /// ClearClonesOut calls this again after destroying clones.
    /// </summary>
    private void PreObjectiveClear()
    {
        m_referenceObjective.SetActive(false);
        m_referenceStar.SetActive(false);
        m_referenceStarParticle.SetActive(false);
        m_referenceFansX.SetActive(false);
        m_dressRehearsalContainer.SetActive(false);
        foreach (var obj in m_rewardsObjList)
        {
            obj.SetActive(false);
        }

        foreach (var container in m_objectiveContainers)
        {
            container.m_container.SetActive(false);
        }

        if (m_feedbackText != null)
        {
            foreach (var text in m_feedbackText)
            {
                text.text = string.Empty;
            }
        }

        m_unlockedCards = new List<UnlockedCard>();
        if(m_multiplierSlider != null)
        {
            m_multiplierSlider.value = 0;
        }
    }

    /// <summary>
    /// While false, Update skips the state machine entirely; ObjectivesStart sets it.
    /// </summary>
    private bool m_objectivesVisible;
    /// <summary>
    /// Set when any card shows unlock feedback. AwardStarsToPlayerInternal reads it at the time it
    /// builds its batch, to decide whether to regenerate the rehearsal objectives as well.
    /// </summary>
    private bool m_rerollRehearsal;

    private CoreTopPanelScript m_topPanelScript;

    /// <summary>
    /// Set when any key goes down during a skippable wait. While it is set, later
    /// SkippableWaitForSeconds calls return at once and star flights run three times as fast, so
    /// each phase clears it before starting.
    /// </summary>
    private bool m_stateSkipPressed;

    [Inject]
    private PlayerProfile m_playerProfile = null;

    [Inject]
    private PlayerInventory m_playerInventory = null;

    [Inject]
    private GalvodorApiLeaderboard m_galvodorApiLeaderboards = null;

    [Inject]
    private Match3Objectives m_match3Objectives = null;

    [Inject]
    private GalvodorApiGeneral m_galvodorApiGeneral = null;


    /// <summary>
    /// Entry point for the results page. The order matters: m_rehearsal and m_success must be known
    /// before DetermineFansIncrease and EnableResultObjects use them, and the state must be
    /// Objectives before SequenceFlow starts.
    /// </summary>
    public void ObjectivesStart()
    {
        m_topPanelScript = FindObjectOfType<CoreTopPanelScript>();

        // GameObject.Find returns null when no object has this name, so the scene must contain one
        // named TrainingScoreParameters.
        m_trainingScoreParameters = GameObject.Find("TrainingScoreParameters").GetComponent<TrainingScoreParameters>();

        m_rehearsal = BRIBERO.Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining;

        m_success = DeterminePassOrFail();

        // Start the shown fan target at the raw rehearsal score. ApplyFansMultiplier and the end
        // of the multiplier step then raise it.
        m_fansRenderTarget = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore;

        m_totalFansToAward = DetermineFansIncrease();

        // Cast to int truncates toward zero. For example, 1851 fans times 1.25 is 2313.75 and is
        // stored as 2313, while AwardFansToPlayer rounds the same product to 2314.
        BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_fanAddedFromDressRehearsal =
            (int)(m_totalFansToAward * BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_dressFanMultiplier);

        if (m_topPanelScript != null)
        {
             m_topPanelScript.CalculateStars();
        }

        if(m_unlocksStackPosition == null)
        {
            // if we dont have a different unlocks stack box from the rewards stack box then tie them together

            m_unlocksStackPosition = m_stackPosition;
        }

        if (!m_success)
        {
            AkSoundEngine.PostEvent("Match3Quit", WwiseAudioEvent.DefaultSoundObject);
        }

        // Set the fan counting speed back to its starting rate for this run.
        m_currentFansPerSecond = m_initialFansPerSecond;

        EnableResultObjects();

        // Clear the star sound flags for this run.
        m_star1SndPlayed = false;
        m_star2SndPlayed = false;
        m_star3SndPlayed = false;
        m_starFillSound = false;

        m_objectivesVisible = true;

        SetState(StateType.Objectives);

        StartCoroutine(SequenceFlow());
    }


    /// <summary>
    /// Builds the objective rows one by one, then runs the branch for the loop type. Training moves
    /// earned stars into the rehearsal panel and calls AdvanceState. Other loop types show the
    /// final multiplied fan count and wait for particles to finish. Finally it hides every row and
    /// sets m_sequenceFlowComplete, which the RehearsalRewards state polls.
    /// </summary>
    public IEnumerator SequenceFlow()
    {
        yield return new WaitForSeconds(m_timeBeforeStart);

        // Indexing by the current loop type assumes Match3Objectives has a list for it.
        Match3Objectives.ObjectiveList objectiveList = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType];

        CoreLoopScoreData scoreData = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData;
        m_objectiveObjList = new GameObject[scoreData.m_stepsAchieved.Length];

        // Outside SingleMoveTraining the screen enters RehearsalRewards now, so Update shows the
        // fans panel and redraws the fan text while the rows appear.
        if (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.SingleMoveTraining)
        {
            SetState(StateType.RehearsalRewards);
        }

        m_stateSkipPressed = false;

        // Now populate them
        for (int i = 0; i < objectiveList.m_starObjectives.Count; i++)
        {
            // Each row waits its interval first; a skip press makes this and later waits in the
            // phase return at once.
            yield return StartCoroutine(SkippableWaitForSeconds(m_starObjectiveInterval));
            if (objectiveList.m_starObjectives.Count == 1)
            {
                //if there is only 1 star objective (leg practice) then populate all 3 objective rows with it
                PopulateObjectiveContainer(0, m_objectiveContainers[1]);
            }
            else if (i < m_objectiveContainers.Length)
            {
                // Rows beyond the number of container slots are skipped, but their stars can still
                // be in the score data.
                PopulateObjectiveContainer(i, m_objectiveContainers[i]);
                
                
                // For loop types other than training, each awarded objective raises the shown fan
                // target to that objective's multiplier.
                var starsAwarded = scoreData.m_starsAwarded[i];
                
                if(starsAwarded && BRIBERO.Singleton<GameManager>.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.SingleMoveTraining)
                {
                    Debug.Log(" xxxx GW ApplyFansMultiplier");
                    ApplyFansMultiplier(i);

                    //play some feedback step showing the multiplier
                    var hi = m_animateFansPanel;
                    if (m_animateFansPanel != null)
                    {
                        hi.SetTrigger("TriggerHeart");
                    }
                }                
            }
        }

        //play star 5 sound and get fan multiplier from objectives
        if (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.SingleMoveTraining)
        {
            // After every row is in, the target jumps to the full dress multiplier. The boost
            // label shows it as a percentage gain; for example, 1.25 gives 125 - 100 = 25, shown
            // as "25%".
            yield return StartCoroutine(SkippableWaitForSeconds(m_starObjectiveInterval));

            m_fansRenderTarget = Mathf.RoundToInt(
                m_totalFansToAward * BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_dressFanMultiplier);

            int fanBoostPercent =
                Mathf.RoundToInt(100 * BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_dressFanMultiplier) - 100;

            m_dressFanBoosterText.text = fanBoostPercent.ToString() + "%";
            m_dressFanBoosterPanel.SetActive(true);

            AkSoundEngine.PostEvent("rehStar5", WwiseAudioEvent.DefaultSoundObject);
            m_animateFansPanel.SetTrigger("TriggerHeart");

            yield return StartCoroutine(SkippableWaitForSeconds(m_starObjectiveInterval));
        }

        yield return StartCoroutine(SkippableWaitForSeconds(m_timeBetweenObjectivesAndRehearsalUnlock));

        if (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
        {
            // Animate the rehearsal part available in
            m_dressRehearsalContainer.SetActive(true);

            // copy our stars into the rehearsal area
            var noofStars = BRIBERO.Singleton<GameManager>.Instance.CoreLoopStarsRequiredForRehearsal;

            //if there is only 1 star objective (leg practice) then unlock rehearsal 2 stars earlier
            if(objectiveList.m_starObjectives.Count == 1)
            {
                noofStars = 3;
            }
            
            // Show the lock while the player's stars are below the slot count.
            m_dressRehearsalLockRoot.SetActive(m_playerProfile.Stars < noofStars);

            // Slots the player already owns are drawn complete; the rest are queued in m_destStars
            // as flight targets.
            for (int i = 0; i < noofStars; i++)
            {
                GameObject newStar = Instantiate<GameObject>(m_referenceStar);
                newStar.SetActive(true);
                newStar.transform.SetParent(m_dressRehearsalStarsParent.transform, false);
                
                if (i < m_playerProfile.Stars)
                {
                    newStar.GetComponent<Image>().color = m_starCompleteColour;
                    var starScript = newStar.GetComponent<ActiveStarState>();
                    starScript.StartAsActive();
                    starScript.Complete();
                }
                else
                {
                    m_destStars.Add(newStar);
                }

                var starAnim = newStar.GetComponent<Animator>();
                starAnim.SetTrigger("starAnimOn");
            }

            // True when the empty slots exactly cover the shortfall. For example, with 5 required
            // and 2 owned there are 3 empty slots, 2 + 3 == 5, and the last flight opens the
            // rehearsal.
            bool dressRehearsalUnlocks = (m_playerProfile.Stars + m_destStars.Count == noofStars);

            m_stateSkipPressed = false;

            yield return StartCoroutine(SkippableWaitForSeconds(m_rehearsalTimeBeforeStars));

            // Flights are capped by both lists. If fewer stars were earned than there are empty
            // slots, the flight marked as unlocking never launches, so the unlock popup is not
            // raised.
            for (int i = 0; i < m_sourceStars.Count; i++)
            {
                if (i > 0)
                {
                    yield return StartCoroutine(SkippableWaitForSeconds(m_rehearsalTimeBetweenStars));
                }

                if (i < m_destStars.Count)
                {
                    bool unlocksRehearsal = (i == m_destStars.Count - 1) && dressRehearsalUnlocks;
                    // Flights run in parallel and are not awaited here; m_flyingStarCount tracks
                    // them.
                    StartCoroutine(FlyStarParticle(m_sourceStars[i], m_destStars[i], unlocksRehearsal, i));
                    if (unlocksRehearsal)
                    {
                        m_timeAfterLastStarLaunch += m_extraTimeToSeeRehearsalPopup;
                    }
                }
            }

            yield return StartCoroutine(SkippableWaitForSeconds(m_timeAfterLastStarLaunch));

            // Do not advance until every star has landed, since landing is what colours the slot
            // and can raise the unlock popup.
            while (m_flyingStarCount > 0)
            {
                yield return null;
            }

            if (m_stateSkipPressed)
            {
                yield return new WaitForSeconds(0.5f);
            }

            m_stateSkipPressed = false;

            // State is still Objectives here, so this moves on to Rewards or Finale.
            AdvanceState();
        }
        else
        {
            m_stateSkipPressed = false;

            // Record the final multiplied fan total for the rehearsal branch.
            m_rendereredFans = m_totalFansToAward *
                BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_dressFanMultiplier;

            yield return StartCoroutine(SkippableWaitForSeconds(m_timeAfterObjectivesInRehearsal));

            // Hold until the particle transitions on screen have finished.
            while (m_particleTransitionSetup.AnyActiveParticles())
            {
                yield return null;
            }

            // After a skip, leave a short fixed pause so the jump is not abrupt.
            if (m_stateSkipPressed)
            {
                yield return new WaitForSeconds(1.0f);
            }
        }

        // Hide the objective panel and the first three rows explicitly, however many were filled.
        m_objectiveContainer.SetActive(false);
        m_objectiveContainers[0].m_container.SetActive(false);
        m_objectiveContainers[1].m_container.SetActive(false);
        m_objectiveContainers[2].m_container.SetActive(false);
        m_dressRehearsalContainer.SetActive(false);

        m_sequenceFlowComplete = true;
    }

    /// <summary>
    /// Waits while the dance progress UI is busy. The first key press during the wait doubles its
    /// processing speed and sets the skip flag, so later presses have no further effect.
    /// </summary>
    private IEnumerator SkeepableDanceProgress()
    {
        while (m_danceProgressUI.Busy())
        {
            if (!m_stateSkipPressed && Input.anyKeyDown)
            {
                m_stateSkipPressed = true;
                m_danceProgressUI.DoubleProcessSpeed();
            }

            yield return null;
        }
    }


    /// <summary>
    /// Waits up to the given time, counted in scaled frame time. It ends early on any key down, or
    /// returns at once if a skip is already pending, so one tap collapses the rest of the current
    /// phase.
    /// </summary>
    private IEnumerator SkippableWaitForSeconds(float seconds)
    {
        if (m_stateSkipPressed)
        {
            yield break;
        }

        float timeElapsed = 0;
        while (timeElapsed < seconds)
        {
            if (Input.anyKeyDown)
            {
                m_stateSkipPressed = true;
                yield break;
            }
            timeElapsed += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Moves a clone of the particle template in canvas space from one star to another over
    /// m_starFlyTime. On arrival it marks the target star complete, plays a numbered sound, and
    /// optionally raises the rehearsal popup. It keeps m_flyingStarCount balanced, since it
    /// increments on entry and decrements as its last step.
    /// </summary>
    private IEnumerator FlyStarParticle(GameObject fromStar, GameObject toStar, bool thisUnlocksRehearsal, int starNumber)
    {
        m_flyingStarCount++;
        // World positions of each star's local origin, so the flight lines up even though the
        // stars sit under different parents.
        var fromPosition = fromStar.transform.TransformPoint(Vector3.zero);
        var toPosition = toStar.transform.TransformPoint(Vector3.zero);
        var starParticle = Instantiate<GameObject>(m_referenceStarParticle);
        starParticle.SetActive(true);
        starParticle.transform.SetParent(m_canvas.transform, false);
        starParticle.transform.position = fromPosition;
        starParticle.transform.localScale = fromStar.transform.localScale;
        float t = 0;

        AkSoundEngine.PostEvent("starFly", WwiseAudioEvent.DefaultSoundObject);

        while (t < m_starFlyTime)
        {
            t += Time.deltaTime;
            // While skipping, time advances by three frames' worth per frame, so the flight takes
            // about a third as long.
            if (m_stateSkipPressed)
            {
                t += Time.deltaTime * 2.0f;
            }
            // On the last frame t can pass m_starFlyTime; Vector3.Lerp clamps its factor to 1, so
            // the particle ends exactly on the target.
            Vector3 newPosition = Vector3.Lerp(fromPosition, toPosition, t/ m_starFlyTime);
            starParticle.transform.position = newPosition;
            yield return null;
        }

        Destroy(starParticle);

        var starAnim = toStar.GetComponent<Animator>();
        starAnim.SetTrigger("starAnimOn");

        toStar.GetComponent<Image>().color = m_starCompleteColour;
        var starScript = toStar.GetComponent<ActiveStarState>();
        starScript.StartAsActive();
        starScript.Complete();

        // Only star numbers 0 to 4 have a sound; star 0 plays rehStar1 and star 4 plays rehStar5.
        if (starNumber >= 0 && starNumber <= 4)
        {
                AkSoundEngine.PostEvent("rehStar" + (starNumber + 1), WwiseAudioEvent.DefaultSoundObject);
        }

        if (thisUnlocksRehearsal)
        {
            m_unlockAnim.SetTrigger(m_unlockAnimHash);
            BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.RehearsalAvailablePopup);
        }
        m_flyingStarCount--;
    }

    /// <summary>
    /// Fills one row slot for the star objective at objectiveIndex. In training it draws the
    /// objective's stars; for other loop types it draws a multiplier label. It then clones a step
    /// row for each step and stores it in m_objectiveObjList at its overall step index.
    /// </summary>
    private void PopulateObjectiveContainer(
        int objectiveIndex,
        ObjectiveContainer container)
    {
        container.m_container.SetActive(true);

        Match3Objectives.ObjectiveList objectiveList = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType];

        Match3Objectives.StarObjective starObjective = objectiveList.m_starObjectives[objectiveIndex];
        CoreLoopScoreData scoreData = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData;
        bool stepsSuccess = scoreData.m_starsAwarded[objectiveIndex];

        // In training, every star of an awarded objective is drawn complete and queued in
        // m_sourceStars for the flight to the rehearsal panel. Each star also plays a pass or fail
        // sound.
        if (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
        {
            for (var i = 0; i < starObjective.m_noofStars; i++)
            {
                GameObject newStar = Instantiate<GameObject>(m_referenceStar);
                newStar.SetActive(true);

                newStar.transform.SetParent(container.m_starParent.transform, false);
                if (stepsSuccess)
                {
                    newStar.GetComponent<Image>().color = m_starCompleteColour;
                    m_sourceStars.Add(newStar);
                    var starScript = newStar.GetComponent<ActiveStarState>();
                    starScript.StartAsActive();
                    starScript.Complete();

                    AkSoundEngine.PostEvent("objectivePass", WwiseAudioEvent.DefaultSoundObject);
                }
                else
                {
                    AkSoundEngine.PostEvent("objectiveFail", WwiseAudioEvent.DefaultSoundObject);
                }
                var starAnim = newStar.GetComponent<Animator>();
                starAnim.SetTrigger("starAnimOn");

            }
        }
        else
        {
           // put in the multiplier text object
            if(!m_ftueChecker.gameObject.activeInHierarchy)
            {                  
                GameObject newText = Instantiate<GameObject>(m_referenceFansX);
                newText.SetActive(true);

                newText.transform.SetParent(container.m_starParent.transform, false);
                var textObj = newText.GetComponent<Text>();
                textObj.color = stepsSuccess ? m_succeededStarTextColour : m_failedStarTextColour;

                //get the multiplier

                if (starObjective.m_noofStars == 3)
                {
                    textObj.text = "<size=40>x</size>4";
                }
                else
                {

                    string starName = "objectivePass";

                    if (stepsSuccess)
                    {
                        starName = "objectivePass";
                    }
                    else
                    {
                        starName = "objectiveFail";
                    }


                    switch (objectiveIndex)
                    {
                        case 0:
                            textObj.text = "<size=40>x</size>2";
                            AkSoundEngine.PostEvent(starName, WwiseAudioEvent.DefaultSoundObject);
                            break;
                        case 1:
                            textObj.text = "<size=40>x</size>3";
                            AkSoundEngine.PostEvent(starName, WwiseAudioEvent.DefaultSoundObject);
                            break;
                        case 2:
                            textObj.text = "<size=40>x</size>4";
                            AkSoundEngine.PostEvent(starName, WwiseAudioEvent.DefaultSoundObject);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        for (var stepIndex = 0; stepIndex < starObjective.m_steps.Count; stepIndex++)
        {
            Match3Objectives.StepObjective objective = starObjective.m_steps[stepIndex];
            // Steps are numbered per star objective, so the objective's start offset maps them
            // onto the flat m_stepsAchieved array; for example, step 1 of an objective that starts
            // at 4 reads entry 5.
            int overallStepIndex = stepIndex + starObjective.m_danceStartIndex;

            GameObject newObjective = Instantiate<GameObject>(m_referenceObjective);

            bool stepSucceeded = scoreData.m_stepsAchieved[overallStepIndex];

            PopulateStepObjective(newObjective, objective, stepSucceeded);

            newObjective.SetActive(true);
            newObjective.transform.SetParent(container.m_objectiveParent.transform, false);
            m_objectiveObjList[overallStepIndex] = newObjective;
        }
    }

    /// <summary>
    /// Sets the dance name, goal sprite, colour and completed state of one step row. Each completed
    /// step increments m_objectivesCompleted, which AdvanceState later uses to choose between the
    /// rewards sequence and Finale.
    /// </summary>
    private void PopulateStepObjective(
        GameObject objective,
        Match3Objectives.StepObjective stepObjective,
        bool stepSucceeded)
    {
        ResultObjective resultObjective = objective.GetComponent<ResultObjective>();

        string danceName = DanceScript.DanceMoveToDanceMoveName(stepObjective.m_moveType);
        resultObjective.m_danceName.text = danceName;

        if(m_gemImages == null)
        {
            m_gemImages = FindObjectOfType<ObjectiveImages>();
        }

        Sprite goalSprite = null;
        // A missing key leaves the sprite null rather than throwing.
        m_gemImages.m_objectiveImages.TryGetValue(stepObjective.m_objectiveType, out goalSprite);
        resultObjective.m_objectiveImage.sprite = goalSprite;
        // The objective image is hidden; its sprite is shown through the dance icon override
        // instead.
        resultObjective.m_objectiveImage.gameObject.SetActive(false);


        resultObjective.m_danceIcon.overrideSprite = goalSprite;
        resultObjective.m_moveType = stepObjective.m_moveType;
        resultObjective.m_objectiveType = stepObjective.m_objectiveType;
        var colour = m_objectiveColours.FindColour(stepObjective.m_objectiveType);

        if (stepSucceeded)
        {
            resultObjective.SetCompletedIcon(true, colour);
            resultObjective.m_completed = true;
            m_objectivesCompleted++;
        }
        else
        {
            resultObjective.SetCompletedIcon(false, colour);
            resultObjective.m_completed = false;
        }
    }

    /// <summary>
    /// Raises the shown fan target to the rehearsal score times this objective's factor: x4 for a
    /// three-star objective, otherwise x2, x3 or x4 for index 0, 1 or 2. For example, a score of
    /// 500 at index 1 gives 1500. Any other index leaves the target unchanged.
    /// </summary>
    public void ApplyFansMultiplier(int objectiveIndex)
    {
        Debug.Log(" xxxxxxxxxxxxxxxxxxx ApplyFansMultiplier    " + objectiveIndex);

        Match3Objectives.ObjectiveList objectiveList = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType];
        Match3Objectives.StarObjective starObjective = objectiveList.m_starObjectives[objectiveIndex];
        

        if (starObjective.m_noofStars == 3)
        {
            m_fansRenderTarget = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore * 4; 
        }
        else
        {
            int old = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore;
            switch (objectiveIndex)
            {
                case 0:
                    m_fansRenderTarget = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore * 2;
                    break;
                case 1:
                    m_fansRenderTarget = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore * 3;
                    break;
                case 2:
                    m_fansRenderTarget = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore * 4;
                    break;

            }

            // The target never drops below the unmultiplied score.
            if(m_fansRenderTarget < old)
            {
                m_fansRenderTarget = old;
            }

        }
    }

    /// <summary>
    /// Drives the timed and polled state changes; the other transitions come from AdvanceState and
    /// the coroutines.
    /// </summary>
    private void Update()
    {
        m_particleTransitionSetup.Update();

        if (m_objectivesVisible)
        {
            m_stateTime += Time.deltaTime;
            switch(m_state)
            {
                case StateType.Objectives:
                case StateType.Rewards:
                break;

                case StateType.RehearsalRewards:

                    bool playFans = false;

                    // A skip jumps straight to the final multiplied fan count instead of waiting
                    // for SequenceFlow to reach it.
                    if (m_stateSkipPressed)
                    {
                        m_fansRenderTarget = Mathf.RoundToInt(
                            m_totalFansToAward * BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_dressFanMultiplier);
                    }

                    if(playFans && !m_barFillPlaying)
                    {
                        m_barFillPlaying = true;
                    }
                    else if(!playFans && m_barFillPlaying)
                    {
                        m_barFillPlaying = false;
                    }

                    SetFansText(m_fansRenderTarget);
                
                    // Leave once SequenceFlow has hidden all the rows.
                    if (m_sequenceFlowComplete)
                    {
                        SetState(StateType.RehearsalPostRewards);
                    }
                    break;

                case StateType.RehearsalPostRewards:
                    if (m_stateTime > m_timeBlankAfterFans)
                    {
                        SetState(StateType.RehearsalAwardToPlayer);
                    }
                    break;

                // Unlocks resolves on the next frame. If the FTUE unlock step is pending,
                // AdvanceState invokes its event again each frame until FtuePassDanceUnlock sets
                // DanceUnlockFtueCheck.
                case StateType.Unlocks:
                    AdvanceState();
                    break;

                case StateType.Finale:
                    if (m_stateTime > m_timeOnFinale)
                    {
                        SetState(StateType.Waiting);
                    }
                    break;

                case StateType.Waiting:
                break;
            }
        }
    }

    /// <summary>
    /// Moves on from phases that end on an outside signal: the end of the star flights, the rewards
    /// sequence, the FTUE callbacks and FastForward. Objectives goes to Rewards, Finale or Waiting;
    /// Rewards starts the star award, which goes on to Unlocks; Unlocks goes to Finale.
    /// </summary>
    public void AdvanceState()
    {
        switch (m_state)
        {
            case StateType.Objectives:
                if (m_success)
                {
                    SetState(StateType.Rewards);

                    // Training with at least one completed step plays the card rewards, and
                    // InitialiseRewards calls back here when done. With no completed steps, the
                    // screen goes straight to Finale.
                    if(!m_rehearsal)
                    {
                        if(m_objectivesCompleted > 0)
                        {
                            StartCoroutine(InitialiseRewards(m_objectiveObjList, m_rewardsObjList));
                            m_rewardsContainer.SetActive(true);
                        }
                        else
                        {

                            SetState(StateType.Finale);
                            
                        }
                        
                    }                    
                }
                else
                {
                    SetState(StateType.Waiting);
                }
                break;
            case StateType.Rewards:
                // don't award for a dress rehearsal
                if (m_rehearsal)
                {
                }
                else if(StarsFTUE())
                {
                    m_ftuePassLevelUp.Invoke();
                }
                else if (!m_rewardsStateCoroutineSpawned)
                {
                    AkSoundEngine.PostEvent("Match3Quit", WwiseAudioEvent.DefaultSoundObject);

                    m_rewardsStateCoroutineSpawned = true;
                    StartCoroutine(AwardStarsToPlayerAndAdvanceState());
                }
                break;
            case StateType.Unlocks:
                if (!m_rehearsal && RunningFtue() && !DanceUnlockFtueCheck)
                {
                    m_ftuePassUnlockDance.Invoke();
                }
                else
                {
                    SetState(StateType.Finale);
                }
                break;
            case StateType.Finale:
                break;

            case StateType.Waiting:
                break;
        }
    }


    /// <summary>
    /// True only while the FTUE runs and the level-up step has not yet been passed.
    /// </summary>
    private bool StarsFTUE()
    {
        return RunningFtue() && !LevelUpFtueCheck;
    }

    /// <summary>
    /// Builds the data for one move's card, reading the player's current quantity from
    /// FanLevelManager.
    /// </summary>
    private RewardCardData PopulateRewardCard(DanceScript.MoveType moveType, bool aboutToBeUnlocked)
    {
        int totalQuantity = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity(moveType);

        RewardCardData result = new RewardCardData();
        result.m_totalQuantity = totalQuantity;
        result.m_danceType = DanceScript.DanceMoveToDanceType(moveType);
        result.m_resultObjectiveType = DanceScript.GetObjectiveTypeForDanceMove(moveType);
        result.m_moveType = moveType;
        result.m_aboutToBeUnlocked = aboutToBeUnlocked;
        return result;
    }

    /// <summary>
    /// Applies card data to a ResultCard. A card shows as unlocked if the player owns any of the
    /// move or it is flagged as about to be unlocked.
    /// </summary>
    private void PopulateRewardCard(ResultCard rewardResult, RewardCardData rewardCardData)
    {
        rewardResult.m_danceName.text = DanceScript.DanceMoveToDanceMoveName(rewardCardData.m_moveType);

        Sprite goalSprite = null;
        m_gemImages.m_objectiveImages.TryGetValue(rewardCardData.m_resultObjectiveType, out goalSprite);
        rewardResult.m_objectiveImage.sprite = goalSprite;

        if (m_moveSolidImages != null)
        {
            var danceIcon = m_moveSolidImages.SafeGetImage(rewardCardData.m_moveType);
            rewardResult.m_danceIcon.overrideSprite = danceIcon;
        }

        if (rewardCardData.m_totalQuantity > 0 || rewardCardData.m_aboutToBeUnlocked)
        {
            rewardResult.SetAsUnlocked();
        }
        else
        {
            rewardResult.SetAsLocked();
        }
    }

    /// <summary>
    /// Callback for the FTUE script. The flag makes StarsFTUE false so that the Rewards state can
    /// go on to award stars.
    /// </summary>
    public void FtuePassLevelUp()
    {
        LevelUpFtueCheck = true;
        AdvanceState();
    }

    public void FtuePassDanceUnlock()
    {
        DanceUnlockFtueCheck = true;
        AdvanceState();
    }
    

    public bool LevelUpFtueCheck;
    public bool DanceUnlockFtueCheck;

    public Color m_danceIconFailColour;
    public Color m_danceIconSuccessColour;

    /// <summary>
    /// The only writer of m_state. It resets the state clock and runs entry actions: it shows the
    /// fans panel, starts the fan award, or on Waiting runs the continue events and reports the
    /// finished game. The full-screen button is active in every state except Waiting.
    /// </summary>
    private void SetState(StateType state)
    {
        m_state = state;
        m_stateTime = 0;

       

        switch (state)
        {
            case StateType.RehearsalRewards:
                m_fansPanel.SetActive(true);
                break;

            case StateType.RehearsalPostRewards:
                break;

            case StateType.RehearsalAwardToPlayer:
                AkSoundEngine.PostEvent("Match3Quit", WwiseAudioEvent.DefaultSoundObject);
                // AwardFansToPlayer moves the state to Waiting itself once the server work is
                // done.
                StartCoroutine(AwardFansToPlayer("rehearsal"));
                break;
            case StateType.Waiting:
                RunContinueEvents();

                switch (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType)
                {
                    case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
                        {
                            BratazoHelper.TrainingFinished(BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData, m_playerProfile.PartnerProDancer);
                        }

                        break;

                    case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                        {
                            BratazoHelper.RehearsalFinished(BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData, m_playerProfile.PartnerProDancer);
                        }

                        break;
                    case GameManager.CoreLoopTypeEnum.FullDanceShow:
                        //  Some shows are scripted so no games to submit
                        Debug.Break();
                        break;
                }

                break;
        }

        if(m_bigInvisibleButton != null)
        {
            m_bigInvisibleButton.SetActive(!(state == StateType.Waiting));
        }
    }

    enum StateType
    {
        Objectives,
        Rewards,
        Unlocks,
        RehearsalRewards,
        RehearsalPostRewards,
        RehearsalAwardToPlayer,
        Finale,
        Waiting
    }


    private bool DeterminePassOrFail()
    {
        // we always pass on the objectives page
        // we might fail at losing session criteria later on in match 3
        bool result = true;
        return result;
    }

    /// <summary>
    /// Only the rehearsal loop earns fans: the rehearsal score times its multiplier, rounded. For
    /// example, 1234 × 1.5 gives 1851.
    /// </summary>
    private int DetermineFansIncrease()
    {
        float increase = 0;

        if (m_rehearsal)
        {
            increase = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanScore * BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_rehearsalFanMultiplier;
        }

        return Mathf.RoundToInt(increase);
    }

    /// <summary>
    /// Shows the success or fail objects and starts the fan text at +0.
    /// </summary>
    private void EnableResultObjects()
    {
        for (int i = 0; i < m_successObjects.Length; i++)
        {
            m_successObjects[i].SetActive(m_success);
        }
        for (int i = 0; i < m_failObjects.Length; i++)
        {
            m_failObjects[i].SetActive(!m_success);
        }
        SetFansText(0);
    }

    /// <summary>
    /// Runs once per run. In the rehearsal loop it adds the fans to the weekly and rehearsal
    /// analytics totals, and on success it runs an FTUE event or pushes the next scene. In the
    /// training loop it runs the FTUE or the success event. Each branch checks its UnityEvent for
    /// null before invoking it.
    /// </summary>
    public void RunContinueEvents()
    {
        if (m_continueEventsRun)
        {
            return;
        }

        m_continueEventsRun = true;


        CameraCompositor.Instance.AllowResolutionChange = true;

        if (m_rehearsal)
        {
            m_playerProfile.AnalyticsInfo.totalFanThisWeek += BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_fanAddedFromDressRehearsal;
            m_playerProfile.AnalyticsInfo.totalFanFromDressRehearsals += BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_fanAddedFromDressRehearsal;

            // m_ftue scripting doesn't take into account failing the dress rehearsal
            if (m_success)
            {

                if (RunningFtue() && m_ftueRehearsal != null)
                {
                    m_ftueRehearsal.Invoke();
                }
                // Second rehearsal for FTUE
                else if (RunningSecondRehearsalFtue() && m_ftueSecondRehearsal != null)
                {
                    m_ftueSecondRehearsal.Invoke();
                }
                else
                {
                    // Go to the leaderboard scene only when the leaderboard is loaded and the
                    // player's score there is above zero; otherwise go to the map.
                    var leaderboardData = m_galvodorApiLeaderboards.Leaderboard;
                    if(leaderboardData != null && leaderboardData.PlayerScore > 0)
                    {
                        BRIBERO.Singleton<ScenePackageManager>.Instance.PushNextScene("LeaderboardsScene");
                    }
                    else
                    {
                        BRIBERO.Singleton<ScenePackageManager>.Instance.PushNextScene("MapScene");
                    }
                    
					if (m_rehearsalSuccessContinueEvents != null)
                        m_rehearsalSuccessContinueEvents.Invoke();
                }
            }
            else
            {
                if (m_rehearsalFailContinueEvents != null)
                    m_rehearsalFailContinueEvents.Invoke();
            }
        }
        else
        {
            if (m_success)
            {
                if (RunningFtue())
                {
                    if (m_ftueTraining != null)
                    {
                        m_ftueTraining.Invoke();
                    }
                }
                else
                {
					if (m_trainingSuccessContinueEvents != null)
                        m_trainingSuccessContinueEvents.Invoke();
                }
            }
            else
            {
				if (m_trainingFailContinueEvents != null)
                    m_trainingFailContinueEvents.Invoke();
            }
        }
    }

    private void SetFansText(int amount)
    {
        m_newFansText.text = "+" + amount;
    }

    /// <summary>
    /// Posts the fans for the rehearsal. For example, 1851 × 1.25 is rounded to 2314. The FTUE
    /// first rehearsal posts nothing, and the second adds 2000. The fans and a new rehearsal
    /// objective set go in one batch, and the leaderboard is updated only if the fan callback
    /// reported success. Whatever the result, the state ends at Waiting.
    /// </summary>
    private IEnumerator AwardFansToPlayer(string reason)
    {
        int fansToAward = Mathf.RoundToInt(
            m_totalFansToAward * BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_dressFanMultiplier);

        

        //Add extra fans for the second rehearsal of the FTUE
        if (RunningSecondRehearsalFtue())
        {
            fansToAward += 2000;

        }
        //Cancel rehearsal fans if it the first one
        else if (RunningFtue())
        {
            fansToAward = 0;
        }

        if (fansToAward > 0)
        {
            bool updateFansOnServerSucceeded = false;
            var batch = new BatchPost();
            yield return batch.AddFans(fansToAward, reason, () => updateFansOnServerSucceeded = true, null);
            
            yield return m_playerProfile.GenerateAndSetObjectivesInBatch(
                batch, m_match3Objectives,
                GameManager.CoreLoopTypeEnum.FullDanceTraining,
                false, null, null
            );

            yield return batch.Apply();

            if (updateFansOnServerSucceeded)
            {
                yield return m_galvodorApiLeaderboards.StartCoroutine(m_galvodorApiLeaderboards.UpdateLeaderboard(fansToAward, null, null));
            }
        }

        SetState(StateType.Waiting);

        yield break;
    }

    /// <summary>
    /// Adds star work to a batch the caller owns, only for training with stars earned. Stars are
    /// skipped while the store is in FTUE, but the training objectives are still regenerated, and
    /// the rehearsal objectives too when m_rerollRehearsal is set.
    /// </summary>
    private IEnumerator AwardStarsToPlayerInternal(BatchPost batch)
    {
        CoreLoopScoreData scoreData = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData;
        if (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining && scoreData.m_totalStarsAwarded > 0)
        {
            if (!FtueStoreState.IsInFTUE())
            {
                yield return batch.AddStars(scoreData.m_totalStarsAwarded, () => StarsAddedSuccessfully(scoreData.m_totalStarsAwarded), null);
            }

            //refresh objectives to the T1 list for star earning
            yield return m_playerProfile.GenerateAndSetObjectivesInBatch(
                batch,
                m_match3Objectives,
                GameManager.CoreLoopTypeEnum.SingleMoveTraining,
                false, null, null
            );

            //only refresh t2 objectives if the player has got to the end of the tutorial, aka got the flag
            if (m_rerollRehearsal)
            {
                //set the T2 objectives too - we should also remember that dress rehearsal is unlocked
                yield return m_playerProfile.GenerateAndSetObjectivesInBatch(
                    batch,
                    m_match3Objectives,
                    GameManager.CoreLoopTypeEnum.FullDanceTraining,
                    false, null, null
                );
            }
        }
    }

    /// <summary>
    /// Applies a batch of its own holding only the star work.
    /// </summary>
    private IEnumerator AwardStarsToPlayer()
    {
        var batch = new BatchPost();
        yield return AwardStarsToPlayerInternal(batch);
        yield return StartCoroutine(batch.Apply());
    }

    /// <summary>
    /// Shared handle so the star batch is applied only once. Whichever of InitialiseRewards and
    /// AwardStarsToPlayerAndAdvanceState starts it first owns it, and the other only joins.
    /// </summary>
    private JoinableCoroutine m_awardStars = null;

    /// <summary>
    /// Waits for the star award, starting it only if no other path has, then moves to Unlocks. Once
    /// the player's stars reach the rehearsal requirement it clears DressRehearsalPopupTriggered.
    /// </summary>
    public IEnumerator AwardStarsToPlayerAndAdvanceState()
    {
        CoreLoopScoreData scoreData = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData;
        if (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining && scoreData.m_totalStarsAwarded > 0)
        {
            if (m_awardStars == null)
            {
                m_awardStars = new JoinableCoroutine();
                m_awardStars.Start(AwardStarsToPlayer(), this);
            }

            yield return m_awardStars.Join();

            if (m_playerProfile.Stars >= BRIBERO.Singleton<GameManager>.Instance.CoreLoopStarsRequiredForRehearsal)
            {
                BRIBERO.Singleton<GameManager>.Instance.DressRehearsalPopupTriggered = false;
            }
        }

        SetState(StateType.Unlocks);
    }

    private void StarsAddedSuccessfully(int starsAwarded)
    {
        DailyChallengeManager.Progress(DailyChallengeEntries.Challenge.EarnStars, starsAwarded);
    }

    /// <summary>
    /// Appends a card for a newly unlocked move, with the colour and gem sprite of its objective
    /// type. The sprite lookup uses the indexer rather than TryGetValue.
    /// </summary>
    private UnlockedCard AddUnlockedCard(List<UnlockedCard> unlockedCardList, DanceScript.MoveType unlockedMoveType, GameManager.CoreLoopObjectiveType objectiveType)
    {
        UnlockedCard unlockedCard = new UnlockedCard();
        unlockedCard.m_moveType = unlockedMoveType;
        unlockedCard.m_backgroundColour = m_objectiveColours.FindColour(objectiveType);
        unlockedCard.m_gemSprite = m_gemImages.m_objectiveImages[objectiveType];
        unlockedCardList.Add(unlockedCard);
        return unlockedCard;
    }

    private UnlockedCard AddUnlockedCard(DanceScript.MoveType unlockedMoveType, GameManager.CoreLoopObjectiveType objectiveType)
    {
        return AddUnlockedCard(m_unlockedCards, unlockedMoveType, objectiveType);
    }


    /// <summary>
    /// Inspector-set slot for one objective row: the row root, the parent for step rows, and the
    /// parent for stars or the multiplier label.
    /// </summary>
    [Serializable]
    public class ObjectiveContainer
    {
        public GameObject m_container;
        public GameObject m_objectiveParent;
        public GameObject m_starParent;
    }

    /// <summary>
    /// Per-move card state used between CalculateRewardData and the card display in
    /// InitialiseRewards.
    /// </summary>
    public class RewardCardData
    {
        public FanLevelManager.CardLevel m_previousCardLevel;
        public FanLevelManager.CardLevel m_newCardLevel;
        public int m_currentLevel;
        public float m_substatFraction;
        public int m_targetLevel;
        public float m_xpTargetValue;
        public int m_totalQuantity;
        public DanceScript.DanceType m_danceType;
        public GameManager.CoreLoopObjectiveType m_resultObjectiveType;
        public bool m_unlockFeedbackRequired;
        public DanceScript.MoveType m_moveType;
        public bool m_pendingUnlocked;
        public bool m_aboutToBeUnlocked;
    }

    /// <summary>
    /// Result of CalculateRewardData. It holds the inventory grants to post, per-move card data in
    /// move pool order, the unlocked moves and cards, and card level maps keyed by inventory name.
    /// </summary>
    private class RewardData
    {
        public List<PlayerInventory.InventoryItemData> cardData = new List<PlayerInventory.InventoryItemData>();
        public RewardCardData[] perMove;
        public HashSet<DanceScript.MoveType> leveledUpMoves = new HashSet<DanceScript.MoveType>();
        public HashSet<DanceScript.MoveType> unlockedMoves = new HashSet<DanceScript.MoveType>();
        public List<UnlockedCard> unlockedCards = new List<UnlockedCard>();
        public Dictionary<string, FanLevelManager.CardLevel> startCardLevels = 
                new Dictionary<string, FanLevelManager.CardLevel>();
        public Dictionary<string, FanLevelManager.CardLevel> newCardLevels =
                new Dictionary<string, FanLevelManager.CardLevel>();

        public RewardData(int moveCount)
        {
            perMove = new RewardCardData[moveCount];
        }

        public static string GetInventoryName(DanceScript.MoveType moveType)
        {
            return DanceScript.GenerateUniqueID(moveType);
        }

        public void SetNewCardLevel(DanceScript.MoveType moveType, FanLevelManager.CardLevel newLevel)
        {
            newCardLevels[GetInventoryName(moveType)] = newLevel;
        }
    }

    /// <summary>
    /// Works out the card rewards in three passes. It builds the basic card data, adds one
    /// inventory grant per move with completed steps, and then checks each move's unlock rule. The
    /// progress count uses owned cards as well as session completions. For example, completions
    /// [2,1,0] and owned [3,1,0] give 5, then 5+2=7, minus 1 because move 1 is already owned,
    /// giving 6, then 6 again for move 2.
    /// </summary>
    private RewardData CalculateRewardData(List<DanceScript.MoveType> movesList, CoreLoopScoreData scoreData)
    {
        RewardData result = new RewardData(movesList.Count);

        // Step 1: Basic info
        for (int i = 0; i < movesList.Count; i++)
        {
            DanceScript.MoveType moveType = movesList[i];
            result.perMove[i] = PopulateRewardCard(moveType, false);
        }

        // Step 2: Cards comming from matches
        int movesDoneInSession = 0;

        for (int i = 0; i < movesList.Count; i++)
        {
            DanceScript.MoveType moveType = movesList[i];

            int stepObjectivesCompleted = scoreData.m_stepObjectivesCompleted[i];
            int quantity = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity(movesList[i]);

            movesDoneInSession += stepObjectivesCompleted + quantity;
            if (i > 0 && quantity > 0)
            {
                movesDoneInSession--; // The previous is free
            }

            if (stepObjectivesCompleted > 0)
            {
                string inventoryName = DanceScript.GenerateUniqueID(moveType);
                PlayerInventory.InventoryItemData inventoryItemData =
                    new PlayerInventory.InventoryItemData(inventoryName, stepObjectivesCompleted);

                result.cardData.Add(inventoryItemData);
            }
        }

        // Step 3: Cards unlocked by level

        int starsOfDance =
            BRIBERO.Singleton<FanLevelManager>.Instance.CalulateLevel(movesDoneInSession);

        // Evaluate unlock conditions
        DanceCardUnlockParameters.DanceCardUnlock[] unlockParameters =
            BRIBERO.Singleton<FanLevelManager>.Instance.GetUnlockParameters();

        for (int i = 0; i < movesList.Count; i++)
        {
            RewardCardData rewardData = result.perMove[i];

            // The unlock parameters are indexed in the same order as the move pool.
            DanceCardUnlockParameters.UnlockType unlockType = unlockParameters[i].m_unlockType;
            int unlockLevel = unlockParameters[i].m_level;

            bool unlocksThis = false;

            switch (unlockType)
            {
                case DanceCardUnlockParameters.UnlockType.ByGameProgression:
                    break;
                case DanceCardUnlockParameters.UnlockType.ByPreviousCardLevel:
                    if (i > 0)
                    {
                        int previousCardIndex = i - 1;
                        RewardCardData previousRewardData = result.perMove[previousCardIndex];
                        int previousTargetLevel = previousRewardData.m_targetLevel;

                        if (previousTargetLevel >= unlockLevel)
                        {
                            unlocksThis = true;
                        }
                    }
                    break;
                case DanceCardUnlockParameters.UnlockType.ByDanceLevel:

                    if (starsOfDance >= unlockLevel)
                    {
                        unlocksThis = true;
                    }
                    break;
                default:
                    break;
            }

            if (unlocksThis)
            {
                var moveTypeOfUnlock = movesList[i];
                string inventoryName = DanceScript.GenerateUniqueID(movesList[i]);
                var itemData = new PlayerInventory.InventoryItemData(inventoryName, 1);
                var unlockedObjType = DanceScript.GetObjectiveTypeForDanceMove(movesList[i]);

                bool alreadyHasCard = m_playerInventory.HasAnyOf(inventoryName);
                // In the FTUE, if the player already owns the card with this inventory name,
                // feedback is shown without a new grant. Otherwise, a card already owned is
                // neither granted nor shown.
                if ((RunningFtue()) && inventoryName == "MOVECARDQS2" && alreadyHasCard != false)
                {
                    //do nothing just show the locked card
                    AddUnlockedCard(result.unlockedCards, moveTypeOfUnlock, unlockedObjType);
                    rewardData.m_unlockFeedbackRequired = true;
                }
                else if (!alreadyHasCard)
                {
                    UnlockedCard uc = AddUnlockedCard(result.unlockedCards, moveTypeOfUnlock, unlockedObjType);
                    result.cardData.Add(itemData);
                    result.unlockedMoves.Add(uc.m_moveType);
                    rewardData.m_unlockFeedbackRequired = true;
                }

                if (rewardData.m_unlockFeedbackRequired)
                {
                    var thisRewardData = result.perMove[i];
                    thisRewardData.m_pendingUnlocked = true;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Claims the gem reward for each dance level gained. For example, going from 2 to 4 claims
    /// levels 3 and 4 and returns twice HardCurrencyPerLevelUp. The claims finish asynchronously
    /// and are counted in m_claimsInProgress. Each analytics event gets the running gem total so
    /// far.
    /// </summary>
    private int ClaimRewards(DanceScript.DanceType danceType, int oldDanceLevel, int newDanceLevel)
    {
        int result = 0;

        int rewardAmount = DanceScript.HardCurrencyPerLevelUp;
        string rewardKeyBase = "DanceLevel" + DanceScript.DanceToDanceNameAbbreviation(danceType);

        for (int level = oldDanceLevel + 1; level <= newDanceLevel; level++)
        {
            m_claimsInProgress++;
            m_playerProfile.ClaimReward(
                rewardKeyBase + level.ToString(), true,
                ClaimSuccessful, ClaimFailed
            );

            result += rewardAmount;

            DanceLevelUpAnalytic(danceType, level, result);
        }

        return result;
    }

    /// <summary>
    /// Success and failure both count a claim as finished, so the waiting loop in InitialiseRewards
    /// ends either way.
    /// </summary>
    private void ClaimSuccessful()
    {
        m_claimsInProgress--;
    }

    private void ClaimFailed()
    {
        m_claimsInProgress--;
    }

    private void DanceLevelUpAnalytic(DanceScript.DanceType danceType, int newLevel, int gemsRewarded)
    {
        var danceLevel = new Dictionary<string, object>
        {
            {"dance_type", danceType.ToString()},
            {"dance_level", newLevel},
            {"fan_level", BRIBERO.Singleton<FanLevelManager>.Instance.GetFanLevel()},
            {"gems_in", gemsRewarded},
            {"gem_balance", m_playerProfile.HardCurrency},
        };

        AnalyticsManager.Instance.SendAnalytics("danceLevelledUp", danceLevel);
    }

    /// <summary>
    /// Plays the training rewards sequence. It computes the rewards and the potential dance level,
    /// claims level gems, and posts the card grants with the stars batched in when allowed. It then
    /// shows the cards, runs the dance progress bars, the unlock animations, the gem and fan level
    /// steps, and a hint for the next locked move. It waits for a tap or 30 seconds, hides
    /// everything, and calls AdvanceState.
    /// </summary>
    public IEnumerator InitialiseRewards(
            GameObject[] objectivesList,
            GameObject[] rewardsList
    )
    {
        Match3Objectives.ObjectiveList objectiveList = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType];
        DanceScript.DanceType danceType = objectiveList.m_danceType;
        List<DanceProgression> danceStats = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceStats();

        CoreLoopScoreData scoreData = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData;
        List<DanceScript.MoveType> movesList = DanceScript.GetMovesPoolForDance(danceType);
        int danceLevelNow = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceLevel(danceType);

        int feedbackCount = 0;

        RewardData rewardData = CalculateRewardData(movesList, scoreData);

        // The level estimate here counts only this session's step completions, unlike the count in
        // CalculateRewardData, which also adds owned cards.
        int movesDoneInSession = 0;
        for (int i = 0; i < movesList.Count; i++)
        {
            int stepObjectivesCompleted = scoreData.m_stepObjectivesCompleted[i];
            movesDoneInSession += stepObjectivesCompleted;
        }

        int potentialLevel = danceLevelNow;

        for(int x = 0; x < danceStats.Count; x++)
        {
            if (danceStats[x].DanceType == danceType)
            {
                potentialLevel = danceStats[x].CalculatePotentialLevel(movesDoneInSession);
                break;
            }
        }

        int previousGemCount = m_playerProfile.HardCurrency;
        int rewardGems = 0;
        if (potentialLevel > danceLevelNow)
        {
            rewardGems = ClaimRewards(danceType, danceLevelNow, potentialLevel);
        }

        bool inventorySyncFinished = false;
        if (rewardData.cardData.Count > 0)
        {
            var batch = new BatchPost();
            yield return batch.UnlockItems(rewardData.cardData, null, null);
            bool doViaStars = false;
            // Stars are batched with the cards only outside the level-up FTUE and only if no star
            // award exists yet. Applying through m_awardStars lets
            // AwardStarsToPlayerAndAdvanceState join this batch instead of posting stars a second
            // time.
            if (!StarsFTUE() && m_awardStars == null)
            {
                yield return AwardStarsToPlayerInternal(batch);
                doViaStars = true;
            }
            // The same callback serves success and failure, so a failed sync still releases the
            // wait further down.
            var done = new Action(() => inventorySyncFinished = true);
            batch.AddCallbacks(done, done);

            if (doViaStars)
            {
                m_awardStars = new JoinableCoroutine();
                m_awardStars.Start(batch.Apply(), this);
                yield return m_awardStars.Join();
            }
            else
            {
                yield return batch.Apply();
            }
        }
        else
        {
            inventorySyncFinished = true;
        }

        m_stateSkipPressed = false;


        for(int i = 0; i < movesList.Count; ++i)
        {
            if (i != 0)
            {
                yield return StartCoroutine(SkippableWaitForSeconds(m_timeBetweenCardUnlocks));
            }

            var rewardResult = m_rewardsObjList[i].GetComponent<ResultCard>();
            PopulateRewardCard(rewardResult, rewardData.perMove[i]);

            // Cards are placed in a row from the anchor, each m_unlockCardXInterval further along
            // x.
            Vector3 stackPosition = m_unlocksStackPosition.GetComponent<RectTransform>().position;
            stackPosition.x += i * m_unlockCardXInterval;
            rewardResult.transform.position = stackPosition;

            rewardResult.gameObject.SetActive(true);

            StartCoroutine(rewardResult.TriggerAnimation(true));


        }

        m_stateSkipPressed = false;

        // Wait one frame so the card layout settles before the progress UI is set up.
        yield return new WaitForEndOfFrame();

        m_danceProgressUI.Initialize(danceStats, danceType, potentialLevel, previousGemCount, rewardGems);

        while(m_danceProgressUI.Busy())
        {
            yield return new WaitForEndOfFrame();
        }


        m_stateSkipPressed = false;

        // Only moves with completions this session fill their bar, one after another. Each fill
        // can be sped up by a key press.
        for (int i = 0; i < movesList.Count; ++i)
        {
            var rewardResult = m_rewardsObjList[i].GetComponent<ResultCard>();

            int movesIncrease = scoreData.m_stepObjectivesCompleted[i];

            if (movesIncrease > 0)
            {
                rewardResult.TriggerCardFillAnimation(); 

                m_danceProgressUI.FillTheBar(rewardResult, i, movesIncrease);

                yield return StartCoroutine(SkeepableDanceProgress());
                rewardResult.TriggerCardFillStopAnimation();
            }
        }

        yield return new WaitForSeconds(0.2f);

        for (int i = 0; i < movesList.Count; ++i)
        {

            RewardCardData rewardDataPerMove = rewardData.perMove[i];
            ResultCard rewardResult = m_rewardsObjList[i].GetComponent<ResultCard>();

            // A card flagged for unlock feedback is redrawn as unlocked and plays its unlock
            // animation. The first free hint line gets the new move text, which is why
            // m_newDanceMoveToTranslate is set before Translate.
            if (rewardDataPerMove.m_unlockFeedbackRequired)
            {
                int unlockedCardIndex = i;
                DanceScript.MoveType unlockedMoveType = movesList[unlockedCardIndex];

                m_rerollRehearsal = true;

                if (feedbackCount < m_feedbackText.Length)
                {
                    m_newDanceMoveToTranslate = unlockedMoveType;
                    m_feedbackText[feedbackCount].text = DynamicLocalize.Translate("NEW_DANCE_MOVE_UNLOCKED", m_i2Tags);
                    feedbackCount++;
                }

                ResultCard unlockedResult = m_rewardsObjList[unlockedCardIndex].GetComponent<ResultCard>();
                RewardCardData rewardUnlockDataPerMove = rewardData.perMove[unlockedCardIndex];
                rewardUnlockDataPerMove.m_aboutToBeUnlocked = true;
                PopulateRewardCard(unlockedResult, rewardUnlockDataPerMove);

                rewardResult.TriggerCardUnlockAnimation();
                yield return StartCoroutine(SkippableWaitForSeconds(m_timeBetweenCardAnimAndBarFill));
            }
        }

        m_danceProgressUI.AwardGems();

        while(m_danceProgressUI.Busy())
        {
            yield return null;
        }

        m_danceProgressUI.FillFanLevel();

        yield return StartCoroutine(SkeepableDanceProgress());

        m_danceProgressUI.UpdateFanLevel();

        // Do not leave before every gem claim has answered and the inventory batch has finished.
        while(m_claimsInProgress != 0)
        {
            yield return null;
        }

        yield return new WaitUntil(() => inventorySyncFinished);

        DanceCardUnlockParameters.DanceCardUnlock[] unlockParameters =
            BRIBERO.Singleton<FanLevelManager>.Instance.GetUnlockParameters();

        // If a hint line is still free, describe how to unlock the first move after index 0 that
        // the player owns none of. The loop reads indices 0 to 4 of the move pool and unlock
        // parameters, so both need at least five entries.
        if (feedbackCount < m_feedbackText.Length)
        {
            for (int i = 0; i < 5; i++)
            {
                DanceScript.MoveType moveType = movesList[i];
                int quantity = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity(moveType);

                if (quantity == 0 && i > 0)
                {
                    DanceCardUnlockParameters.UnlockType unlockType = unlockParameters[i].m_unlockType;
                    int unlockLevel = unlockParameters[i].m_level;

                    switch (unlockType)
                    {
                        case DanceCardUnlockParameters.UnlockType.ByGameProgression:
                            break;

                        case DanceCardUnlockParameters.UnlockType.ByPreviousCardLevel:
                            DanceScript.MoveType previousDanceMoveInList = movesList[i - 1];
                            DanceScript.MoveType nextDanceMoveInList = movesList[i];

                            m_previousDanceMoveToTranslate = previousDanceMoveInList;
                            m_nextDanceMoveToTranslate = nextDanceMoveInList;
                            m_moveUpgradeLevelToTranslate = unlockLevel;

                            m_feedbackText[feedbackCount].text = DynamicLocalize.Translate("UNLOCK_DANCE_MOVE_BY_CARD", m_i2Tags);
                            break;

                        case DanceCardUnlockParameters.UnlockType.ByDanceLevel:
                            DanceScript.MoveType danceMoveInList = movesList[i];
                            m_danceTypeToTranslate = objectiveList.m_danceType;
                            m_danceUpgradeLevelToTranslate = unlockLevel;
                            m_nextDanceMoveToTranslate = danceMoveInList;

                            m_feedbackText[feedbackCount].text = DynamicLocalize.Translate("UNLOCK_DANCE_MOVE_BY_DANCE", m_i2Tags);
                            break;
                    }

                    Animator animator = m_feedbackText[feedbackCount].gameObject.GetComponent<Animator>();

                    if (animator != null)
                    {
                        animator.SetTrigger(m_feedbackTextAnimHash);
                    }

                    break;
                }
            }
        }

        m_stateSkipPressed = false;

        m_tapToContinue.gameObject.SetActive(true);
        // Shows the tap prompt for up to 30 seconds; any key ends it early.
        yield return StartCoroutine(SkippableWaitForSeconds(30.0f));
        m_tapToContinue.gameObject.SetActive(false);

        // Hide all cards
        for (int i = 0; i < movesList.Count; ++i)
        {
            ResultCard rewardResult = rewardsList[i].GetComponent<ResultCard>();
            StartCoroutine(rewardResult.TriggerAnimation(false));
        }

        m_danceProgressUI.HideDanceLevelUI();

        for (int i = 0; i < m_feedbackText.Length; i++)
        {
            m_feedbackText[i].gameObject.SetActive(false);
        }

        AdvanceState();
    }

    /// <summary>
    /// Both FTUE checks read flags on the Match3Script cached in Start and return false when there
    /// is none.
    /// </summary>
    private bool RunningFtue()
    {
        if (m_Match3Script == null)
        {
            return false;
        }

        return m_Match3Script.m_runningFtue;
    }

    private bool RunningSecondRehearsalFtue()
    {
        if (m_Match3Script == null)
        {
            return false;
        }

        return m_Match3Script.m_runningRehearsalSecondFtue;
    }

    /// <summary>
    /// Public hook for moving the state on by hand.
    /// </summary>
    public void FastForward()
    {
        AdvanceState();
    }

    public Match3Script m_Match3Script;

    /// <summary>
    /// Destroys the cloned step rows and stars, empties their lists, and resets the UI through
    /// PreObjectiveClear so that the screen can be rebuilt.
    /// </summary>
    private void ClearClonesOut()
    {
        if (m_objectiveObjList != null)
        {
            foreach (GameObject destroyThis in m_objectiveObjList)
            {
                Destroy(destroyThis);
            }
        }

        foreach (GameObject destroyThis in m_sourceStars)
        {
            Destroy(destroyThis);
        }

        foreach (GameObject destroyThis in m_destStars)
        {
            Destroy(destroyThis);
        }

        m_objectiveObjList = null;
        m_sourceStars.Clear();
        m_destStars.Clear();

        PreObjectiveClear();
    }

    /// <summary>
    /// Test entry points. Each clears the score data and clones, sets the loop type (picking FTUE
    /// objectives where named), then raises close and open events so the objectives page is
    /// rebuilt.
    /// </summary>
    public void TestAsTraining()
    {
        BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData = null;
        ClearClonesOut();
        BRIBERO.Singleton<GameManager>.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.SingleMoveTraining;
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseMatch3Objectives);
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenMatch3Objectives);
    }

    public void TestAsDressRehearsal()
    {
        BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData = null;
        ClearClonesOut();
        BRIBERO.Singleton<GameManager>.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceTraining;
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseMatch3Objectives);
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenMatch3Objectives);
    }

    public void TestAsFtueTraining()
    {
        BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData = null;
        ClearClonesOut();
        BRIBERO.Singleton<GameManager>.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.SingleMoveTraining;
        m_match3Objectives.ChooseFtueObjectives(BRIBERO.Singleton<GameManager>.Instance.CoreLoopType,false);
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseMatch3Objectives);
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenMatch3Objectives);
    }

    public void TestAsFtueRehearsal1()
    {
        BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData = null;
        ClearClonesOut();
        BRIBERO.Singleton<GameManager>.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceTraining;
        m_match3Objectives.ChooseFtueObjectives(BRIBERO.Singleton<GameManager>.Instance.CoreLoopType, false);
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseMatch3Objectives);
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenMatch3Objectives);
    }

    public void TestAsFtueRehearsal2()
    {
        BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData = null;
        ClearClonesOut();
        BRIBERO.Singleton<GameManager>.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceTraining;
        m_match3Objectives.ChooseFtueObjectives(BRIBERO.Singleton<GameManager>.Instance.CoreLoopType, true);
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseMatch3Objectives);
        BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenMatch3Objectives);
    }

    /// <summary>
    /// I2 parameter callbacks that append the value stored in the matching translate field.
    /// </summary>
    public void I2NewDanceMove(string variable, StringBuilder builder)
    {
        string danceMoveName = DanceScript.DanceMoveToDanceMoveName(m_newDanceMoveToTranslate);
        builder.Append(danceMoveName);
    }

    public void I2PreviousDanceMove(string variable, StringBuilder builder)
    {
        string danceMoveName = DanceScript.DanceMoveToDanceMoveName(m_previousDanceMoveToTranslate);
        builder.Append(danceMoveName);
    }

    public void I2NextDanceMove(string variable, StringBuilder builder)
    {
        string danceMoveName = DanceScript.DanceMoveToDanceMoveName(m_nextDanceMoveToTranslate);
        builder.Append(danceMoveName);
    }

    public void I2MoveUpgradeLevel(string variable, StringBuilder builder)
    {
        string moveUpgradeLevel = m_moveUpgradeLevelToTranslate.ToString();
        builder.Append(moveUpgradeLevel);
    }

    public void I2DanceType(string variable, StringBuilder builder)
    {
        string danceTypeName = DanceScript.DanceToDanceName(m_danceTypeToTranslate);
        builder.Append(danceTypeName);
    }

    public void I2DanceUpgradeLevel(string variable, StringBuilder builder)
    {
        string danceUpgradeLevel = m_danceUpgradeLevelToTranslate.ToString();
        builder.Append(danceUpgradeLevel);
    }

    /// <summary>
    /// Coroutine wrapper that can be started only once and awaited by any number of callers through
    /// Join. A Join made after the work has ended returns on its next check.
    /// </summary>
    private class JoinableCoroutine
    {
        private bool started = false;
        private bool ended = false;

        public void Start(IEnumerator function, MonoBehaviour owner)
        {
            if (!started)
            {
                started = true;
                ended = false;
                owner.StartCoroutine(DoFunction(function, owner));
            }
        }

        public IEnumerator DoFunction(IEnumerator function, MonoBehaviour owner)
        {
            yield return owner.StartCoroutine(function);
            ended = true;
        }

        public IEnumerator Join()
        {
            yield return new WaitUntil(() => ended);
        }
    }
}
