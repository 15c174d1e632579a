using System;
using UnityEngine.UI;
using UnityEngine;
using System.Linq;

public class GameManager : BRIBERO.Singleton<GameManager>
{
	public enum ScreenLayoutType{Portrait, LandscapeRightHanded, LandscapeLeftHanded};//13/05/15 - Added Display Layout type
	public enum RequiredMovesResetType{HalfMoves, Quarter, Entirely};
	public enum GameMode{A, B};//13/05/15 - Added Game modes
	public enum CoreLoopTypeEnum{SingleMoveTraining, FullDanceTraining, FullDanceShow};//12/06/15 - Added Core Loop Type to enum
	public enum CoreLoopObjectiveType{Tile1, Tile2, Tile3, Tile4, Tile5, Tile6};//23/06/15 - Added Core Loop Objective Type

	public class CoreLoopObjective
	{
		public int m_index;
		public CoreLoopObjectiveType m_objectiveType;
		public DanceScript.MoveType m_moveType;
		public int m_count;
		public bool m_active;
	};

	private Vector2 m_screenResolution;//13/05/15 - Tracking Screen Resolution
	public ScreenLayoutType ScreenLayout = ScreenLayoutType.Portrait;//13/05/15 - Enabled Screen Layout Switching
	public ScreenLayoutType Handedness = ScreenLayoutType.Portrait;//13/05/15 - Enabled Screen Layout Switching
	private GameMode m_selectedGameMode = GameMode.A;//13/05/15 - Setting Default Game Mode
	public struct LevelData{public int startingMoves; public int movesLeft;};//13/05/15 - Added LevelData Structure
	public LevelData m_levelData; //13/05/15 - Added LevelData
	public CoreLoopScoreData m_coreLoopScoreData;
	public SundayShowScoreData m_sundayShowScoreData;
	public LoadingScreenManager m_loadingScreenManager;	//28/05/15 - Added LoadingScreenManager
	public TrainingScoreParameters m_trainingScoreParameters; //25/06/15 - Added
	public GalvodorApiGacha m_galvodorApiGacha;

	// Late 2016: Store the OS & game client date of the last day that the habit actions were reset, to implement the new varying objectives-per-day
	private int m_lastDayPlayed;
	public string[] m_costumesToChooseFrom = new string[3];
	public EventManager m_eventManager = new EventManager();
	public DanceScript m_dance = new DanceScript();

	public StarPointTargets CoreLoopStarTargets { get; set; }

	private DateTime m_decisionTime = DateTime.Now; // from server in new system
	private static DateTime m_currentTime = DateTime.Now;	// from server in new system

	public float BonusTimeMultiplier { get; set; }

	public int WeekCounter { get; set; }
	public string Version { get; private set; }
	public int CoreLoopsBegunToday { get; set; }
	public int LiveShowsBegunToday { get; set; }
	public bool LiveShowDoneThisWeek { get; set; }
	public bool LiveShowIsPaid { get; set; }
	public bool DressUpEventIsPaid { get; set; }
	public int CoreLoopStarsRequiredForRehearsal { get; set; }
	public bool DailyFreeGatchaCollected { get; set; }
	public bool GameBooted { get; set; }
	public bool DressRehearsalAvailable { get; set; }

	public bool DressRehearsalPopupTriggered { get; set; }
	public bool LiveShowPopupTriggered { get; set; }

	public bool GameDecisionDanceMade { get; set; }
	public bool GameDecisionCoreLoopMoveMade { get; set; }
	public bool GameDecisionCoreLoopObjectiveMade { get; set; }
	public bool GameDecisionCostumesMade { get; set; }
	public bool PlayerDecisionCostumesMade { get; set; }

	public bool GatchaScreenNeedsBackButton { get; set; }
	public bool LeaderboardScreenNeedsBackButton { get; set; }
	public bool LeaderboardScreenFromDressingRoom { get; set; }
	public bool LeaderboardScreenFromWardrobe { get; set; }

	public bool RedRoomReturnToProDancer { get; set; }
	public bool RedRoomReturnToCostumeDesigner { get; set; }
	
	public CoreLoopTypeEnum DayType { get; set; }
	public CoreLoopTypeEnum CoreLoopType { get; set; }	// 09/06/15 added core loop type variable

	public GameMode SelectedGameMode
	{
		get{return m_selectedGameMode;}
		set{m_selectedGameMode = value;}
	}

	void Awake()
	{
		Handedness = ScreenLayoutType.LandscapeRightHanded;
		StoreScreenResolution();
		CoreLoopStarsRequiredForRehearsal = 5;

		// Force a recalc of the current day object
		// Late 2016: Now we do this every load so we get the day/state set after loading has completed
		StartOfNewDay ( true );
		
		GameObject trainingObject = GameObject.Find("TrainingScoreParameters");
		if(trainingObject != null)
		{
			m_trainingScoreParameters = trainingObject.GetComponent<TrainingScoreParameters>();
		}
	}

	// Use this for initialization
	void Start () 
	{
		CheckForGlobalObjects ();

		// Set version from file
		string versionTxt = string.Empty;
		string mainFilename = "VersionBundle.txt";
		string path = System.IO.Path.Combine(BRIBERO.AssetBundles.BundleManager.Instance.ContentPath, mainFilename);

#if UNITY_ANDROID
		if (BRIBERO.AssetBundles.Utility.IsFileInsideAndroidPak(BRIBERO.AssetBundles.BundleManager.Instance.PackageContentPath) == false)
#endif			
		{
			if (System.IO.File.Exists (path) == false)
			{
				path = System.IO.Path.Combine(BRIBERO.AssetBundles.BundleManager.Instance.PackageContentPath, mainFilename);
			}
		}

		System.IO.StreamReader reader = new System.IO.StreamReader (path);
		versionTxt = reader.ReadToEnd().Trim();
		reader.Close();

		Version = versionTxt;
	}

	void CheckForGlobalObjects()
	{
		GameObject score = GameObject.Find("DilemmaParameters");
	}

	void Update()
	{
		MonitorScreenResolution();
		StartOfNewDay (false);
	}

	// Placed in the game manager as the platform save does not have a "day" value
	public DayOfWeek GetLocalDayOfWeek() {
		return m_currentTime.ToLocalTime().DayOfWeek;
	}

	// Get the current time, ad usual this is from the most responsive server source
	public static DateTime GetCurrentTime() {
		m_currentTime = GalvodorApiGeneral.GetDeveloperServerTimeNow();
		return m_currentTime;
	}

	public bool IsFirstDayOfRound ( DayOfWeek day ) {
		return day == DayOfWeek.Monday;
	}

	public bool IsFirstDayOfRound () {
		return IsFirstDayOfRound ( m_currentTime.DayOfWeek );
	}

	// Used for checking how old and how base a (local time) day is in the current round
	// Monday would return 0, Sunday (last day) would return 6
	public static int GetDayOfRound ( DayOfWeek day ) {
		int d = (int)day;
		int first = (int)DayOfWeek.Monday;

		if ( d >= first ) {
			return d - first;
		} else {
			return ( d + 7 ) - first;
		}
	}

	// Usual utility
	public int GetLocalDayOfRound () {

		DateTime currTime = GetCurrentTime();
		return GetDayOfRound ( currTime.ToLocalTime().DayOfWeek );
	}

	// Find the next date, from the user's current time, which is a Monday (DayRoundStart)
	public DateTime AdvanceTimeToNextDecisionTime ( DateTime timeToAdvance ) {

		TimeSpan timeOffsetFromServer = TimeSpan.FromSeconds ( GalvodorApiGeneral.GetServerTimeOffsetSec () );
		timeToAdvance += timeOffsetFromServer;

		// Advance day until we hit the first day
		do {
			timeToAdvance = timeToAdvance.AddDays(1);
		} while ( !IsFirstDayOfRound ( timeToAdvance.DayOfWeek ) );

		// Reset to the start of the day (rather than the time of the current time tick
		DateTime newDate = timeToAdvance.Date;

		// And back to server time from user "local" time, so when e.g. serializing means it's kept in sync with everything else
		newDate -= timeOffsetFromServer;

		return newDate;
	}

	// For implementing the new expiring objectives per day
	public void StartOfNewDay ( bool forceNewDay ) {

		// Day index within the round, monday = 0, tuesday = 1, etc
		int localDay = BRIBERO.Singleton<GameManager>.Instance.GetLocalDayOfRound();

		DateTime showStartTime = GalvodorApiLeaderboard.Instance.GetShowStartTimeLocal();
		DateTime currentTimeLocal = GameManager.GetCurrentTime ().ToLocalTime();

		// Determine whether we are on monday-friday (practice) or on the live start time/weekend
		if ( showStartTime > currentTimeLocal ) {
			if ( DayType != CoreLoopTypeEnum.FullDanceTraining || forceNewDay ) {
				DayType = CoreLoopTypeEnum.FullDanceTraining;
				AkSoundEngine.SetState ( "WeekState", "Week" );
			}
		} else {
			if ( DayType != CoreLoopTypeEnum.FullDanceShow || forceNewDay ) {
				DayType = CoreLoopTypeEnum.FullDanceShow;
				AkSoundEngine.SetState ( "WeekState", "Weekend" );
			}
		}

		if ( forceNewDay || m_lastDayPlayed != localDay ) {
				m_lastDayPlayed = localDay;
				CoreLoopsBegunToday = 0;
				LiveShowsBegunToday = 0;
				CheckDailyEvents ();
				BRIBERO.Singleton<DilemmaManager>.Instance.StartOfNewDay();

			GameDecisionCostumesMade = false;
			PlayerDecisionCostumesMade = false;
			DailyFreeGatchaCollected = false;

			// It's a new day, notify listeners
			if ( !forceNewDay ) {

				m_eventManager.RaiseEvent ( this, EventManager.EventType.DayHasChanged );
			}
		}
	}

	public void CheckDailyEvents ()
	{
		// New round, reset events which occur weekly
		if ( m_currentTime >= m_decisionTime )
		{
			// Advance the time marker to the next decision (the start of the next round, which is a week)
			m_decisionTime = AdvanceTimeToNextDecisionTime ( m_currentTime );

			// Reset Weekly Triggers 
			LiveShowDoneThisWeek = false;
			LiveShowPopupTriggered = false;

			//Counts number of weeks played
			WeekCounter += 1;
		}
	}

	public void ResetFlowAndScore()
	{
	}

	private void MonitorScreenResolution()
	{
		// If screen has been resized
		if(m_screenResolution.x != Screen.width || m_screenResolution.y != Screen.height)
		{
			StoreScreenResolution();
			m_eventManager.RaiseEvent(this, EventManager.EventType.ResolutionChanged);
		}
	}

	private void StoreScreenResolution()
	{
		m_screenResolution.x = Screen.width;
		m_screenResolution.y = Screen.height;

		if(m_screenResolution.x <= m_screenResolution.y)
		{
			ScreenLayout = ScreenLayoutType.Portrait;
		}
		else
		{
			ScreenLayout = Handedness;
		}
	}
}
