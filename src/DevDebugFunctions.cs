/*
 * Provides developer-menu actions for a Unity game: each public method is a button or field
 * handler that changes time, energy, inventory, quality settings, audio, adverts, tutorials or the
 * current scene. Game services arrive through Zenject field injection, while scene objects are
 * looked up at call time with FindObjectOfType or GameObject.Find, so most actions need the
 * matching object to be loaded. Inventory edits are gathered into a list to zero and a list to
 * unlock. Where a coroutine waits on them, zeroing finishes before unlocking starts, so an item
 * can be reset to an exact count. Start registers two DevOptions handlers that read and write the
 * game-speed tweak and the badge-level override, the latter kept in a static field that other code
 * reads through GetOverrideLeaderboardBadgeLevel. Dance-objective changes end by calling
 * DevReroll, which chains two asynchronous objective generations before rerolling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BRIBERO;
using UnityEngine.SceneManagement;
using UnityEngine.PostProcessing;
using Zenject;

public class DevDebugFunctions : MonoBehaviour
{
	/// <summary>
	/// Debug overlay roots that the Toggle methods show or hide by flipping activeSelf; each must
	/// be assigned in the inspector, because the toggles use it without a null check.
	/// </summary>
	[SerializeField]
	public GameObject m_fpsCanvas;

	[SerializeField]
	public GameObject m_QualityCanvas;

	[SerializeField]
	public GameObject m_memoryCanvas;

	[SerializeField]
	public GameObject m_TestingStatusCanvas;

	[SerializeField]
	public GameObject m_UIDebugCanvas;

	/// <summary>
	/// Static flags that other code can read without an instance; ToggleIgnoreEnergy flips this one
	/// directly with no DevOptions backing, so it keeps its value across scene loads for the life
	/// of the process.
	/// </summary>
	public static bool ms_ignoreEnergy;
	/// <summary>
	/// Copied from the DevOptions bools by AllowAllDresses and AllowShowEvent; the copy is
	/// refreshed only when those methods run, not when the option itself changes.
	/// </summary>
	public static bool ms_allowAllDresses;
	public static bool ms_allowShowEvent;
	public static bool ms_useFakeOutfit;

	/// <summary>
	/// Filled by the Zenject container when this component is injected; every method that touches
	/// these fields assumes injection has already happened.
	/// </summary>
	[Inject]
    PlayerInventory m_playerInventory;
	[Inject]
    Match3Objectives m_match3Objectives;
	[Inject]
    GalvodorApiLeaderboard m_galvodorApiLeaderboards;
	[Inject]
    GalvodorApiGeneral m_galvodorApiGeneral;
	[Inject]
    PlayerProfile m_playerProfile;
	
	/// <summary>
	/// Public caches for scene objects; the quality methods fill them lazily with FindObjectOfType
	/// on first use, while QualityChange re-finds the manager on every call.
	/// </summary>
	public QualityManager m_QualityManager;
	public QualityInspector m_QualityInspector;
	/// <summary>
	/// Game-speed exponent within the -4 to 4 range that Start registers; the time scale is two
	/// raised to this value.
	/// </summary>
	float m_speedTweakValue = 0f;

	/// <summary>
	/// Bounds of the badge override; -1 is also the default of the static below, and Start
	/// registers the option from -1 up to the max.
	/// </summary>
	public const int ms_overrideLeaderboardBadgeLevelMin = -1;
	public const int ms_overrideLeaderboardBadgeLevelMax = 10;
	/// <summary>
	/// Written only by OverrideLeaderboardBadgeLevelHandler and read through
	/// GetOverrideLeaderboardBadgeLevel; being static, every instance and every caller share one
	/// value.
	/// </summary>
	static int ms_overrideLeaderboardBadgeLevel = -1;

	int m_qualityLevelCache;

	//////////////////////////////////////////////////
	// Start/stop all the event subscriptions
	//

	void Start()
	{
		// DevOptions calls the handler both to write a new value and to read the current one back,
		// and the handler tells the two apart by the payload's m_write flag.
		BRIBERO.Singleton<DevOptions>.Instance.m_floatOptions.AddAndSubscribeToOption(
			"Game Speed", -4.0f, 4.0f, DevSpeedEventHandler);

		// The lower bound of -1 equals ms_overrideLeaderboardBadgeLevelMin and is the static's
		// default state.
		BRIBERO.Singleton<DevOptions>.Instance.m_intOptions.AddAndSubscribeToOption(
			"OverrideLeaderboardBadgeLevel", -1, ms_overrideLeaderboardBadgeLevelMax, OverrideLeaderboardBadgeLevelHandler);
	}

	//////////////////////////////////////////////////
	// Methods to do things to the save game

	public void SkipToDay(DayOfWeek day)
	{
		// On to the next such day: one to seven days ahead.
		GalvodorApiGeneral.ms_developerTimeOffset += (((int)day - (int)GameManager.GetCurrentTime().DayOfWeek + 6) % 7 + 1) * 24 * 60 * 60;
	}

	//////////////////////////////////////////////////

	public void AdvanceDayByOne()
	{
	}

	//////////////////////////////////////////////////

	public void AdvanceDayByOneWeek()
	{
	}

	//////////////////////////////////////////////////

	public void AdvanceDayBy(float value)
	{		
	}

	//////////////////////////////////////////////////

	public void EnergyBypass()
	{
	}

	public void AddEnergy(int amount)
	{
		m_playerProfile.AddEnergyBegin(amount);
	}

	
	//////////////////////////////////////////////////
	public void AllowAllDresses()
	{
		// Reads the option's state at call time rather than toggling, so the result matches
		// whatever DevOptions holds; this method never flips the bool itself.
		ms_allowAllDresses = BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.AllowAllDresses);
	}
	public void AllowShowEvent()
	{
		ms_allowShowEvent = BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.AllowShowEvent);
	}

	public void MuteSoundDebug()
	{
		// Chooses between two audio events from the stored option, so calling it twice with no
		// change to the option posts the same event twice instead of toggling.
		if (BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.MuteSound)) {
			AkSoundEngine.PostEvent("debug_Mute", null);
		} else {
			AkSoundEngine.PostEvent("debug_unMute", null);
		}
	}

	public void MuteVoDebug()
	{
		if (BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.MuteVO)) {
			AkSoundEngine.PostEvent("debug_MuteVO", null);
		} else {
			AkSoundEngine.PostEvent("debug_unMuteVO", null);
		}
	}

	//////////////////////////////////////////////////

	public void SkipToMonday()
	{
		// SkipToDay moves the developer time offset forward in whole days of 86400 seconds to the
		// next such weekday. From a Wednesday, Monday gives (1-3+6)%7+1 = 5 days and Thursday
		// gives 1 day, while Wednesday itself gives 7, so the same weekday means a full week.
		SkipToDay(DayOfWeek.Monday);
	}

	public void SkipToTuesday()
	{
		SkipToDay(DayOfWeek.Tuesday);
	}
	public void SkipToWednesday()
	{
		SkipToDay(DayOfWeek.Wednesday);
	}
	public void SkipToThursday()
	{
		SkipToDay(DayOfWeek.Thursday);
	}
	public void SkipToFriday()
	{
		SkipToDay(DayOfWeek.Friday);
	}
	public void SkipToSaturday()
	{
		SkipToDay(DayOfWeek.Saturday);
	}
	public void SkipToSunday()
	{
		SkipToDay(DayOfWeek.Sunday);
	}
	//////////////////////////////////////////////////

	public void DestroyAllThreats()
	{
		// Takes the first Match3Script in the loaded scenes; with none loaded, FindObjectOfType
		// returns null and this call throws, so it only works while the match-3 scene is up.
		UnityEngine.Object.FindObjectOfType<Match3Script>().DestroyAllThreats();
	}

	//////////////////////////////////////////////////

	public void AdvanceMatch3Stage()
	{
		// Raised as an event rather than called directly, so nothing happens unless a subscriber
		// handles DebugAdvanceMatch3Stage.
		GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.DebugAdvanceMatch3Stage);
	}

	public void ToggleDressRehearsalAvailable()
	{
		// Mirrors the DevOptions bool into GameManager instead of inverting GameManager's current
		// value.
		GameManager.Instance.DressRehearsalAvailable = BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.DressRehearsalAvailable);
	}

	public void SetEnergy(float value)
	{}

	public void CompleteNextStarObjective()
	{
		// Does nothing when no top panel is loaded; the second FindObjectOfType call looks the
		// same panel up again.
		if(UnityEngine.Object.FindObjectOfType<CoreTopPanelScript>() != null)
		{
			UnityEngine.Object.FindObjectOfType<CoreTopPanelScript>().CompleteStarObjective();
		}
	}

	public void CompleteAllStarObjectives()
	{
		if(UnityEngine.Object.FindObjectOfType<CoreTopPanelScript>() != null)
		{
			// Passing true asks the panel to complete all star objectives instead of only the next
			// one.
			UnityEngine.Object.FindObjectOfType<CoreTopPanelScript>().CompleteStarObjective(true);
		}
	}

	public void ClearFreeGatchaTime()
	{}

	public void ClearFans()
	{
		// Sets the fan count to zero outright, unlike AddFans, which adds an amount tagged with
		// the "debug" source.
		m_galvodorApiLeaderboards.SetFans(0);
	}

	//////////////////////////////////////////////////
	public void RemoveAllItems()
	{
		m_playerInventory.ZeroAlItems();
	}

	public void DrainEnergy(int amount)
	{
		m_playerProfile.DrainEnergy(amount);
	}

	//////////////////////////////////////////////////

	public void AddFans(int value)
	{
		m_galvodorApiLeaderboards.AddFansBegin(value, "debug");
	}

	//////////////////////////////////////////////////
	public void IncreaseFameLevel()
	{
		// The value from FansManager is truncated to int before AddFans adds it.
		AddFans((int)FansManager.Instance.GetFansTillNextRank());
	}

	//////////////////////////////////////////////////

	public void ToggleDownloadsState()
	{
		// Needs an active object named GlobalObjectLoader that carries this component, because
		// GameObject.Find skips inactive objects; ToggleDebugEnablers has the same requirement.
		DebugDownloadInfo downloadsState = GameObject.Find("GlobalObjectLoader").GetComponent<DebugDownloadInfo>();
		downloadsState.enabled = !downloadsState.enabled;
	}

	//////////////////////////////////////////////////

	public void ToggleDebugEnablers()
	{
		DebugEnablerRunner debugEnabler = GameObject.Find("GlobalObjectLoader").GetComponent<DebugEnablerRunner>();
		debugEnabler.enabled = !debugEnabler.enabled;
	}

	//////////////////////////////////////////////////

	public void ThrowAnException()
	{
		throw new System.Exception("Throwing a test exception!");
	}

	//////////////////////////////////////////////////


	public void ToggleFPS()
	{
		// Flips only the object's own active flag; if a parent is inactive, the canvas stays
		// hidden even when activeSelf is true.
		m_fpsCanvas.SetActive(!m_fpsCanvas.activeSelf);
	}

	//////////////////////////////////////////////////

	public void ToggleQualityDisplay()
	{
		m_QualityCanvas.SetActive(!m_QualityCanvas.activeSelf);
	}

	public void ToggleMemory()
	{
		m_memoryCanvas.SetActive(!m_memoryCanvas.activeSelf);
	}
	public void ToggleTestingStatus()
	{
		m_TestingStatusCanvas.SetActive(!m_TestingStatusCanvas.activeSelf);
	}

	/// <summary>
	/// Returns -1 until the dev option writes another value through the handler.
	/// </summary>
	public static int GetOverrideLeaderboardBadgeLevel() { return ms_overrideLeaderboardBadgeLevel; }

	//////////////////////////////////////////////////

	public void ToggleUIDebug()
	{
		m_UIDebugCanvas.SetActive(!m_UIDebugCanvas.activeSelf);
	}

	//////////////////////////////////////////////////

	public void GarbageCollect()
	{
		// Forces an immediate full collection; objects that are still referenced are untouched.
		System.GC.Collect();
	}

	////////////////////////////////////

	public void TargetFrameRate(int target)
	{
		RenderPerformance.Instance.OverrideFrameRate = target;
	}

	public void QualityChange(int inputLevel)
	{
		// Re-finds QualityManager on every call and overwrites the cached field, so a manager from
		// a newly loaded scene is picked up.
		m_QualityManager = UnityEngine.Object.FindObjectOfType<QualityManager>();
		// The pref is stored one above the menu index: choosing index 0 saves QualityLevel 1,
		// while GetPPProfile below still receives 0.
		PlayerPrefs.SetInt("QualityLevel", inputLevel+1);
		// SetInt values are readable in memory straight away; Save writes them to disk so the
		// choice persists if the app quits.
		PlayerPrefs.Save();
		m_QualityManager.UpdateQualitySetting(true);
		m_QualityManager.UpdateClothSetting();
		PostProcessingProfile currentPP = PostProcessingProfiles.Instance.GetPPProfile(inputLevel);
		PostProcessingBehaviour[] mainCameraPPBehaviours = UnityEngine.Object.FindObjectsOfType<PostProcessingBehaviour>();
		// Every PostProcessingBehaviour in the loaded scenes gets the same profile, not only the
		// main camera's.
		foreach (PostProcessingBehaviour item in mainCameraPPBehaviours)
		{
			item.profile = currentPP;
		}
	}

	public void ClothQualityChange(int inputLevel)
	{
		// Both cloth prefs get the same level before the manager reapplies. This uses the cached
		// m_QualityManager, so an earlier quality call or the inspector must already have set it.
		PlayerPrefs.SetInt("ClothSimQuality", inputLevel);
		PlayerPrefs.SetInt("WorkingClothSimQuality", inputLevel);
		PlayerPrefs.Save();
		m_QualityManager.UpdateClothSetting();
	}
	public void UpgradeQuality()
	{
		// Lazy lookup: the inspector is found once and kept in the public field for later calls,
		// and the manager below is cached the same way.
		if(m_QualityInspector == null)
		{
			m_QualityInspector = UnityEngine.Object.FindObjectOfType<QualityInspector>();
		}
		// The inspector steps its level and records it in its history before the manager reapplies
		// quality and cloth. The manager is called with false here, where QualityChange passes
		// true.
		m_QualityInspector.IncreaseQuality();
		m_QualityInspector.CollectHistorySetting();
		if (m_QualityManager == null)
		{
			m_QualityManager = UnityEngine.Object.FindObjectOfType<QualityManager>();
		}
		m_QualityManager.UpdateQualitySetting(false);
		m_QualityManager.UpdateClothSetting();

		
	}
	public void DowngradeQuality()
	{
		if(m_QualityInspector == null)
		{
			m_QualityInspector = UnityEngine.Object.FindObjectOfType<QualityInspector>();
		}
		m_QualityInspector.DecreaseQuality();
		m_QualityInspector.CollectHistorySetting();
		if (m_QualityManager == null)
		{
			m_QualityManager = UnityEngine.Object.FindObjectOfType<QualityManager>();
		}
		m_QualityManager.UpdateQualitySetting(false);
		m_QualityManager.UpdateClothSetting();
	}
	public void TestingFPS()
	{
		if(m_QualityInspector == null)
		{
			m_QualityInspector = UnityEngine.Object.FindObjectOfType<QualityInspector>();
		}
		// Runs the inspector's FPS check, then reapplies whatever quality and cloth settings
		// result from it.
		m_QualityInspector.CheckingFPS();

		if (m_QualityManager == null)
		{
			m_QualityManager = UnityEngine.Object.FindObjectOfType<QualityManager>();
		}
		m_QualityManager.UpdateQualitySetting(false);
		m_QualityManager.UpdateClothSetting();
	}
	public void ResetTesting()
	{
		// Puts the two testing prefs back to 1 and 0, restarts the FPS measurement and empties the
		// inspector's quality history.
		PlayerPrefs.SetInt("TestingMode", 1);
		PlayerPrefs.SetInt("StableCount", 0);
		if(m_QualityInspector == null)
		{
			m_QualityInspector = UnityEngine.Object.FindObjectOfType<QualityInspector>();
		}
		m_QualityInspector.StartCalculateFPS();
		m_QualityInspector.m_qualityHistoryList.Clear();
	}

	public void clothAtHighest()
	{
		if(m_QualityInspector == null)
		{
			m_QualityInspector = UnityEngine.Object.FindObjectOfType<QualityInspector>();
		}
		m_QualityInspector.ClothAtHighest();
	}
	public void clothAtLowest()
	{
		if(m_QualityInspector == null)
		{
			m_QualityInspector = UnityEngine.Object.FindObjectOfType<QualityInspector>();
		}
		m_QualityInspector.ClothAtlowest();
	}

	public void UnloadUnusedAssets()
	{
		// Starts Unity's asynchronous unload of unreferenced assets; the returned operation is not
		// awaited here.
		Resources.UnloadUnusedAssets();
	}

	///// new tutorial test 
	public void callFtueStoreStateEnable()
	{
		// Every FtueScene in the loaded scenes goes back to sub-state 0 before the store
		// tutorial's super-state is set and the map scene is loaded. The enable path sets the
		// start state and ProDilemmaFTUE 0, and the disable path sets the last state and 1.
		FtueScene[] ftues = (FtueScene[])UnityEngine.Object.FindObjectsOfType(typeof (FtueScene));
		foreach (FtueScene ownFtue in ftues)
		{
			ownFtue.SetSubState(0);
		}
		// Needs an FtueStoreState and a SwitchManagedScene in the loaded scenes; FindObjectOfType
		// returns null for either one that is missing.
		UnityEngine.Object.FindObjectOfType<FtueStoreState>().setSuperStateToStart();
		PlayerPrefs.SetInt("ProDilemmaFTUE", 0);
		UnityEngine.Object.FindObjectOfType<SwitchManagedScene>().SwitchTo("MapScene");
	}
	public void callFtueStoreStateDisable()
	{ 
		FtueScene[] ftues = (FtueScene[])UnityEngine.Object.FindObjectsOfType(typeof (FtueScene));
		foreach (FtueScene ownFtue in ftues)
		{
			ownFtue.SetSubState(0);
		}
		UnityEngine.Object.FindObjectOfType<FtueStoreState>().setSuperStateToLast();
		PlayerPrefs.SetInt("ProDilemmaFTUE", 1);
		UnityEngine.Object.FindObjectOfType<SwitchManagedScene>().SwitchTo("MapScene");
	}

	public void ResetThreatFtue()
	{
		PlayerPrefs.SetInt("IsThreadMoveBombFtueShowed",0);
		PlayerPrefs.SetInt("IsThreadDeadDropperFtueShowed",0);
	}
	///// new tutorial test

	public void ResetToBlankPrefs()
	{
	}

	public void ResetToNewPlayer()
	{
	}

	private void ResetStuff()
	{
		// Deletes every PlayerPrefs key before reloading, unlike ForceReload, which keeps them.
		PlayerPrefs.DeleteAll();
		
		// Teardown runs in this order: audio reload event, cached objective lists, asset bundles,
		// scene packages, then the bootstrap scene load. SceneManager.LoadScene does not complete
		// during the call, so the language reset and loader destruction below still run first.
		AkSoundEngine.PostEvent("ReloadGame", WwiseAudioEvent.DefaultSoundObject);
		m_match3Objectives.ClearCachedObjectiveLists();

		BRIBERO.Singleton<BRIBERO.AssetBundles.BundleManager>.Instance.UnloadAllAssetBundles();
		BRIBERO.Singleton<ScenePackageManager>.Instance.Reset();
		SceneManager.LoadScene("BootstrapScene");
		I2.Loc.LocalizationManager.ResetLanguage();
		// Destroying the loader also removes the DebugDownloadInfo and DebugEnablerRunner
		// components that the toggles above look up on it.
		GameObject loader = GameObject.Find("GlobalObjectLoader");
		if (loader != null)
		{
			Destroy(loader);
		}
	}

	public void SendNotification()
	{
		// Each of the notification actions does nothing when no NotificationManager is loaded.
		NotificationManager nManager = UnityEngine.Object.FindObjectOfType<NotificationManager>();
		if(nManager != null)
		{
			nManager.SendTestNotification();
		}
	}

	public void CancelAllNotifications()
	{
		NotificationManager nManager = UnityEngine.Object.FindObjectOfType<NotificationManager>();
		if(nManager != null)
		{
			nManager.ClearAllNotificationEvent();
		}
	}

	public void GenerateNotifications()
	{
		NotificationManager nManager = UnityEngine.Object.FindObjectOfType<NotificationManager>();
		if(nManager != null)
		{
			nManager.GenerateNotifications();
		}
	}

	public void PlayVideoAdvert(string placement)
	{
		// A fresh context with an empty analytics dictionary, so the advert is requested with no
		// extra analytics fields.
		GalvodorAdvertManagerContext ctx = new GalvodorAdvertManagerContext();
		ctx.AnalyticsData = new Dictionary<string, object>();
		AdvertManager<GalvodorAdvertManagerContext>.Instance.ShowAdvert(placement, ctx);
	}

	public void ResetAdvertCount()
	{
		// Resets every global time-window counter; this is separate from ResetAdvertTimeout, which
		// clears timeouts inside the advert manager.
		foreach (AdvertTimeWindowCounterRecord item in AdvertLimitRecord.GlobalTimeWindowCounters)
		{
			item.ResetCount();
		}
	}

	public void ResetAdvertTimeout()
	{
		AdvertManager<GalvodorAdvertManagerContext>.Instance.ResetTimeouts();
	}

	public void TimeoutAdsFor(float sec)
	{
		AdvertManager<GalvodorAdvertManagerContext>.Instance.Timeout(sec);
	}


	public void AdvertDebugger()
	{
		// Opens the ad library's mediation debugger.
		Tapdaq.AdManager.LaunchMediationDebugger();
	}

	public void ToggleIgnoreEnergy()
	{
		ms_ignoreEnergy = !ms_ignoreEnergy;
	}

	public void ToggleFakeOutfit( string outfit ) {
	}

	public void ForceDance(string danceTypeString)
	{
		// Enum.IsDefined matches exact member names only, so a string that is not an exact name
		// leaves the option, the objectives and the button untouched.
		if (Enum.IsDefined(typeof(DanceScript.DanceType), danceTypeString))
		{
			DanceScript.DanceType danceType = (DanceScript.DanceType)Enum.Parse(typeof(DanceScript.DanceType), danceTypeString, true);
			
			// The option is switched on first, so the value read back on the next line is true.
			BRIBERO.Singleton<DevOptions>.Instance.SetBoolOption(DevOptions.DevBoolOption.ForceDance, true);
			m_match3Objectives.ForceDance(BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.ForceDance), danceType);
			
			// Relabels the first child under the parent of the last clicked list button, found
			// through a static reference, so this must be triggered from a list-button click.
			ScrollListButton scrollButton = ScrollListButton.m_listButtonClicked;
			GameObject getParentButton = scrollButton.transform.parent.GetChild(0).gameObject;
			ScrollListButton newParentButton = getParentButton.GetComponent<ScrollListButton>();
			newParentButton.m_text.text = "Forced: " + DanceScript.DanceToDanceName(danceType);
			
			// Regenerates both training objective lists through DevReroll once the forced dance is
			// set.
			DevReroll();
		}
	}

	public void ForceDanceToggle()
	{
		// Reuses the dance last forced on m_match3Objectives and applies the option's current on
		// or off state to it.
		DanceScript.DanceType danceType = m_match3Objectives.m_forcedDance;
		m_match3Objectives.ForceDance(BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.ForceDance), danceType);
		
		ScrollListButton scrollButton = ScrollListButton.m_listButtonClicked;
		if(BRIBERO.Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.ForceDance))
		{
			// The clicked button itself is relabelled here, unlike ForceDance, which relabels its
			// parent's first child.
			scrollButton.m_text.text = "Forced: " + DanceScript.DanceToDanceName(danceType);
		}
		else
		{
			scrollButton.m_text.text = "Force Dance";
		}
		
		DevReroll();
	}

	public void ToggleEnvironment()
	{
	}

	public void DevReroll()
	{
		// Generation is asynchronous: DevReroll1 starts only from this call's completion callback,
		// and DevReroll2 only from DevReroll1's, so the two generations never overlap.
		m_playerProfile.BeginGenerateAndSetObjectives(m_playerInventory, m_match3Objectives, 
			GameManager.CoreLoopTypeEnum.SingleMoveTraining, false,
			() => {
				DevReroll1();
			});
	}

	void DevReroll1()
	{
		m_playerProfile.BeginGenerateAndSetObjectives(m_playerInventory, m_match3Objectives, 
			GameManager.CoreLoopTypeEnum.FullDanceTraining, false,
			() => {
				DevReroll2();
			});
	}

	void DevReroll2()
	{
		// Indexes m_objectiveLists by both training loop types, so both keys must be present;
		// indexing a missing key throws KeyNotFoundException.
		Match3Objectives.RerollDance(m_match3Objectives);
		m_match3Objectives.LogObjectiveList(m_match3Objectives.m_objectiveLists[GameManager.CoreLoopTypeEnum.SingleMoveTraining]);
		m_match3Objectives.LogObjectiveList(m_match3Objectives.m_objectiveLists[GameManager.CoreLoopTypeEnum.FullDanceTraining]);
	}

	public void UnlockAllStepTileObjectives()
	{
		// Raised for subscribers; this class does not unlock the objectives itself.
		GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.UnlockAllStepTileObjectives);
	}


	/// <summary>
	/// Sets every move of each listed dance to amountWanted copies and empties the moves of every
	/// other debug dance. Changes are applied in two waits, zeroing first and unlocking second.
	/// </summary>
	IEnumerator AllDanceMovesTo(int amountWanted, DanceScript.DanceType[] dances, bool charlestonLow = false)
	{
		List<PlayerInventory.InventoryItemData> itemsToRemove = new List<PlayerInventory.InventoryItemData>();
		List<PlayerInventory.InventoryItemData> itemsToAdd = new List<PlayerInventory.InventoryItemData>();
		foreach (DanceScript.DanceType danceType in DanceScript.m_dancesForDebug)
		{
			List<DanceScript.MoveType> moveIDs = DanceScript.GetMovesPoolForDance(danceType);
			if (Array.IndexOf(dances, danceType) > -1)
			{
				foreach (DanceScript.MoveType move in moveIDs)
				{
					int amountWantedOfThisMove = amountWanted;
					// With charlestonLow, the two Charleston step moves get 4 and the other
					// Charleston moves get 0, while every other listed dance gets amountWanted.
					if (charlestonLow && danceType == DanceScript.DanceType.Charleston)
					{
						if (move == DanceScript.MoveType.CharlestonStep1 || move == DanceScript.MoveType.CharlestonStep2)
						{
							amountWantedOfThisMove = 4;
						}
						else
						{
							amountWantedOfThisMove = 0;
						}
					}
	
					string veryUniqueDanceMoveID = DanceScript.GenerateUniqueID(move);
	
					int myNumberOfMe = m_playerInventory.GetQuantityOf(veryUniqueDanceMoveID);
					// An overshoot cannot be lowered directly, so the item is zeroed and
					// myNumberOfMe reset to 0, which makes the next check add the full amount.
					// Holding 10 with 4 wanted gives a zero entry plus an add of 4; holding 2
					// gives only an add of 2.
					if (myNumberOfMe > amountWantedOfThisMove)
					{
						PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(veryUniqueDanceMoveID, 0);
						itemsToRemove.Add(inventoryData);
						myNumberOfMe = 0;
					}
	
					if (myNumberOfMe < amountWantedOfThisMove)
					{
						PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(veryUniqueDanceMoveID, amountWantedOfThisMove - myNumberOfMe);
						itemsToAdd.Add(inventoryData);
					}
				}
			}
			else
			{
				// Dances missing from the list lose every move they hold.
				foreach (DanceScript.MoveType move in moveIDs)
				{
					string veryUniqueDanceMoveID = DanceScript.GenerateUniqueID(move);
	
					int myNumberOfMe = m_playerInventory.GetQuantityOf(veryUniqueDanceMoveID);
					if (myNumberOfMe > 0)
					{
						PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(veryUniqueDanceMoveID, 0);
						itemsToRemove.Add(inventoryData);
					}
				}
			}
		}

		if (itemsToRemove.Count > 0)
		{
			// Waiting here keeps the zeroing ahead of the unlock, so a move that is both zeroed
			// and re-added ends at the wanted count.
			yield return StartCoroutine(m_playerInventory.ZeroItems(itemsToRemove));
		}

		if (itemsToAdd.Count > 0)
		{
			yield return StartCoroutine(m_playerInventory.UnlockItems(itemsToAdd));
		}
	}

	/// <summary>
	/// Uses the same zero-then-add scheme as AllDanceMovesTo, but each move's target comes from its
	/// position in the pool, so move n of every dance gets amountsWanted[n].
	/// </summary>
	IEnumerator DanceMovesTo(int[] amountsWanted)
	{
		List<PlayerInventory.InventoryItemData> itemsToRemove = new List<PlayerInventory.InventoryItemData>();
		List<PlayerInventory.InventoryItemData> itemsToAdd = new List<PlayerInventory.InventoryItemData>();
		foreach (DanceScript.DanceType danceType in DanceScript.m_dancesForDebug)
		{
			List<DanceScript.MoveType> moveIDs = DanceScript.GetMovesPoolForDance(danceType);
			// moveIndex restarts at 0 for each dance, so the array needs an entry for every
			// position in the longest pool; the only caller passes five.
			int moveIndex = 0;
			foreach (DanceScript.MoveType move in moveIDs)
			{
				int amountWantedOfThisMove = amountsWanted[moveIndex];
				string veryUniqueDanceMoveID = DanceScript.GenerateUniqueID(move);

				int myNumberOfMe = m_playerInventory.GetQuantityOf(veryUniqueDanceMoveID);
				if (myNumberOfMe > amountWantedOfThisMove)
				{
					PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(veryUniqueDanceMoveID, 0);
					itemsToRemove.Add(inventoryData);
					myNumberOfMe = 0;
				}

				if (myNumberOfMe < amountWantedOfThisMove)
				{
					PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(veryUniqueDanceMoveID, amountWantedOfThisMove - myNumberOfMe);
					itemsToAdd.Add(inventoryData);
				}

				moveIndex++;
			}
		}

		if (itemsToRemove.Count > 0)
		{
			yield return StartCoroutine(m_playerInventory.ZeroItems(itemsToRemove));
		}

		if (itemsToAdd.Count > 0)
		{
			yield return StartCoroutine(m_playerInventory.UnlockItems(itemsToAdd));
		}
	}

	public void AllDanceMoves()
	{
		// Each preset below passes one fixed per-move count for all debug dances to
		// AllDanceMovesTo.
		StartCoroutine(AllDanceMovesTo(1, DanceScript.m_dancesForDebug));
	}

	public void AllDanceMovesToSix()
	{
		StartCoroutine(AllDanceMovesTo(86, DanceScript.m_dancesForDebug));
	}
	public void AllDanceMovesToNearNine()
	{
		StartCoroutine(AllDanceMovesTo(685, DanceScript.m_dancesForDebug));
	}
	public void AllDanceMovesMidNine()
	{
		StartCoroutine(AllDanceMovesTo(936, DanceScript.m_dancesForDebug));
	}
	public void AllDanceMovesToNearTen()
	{
		StartCoroutine(AllDanceMovesTo(1185, DanceScript.m_dancesForDebug));
	}
	public void AllDanceMovesToCap()
	{
		StartCoroutine(AllDanceMovesTo(2185, DanceScript.m_dancesForDebug));
	}

	public void UnbalancedCharleston()
	{
		// The same count as the cap preset, but with the Charleston split from charlestonLow.
		StartCoroutine(AllDanceMovesTo(2185, DanceScript.m_dancesForDebug, true));
	}
	
	void LimitedDanceTypes(DanceScript.DanceType[] dances)
	{
		// Uses the current count of the item "MOVECARDQS1" as the target for every move of the
		// chosen dances, raised to 1 when it is 0 so an empty count does not zero them all.
		int movesAtFive = m_playerInventory.GetQuantityOf("MOVECARDQS1");
		if (movesAtFive == 0)
		{
			movesAtFive = 1;
		}
		StartCoroutine(AllDanceMovesTo(movesAtFive, dances));
	}
	
	public void LimitDancesTo(string danceNames)
	{
		// Splits on commas without trimming, so a space after a comma stays at the start of the
		// next name passed to the converter.
		string[] danceNamesSplit = danceNames.Split(',');
		DanceScript.DanceType[] dances = new DanceScript.DanceType[danceNamesSplit.Length];
		for (int danceIndex = 0; danceIndex < danceNamesSplit.Length; danceIndex++)
		{
			dances[danceIndex] = DanceScript.DanceNameAbbreviationToDanceType(danceNamesSplit[danceIndex]);
		}

		LimitedDanceTypes(dances);
	}
		
	public void AllDanceMovesToNearReward(int reward)
	{
		// An index outside the challenge table is ignored.
		if (reward < 0 || reward >= DanceScript.DanceLevelChallenges.Length)
		{
			return;
		}

		int danceLevel = DanceScript.DanceLevelChallenges[reward].danceLevel;

		// Spreads the challenge's dance level over five moves: each starts at level/5, the first
		// `extras` moves get one more, and the first four get one more again. For level 12, base
		// is 2 and extras is 2, giving move levels 4, 4, 3, 3, 2.
		int baseDanceLevel = danceLevel / 5;
		int extras = danceLevel - (baseDanceLevel * 5);

		int[] moveAmounts = new int[5];
		for (int move = 0; move < 5; move++)
		{
			int danceLevelOfMove = baseDanceLevel;
			if (move < extras)
			{
				danceLevelOfMove++;
			}
			if (move < 4)
			{
				danceLevelOfMove++;
			}

			int fansForDanceLevel = FanLevelManager.Instance.GetQuantityForDanceLevel(danceLevelOfMove);
			// One below the quantity that the fan-level table gives for that move's level.
			moveAmounts[move] = fansForDanceLevel - 1;
		}

		StartCoroutine(DanceMovesTo(moveAmounts));
	}

	public void OnVergeOfDanceLevel(int danceLevel)
	{
		// Sums the table's quantities for levels 0 to danceLevel-1 and gives each move a fifth of
		// the total, rounded down; a danceLevel of 0 or less sums nothing and zeroes every move.
		int totalFans = 0;
		for (int level = 0; level < danceLevel; level++)
		{
			totalFans += FanLevelManager.Instance.GetQuantityForDanceLevel(level);
		}

		StartCoroutine(AllDanceMovesTo(totalFans / 5, DanceScript.m_dancesForDebug));
	}

	public void SetDanceMoveLevel(string stepThresholdString)
	{
		// Utilities.ParseEnum turns the menu string into a threshold. The coroutine then sets
		// every move to the fan-level quantity for its card level in the table below and rerolls
		// objectives.
		DanceDifficulty.StepThreshold stepThreshold = Utilities.ParseEnum<DanceDifficulty.StepThreshold>(stepThresholdString);
		StartCoroutine(SetDanceMoveLevelCoroutine(stepThreshold));
	}

	/// <summary>
	/// Card level for each move slot per threshold, indexed by DanceMoveToDanceMoveIndex, so that
	/// index must be 0 to 4. For C2, slots 0 and 1 are at level 3, slot 2 is at level 2 and the
	/// rest are at 0. A threshold missing from the table throws KeyNotFoundException on lookup.
	/// </summary>
	Dictionary<DanceDifficulty.StepThreshold, int[]> m_thresholdCardLevels = new Dictionary<DanceDifficulty.StepThreshold, int[]>() {
		{ DanceDifficulty.StepThreshold.Ftue1, new int[] { 1, 0, 0, 0, 0 } },
		{ DanceDifficulty.StepThreshold.Ftue2, new int[] { 2, 1, 0, 0, 0 } },
		{ DanceDifficulty.StepThreshold.A1, new int[] { 1, 0, 0, 0, 0 } },
		{ DanceDifficulty.StepThreshold.B1, new int[] { 2, 1, 0, 0, 0 } },
		{ DanceDifficulty.StepThreshold.B2, new int[] { 2, 2, 0, 0, 0 } },
		{ DanceDifficulty.StepThreshold.C1, new int[] { 3, 3, 1, 0, 0 } },
		{ DanceDifficulty.StepThreshold.C2, new int[] { 3, 3, 2, 0, 0 } },
		{ DanceDifficulty.StepThreshold.C3, new int[] { 3, 3, 3, 0, 0 } },
		{ DanceDifficulty.StepThreshold.D1, new int[] { 4, 4, 4, 1, 0 } },
		{ DanceDifficulty.StepThreshold.D2, new int[] { 4, 4, 4, 2, 0 } },
		{ DanceDifficulty.StepThreshold.D3, new int[] { 4, 4, 4, 3, 0 } },
		{ DanceDifficulty.StepThreshold.D4, new int[] { 4, 4, 4, 4, 0 } },
		{ DanceDifficulty.StepThreshold.E1, new int[] { 5, 5, 5, 5, 1 } },
		{ DanceDifficulty.StepThreshold.E2, new int[] { 5, 5, 5, 5, 2 } },
		{ DanceDifficulty.StepThreshold.E3, new int[] { 5, 5, 5, 5, 3 } },
		{ DanceDifficulty.StepThreshold.E4, new int[] { 5, 5, 5, 5, 4 } },
		{ DanceDifficulty.StepThreshold.E5, new int[] { 5, 5, 5, 5, 5 } },
		{ DanceDifficulty.StepThreshold.E6, new int[] { 6, 6, 6, 6, 6 } },
		{ DanceDifficulty.StepThreshold.E7, new int[] { 7, 7, 7, 7, 7 } },
		{ DanceDifficulty.StepThreshold.E8, new int[] { 8, 8, 8, 8, 8 } },
		{ DanceDifficulty.StepThreshold.E9, new int[] { 9, 9, 9, 9, 9 } },
		{ DanceDifficulty.StepThreshold.E10, new int[] { 10, 10, 10, 10, 10 } }
	};
	
	IEnumerator SetDanceMoveLevelCoroutine(DanceDifficulty.StepThreshold threshold)
	{
		List<PlayerInventory.InventoryItemData> itemsToRemove = new List<PlayerInventory.InventoryItemData>();
		List<PlayerInventory.InventoryItemData> itemsToAdd = new List<PlayerInventory.InventoryItemData>();
		foreach (DanceScript.DanceType danceType in DanceScript.m_dancesForDebug)
		{
			List<DanceScript.MoveType> moveIDs = DanceScript.GetMovesPoolForDance(danceType);
			foreach (DanceScript.MoveType move in moveIDs)
			{
				int cardIndex = DanceScript.DanceMoveToDanceMoveIndex(move);
				int cardLevel = m_thresholdCardLevels[threshold][cardIndex];

				int fansForDanceLevel = FanLevelManager.Instance.GetQuantityForDanceLevel(cardLevel);

				string veryUniqueDanceMoveID = DanceScript.GenerateUniqueID(move);

				int myNumberOfMe = m_playerInventory.GetQuantityOf(veryUniqueDanceMoveID);
				// Same overshoot rule as the other helpers: zero the item, then add the full
				// quantity.
				if (myNumberOfMe > fansForDanceLevel)
				{
					PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(veryUniqueDanceMoveID, 0);
					itemsToRemove.Add(inventoryData);
					myNumberOfMe = 0;
				}

				if (myNumberOfMe < fansForDanceLevel)
				{
					PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(veryUniqueDanceMoveID, fansForDanceLevel - myNumberOfMe);
					itemsToAdd.Add(inventoryData);
				}
			}
		}

		if (itemsToRemove.Count > 0)
		{
			yield return StartCoroutine(m_playerInventory.ZeroItems(itemsToRemove));
		}

		if (itemsToAdd.Count > 0)
		{
			yield return StartCoroutine(m_playerInventory.UnlockItems(itemsToAdd));
		}
		
		// Runs only after both inventory waits, so objectives regenerate from the final counts.
		DevReroll();
	}

	//////////////////////////////////////////////////

	public void JustInitialDanceMoves()
	{
		List<PlayerInventory.InventoryItemData> itemsToRemove = new List<PlayerInventory.InventoryItemData>();
		foreach (DanceScript.DanceType danceType in DanceScript.m_dancesForDebug)
		{
			List<DanceScript.MoveType> moveIDs = DanceScript.GetMovesPoolForDance(danceType);
			foreach (DanceScript.MoveType move in moveIDs)
			{
				// Every move except these three is zeroed when any copy is held; afterwards each
				// of the three gets one copy if none is held.
				if (move != DanceScript.MoveType.QuickstepHopScotch &&
					move != DanceScript.MoveType.QuickstepSpin &&
					move != DanceScript.MoveType.JiveStep1)
				{
					string veryUniqueDanceMoveID = DanceScript.GenerateUniqueID(move);
					bool haveOne = m_playerInventory.HasAnyOf(veryUniqueDanceMoveID);
					if(haveOne)
					{
						PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(veryUniqueDanceMoveID, 1);
						itemsToRemove.Add(inventoryData);
					}
				}
			}
		}

		if (itemsToRemove.Count > 0)
		{
			// Started without waiting, and the unlock below starts right after, so removal and
			// unlock run as separate coroutines.
			StartCoroutine(m_playerInventory.ZeroItems(itemsToRemove));
		}

		{
			DanceScript.MoveType[] moves = new DanceScript.MoveType[]{ 
				DanceScript.MoveType.QuickstepHopScotch, 
				DanceScript.MoveType.QuickstepSpin, 
				DanceScript.MoveType.JiveStep1 
			};

			List<PlayerInventory.InventoryItemData> itemsToAdd = new List<PlayerInventory.InventoryItemData>();
			foreach (DanceScript.MoveType move in moves)
			{
				string veryUniqueDanceMoveID = DanceScript.GenerateUniqueID(move);
				bool haveOne = m_playerInventory.HasAnyOf(veryUniqueDanceMoveID);
				if (!haveOne)
				{
					PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(veryUniqueDanceMoveID, 1);
					itemsToAdd.Add(inventoryData);
				}
			}
		
			if (itemsToAdd.Count > 0)
			{
				StartCoroutine(m_playerInventory.UnlockItems(itemsToAdd));
			}
		}
	}
		
	//////////////////////////////////////////////////

	public void EnsureBasicDressSet()
	{
		// Each of these five dresses gets one copy if absent; dresses already held keep their
		// counts.
		string[] dresses = {
			"CLOTHES1",
			"CLOTHES4",
			"CLOTHES25",
			"CLOTHES39",
			"CLOTHES52",
		};
		List<PlayerInventory.InventoryItemData> itemsToAdd = new List<PlayerInventory.InventoryItemData>();
		foreach (string dress in dresses)
		{
			bool have = m_playerInventory.HasAnyOf(dress);
			if (!have)
			{
				PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(dress, 1);
				itemsToAdd.Add(inventoryData);
			}
		}
		
		if (itemsToAdd.Count > 0)
		{
			StartCoroutine(m_playerInventory.UnlockItems(itemsToAdd));
		}
	}
	
	public void EnsureGoodDressSet()
	{
		CharacterCustomisationLink femaleCustomisation = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
		List<PlayerInventory.InventoryItemData> itemsToAdd = new List<PlayerInventory.InventoryItemData>();
		List<PlayerInventory.InventoryItemData> itemsToRemove = new List<PlayerInventory.InventoryItemData>();
		ClothingDataOp clothes = femaleCustomisation.Data.m_clothes;
		foreach (ClothingDataOp.Item clothing in clothes.m_items)
		{
			int myNumberOfMe = m_playerInventory.GetQuantityOf(clothing.m_id);
			int desiredNumberOfMe = 0;
			// Parses the characters after the seventh as the dress number, so an id like
			// "CLOTHES25" gives 25; an id whose tail is not digits makes int.Parse throw
			// FormatException.
			int dressNumber = int.Parse(clothing.m_id.Substring(7));
			if (dressNumber == 9)
			{
				desiredNumberOfMe = 1;	// fame 0 level 0
			}
			else
			{
				int commonDesired = 100;	// fame one short of level 13  (1100/11)
				int rareDesired = 26;
				// The legendary target reuses ms_overrideLeaderboardBadgeLevelMax, which is 10.
				int legendaryDesired = ms_overrideLeaderboardBadgeLevelMax;
				// Dresses numbered 98 to 115 get lower targets than the rest: 8 for common, 5 for
				// rare, 2 for legendary or any other rarity.
				if (dressNumber >= 98 && dressNumber <= 115)
				{
					commonDesired = 8;
					rareDesired = 5;
					legendaryDesired = 2;
				}
				switch (clothing.m_data.m_rarity)
				{
					case ItemRarity.Common:
						desiredNumberOfMe = commonDesired;	
						break;
					case ItemRarity.Rare:
						desiredNumberOfMe = rareDesired;	
						break;
					case ItemRarity.Legendary:
					// Any rarity not listed shares the Legendary case and takes its target.
					default:
						desiredNumberOfMe = legendaryDesired;	
						break;
				}
			}

			// Same overshoot rule as the dance helpers: zero the dress, then add the full target.
			if (myNumberOfMe > desiredNumberOfMe)
			{
				PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(clothing.m_id, 1);
				itemsToRemove.Add(inventoryData);
				myNumberOfMe = 0;
			}

			if (myNumberOfMe < desiredNumberOfMe)
			{
				PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(clothing.m_id, desiredNumberOfMe - myNumberOfMe);
				itemsToAdd.Add(inventoryData);
			}
		}
		
		// RemoveAndAddItems runs the zeroing and the unlocking in order.
		StartCoroutine(RemoveAndAddItems(itemsToRemove, itemsToAdd));
	}

	public void AllDressesToLevel(int level)
	{
		
		CharacterCustomisationLink femaleCustomisation = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
		List<PlayerInventory.InventoryItemData> itemsToAdd = new List<PlayerInventory.InventoryItemData>();
		List<PlayerInventory.InventoryItemData> itemsToRemove = new List<PlayerInventory.InventoryItemData>();
		ClothingDataOp clothes = femaleCustomisation.Data.m_clothes;
		foreach (ClothingDataOp.Item clothing in clothes.m_items)
		{
			int myNumberOfMe = m_playerInventory.GetQuantityOf(clothing.m_id);
			int desiredNumberOfMe = 0;
			int dressNumber = int.Parse(clothing.m_id.Substring(7));
			if (dressNumber == 9)
			{
				desiredNumberOfMe = 1;	// fame 0 level 0
			}
			else
			{
				// One below the quantity that DressLevelManager gives for the level and this
				// dress's rarity; dress 9 stays at 1 whatever the level.
				desiredNumberOfMe = DressLevelManager.Instance.GetQuantityForLevel(level, clothing.m_data.m_rarity)-1;	
			}

			if (myNumberOfMe > desiredNumberOfMe)
			{
				PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(clothing.m_id, 1);
				itemsToRemove.Add(inventoryData);
				myNumberOfMe = 0;
			}

			if (myNumberOfMe < desiredNumberOfMe)
			{
				PlayerInventory.InventoryItemData inventoryData = new PlayerInventory.InventoryItemData(clothing.m_id, desiredNumberOfMe - myNumberOfMe);
				itemsToAdd.Add(inventoryData);
			}
		}
		
		StartCoroutine(RemoveAndAddItems(itemsToRemove, itemsToAdd));
	}



	//////////////////////////////////////////////////

	public IEnumerator RemoveAndAddItems(List<PlayerInventory.InventoryItemData> removeItems, List<PlayerInventory.InventoryItemData> addItems)
	{
		// A null or empty list is skipped; the zero step is awaited before the unlock step starts.
		if (removeItems != null && removeItems.Count > 0)
		{
			yield return StartCoroutine(m_playerInventory.ZeroItems(removeItems));
		}

		if (addItems != null && addItems.Count > 0)
		{
			yield return StartCoroutine(m_playerInventory.UnlockItems(addItems));
		}
	}


	public void LevelUpCurrentDress()
	{
		string dressId;
		
		CharacterData playerCustomisationData = m_playerProfile.FemaleCharacter;
		dressId = playerCustomisationData.clothingId;
		
		ItemRarity itemRarity = ItemRarity.Common;
		CharacterCustomisationLink customisation = CharacterCustomisationGlobal.Instance.FemaleCharacterCustomisation;
		ClothingDataOp m_clothes = customisation.Data.m_clothes;
		ClothingRecipe outfit = null;
		
		// When the current dress is not in the clothing data, rarity stays Common for the level
		// lookup.
		bool found = m_clothes.TryGetItem(dressId, out outfit);
		
		if(found)
			itemRarity = outfit.m_rarity;
		
		DressLevelManager.DressLevel level = DressLevelManager.Instance.GetLevel(m_playerInventory, dressId, itemRarity);
		// Adds the copies left in the current level: at substat 3 of 8, it unlocks 5 more.
		int itemsToAdd = level.m_substatsInLevel - level.m_substat;
		
		List<PlayerInventory.InventoryItemData> itemsToBeAdded = new List<PlayerInventory.InventoryItemData>();
		
		PlayerInventory.InventoryItemData itemData = new PlayerInventory.InventoryItemData(dressId, itemsToAdd);
		itemsToBeAdded.Add(itemData);
		
		StartCoroutine(m_playerInventory.UnlockItems(itemsToBeAdded));
	}

	//////////////////////////////////////////////////

	public void DumpInventoryToLog()
	{
		string debug = "  ";
		int onLineCount = 0;
		// Collects only keys whose quantity is 0, separated by ", ", and starts a new indented
		// line after every eighth key, since (count & 7) is 0 at 8, 16 and 24.
		foreach (KeyValuePair<string, PlayerInventory.InventoryItemInfo> kvp in m_playerInventory.Items)
		{
			if (kvp.Value.quantity == 0)
			{
				debug += kvp.Key + ", ";
				onLineCount++;
				if ((onLineCount & 7) == 0)
				{
					debug += "\n  ";
				}
			}
		}

		if (onLineCount > 0)
		{
		}
	}

	//////////////////////////////////////////////////

	public void ConsumeStars()
	{
		m_playerProfile.ClearStars();
	}

	//////////////////////////////////////////////////

	public void AddStar()
	{
		// Runs AddStars as a coroutine on this component, adding a single star.
		StartCoroutine(m_playerProfile.AddStars(1));
	}

	//////////////////////////////////////////////////
	// Methods to reset the weekly popup to allow us to test the other new user flow basically.
	public void ResetWeeklyLoginPopup()
	{
		PlayerPrefs.SetInt("PopupVersion", -1);
	}

	public void ResetLastLoginDay()
	{
		PlayerPrefs.SetInt("LastLogin", 0);
	}

	//////////////////////////////////////////////////

	public void DevSpeedEventHandler(object sender, DevOptions.DevEventPayload<float> eventArgs)
	{
		// On a write, stores the value, turning anything within 0.1 of zero into exactly 0; on a
		// read, reports the stored value back through the payload.
		if (eventArgs.m_write)
		{
			const float deadZone = 0.1f;	// Makes the -0.1 to 0.1 super easy to set a zero value
			if (Mathf.Abs(eventArgs.m_value) < deadZone)
			{
				m_speedTweakValue = 0.0f;
			}
			else
			{
				m_speedTweakValue = eventArgs.m_value;
			}
		}
		else
		{
			eventArgs.m_value = m_speedTweakValue;
		}

		// The time scale is reapplied on reads and writes alike: a stored v gives 2^v, so -2
		// yields 0.25, 0 yields 1 and 3 yields 8. The negative branch computes the same 2^v as
		// 1/2^-v.
		float speedValue;
		if (m_speedTweakValue < 0.0f)
		{
			speedValue = 1.0f/ Mathf.Pow(2.0f, -m_speedTweakValue);
		}
		else
		{
			speedValue = Mathf.Pow(2.0f, m_speedTweakValue);
		}
		UnityEngine.Time.timeScale = speedValue;
	}

	//////////////////////////////////////////////////

	public void OverrideLeaderboardBadgeLevelHandler(object sender, DevOptions.DevEventPayload<int> eventArgs)
	{
		// Same read/write contract as the speed handler; the value is stored as given, with no
		// clamp applied here.
		if (eventArgs.m_write)
		{
			ms_overrideLeaderboardBadgeLevel = eventArgs.m_value;
		}
		else
		{
			eventArgs.m_value = ms_overrideLeaderboardBadgeLevel;
		}
	}



	//////////////////////////////////////////////////

	// Sets appsflyer PlayerPrefs data as if it were organic or non-organic

	public void SetAppsFlyerData(bool organic)
	{
		// Writes a fixed JSON attribution payload under the APPSFLYER_ATTRIBUTION key, replacing
		// any earlier value; the two payloads differ in af_status among other fields.
		if (organic)
		{
			string organicData = "{\"af_message\":\"organic install\",\"af_status\":\"Organic\"}";
			PlayerPrefs.SetString("APPSFLYER_ATTRIBUTION", organicData);
		}
		else
		{
			// Non-organic example of what we could get
			string nonOrganicData = "{\"adset\":\"SCD GL - UK iOS F – SCD\",\"adgroup\":\"SCD Video\",\"campaign_id\":\"6063733872243\",\"af_status\":\"Non-organic\",\"agency\":null,\"af_sub3\":null,\"af_siteid\":null,\"adset_id\":\"6063733953443\",\"is_fb\":true,\"click_time\":\"2017-02-07 10:12:41\",\"iscache\":false,\"ad_id\":\"6063749583643\",\"af_sub1\":null,\"campaign\":\"SCD GL - UK iOS F\",\"is_paid\":true,\"af_sub4\":null,\"adgroup_id\":\"6063733953243\",\"is_mobile_data_terms_signed\":true,\"af_sub5\":null,\"media_source\":\"Facebook Ads\",\"install_time\":\"2017-02-07 10:17:36.313\",\"af_sub2\":null}";
			PlayerPrefs.SetString("APPSFLYER_ATTRIBUTION", nonOrganicData);
		}
	}

	//////////////////////////////////////////////////
	
	public void ForceReload()
	{
		// Same teardown and bootstrap reload as ResetStuff, but PlayerPrefs are kept.
		AkSoundEngine.PostEvent("ReloadGame", WwiseAudioEvent.DefaultSoundObject);
		m_match3Objectives.ClearCachedObjectiveLists();
	
		BRIBERO.Singleton<BRIBERO.AssetBundles.BundleManager>.Instance.UnloadAllAssetBundles();
		BRIBERO.Singleton<ScenePackageManager>.Instance.Reset();
		SceneManager.LoadScene("BootstrapScene");
		I2.Loc.LocalizationManager.ResetLanguage();
		GameObject loader = GameObject.Find("GlobalObjectLoader");
		if (loader != null)
		{
			Destroy(loader);
		}
	}

	//////////////////////////////////////////////////
	
	public void ToggleCombinedCharacters()
	{
		// A static flag, so the change reaches every CharacterCustomisation at once.
		CharacterCustomisation.m_enableCombiedCharacter = !CharacterCustomisation.m_enableCombiedCharacter;
	}
	
	//////////////////////////////////////////////////

	public void SetLightingLevel(LightingRig.LightingLevel newMax)
	{
		// The override is set before ResetCurrent is called, so the reset runs with the new
		// maximum.
		LightingRig.OverrideLightingLevel = newMax;
		LightingRig.ResetCurrent();
	}

	public void SetLightingLevel(int newMax)
	{
		// Any int is cast, including values that match no named LightingLevel member.
		SetLightingLevel((LightingRig.LightingLevel)newMax);
	}
	
	//////////////////////////////////////////////////

	public void ForceDilemma()
	{
	}

	//////////////////////////////////////////////////

	public void DailyChallengesDontTakeRewards()
	{
	}

	//////////////////////////////////////////////////

	public void DailyChallengesSpoofNoneCompleted()
	{
	}

	//////////////////////////////////////////////////

	public void DailyChallengesSpoofAllCompleted()
	{
	}

	//////////////////////////////////////////////////

	public void DailyChallengesSpoofRewardsTaken()
	{
	}

	//////////////////////////////////////////////////

	public void DailyChallengesSetEndInFiveMinutes()
	{
	}

	//////////////////////////////////////////////////
	
	public void DailyChallengesResetEndUtc()
	{
	}

	//////////////////////////////////////////////////
		
	public void DailyChallengesAutoDump()
	{
	}

	//////////////////////////////////////////////////

	public void AntiAliasPresentation()
	{
	}

	//////////////////////////////////////////////////

	public void ClearInventoryNotifications()
	{
	}

	//////////////////////////////////////////////////

	public void SetProDancer(string partnerID)
	{
	}

	IEnumerator SwapProWhenKVReturns(string partnerID)
	{
		yield return null;
	}

	//////////////////////////////////////////////////

	public void UnlockProDancer(string partnerID)
	{
		// Unlocks one copy of the pro's inventory item only when none is held. The coroutine runs
		// on the OffNodeCoroutine singleton, so it does not stop with this component's GameObject.
		ProDancers.ProDancer thePro = ProDancers.Instance.GetProDancer(partnerID);
		if (!m_playerInventory.HasAnyOf(thePro.m_inventoryId))
		{
			List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>();
			PlayerInventory.InventoryItemData itemData = new PlayerInventory.InventoryItemData(thePro.m_inventoryId, 1);
			items.Add(itemData);
			BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerInventory.UnlockItems(items));
		}
	}

	public void LockProDancers()
	{
		List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>();
		List<ProDancers.ProDancer> pros = ProDancers.Instance.GetUnlockedProDancers();
		foreach (ProDancers.ProDancer pro in pros)
		{
			// Every unlocked pro except these two ids is zeroed in one batch.
			if (pro.m_id != "ALONZO" && pro.m_id != "ALIANA")
			{
				PlayerInventory.InventoryItemData itemData = new PlayerInventory.InventoryItemData(pro.m_inventoryId, 1);
				items.Add(itemData);
			}
		}
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerInventory.ZeroItems(items));
	}

	public void SexChange()
	{
		string newDancerId = "ALONZO";
		// Switches the partner to the default pro of the other sex: a male current partner gives
		// the female id, and any other gives the male id. The name variable and the abilities are
		// then updated for the new pro.
		bool male = ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer);
		if (male)
		{
			newDancerId = "ALIANA";
		}
		ProDancers.ProDancer newDancer = ProDancers.Instance.GetProDancer(newDancerId);
		
		m_playerProfile.PartnerCharacterID = newDancer.m_id;
		I2Tags.SetGlobalVariable("PRO_DANCER_NAME", newDancer.m_name);

		ProDancers.Instance.UpdateCurrentProDancerAbilities(m_playerProfile, m_galvodorApiGeneral, m_playerInventory, newDancer, false);
	}

	public void FreeProSwap()
	{
		m_playerProfile.ProDancerSwapIsFree = true;
	}

	//////////////////////////////////////////////////

	public void ProDancerAlmostLevelUpChemistry()
	{
		int amountNeeded = ProDancers.Instance.ChemistryUpgradeAmount();
		// Adds two less than the upgrade amount; when that amount is 2 or less, the coroutine
		// stops without changing anything.
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(ProDancerAddChemistryCoroutine(amountNeeded - 2));
	}

	public void ProDancerLevelUpChemistry()
	{
		int amountNeeded = ProDancers.Instance.ChemistryUpgradeAmount();
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(ProDancerAddChemistryCoroutine(amountNeeded));
	}

	public IEnumerator ProDancerAddChemistryCoroutine(int amount)
	{
		if (amount <= 0)
		{
			yield break;
		}

		ProDancers.ProDancer dancer = m_playerProfile.PartnerProDancer;
		List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>();
		PlayerInventory.InventoryItemData itemData = new PlayerInventory.InventoryItemData(dancer.m_inventoryId, amount);
		items.Add(itemData);
		// Yielding the unlock enumerator makes Unity run it as a nested coroutine, so abilities
		// are updated only after the chemistry items are added.
		yield return m_playerInventory.UnlockItems(items);

		ProDancers.Instance.UpdateCurrentProDancerAbilities(m_playerProfile, m_galvodorApiGeneral, m_playerInventory, dancer, false);
	}

	//////////////////////////////////////////////////

	public void UnloadPreloadScenes(bool setUnrequired)
	{
		ScenePackageManager.Instance.UnloadPreloadScenes(setUnrequired);
	}

	//////////////////////////////////////////////////

	public void ForceGachaAvailable(string type)
	{
	}

	//////////////////////////////////////////////////

	public void GDPRForgetTOSAcceptance()
	{
		m_playerProfile.TOSAcceptedVersion = -1;
	}

	public void GDPRDeleteRequest(bool immediate)
	{
	}

	public void GDPRCancelDelete()
	{
	}

	public void GDPRGetDeleteStatus()
	{
	}

	//////////////////////////////////////////////////

	public void LoadMapScene()
	{
		ScenePackageManager.Instance.SwitchTo("MapScene");
	}

	public void LoadTrainingScene()
	{
		// The loop type is set before the switch is requested; LoadLiveShow follows the same
		// order.
		GameManager.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.SingleMoveTraining;
		ScenePackageManager.Instance.SwitchTo("Match3SceneTraining");
	}

	public void LoadLiveShow()
	{
		GameManager.Instance.CoreLoopType = GameManager.CoreLoopTypeEnum.FullDanceShow;
		ScenePackageManager.Instance.SwitchTo("Match3Scene");
	}

	//////////////////////////////////////////////////

	[EnumActionAttribute(typeof(DanceScript.DanceType))]
	public void ForceLoadDanceScene(int danceType)
	{
	}

	public void AddDanceMoveToSequence(int moveIndex)
	{
		// Appends to the sequence without checking the index range; ClearDanceSequence empties it.
		m_danceMoveIndexes.Add(moveIndex);
	}

	public void PlayDanceSequence()
	{
	}

	public void ClearDanceSequence()
	{
		m_danceMoveIndexes.Clear();
	}

	/// <summary>
	/// The field initializer runs when the component is constructed, so Add and Clear never see
	/// null.
	/// </summary>
	List<int> m_danceMoveIndexes = new List<int>();
}
