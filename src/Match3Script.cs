using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using BRIBERO;
using Zenject;
using System;
using BRIBERO.Sound;

public partial class Match3Script : MonoBehaviour
{
	#region Zenject Injections
	[Inject] private PlayerProfile m_playerProfile;
	[Inject] private PlayerInventory m_playerInventory;
	[Inject] private AnalyticsHelper m_analyticsHelper;
	[Inject] private Match3Objectives m_match3Objectives;
	[Inject] private DressForDanceLog m_dressForDanceLog;
	#endregion

    private static DateTime m_startTime;
    public bool buyDanceMoveTimeoutTriggle;

    public CharacterCustomisationData m_characterData;

    private ClothingDataInterface m_clothingData;

    //////////THREATS///////////////
    public Match3Threats m_match3Threats;
    private Threat m_threat;
    private Dictionary<string, int> m_numberOfThreats; //Keeps track of the number of each threat type there currently is on the board
    private Dictionary<string, int> m_threatsSpawnedInTurn;
    private const int m_threatColourIndex = 255; //This value will just be checked against to see if tile should use colour given in match 3 settings
    private int m_totalThreatsOnBoard;
    private List<ThreatLevelSettings> m_threatsToUse = new List<ThreatLevelSettings>();

    public GameObject m_tileDestroy;
	// Original Tile Flags masks
	#region Tile Flag Masks
    const int m_TriggerBombBitMask = 0xF000;
    const int m_CBTriggerXBombBit = 0x5000;			// these 2 specify the activation condition
    const int m_CBTriggerDestroyAllBit = 0x4000;	// these 2 specify the activation condition
    const int m_CBTriggerVBombBit = 0x3000;			// these 2 specify the activation condition					// orientation of firing bomb
    const int m_CBTriggerHBombBit = 0x2000;			// these 2 specify the activation condition
    const int m_CBTriggerColourBit = 0x1000;			// these 2 specify the activation condition
	const int m_LBTriggerCrossBit = 0x6000;		// Sum of above activation bits this is the condition of crossed line and bomb
	const int m_XBTriggerBigBit = 0x7000;		// this is a big bomb tile it does 5 x 3 tile area of destruction
	const int m_LBXBTriggerBigCrossBit = 0x8000;// this is the condition of a crossed line and big bomb intersected
    const int m_BombMaskBits = 0x00000F00;			// these two separate the bomb type out for bomb type magic
    const int m_BombHorizontalBits = 0x100;
    const int m_BombVerticalBits = 0x200;
    const int m_BombColourBits = 0x300;
    const int m_BombCornerBits = 0x400;
    const int m_BombTopBits = 0x500;		//LTop tile sprite 

    const int m_InvalidFingerIndex = -100;	// this is a dummy index, to deduce no fingers are touching the screen

    [SerializeField] private GameObject m_dynamicFtueForTraining;
    #endregion
    public SpriteRenderer m_referenceTile;
	public GameObject m_gridContainer;
	
	public Camera m_match3Camera;
	public Camera m_match3BGCamera;

	public Match3Sprites m_spriteReference;
	public string m_matchSFX;
	public int m_transitionMatches;
	public float m_rtpcMatch3_SFX;			// default SFX to play when matching three tiles
	public float m_rtpcMatch4_SFX;			// SFX to play when matching four tiles
	public float m_rtpcMatch5_SFX;          // SFX to play when matching five tiles or more
	public float m_rtpcBombLine_SFX;		// SFX to play when a bomb is created
	public float m_rtpcBombColour_SFX;		// SFX to play when a colour disposal bomb is created


    public UnityEvent m_outOfMovesEvent;
    public UnityEvent m_cakeTimeOverEvent;
    public UnityEvent m_finishGameEvent;

    public bool m_ftueHasBombs;
    public bool m_ftueHasMovesLimit;

    public GameObject m_sceneSwapScriptObj;
    private SceneSwapScript m_sceneSwapScript;

    private TrainingScoreParameters m_trainingScoreParameters;

    private float m_fallDelay;

    private bool m_fallIsFromDanceStepBooster;

    // Game objects
    #region Game Objects

    // grid specific	
    public int m_gridWidth = 9;
	public int m_gridHeight = 7;
	public float m_gridSpacing = 1.5f;
	public float m_tileScale = 2.0f;
	public float m_moveTriggerDistance = 0.5f;
	public int m_rollingAverageLength = 18;
	public int m_rollingAverageLimit = 12;
    // Scoring //
    private int m_totalScore;
	// noof similar colour matches in a single match
	// 3 = normal; 4 = 4 match bomb, 5+ = 5 match bombs
	private int m_noofMatches = 0;
	
    // Gameplay data
    private int m_movesMade;								// 0 moves left -> initiate gameover
	private int m_touchFingerIndex;
	private Vector3 m_touchScreenPosition;
	private Vector3 m_touchWorldPosition;
	private int m_touchTileX;
	private int m_touchTileY;
	private int m_swapTileX;
	private int m_swapTileY;
	private int m_previousTileX;
	private int m_previousTileY;
    private int m_tileCollectMultiplier = 1;
	private int[] m_tileBonusMultipliers;
	private float[] m_tileBonusMultiplierDensities;

	// Grid data
	private GameObject[] m_tiles;
	private TileScript[] m_tileScripts;
	private int[] m_tileColours;
	private TileFlag[] m_changes;
	private float[] m_changeTimes;
	private bool m_moveMade = false;
	// this is the state of the game
	public GridState m_gridState;
	// keep track of cascade
	private int m_cascadeCounter;
	private int m_cascadeTotalMatches;
	// core loop score summary data
	private CoreLoopScoreData m_coreLoopScoreData;
	private bool m_inputEnabled = true;
	private BoardLifeParameters m_boardLifeParameters;

	// data for audio management
	// per player counter and colour of the sound effect
	private int[] m_playerMatchCount = new int[2];
	private int[] m_playerMatchColour = new int[2];
	private float m_rtpcTargetValue;
	private bool m_hasDoneTransition = false;
	private bool m_hasAudioBombCreated;
    #endregion

    public bool m_runningFtue;
    public bool m_runningRehearsalSecondFtue;

    #region Public Properties
    public static Match3Script Instance { get; set; }
    public int FlyingBombsInFlight { get; private set; }
    #endregion

    public DanceControl animScript;
    public CoreTopPanelScript m_topPanelScript;
    public Match3EndGame m_match3EndGame;

    public ParticleEffectManager m_particleEffectManager;
    private bool m_blockFinish = false;
    private bool m_finishGame = false;
    public int[] m_startingBonus;
    private bool m_bBombsDontNeedMatches = false;
    [SerializeField] private float m_colourBombChanceInSCT = 0.2f;
    [SerializeField] private float m_secondsBeforeGeneratingBombsInSCT = 0.5f;
    [SerializeField] private float m_secondsBeforeDetonatingBombsInSCT = 0.5f;
    private bool m_tileMultiplierBoostArrived = false;

    public bool isShowExtraMove;


	private float m_hintTimer;
	// hint to get needed colours to fill up the score meter
	private int m_hintTile1X = -1;
	private int m_hintTile1Y = -1;
	private int m_hintTile2X = -1;
	private int m_hintTile2Y = -1;

	// tile spawn data
	private float[] m_cumulativeSpawnProbabilities = new float[6];
	private int[] m_validSpawnColours = new int[6];
	private int[] m_penultimateSpawns = new int[] { -1, -1, -1, -1, -1, -1, -1, -1 };
	private int[] m_previousSpawns = new int[] { -1, -1, -1, -1, -1, -1, -1, -1 };
	private int[] m_colourMappings = new int[] { 0, 1, 2, 3, 4 };
    
    private bool m_paused = false;
    private bool isReplay;

    private bool isResultMusic = false;

    #region Communication to other objects
    // attempt matching 3 if wanted
    private bool m_isMatchMade = false;
    private bool m_isMultiMatch = false;

    public FtueMatch3Checker m_FtueMatch3Checker;

    private bool m_threatFtueHasBeenDisplayed;

    //FTUE will obtain these from this object
    private TileScript m_lastTouchedTile;

    public List<int> m_dressBoosterTileMultiplierIndices;
    public List<int> m_dressBoosterTileMultiplierColours;
    public List<int> m_dressBoosterBombIndices;
    public List<Booster.BoosterType> m_dressBoosterBombTypes;

    private System.Random m_ftueRng;

    void Awake()
    {
        if (m_sceneSwapScriptObj != null)
        {
            m_sceneSwapScript = m_sceneSwapScriptObj.GetComponent<SceneSwapScript>();
        }
    }
    #endregion

    private bool m_hintDisabled = false;

    private List<Vector2> m_limitedInput;

    //////////Music Callback///////////
    void MusicSyncBarCallback(object cookie, object callbackInfo)
    {
    }

    void MusicSyncExitCallback(object cookie, object callbackInfo)
    {
    }

    private void SceneSwapStateCB(SceneSwapScript.SceneState sceneState)
    {
        if (sceneState == SceneSwapScript.SceneState.Flash)
        {
            //Caching the Judges satisfactiory percentage before Idle Animation Starts Hopping
            m_topPanelScript.CacheJudgeHappiness();
            
            animScript.BeginSundayShowReplay();
        }
    }
    private void StepObjectiveActivatedCallback(StepTilesObjective objective)
    {
        DanceScript.MoveType danceMove = objective.GetObjective().m_moveType;
        int danceMoveID = DanceScript.DanceMoveToDanceMoveIndex(danceMove);
        animScript.TrainingPlaySpecialAnimation(danceMoveID, true);
        
        if(m_runningFtue && GameManager.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.FullDanceShow)
        {
            // During an FTUE outside the full dance show, completing a step objective empties the
            // remaining moves and ends the round at once.
            while(m_topPanelScript.GetMovesRemaining() > 0)
            {
                m_topPanelScript.DecreaseMovesRemaining();
            }
            OutOfMoves();
        }
        
    }

    void OnEnable()
    {
        SceneSwapScript.OnStateChangedEvent += SceneSwapStateCB;
        MusicCallbackListener.OnMusicSyncBar += MusicSyncBarCallback;
        MusicCallbackListener.OnMusicSyncExit += MusicSyncExitCallback;
        CoreTopPanelScript.OnStepObjectiveActivated += StepObjectiveActivatedCallback;
    }
    void OnDisable()
    {
        SceneSwapScript.OnStateChangedEvent -= SceneSwapStateCB;
        MusicCallbackListener.OnMusicSyncBar -= MusicSyncBarCallback;
        MusicCallbackListener.OnMusicSyncExit -= MusicSyncExitCallback;
        CoreTopPanelScript.OnStepObjectiveActivated -= StepObjectiveActivatedCallback;
    }

    private void OnDestroy()
    {
        Instance = null;

        if (GameManager.Instance != null && GameManager.Instance.m_eventManager != null)
        {
            GameManager.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
        }

        // We've completed current Match3 session, so let's clear out our memory of the "current level" data here
        // HOWEVER we want to keep this data now that we're only fail here, and we need objectives for Rehearsal Review
        if (m_coreLoopScoreData.m_totalStarsAwarded > 0 && m_match3Objectives != null && m_match3Objectives.m_objectiveLists != null)
        {
            m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType] = null;
        }
    }


    private void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
    {
        EventManager.EventType eventType = eventArgs.Event;
        switch (eventType)
        {
            case EventManager.EventType.PauseGame:
                m_paused = true;
                break;
            case EventManager.EventType.ResumeGame:
                m_paused = false;
                break;
            case EventManager.EventType.SceneTransitionIn:
                // Only transitions raised by a match-3 scene start this board's transition
                // handling.
                String sceneName = eventSource.gameObject.name;
                if (ScenePackageManager.IsMatch3Scene(sceneName))
                {
                    HandleSceneTransitionInEvent();
                }
                break;
        }
    }

    void Start () {
        Instance = this;

        // The threat tutorial counts as shown only once both the move bomb and dead dropper
        // tutorials have been seen.
        if (PlayerPrefs.GetInt("IsThreadMoveBombFtueShowed",0) == 0 || PlayerPrefs.GetInt("IsThreadDeadDropperFtueShowed",0) == 0)
            m_threatFtueHasBeenDisplayed = false;
        else
            m_threatFtueHasBeenDisplayed = true;

        isShowExtraMove = false;
        buyDanceMoveTimeoutTriggle = false;

        m_inputEnabled = false;

        m_dressBoosterBombIndices    = new List<int>();
        m_dressBoosterBombTypes      = new List<Booster.BoosterType>();
        m_dressBoosterTileMultiplierIndices = new List<int>();
        m_dressBoosterTileMultiplierColours = new List<int>();


        m_startTime = DateTime.UtcNow;

        // cache reference to score parameters in SCT
        m_trainingScoreParameters = GameObject.Find("TrainingScoreParameters").GetComponent<TrainingScoreParameters>();

        // cache reference to board life parameter script
		m_boardLifeParameters = this.gameObject.GetComponent<BoardLifeParameters>();
		TileScript.m_boardLifeParameters = m_boardLifeParameters;

		TileScript.MultiplierSprites = m_spriteReference.m_multiplier;

        // Fetch objective
        m_match3Objectives.EnsureObjective(GameManager.Instance.CoreLoopType);
        Match3Objectives.ObjectiveList levelObjective = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];

		// ensure that the moves left are reset to 0
		GameManager.Instance.m_levelData.movesLeft = 0;

        RunningFtueCheck();

        m_tileBonusMultipliers = new int[m_colourMappings.Length];
		m_tileBonusMultiplierDensities = new float[m_colourMappings.Length];

		m_gridHeight = levelObjective.m_gridHeight;
		m_gridWidth = levelObjective.m_gridWidth;

		// reset grid details
		int totalNoofTiles = m_gridWidth * m_gridHeight;
		m_tiles = new GameObject[totalNoofTiles];
		m_tileScripts = new TileScript[totalNoofTiles];
		m_tileColours = new int[totalNoofTiles];
		m_changes = new TileFlag[totalNoofTiles];
		m_changeTimes = new float[totalNoofTiles];
		m_noofMatches = 0;

		// Set up threats for this level
		InitialiseThreats();

        // pre-allocated pool of tiles
        int numOfTilesInPool = totalNoofTiles*2;		// make sure we have spare
		TileScript.m_activeTiles = new List<GameObject>(numOfTilesInPool);
		TileScript.m_dormantTiles = new Stack<GameObject>(numOfTilesInPool);
		for (int i = 0; i < numOfTilesInPool; i++)
		{
			SpriteRenderer createdTile = Instantiate(m_referenceTile);
			createdTile.gameObject.name = "TileClone" + i;
			TileScript.m_dormantTiles.Push(createdTile.gameObject);
			createdTile.gameObject.SetActive(false);
			// Parenting to the root first and then to the grid with worldPositionStays false keeps
			// the clone's local transform as set on the reference tile.
			createdTile.transform.SetParent(this.transform.root, false);
			createdTile.transform.SetParent(m_gridContainer.transform, false);
		}

		// create new tile sprite objects and pass their reference to the objects array
		// x maps to columns
		// y maps to rows
		for (int y = 0; y < m_gridHeight; y++)
		{
			for (int x = 0; x < m_gridWidth; x++)
			{
				WakeTile(x, y);
			}
		}

		// warning, this function calls PickValidTileColour() which relies on the setup of the
		// entire grid, not only for an individual tile object
		PopulateBoard();

        // activate extra ftue bouncing hands and cursor
        if (!FtueStoreState.IsInFTUE() && PlayerPrefs.GetInt("NumOfTrainingPlayed", 0) == 0 
            && m_dynamicFtueForTraining != null)
        {
            m_dynamicFtueForTraining.SetActive(true);
        }

        // clear the temporary array
        int i2;
		for (i2 = 0; i2 < totalNoofTiles; i2++)
		{
			m_changes[i2] = TileFlag.Clear;
		}

		m_touchFingerIndex = m_InvalidFingerIndex;
		m_touchTileX = -1;
		m_touchTileY = -1;
		m_touchScreenPosition = Vector3.zero;
		m_touchWorldPosition = Vector3.zero;
		m_moveMade = false;
		m_gridState = GridState.Idle;
		m_cascadeCounter = 0;
		m_cascadeTotalMatches = 0;
		m_coreLoopScoreData = new CoreLoopScoreData();
		m_coreLoopScoreData.m_tileMatchesByColour = new int[m_spriteReference.m_normal.Length];
		m_coreLoopScoreData.m_tileMatchesByColourBonusTime = new int[m_spriteReference.m_normal.Length];
		m_coreLoopScoreData.m_stepObjectivesCompleted = new int[6];
        m_coreLoopScoreData.m_stepObjectivesCompletedByPlayer = new int[6];
        m_coreLoopScoreData.m_judgeHappiness = new float[4];
        m_coreLoopScoreData.m_rehearsalFanMultiplier = 1;
        m_coreLoopScoreData.m_dressFanMultiplier = 1;
        List<DanceScript.MoveType> danceMoves = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_dance;
        m_coreLoopScoreData.m_danceMovesDone = new bool[danceMoves.Count];
		GameManager.Instance.m_coreLoopScoreData = m_coreLoopScoreData;
        GameManager.Instance.m_sundayShowScoreData = new SundayShowScoreData();

		// calculate board coordinates
		Vector3 tileOffset = m_tiles[m_gridWidth + 1].transform.position - m_tiles[0].transform.position;
		// Steps back half a tile so the board origin is the corner of tile 0 rather than its
		// centre.
		Vector3 boardPosition = m_tiles[0].transform.position - (tileOffset * 0.5f);
		TileScript.SetBoardCoordinates(boardPosition, tileOffset);

		// finally find the animator script
		animScript = GameObject.FindObjectOfType<DanceControl>();
        animScript.match3Script = this;

        if (m_topPanelScript == null)
        {
            m_topPanelScript = GameObject.FindObjectOfType<CoreTopPanelScript>();
        }

        if (m_match3EndGame == null)
        {
            m_match3EndGame = GameObject.FindObjectOfType<Match3EndGame>();
        }

        int movesForLevel = levelObjective.m_movesToComplete;
        m_coreLoopScoreData.m_maxMove = movesForLevel;
        m_topPanelScript.SetMovesForLevel(movesForLevel, 0);

		if (m_particleEffectManager == null)
		{
			m_particleEffectManager = GameObject.FindObjectOfType<ParticleEffectManager>();
		}
		TileScript.m_particleEffectManager = m_particleEffectManager;

        // increment session counter
        GameManager.Instance.CoreLoopsBegunToday += 1;
        GameManager.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);

        // Runs once at start so threats due on the first move are already armed.
        CheckThreatActivation(); // Check now to see if we have any threats ready to move on first move
    }

    // fills the board so that no matches exist yet and at least one move is available
    private void PopulateBoard()
    {
        bool boardHasMove = false;
        // The flag stays false while the board is filled and is set true only after a valid board
        // exists.
        m_tileMultiplierBoostArrived = false;
        while (!boardHasMove)
        {
            for (int y = 0; y < m_gridHeight; y++)
            {
                for (int x = 0; x < m_gridWidth; x++)
                {
                    int tileIndex = x + y * m_gridWidth;
                    bool tileValid = false;
                    bool threatPlaced = false;
                    while (!tileValid)
                    {
                        // After one threat has been tried on this tile, threatPlaced forces later
                        // retries to use a normal colour, so a tile never rolls for a second
                        // threat and the loop cannot keep re-spawning threats.
                        if (threatPlaced || !SpawnThreat(tileIndex))
                        {
                            // a threat that would create a match is replaced by a normal tile
                            if (threatPlaced)
                            {
                                // Clears the threat set on the previous try before recolouring;
                                // the threat counters raised in SpawnThreat are not lowered here.
                                m_tileScripts[tileIndex].SetThreat(default(Threat));
                            }
                            TileColourAndTarget(tileIndex);
                        }
                        else
                        {
                            SetupThreat(tileIndex, false);
                            threatPlaced = true;
                        }

                        int colour = GetColour(x, y);
                        // Only colours that can take part in a match are checked against the two
                        // tiles to the left and the two below, which are already filled in this
                        // x-then-y order; GetColour is trusted to handle x-1, x-2 or y-1, y-2
                        // going off the board.
                        if (CanBePartOfMatch(x, y))
                        {
                            if (colour != GetColour(x - 1, y) || colour != GetColour(x - 2, y))
                            {
                                if (colour != GetColour(x, y - 1) || colour != GetColour(x, y - 2))
                                {
                                    tileValid = true;
                                }
                            }
                        }
                        else
                        {
                            tileValid = true;
                        }
                    }
                }
            }
            // The whole board is rebuilt until at least one move exists, so a level that can never
            // have a move loops forever.
            boardHasMove = MoveAvailable();
        }
        m_tileMultiplierBoostArrived = true;
    }
	
    private void RunningFtueCheck()
    {
        if (FtueStoreState.IsInFTUE())
        {
            m_runningFtue = true;
        }
        else
        {
            m_runningFtue = false;
        }

        if (GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
        {
            m_ftueHasMovesLimit = true;
        }
    }

    void InitialiseThreats()
    {
        m_threatsToUse.Clear();     //Clear in case not done already
        m_numberOfThreats = new Dictionary<string, int>();
        m_threatsSpawnedInTurn = new Dictionary<string, int>();
        Match3Objectives.ObjectiveList levelObjective = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];
        if (levelObjective.m_threats == null)
            return;
        
        ProDancerAbility buffAbility = ProDancers.Instance.CurrentProHasAbility(ProDancerAbilityType.NoStressTiles);
        ProDancerAbility moveBombAbility = ProDancers.Instance.CurrentProHasAbility(ProDancerAbilityType.LongerBombTimers);
        // Without the ability, Move Bomb threats use a count of 5; with it, the ability's amount
        // replaces the first effect's k value.
        int moveBombDefaultCount = moveBombAbility == null ? 5 : moveBombAbility.m_amount;

        // Only the first threat entry with a matching name is used; the break sits inside
        // includeThreat, so an excluded Dead Dropper keeps scanning but no later entry can share
        // its name.
        for (int j = 0; j < levelObjective.m_threats.Count; j++)
        {
            for (int i = 0; i < m_match3Threats.m_threats.Count; i++)
            {
                if (levelObjective.m_threats[j].m_name.Equals(m_match3Threats.m_threats[i].m_name)) //Find type of threat in CoreLoopThreatSettings to match name in Match3Threats list
                {
                    bool includeThreat = true;
                    if (levelObjective.m_threats[j].m_name == "Dead Dropper" && buffAbility != null)
                    { 
                        // if buff active, remove deaddropper
                        includeThreat = false;
                    }
                    if (levelObjective.m_threats[j].m_name == "Move Bomb")
                    {
                        // The Move Bomb effect is rewritten on the shared Match3Threats asset
                        // entry, not a copy, so each load sets it for the current ability state.
                        if (m_match3Threats.m_threats[i].m_threatEffects[0].m_kValue != moveBombDefaultCount)
                        {
                            // set move count for buff or default
                            ThreatEffect moveBomb = m_match3Threats.m_threats[i].m_threatEffects[0];
                            moveBomb.m_kValue = moveBombDefaultCount;
                            m_match3Threats.m_threats[i].m_threatEffects[0] = moveBomb;
                        }
                    }

                    if (includeThreat)
                    {
                        // Dictionary.Add throws on a duplicate key, so a level listing the same
                        // threat name twice fails here instead of double-counting it.
                        m_numberOfThreats.Add(m_match3Threats.m_threats[i].m_name, 0); // So have entry for name but zero currently spawned
                        m_threatsSpawnedInTurn.Add(m_match3Threats.m_threats[i].m_name, 0);
                        m_threatsToUse.Add(levelObjective.m_threats[j]);
                        break; //Found a matching name already so don't need to keep looking
                    }
                }
            }
        }
    }

    // returns whether to try to spawn a threat for this tile
    private bool SpawnThreat(int currentIteration)
    {
        if (m_threatsToUse.Count == 0)
            return false;
        
        // The remaining-tile count includes the current tile, so on the last tile it is 1 and the
        // divisor never reaches zero while tileIndex stays inside the grid.
        int remainingTiles = (m_gridWidth * m_gridHeight) - currentIteration;

        //Stop threats from spawning during FTUE unless allowed
        if (!m_runningFtue && !m_runningRehearsalSecondFtue || m_match3Threats.m_threatsInFtue)
        {
            for (int i = 0; i < m_match3Threats.m_threats.Count; i++) //Loop through each possible threat, finding the first we'll spawn
            {
                for (int j = 0; j < m_threatsToUse.Count; j++) //Loop through levels settings until a match found
                {
                    if (m_threatsToUse[j].m_name.Equals(m_match3Threats.m_threats[i].m_name)) //If names are equal have found matching setting
                    {
                        int numOfThreatType = m_numberOfThreats[m_match3Threats.m_threats[i].m_name];
                        int numSpawnedThisTurn = m_threatsSpawnedInTurn[m_match3Threats.m_threats[i].m_name];
                        // Both the board cap and the per-turn cap must have room;
                        // ResetThreatDictionary clears only the per-turn counts.
                        if (numOfThreatType < m_threatsToUse[j].m_maxOnBoard && numSpawnedThisTurn < m_threatsToUse[j].m_maxSpawnedPerTurn)
                        {
                            float prob = 0.0f;
                            if (numOfThreatType < m_threatsToUse[j].m_minOnBoard)
                            {
                                //Factor in number still to be spawned to make sure we achieve the minimum number possible
                                prob = Mathf.Clamp01((float)(m_threatsToUse[j].m_minOnBoard - numOfThreatType) / remainingTiles);
                            }
                            else
                            {
                                prob = m_threatsToUse[j].m_spawnFrequency;
                            }

                            // GetRandom(0,1) <= prob, so a probability of 1 always spawns and 0
                            // can still spawn if the roll returns exactly 0.
                            if (GetRandom(0f, 1f) <= prob)
                            {
                                m_threat = m_match3Threats.m_threats[i]; //Set as threat in theory to be spawned
                                // Counters are raised before the tile is checked for matches, so a
                                // threat that PopulateBoard later replaces with a normal tile
                                // stays counted in m_numberOfThreats and m_totalThreatsOnBoard.
                                m_numberOfThreats[m_match3Threats.m_threats[i].m_name]++; //We've spawned one so add 1 to number of this side on board
                                m_threatsSpawnedInTurn[m_match3Threats.m_threats[i].m_name]++;
                                m_totalThreatsOnBoard++;
                                return true; //We found a threat to spawn so return true
                            }
                        }
                    }
                }
            }
        }
        return false; //Failed to match any threats to spawn
    }

    private void ResetThreatDictionary()
    {
        for (int i = 0; i < m_threatsToUse.Count; i++)
        {
            // Only the per-turn spawn counts are reset; counts of threats on the board carry over.
            m_threatsSpawnedInTurn[m_threatsToUse[i].m_name] = 0;
        }
    }

    /// <summary>
    /// useTileColour keeps the tile's current colour for a coloured threat; otherwise a new random
    /// colour is rolled for it.
    /// </summary>
    void SetupThreat(int tileIndex, bool useTileColour = false)
    {
        GameObject threatTile = m_tiles[tileIndex];
        TileScript threatScript = m_tileScripts[tileIndex]; //Need to set threat on the tileScript
        // The threat is copied into the tile first because the later sprite and colour choices
        // read its fields, such as m_hasColour.
        threatScript.SetThreat(new Threat(m_threat)); // THis needs to be done first so tilescript can use m_hasColour, etc

        if (m_threat.m_health == 0)
        {
            // A health of 0 is raised to 1 on both the tile's copy and the shared m_threat, so
            // later spawns from that field also start at 1.
            threatScript.m_threat.m_health = 1; //Assume Health 0 missing value?
            m_threat.m_health = 1;
        }
        // 255 marks a colourless threat; colour checks compare against it to know the tile should
        // use the colour from the match 3 settings.
        int colour = m_threatColourIndex;
        m_tileScripts[tileIndex].SetSprite(m_threat.m_sprites[0], true);
        if (m_threat.m_hasColour)
        {
            if (useTileColour)
            {
                colour = GetColour(tileIndex);
                // Only colours 0 to 4 index the five colour mappings; anything else, including the
                // 255 marker, falls back to 0.
                if (colour < 0 || colour > 4)
                    colour = 0;
            }
            else
                colour = GetRandomColourValue(tileIndex);

            //If the threat happens to have a list of sprites for colours use that number instead
            if (m_threat.m_sprites.Count >= m_colourMappings.Length)
            {
                m_tileScripts[tileIndex].SetSprite(m_threat.m_sprites[colour], true);
            }
        }
        m_tileColours[tileIndex] = colour;

        //Set this last as well, though this one only effects sprites not the countdown number as with frequency
        if (m_threat.m_healthDeterminesSprite)
        {
            if (m_threat.m_hasColour)
            {
                // Coloured health sprites are laid out as one block of health sprites per colour,
                // so with health 3 and colour 2 the index is (2+1)*3-1 = 8, the last sprite in the
                // third block.
                if (m_threat.m_sprites.Count == m_colourMappings.Length * m_threat.m_health)
                {
                    // Note: this is different from the ThreatEffect frequency setter as the tile
                    // has only one state, while effects have multiple states (depending on turn count)
                    m_tileScripts[tileIndex].SetSprite(m_threat.m_sprites[(colour + 1) * m_threat.m_health - 1], true);
                }
            }
            else if (m_threat.m_sprites.Count == m_threat.m_health)
            {
                m_tileScripts[tileIndex].SetSprite(m_threat.m_sprites[m_threat.m_health - 1], true);
            }
        }

        //Set effect next last as should only take final sprite if need to be overwritten
        if (m_threat.m_threatEffects.Count > 0)
        {
            for (int i = 0; i < m_threat.m_threatEffects.Count; i++)
            {
                // Little bomb sugar has three sprites, one for every number (3, 2, 1)
                // but only one sprite column, so we can safely index the sprites here through colour
                // (Should practically all have same sprite count)
                ThreatEffect effect = m_threat.m_threatEffects[i];
                if (effect.m_frequencyDeterminesSprite) //Need to work out current sprite and set
                {
                    int frequency = m_threat.m_threatEffects[i].m_kValue; //Just assuming frequency, could be any K value setting to determine initial sprite
                    if (m_threat.m_hasColour)
                    {
                        if (m_threat.m_sprites.Count == m_colourMappings.Length * frequency)
                        {
                            // Same block layout keyed by the effect's k value: frequency 3, colour
                            // 1 gives sprite (1+1)*3-1 = 5, the full-count sprite for that colour.
                            m_tileScripts[tileIndex].SetSprite(m_threat.m_sprites[(colour + 1) * frequency - 1], true);
                        }
                    }
                    else if (m_threat.m_sprites.Count == frequency)
                    {
                        m_tileScripts[tileIndex].SetSprite(m_threat.m_sprites[frequency - 1], true);
                    }
                }
                if (effect.m_frequencyDeterminesNumber)
                {
                    int frequency = m_threat.m_threatEffects[i].m_kValue;
                    // Countdown numbers are only set when the k value is a valid index into
                    // m_bombCountdown; other values leave the countdown sprite unchanged.
                    if (frequency >= 0 && frequency < m_spriteReference.m_bombCountdown.Length)
                    {
                        m_tileScripts[tileIndex].SetCountdownSprite(m_spriteReference.m_bombCountdown[frequency]);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Changes threat health sprite when useHealth is set, otherwise uses the k value of the effect at threatIndex
    /// </summary>
    /// <param name="tileIndex"></param>
    /// <param name="movesTillActivation"></param>
    /// <param name="threatIndex"></param>
    /// <param name="useHealth"></param>
    private void UpdateThreatSprite(int tileIndex,  int movesTillActivation, int threatIndex, bool useHealth)
    {
        //Threats will have only ONE tile sprite that will then need updating when used
        TileScript threatScript = m_tileScripts[tileIndex];
        bool hasColour = threatScript.m_threat.m_hasColour;
        int colour = GetColour(tileIndex);
        if (useHealth)
        {
            int health = m_tileScripts[tileIndex].m_threat.m_health;
            int maxHealth = m_tileScripts[tileIndex].m_threat.m_maxHealth;
            if (hasColour)
            {
                //Having to mutiply by max health because as there's colour there'll be (healths * colours) sprites
                Sprite sprite = m_tileScripts[tileIndex].m_threat.m_sprites[colour * maxHealth + health - 1]; 
                m_tileScripts[tileIndex].SetSprite(sprite, true);
            }
            else
            {
                if (health > 0)
                {
                    Sprite sprite = m_tileScripts[tileIndex].m_threat.m_sprites[health - 1];
                    m_tileScripts[tileIndex].SetSprite(sprite, true);
                }
                else if (m_tileScripts[tileIndex].m_threat.m_sprites.Count > 0)
                {
                    Sprite sprite = m_tileScripts[tileIndex].m_threat.m_sprites[0];
                    m_tileScripts[tileIndex].SetSprite(sprite, true);
                }
            }
        }
        else //Use frequency refering to special effect list instead
        {
            //Assuming K-Value will have the sprite matched with associated colour index
            int frequency = threatScript.m_threat.m_threatEffects[threatIndex].m_kValue; //Threats may use k values differently, but let's use them as frequency for now

            if (movesTillActivation > 0)
            {
                if (hasColour)
                {
                    // With colour 2, frequency 3 and two moves left, the index is 2*3+2-1 = 7; the
                    // sprite list is assumed to hold frequency sprites per colour.
                    Sprite sprite = m_tileScripts[tileIndex].m_threat.m_sprites[colour * frequency + movesTillActivation - 1];
                    m_tileScripts[tileIndex].SetSprite(sprite, true);
                }
                else
                {
                    Sprite sprite = m_tileScripts[tileIndex].m_threat.m_sprites[movesTillActivation - 1];
                    m_tileScripts[tileIndex].SetSprite(sprite, true);
                }
            }
            else
            {
                if (hasColour)
                {
                    // At zero moves left the first sprite of the colour's block is shown, the same
                    // one used for one move left.
                    Sprite sprite = m_tileScripts[tileIndex].m_threat.m_sprites[colour * frequency];
                    m_tileScripts[tileIndex].SetSprite(sprite, true);
                }
                else
                {
                    Sprite sprite = m_tileScripts[tileIndex].m_threat.m_sprites[0];
                    m_tileScripts[tileIndex].SetSprite(sprite, true);
                }
            }
        }
    }
    private bool MoveableThreat(int tileIndex)
    {
        TileScript tile = m_tileScripts[tileIndex];
        if(tile.IsThreat() && tile.m_threat.m_moveableByPlayer)
        {
            return true; 
        }
        return false;

    }

    //Very general, could use different threat list for other threat types? Difficult to bunch all types together when possible one off completions
    private bool DamageSurroundingThreats(int x, int y)
    {
        bool returnValue = false;
        TileScript tile = null;
        //Left
        if (x > 0)
        {
            tile = m_tileScripts[(x - 1) + m_gridWidth * y];
            // Only threats with health left that take damage from adjacent matches are hit, so a
            // threat already at zero is not damaged twice in the same pass.
            if (tile.IsThreat() && tile.m_threat.m_health > 0 && tile.m_threat.m_damageByAdjacentMatch)
            {
                tile.m_threat.m_health--;
                if (tile.m_threat.m_health > 0)
                {
                    // The movesTillActivation argument is ignored when useHealth is true; the
                    // sprite follows the stored health.
                    UpdateThreatSprite((x - 1) + m_gridWidth * y, tile.m_threat.m_health - 1, 0, true);
                }
                else
                {
                    // A threat at zero health is either flagged for removal with the rest of the
                    // match, which makes the method return true, or turned back into a normal tile
                    // in place, which does not.
                    if (tile.m_threat.m_destroyTileAtZeroHealth)
                    {
                        m_changes[(x - 1) + m_gridWidth * y] = TileFlag.Removed;
                        returnValue = true;
                    }
                    else
                    {
                        ConvertThreatToNormalTile((x - 1) + m_gridWidth * y);
                    }
                }
            }
        }
        //Right
        if (x < m_gridWidth - 1)
        {
            tile = m_tileScripts[(x + 1) + m_gridWidth * y];
            if (tile.IsThreat() && tile.m_threat.m_health > 0 && tile.m_threat.m_damageByAdjacentMatch)
            {
                tile.m_threat.m_health--;
                if (tile.m_threat.m_health > 0)
                {
                    UpdateThreatSprite((x + 1) + m_gridWidth * y, tile.m_threat.m_health - 1, 0, true);
                }
                else
                {
                    if (tile.m_threat.m_destroyTileAtZeroHealth)
                    {
                        m_changes[(x + 1) + m_gridWidth * y] = TileFlag.Removed;
                        returnValue = true;
                    }
                    else
                    {
                        ConvertThreatToNormalTile((x + 1) + m_gridWidth * y);
                    }
                }
            }
        }
        //Down
        if (y > 0)
        {
            tile = m_tileScripts[x + m_gridWidth * (y - 1)];
            if (tile.IsThreat() && tile.m_threat.m_health > 0 && tile.m_threat.m_damageByAdjacentMatch)
            {
                tile.m_threat.m_health--;
                if (tile.m_threat.m_health > 0)
                {
                    UpdateThreatSprite(x + m_gridWidth * (y - 1), tile.m_threat.m_health - 1, 0, true);
                }
                else
                {
                    if (tile.m_threat.m_destroyTileAtZeroHealth)
                    {
                        m_changes[x + m_gridWidth * (y - 1)] = TileFlag.Removed;
                        returnValue = true;
                    }
                    else
                    {
                        ConvertThreatToNormalTile(x + m_gridWidth * (y - 1));
                    }
                }
            }
        }
        //Up
        if (y < m_gridHeight - 1)
        {
            tile = m_tileScripts[x + m_gridWidth * (y + 1)];
            if (tile.IsThreat() && tile.m_threat.m_health > 0 && tile.m_threat.m_damageByAdjacentMatch)
            {
                tile.m_threat.m_health--;
                if (tile.m_threat.m_health > 0)
                {
                    UpdateThreatSprite(x + m_gridWidth * (y + 1), tile.m_threat.m_health - 1, 0, true);
                }
                else
                {
                    if (tile.m_threat.m_destroyTileAtZeroHealth)
                    {
                        m_changes[x + m_gridWidth * (y + 1)] = TileFlag.Removed;
                        returnValue = true;
                    }
                    else
                    {
                        ConvertThreatToNormalTile(x + m_gridWidth * (y + 1));
                    }
                }
            }
        }
        return returnValue;
    }
}
