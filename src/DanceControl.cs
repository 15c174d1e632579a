/*
 * Drives a pair of dancer Animators and a rigged camera through training, rehearsal and a studio
 * show replay, advancing the animation phases from Update each frame. Update samples the female
 * animator's layer-0 state, works out whether the current clip is nearly done and whether a blend
 * has just started or ended, and passes those flags to UpdateMatch3 or UpdateFullDanceShow,
 * depending on the mode set by BeginDanceAnimation or BeginSundayShowReplay. Every dancer state
 * change goes through PlayDanceAnim, which sends the same state name to both animators and records
 * the time used to debounce the next advance. The show replay runs flythrough, intro, alternating
 * specials and fillers, outro, then judge comments and paddle scores, and raises events at each
 * boundary. The camera is either parented to animated bones or placed on a randomised orbit rig
 * around the dancers.
 */
using FullInspector;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using UnityEngine;
using Zenject;
using BRIBERO;

public class DanceControl : BaseBehavior
{
	[Inject]
	private PlayerInventory m_playerInventory;
	[Inject]
	private Match3Objectives m_match3Objectives;

	[SerializeField]
	private UnityEngine.Camera m_mainCamera;

  public int m_trainingMove;
  public Match3Script         match3Script;

  public JudgeScreenManager   m_sundayJudgeScript;

  public Animator  m_femaleAnim;
  public Animator  m_maleAnim;
 
  public Transform m_femaleRoot;
  public Transform m_maleRoot;

  public Transform m_animCameraNode;
  public Transform[] m_cameraAnimAttachNodes;  
  public Transform m_cameraSceneAttachNode;
  public Transform m_cameraOrbitRoot;
  public Transform m_cameraOrbitEnd;

  /// <summary>
  /// Set by PlaceTrainingCamera for shot types 1 and 2. UpdateMatch3 pairs it with the cut timer to
  /// go back to a wide shot.
  /// </summary>
  bool m_camIsCloseUp;
 

  /// <summary>
  /// Seconds since the last PlaceTrainingCamera or spin start. TrainingMatch compares it with
  /// m_trainingModeMinCutTime so that camera cuts are spaced out.
  /// </summary>
  float m_trainingModeTimeSinceLastCut = 0f;
  public float m_trainingModeMinCutTime;

  public float m_camStandardFOV;
  public float m_camFlyThroughFOV;

  public float m_trainingCamBaseRot = 0f;

  /// <summary>
  /// Parameter IDs are hashed once so the per-frame animator calls avoid string lookups. InIdle
  /// gates the start of training moves, Speed receives the music-tempo ratio, ReactType selects the
  /// post-game branch and AddLookLR drives the additive look layer.
  /// </summary>
  private         int  m_inIdleHash      = Animator.StringToHash("InIdle");
  private         int  m_trainingFinishHash = Animator.StringToHash("TrainingFinish");
  private         int  m_speedModifierHash = Animator.StringToHash("Speed");
  private         int  m_showScoreHash = Animator.StringToHash("ShowScore");
  private         int  m_reactIntHash = Animator.StringToHash("ReactType");
  private         int  m_addLookLRHash = Animator.StringToHash("AddLookLR");

  public Transform m_showStartPosition;

  /// <summary>
  /// Per-dance start transforms read by SetDancersToShowStart. The two Waltz transforms also supply
  /// rotations when a Waltz special begins in ReparentCameraAtBlends.
  /// </summary>
  public Transform m_showStartPositionQS;
  public Transform m_showStartPositionAT;
  public Transform m_showStartPositionJIVE;
  public Transform m_showStartPositionCharleston;
  public Transform m_showStartPositionVWaltz;
  public Transform m_showStartPositionVWaltzAlt;
  public Transform m_showStartPositionPasoDoble;
  public Transform m_showStartPositionChaCha;
  public Transform m_showStartPositionRumba;

  private bool                 m_waltzUseAltPosition;

  public JudgeActors           m_judgeActors;

  /// <summary>
  /// Animator state names that PlayDanceAnim plays on both dancers. Intros, flythroughs, finishers,
  /// stumbles, results sequence, post-game and the three result-react lists are only read at index
  /// 0. Fillers, specials, half-step suffixes, training idles and the paddle-react lists are
  /// indexed by counters or random picks.
  /// </summary>
  public string[]    m_animListFillers;
  public string[]    m_animListSpecials;
  public string[]    m_animListHalfStepSuffixes;
  public string[]    m_animListTrainingIdles;
  public string[]    m_animListMontages;
  public string[]    m_animListFinishers;
  public string[]    m_animListStumbles;
  public string[] m_animListIntros;
  public string[] m_animListFlyThroughs;
  public string[] m_animListResults;
  public string[] m_animListResultsJudgeScores;
  public string[] m_animListResultsReactGood;
  public string[] m_animListResultsReactNeutral;
  public string[] m_animListResultsReactBad;
  public string[] m_animListEmoteZero;
  public string[] m_animListEmoteOne;
  public string[] m_animListEmoteTwo;
  public string[] m_animListEmoteThree;
  public string[] m_animListPostGameIn;
  public string[] m_animListResultsSequence;
  public string[] m_animListResultsPaddleReact;
  public string[] m_animListResultsPaddleReactGood;
  public string[] m_animListResultsPaddleReactBad;
  /// <summary>
  /// Time.time of the last PlayDanceAnim call. Update requires 0.1 s to pass since then before it
  /// reports the clip as ready to advance.
  /// </summary>
  private float m_lastTransitionTime = 0f;

  /// <summary>
  /// The current values chase their targets in BlendAdditiveLookat. The targets are set by the
  /// results scoring phases.
  /// </summary>
  private float m_addLookLRTarget = 0f;
  private float m_addLookLR = 0f;

  private float m_addLookWeight = 0f;
	private float m_addLookWeightTarget = 0f;

  [SerializeField]
  private AudioStartCore m_audioStartCore;

  /// <summary>
  /// Intro lengths in seconds, keyed by music track name and by dance type. StartSundayMusic
  /// subtracts the music intro from the dance intro to get the delay before music starts.
  /// </summary>
  public Dictionary<string, float> m_sundayMusicIntro;

  public Dictionary<DanceScript.DanceType, float> m_sundayDanceIntro;

  public RepetitivePreventScript m_soundManager;

  public GameObject m_crowdAudioObject;

  public string m_animTrainingBreathe;

  /// <summary>
  /// Top-level mode set by BeginDanceAnimation or BeginSundayShowReplay. Update routes StudioReplay
  /// to UpdateFullDanceShow and the other three modes to UpdateMatch3.
  /// </summary>
  private enum         DanceCoreLoopModeEnum
  {
    Training,
    Rehearsing,
    StudioMatch3,
    StudioReplay
  };

 

  /// <summary>
  /// Outcome recorded by DilemmaComplete. None is the initial value and stays in place when no
  /// choice was given.
  /// </summary>
  private enum         DilemmaResultEnum
  {
      None,
      RiskSuccess,
      RiskFail,
      Safe
  }; 
  
  private enum         DressReheasalPhaseEnum
  {
    Intro,
    Reheasing,
    Outro
  };


  /// <summary>
  /// Phases of the studio show replay, stepped in this order by UpdateFullDanceShow. NoMovesStomp
  /// replaces the specials and fillers when the move sequence is empty.
  /// </summary>
  public enum          FullDanceAnimPhaseEnum
  {
    Flythrough,
    Intro,
    Filler,
    Special,
    NoMovesStomp,
    Outro,
    ResultsWalk,
    ResultsStart,
    ResultsJudge1Comment,
    ResultsJudge2Comment,
    ResultsJudge3Comment,
    ResultsJudge4Comment,
    ResultsJudge1Score,
    ResultsJudge2Score,
    ResultsJudge3Score,
    ResultsJudge4Score,
    ResultsReact
  };

  /// <summary>
  /// Phases driven by UpdateMatch3. Training is entered from BeginDanceAnimation, and TrainingShow
  /// is entered from PlaySuperCakeTimeAnim.
  /// </summary>
  public enum          TrainingAnimPhaseEnum
  {
    Intro,
    Training,
    TrainingShow,
    Outro    
  }

  /// <summary>
  /// Accumulates during the Training phase. Once it exceeds m_trainingIdleFrequency,
  /// PlayTrainingIdleAnim tries an idle variation and zeroes the timer.
  /// </summary>
  private float        m_trainingIdleTimer   = 0f;
  public  float         m_trainingIdleFrequency;

  /// <summary>
  /// Indices into m_animListSpecials in play order, built by DecideFullShowSequence from the saved
  /// replay.
  /// </summary>
  public  List<int>     m_specialMoveSequence  = new List<int>();

  /// <summary>
  /// Filled by DecideJudgeOrder. The comment order is a random rotation of judges 0 to 3, and the
  /// score order is always 0, 1, 2, 3.
  /// </summary>
  private int[]         m_judgeCommentOrder    = new int[4];
  private int[]         m_judgeScoreOrder      = new int[4];
  private float        m_judgeAudioDur        = 0f;
  /// <summary>
  /// m_musicWaitDur is how many seconds after m_introTime the music starts. m_startedMusic limits
  /// it to one start. m_musicTrack stays null until StartSundayMusic runs, which keeps the update
  /// checks from starting music before then.
  /// </summary>
  private float        m_musicWaitDur         = 0f;
  private float        m_introTime            = 0f;
  private bool         m_startedMusic         = false;
  private string       m_musicTrack           = null;
  /// <summary>
  /// Limits crowd audio to one cue per special; a filler clears it before the next special.
  /// m_crowdClapPlayed allows the clap at most once per replay.
  /// </summary>
  private bool         m_playedCrowdResponse  = false;
  private int          m_averageJudgeScore    = 0;
  private bool m_crowdClapPlayed = false;
  public  int          m_nextSpecialMove          = 0;
  public  int          m_nextFillerIndex          = 0;  // Need to be invisibly incremental (NG to randomise). Holds th next filler to play
	/// <summary>
	/// When set, the current special is cut to the stumble animation once it passes a third of its
	/// length.
	/// </summary>
	public  bool         m_nextSpecialStumbles      = false;
  /// <summary>
  /// Blend durations passed to PlayDanceAnim. Animator.CrossFade treats them as a fraction of the
  /// target state's length, not as seconds.
  /// </summary>
  public  float        m_blendTimeFillerToSpecial;
  public  float        m_blendTimeSpecialToFiller;
  private float        m_camSpinTarget = 0f;
  private float        m_camSpin = 0f;
  private float        m_camSpinStart = 0f;
  private float        m_camSpinTime = 0f;
  private bool         m_inShow                   = false; // Fullshow (non-rehearsal) mode
	/// <summary>
	/// Female layer-0 transition flag from the previous Update. Comparing it with the new value
	/// detects when a blend starts and ends.
	/// </summary>
	public 	bool	     m_inTransition						 = false;
  private bool         m_inWeekDayShowPreview     = false;
  /// <summary>
  /// Number of specials started in the replay. After a special begins, it is one past that
  /// special's index in m_specialMoveSequence.
  /// </summary>
  public  int          m_progressThroughShowMoves;
  private float        m_judgeResultReactHappiness = 0f;

	/// <summary>
	/// World Y saved when ShowDancers hides the dancers. The flag lets a later show restore it.
	/// </summary>
	private float        m_restorePositionY;
	private bool         m_restorePositionValid = false;

  private DanceCoreLoopModeEnum m_coreLoopCurrentMode         = DanceCoreLoopModeEnum.Training;

	public  FullDanceAnimPhaseEnum m_fullDanceCurrentPhase;
	public  TrainingAnimPhaseEnum  m_trainingCurrentPhase;
  private DressReheasalPhaseEnum m_dressReheasalCurrentPhase  = DressReheasalPhaseEnum.Intro;
  private DilemmaResultEnum      m_dilemmaResult;
	public bool             		 m_waitingForDilemmaResponse = false;

  /// <summary>
  /// Set by DilemmaComplete and cleared by UpdateFullDanceShow each time a special begins.
  /// </summary>
  public  bool                   m_advanceToSpecial          = false;

  /// <summary>
  /// Set when a training special starts. At the next ready point, UpdateMatch3 returns the camera
  /// to the scene node and clears the flag.
  /// </summary>
  public  bool                   m_checkForTrainingSpecialEnd;

  /// <summary>
  /// Cached from the objective in Start. PlaceTrainingCamera reads it to choose the Charleston
  /// framing.
  /// </summary>
  public  DanceScript.DanceType  m_danceType;

  [SerializeField]
  private CoreTopPanelScript m_topPanel;

  /// <summary>
  /// Raised by UpdateFullDanceShow at phase boundaries. Move arguments are positions in
  /// m_specialMoveSequence: OnShowFillerBegin(0) fires as the intro starts, and later filler calls
  /// pass the index of the next special.
  /// </summary>
  public event Action OnFlythroughOver;

  public event Action<int> OnShowFillerBegin;

  public event Action<int> OnShowMoveBegin;

  public event Action<int> OnShowMoveEnd;

  public event Action OnDanceComplete;

  public event Action OnShowComplete;

  /// <summary>
  /// Raised by DecideFullShowSequence with the replay's move types in order, or an empty list when
  /// there is no replay.
  /// </summary>
  public event Action<List<DanceScript.MoveType>> OnDanceDecided;

  /// <summary>
  /// Makes results reactions neutral: paddle scores count as 5, so the good paddle list is used,
  /// and the final reaction uses the neutral animation. Nothing in this class clears the flag.
  /// </summary>
  public void ForceNeutralState()
  {
    m_forceNeutralState = true;
  }

	//===========================================================
	private void OnMusicSyncEntry( float bpm, object cookie, object callbackInfo )
	{
    float stanadardBPM = 100.0f;
    // Tempo matching needs an objective for the current loop type; without one the animator speed
    // is left alone.
    if (m_match3Objectives.m_objectiveLists.ContainsKey(GameManager.Instance.CoreLoopType) && m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType] != null)
    {
      DanceScript.DanceType danceType = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType;
      // Speed changes only when the dance type has a standard BPM. For example, 120 BPM music
      // against a 100 BPM standard gives speed 1.2 on both dancers. Otherwise Speed keeps its last
      // value.
      if (m_danceTypesBPM.TryGetValue(danceType, out stanadardBPM))
      {
        float speed = bpm / stanadardBPM;
        m_femaleAnim.SetFloat(m_speedModifierHash, speed );
        m_maleAnim.SetFloat(m_speedModifierHash, speed );
      }
    }
	}

  //===========================================================
  [SerializeField]
  private XDictionary<DanceScript.DanceType, float> m_danceTypesBPM = new XDictionary<DanceScript.DanceType, float>();

	//===========================================================
	public void OnDurationSync( float dur, object cookie, object callbackInfo )
	{
		// One-shot handler: FullDanceShowJudgeScore subscribes it, and it unsubscribes itself on
		// the first duration callback. The duration value is not used.
		BRIBERO.Sound.MusicCallbackListener.OnDurationSync -= OnDurationSync;
	}

  //===========================================================
  private void ScenSwapStateCB( SceneSwapScript.SceneState eSceneState )
  {
    // Scene was hidden behind a flash, this is a safe time to change things around
    if ( eSceneState == SceneSwapScript.SceneState.Flash )
    {

    }
  }

  //===========================================================
  void OnEnable()
  {
    // Paired with OnDisable so that a disabled controller stops receiving the static scene and
    // music callbacks.
    SceneSwapScript.OnStateChangedEvent += ScenSwapStateCB;
    BRIBERO.Sound.MusicCallbackListener.OnMusicSyncEntry += OnMusicSyncEntry;
  }

  //===========================================================
  void OnDisable()
  {
    SceneSwapScript.OnStateChangedEvent -= ScenSwapStateCB;
    BRIBERO.Sound.MusicCallbackListener.OnMusicSyncEntry -= OnMusicSyncEntry;
  }

  protected override void Awake()
  {
    base.Awake();
    // Replaces any serialized reference with the first RepetitivePreventScript found in the scene.
    m_soundManager = FindObjectOfType<RepetitivePreventScript>();
  }

  //===========================================================
  void Start()
  {

        // Start in Idle
    if (m_femaleAnim.runtimeAnimatorController != null)
    {
      // Starts only when the female animator has a controller; Update likewise does nothing
      // without one.
      BeginDanceAnimation();
    }
    m_mainCamera.fieldOfView = m_camStandardFOV;
    // A full show opens with the wider flythrough FOV. Other modes hide the judge actors.
    if (GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
    {
      m_mainCamera.fieldOfView = m_camFlyThroughFOV;
    }
		else
		{
			m_judgeActors.DisableJudgeActors();
		}

		m_camSpinTime = 1f;
    m_judgeResultReactHappiness = 0.5f;

    // Starts the look slightly left with zero layer weight and pushes it to the animators straight
    // away, so no leftover additive pose shows.
    m_addLookLR = -0.1f;
    m_addLookLRTarget = -0.1f;
    m_addLookWeight = 0f;
    ApplyAdditiveLookAt();
    m_checkForTrainingSpecialEnd = false;

    // The objective must exist before its dance type is read, because m_objectiveLists is indexed
    // by loop type without a check.
    m_match3Objectives.EnsureObjective(GameManager.Instance.CoreLoopType);
    m_danceType = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType;

	}

  /// <summary>
  /// Clearing and reassigning each controller, then calling Rebind, resets both animators to their
  /// default state. BeginDanceAnimation then chooses the opening state again.
  /// </summary>
  public void RestartDanceAnimationWithExtraMoves()
  {
    RuntimeAnimatorController femaleAnimController = m_femaleAnim.runtimeAnimatorController;
    m_femaleAnim.runtimeAnimatorController = null;
    m_femaleAnim.runtimeAnimatorController = femaleAnimController;

    RuntimeAnimatorController maleAnimController = m_maleAnim.runtimeAnimatorController;
    m_maleAnim.runtimeAnimatorController = null;
    m_maleAnim.runtimeAnimatorController = maleAnimController;

    m_femaleAnim.Rebind();
    m_maleAnim.Rebind();

    BeginDanceAnimation();
  }

  public void BeginDanceAnimation()
  {
    // Later lookups of m_objectiveLists by loop type rely on this call having created the entry.
    m_match3Objectives.EnsureObjective(GameManager.Instance.CoreLoopType);

    switch (GameManager.Instance.CoreLoopType)
    {
      case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
        m_coreLoopCurrentMode = DanceCoreLoopModeEnum.Training;
        m_trainingCurrentPhase = TrainingAnimPhaseEnum.Training;
        m_trainingCamBaseRot = 0f;
        // In half of sessions the orbit angles are centred 180 degrees round from the default.
        if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
        {
          m_trainingCamBaseRot = 180f;
        }
        // Snaps to the first training idle with no blend and frames a wide orbit shot.
        PlayDanceAnim(m_animListTrainingIdles[0], 0f); 
        PlaceTrainingCamera(0);
        break;

      case GameManager.CoreLoopTypeEnum.FullDanceTraining:
        m_coreLoopCurrentMode = DanceCoreLoopModeEnum.Rehearsing;
        // SetNextSpecialMove increments the progress counter, and the next line resets it, so the
        // rehearsal always starts at move 0.
        SetNextSpecialMove();
        m_progressThroughShowMoves = 0;
        m_trainingCamBaseRot = 0f;
        // Two independent rolls, with the second overriding the first. The base rotation is 240
        // with probability 0.34, 120 with about 0.44 (0.67 × 0.66) and 0 with about 0.22.
        if (UnityEngine.Random.Range(0f, 1f) > 0.33f)
        {
          m_trainingCamBaseRot = 120f;
        }
        if (UnityEngine.Random.Range(0f, 1f) > 0.66f)
        {
          m_trainingCamBaseRot = 240f;
        }
        PlaceTrainingCamera(0);
        m_trainingCurrentPhase = TrainingAnimPhaseEnum.Training;
        break;

      case GameManager.CoreLoopTypeEnum.FullDanceShow:
        // Same camera setup as a rehearsal, but in StudioMatch3 mode UpdateMatch3 also starts the
        // studio music once its delay has passed.
        m_coreLoopCurrentMode = DanceCoreLoopModeEnum.StudioMatch3;

        SetNextSpecialMove();
        m_progressThroughShowMoves = 0;
        m_trainingCamBaseRot = 0f;
        if (UnityEngine.Random.Range(0f, 1f) > 0.33f)
        {
          m_trainingCamBaseRot = 120f;
        }
        if (UnityEngine.Random.Range(0f, 1f) > 0.66f)
        {
          m_trainingCamBaseRot = 240f;
        }
        PlaceTrainingCamera(0);
        m_trainingCurrentPhase = TrainingAnimPhaseEnum.Training;
        break;
    };
  }

  /// <summary>
  /// Rebuilds m_specialMoveSequence from the stored replay, converting each move type to an
  /// animation index. An empty replay leaves the sequence empty, which sends the show straight from
  /// the intro to the stumble.
  /// </summary>
  public void DecideFullShowSequence()
  {
    m_specialMoveSequence.Clear();

    SundayShowScoreData data = GameManager.Instance.m_sundayShowScoreData;
    SundayShowParameters scoreData = GameObject.Find("SundayShowParameters").GetComponent<SundayShowParameters>();

    List<DanceScript.MoveType> decisionMove = new List<DanceScript.MoveType>();
    if ( data.m_danceReplay.Count == 0 )
    {
    } 
    else
    {
      foreach ( DanceScript.MoveType moveType in data.m_danceReplay )
      {
        decisionMove.Add( (DanceScript.MoveType)moveType );
        int moveIndex = DanceScript.DanceMoveToDanceMoveIndex( moveType);
        m_specialMoveSequence.Add( moveIndex );

      }

    }
		if( OnDanceDecided != null )
		{
			OnDanceDecided(decisionMove);
		}

  }

  //===========================================================
  public void BeginSundayShowReplay()
  {
    // The order matters. The sequence and judge order come first, and scores are calculated before
    // the average is read. The rebind comes before placing the dancers and playing the flythrough.
    // m_introTime is set before StartSundayMusic so the music delay counts from it.
    DecideFullShowSequence();
    DecideJudgeOrder();
    m_judgeActors.EnableJudgeActors();
    m_crowdClapPlayed = false;

		if( m_sundayJudgeScript != null )
		{
			m_sundayJudgeScript.CalculateScores();
			// Average truncated to an int. FullDanceGoToResultsReact later truncates the same
			// average again to choose the reaction.
			m_averageJudgeScore = (int)( m_sundayJudgeScript.GetAverageScore( ) );
		}

    m_coreLoopCurrentMode = DanceCoreLoopModeEnum.StudioReplay;
    m_maleAnim.Rebind();
    m_femaleAnim.Rebind();

	  m_inTransition = false;

    SetDancersToShowStart();

		// The flythrough starts with no blend. UpdateFullDanceShow waits until it nears its end.
		PlayDanceAnim( m_animListFlyThroughs[0], 0f);

    m_introTime = Time.fixedTime;

    for ( RuntimeAnimatorController controller = m_femaleAnim.runtimeAnimatorController;
          controller is AnimatorOverrideController;
          controller = ((AnimatorOverrideController)controller).runtimeAnimatorController )
    {
	  }

		m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.Flythrough;

    StartSundayMusic();

    // Incremented, then reset, so the Intro phase reads sequence index 0 first.
    SetNextSpecialMove();
		m_progressThroughShowMoves = 0;

    StartAnimatedCamera(0);
  }

  private void StartSundayMusic()
  {
    if (m_audioStartCore != null)
    {
      m_audioStartCore.StartStudioShow();
    }

    // When the dance type has no intro length, the Quickstep value is used, so that key has to be
    // present or the dictionary indexer throws.
    DanceScript.DanceType danceType = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType;
    float danceIntroTimeToStudio = 0.0f;
    if (!m_sundayDanceIntro.TryGetValue(danceType, out danceIntroTimeToStudio))
    {
      danceIntroTimeToStudio = m_sundayDanceIntro[DanceScript.DanceType.Quickstep];
    }
    AkSoundEngine.PostEvent("Presenter_introduction", (m_mainCamera != null) ? m_mainCamera.gameObject : null);

    m_startedMusic = false;
    m_musicTrack = m_audioStartCore.SundayMusicTrack;
    m_startedMusic = false;
    // For example, a 12 s dance intro and a 4 s music intro give 8 s, so the music starts 8 s
    // after m_introTime. A negative result starts it at the first check.
    m_musicWaitDur = danceIntroTimeToStudio - m_sundayMusicIntro[m_musicTrack];
  }

  //===========================================================
  private void DecideJudgeOrder()
  {
    // Integer Random.Range excludes its max, so the offset is 0 to 3, and & 3 wraps the same way
    // modulo 4 would. An offset of 2 gives the comment order 2, 3, 0, 1.
    int offset = UnityEngine.Random.Range(0, 4);
    for (int i = 0; i < 4; ++i)
    {
      int judgeId = (i + offset) & 3;
      m_judgeCommentOrder[i] = judgeId;
      m_judgeScoreOrder[i]   = i; // Left to right
    }

  }

  void PaddleScoreAdjustHappiness( int judge_score, int judge_id )  // need to know which judge - multiple judge loop
  {
    if (m_forceNeutralState)
    {
      judge_score = 5;
    }

    // Scores below 5 play a bad paddle reaction, and 5 or more a good one. judge_id wraps into the
    // list, so with two entries judge 3 uses index 1.
    if (judge_score < 5) // Bad
    {
      int moveIndex = judge_id % m_animListResultsPaddleReactBad.Length;
      PlayDanceAnim(m_animListResultsPaddleReactBad[moveIndex], 0.3f);
    }
    else
    {
      int moveIndex = judge_id % m_animListResultsPaddleReactGood.Length;
      PlayDanceAnim(m_animListResultsPaddleReactGood[moveIndex], 0.3f);
    }

    
  }

  private void BlendAdditiveLookat()
  {
    // Frame-rate dependent easing. At 60 fps the weight closes 10% of the remaining gap each frame
    // (deltaTime × 6 = 0.1), and the look value closes about 13%.
    m_addLookWeight = Mathf.Lerp(m_addLookWeight, m_addLookWeightTarget, Time.deltaTime * 6f);
    m_addLookLR = Mathf.Lerp(m_addLookLR, m_addLookLRTarget, Time.deltaTime * 8f);

    ApplyAdditiveLookAt();

  }
  
  private void ApplyAdditiveLookAt()
  {
    float addLookLeft = Mathf.Max(m_addLookLR * -1f, 0f);
    float addLookRight = Mathf.Max(m_addLookLR, 0f);

    m_maleAnim.SetFloat(m_addLookLRHash, m_addLookLR);
    m_femaleAnim.SetFloat(m_addLookLRHash, m_addLookLR);


    // Layer 1 carries the additive look. Both dancers get identical parameter and weight values.
    m_maleAnim.SetLayerWeight(1, m_addLookWeight);
    m_femaleAnim.SetLayerWeight(1, m_addLookWeight);

  }

  //===========================================================
  private void SetNextSpecialMove()
  {
    // Only advances the counter. Callers reset it to 0 right afterwards.
    m_progressThroughShowMoves++;
  }

	//===========================================================
	private void SetNextFillerMove()
	{
		m_nextFillerIndex++;
	}

  //===========================================================
  private string GetHalfStepState( int special_index, int halfStep_index)
  {
    // The state name is the special's name with the suffix appended, so every special needs a
    // state for each suffix in the list.
    string halfStepState = m_animListSpecials[special_index] + m_animListHalfStepSuffixes[halfStep_index];
    return halfStepState;
  }

  //===========================================================
  private void FullDanceGoToNextSpecial()
  {
    // For a three-move sequence, calls at progress 0, 1 and 2 play entries 0, 1 and 2 and leave
    // progress at 3. A call past the end plays nothing and leaves the phase unchanged, but still
    // increments the counter.
    if ( m_progressThroughShowMoves < m_specialMoveSequence.Count )
    {
      int moveIndex = m_specialMoveSequence[m_progressThroughShowMoves];
      PlayDanceAnim( m_animListSpecials[moveIndex], m_blendTimeFillerToSpecial );
      m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.Special;
    }

    m_progressThroughShowMoves++;
  }

  //===========================================================
  private void FullDanceGoToNextFiller()
  {
    // Fillers cycle in order and wrap; with three fillers the index runs 0, 1, 2, 0.
    string fillerState = m_animListFillers[m_nextFillerIndex];
    PlayDanceAnim(fillerState, m_blendTimeSpecialToFiller);
    m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.Filler;
    ++m_nextFillerIndex;
    if ( m_nextFillerIndex > m_animListFillers.Length-1 )
    {
      m_nextFillerIndex = 0;
    }
  }
  
  //===========================================================
  private void FullDanceGoToOutro()
  {
    // Switches to camera bone 0 and the first finisher with no blend, and posts the ending cue on
    // the main camera.
    StartAnimatedCamera(0);

    PlayDanceAnim(m_animListFinishers[0], 0f);
    m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.Outro;
    AkSoundEngine.PostEvent("SundayEnding", m_mainCamera.gameObject);
  }

	//===========================================================
	private void FullDanceGoToResults()
	{
    // Resets the dancers to the local origin with identity rotation. The judges then get paddles
    // and return to idle before the comment sequence begins.
    StartAnimatedCamera(0);

    m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsStart;
    SetDancersToOrigin();

    PlayDanceAnim( m_animListResultsSequence[0], 0f );

		m_judgeActors.AddJudgePaddles();
		m_judgeActors.ReturnJudgeToIdle(0);
		m_judgeActors.ReturnJudgeToIdle(1);
		m_judgeActors.ReturnJudgeToIdle(2);
		m_judgeActors.ReturnJudgeToIdle(3);
    m_judgeActors.SetInitialHappySadState();
		
	}

	//===========================================================
	private int FullDanceShowJudgeScore( int judgeId, bool commenting )
	{
		// Reads this judge's score from the judge screen script while the actor plays its comment
		// or paddle. Subscribing OnDurationSync here pairs with that handler removing itself.
		int judgeScore = m_sundayJudgeScript.GetJudgeScore( judgeId );
    m_judgeActors.FullDanceShowJudgeScore( judgeId, commenting );
    AkSoundEngine.PostEvent("Judge_crowd", m_mainCamera.gameObject);
    AkSoundEngine.PostEvent("Judge_cheer", m_mainCamera.gameObject);
    BRIBERO.Sound.MusicCallbackListener.OnDurationSync += OnDurationSync;

    return judgeScore;
	}

	//===========================================================
	private void FullDanceGoToResultsReact()
	{
    // The truncated average picks the reaction. A score of 0 to 2 gives bad. 3 to 5 gives neutral
    // or bad at random, because Range(1, 3) yields 1 or 2. 6 to 8 gives good or neutral. 9, 10 and
    // any other value give good. For example, 7.8 truncates to 7 and gives 0 or 1.
    int avergageJudgeScore = (int)( m_sundayJudgeScript.GetAverageScore() );
    int resultIdle = 0;
    switch( avergageJudgeScore )
    {
      case 0:
      case 1:
      case 2:
        resultIdle = 2;
        break;

      case 3:
      case 4:
      case 5:
        resultIdle = UnityEngine.Random.Range( 1, 3 );
        break;

      case 6:
      case 7:
      case 8:
        resultIdle = UnityEngine.Random.Range( 0 ,2 );
        break;

      case 10:
      case 9:
      default:
        resultIdle = 0;
        break;
    }

    // Forced neutral overrides whatever the score chose.
    if (m_forceNeutralState)
    {
      resultIdle = 1;
    }

		if ( resultIdle == 0 )
		{
			PlayDanceAnim( m_animListResultsReactGood[0], 0.2f );
		}
		else if ( resultIdle == 1 )
		{
			PlayDanceAnim( m_animListResultsReactNeutral[0], 0.1f );
		}
		else if ( resultIdle == 2 )
		{
			PlayDanceAnim( m_animListResultsReactBad[0], 0.1f );
		}

		m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsReact;

    AkSoundEngine.PostEvent( "Sunday_walkOff", m_mainCamera.gameObject );

	}

  /// <summary>
  /// Sets ReactType on both animators before playing the post-game entry state so the controller
  /// can branch on it. Clearing the special-end check stops the next ready point from moving the
  /// camera off bone 0.
  /// </summary>
  public void TrainingGoToPostGameEmote(int reactType)
  {
    m_checkForTrainingSpecialEnd = false;

    m_femaleAnim.SetInteger(m_reactIntHash, reactType);
    m_maleAnim.SetInteger(m_reactIntHash, reactType);

    PlayDanceAnim(m_animListPostGameIn[0], 0f);

    StartAnimatedCamera(0);
  }

  //===========================================================
  private void SetDancersToOrigin()
  {
    // Zeroes local position and world rotation for both roots, giving the shared results layout.
    m_femaleRoot.localPosition = Vector3.zero;
    m_maleRoot.localPosition = Vector3.zero;

    m_femaleRoot.rotation = Quaternion.identity;
    m_maleRoot.rotation = Quaternion.identity;

  }

  //===========================================================
  private void ReparentCameraAtBlends( bool transitionStarted, bool transitionEnded, bool isFiller)
  {
    // When a blend starts, the camera is handed to the scene attach node so it stops following a
    // bone. When the blend ends, it is attached to a random live-show bone.
    if (transitionStarted)
    {
      EndAnimatedCamera();
    }
    if (transitionEnded)
    {
      int camBone = GetRandomLiveShowCameraId();
      StartAnimatedCamera(camBone);
			// On Waltz specials, the male root's local x picks the rotation: above -1 uses the
			// alternate start rotation, otherwise the main one. Positions are not touched.
			if( isFiller == false && ( m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType == DanceScript.DanceType.Waltz ) )
			{
				Vector3 pos = m_maleRoot.localPosition;

				if( pos.x > -1 )
				{
					m_femaleRoot.rotation = m_showStartPositionVWaltzAlt.rotation;
					m_maleRoot.rotation = m_showStartPositionVWaltzAlt.rotation;
				}
				else
				{
					m_femaleRoot.rotation = m_showStartPositionVWaltz.rotation;
					m_maleRoot.rotation = m_showStartPositionVWaltz.rotation;

				}

			}

			if( isFiller == false && ( m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType == DanceScript.DanceType.ChaCha ) )
			{
				// ChaCha specials that begin beyond -2 on local x move both roots 2 units along
				// their own x axis, since Translate defaults to self space.
				if( m_maleRoot.localPosition.x < -2f )
				{
					m_femaleRoot.Translate( new Vector3( 2f, 0f, 0f ) );
					m_maleRoot.Translate( new Vector3( 2f, 0f, 0f ) );
				}
			}
    }
  }

	//===========================================================
	private int GetRandomLiveShowCameraId()
	{
		// Integer Range excludes its max, then indices of 2 and up shift by one, so bone 2 is
		// never chosen. With five attach nodes, Range(0, 4) gives 0 to 3, which map to 0, 1, 3 and
		// 4.
		int randomCamBoneIndex = UnityEngine.Random.Range( 0, m_cameraAnimAttachNodes.Length-1 );
		if( randomCamBoneIndex >= 2 ) randomCamBoneIndex++;
		
		return randomCamBoneIndex;
	}

	//===========================================================
	public void SetDancersToShowStart( DanceScript.DanceType danceType )
	{
		// Copies the start transform's world position into each root's localPosition, and its
		// world rotation into each root's rotation. Dance types without a case leave the dancers
		// where they are.
		switch( danceType ) 
		{
		case DanceScript.DanceType.Quickstep:
			m_femaleRoot.localPosition = m_showStartPositionQS.position;
			m_maleRoot.localPosition = m_showStartPositionQS.position;
			m_femaleRoot.rotation = m_showStartPositionQS.rotation;
			m_maleRoot.rotation = m_showStartPositionQS.rotation;
			break;
		case DanceScript.DanceType.ArgentineTango:
			m_femaleRoot.localPosition = m_showStartPositionAT.position;
			m_maleRoot.localPosition = m_showStartPositionAT.position;
			m_femaleRoot.rotation = m_showStartPositionAT.rotation;
			m_maleRoot.rotation = m_showStartPositionAT.rotation;
			break;
		case DanceScript.DanceType.Jive:
			m_femaleRoot.localPosition = m_showStartPositionJIVE.position;
			m_maleRoot.localPosition = m_showStartPositionJIVE.position;
			m_femaleRoot.rotation = m_showStartPositionJIVE.rotation;
			m_maleRoot.rotation = m_showStartPositionJIVE.rotation;
			break;
		case DanceScript.DanceType.Charleston:
			m_femaleRoot.localPosition = m_showStartPositionCharleston.position;
			m_maleRoot.localPosition = m_showStartPositionCharleston.position;
			m_femaleRoot.rotation = m_showStartPositionCharleston.rotation;
			m_maleRoot.rotation = m_showStartPositionCharleston.rotation;
			break;
		case DanceScript.DanceType.Waltz:
      m_femaleRoot.localPosition = m_showStartPositionVWaltz.position;
			m_maleRoot.localPosition = m_showStartPositionVWaltz.position;
			m_femaleRoot.rotation = m_showStartPositionVWaltz.rotation;
			m_maleRoot.rotation = m_showStartPositionVWaltz.rotation;
			m_waltzUseAltPosition = false;
			break;
		case DanceScript.DanceType.PasoDoble:
			m_femaleRoot.localPosition = m_showStartPositionPasoDoble.position;
			m_maleRoot.localPosition = m_showStartPositionPasoDoble.position;
			m_femaleRoot.rotation = m_showStartPositionPasoDoble.rotation;
			m_maleRoot.rotation = m_showStartPositionPasoDoble.rotation;
			break;
		case DanceScript.DanceType.ChaCha:
			m_femaleRoot.localPosition = m_showStartPositionChaCha.position;
			m_maleRoot.localPosition = m_showStartPositionChaCha.position;
			m_femaleRoot.rotation = m_showStartPositionChaCha.rotation;
			m_maleRoot.rotation = m_showStartPositionChaCha.rotation;
			break;
		case DanceScript.DanceType.Rumba:
			m_femaleRoot.localPosition = m_showStartPositionRumba.position;
			m_maleRoot.localPosition = m_showStartPositionRumba.position;
			m_femaleRoot.rotation = m_showStartPositionRumba.rotation;
			m_maleRoot.rotation = m_showStartPositionRumba.rotation;
			break;

		}

	}

  //===========================================================
  private void SetDancersToShowStart()
  {
		// Uses the dance type of the current loop's objective.
		DanceScript.DanceType danceType = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType;
		SetDancersToShowStart( danceType );
  }

  
  //===========================================================
	private bool m_forceNeutralState = false;

	void Update()
	{
    if (m_femaleAnim.runtimeAnimatorController == null)
    {
			return;
    }

    // Only the female animator is sampled. The male receives the same states through
    // PlayDanceAnim.
    AnimatorStateInfo stateInfo = m_femaleAnim.GetCurrentAnimatorStateInfo(0);
    float normalisedTime        = stateInfo.normalizedTime;
	bool wasInTransition        = m_inTransition;
	
	bool transitionStarted = false;
	bool transitionEnded = false;

    m_inTransition           = m_femaleAnim.IsInTransition(0);
    // Edge detection against last frame's flag. transitionStarted is true only on the first frame
    // of a blend, and transitionEnded only on the first frame after it.
    if (wasInTransition != true && m_inTransition == true)
    {
			transitionStarted = true;
    }
    if (wasInTransition == true && m_inTransition == false)
    {
			transitionEnded = true;
    }

		float timeSinceTransition = Time.time - m_lastTransitionTime;
		// Example: a clip at 0.95 normalized time, with no blend and the last play 0.3 s ago, is
		// ready. Looping states keep counting past 1, so readiness holds until something new
		// plays. The 0.1 s guard stops a state that was just requested from being judged by the
		// previous state's time.
		bool  readyToTransition = normalisedTime > 0.9f && m_inTransition == false && timeSinceTransition > 0.1f;

    switch( m_coreLoopCurrentMode )
    {
      case DanceCoreLoopModeEnum.Training:
      case DanceCoreLoopModeEnum.Rehearsing:
      case DanceCoreLoopModeEnum.StudioMatch3:
				UpdateMatch3(readyToTransition, transitionStarted, transitionEnded);
			  break;

      case DanceCoreLoopModeEnum.StudioReplay:
        UpdateFullDanceShow(readyToTransition, transitionStarted, transitionEnded);
			  break;
    }

	  if ( m_inWeekDayShowPreview )
    {
			bool trainingFinish = m_femaleAnim.GetBool( m_trainingFinishHash );
			if( trainingFinish )
			{
				match3Script.PracticeAnimationFinish();
			}

		}

	}


	//===========================================================
	private void UpdateMatch3( bool readyToTransition, bool transitionStarted, bool transitionEnded )
	{

    // Uses the same delay fields as the replay, so music starts once m_introTime + m_musicWaitDur
    // has passed and a track has been chosen.
    if (m_coreLoopCurrentMode == DanceCoreLoopModeEnum.StudioMatch3 && m_startedMusic == false && Time.fixedTime >= m_introTime + m_musicWaitDur &&
      m_musicTrack != null)
    {
      m_audioStartCore.StartStudioShowMusic(m_crowdAudioObject);
      m_startedMusic = true;
    }


		switch( m_trainingCurrentPhase )
		{
			case TrainingAnimPhaseEnum.Intro:
				if ( readyToTransition )
				{
					m_trainingCurrentPhase = TrainingAnimPhaseEnum.Training;
				}

				break;
			case TrainingAnimPhaseEnum.Training:

				m_trainingIdleTimer += Time.deltaTime;

        m_trainingModeTimeSinceLastCut += Time.deltaTime;

        // Close-ups and whip pans are held for about 5 s at most before cutting back to a wide
        // shot.
        if (m_trainingModeTimeSinceLastCut > 5 && m_camIsCloseUp == true)
        {
          PlaceTrainingCamera(0);
        }
				if( m_trainingIdleTimer > m_trainingIdleFrequency )
				{
          PlayTrainingIdleAnim();
				}

				break;

		  case TrainingAnimPhaseEnum.TrainingShow:

			  // Acts when the clip is nearly done or the controller reports idle. Once the board
			  // has settled after the bomb, plain training finishes at once, while other modes
			  // play the finisher and wait in Outro.
			  if ( readyToTransition || IsInIdle( ) )
			  {
          if (match3Script.IsBoardIdleAfterBombDetonationInSCT())
          {
            if (m_coreLoopCurrentMode != DanceCoreLoopModeEnum.Training)
            {
              GoToFinisherPose();
              m_trainingCurrentPhase = TrainingAnimPhaseEnum.Outro;
            }
            else
            {
              match3Script.PracticeAnimationFinish();
            }
          }
          else
          {
            //not sct show
            PlayDanceAnim(m_animListSpecials[UnityEngine.Random.Range(0, m_animListSpecials.Length)], 0f);
            // Camera bone 2 frames specials in training.
            StartAnimatedCamera(2);
          }
			  }

				break;

	    case TrainingAnimPhaseEnum.Outro:

		    if ( readyToTransition )
				{
					match3Script.PracticeAnimationFinish();
				}


				break;

			default:

				break;
		}

    // Returns the camera to the scene node once a training special nears its end.
    if (readyToTransition && m_checkForTrainingSpecialEnd)
    {
      EndAnimatedCamera();
      m_checkForTrainingSpecialEnd = false;
    }

	}


  //===========================================================
  private void UpdateFullDanceShow(bool readyToTransition, bool transitionStarted, bool transitionEnded)
  {
     // Re-read here for the stumble check in the Special phase.
     AnimatorStateInfo stateInfo = m_femaleAnim.GetCurrentAnimatorStateInfo(0);
    float normalisedTime        = stateInfo.normalizedTime;

		if ( m_startedMusic == false && Time.fixedTime >= m_introTime + m_musicWaitDur && m_musicTrack != null ) 
    {
      // Sets the audio GameState before starting the show music.
      AkSoundEngine.SetState( "GameState", "Sunday" );

      m_audioStartCore.StartStudioShowMusic(m_crowdAudioObject);
      m_startedMusic = true;
    } 

		switch( m_fullDanceCurrentPhase )
		{
			case FullDanceAnimPhaseEnum.Flythrough:
				if ( readyToTransition )
				{
					// At the end of the flythrough, restores the normal FOV, notifies listeners,
					// starts the intro and shows the judges. Until then the FOV is held at the
					// flythrough value each frame.
					m_mainCamera.fieldOfView = m_camStandardFOV;
                    if (OnFlythroughOver != null)
                    {
                        OnFlythroughOver();
                    }
                    if (OnShowFillerBegin != null)
                    {
                        OnShowFillerBegin(0);
                    }
                    PlayDanceAnim(m_animListIntros[0], 0f);
					m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.Intro;
					m_judgeActors.EnableJudgeActors();
				}
				else
				{
					if( m_mainCamera != null )
					{
						m_mainCamera.fieldOfView = m_camFlyThroughFOV;
					}
				}

				break;

			case FullDanceAnimPhaseEnum.Intro:
				
				if ( readyToTransition )
				{
          // Progress is reset to 0 at show start, so equality here means the sequence is empty.
          if (m_progressThroughShowMoves == m_specialMoveSequence.Count)
          {
		        PlayDanceAnim(m_animListStumbles[0], 0f);
            m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.NoMovesStomp;
          }
          else
          {
            if (OnShowMoveBegin != null)
            {
                OnShowMoveBegin(0);
            }
            FullDanceGoToNextSpecial();
            m_advanceToSpecial = false;
          }
				}
				break;

			case FullDanceAnimPhaseEnum.Filler:
				ReparentCameraAtBlends(transitionStarted, transitionEnded, true);

				if ( readyToTransition )
				{
					// Clears the crowd flag so the next special gets its own crowd cue.
					m_playedCrowdResponse = false;
                if (OnShowMoveBegin != null)
                {
                    OnShowMoveBegin(m_progressThroughShowMoves);
                }
                FullDanceGoToNextSpecial();
                m_advanceToSpecial = false;
				}

				break;

			case FullDanceAnimPhaseEnum.Special:
        ReparentCameraAtBlends(transitionStarted, transitionEnded, false);
        if (m_playedCrowdResponse == false)
        {
          // Range(0, 10) yields integers 0 to 9. Values 0 to 4 select the clap group, an even
          // chance per special.
          int group = UnityEngine.Random.Range(0, 10) >= 5 ? 0 : 1;
          bool playCrowdClap = group == 1;

          if (playCrowdClap && m_crowdClapPlayed == false)
          {
            AkSoundEngine.PostEvent("Dilemma_Risk_Success", (m_crowdAudioObject != null) ? m_crowdAudioObject.gameObject : null);
            AkSoundEngine.PostEvent("Crowd_clap", WwiseAudioEvent.DefaultSoundObject);
            m_crowdClapPlayed = true;

          }
          // The safe cue is posted for every special, whether or not the clap played.
          AkSoundEngine.PostEvent("Dilemma_Safe", (m_crowdAudioObject != null) ? m_crowdAudioObject.gameObject : null);
          m_playedCrowdResponse = true;

        }

        if (m_nextSpecialStumbles)
        {
          if (normalisedTime > 0.33f)
          {
            PlayDanceAnim(m_animListStumbles[0], 0f);
            m_nextSpecialStumbles = false;
          }
        }


        if ( readyToTransition )
				{
                    if (OnShowMoveEnd != null)
                    {
                        // progress - 1 is the index of the special that just ended.
                        OnShowMoveEnd(m_progressThroughShowMoves - 1);
                    }
                    // After the last special, the outro follows instead of another filler.
                    if ( m_progressThroughShowMoves >= m_specialMoveSequence.Count )
					{
						FullDanceGoToOutro();
					}
					else
					{
                        if (OnShowFillerBegin != null)
                        {
                            OnShowFillerBegin(m_progressThroughShowMoves);
                        }
                        FullDanceGoToNextFiller();
					}
				}
				break;

			case FullDanceAnimPhaseEnum.NoMovesStomp:
				if ( readyToTransition )
				{
					FullDanceGoToOutro();
				}

				break;

			case FullDanceAnimPhaseEnum.Outro:
				
				if ( readyToTransition )
				{
                    if (OnDanceComplete != null)
                    {
                        OnDanceComplete();
                    }
                    GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.DanceShowToJudges);
					FullDanceGoToResults();
				}

				break;

			case FullDanceAnimPhaseEnum.ResultsStart:

				if ( readyToTransition )
				{
					// Comments play in the randomised order from DecideJudgeOrder. Each later step
					// waits for the judge actor's animation to finish.
					FullDanceShowJudgeScore( m_judgeCommentOrder[0], true );
					m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsJudge1Comment;
				}

				break;
			case FullDanceAnimPhaseEnum.ResultsJudge1Comment:

				if ( m_judgeActors.JudgeAnimComplete() )
				{
					FullDanceShowJudgeScore( m_judgeCommentOrder[1], true );
					m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsJudge2Comment;
				}
				break;

			case FullDanceAnimPhaseEnum.ResultsJudge2Comment:

				if ( m_judgeActors.JudgeAnimComplete() )
				{
					FullDanceShowJudgeScore( m_judgeCommentOrder[2], true );
					m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsJudge3Comment;
				}
				break;

			case FullDanceAnimPhaseEnum.ResultsJudge3Comment:

				if ( m_judgeActors.JudgeAnimComplete() )
				{
					FullDanceShowJudgeScore( m_judgeCommentOrder[3], true );
					m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsJudge4Comment;
				}
				break;

			case FullDanceAnimPhaseEnum.ResultsJudge4Comment:

				if ( m_judgeActors.JudgeAnimComplete() )
				{
					m_judgeActors.HideComments();
					m_judgeActors.BeginScoring();
          // Scoring runs left to right. Each paddle triggers a dancer reaction, and the look-at
          // weight rises to 1.
          int score = FullDanceShowJudgeScore( m_judgeScoreOrder[0], false );
					PaddleScoreAdjustHappiness( score, 0 );
					m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsJudge1Score;
          // Look targets step through -0.1, 0, 0.1 and 0.2 across the four scores, so the dancers'
          // heads turn along the judge line.
          m_addLookLRTarget = -0.1f;
          m_addLookWeightTarget = 1f;
				}
				break;

			case FullDanceAnimPhaseEnum.ResultsJudge1Score:
            BlendAdditiveLookat();

				if ( m_judgeActors.JudgeAnimComplete() )
				{
					int score = FullDanceShowJudgeScore( m_judgeScoreOrder[1], false );
					PaddleScoreAdjustHappiness( score, 1 );
					m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsJudge2Score;

						
							m_addLookLRTarget = 0f;
				}
				break;

			case FullDanceAnimPhaseEnum.ResultsJudge2Score:
        BlendAdditiveLookat();

				if ( m_judgeActors.JudgeAnimComplete() )
				{
					int score = FullDanceShowJudgeScore( m_judgeScoreOrder[2], false );
					PaddleScoreAdjustHappiness( score, 2 );
					m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsJudge3Score;

        
					m_addLookLRTarget = 0.1f;
				}
				break;

			case FullDanceAnimPhaseEnum.ResultsJudge3Score:
            BlendAdditiveLookat();

				if ( m_judgeActors.JudgeAnimComplete() )
				{
					int score = FullDanceShowJudgeScore( m_judgeScoreOrder[3], false );
					PaddleScoreAdjustHappiness( score, 3 );
					m_fullDanceCurrentPhase = FullDanceAnimPhaseEnum.ResultsJudge4Score;

					
							m_addLookLRTarget = 0.2f;

				}
				break;

			case FullDanceAnimPhaseEnum.ResultsJudge4Score:
            BlendAdditiveLookat();

				if ( m_judgeActors.JudgeAnimComplete() )
				{	
					m_judgeActors.DoneWithScoring();
					FullDanceGoToResultsReact();
                    // Fades the look layer out while the final reaction plays.
                    m_addLookWeightTarget = 0f;
				}
				break;
				
			case FullDanceAnimPhaseEnum.ResultsReact:
            BlendAdditiveLookat();

				// A fast-forward press registered before 1.5 s is discarded.
				if ( m_judgeActors.FastForwardPressed && m_judgeActors.FastForwardTime < 1.5f )
				{
					m_judgeActors.FastForwardPressed = false;
				}
				// The phase stays ResultsReact, so OnShowComplete is raised again on each later
				// frame while the condition holds.
				if ( readyToTransition || m_judgeActors.FastForwardPressed )
				{
                    if (OnShowComplete != null)
                    {
                        OnShowComplete();
                    }
				}
				break;
				
			default:
				break;
		}

	}

  public void JudgeIntroAudio( int judgeId )
  {
    // Posts a judge-specific voice event on the default sound object for ids 0 to 3. Any other id
    // posts nothing.
    switch(judgeId)
    {
      case 0:
        AkSoundEngine.PostEvent("vox_ECL_liveShow_judgeScore_jackie", WwiseAudioEvent.DefaultSoundObject);
        break;

      case 1:
        AkSoundEngine.PostEvent("vox_ECL_liveShow_judgeScore_goodwin", WwiseAudioEvent.DefaultSoundObject);
        break;

      case 2:
        AkSoundEngine.PostEvent("vox_ECL_liveShow_judgeScore_ashlyn", WwiseAudioEvent.DefaultSoundObject);
        break;

      case 3:
        AkSoundEngine.PostEvent("vox_ECL_liveShow_judgeScore_laurent", WwiseAudioEvent.DefaultSoundObject);
        break;
    }
  }

	//===========================================================
	public void DilemmaComplete( bool choseRiskyOption, bool goodOutcome, bool choiceGiven  )
	{
		m_waitingForDilemmaResponse = false;
		m_advanceToSpecial          = true;
		// When no choice was given, m_dilemmaResult keeps its previous value.
		if( choiceGiven )
		{
			if( choseRiskyOption == true )
			{
				if( goodOutcome == true )
				{
					m_dilemmaResult = DilemmaResultEnum.RiskSuccess;
				}
				else
				{
					m_dilemmaResult = DilemmaResultEnum.RiskFail;
				}
			}
			else
			{
				m_dilemmaResult = DilemmaResultEnum.Safe;
			}
		}
	}

	//===========================================================
	public void GoalTileRemoved()
	{

	}

	//===========================================================
	public bool IsInIdle( )
	{
		// Reads the InIdle bool that the controller sets. Training moves start only while it is
		// true.
		bool idle = m_femaleAnim.GetBool( m_inIdleHash );
		return idle;
	}

  //===========================================================
  public void StartAnimatedCamera(int camBoneId)
  {
    // The index must be within m_cameraAnimAttachNodes. The camera is centred on the bone and
    // turned 180 degrees about Y relative to it.
    m_animCameraNode.parent = m_cameraAnimAttachNodes[camBoneId];

    m_animCameraNode.localPosition = Vector3.zero;
    m_animCameraNode.localEulerAngles = new Vector3( 0f, 180f, 0f );
  }

  public void PlaceCameraAtCameraBone(int camBoneId)
  {
    StartAnimatedCamera(camBoneId);
  }

  //===========================================================
  public void PlaceTrainingCamera(int shotType)
  {
    // Orbit rig: the root yaws by m_camSpin at a chosen height, the end sits camDist behind the
    // root and looks at it, and the camera node is zeroed under the end.
    m_animCameraNode.parent = m_cameraOrbitEnd;

    float camMinDist = 2.0f;
    float camMaxDist = 2.5f;
    float camMinHeightRoot = 0.4f;
    float camMaxHeightRoot = 0.75f;
    float camMinHeightEnd = 0.25f;
    float camMaxHeightEnd = 0.5f;
    float camMinAngle = -70f + m_trainingCamBaseRot;
    float camMaxAngle = 70f + m_trainingCamBaseRot;
    m_camIsCloseUp = false;
    if (shotType == 1) // closeup
    {
			camMinHeightRoot = 0.6f;
			camMaxHeightRoot = 0.9f;
      camMinDist = 1.5f;
      camMaxDist = 1.8f;
      m_camIsCloseUp = true;
    } 

    if (shotType == 2) // whip pan
    {
			camMinHeightRoot = 0.2f;
			camMaxHeightRoot = 0.25f;
      camMinHeightEnd = 0.2f;
      camMaxHeightEnd = 0.3f;
      camMinDist = 1.5f;
      camMaxDist = 1.8f;
      m_camIsCloseUp = true;
    }

    // Charleston overrides the shot type with a fixed far framing and clears the close-up flag.
    if ( m_danceType == DanceScript.DanceType.Charleston )
    {
			m_camIsCloseUp = false;
      camMinDist = 3.5f;
      camMaxDist = 3.6f;
			camMinHeightRoot = 0.5f;
			camMaxHeightRoot = 0.55f;
			camMinHeightEnd = 0.1f;
			camMaxHeightEnd = 0.15f;

      // Later thresholds override earlier ones. For example, chance 0.6 passes 0.1, 0.3 and 0.5,
      // giving an angle of 220 to 221 and a distance of 3.7 to 3.8. Chance 0.05 keeps the 60 to 61
      // setting.
      float chance = UnityEngine.Random.Range(0f, 1f);
      camMinAngle = 60f;
      camMaxAngle = 61f;
      camMinDist = 3.45f;
      camMaxDist = 3.451f;

      if (chance > 0.1f) // cakewalk
      {
        camMinAngle = 100f;
        camMaxAngle = 101f;
        camMinDist = 3.5f;
        camMaxDist = 3.6f;
      } 
      if (chance > 0.3f) // high up
      {
        camMinAngle = 120f;
        camMaxAngle = 121f;
        camMinDist = 3.4f;
        camMaxDist = 3.41f;
      } 
      if (chance > 0.5f) // shim    
      {
        camMinAngle = 220f;
        camMaxAngle = 221f;
        camMinDist = 3.7f;
        camMaxDist = 3.8f;
      } 
      if (chance > 0.7f) // stomping
      {
        camMinAngle = 240f;
        camMaxAngle = 241f;
        camMinDist = 3.5f;
        camMaxDist = 3.6f;
      } 
      if (chance > 0.9f) // criss cross
      {
        camMinAngle = 260f;
        camMaxAngle = 261f;
        camMinDist = 2.9f;
        camMaxDist = 2.91f;
      }
    }

    // Rehearsal overrides every earlier choice, Charleston included, with a wide 30 to 150 degree
    // band.
    if ( m_coreLoopCurrentMode == DanceCoreLoopModeEnum.Rehearsing )
    {
      camMinHeightRoot = 0.4f;
      camMaxHeightRoot = 0.5f;
      camMinHeightEnd = 0.25f;
      camMaxHeightEnd = 0.5f;
      camMinDist = 3f;
      camMaxDist = 3.7f;
      camMinAngle = 30f;
      camMaxAngle = 150f;
    }
  
    float camDist  = UnityEngine.Random.Range(camMinDist, camMaxDist);
    float camHeightRoot = UnityEngine.Random.Range(camMinHeightRoot, camMaxHeightRoot);
    float camHeightEnd = UnityEngine.Random.Range(camMinHeightEnd, camMaxHeightEnd);
    m_camSpin = UnityEngine.Random.Range(camMinAngle, camMaxAngle);
    // The target is set equal to the current spin, so no spin is pending after a cut.
    m_camSpinTarget = m_camSpin;
    m_cameraOrbitRoot.localEulerAngles = new Vector3(0f, m_camSpin, 0f);
    m_cameraOrbitRoot.localPosition = new Vector3(0f, camHeightRoot, 0f);
    m_cameraOrbitEnd.localPosition = new Vector3(0f, camHeightEnd, -camDist);
    m_cameraOrbitEnd.LookAt(m_cameraOrbitRoot);


    m_animCameraNode.localPosition = Vector3.zero;
    m_animCameraNode.localEulerAngles = new Vector3( 0f, 0f, 0f );

    // A placement counts as a cut for the close-up timeout and the minimum cut spacing.
    m_trainingModeTimeSinceLastCut = 0f;
  }

  public void AnimEventSetTrainingCamDistance(float dist)
  {
    // Changes only the depth of the orbit end, keeping its height.
    Vector3 newZ = m_cameraOrbitEnd.localPosition;
    newZ.z = -dist;
    m_cameraOrbitEnd.localPosition = newZ;
  }

  public void AnimEventSetAnimCameraId(int id)
  {
    StartAnimatedCamera(id);
  }

  public void LiveShowCameraCut(int camId)
  {
    // Only acts during the show replay. An id of -1 asks for a random live-show bone, which never
    // includes bone 2.
    if (m_coreLoopCurrentMode == DanceCoreLoopModeEnum.StudioReplay)
    {
      if (camId == -1)
      {
        int camBone = GetRandomLiveShowCameraId();
        UnityEngine.Debug.Log("SWITCHING TO RANDOM LIVE SHOW CAMERA " + camBone + "  ( " + m_cameraAnimAttachNodes[camBone].name + " )");
        StartAnimatedCamera(camBone);
      } 
      else
      {
        StartAnimatedCamera(camId);
      }
    }
		
  }

  public void StartTrainingCameraSpin()
  {
    // Sets up a full 360 degree turn from the current yaw and restarts the cut timer.
    m_camSpinStart = m_cameraOrbitRoot.localEulerAngles.y;
    m_camSpinTarget = m_camSpinStart + 360f;
    m_camSpinTime = 0f;
    m_trainingModeTimeSinceLastCut = 0f;
  }

  //===========================================================
  public void EndAnimatedCamera()
  {
    // Parks the camera node on the scene attach node without resetting its local offset.
    m_animCameraNode.parent = m_cameraSceneAttachNode;
  }

  //===========================================================
  public void TrainingBarFilled( int animColourIndex, bool forcePlay )
  {
   
  }

  //===========================================================
  public void TrainingPlaySpecialAnimation( int animColourIndex, bool forcePlay )
  {
    // A special starts only from idle unless forcePlay is set. Clearing InIdle then blocks further
    // moves until the controller sets it again.
    bool canPlay = m_femaleAnim.GetBool(m_inIdleHash);

    if ( canPlay || forcePlay )
    {
      PlayDanceAnim(m_animListSpecials[animColourIndex], 0f);
      m_femaleAnim.SetBool(m_inIdleHash, false);
      StartAnimatedCamera(2);
      m_checkForTrainingSpecialEnd = true;
    }

  }

  public void StartTrainingSpecialCamera()
  {
    StartAnimatedCamera(2);
  }

  public void StartFinisherCamera()
  {
    StartAnimatedCamera(0);
  }

  //===========================================================
  public void TrainingMatch( int animColourIndex )
  {
    bool canPlay = m_femaleAnim.GetBool(m_inIdleHash);
    if( canPlay )
    {
      // Picks a random half-step suffix for the matched colour's special and marks the dancers as
      // busy.
      int randomHalfStepSuffixIndex = UnityEngine.Random.Range( 0, m_animListHalfStepSuffixes.Length );
      string animHalf = GetHalfStepState( animColourIndex, randomHalfStepSuffixIndex );
      PlayDanceAnim(animHalf, 0.1f);
      m_femaleAnim.SetBool(m_inIdleHash, false);
      PlayDanceAnim(animHalf, 0f);

			if( m_trainingModeTimeSinceLastCut > m_trainingModeMinCutTime )
			{
				// Range over 0 to 100: above 60 gives a close-up and above 80 a whip pan, so about
				// 60% wide, 20% close-up and 20% whip pan.
				float randomPlc = UnityEngine.Random.Range( 0f, 100f );
				int cameraMix = 0;
				if( randomPlc > 60f )
				{
					cameraMix = 1;
				}
				if( randomPlc > 80f )
				{
					cameraMix = 2;
				}
        PlaceTrainingCamera(cameraMix);
			}

    }
  }

  //===========================================================
  public void PlaySuperCakeTimeAnim()
  {
    // Switches UpdateMatch3 into the TrainingShow phase, which plays specials until the board
    // settles.
    m_trainingCurrentPhase = TrainingAnimPhaseEnum.TrainingShow;
    bool canPlay = m_femaleAnim.GetBool(m_inIdleHash);
  }

  public void SuperCakeCamera()
  {
    PlaceTrainingCamera(0);
  }

  //===========================================================
  public float GetAnimatorStateTotalTime()
  {
    return m_femaleAnim.GetCurrentAnimatorStateInfo(0).length;
  }

  //===========================================================
  public float GetAnimatorStateNormalisedTime()
  {
    // Returns 0 during a blend, so callers never see the outgoing state's time.
    bool inTransition = m_femaleAnim.IsInTransition( 0 );

    if ( inTransition )
    {
      return 0f;
    }
    else
    {
      return m_femaleAnim.GetCurrentAnimatorStateInfo( 0 ).normalizedTime;
    }
  }

  //===========================================================
  public void PlayTrainingIdleAnim()
  {
    bool canPlay = m_femaleAnim.GetBool(m_inIdleHash);
    if ( canPlay )
    {
      // The idle is played only from idle, but the timer is reset either way so the next attempt
      // waits a full period.
      int randomIdleIndex = UnityEngine.Random.Range( 0, m_animListTrainingIdles.Length );
      string targetAnim = m_animListTrainingIdles[randomIdleIndex];

      PlayDanceAnim(targetAnim, 0.15f);
    }

    m_trainingIdleTimer = 0f;
  }

	//===========================================================
	private void GoToFinisherPose()
	{
    // Clears the special-end check so the next ready point does not move the camera off the
    // finisher bone.
    m_checkForTrainingSpecialEnd = false;

    StartAnimatedCamera(0);
    PlayDanceAnim(m_animListFinishers[0], 0f);

   
  }

  //===========================================================
  private void PlayDanceAnim( string animStateName, float fadeTime )
  {
    // A zero fade restarts the state from its beginning on both dancers at once. Otherwise both
    // dancers cross-fade. Layer -1 plays the first layer that has a state with the given name.
    if (fadeTime == 0f)
    {
      m_femaleAnim.Play(animStateName, -1, 0f);
      m_maleAnim.Play(animStateName, -1, 0f);
    }
    else
    {
      m_femaleAnim.CrossFade(animStateName, fadeTime, -1, 0f);
      m_maleAnim.CrossFade(animStateName, fadeTime, -1, 0f);
    }

    m_lastTransitionTime = Time.time;
  }

	//===========================================================
	public void ShowDancers( bool show )
	{
		// Toggles the camera culling bit for the female root's layer; for example, layer 9 toggles
		// bit 512. Hiding also drops both roots 1000 units and saves the old Y. Showing puts both
		// roots at the female's current position with the saved Y.
		int mask = m_femaleRoot.gameObject.layer;
		
		if( show )
		{
			m_mainCamera.cullingMask |= ( 1 << mask );
			if( m_restorePositionValid )
			{
				Vector3 pos = m_femaleRoot.transform.position;
				pos.y = m_restorePositionY;
				m_femaleRoot.transform.position = pos;
				m_maleRoot.transform.position   = pos;
			}
		}
		else
		{
			m_mainCamera.cullingMask &= ~( 1 << mask );
			Vector3 pos     = m_femaleRoot.transform.position;
			m_restorePositionY = pos.y;
			pos.y -= 1000f;
			m_femaleRoot.transform.position = pos;
			m_maleRoot.transform.position   = pos;
			m_restorePositionValid = true;
		}
	}

}
