/*
 * Decides which of two overlay canvases is visible, a full loading canvas or a preload-demand
 * canvas, from two flags that each path updates before calling EnableLoadingCanvasses. Scene load
 * begin and end notifications raise and clear the loading flag for scenes listed as needing a
 * spinner, and game events toggle the preload flag. UnloadToSite starts a frame-counted sequence
 * in Update that unloads asset bundles and then opens an external URL. When the app regains focus
 * after such an unload, the bundles are loaded again behind the loading canvas.
 */
using System.Collections;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using BRIBERO;
using BRIBERO.AssetBundles;

public class LoadingScreenManager : BaseBehavior
{
    // Canvas management, stream calls for prefabs to be spawned from..
    [SerializeField]
    public GameObject m_loadingCanvasObj;
    [SerializeField]
    public GameObject m_preloadDemandCanvasObj;

    /// <summary>
    /// Records the scenes loaded during to show a loading spinner.
    /// </summary>
    [SerializeField]
    private HashSet<string> m_scenesRequiringSpinner;

    /// <summary>
    /// Remembers what scene is currently set to show the loading layer.
    /// </summary>
    private string m_currentlyLoading;
    private BundleLoadOperation m_loadOperation;
    /// <summary>
    /// Set by UnloadBundles and cleared only after OnApplicationFocus has reloaded the bundles;
    /// AreBundlesLoaded reports its inverse.
    /// </summary>
    private bool m_bundlesUnloaded;
    private string m_externalSite;
    /// <summary>
    /// Counts Update calls since UnloadToSite, and stays at 0 while step 0 is still waiting.
    /// </summary>
    private int m_externalFrameCount;
    /// <summary>
    /// Extra frames that RemoveLoadingCanvas waits before hiding the canvas. That wait counts it
    /// down to 0, so each delay that is set applies once.
    /// </summary>
    private int m_extraFrames;

    private bool m_loadingCanvasNeeded;
    private bool m_preloadCanvasNeeded;
    private CharacterCustomisation m_characterCustomisation;

    private void Start()
    {
        // rollover loading movie
        m_loadingCanvasObj.SetActive(false);
        m_preloadDemandCanvasObj.SetActive(false);

        GameManager.Instance.m_loadingScreenManager = this;

        // Listen for preload demand events
        if ((GameManager.Instance != null) && (GameManager.Instance.m_eventManager != null))
        {
            GameManager.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
        }
    }

    void OnDestroy()
    {
        // Clean up event handling
        if ((GameManager.Instance != null) && (GameManager.Instance.m_eventManager != null))
        {
            GameManager.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);    
        }
    }


    public void SetRemovalDelayFrames(int extraFrames)
    {
        m_extraFrames = extraFrames;
    }

    private void Update()
    {
        if (m_externalSite != null)
        {
            m_loadingCanvasNeeded = true;

            EnableLoadingCanvasses();

            // Step 0 unloads bundles once no character or scene is streaming, step 5 forces a
            // garbage collection, and step 10 opens the site, so at least ten frames pass between
            // unloading and leaving the app.
            switch (m_externalFrameCount)
            {
                case 0:
                    if (CharacterCustomisation.ActiveStreamingCharacters != 0)
                    {
                        // Waiting for quick out to finish
                        return;
                    }
                    if (Singleton<ScenePackageManager>.Instance.IsStreaming())
                    {
                        // Waiting to finish scene close
                        return;
                    }
                    UnloadBundles();
                    break;
                case 5:
                    System.GC.Collect();
                    break;
                case 10:
                    Application.OpenURL(m_externalSite);
                    // Clearing the site stops this sequence on later frames.
                    m_externalSite = null;
                    break;
            }
            ++m_externalFrameCount;
        }
    }

    public void SceneLoadingBeginNotify(string scene, ScenePackage.PriorityType priority)
    {
        // Only scenes in the spinner set that load at Current priority show the canvas; other
        // loads change just the sleep timeout.
        if (m_scenesRequiringSpinner.Contains(scene) && priority == ScenePackage.PriorityType.Current)
        {
            m_loadingCanvasNeeded = true;
            EnableLoadingCanvasses();
            
            m_currentlyLoading = scene;
        }
        
        // Keeps the screen awake during loading; SceneLoadingEndNotify restores the system
        // setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public bool IsLoadingCanvasActive()
    {
        return m_loadingCanvasObj.activeInHierarchy;
    }

    public IEnumerator RemoveLoadingCanvas()
    {
        // Removal delays, can be increased/decreased depending on scene packages.

        // Wait for player character to finish..
        bool streaming = true;
        while (streaming)
        {
            // Polled once per frame until no relevant character is streaming, before the
            // extra-frame delay starts. For example, with m_extraFrames of 3 the canvas hides
            // three frames after streaming ends.
            streaming = Singleton<ScenePackageManager>.Instance.RelevantCharactersAreStreaming();
            if (streaming)
            {
                yield return null;
            }
        }

        // Wait for all additional extraframes to be completed
        while (m_extraFrames > 0)
        {
            m_extraFrames--;
            yield return null;
        }

        m_loadingCanvasNeeded = false;
        EnableLoadingCanvasses();

    }

    public void SceneLoadingEndNotify(string scene)
    {
        // Only the scene that raised the canvas removes it, so ending an unrelated load leaves the
        // canvas up.
        if (scene == m_currentlyLoading)
        {
            StartCoroutine(RemoveLoadingCanvas());   
        }

        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    public void UnloadToSite(string site)
    {
        m_loadingCanvasNeeded = true;
        EnableLoadingCanvasses();

        m_externalSite = site;
        m_externalFrameCount = 0;
    }

    public void UnloadBundles()
    {
        foreach (string assetBundle in GameUpdater.CoreAssetBundles)
        {
            Singleton<BundleManager>.Instance.UnloadAssetBundle(assetBundle, false);
        }
        Singleton<BundleManager>.Instance.UnloadAssetBundle("scenes", false);
        m_bundlesUnloaded = true;
    }

    public bool AreBundlesLoaded()
    {
        return !m_bundlesUnloaded;
    }

    private IEnumerator OnApplicationFocus(bool focus)
    {
        // Reloads only after UnloadBundles has run. Each bundle load is awaited in turn, core
        // bundles first and the scenes bundle last, before the canvas flag is cleared.
        if (focus && m_bundlesUnloaded)
        {
            m_loadingCanvasNeeded = true;
            EnableLoadingCanvasses();

            foreach (string assetBundle in GameUpdater.CoreAssetBundles)
            {
                yield return StartCoroutine(LoadAssetBundleAndYield(assetBundle));
            }
            yield return StartCoroutine(LoadAssetBundleAndYield("scenes"));

            m_bundlesUnloaded = false;
            m_loadingCanvasNeeded = false;
            EnableLoadingCanvasses();
        }
    }
    
    private IEnumerator LoadAssetBundleAndYield(string assetBundleName)
    {
        string[] disallowedBundles = GameUpdater.GetDisallowedBundles();
        // Bundles listed as disallowed are skipped without loading.
        if (System.Array.IndexOf(disallowedBundles, assetBundleName) != -1)
        {
            yield break;
        }

		m_loadOperation = Singleton<BundleManager>.Instance.LoadBundleAsync(assetBundleName);
        
        if (m_loadOperation != null)
        {
            yield return StartCoroutine(m_loadOperation);
            m_loadOperation = null;
        }
    }

    //
    // Handle preload demand prompt - when asset bundle load requests for preload demand canvas
    //
    private void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
    {
        switch (eventArgs.Event)
        {
            case EventManager.EventType.PreloadDemandStart:
                m_preloadCanvasNeeded = true;
                EnableLoadingCanvasses();
                break;
            case EventManager.EventType.PreloadDemandEnd:
                m_preloadCanvasNeeded = false;
                EnableLoadingCanvasses();
                break;
        }
    }

    private void EnableLoadingCanvasses()
    {
        // The loading canvas takes precedence: when both flags are set, only it is shown.
        // Background loading priority is High whenever either canvas is up, and Low otherwise.
        if (m_loadingCanvasNeeded)
        {
            SetLoadingPriority(ThreadPriority.High);
            m_loadingCanvasObj.SetActive(true);
            m_preloadDemandCanvasObj.SetActive(false);
        }
        else
        if (m_preloadCanvasNeeded)
        {
            SetLoadingPriority(ThreadPriority.High);
            m_loadingCanvasObj.SetActive(false);
            m_preloadDemandCanvasObj.SetActive(true);
        }
        else
        {
            SetLoadingPriority(ThreadPriority.Low);
            m_loadingCanvasObj.SetActive(false);
            m_preloadDemandCanvasObj.SetActive(false);
        }
    }

    public void SetLoadingPriority(ThreadPriority priority)
    {
        // Writes the priority only when it differs from the current one.
        if (Application.backgroundLoadingPriority != priority)
        {
            Application.backgroundLoadingPriority = priority;
        }
    }
}
