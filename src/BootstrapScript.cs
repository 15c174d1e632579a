/*
 * Runs the startup sequence. On Start it registers a set of nested LoadingJob classes with the
 * LoadingManager singleton and starts loading; each job's LoadingJob attribute names the tags it
 * requires and provides. Those tags chain the work: the environment check and Android
 * expansion-file check, API initialisation, the "Core" download, core and scene bundle loads,
 * profile sync and FTUE repair, leaderboards, shader warm-up, audio cleanup, background download
 * and the splash scene. Jobs call back into this MonoBehaviour through delegates, so it holds the
 * shared progress state (download tracking, the current bundle load and the scene load), which
 * Update draws as the progress bar each frame. It also builds and sends the session analytics
 * event, and keeps static session counters that OnApplicationFocus updates once analytics has
 * started.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zenject;
using BRIBERO;
using BRIBERO.AssetBundles;
using Nebula;

public class BootstrapScript : MonoBehaviour
{
    /// <summary>
    /// Used only by BootstrapSendEvent, which sends and flushes each event it builds.
    /// </summary>
    [Inject] private NebulaFactory m_nebulaFactory;

    /// <summary>
    /// The download popup is shown by KickstartErrorPopup. While it is active in the hierarchy,
    /// IsErrorPopupActive reports the download as still blocked. The internet popup is shown by
    /// OnGalvodorApiNeedsRetry.
    /// </summary>
    [SerializeField] private GameObject m_downloadErrorPopup;
    [SerializeField] private GameObject m_internetErrorPopup;
    [SerializeField] private GameObject m_unsupportedVersionPopup;

    [SerializeField] private Text m_downloadErrorText;

    /// <summary>
    /// Update writes these directly while tracking a download. They are also handed to the
    /// JobStatus built in Start, so both sides write the same widgets.
    /// </summary>
    [SerializeField] private Image m_progressBarFill;
    [SerializeField] private Text m_progressBarFileText;
    [SerializeField] private Text m_progressBarBytesText;
    [SerializeField] private Text m_progressBarCenteredText;

    /// <summary>
    /// Asset name passed to JobWarmupShaders, which loads it through BundleManager as a
    /// ShaderVariantCollection.
    /// </summary>
    [SerializeField] private string m_preloadShaderList;

    /// <summary>
    /// UpdateDownloadProgressBar fills this, and Update reads it each frame while m_trackDownload
    /// is set.
    /// </summary>
    private DownloadVariables m_downloadVariables = new DownloadVariables();

    /// <summary>
    /// Set only between BeginDownloadTracking and EndDownloadTracking. While true it takes
    /// precedence over both load operations in Update.
    /// </summary>
    private bool m_trackDownload = false;

    /// <summary>
    /// Holds the bundle load in progress so Update can show its progress. LoadAssetBundleAndYield
    /// clears it once the load finishes.
    /// </summary>
    private BundleLoadOperation m_loadOperation;
    /// <summary>
    /// Set and cleared by the delegates JobSplashScreen receives. Update shows it only when no
    /// download is tracked and no bundle load is held.
    /// </summary>
    private AsyncOperation m_asyncOperation;

    // Services
    [Inject] private GameUpdater m_gameUpdater;
    [Inject] private BackgroundDownloadManager m_backgroundDownloadManager;
    [Inject] private GalvodorApiAdapter m_galvodorApiAdapter;
    [Inject] private GalvodorApiGeneral m_galvodorApiGeneral;
    [Inject] private PlayerProfile m_playerProfile;
    [Inject] private PlayerInventory m_playerInventory;
    [Inject] private PurchasableItemData m_purchasableItemData;
    [Inject] private GalvodorApiLeaderboard m_galvodorApiLeaderboards;
    [Inject] private GalvodorApiMessenger m_galvodorApiMessenger;
    [Inject] private AnalyticsHelper m_analyticsHelper;
    [Inject] private FacebookManager m_facebookManager;
    [Inject] private AppsFlyerManager m_appsFlyerManager;
    [Inject] private AppsFlyerTrackerCallbacks m_appsFlyerTrackerCallbacks;
    [Inject] private GameStateVariables m_gameStateVariables;
    [Inject] private Match3Objectives m_match3Objectives;
	[Inject] private ObjectCacheManager m_objectCacheManager;

    /// <summary>
    /// Becomes true in InitAnalytics. Until then, OnApplicationFocus ignores focus changes, because
    /// the profile's analytics data has not been set up.
    /// </summary>
    private bool m_readyToSend = false;
    /// <summary>
    /// Set in Awake, reset by GatherAnalyticInfoAtStart and on every regained focus. Session
    /// lengths and g_tim are measured from it.
    /// </summary>
    public static DateTime SessionStartTime { get; set; }
    public static int SessionCountAtStart { get; set; }
    /// <summary>
    /// Filled by SetVersionNumber. When non-empty, ConvertToThreeArray parses it, so it must be
    /// dot-separated integers.
    /// </summary>
    public static string VersionNumberString;
    /// <summary>
    /// Captured in Awake so static code can read the path without calling Application.
    /// </summary>
    public static string m_persistentDataPath;
    /// <summary>
    /// Seconds since BRIBERO.Utilities.UnixTimestampZeroDateTime at local midnight of the most
    /// recent Monday, taken to UTC. GatherAnalyticInfoAtStart computes it and BootstrapSendEvent
    /// reads it.
    /// </summary>
    public static int m_lastMondayTimeSecond{ get; set; }
    public static float m_energyAtStart{ get; set; }
    public static float m_timeToGachaAtStart{ get; set; }
    /// <summary>
    /// Reset to 0 in GatherAnalyticInfoAtStart and pre-incremented for each event, so the first
    /// event of a session carries e = 1.
    /// </summary>
    public static int m_eventCountInSession{ get; set; }

    /// <summary>
    /// Makes AndroidAudioAssets delete the cached audio files only once per instance.
    /// </summary>
    private bool m_audioAssetsDone;

    /// <summary>
    /// Runs before Start, so the version string and the session start time already exist when the
    /// jobs are queued.
    /// </summary>
    private void Awake()
    {
        m_persistentDataPath = Application.persistentDataPath;

        if (m_progressBarFill != null)
        {
            m_progressBarFill.fillAmount = 0f;
        }

        SessionStartTime = System.DateTime.UtcNow;

        SetVersionNumber();
    }

    // Retrieves text stored under Resources > StoreVersion
    public static void SetVersionNumber() 
    {
        // The text asset's whole content becomes the version string. A missing asset yields an
        // empty string, which BootstrapSendEvent reports as "unk" instead of parsing it.
        TextAsset file_version = Resources.Load("StoreVersion") as TextAsset;

        if (file_version != null && file_version.text != null)
        {
            VersionNumberString = file_version.text;
        }
        else
        {
            VersionNumberString = string.Empty;
        }
    }

    void Start()
    {
        // One JobStatus drives the shared progress widgets for every job. The manager hands it to
        // each job's Run.
        JobStatus jobStatus = new JobStatus(m_progressBarCenteredText, m_progressBarBytesText, m_progressBarFileText, m_progressBarFill);

        // Init provides the tag that GalvodorAPI requires, so every later job waits, directly or
        // through the chain, until JobInit completes.
        Singleton<LoadingManager>.Instance.AddJob<JobInit>(new JobInit());

        Singleton<LoadingManager>.Instance.AddJob<JobGalvodorAPI>(new JobGalvodorAPI() { API = m_galvodorApiGeneral });

        // The two callbacks hook the GameUpdater events into this component's popup and
        // progress-bar handlers for the duration of the download.
        Singleton<LoadingManager>.Instance.AddJob<JobDownloadPackages>(new JobDownloadPackages()
            {
                Start = BeginDownloadTracking,
                Stop = EndDownloadTracking,
                GameUpdater = m_gameUpdater
            });

        // Both bundle jobs share LoadAssetBundleAndYield. That method publishes each load through
        // m_loadOperation so Update can show its progress.
        Singleton<LoadingManager>.Instance.AddJob<JobLoadCorePackages>(new JobLoadCorePackages() { Loader = LoadAssetBundleAndYield });

        Singleton<LoadingManager>.Instance.AddJob<JobLoadScenePackages>(new JobLoadScenePackages() { Loader = LoadAssetBundleAndYield });

        // Requires only CorePackages, so it can overlap the scene bundle load and the profile
        // sync.
        Singleton<LoadingManager>.Instance.AddJob<JobPreLoadObjects>(new JobPreLoadObjects() { ObjectCacheManager = m_objectCacheManager });

        Singleton<LoadingManager>.Instance.AddJob<JobPlayerProfile>(new JobPlayerProfile()
            {
                PlayerProfile = m_playerProfile,
                PlayerInventory = m_playerInventory,
                PurchasableItemData = m_purchasableItemData,
                GalvodorAPIAdapter = m_galvodorApiAdapter,
                GalvodorAPIGeneral = m_galvodorApiGeneral
            });

        // Start is InitAnalytics, which resets the session counters before EventSender builds the
        // first event.
        Singleton<LoadingManager>.Instance.AddJob<JobAnalyticsEvent>(new JobAnalyticsEvent()
            {
                Start = InitAnalytics,
                EventSender = BootstrapSendEvent
            });

        // The job subscribes OnGalvodorApiNeedsRetry to network-retry requests while it runs. The
        // internet popup's retry path then goes through GalvodorApiRetry.
        Singleton<LoadingManager>.Instance.AddJob<JobLeaderboards>(new JobLeaderboards() {
                OnGalvodorApiNeedsRetry = OnGalvodorApiNeedsRetry,
                GalvodorAPIAdapter = m_galvodorApiAdapter,
                GalvodorAPIGeneral = m_galvodorApiGeneral,
                GalvodorAPILeaderboards = m_galvodorApiLeaderboards,
                GalvodorAPIMessenger = m_galvodorApiMessenger,
            });

        // The warm-up job uses this name only on a run where the FirstRunShadersWarmed preference
        // is not yet 1.
        Singleton<LoadingManager>.Instance.AddJob<JobWarmupShaders>(new JobWarmupShaders() { PreloadShaders = m_preloadShaderList });

        Singleton<LoadingManager>.Instance.AddJob<JobLoadAudio>(new JobLoadAudio() { LoadAudio = LoadAudio });

        // Finalise starts the "Additional" background download and completes without waiting for
        // it.
        Singleton<LoadingManager>.Instance.AddJob<JobFinalise>(new JobFinalise() { BackgroundDownloadManager = m_backgroundDownloadManager });

        Singleton<LoadingManager>.Instance.AddJob<JobUnloadUnused>(new JobUnloadUnused());

        // The lambdas expose the splash scene's AsyncOperation to Update for the progress bar,
        // then drop it once loading is done.
        Singleton<LoadingManager>.Instance.AddJob<JobSplashScreen>(new JobSplashScreen()
            {
                Start = (AsyncOperation asyncOp) => { m_asyncOperation = asyncOp; },
                Stop = () => { m_asyncOperation = null; }
            });

        // Each job declares Requires and Provides tags, so the jobs do not run strictly in the
        // order they are added. PreLoadObjects and SyncPlayerProfile only depend on CorePackages
        // and GalvodorAPI, so they can run alongside other jobs. Finalise waits for ScenePackages,
        // PlayerProfile, Shaders and Audio.
        Singleton<LoadingManager>.Instance.Load(null, jobStatus);
    }

    private void OnApplicationFocus(bool focus)
    {
        // Focus changes before InitAnalytics are ignored, so no session time is counted before the
        // profile has loaded.
        if (m_readyToSend)
        {
            // Regaining focus restarts the session clock and the energy and gacha snapshots. The
            // next loss of focus then counts only time since this point.
            if (focus)
            {
                SessionStartTime = System.DateTime.UtcNow;
                m_energyAtStart = m_playerProfile.Energy;
                m_timeToGachaAtStart = m_playerProfile.TimeToGacha;
            }
            else
            {
                // Example: if focus returns at t = 100 s and is lost at t = 160 s, totalPlayedTime
                // grows by 60 and sessionEndTime becomes the current Unix timestamp.
                m_playerProfile.AnalyticsInfo.sessionEndTime = BRIBERODateTimeExtentions.GetUnixTimestamp(DateTime.UtcNow);
                int sessionLength = (int)DateTime.UtcNow.Subtract(SessionStartTime).TotalSeconds;
                m_playerProfile.AnalyticsInfo.totalPlayedTime += sessionLength;
            }
        }
    }

    /// <summary>
    /// Requires nothing, so it is the root job. Its Provides tag "Init" is what JobGalvodorAPI
    /// waits for.
    /// </summary>
    [LoadingJob("Init", Requires="", Provides="Init")]
    private class JobInit : LoadingJob
    {
        public IEnumerator Run(JobStatus jobStatus)
        {
            jobStatus.ClearDownloadInfo();

            jobStatus.SetStateLocalized("LOADING_01");

            // Keeps the screen awake during the long startup downloads and loads.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            Singleton<FrameRateControl>.Instance.Init();

            if (Application.platform == RuntimePlatform.Android)
            {
                // CheckAndroidObb starts a fetch and returns false while the assets are not found.
                // This loop polls it once per frame until it reports the assets present.
                while (!CheckAndroidObb())
                    yield return null;

                // Runs only after the asset check passes, so the main expansion file the deletion
                // keeps is the one just confirmed.
                DeleteLegacyObb();
            }

            // The stored environment is compared with this constant. Changing it makes every
            // device that ran a build with a different value stop at the trap below.
            string currentServerEnvironment = "prod";

            if (PlayerPrefs.HasKey("serverEnvironment"))
            {
                string previousServerEnvironment = PlayerPrefs.GetString("serverEnvironment");

                // A mismatch never lets the job finish. Since all other jobs depend on "Init"
                // through the tag chain, loading halts with the message on screen.
                if (previousServerEnvironment != currentServerEnvironment)
                {
                    jobStatus.SetState("Server mismatch - reinstall app or wipe player prefs");
                    while (true) // Trap inside while loop
                        yield return null;
                }
            }
            else
            {
                // The first launch records the environment, so later launches take the comparison
                // branch.
                PlayerPrefs.SetString("serverEnvironment", currentServerEnvironment);
            }

            yield return null;
        }
    }

    [LoadingJob("GalvodorAPI", Requires="Init", Provides="GalvodorAPI")]
    private class JobGalvodorAPI : LoadingJob
    {
        public GalvodorApiGeneral API { get; set; }

        public IEnumerator Run(JobStatus jobStatus)
        {
            // Initialise runs as a coroutine on the API component itself. The job only polls the
            // Initialised flag once per frame, so it never completes if that flag stays false.
            API.StartCoroutine(API.Initialise());

            while (!API.Initialised)
                yield return null;
        }
    }

    [LoadingJob("DownloadPackages", Requires="GalvodorAPI", Provides="PackageData")]
    private class JobDownloadPackages : LoadingJob
    {
        public delegate void Callback();
        public Callback Start { get; set; }
        public Callback Stop { get; set; }
        public GameUpdater GameUpdater { get; set; }

        public IEnumerator Run(JobStatus jobStatus)
        {
            // Switches JobStatus into download display before the tracking callbacks start feeding
            // Update.
            jobStatus.StartDownloadInfo();

            // Start must run before DownloadStages so the progress and error events are subscribed
            // when the first update fires.
            Start();

            // With AutoResumeOnFailure false, failures are reported through OnDownloadError. That
            // raises the download popup, and the updater can poll IsDownloadStillBlocked while the
            // popup stays active.
            yield return GameUpdater.DownloadStages(new DownloadStagesRequest() {
                    Stages = new string[] { "Core" },
                    AutoResumeOnFailure = false,
                });

            // Unsubscribes the handlers and stops tracking, so a later updater event neither
            // raises the popup nor moves the progress bar.
            Stop();
            jobStatus.ClearDownloadInfo();
        }
    }

    [LoadingJob("CorePackages", Requires="PackageData", Provides="CorePackages")]
    private class JobLoadCorePackages : LoadingJob
    {
        public delegate IEnumerator LoaderFunc(string assetBundleName);
        public LoaderFunc Loader { get; set; }

        public IEnumerator Run(JobStatus jobStatus)
        {
            jobStatus.PushStateLocalized("LOADING_06");

            // CoreAssetBundles is a static member of the GameUpdater type. Bundles load one after
            // another, and each waits for the previous one to finish.
            foreach (string coreAssetBundle in GameUpdater.CoreAssetBundles)
                yield return Loader(coreAssetBundle);

            jobStatus.PopStateLocalized("LOADING_06");
        }
    }

    [LoadingJob("ScenePackages", Requires="CorePackages", Provides="ScenePackages")]
    private class JobLoadScenePackages : LoadingJob
    {
        public delegate IEnumerator LoaderFunc(string assetBundleName);
        public LoaderFunc Loader { get; set; }

        public IEnumerator Run(JobStatus jobStatus)
        {
            jobStatus.PushStateLocalized("LOADING_07");

            // Loads the single bundle named "scenes". LoadAssetBundleAndYield skips it if
            // GameUpdater lists it as disallowed.
            yield return Loader("scenes");

            jobStatus.PopStateLocalized("LOADING_07");
        }
    }

    [LoadingJob("PreLoadObjects", Requires="CorePackages", Provides="")]
    private class JobPreLoadObjects : LoadingJob
    {
        public ObjectCacheManager ObjectCacheManager { get; set; }

        public IEnumerator Run(JobStatus jobStatus)
        {
            // For each core bundle, asks the cache for the "<bundle>:PreLoad" entry. For example,
            // a bundle "core" gives "core:PreLoad".
            foreach (string coreAssetBundle in GameUpdater.CoreAssetBundles)
                yield return ObjectCacheManager.Load(string.Format("{0}:PreLoad", coreAssetBundle));

            yield return null;
        }
    }

    [LoadingJob("SyncPlayerProfile", Requires="GalvodorAPI", Provides="PlayerProfile")]
    private class JobPlayerProfile : LoadingJob
    {
        private PlayerProfile m_playerProfile;
        private PlayerInventory m_playerInventory;
        private PurchasableItemData m_purchasableItemData;
        private GalvodorApiAdapter m_galvodorApiAdapter;
        private GalvodorApiGeneral m_galvodorApiGeneral;
        public PlayerProfile PlayerProfile { get { return m_playerProfile; } set { m_playerProfile = value; } }
        public PlayerInventory PlayerInventory { get { return m_playerInventory; } set { m_playerInventory = value; } }
        public PurchasableItemData PurchasableItemData { get { return m_purchasableItemData; } set { m_purchasableItemData = value; } }
        public GalvodorApiAdapter GalvodorAPIAdapter  { get { return m_galvodorApiAdapter; } set { m_galvodorApiAdapter = value; } }
        public GalvodorApiGeneral GalvodorAPIGeneral  { get { return m_galvodorApiGeneral; } set { m_galvodorApiGeneral = value; } }

        /// <summary>
        /// The steps run strictly in order. Each one's localized state is pushed before it and
        /// popped after, so the status shows the current step.
        /// </summary>
        public IEnumerator Run(JobStatus jobStatus)
        {
            jobStatus.PushStateLocalized("LOADING_03");
            yield return m_playerProfile.InitialiseProfile();
            jobStatus.PopStateLocalized("LOADING_03");

            jobStatus.PushStateLocalized("LOADING_04");
            yield return m_playerProfile.Login();
            jobStatus.PopStateLocalized("LOADING_04");

            jobStatus.PushStateLocalized("LOADING_05");
            yield return m_playerProfile.Sync();
            // Runs under the same LOADING_05 state as the profile sync, after it.
            yield return m_playerProfile.GDPRGetDeleteStatus();
            jobStatus.PopStateLocalized("LOADING_05");
            
            jobStatus.PushStateLocalized("LOADING_09");
            yield return m_playerInventory.Sync();
            jobStatus.PopStateLocalized("LOADING_09");

            jobStatus.PushStateLocalized("LOADING_10");
            yield return m_purchasableItemData.Sync();
            jobStatus.PopStateLocalized("LOADING_10");

            jobStatus.PushStateLocalized("LOADING_08");
            yield return FansManager.SyncFameRewards(m_galvodorApiAdapter, m_playerProfile);
            // Hands the synced profile to a static field of DailyChallengeManager.
            DailyChallengeManager.m_playerProfile = m_playerProfile;
            m_playerProfile.AnalyticsInfo.dressDecisionTime = 0;
            m_playerProfile.AnalyticsInfo.numWardrobeVisits = 0;
            if (!string.IsNullOrEmpty(m_playerProfile.PlayerName))
            {
                PlayerPrefs.SetString("PlayerName", m_playerProfile.PlayerName);
            }
            // Reconciles the FTUE flag in both directions. A server "End" is copied to prefs, and
            // a prefs "End" the server lacks is written to the server. After either branch, the
            // two agree on "End".
            if(m_playerProfile.FtueState == FtueStoreState.FTUEState.End && PlayerPrefs.GetString("FtueState") != "End")
            {
                PlayerPrefs.SetString("FtueState", "End");
            }
            else if(m_playerProfile.FtueState != FtueStoreState.FTUEState.End && PlayerPrefs.GetString("FtueState") == "End")
            {
                yield return m_playerProfile.SetFtueState(FtueStoreState.FTUEState.End);
            }

            // Entered only on a device that already completed a boot (FirstBootDone), has saved
            // FTUE snapshot values (FtueQS1), and is outside the FTUE while neither prefs nor the
            // reconcile above marked it "End". The snapshot values below are read from prefs and
            // restored into the profile.
            if (!FtueStoreState.IsInFTUE() &&
                PlayerPrefs.HasKey("FtueQS1") &&
                PlayerPrefs.GetString("FtueState") != "End" &&
                PlayerPrefs.GetInt("FirstBootDone", 0) != 0)        
            {
                string analyticFtueState = PlayerPrefs.GetString("FtueState");
                int qs1Got = PlayerPrefs.GetInt("FtueQS1");
                int qs2Got = PlayerPrefs.GetInt("FtueQS2");
                int jv1Got = PlayerPrefs.GetInt("FtueJV1");
                int fansGot = PlayerPrefs.GetInt("FtueFans");
                int starsGot = PlayerPrefs.GetInt("FtueStars");
                FtueStoreState.FtueCharacter wearingClothes = (FtueStoreState.FtueCharacter)PlayerPrefs.GetInt("FtueClothes");
                
                // Resets the stored fame map position before the profile is rolled back to the
                // FTUE snapshot.
                PlayerPrefs.SetInt("FameMapRank", 0);
                PlayerPrefs.SetFloat("FameMapFraction", 0f);

                yield return ReInitailizePlayerProfile(jobStatus,qs1Got, qs2Got, jv1Got, fansGot, starsGot, wearingClothes);
            }
            // Written after the check above, so the rollback can never run on the very first boot.
            PlayerPrefs.SetInt("FirstBootDone", 1);

            jobStatus.PopStateLocalized("LOADING_08");

            // Each listed ID the inventory lacks gets an entry with quantity 1. The missing ones
            // are unlocked in one batched call.
            List<string> itemsToTest = new List<string>();
            List<PlayerInventory.InventoryItemData> items = new List<PlayerInventory.InventoryItemData>();

            itemsToTest.Add(DanceScript.GenerateUniqueID(DanceScript.MoveType.QuickstepHopScotch));
            itemsToTest.Add("PRODANCER_ALONZO");
            itemsToTest.Add("PRODANCER_ALIANA");
            itemsToTest.Add("CLOTHES9");

            for (int i = 0; i < itemsToTest.Count; i++)
            {
                bool bFound = m_playerInventory.HasAnyOf(itemsToTest[i]);
                if (!bFound)
                {
                    PlayerInventory.InventoryItemData itemToUnlock = new PlayerInventory.InventoryItemData(itemsToTest[i], 1);
                    items.Add (itemToUnlock);
                }

            }

            // Skips the server call when every listed item is already owned.
            if (items.Count > 0)
            {
                yield return m_playerInventory.UnlockItems(items);
            }
        }

        /// <summary>
        /// Rolls the profile back toward the saved FTUE snapshot. Objectives are cleared, fans and
        /// stars are lowered to the saved values when the profile holds more, energy is filled, and
        /// character data and FTUE items are reset.
        /// </summary>
        private IEnumerator ReInitailizePlayerProfile(JobStatus jobStatus, int qs1Got, int qs2Got, int jv1Got, int fansGot, int starsGot, FtueStoreState.FtueCharacter wearingClothes)
        {   
            yield return m_playerProfile.ClearObjectives();

            // Only lowers fans. Example: with 500 fans and a saved 120, fans become 120; with a
            // saved 700, nothing changes.
            if(fansGot < m_playerProfile.Fans)
            {
                yield return m_playerProfile.SetFans(fansGot);
            }

            jobStatus.PushStateLocalized("LOADING_01");
            // Adds exactly the gap to the maximum. Example: energy 3 with a maximum of 10 adds 7.
            yield return m_playerProfile.AddEnergy(m_playerProfile.EnergyMax()-m_playerProfile.Energy); // Top up energy to max
            // Stars are reset by consuming them all and then adding the saved count back. Example:
            // with 10 stars and a saved 3, consume then add 3; with a saved 0, only consume.
            if(starsGot < m_playerProfile.Stars)
            {
                yield return m_playerProfile.ConsumeStars();
                if(starsGot > 0)
                {
                    yield return m_playerProfile.AddStars(starsGot);
                }
            }
            jobStatus.PopStateLocalized("LOADING_01");

            jobStatus.PushStateLocalized("LOADING_02");
            // Character has just been reinitialized with the wrong data set. Put it back.
            yield return m_playerProfile.ClearCharacterData(wearingClothes);

            // Remove any spurious items from the inventory.
            yield return m_playerInventory.ZeroFTUEItems(qs1Got, qs2Got, jv1Got);
            // Closes the LOADING_02 state pushed before the character and inventory reset.
            jobStatus.PopStateLocalized("LOADING_02");
        }
    }
    [LoadingJob("BootstrapAnalyticEvent", Requires="PlayerProfile", Provides="")]
    private class JobAnalyticsEvent : LoadingJob
    {
        public delegate void EventSenderDelegate(Dictionary<string, object> analyticsEvent, string analyticType);
        public delegate void StartDelegate();
        public StartDelegate Start { get; set; }
        public EventSenderDelegate EventSender { get; set; }

        public IEnumerator Run(JobStatus jobStatus)
        {
            // InitAnalytics runs first. It bumps the session counters and sets
            // m_eventCountInSession to 0, which BootstrapSendEvent then reads and increments.
            Start();
            // Sends the event built by BootstrapSendEvent, starting from a dictionary whose "t"
            // entry is "ss" and taking its "ss" branch.
            EventSender(new Dictionary<string, object> { { "t", "ss" } }, "ss");

            yield return null;
        }
    }

    [LoadingJob("Leaderboards", Requires="PlayerProfile", Provides="LeaderboardData")]
    private class JobLeaderboards : LoadingJob
    {
        private GalvodorApiAdapter m_galvodorApiAdapter;
        private GalvodorApiLeaderboard m_galvodorApiLeaderboards;
        private GalvodorApiGeneral m_galvodorApiGeneral;
        private GalvodorApiMessenger m_galvodorApiMessenger;
        public System.Action OnGalvodorApiNeedsRetry { get; set; }
        public GalvodorApiAdapter  GalvodorAPIAdapter  { get { return m_galvodorApiAdapter; } set { m_galvodorApiAdapter = value; } }
        public GalvodorApiLeaderboard  GalvodorAPILeaderboards  { get { return m_galvodorApiLeaderboards; } set { m_galvodorApiLeaderboards = value; } }
        public GalvodorApiGeneral  GalvodorAPIGeneral  { get { return m_galvodorApiGeneral; } set { m_galvodorApiGeneral = value; } }
        public GalvodorApiMessenger  GalvodorAPIMessenger  { get { return m_galvodorApiMessenger; } set { m_galvodorApiMessenger = value; } }

        public IEnumerator Run(JobStatus jobStatus)
        {
            // The retry handler is attached only while the leaderboard and messages calls run. A network
            // failure in that window opens the internet error popup, and GalvodorApiRetry sets
            // RetryOperation to resume.
            m_galvodorApiAdapter.OnNetworkOperationNeedsRetry += OnGalvodorApiNeedsRetry;

            // The three calls run one after another. The handler subscribed above stays attached
            // across all of them.
            yield return m_galvodorApiLeaderboards.SyncCurrentLeaderboard();
            yield return m_galvodorApiLeaderboards.TryHarvestLeaderboard();
            yield return m_galvodorApiMessenger.SyncMessages();

            // If any call above never completes, this line never runs and the handler stays
            // subscribed.
            m_galvodorApiAdapter.OnNetworkOperationNeedsRetry -= OnGalvodorApiNeedsRetry;
        }
    }

    [LoadingJob("WarmupShaders", Requires="ScenePackages", Provides="Shaders")]
    private class JobWarmupShaders : LoadingJob
    {
        public string PreloadShaders { get; set; }

        public IEnumerator Run(JobStatus jobStatus)
        {
            // Marks the bar full while warming, then resets it to 0 afterwards.
            jobStatus.SetPercentageDone(1f);
            jobStatus.PushStateLocalized("LOADING_11");
            bool ftueWarmedUp = false;
            // The variant collection is used only until a warm-up with it succeeds. After that,
            // the preference is 1 and later launches go straight to Shader.WarmupAllShaders.
            if(PlayerPrefs.GetInt("FirstRunShadersWarmed") != 1)
            {
                string preLoadShadersCollection = PreloadShaders;
                if (preLoadShadersCollection != null)
                {
                    ShaderVariantCollection ftue = BRIBERO.Singleton<BundleManager>.Instance.LoadAsset<ShaderVariantCollection>(preLoadShadersCollection);
                    if(ftue != null)
                    {                        
                        ftue.WarmUp();
                        ftueWarmedUp = true;
                        PlayerPrefs.SetInt("FirstRunShadersWarmed", 1);
                    }
                }
            }

            // Also covers a null asset name and a collection that fails to load, so some warm-up
            // always happens.
            if (!ftueWarmedUp)
            {
                Shader.WarmupAllShaders();
            }

            jobStatus.PopStateLocalized("LOADING_11");
            jobStatus.SetPercentageDone(0f);

            yield return null;
        }
    }

    [LoadingJob("LoadAudio", Requires="ScenePackages", Provides="Audio")]
    private class JobLoadAudio : LoadingJob
    {
        public delegate IEnumerator LoadAudioCallback();
        public LoadAudioCallback LoadAudio { get; set; }
        public IEnumerator Run(JobStatus jobStatus)
        {
            // LoadAudio is BootstrapScript.LoadAudio. On Android it deletes cached audio packages
            // before the job completes.
            yield return LoadAudio();
        }
    }

    [LoadingJob("Finalise", Requires="ScenePackages,PlayerProfile,Shaders,Audio", Provides="Finalised")]
    private class JobFinalise : LoadingJob
    {
        public BackgroundDownloadManager BackgroundDownloadManager { get; set; }

        public IEnumerator Run(JobStatus jobStatus)
        {
            jobStatus.SetStateLocalized("LOADING_12");

            
            // Starts the "Additional" stage with the "additional" bundle name and returns at once.
            // Finalised is provided without waiting for that download.
            BackgroundDownloadManager.BeginBackgroundDownload(new string[] { "Additional" }, new string[] { "additional" });

            yield return null;
        }
    }

    [LoadingJob("UnloadUnused", Requires="Finalised", Provides="ReadyForSplash")]
    private class JobUnloadUnused : LoadingJob
    {
        public IEnumerator Run(JobStatus jobStatus)
        {
            // Yielding the AsyncOperation makes the job finish only after unused assets are
            // released, just before the splash scene loads.
            yield return Resources.UnloadUnusedAssets();
        }
    }

    [LoadingJob("SplashScreen", Requires="ReadyForSplash", Provides="")]
    private class JobSplashScreen : LoadingJob
    {
        public delegate void StartDelegate(AsyncOperation op);
        public delegate void StopDelegate();
        public StartDelegate Start { get; set; }
        public StopDelegate Stop { get; set; }

        public IEnumerator Run(JobStatus jobStatus)
        {
            // Raises Unity's background loading priority for the scene load that follows.
            Application.backgroundLoadingPriority = ThreadPriority.High;

            AsyncOperation asyncOperation = Singleton<BundleManager>.Instance.LoadLevelAsync("SplashScreenScene", false);
            // Hands the operation to BootstrapScript so Update can draw its progress until Stop
            // clears it.
            Start(asyncOperation);
            yield return asyncOperation;
            asyncOperation = null;
            Stop();
        }
    }

    /// <summary>
    /// The branches are checked in priority order: download tracking, then a held bundle load, then
    /// the splash scene load. Only one source drives the bar in a given frame.
    /// </summary>
    void Update()
    {
        if (m_trackDownload)
        {
            // Example: 30,000,000 of 60,000,000 bytes gives a fill of 0.5.
            float progress = (float)m_downloadVariables.TotalBytesReceived / (float)m_downloadVariables.TotalBytesToReceive;
            m_progressBarFill.fillAmount = progress;

            // The label switches at the halfway point by bytes. At exactly half (30,000,000 of
            // 60,000,000) the comparison is false, so LOADING_07 is shown.
            if (m_downloadVariables.TotalBytesReceived < m_downloadVariables.TotalBytesToReceive / 2)
            {
                m_progressBarFileText.text = DynamicLocalize.Translate("LOADING_06");//"Downloading Core Files...";
            }
            else
            {
                m_progressBarFileText.text = DynamicLocalize.Translate("LOADING_07");//"Downloading On Demand Files...";
            }

            // Integer division by 1000 runs before the float division. Example: 1,234,567 bytes
            // becomes 1234, then 1.234, shown as "1.23".
            m_progressBarBytesText.text = (m_downloadVariables.TotalBytesReceived / 1000 / 1000f).ToString("F2") + " / " + (m_downloadVariables.TotalBytesToReceive / 1000 / 1000f).ToString("F2") + " MB";
        }
        else if (m_loadOperation != null)
        {
            // Progress of the bundle load that LoadAssetBundleAndYield published.
            m_progressBarFill.fillAmount = m_loadOperation.Progress();
        }
        else if (m_asyncOperation != null)
        {
            m_progressBarFill.fillAmount = m_asyncOperation.progress;
        }
    }

    /// <summary>
    /// Snapshot of the latest download progress. UpdateDownloadProgressBar writes it and Update
    /// reads it.
    /// </summary>
    private class DownloadVariables
    {
        public long TotalBytesReceived { get; set; }
        public long TotalBytesToReceive { get; set; }
        public string CurrentDownloadingStage { get; set; }
        public string CurrentDownloadingFile { get; set; }
    }

    /// <summary>
    /// Each handler added here is removed in EndDownloadTracking, so the two calls must be paired.
    /// </summary>
    private void BeginDownloadTracking()
    {
        m_gameUpdater.OnDownloadError += KickstartErrorPopup;
        m_gameUpdater.IsDownloadStillBlocked += IsErrorPopupActive;
        m_gameUpdater.OnDownloadInformationUpdated += UpdateDownloadProgressBar;

        // Set after subscribing, so Update only reads m_downloadVariables once updates can arrive.
        m_trackDownload = true;
    }

    private void EndDownloadTracking()
    {
        // Cleared before unsubscribing, so an update arriving in between is ignored by
        // UpdateDownloadProgressBar's guard.
        m_trackDownload = false;

        m_gameUpdater.OnDownloadError -= KickstartErrorPopup;
        m_gameUpdater.IsDownloadStillBlocked -= IsErrorPopupActive;
        m_gameUpdater.OnDownloadInformationUpdated -= UpdateDownloadProgressBar;
    }

    /// <summary>
    /// Loads one bundle through BundleManager and waits for it. While it runs, the operation sits
    /// in m_loadOperation for Update to show.
    /// </summary>
    private IEnumerator LoadAssetBundleAndYield(string assetBundleName)
    {
        string[] disallowedBundles = GameUpdater.GetDisallowedBundles();

        // Bundles GameUpdater reports as disallowed are skipped without loading or waiting.
        if (System.Array.IndexOf(disallowedBundles, assetBundleName) != -1)
            yield break;

        // A null operation means nothing to wait for, and the method ends at once.
        m_loadOperation = Singleton<BundleManager>.Instance.LoadBundleAsync(assetBundleName);

        if (m_loadOperation != null)
        {
            // Runs the load as a coroutine on this MonoBehaviour and waits for it to finish, then
            // clears the field so Update falls through to the next progress source.
            yield return StartCoroutine(m_loadOperation);
            m_loadOperation = null;
        }
    }

    /// <summary>
    /// Handles the updater's OnDownloadError. The message text is optional, but the popup object
    /// must be assigned.
    /// </summary>
    private void KickstartErrorPopup(string errorMessage)
    {
        if (m_downloadErrorText != null)
        {
            m_downloadErrorText.text = errorMessage;
        }

        // While the popup stays active, IsErrorPopupActive returns true to the updater's
        // IsDownloadStillBlocked query.
        m_downloadErrorPopup.SetActive(true);
    }

    private bool IsErrorPopupActive()
    {
        return m_downloadErrorPopup.activeInHierarchy;
    }

    /// <summary>
    /// Totals received and expected bytes over every file of the counted stages and stores the sums
    /// for Update.
    /// </summary>
    private void UpdateDownloadProgressBar(DownloadInformation downloadInfo)
    {
        if(!m_trackDownload) {
            return;
        }

        // Only the "Core" stage counts toward the bar. Bytes of other stages in the same
        // DownloadInformation are ignored.
        string[] stagesToCount = { "Core" };

        long bytesReceived = 0, bytesToReceive = 0;

        foreach (string stage in stagesToCount)
        {
            StageInformation stageInfo = null;
            // A stage absent from the report adds nothing, so the totals stay 0 until it appears.
            if (downloadInfo.Stages.TryGetValue(stage, out stageInfo))
            {
                foreach (FileInformation fileInfo in stageInfo.Files.Values)
                {
                    bytesReceived += fileInfo.BytesReceived;
                    bytesToReceive += fileInfo.BytesTotal;
                }
            }
        }
        
        m_downloadVariables.TotalBytesReceived = bytesReceived;
        m_downloadVariables.TotalBytesToReceive = bytesToReceive;
        m_downloadVariables.CurrentDownloadingFile = downloadInfo.CurrentDownloadingFile;
        m_downloadVariables.CurrentDownloadingStage = downloadInfo.CurrentDownloadingStage;
    }

    /// <summary>
    /// Subscribed only while JobLeaderboards runs; shows the internet error popup.
    /// </summary>
    private void OnGalvodorApiNeedsRetry()
    {
        m_internetErrorPopup.SetActive(true);
    }

    /// <summary>
    /// Public so the popup's retry control can call it. It sets the adapter's RetryOperation flag.
    /// </summary>
    public void GalvodorApiRetry()
    {
        m_galvodorApiAdapter.RetryOperation = true;
    }

    /// <summary>
    /// Only Android does work here. On other platforms it yields one frame and ends.
    /// </summary>
    private IEnumerator LoadAudio()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // AndroidAudioAssets deletes the files and returns false on every path, so this loop's
            // body never runs and the call acts as a single step.
            while (AndroidAudioAssets())
            {
                yield return null;
            }
        }

        yield return null;
    }

    /// <summary>
    /// Returns true when the stages.xml asset has a positive size inside the APK or the OBB.
    /// Otherwise it asks GooglePlayDownloader to fetch the main expansion file and returns false,
    /// and JobInit retries on the next frame.
    /// </summary>
    private static bool CheckAndroidObb()
    {
        AndroidJavaObject activityContext = BRIBERO.AssetBundles.Utility.GetAndroidCurrentActivity();
        if (activityContext == null)
        {
            Debug.LogFormat("CheckAndroidObb: ** FAILED ** unable to get Unity context!");
            return false;
        }

        // Arguments passed to the Java helper: the current activity and the asset path to measure.
        object[] p = { activityContext, "AssetBundles/Android/stages.xml" };

        // Check to see whether the file is within the .apk first:
        int ln = BRIBERO.AssetBundles.Utility.CallAndroidStaticCustomFunction<int>("CopyAsset", "GetSizeAPK", p, -1);
        // Each size query falls back to -1 when the call cannot produce a value, so only a
        // positive size counts as present.
        if (ln > 0)
        {
            Debug.LogFormat("CheckAndroidObb: assets are in the .apk");
            return true;
        }

        ln = BRIBERO.AssetBundles.Utility.CallAndroidStaticCustomFunction<int>("CopyAsset", "GetSizeOBB", p, -1);    
        if (ln > 0)
        {
            Debug.LogFormat("CheckAndroidObb: assets are in the .obb");
            return true;
        }

        // A null expansion path means external storage is unavailable. The method returns false
        // without starting a fetch.
        string obbPath = GooglePlayDownloader.GetExpansionFilePath();
        if (obbPath == null)
        {
            Debug.LogFormat("CheckAndroidObb: ** FAILED ** external storage is not ready!?");
            return false;
        }

        Debug.LogFormat("CheckAndroidObb: expansion file path='{0}', obb version={1}, obb package='{2}'", obbPath, GooglePlayDownloader.GetObbVersion(), GooglePlayDownloader.GetObbPackage());
                      
        string mainPath = GooglePlayDownloader.GetMainOBBPath(obbPath);
        if (mainPath == null)
        {
            Debug.LogFormat("CheckAndroidObb: ** FAILED ** getting main obb path!");
            return false;
        }

        // Notes in the log whether a main expansion file already exists at the path, even though
        // the size checks above did not find the asset.
        Debug.LogFormat("CheckAndroidObb: fetching obb='{0}'{1}", mainPath, System.IO.File.Exists(mainPath) ? " ** CORRUPTED? ** (already exists)" : string.Empty);

        // Starts the fetch and still reports false, so the assets are checked again on the next
        // poll.
        GooglePlayDownloader.FetchOBB();
        return false;
    }

    /// <summary>
    /// Deletes every file in the expansion directory except those named like the main or patch
    /// expansion file. It returns the count deleted, or -1 when the main file is missing or the
    /// directory cannot be listed.
    /// </summary>
    private static int DeleteLegacyObb()
    {
        // Find the download directory:
        string obbPath = GooglePlayDownloader.GetExpansionFilePath();
        string obbMainPath = GooglePlayDownloader.GetMainOBBPath(obbPath);
        string obbPatchPath = GooglePlayDownloader.GetPatchOBBPath(obbPath);

        // Nothing is deleted unless the main expansion file exists.
        if (obbMainPath == null || !System.IO.File.Exists(obbMainPath))
            return -1;  // Don't do anything if the main file is not available for some reason.

        Debug.LogFormat("Checking diectory {0} for legacy files.", obbPath);

        string[] files = null;

        // A listing failure of any kind ends the method with -1 before any deletion.
        try
        {
            files = System.IO.Directory.GetFiles(obbPath);
        }
        catch (System.Exception)
        {
            return -1;
        }

        // The main file's name is held in patchFilename and the patch file's name in mainFilename.
        // The checks below keep both.
        string patchFilename = Path.GetFileName(obbMainPath);
        string mainFilename = obbPatchPath != null ? Path.GetFileName(obbPatchPath) : null;

        int deletedCount = 0;

        // Loop through all files checking for any that SHOULD be there!!
        foreach (string filePath in files)
        { 
            // Names are compared after ToUpper, so "Main.OBB" and "main.obb" both match.
            string filename = Path.GetFileName(filePath);

            if (filename.ToUpper() == patchFilename.ToUpper())
            {
                Debug.LogFormat("Keeping main '{0}'", filename);
            }
            else if (mainFilename != null && filename.ToUpper() == mainFilename.ToUpper())
            {
                Debug.LogFormat("Keeping patch '{0}'", filename);
            }
            else
            {
                // Delete the rest!
                try
                {
                    // A file that cannot be deleted is skipped silently and not counted.
                    Debug.LogFormat("deleting {0}", filePath);
                    File.Delete(filePath);
                    ++deletedCount;
                }
                catch (System.Exception)
                {
                }
            }
        }

        return deletedCount;
    }

    /// <summary>
    /// Removes the two cached .pck files under AkInitializer's Android install audio path, once per
    /// instance.
    /// </summary>
    private bool AndroidAudioAssets()
    {
        if ( m_audioAssetsDone )
        {
            return false;
        }
        
        string installAudioPath = AkInitializer.GetInstallAudioPathAndroid();

        // A failure on either file is logged inside DeleteCachedAudioAsset and does not stop the
        // other deletion.
        DeleteCachedAudioAsset(Path.Combine(installAudioPath, "Additional.pck"));
        DeleteCachedAudioAsset(Path.Combine(installAudioPath, "Default.pck"));

        m_audioAssetsDone = true;
        return false;
    }

    /// <summary>
    /// Returns true when the file is absent or deleted. It returns false only when the delete
    /// throws, after logging the exception message.
    /// </summary>
    private bool DeleteCachedAudioAsset(string cachedFile)
    {
        if ( File.Exists(cachedFile) )
		{
            try
            {
                Debug.LogFormat("DeleteCachedAudioAsset '{0}'", cachedFile);
                File.Delete(cachedFile);
            }
            catch ( Exception ex )
            {
                Debug.LogError(string.Format("DeleteCachedAudioAsset - failed deleting file '{0}', {1}", cachedFile, ex.Message));
                return false;                
            }
		}
        else
        {
            Debug.LogFormat("DeleteCachedAudioAsset '{0}' does not exist.", cachedFile);
        }

        return true;
    }

    /// <summary>
    /// Adds common fields, then the fields for the given type ("ss" or "se"), and then the
    /// user-type, currency and fan fields. It updates UserType and setUserTypeToRTime in the
    /// profile as a side effect, and sends and flushes the event.
    /// </summary>
    private void BootstrapSendEvent(Dictionary<string, object> analyticsEvent, string analyticType)
    {
        // Settings
        string app_store = "and";
        string operation_system = "gd";

        // The pre-increment makes event numbers start at 1 after GatherAnalyticInfoAtStart resets
        // the counter.
        analyticsEvent["e"] = ++m_eventCountInSession;
        analyticsEvent["d"] = BRIBERODateTimeExtentions.GetUnixTimestamp(DateTime.UtcNow);
        // Install time as AnalyticsHelper returns it. The same value is cast to int further down
        // to measure time since install.
        analyticsEvent["c"] = m_analyticsHelper.GetElementData("Install Time");
        
        // Required for Android and iOS analytic send event.
        if (string.IsNullOrEmpty(VersionNumberString))
        {
            // An empty version string is reported as "unk"; otherwise it is parsed into an array
            // of integers.
            analyticsEvent["u_ivr"] = "unk";
        }
        else
        {
            analyticsEvent["u_ivr"] = ConvertToThreeArray(VersionNumberString);
        }

        analyticsEvent["p"] = app_store;
        analyticsEvent["x"] = operation_system;
        analyticsEvent["k"] = "US";

        // Send session start analytics
        if (analyticType == "ss")
        {
            // System Data
            analyticsEvent["d_lng"] = Application.systemLanguage.ToString();
            analyticsEvent["d_osv"] = "??";  // OS version is returned as "10.3.3 or"; should filter out only 10.3.3
            analyticsEvent["d_typ"] = UnityEngine.SystemInfo.deviceModel;
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) 
            {
                analyticsEvent["s_int"] = "Cellular Data";
            }
            else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                analyticsEvent["s_int"] = "Wifi";
            }
            else 
            {
                analyticsEvent["s_int"] = "not connection";
            }

            //User Data
            analyticsEvent["s_tdy"] = m_playerProfile.AnalyticsInfo.sessionTodayCount - 1;
            // GatherAnalyticInfoAtStart has already incremented sessionTodayCount and may have
            // incremented consecutiveDatePlayed. Subtracting 1 reports the values as they stood
            // before this session; for example, the first session of a day reports s_tdy = 0.
            analyticsEvent["g_cdy"] = m_playerProfile.AnalyticsInfo.consecutiveDatePlayed - 1;
            analyticsEvent["g_oad"] = "??";
            analyticsEvent["g_rdy"] = "??";
            analyticsEvent["g_lng"] = "??";
            // If user type in analytics is returning session count is not -1
            if(m_playerProfile.AnalyticsInfo.UserType == 1) 
            {
                // Uses the UserType stored before this event. The reclassification further down
                // only affects later sessions.
                analyticsEvent["g_snr"] = m_playerProfile.AnalyticsInfo.sessionCountSinceReturn;
            }
            else
            {
                analyticsEvent["g_snr"] = -1;
            }
            // Equals SessionCountAtStart, since sessionCount was incremented once in
            // GatherAnalyticInfoAtStart.
            analyticsEvent["g_sns"] = m_playerProfile.AnalyticsInfo.sessionCount - 1;
            analyticsEvent["g_spd"] = m_playerProfile.AnalyticsInfo.APIsPurchasedCount;

            analyticsEvent["u_atr"] = "??";
            analyticsEvent["u_cny"] = "??";
            // Offset as returned by GalvodorTime.GetUTCOffsetSeconds.
            analyticsEvent["u_tzn"] = GalvodorTime.GetUTCOffsetSeconds();
            analyticsEvent["u_ntf"] = "??";
            analyticsEvent["u_plt"] = "??";
        }
        else if(analyticType == "se")
        {
            analyticsEvent["s_ava"] = "??";
            analyticsEvent["s_cpu"] = "??";
            analyticsEvent["s_ftr"] = "??";
            // Whole seconds since SessionStartTime, truncated by the int cast.
            TimeSpan timeSpan = DateTime.UtcNow.Subtract(SessionStartTime);
            int session_len = (int)(timeSpan.TotalSeconds);
            analyticsEvent["s_len"] = session_len;
            analyticsEvent["s_kya"] = "??";
            analyticsEvent["s_cmp"] = "??";
            analyticsEvent["g_avt"] = "??";
            analyticsEvent["g_xct"] = "??";
            analyticsEvent["d_spc"] = "??";
            
        }
        analyticsEvent["d_bty"] = "??";
        // Current time in whole seconds since BRIBERO.Utilities.UnixTimestampZeroDateTime, the
        // same scale as sessionEndTime.
        TimeSpan timeSinceUnixStart = DateTime.UtcNow.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime);
        int timeNowTotal = (int)timeSinceUnixStart.TotalSeconds;
        // Seconds since the stored session end. If sessionEndTime is 0 (never set), this equals
        // the full current timestamp.
        int timeSinceSessionEnd = timeNowTotal - m_playerProfile.AnalyticsInfo.sessionEndTime;
        analyticsEvent["s_lst"] = timeSinceSessionEnd;

        analyticsEvent["g_sup"] = "??";
        // Stored total play time plus the live length of the current session, as a double.
        analyticsEvent["g_tim"] = (m_playerProfile.AnalyticsInfo.totalPlayedTime + DateTime.UtcNow.Subtract(SessionStartTime).TotalSeconds);
        analyticsEvent["u_bkt"] = "??";
        analyticsEvent["u_cty"] = m_playerProfile.segmentsLocal.country;
        analyticsEvent["u_ltv"] = m_playerProfile.AnalyticsInfo.liftTimeSpendInDollor;
        analyticsEvent["d_aud"] = "??";
        // Rewrites u_ivr from the same version string, so the value matches the one set earlier.
        if (string.IsNullOrEmpty(VersionNumberString))
        {
            analyticsEvent["u_ivr"] = "unk";
        }
        else
        {
            analyticsEvent["u_ivr"] = ConvertToThreeArray(VersionNumberString);
        }

        timeSinceUnixStart = DateTime.UtcNow.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime);
        timeNowTotal = (int)timeSinceUnixStart.TotalSeconds;
        // The inputs for the user-type rules below are all measured in seconds against the same
        // current timestamp.
        int timeSinceInstallTime = timeNowTotal - (int)m_analyticsHelper.GetElementData("Install Time");
        timeSinceSessionEnd = timeNowTotal - m_playerProfile.AnalyticsInfo.sessionEndTime;
        int timeSinceUserTypeToReturn = timeNowTotal - m_playerProfile.AnalyticsInfo.setUserTypeToRTime;
        // Rules in order: install younger than 604800 seconds gives type 0; otherwise an absence
        // longer than 604800 seconds, or a switch to returning made less than 604800 seconds ago,
        // gives type 1; anything else gives type 2.
        if (timeSinceInstallTime < 604800)
        {
            m_playerProfile.AnalyticsInfo.UserType = 0; // 0 : new
        }
        else if (timeSinceSessionEnd > 604800 || timeSinceUserTypeToReturn < 604800)
        {
            // The switch time is stamped only on entry into type 1. Later sessions keep type 1
            // until 604800 seconds after that first stamp.
            if(m_playerProfile.AnalyticsInfo.UserType != 1) // udpate user type to r change change 'r' time last time stamp.
            {
                m_playerProfile.AnalyticsInfo.setUserTypeToRTime = (int)(System.DateTime.UtcNow.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime)).TotalSeconds;
            }
            m_playerProfile.AnalyticsInfo.UserType = 1; // 1 : returning
        }
        else
        {
            m_playerProfile.AnalyticsInfo.UserType = 2; // 2: general
        }
        // Written after the rules above, so it carries any switch time stamped by this event.
        analyticsEvent["r"] = m_playerProfile.AnalyticsInfo.setUserTypeToRTime;

        if (m_playerProfile.AnalyticsInfo.UserType == 0)
        {
            analyticsEvent["u_typ"] = "n";
        }
        else if (m_playerProfile.AnalyticsInfo.UserType == 1)
        {
            analyticsEvent["u_typ"] = "r";
        }
        else if (m_playerProfile.AnalyticsInfo.UserType == 2)
        {
            analyticsEvent["u_typ"] = "x";
        }

        // cur_dol holds five entries in order: owned, spent, earned, total and bought hard
        // currency. Earned and total are always 0 here.
        int hard = 0, earned = 0, spend = 0, total = 0;
        hard = m_playerProfile.HardCurrency;                    // Hard currency owned
        spend = m_playerProfile.AnalyticsInfo.totalGoldSpend;   // Hard currency spent
        earned = 0;   // placeholder
        total = 0;   // placeholder
        int bought = m_playerProfile.AnalyticsInfo.totalGoldBought;   // Hard currency bought with real money
        analyticsEvent["cur_dol"] = new object[] { hard, spend, earned, total, bought };

        analyticsEvent["col_drs"] = "??";
        analyticsEvent["col_stp"] = "??";


        // The weekly counter is cleared when the last session ended before m_lastMondayTimeSecond.
        // GatherAnalyticInfoAtStart applies the same check earlier in the session.
        long totalFans = m_playerProfile.Fans;
        if((m_playerProfile.AnalyticsInfo.sessionEndTime - m_lastMondayTimeSecond) < 0) // last logged out date is last monday, reset fans per week
        {
            m_playerProfile.AnalyticsInfo.totalFanThisWeek = 0;
        }
        int totalFansThisWeek = m_playerProfile.AnalyticsInfo.totalFanThisWeek;
        int totalFansFromDressRehearsal = m_playerProfile.AnalyticsInfo.totalFanFromDressRehearsals;
        int totalFansFromLiveShow = m_playerProfile.AnalyticsInfo.totalFanFromLiveShow;
        int totalFansFromDilemmas = m_playerProfile.AnalyticsInfo.totalFanFromDilemmas;
        // The remainder after the tracked sources. Example: 1000 fans with 100 this week, 200 from
        // dress rehearsals, 300 from live shows and 50 from dilemmas gives 350.
        long totalFansFromOthers = (m_playerProfile.Fans - totalFansThisWeek - totalFansFromDressRehearsal - totalFansFromLiveShow - totalFansFromDilemmas);
        analyticsEvent["prg_fns"] = new object[] { totalFans, totalFansThisWeek, totalFansFromDressRehearsal, totalFansFromLiveShow, totalFansFromDilemmas, totalFansFromOthers} ;

        analyticsEvent["prg_lin"] = "??";
        analyticsEvent["prg_lvl"] = "??";

        // A session's start or end event goes out at once, with any events queued before it.
        m_nebulaFactory.SendEvent(analyticsEvent);
        m_nebulaFactory.FlushEvents();
    }

    /// <summary>
    /// Called by JobAnalyticsEvent after PlayerProfile is available. From here on, focus changes
    /// update the session time.
    /// </summary>
    void InitAnalytics()
    {
        m_readyToSend = true;

        GatherAnalyticInfoAtStart();
    }

    /// <summary>
    /// Updates the profile's session counters and day and week markers, and resets the static
    /// session snapshots. It must run before the first BootstrapSendEvent, which reads these
    /// values.
    /// </summary>
    void GatherAnalyticInfoAtStart()
    {
        // Records the count before the increment, so SessionCountAtStart equals sessionCount - 1
        // afterwards.
        SessionCountAtStart = m_playerProfile.AnalyticsInfo.sessionCount;
        m_playerProfile.AnalyticsInfo.sessionCount++;

        // if the session is the type from return. Increment session count since return
        if (m_playerProfile.AnalyticsInfo.UserType == 1)
        {
            // Uses UserType as left by the previous session's event, because BootstrapSendEvent
            // has not reclassified yet.
            m_playerProfile.AnalyticsInfo.sessionCountSinceReturn++;
        }

        TimeSpan timeSinceUnixStart = DateTime.UtcNow.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime);
        int timeNowTotal = (int)timeSinceUnixStart.TotalSeconds;
        int timeSinceSessionEnd = timeNowTotal - m_playerProfile.AnalyticsInfo.sessionEndTime;

        // sessionEndTime is stored in UTC, so local midnight is taken to UTC before it is compared
        // with it; TodayStartTime keeps the local count, as AnalyticsManager writes it.
        TimeSpan totalSinceTodayStart = System.DateTime.Today.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime);
        TimeSpan totalSinceTodayStartUtc = System.DateTime.Today.ToUniversalTime().Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime);
        // UTC seconds at the start of the local day before today, for the consecutive-days rules.
        TimeSpan totalSinceStartOfYesterday = totalSinceTodayStartUtc - TimeSpan.FromDays(1);
		
		// A sessionEndTime of 0 means no end was ever stored, which restarts the streak at 1.
		bool early = m_playerProfile.AnalyticsInfo.sessionEndTime == 0;
		
        // A last session that ended before yesterday's start restarts the streak at 1. One that
        // ended yesterday adds 1. One that ended today leaves the streak unchanged.
        if( early || (totalSinceStartOfYesterday.TotalSeconds > m_playerProfile.AnalyticsInfo.sessionEndTime) )
        {
            m_playerProfile.AnalyticsInfo.consecutiveDatePlayed = 1;
        }
        else if (totalSinceTodayStartUtc.TotalSeconds > m_playerProfile.AnalyticsInfo.sessionEndTime)
        {
            m_playerProfile.AnalyticsInfo.consecutiveDatePlayed++;
        }

        // With no sessions counted yet, today's start is stored first, so the comparison below
        // increments the count to 1.
        if (m_playerProfile.AnalyticsInfo.sessionTodayCount == 0)
        {
            m_playerProfile.AnalyticsInfo.TodayStartTime = (int)totalSinceTodayStart.TotalSeconds;
        }

        // A stored day start equal to today's means the session is on the same day, so the count
        // increments. A different stored day means a new day, and the count restarts at 1.
        if (m_playerProfile.AnalyticsInfo.TodayStartTime == (int)totalSinceTodayStart.TotalSeconds)
        {
            // Today started, count for session today increment normally
            ++m_playerProfile.AnalyticsInfo.sessionTodayCount;
        }
        else
        {
            // Otherwise set today start as current day start,
            // and reset current count to 1
            m_playerProfile.AnalyticsInfo.TodayStartTime = (int)totalSinceTodayStart.TotalSeconds;
            m_playerProfile.AnalyticsInfo.sessionTodayCount = 1;
        }

        // Steps back one day at a time until Monday, at most six steps. If today is Monday, dt
        // stays today; from a Thursday it takes three steps.
        var dt = System.DateTime.Today;
        while (dt.DayOfWeek != System.DayOfWeek.Monday)
        {
            dt = dt.Subtract(TimeSpan.FromDays(1));
        }
        // Converts that local Monday midnight to UTC seconds, matching the scale of
        // sessionEndTime.
        m_lastMondayTimeSecond = (int)dt.ToUniversalTime().Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime).TotalSeconds;
        if((m_playerProfile.AnalyticsInfo.sessionEndTime - m_lastMondayTimeSecond) < 0) // last logged out date is last monday, reset fans per week
        {
            m_playerProfile.AnalyticsInfo.totalFanThisWeek = 0;
        }

        // Set session start time
        SessionStartTime = System.DateTime.UtcNow;

        // Snapshots taken at session start; OnApplicationFocus refreshes them whenever focus
        // returns.
        m_energyAtStart = m_playerProfile.Energy;
        m_timeToGachaAtStart = m_playerProfile.TimeToGacha;
        // Reset here so the first event built afterwards gets e = 1.
        m_eventCountInSession = 0;
    }


    
    /// <summary>
    /// Turns an event value into text recursively. Dictionaries become one "  key = value" line per
    /// entry, each preceded by a newline; object arrays become "[a, b]"; null becomes "?". Example:
    /// an event with e = 1 and cur_dol = [5, 0] gives "\n  e = 1\n  cur_dol = [5, 0]".
    /// </summary>
    string EventToString(object obj)
    {
        if(obj == null)
        {
            return "?";
        }

        // Only IDictionary<string, object> matches here. Other dictionary types fall through to
        // ToString.
        if(obj is IDictionary<string, object>)
        {
            StringBuilder objString = new StringBuilder();
            foreach(KeyValuePair<string, object> element in (IDictionary<string, object>)obj)
            {
                objString.Append("\n");
                objString.AppendFormat("  {0} = {1}", element.Key, EventToString(element.Value));
            }
            
            return objString.ToString();
        }
        else if (obj is object[])
        {
            // The flag puts ", " between elements but not before the first one.
            StringBuilder objString = new StringBuilder();
            bool first = true;
            objString.Append("[");
            foreach(object element in (object[])obj)
            {
                if(first == false)
                {
                    objString.Append(", ");
                }
                else
                {
                    first = false;
                }
                
                objString.Append(EventToString(element));
            }
            
            objString.Append("]");           
            return objString.ToString();
        }
        else
        {
            return obj.ToString();
        }
    }

    /// <summary>
    /// Splits on '.' and parses every part with int.Parse, so the array length equals the number of
    /// parts: "1.2.3" gives {1, 2, 3} and "1.2" gives {1, 2}. A part that is not an integer, such
    /// as "1.2b", throws FormatException.
    /// </summary>
    public static object[] ConvertToThreeArray(string input_string)
    {
        string[] split_string_array = input_string.Split('.');
        object[] version_number_array = new object[split_string_array.Length];
        for (int i = 0; i < split_string_array.Length; ++i)
        {
            version_number_array[i] = int.Parse(split_string_array[i]);
        }
       
        return version_number_array;
    }
}
