/*
 * Tracks every scene the game knows about in a list of ManagedScene entries, each with a priority,
 * and loads the unloaded ones one at a time, picking the highest-ranked entry next. SwitchTo makes
 * a scene current, and SetScenePriorities then demotes the other entries to PendingDiscard and
 * raises the scenes that the current package lists as caches. When a streamed scene's ScenePackage
 * calls RegisterScene, its entry is bound to that package and the next load can start. Once every
 * Current, Permanent and RequiredByCurrent entry has a package, TransitionIfRequirementsLoaded
 * runs TransitionTo, either at once or on the next music beat.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using BRIBERO;
using BRIBERO.Sound;
using BRIBERO.AssetBundles;
using System.Collections;
using System.Collections.Generic;
using Zenject;
using SeldeVik;

/// <summary>
/// Reached by other scripts through Singleton&lt;ScenePackageManager&gt;.Instance, so the registry
/// and transition state below are shared by all callers.
/// </summary>
public class ScenePackageManager : Singleton<ScenePackageManager>
{
    /// <summary>
    /// Registry of every known scene, searched linearly on m_identifier where the first match wins;
    /// AddSceneToManagedList keeps the names unique.
    /// </summary>
    private List<ManagedScene>              m_managedScenes = new List<ManagedScene>();
    /// <summary>
    /// Scenes queued by PushNextScene and popped by SwitchToNextScene, the last one pushed coming
    /// out first.
    /// </summary>
    private Stack<string>                   m_sceneStack    = new Stack<string>();
    /// <summary>
    /// Handle of the load started by AsyncSwitchTo; it is non-null only while that load runs, and
    /// IsStreaming also reports it.
    /// </summary>
    private AsyncOperation                  m_streamingAsync;
    /// <summary>
    /// Identifier of the scene most recently activated by EnableManagedScene; it is cleared when
    /// that same scene is deactivated.
    /// </summary>
    private string                          m_lastEnabledManagedScene = string.Empty;
    [Inject]
    private Match3Objectives                m_match3Objectives;

    /// <summary>
    /// Placeholder names such as &lt;DANCE_ANIMS_SCENE&gt; mapped to real scene identifiers;
    /// CheckForVariables resolves them and SetVariableScene replaces them.
    /// </summary>
    private Dictionary<string, string>      m_variableSceneNames = new Dictionary<string, string>();

    /// <summary>
    /// Entry being shown or switched to; GetCurrentSceneName and ReturningToRedRoom dereference it,
    /// so it must be set before they run.
    /// </summary>
    private ManagedScene                    m_currentScene;
    /// <summary>
    /// Previous current entry, which TransitionTo sends TransitionOut; UnregisterScene clears it
    /// when its package goes away, so that call never reaches a removed package.
    /// </summary>
    private ManagedScene                    m_leavingScene;
    /// <summary>
    /// Set when a Current package registers; it makes later registrations retry the transition
    /// check until TransitionIfRequirementsLoaded finds every requirement loaded and clears it.
    /// </summary>
    private bool                            m_transitionCheckOnPackageLoad;

    private FtueStoreState.FTUEState        m_ftueStateAtSwitch;

    /// <summary>
    /// Armed when a transition should wait for the music beat; SyncBeatCallback or the five-second
    /// timeout in Update then calls TransitionTo and disarms it.
    /// </summary>
    private bool                            m_allowOnBeatTransition;
    private float                           m_timeSinceBeatTransition;
    /// <summary>
    /// Created when a newly registered current package asks to be hidden while streaming, and
    /// restored and dropped just before the transition.
    /// </summary>
    private HideSceneWhileStreaming         m_sceneLoadingBlock;

    /// <summary>
    /// Set or cleared by ReturningToRedRoom during SwitchTo.
    /// </summary>
    public bool                             m_returningToRedRoom;

    [HideInInspector] public EventManager   m_eventManager = new EventManager();

    /// <summary>
    /// Raised from RegisterScene when m_preloadsDemanded drops back to zero, that is, when the last
    /// demanded preload has arrived.
    /// </summary>
    public event                            Action OnPreloadDemandedComplete;
    /// <summary>
    /// Count of demands made through DemandPreloadedScene that have not yet been matched by a
    /// demanded package registering.
    /// </summary>
    private int                             m_preloadsDemanded;


    /// <summary>
    /// Load rank used by CheckPendingList: higher numbers stream first, and equal ranks fall back
    /// to list order. Every priority stored on an entry needs a key here, or the lookup throws
    /// KeyNotFoundException. Example: with an unloaded Preload entry (3) and an unloaded Current
    /// entry (5), the Current one loads first.
    /// </summary>
    private Dictionary<ScenePackage.PriorityType, int>  m_priorityOrder = new Dictionary<ScenePackage.PriorityType, int>() {
        { ScenePackage.PriorityType.NotRequired,                    0},
        { ScenePackage.PriorityType.PendingDiscard,                 1},
        { ScenePackage.PriorityType.NotYetRegistered,               2},
        { ScenePackage.PriorityType.PreloadPermanent,               3},
        { ScenePackage.PriorityType.Preload,                        3},
        { ScenePackage.PriorityType.RequiredByCurrent,              4},
        { ScenePackage.PriorityType.PreloadPermanentDemanded,       4},
        { ScenePackage.PriorityType.PreloadDemanded,                4},
        { ScenePackage.PriorityType.Current,                        5},
        { ScenePackage.PriorityType.Permanent,                      6},
    };

    /*** INTERNAL SUBCLASSES ***/
    public class ManagedScene
    {
        /// <summary>
        /// One registry entry. m_package stays null until the loaded scene's package registers,
        /// m_streaming is true only between CheckPendingList starting the load and RegisterScene,
        /// and m_priority can change at any of these stages.
        /// </summary>
        public string                       m_identifier;
        public ScenePackage.PriorityType    m_priority;
        public ScenePackage                 m_package;
        public bool                         m_streaming;
    }

    /*** PUBLIC FUNCTIONS ***/
    void Start()
    {
        // Default for the dance placeholder; SetVariableScene can replace it later.
        m_variableSceneNames["<DANCE_ANIMS_SCENE>"] = "DanceScene_QS";
    }

    /// <summary>
    /// Subscribed here and removed in OnDisable, so a disabled manager receives no beat or blur
    /// callbacks.
    /// </summary>
    void OnEnable()
    {
        MusicCallbackListener.OnMusicSyncBeat       += SyncBeatCallback;
        LoadingBackgroundScript.OnBlurScreenActivated += BlurScreenActivationCallback;
    }

    void OnDisable()
    {
        MusicCallbackListener.OnMusicSyncBeat       -= SyncBeatCallback;
        LoadingBackgroundScript.OnBlurScreenActivated -= BlurScreenActivationCallback;
    }

    /// <summary>
    /// Drops every entry, the stack and both current references; the objects of scenes that are
    /// already loaded are not touched here.
    /// </summary>
    public void Reset()
    {
        m_managedScenes = new List<ManagedScene>();
        m_sceneStack    = new Stack<string>();
        m_currentScene  = null;
        m_leavingScene  = null;
    }

    /// <summary>
    /// On each frame this completes the deferred disabling of newly loaded packages, ticks the
    /// loaded packages, restarts streaming if a wanted scene is still unloaded, and times out a
    /// pending beat transition.
    /// </summary>
    void Update()
    {
        if (m_managedScenes != null)
        {
            bool                    foundPendedPackage                          = false;
            bool                    foundStreamingPackage                       = false;

            for (int i = 0; i < m_managedScenes.Count; ++i)
            {
                ScenePackage        scenePackage                                = m_managedScenes[i].m_package;

                // An entry with no package is either loading or waiting. Waiting entries that are
                // still wanted (neither NotRequired nor PendingDiscard) trigger CheckPendingList,
                // but only when no load is running, since only one scene streams at a time.
                if (scenePackage == null)
                {
                    if (m_managedScenes[i].m_streaming)
                    {
                        foundStreamingPackage                                   = true;
                    }
                    if (m_managedScenes[i].m_priority != ScenePackage.PriorityType.NotRequired
                        && m_managedScenes[i].m_priority != ScenePackage.PriorityType.PendingDiscard
                        && !m_managedScenes[i].m_streaming)
                    {
                        foundPendedPackage                                      = true;
                    }
                }
                else
                {
                    // Packages flagged to start disabled are switched off with setup true, so no
                    // analytics fire, and the flag is cleared so this happens only on their first
                    // frame.
                    if (m_managedScenes[i].m_package.m_startDisabled)
                    {
                        EnableManagedScene(m_managedScenes[i].m_identifier, false, true);
                        m_managedScenes[i].m_package.m_startDisabled            = false;
                    }
                    scenePackage.UpdateAlways();
                }
            }
            if (foundPendedPackage && !foundStreamingPackage)
            {
                CheckPendingList();
            }
        }

        if (m_allowOnBeatTransition)
        {
            // Fallback if no beat arrives: after 5 seconds of waiting the transition runs anyway.
            float                   transitionCancelDelay                       = 5.0f;
            m_timeSinceBeatTransition                                           += Time.deltaTime;

            if (m_timeSinceBeatTransition >= transitionCancelDelay)
            {
                m_allowOnBeatTransition                                         = false;
                TransitionTo(m_currentScene);
            }
        }
    }

    /// <summary>
    /// Takes a loaded package whose GameObject name is its scene identifier; a package with no
    /// entry is added as Current. The entry is bound to the package, its streaming flag is cleared,
    /// and its priority is copied onto the package.
    /// </summary>
    public void RegisterScene(ScenePackage scenePackage)
    {
        ManagedScene            managedScene                                    = IsSceneManaged(scenePackage.gameObject.name);

        if (managedScene == null)
        {
            AddSceneToManagedList(scenePackage.gameObject.name, ScenePackage.PriorityType.Current);
            managedScene                                                        = IsSceneManaged(scenePackage.gameObject.name);
        }
        scenePackage.Priority                                                   = managedScene.m_priority;
        managedScene.m_streaming                                                = false;
        managedScene.m_package                                                  = scenePackage;

        switch (scenePackage.Priority)
        {
            // A current scene arriving makes the old one the leaving scene, and priorities are
            // rebuilt around it; SetScenePriorities also starts the next load because this entry
            // no longer streams.
            case ScenePackage.PriorityType.Current:

                if (scenePackage.m_hideSceneWhenStreaming)
                {
                    m_sceneLoadingBlock = new HideSceneWhileStreaming(managedScene.m_package.gameObject);
                }
                m_leavingScene                                                  = m_currentScene;
                m_currentScene                                                  = managedScene;
                SetScenePriorities();
                m_transitionCheckOnPackageLoad                                  = true;
                break;
            case ScenePackage.PriorityType.PreloadDemanded:
            case ScenePackage.PriorityType.PreloadPermanentDemanded:
                // Example: two demands give a count of 2; the first demanded package to register
                // leaves 1, and the second leaves 0 and raises OnPreloadDemandedComplete.
                m_preloadsDemanded--;
                if (m_preloadsDemanded == 0 && OnPreloadDemandedComplete != null)
                {
                    OnPreloadDemandedComplete();
                }
                break;
        }

        // The transition is retried only for packages that can complete the current scene's
        // requirements, or while a check is pending.
        if (scenePackage.Priority == ScenePackage.PriorityType.Current
            || scenePackage.Priority == ScenePackage.PriorityType.RequiredByCurrent
            || m_transitionCheckOnPackageLoad)
        {
            StartCoroutine(TransitionIfRequirementsLoaded());
        }
    }

    /// <summary>
    /// Forgets a package being unloaded by clearing the current and leaving references to it and
    /// then removing its entry. Only an entry with a bound package is matched; if none matches,
    /// Remove(null) leaves the list unchanged.
    /// </summary>
    public void UnregisterScene(ScenePackage scenePackage)
    {
        if (m_currentScene != null && scenePackage == m_currentScene.m_package)
        {
            m_currentScene                                                      = null;
        }
        if (m_leavingScene != null && scenePackage == m_leavingScene.m_package)
        {
            m_leavingScene                                                      = null;
        }

        ManagedScene            managedScene                                    = IsSceneLoaded(scenePackage.gameObject.name);

        m_managedScenes.Remove(managedScene);
    }

    public void PushNextScene(string sceneName)
    {
        m_sceneStack.Push(sceneName);
    }

    /// <summary>
    /// Empties the queue, so the next SwitchToNextScene goes to MapScene.
    /// </summary>
    public void ClearSceneStack()
    {
        string                  currentTopScene                             = m_sceneStack.Count > 0 ? m_sceneStack.Peek() : "(none)";
        m_sceneStack.Clear();
    }

    //This will cause either a transition to a loaded scene on the stack or a request to load the next
    //scene if one is present. If it's the end of hte stack the next toplevel scene will be loaded
    public void SwitchToNextScene()
    {
        // An empty stack falls back to MapScene.
        if (m_sceneStack.Count == 0)
        {
            SwitchTo("MapScene");
        }
        else
        {
            string              nextSceneName                               = m_sceneStack.Pop();
            SwitchTo(nextSceneName);
        }
    }

    /// <summary>
    /// Shows or hides the root object of an already loaded scene. Nothing happens for unknown or
    /// unloaded scenes, or when the object is already in the requested state, and with setup true
    /// no transition analytics are sent.
    /// </summary>
    public void EnableManagedScene(string sceneName, bool enabled,bool setup = false)
    {
        string                  actualSceneName                             = CheckForVariables(sceneName);
        ManagedScene            managedScene                                = IsSceneManaged(actualSceneName);

        if (managedScene != null
            && managedScene.m_package != null
            && managedScene.m_package.gameObject.activeSelf != enabled)
        {

            if (!setup)
            {
                if (enabled)
                {
                    // Enabling counts as entering sceneName from the current scene, while
                    // disabling counts as going from sceneName to the current scene, so the
                    // argument order flips.
                    TransitionAnalytics(GetCurrentSceneName(), sceneName);
                }
                else
                {
                    TransitionAnalytics(sceneName, GetCurrentSceneName());
                }
            }

            //Update the last enabled managed scene
            if (enabled)
            {
                m_lastEnabledManagedScene                                   = managedScene.m_identifier;
            }
            else if (m_lastEnabledManagedScene == managedScene.m_identifier)
            {
                m_lastEnabledManagedScene                                   = string.Empty;
            }

            managedScene.m_package.gameObject.SetActive(enabled);
        }
    }

    /// <summary>
    /// Applies or removes lightmaps through the scene's AssignLightmap component, if it has one,
    /// and ignores unknown scenes. The entry must have a package bound, because its GameObject is
    /// read directly.
    /// </summary>
    public void EnableLightmapsManagedScene(string sceneName, bool enabled)
    {
        string                  actualSceneName                             = CheckForVariables(sceneName);
        ManagedScene            managedScene                                = IsSceneManaged(actualSceneName);
        if(managedScene != null)
        {
            AssignLightmap assignLightMap = managedScene.m_package.gameObject.GetComponent<AssignLightmap>();
            if (assignLightMap != null)
            {
                if(enabled)
                {
                    assignLightMap.AssignLightmaps();
                }
                else
                {
                    assignLightMap.Destroy();
                }
            }
        }
    }

    /// <summary>
    /// Copies the pairs into a dictionary, where a repeated key keeps its last value. When
    /// DeltaDNA.DDNA.Instance tests true the event goes to AnalyticsManager; otherwise it is stored
    /// in GlobalObjectLoader.m_pendingOm under its event name, and a later event with the same name
    /// replaces it.
    /// </summary>
    void SendTransitionAnalytics(string eventName, KeyValuePair<string, string>[] analuticsData)
    {
        var data = new Dictionary<string, object>();
        for (int i = 0; i < analuticsData.Length; i++)
        {
            data[analuticsData[i].Key] = analuticsData[i].Value;
        }

        if(DeltaDNA.DDNA.Instance)
            AnalyticsManager.Instance.SendAnalytics(eventName, data);
        else
        {
            GlobalObjectLoader.m_pendingOm[eventName] = data;
        }


    }

    /// <summary>
    /// Sends an exit event for the scene being left and an enter event, tagged with current_screen,
    /// for the target, and both can fire. Example: going from TVScreen to DressingRoom_Previs sends
    /// exitTV, then enterDressingRoom with current_screen TVScreen. Other names send nothing.
    /// </summary>
    public void TransitionAnalytics(string currentSceneName, string targetSceneName)
    {
        switch (currentSceneName)
        {
            case "TVScreen":
                SendTransitionAnalytics("exitTV", new KeyValuePair<string, string>[]
                {
              
                });
                break;
            case "DressingRoom_Previs":
                SendTransitionAnalytics("exitDressingRoom", new KeyValuePair<string, string>[]
                {
               
                });
                break;
        }

        switch (targetSceneName)
        {
            case "TVScreen":
                SendTransitionAnalytics("enterTV", new KeyValuePair<string, string>[]
                {
                new KeyValuePair<string, string>("current_screen",currentSceneName)
                });
                break;
            case "DressingRoom_Previs":
                SendTransitionAnalytics("enterDressingRoom", new KeyValuePair<string, string>[]
                {
                     new KeyValuePair<string, string>("current_screen",currentSceneName)
                });
                break;
            case "LeaderboardsScene":
                SendTransitionAnalytics("enterLeaderboard", new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("current_screen",currentSceneName)
                });
                break;
            case "WardrobeScene":
                SendTransitionAnalytics("enterWardrobe", new KeyValuePair<string, string>[]
                {
                     new KeyValuePair<string, string>("current_screen",currentSceneName)
                });
                break;
        }
    }

    /// <summary>
    /// Case-insensitive prefix test, so match3_level and Match3Intro both count.
    /// </summary>
    public static bool IsMatch3Scene(string sceneID)
    {
        return sceneID.StartsWith("Match3", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sets m_returningToRedRoom from the current scene before that scene changes. Leaving a Match3
    /// scene or DilemmaScene for MapScene or LeaderboardsScene sets it, going from
    /// LeaderboardsScene to MapScene keeps its value, and any other switch clears it. Example:
    /// Match3A to LeaderboardsScene sets it, and the following move to MapScene leaves it true.
    /// </summary>
    private void ReturningToRedRoom(string destination)
    {
        if (destination == "MapScene" || destination == "LeaderboardsScene")
        {
            if (IsMatch3Scene(m_currentScene.m_identifier) || m_currentScene.m_identifier == "DilemmaScene")
            {
                m_returningToRedRoom = true;
                return;
            }
        }

        if (destination == "MapScene" && m_currentScene.m_identifier == "LeaderboardsScene")
        {
            
        }
        else
        {
            m_returningToRedRoom = false;
        }

        
    }

    /// <summary>
    /// Makes sceneName the current scene. Analytics use the raw name and the old current scene, so
    /// m_currentScene must already be set, and placeholders are resolved before the lookup.
    /// </summary>
    public void SwitchTo(string sceneName)
    {
        BratazoHelper.VisitScreen(sceneName, "ScenePackageManager");
        TransitionAnalytics(GetCurrentSceneName(), sceneName);

        string                  actualSceneName                                 = CheckForVariables(sceneName);

        ReturningToRedRoom(actualSceneName);

        m_ftueStateAtSwitch                                                     = FtueStoreState.GetSuperState();

        ManagedScene            managedScene                                    = IsSceneManaged(actualSceneName);

        // Already loaded: swap the current and leaving entries, rebuild priorities, tell the
        // loading screen and try to transition.
        if (managedScene != null && managedScene.m_package != null)
        {

            m_leavingScene                                                      = m_currentScene;
            m_currentScene                                                      = managedScene;
            SetScenePriorities();

            GameManager.Instance.m_loadingScreenManager.SceneLoadingBeginNotify(m_currentScene.m_identifier, m_currentScene.m_priority);

            StartCoroutine(TransitionIfRequirementsLoaded());
        }
        else if (managedScene != null && managedScene.m_streaming)
        {
            // Already loading: marking the entry Current makes RegisterScene treat it as the new
            // current scene when it arrives.
            managedScene.m_priority                                             = ScenePackage.PriorityType.Current;
        }
        else if (managedScene != null) // Managed but not yet loaded or streaming, and not currently waiting for anything - just force it to load
        {
            // CheckPendingList loads the highest-ranked unloaded entry, so an unloaded Permanent
            // entry (rank 6) would still load before this one.
            managedScene.m_priority                                             = ScenePackage.PriorityType.Current;
            CheckPendingList();
        }
        else
        {
            // Unknown scene: it is added as Current, so it becomes current through RegisterScene
            // once its package registers.
            AddSceneToManagedList(actualSceneName, ScenePackage.PriorityType.Current);
            CheckPendingList();
        }

        RenderPerformance performance = RenderPerformance.Instance;

    }

    /// <summary>
    /// Performs the switch using the m_currentScene and m_leavingScene fields. Entries still
    /// PendingDiscard are first marked NotRequired on both the entry and its package, then the
    /// leaving package transitions out and the current one transitions in.
    /// </summary>
    public void TransitionTo(ManagedScene managedScene)
    {
#region OnTransitionOut
        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            ManagedScene m = m_managedScenes[i];
            if (m.m_priority == ScenePackage.PriorityType.PendingDiscard)
            {
                m.m_priority = ScenePackage.PriorityType.NotRequired;

                if (m.m_package)
                {
                    m.m_package.Priority = ScenePackage.PriorityType.NotRequired;
                }
            }
        }

        if (m_leavingScene != null)
        {
            m_leavingScene.m_package.TransitionOut();
        }
#endregion

        if (m_currentScene != null)
        {
            // The Unity scene must be loaded under the same name as the identifier for this lookup
            // to find it.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(m_currentScene.m_identifier));
            
            // Every active EnableScene component is asked to enable its scenes before the current
            // package transitions in.
            foreach (EnableScene lc in FindObjectsOfType<EnableScene>())
            {
                lc.EnableScenes();
            }

            m_currentScene.m_package.TransitionIn();

            if (GameManager.Instance.m_loadingScreenManager != null)
            {
                GameManager.Instance.m_loadingScreenManager.SceneLoadingEndNotify(m_currentScene.m_identifier);
            }
        }
    }

    /// <summary>
    /// Returns the first entry with this identifier that has a bound package, or null.
    /// </summary>
    public ManagedScene IsSceneLoaded(string sceneName)
    {
        if (m_managedScenes == null)
        {
            return null;
        }

        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            if (m_managedScenes[i].m_identifier == sceneName && m_managedScenes[i].m_package != null)
            {
                return m_managedScenes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first entry with this identifier, whether loaded, loading or only waiting, or
    /// null. Identifiers are compared exactly, so callers resolve placeholders first.
    /// </summary>
    public ManagedScene IsSceneManaged(string sceneName)
    {
        if (m_managedScenes == null)
        {
            return null;
        }

        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            if (m_managedScenes[i].m_identifier == sceneName)
            {
                return m_managedScenes[i];
            }
        }
        return null;
    }

    /*** PRIVATE FUNCTIONS ***/
    private void SyncBeatCallback(System.Object cookie, System.Object callbackInfo)
    {
        if (m_allowOnBeatTransition)
        {
            TransitionTo(m_currentScene);
            m_allowOnBeatTransition                                             = false;
        }
    }

    private void BlurScreenActivationCallback()
    {
        DisablePendingDiscardScenesIfBlurActive();
    }

    /// <summary>
    /// While the loading blur covers the screen, hides every loaded PendingDiscard package so the
    /// old scenes stop showing; without the blur nothing changes.
    /// </summary>
    private void DisablePendingDiscardScenesIfBlurActive()
    {
        if(LoadingBackgroundScript.BlurScreenActive)
        {
            for (int i = 0; i < m_managedScenes.Count; ++i)
            {
                ManagedScene m = m_managedScenes[i];
                if (m.m_priority == ScenePackage.PriorityType.PendingDiscard && m.m_package != null)
                {
                    m.m_package.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing until every required scene is loaded, and a later RegisterScene starts it
    /// again. Once they are, it waits for current-scene character streaming and any leaderboard
    /// harvest, unhides a scene that was hidden while streaming, then either transitions
    /// immediately or arms a beat transition.
    /// </summary>
    private IEnumerator TransitionIfRequirementsLoaded()
    {
        if (AreRequirementsLoaded())
        {
            m_transitionCheckOnPackageLoad           = false;
            // The beat is used only if the current package allows beat entry, the leaving package
            // (when present) allows beat exit, and a music track is playing.
            bool beatSupport = true;
            if (m_currentScene != null)
            {
                if (!m_currentScene.m_package.m_transitionInOnBeat)
                {
                    beatSupport = false;
                }
                while (RelevantCharactersAreStreaming())
                {
                    yield return null;
                }

                while(GalvodorApiLeaderboard.AttemptingHarvest)
                {   
                    yield return null;
                }

                if (m_sceneLoadingBlock != null)
                {
                    m_sceneLoadingBlock.RestoreAllAndClear();
                    m_sceneLoadingBlock = null;
                }
            }
            if (m_leavingScene != null && m_leavingScene.m_package  && !m_leavingScene.m_package.m_transitionOutOnBeat)
            {
                beatSupport = false;
            }

            if (beatSupport && EnsureMusic.IsPlayingTrack())
            {
                m_allowOnBeatTransition = true;
                m_timeSinceBeatTransition = 0.0f;
            }
            else
            {
                TransitionTo(m_currentScene);
                // After transitioning, waits while Unity unloads assets that are no longer
                // referenced.
                yield return Resources.UnloadUnusedAssets();
            }
        }
    }

    /// <summary>
    /// Returns false while any Current, Permanent or RequiredByCurrent entry has no package, and
    /// entries still loading count as missing. An empty list returns true.
    /// </summary>
    private bool AreRequirementsLoaded()
    {
        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            ManagedScene m = m_managedScenes[i];
            if(m.m_package == null)
            {
                switch (m.m_priority)
                {
                    case ScenePackage.PriorityType.Current:
                    case ScenePackage.PriorityType.Permanent:
                    case ScenePackage.PriorityType.RequiredByCurrent:
                        return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Rebuilds priorities around m_currentScene, which must have a package. Each entry other than
    /// the Permanent, PreloadPermanent and PreloadPermanentDemanded kinds is first demoted to
    /// PendingDiscard, then the current package's cache list raises the scenes it needs, and
    /// finally the current entry is made Current.
    /// </summary>
    private void SetScenePriorities()
    {
        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            ManagedScene m = m_managedScenes[i];
            switch (m.m_priority)
            {
                case ScenePackage.PriorityType.Permanent:
                case ScenePackage.PriorityType.PreloadPermanent:
                case ScenePackage.PriorityType.PreloadPermanentDemanded:
                    continue;
                default:
                    m.m_priority = ScenePackage.PriorityType.PendingDiscard;
                    break;
            }
        }

        // Example: current scene A lists B as RequiredByCurrent while old scene C is loaded. C
        // ends as PendingDiscard, B as RequiredByCurrent and A as Current, and CheckPendingList
        // streams B if it is not loaded yet.
        if (m_currentScene.m_package.m_cacheScenes != null)
        {
            for (int i = 0; i < m_currentScene.m_package.m_cacheScenes.Length; ++i)
            {
                ScenePackage.CacheScene c = m_currentScene.m_package.m_cacheScenes[i];

                bool check = true;

                // In Match3 scenes each cache entry can be skipped depending on the core loop
                // type; other loop types keep every entry.
                if (IsMatch3Scene(m_currentScene.m_identifier))
                {
                    switch (GameManager.Instance.CoreLoopType)
                    {
                        case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
                            {
                                check = c.m_neededInTraining;
                                break;
                            }
                        case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                            {
                                check = c.m_neededInRehearsal;
                                break;
                            }
                        case GameManager.CoreLoopTypeEnum.FullDanceShow:
                            {
                                check = c.m_neededInLiveShow;
                                break;
                            }
                    }
                }

                if (!check)
                {
                    continue;
                }

                string identifier = c.m_identifier;
                identifier = CheckForVariables(identifier);
                ManagedScene managed = IsSceneManaged(identifier);

                ScenePackage.PriorityType priority = c.m_priority;

                // During FTUE a set m_ftuePriority replaces the base priority, and the first
                // matching state range replaces both.
                if (FtueStoreState.IsInFTUE())
                {
                    if (c.m_ftuePriority != ScenePackage.PriorityType.NotSet)
                    {
                        priority = c.m_ftuePriority;
                    }

                    if (c.m_ftueStatePriorities != null && FtueStoreState.Instance != null)
                    {
                        for (int j = 0; j < c.m_ftueStatePriorities.Length; ++j)
                        {
                            if (FtueStoreState.Instance.IsFtueInStateRange(c.m_ftueStatePriorities[j].m_state, c.m_ftueStatePriorities[j].m_endState))
                            {
                                priority = c.m_ftueStatePriorities[j].m_priority;
                                break;
                            }
                        }
                    }
                }

                // Loaded entries also pass the priority to their package, while loading or waiting
                // entries only store it. A scene that is not yet known is added unless its
                // priority is NotRequired.
                if (managed != null && managed.m_package != null)
                {
                    managed.m_priority = priority;
                    managed.m_package.Priority = priority;
                }
                else if (managed != null && managed.m_streaming)
                {
                    managed.m_priority = priority;
                }
                else if (managed != null)
                {
                    managed.m_priority = priority;
                }
                else if (priority != ScenePackage.PriorityType.NotRequired)
                {
                    AddSceneToManagedList(identifier, priority);
                }
            }
        }

        // Set after the cache loop, so a cache list that names the current scene cannot lower it.
        m_currentScene.m_priority = ScenePackage.PriorityType.Current;

        // Copies each entry's final priority onto its loaded package, including the PendingDiscard
        // ones.
        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            ManagedScene n = m_managedScenes[i];

            if (n.m_package)
            {
                n.m_package.Priority = n.m_priority;
            }
        }

        DisablePendingDiscardScenesIfBlurActive();
        // Starts the next load if nothing is streaming.
        CheckPendingList();
    }

    /// <summary>
    /// Adds a new entry with this priority that is not streaming. An existing entry is returned
    /// unchanged and keeps its own priority.
    /// </summary>
    public ManagedScene AddSceneToManagedList(string sceneIdentifier, ScenePackage.PriorityType priority)
    {
        ManagedScene            m                                           = IsSceneManaged(sceneIdentifier);
        if (m != null)
        {
            return m;
        }

        m                                                                   = new ManagedScene();
        m.m_identifier                                                      = sceneIdentifier;
        m.m_priority                                                        = priority;
        m.m_streaming                                                       = false;
        m_managedScenes.Add(m);
        return m;                                                           
    }

    /// <summary>
    /// Starts loading at most one scene. It returns at once if any entry is streaming; otherwise it
    /// flags the highest-ranked entry without a package as streaming and begins AsyncSwitchTo for
    /// it. With no unloaded entries nothing happens.
    /// </summary>
    private void CheckPendingList()
    {
        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            if (m_managedScenes[i].m_streaming)
            {
                return;
            }
        }

        int             highestPriorityFound                                = int.MinValue;
        int             highestIndex                                        = -1;
        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            // The strict comparison keeps the earliest entry among equal ranks.
            if (m_managedScenes[i].m_package == null && (m_priorityOrder[m_managedScenes[i].m_priority] > highestPriorityFound))
            {
                highestPriorityFound                                        = m_priorityOrder[m_managedScenes[i].m_priority];
                highestIndex                                                = i;
            }
        }

        if (highestIndex >= 0)
        {
            m_managedScenes[highestIndex].m_streaming                       = true;
            StartCoroutine(AsyncSwitchTo(m_managedScenes[highestIndex].m_identifier, m_managedScenes[highestIndex].m_priority));
        }
    }

    /// <summary>
    /// Notifies the loading screen, waits at least one frame and then for as long as
    /// provider.isAdShow is true, and then loads the scene through BundleManager. The streaming
    /// flag is cleared later by RegisterScene, not here.
    /// </summary>
    private IEnumerator AsyncSwitchTo(string sceneName, ScenePackage.PriorityType priority)
    {
        if (GameManager.Instance.m_loadingScreenManager != null)
        {
            GameManager.Instance.m_loadingScreenManager.SceneLoadingBeginNotify(sceneName, priority);
        }
        do
        {
            yield return null;
        }
        while (provider.isAdShow);
        m_streamingAsync = Singleton<BundleManager>.Instance.LoadLevelAsync(sceneName, true);
        yield return m_streamingAsync;
        m_streamingAsync                                                    = null;
    }
    
    public void SetVariableScene(string variable, string sceneName)
    {
        m_variableSceneNames[variable] = sceneName;
    }

    /// <summary>
    /// Identifiers starting with '&lt;' are looked up as placeholders, while unknown placeholders
    /// and ordinary names are returned unchanged. Example: &lt;DANCE_ANIMS_SCENE&gt; gives
    /// DanceScene_QS unless SetVariableScene has changed it.
    /// </summary>
    private string CheckForVariables(string identifier)
    {
        if (identifier[0] == '<' && m_variableSceneNames.ContainsKey(identifier))
        {
            return m_variableSceneNames[identifier];
        }
        return identifier;
    }

    public string GetCurrentSceneName()
    {
        return m_currentScene.m_identifier;
    }

    public string GetLastEnabledManagedScene()
    {
        return m_lastEnabledManagedScene;
    }

    /// <summary>
    /// Deactivates the current package's root object; the entry keeps its Current priority.
    /// </summary>
    public void HideCurrentScene()
    {
        if (m_currentScene == null)
        {
            return;
        }
        m_currentScene.m_package.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns true for unknown scenes and for waiting entries of lower priority. Returns false
    /// once the scene is loaded, already PreloadDemanded, or Current, RequiredByCurrent or
    /// Permanent.
    /// </summary>
    public bool CanBeDemanded(string sceneName)
    {
        string                  actualSceneName                             = CheckForVariables(sceneName);
        ManagedScene            managed                                     = IsSceneManaged(actualSceneName);
        if (managed != null && managed.m_package != null)
        {
            return false;
        }

        if (managed == null)
        {
            return true;
        }

        switch (managed.m_priority)
        {
            case ScenePackage.PriorityType.PreloadDemanded:
                return false;
            case ScenePackage.PriorityType.RequiredByCurrent:
            case ScenePackage.PriorityType.Current:
            case ScenePackage.PriorityType.Permanent:
                return false;
        }

        return true;
    }

    /// <summary>
    /// Raises a preload scene's priority so it loads sooner. Returns true only if the scene is
    /// already loaded and false otherwise; when a new demand is recorded, m_preloadsDemanded grows
    /// and RegisterScene later counts it down.
    /// </summary>
    public bool DemandPreloadedScene(string sceneName)
    {
        string                  actualSceneName                             = CheckForVariables(sceneName);
        ManagedScene            managed                                     = IsSceneManaged(actualSceneName);
        if (managed != null && managed.m_package != null)
        {
            return true;
        }

        if (managed == null)
        {
            managed                                                         = AddSceneToManagedList(actualSceneName, ScenePackage.PriorityType.Preload);
        }
        switch (managed.m_priority)
        {
            case ScenePackage.PriorityType.Preload:
                managed.m_priority                                          = ScenePackage.PriorityType.PreloadDemanded;
                break;
            case ScenePackage.PriorityType.PreloadPermanent:
                managed.m_priority                                          = ScenePackage.PriorityType.PreloadPermanentDemanded;
                break;
            // Already demanded, so no second count is added.
            case ScenePackage.PriorityType.PreloadDemanded:
            case ScenePackage.PriorityType.PreloadPermanentDemanded:
                return false;
            case ScenePackage.PriorityType.RequiredByCurrent:
            case ScenePackage.PriorityType.Current:
            case ScenePackage.PriorityType.Permanent:
                Debug.LogError("Demand Preloaded Scene called on higher-priority non-preload scene " + managed.m_identifier + " of priority " + managed.m_priority + " (Ignoring)");
                break;
            default:
                Debug.LogError("Demand Preloaded Scene called on non-preload scene " + managed.m_identifier + " of priority " + managed.m_priority + " (Setting to PreloadDemanded)");
                managed.m_priority                                          = ScenePackage.PriorityType.PreloadDemanded;
                break;
        }
        m_preloadsDemanded++;
        CheckPendingList();

        return false;
    }

    /// <summary>
    /// Marks every Preload and PreloadDemanded entry NotRequired, on the entry and on any loaded
    /// package, and calls that package's UpdateAlways straight away. Permanent preloads are left
    /// alone, and the matches are gathered before any of them is changed.
    /// </summary>
    public void UnloadPreloadScenes(bool setUnrequired)
    {
        bool SceneContinueLoadingNextAvailble = false;
        List<ManagedScene>      islands                                     = new List<ManagedScene>();
        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            switch (m_managedScenes[i].m_priority)
            {
                case ScenePackage.PriorityType.Preload:
                case ScenePackage.PriorityType.PreloadDemanded:
                    islands.Add(m_managedScenes[i]);
                    break;
            }
        }

        foreach (ManagedScene m in islands)
        {
            string              sceneID                                     = m.m_identifier;


            m.m_priority                                                    = ScenePackage.PriorityType.NotRequired;
            if (m.m_package != null)
            {
                m.m_package.Priority                                        = ScenePackage.PriorityType.NotRequired;
                m.m_package.UpdateAlways();
            }
            if (!setUnrequired)
            {
                AddSceneToManagedList(sceneID, ScenePackage.PriorityType.Preload);
                SceneContinueLoadingNextAvailble = true;
            }
        }

        // If we didn't manage to un-pend the scene, check the pending list to see if theres anything else to load or keep
        if (SceneContinueLoadingNextAvailble)
        {
            CheckPendingList();
        }
    }


    /// <summary>
    /// Whether any of the scenes are currently streaming
    /// </summary>
    /// <returns>true if any scenes are streaming</returns>
    public bool IsStreaming()
    {
        for (int i = 0; i < m_managedScenes.Count; ++i)
        {
            if (m_managedScenes[i].m_streaming)
            {
                return true;
            }
        }

        // A running load handle also counts, even when no entry is flagged as streaming.
        return (m_streamingAsync != null);
    }

    /// <summary>
    /// True if any streaming character sits in a Current, RequiredByCurrent or Permanent scene;
    /// characters in other scenes, including demanded preloads, do not hold up a transition. Each
    /// character's scene must have a managed entry.
    /// </summary>
    public bool RelevantCharactersAreStreaming()
    {
        List<CharacterCustomisation> characters = CharacterCustomisation.CurrentlyStreaming;
        for(int i = 0; i < characters.Count; ++i)
        {
            string scene = characters[i].gameObject.scene.name;
            ManagedScene managed = Singleton<ScenePackageManager>.Instance.IsSceneManaged(scene);

            switch(managed.m_priority)
            {
                case ScenePackage.PriorityType.Current:
                case ScenePackage.PriorityType.RequiredByCurrent:
                case ScenePackage.PriorityType.Permanent:
                return true;

                case ScenePackage.PriorityType.PreloadDemanded:
                case ScenePackage.PriorityType.PreloadPermanentDemanded:
                    break;
            }
        }

        return false;
    }
}
