/*
 * A generic singleton that allows adverts only when the provider is ready and the configured
 * limits let them through. Start asks DeltaDNA for the limits version and source, and Setup
 * chooses downloaded, saved or default limit JSON, then builds the global counters and
 * per-placement records. Initialise must also be called; it starts the provider, registers
 * placements and builds the game-placement map. IsReady stays false until both are done.
 * ShowAdvert counts the pass and sets a showing flag, which the provider's Finished or Canceled
 * callback clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.Events;

public class AdvertManager<TContext> : MonoBehaviour
{
    [SerializeField]
    protected List<AdvertConfig> m_advertSettings;
    [SerializeField]
    protected AdvertProvider m_advertProvider;
    [SerializeField]
    protected AdvertLimitSettings m_defaultLimitSettings;
    /// <summary>
    /// Each closed generic type has its own static, so GalvodorAdvertManager fills the
    /// AdvertManager&lt;GalvodorAdvertManagerContext&gt;.Instance used by callers.
    /// </summary>
    private static AdvertManager<TContext> s_instance;
    private Dictionary<string, AdvertConfig> m_gamePlacementToDataMap;
    private Dictionary<string, AdvertLimitRecord> m_adLimits;
    private bool m_ready = false;
    private bool m_showing = false;

    public static AdvertManager<TContext> Instance
    {
        get { return s_instance; }
    }

    /// <summary>
    /// DestroyImmediate(this) removes only this component, not its GameObject. That happens when
    /// the provider or settings are missing, or when an instance already exists.
    /// </summary>
    private void Awake()
    {
        if (m_advertProvider == null || m_advertSettings == null || m_advertSettings.Count <= 0)
        {
            DestroyImmediate(this);
        }
        else
        {
            if (s_instance == null)
            {
                s_instance = this;
                m_ready = false;
            }
            else
            {
                DestroyImmediate(this);
            }
        }
    }

    // Use this for initialization
    private void Start()
    {
        //API Request
        DeltaDNA.Engagement request = new DeltaDNA.Engagement("AdLimitsVersion");
        // If the response or its fields are missing, the version stays -1 and the source null, and
        // Setup still runs and falls back to saved or default limits.
        DeltaDNA.DDNA.Instance.RequestEngagement(request, (response) =>
        {
            int instructedVersionNumber = -1;
            string limitationSource = null;
            object obj;
            if (response != null && response.TryGetValue("parameters", out obj))
            {
                var jsonObj = obj as Dictionary<string, object>;
                obj = 0;
                if (jsonObj.TryGetValue("versionNumber", out obj))
                {
                    instructedVersionNumber = Convert.ToInt32(obj);
                }
                if (jsonObj.TryGetValue("source", out obj))
                {
                    limitationSource = obj.ToString();
                }
            }

            StartCoroutine(Setup(instructedVersionNumber, limitationSource));
        });
    }

    /// <summary>
    /// Example traces: instructed 4, saved 3 and a good download saves the file plus version 4 and
    /// uses the new JSON. A failed download keeps useLastSave, so the saved file is used, or the
    /// default if there is none. Instructed -1 and saved -1 use the default. Matching versions with
    /// a file on disk use the file.
    /// </summary>
    private IEnumerator Setup(int instructedVersionNumber, string limitationSource)
    {
        bool useDefault = false;
        bool useLastSave = true;
        string selectedLimitsJSON = null;

        var savedVersionNumber = PlayerPrefs.GetInt("AdLimitsVersionNumber", -1);

        //Version
        if (instructedVersionNumber < 0) //No instruction
        {
            if (savedVersionNumber < 0) //No saved version
            {
                //No record
                useLastSave = false;
                useDefault = true;
            }//else there is a record
        }
        else if (savedVersionNumber != instructedVersionNumber || string.IsNullOrEmpty(Load("AdLimitsConfig.json"))) //There is a difference and/or the save is old.
        {
            // Without a source URL nothing is downloaded, and the saved file or the default is
            // used.
            if (!string.IsNullOrEmpty(limitationSource))
            {
                //Grab JSON from CDN and check it
                var req = new WWW(limitationSource);
                // Suspends the coroutine until the download completes or fails.
                yield return req;

                selectedLimitsJSON = req.text;
                // Only an error-free, non-empty download replaces the saved file. The version is
                // stored with it so later starts with the same version skip the download.
                if (string.IsNullOrEmpty(req.error) && !string.IsNullOrEmpty(selectedLimitsJSON))
                {
                    useLastSave = false;
                    Save("AdLimitsConfig.json", selectedLimitsJSON);
                    PlayerPrefs.SetInt("AdLimitsVersionNumber", instructedVersionNumber);
                }
            }
        }

        //Saved version or default
        if (useLastSave)
        {
            // Limits are read from AdLimitsConfig.json in persistentDataPath; the AdLimitsConfig
            // PlayerPrefs key is removed.
            PlayerPrefs.DeleteKey("AdLimitsConfig");
            selectedLimitsJSON = Load("AdLimitsConfig.json");
            if (string.IsNullOrEmpty(selectedLimitsJSON))
            {
                useDefault = true;
            }//else we were successful loading anyway.
        }

        AdvertLimitSettings selectedLimitationSettings;
        if (useDefault)
        {
            selectedLimitationSettings = m_defaultLimitSettings;
        }
        else
        {
            selectedLimitationSettings = JsonUtility.FromJson<AdvertLimitSettings>(selectedLimitsJSON);
        }

        // Until this runs m_adLimits is null, and IsAllowed refuses every placement until Setup
        // finishes.
        m_adLimits = new Dictionary<string, AdvertLimitRecord>();
        // Global counters are loaded only when adLimits is present. Without adLimits, m_adLimits
        // stays empty and IsAllowed lets every placement through.
        if (selectedLimitationSettings != null && selectedLimitationSettings.adLimits != null)
        {
            if (selectedLimitationSettings.globalCounters != null)
            {
                var length = selectedLimitationSettings.globalCounters.Count;
                if (AdvertLimitRecord.GlobalTimeWindowCounters.Capacity < length)
                {
                    AdvertLimitRecord.GlobalTimeWindowCounters.Capacity = length;
                }
                for (int j = 0; j < length; j++)
                {
                    AdvertLimitRecord.GlobalTimeWindowCounters.Add(new AdvertTimeWindowCounterRecord(selectedLimitationSettings.globalCounters[j]));
                }
            }

            var adLimsLen = selectedLimitationSettings.adLimits.Count;
            for (int j = 0; j < adLimsLen; j++)
            {
                var adLimit = selectedLimitationSettings.adLimits[j];
                // The indexer overwrites, so a later entry with the same placement replaces an
                // earlier one.
                m_adLimits[adLimit.placement] = new AdvertLimitRecord(adLimit);
            }
        }
    }

    public void Initialise()
    {
        m_advertProvider.Initialise(FinishInitialisation);
    }

    /// <summary>
    /// Despite its name, rejectedPlacements records the first type seen per provider placement. A
    /// later entry with the same provider placement and a different type is removed, and one with
    /// the same type is kept but not registered again. Example: A(X, Video), B(X, RewardVideo),
    /// C(X, Video) removes B and registers X once. On failure m_ready stays false.
    /// </summary>
    private void FinishInitialisation(bool success)
    {
        if (success)
        {
            var rejectedPlacements = new Dictionary<string, AdvertProvider.AdvertType>();
            var settingsCount = m_advertSettings.Count;
            for (int i = 0; i < settingsCount; i++)
            {
                var setting = m_advertSettings[i];
                AdvertProvider.AdvertType type;
                if (rejectedPlacements.TryGetValue(setting.ProviderPlacement, out type))
                {
                    if (setting.Type != type)
                    {
                        m_advertSettings.RemoveAt(i);
                        settingsCount = m_advertSettings.Count;
                        // Stepping back makes the loop revisit the element that shifted into the
                        // removed slot.
                        i--;
                    }
                }
                else
                {
                    rejectedPlacements[setting.ProviderPlacement] = setting.Type;
                    m_advertProvider.Register(setting.ProviderPlacement, setting.Type);
                }
            }

            m_gamePlacementToDataMap = new Dictionary<string, AdvertConfig>();
            for (int i = 0; i < settingsCount; i++)
            {
                var setting = m_advertSettings[i];
                // Duplicate game placements overwrite, so the last config wins.
                m_gamePlacementToDataMap[setting.GamePlacement] = setting;
            }

            m_ready = true;
        }
    }

    /// <summary>
    /// Refuses every placement until Setup has run. A placement with no limit record is always
    /// allowed; otherwise CanPass decides, and it may set and save a new timeout as a side effect.
    /// </summary>
    private bool IsAllowed(string placement)
    {
        AdvertLimitRecord limit;
        return m_adLimits != null && (!m_adLimits.TryGetValue(placement, out limit) || limit.CanPass());
    }

    /// <summary>
    /// When the provider is not ready, this also asks it to load, so polling IsReady both checks
    /// and preloads. The m_ready check guards the map, which is null before initialisation.
    /// </summary>
    public bool IsReady(string placement)
    {
        AdvertConfig data;
        if (m_ready && !m_showing && IsAllowed(placement) && m_gamePlacementToDataMap.TryGetValue(placement, out data))
        {
            bool providerReady = m_advertProvider.IsReady(data.ProviderPlacement);
            if (!providerReady)
            {
                m_advertProvider.Load(data.ProviderPlacement);
            }
            return providerReady;
        }
        return false;
    }

    /// <summary>
    /// An unknown placement does nothing. If the placement is known but not ready, the config's
    /// OnCanceled fires, not the context's.
    /// </summary>
    public void ShowAdvert(string placement, TContext context = default(TContext))
    {
        AdvertConfig data;
        if (m_gamePlacementToDataMap.TryGetValue(placement, out data))
        {
            if (IsReady(placement))
            {
                //Increment the records
                AdvertLimitRecord limit;
                // m_adLimits is not null here, because IsReady passing means IsAllowed found it
                // set.
                if (m_adLimits.TryGetValue(placement, out limit))
                {
                    limit.IncrementPass();
                }

                // Blocks IsReady, and so any other show, until AdvertShowRequest sees Finished or
                // Canceled.
                m_showing = true;
                var request = new AdvertShowRequest(data, context, this);
                m_advertProvider.Show(data.ProviderPlacement, request.AdvertCallback);
            }
            else
            {
                if (data.OnCanceled != null)
                {
                    data.OnCanceled.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Called for every state before the config's UnityEvents fire; subclasses add behaviour here.
    /// </summary>
    protected virtual void OnAdvertCallback(AdvertShowRequest request, AdvertProvider.AdvertState state)
    {
        //For defaults.
    }

    /// <summary>
    /// Changes only memory; PlayerPrefs keeps the old times, so a restart restores them unless
    /// CanPass saves a new one first.
    /// </summary>
    public void ResetTimeouts()
    {
        if (m_adLimits == null)
            return;
        foreach (var kvp in m_adLimits)
        {
            kvp.Value.AvailableFrom = BRIBERO.Utilities.UnixTimestampZeroDateTime;
        }
    }

    /// <summary>
    /// Applies the same delay to every placement, but, like ResetTimeouts, saves nothing to
    /// PlayerPrefs.
    /// </summary>
    public void Timeout(float sec)
    {
        if (m_adLimits == null)
            return;
        foreach (var kvp in m_adLimits)
        {
            kvp.Value.AvailableFrom = GameManager.GetCurrentTime() + TimeSpan.FromSeconds(sec);
        }
    }

    /// <summary>
    /// Binds one show to its config, caller context and manager, so the provider's callback can
    /// route states back to them.
    /// </summary>
    public class AdvertShowRequest
    {
        public AdvertConfig AdvertConfig;
        public TContext Context;
        public AdvertManager<TContext> Manager;

        public AdvertShowRequest(AdvertConfig data, TContext context, AdvertManager<TContext> manager)
        {
            this.AdvertConfig = data;
            Context = context;
            Manager = manager;
        }

        public void AdvertCallback(AdvertProvider.AdvertState state)
        {
            // Started leaves the showing flag set; only an ending state frees the manager for the
            // next advert.
            if (state == AdvertProvider.AdvertState.Finished || state == AdvertProvider.AdvertState.Canceled)
            {
                Manager.m_showing = false;
            }

            Manager.OnAdvertCallback(this, state);
            switch (state)
            {
                case AdvertProvider.AdvertState.Started:
                    {
                        if (AdvertConfig.OnStart != null)
                        {
                            AdvertConfig.OnStart.Invoke();
                        }
                        break;
                    }
                case AdvertProvider.AdvertState.Finished:
                    {
                        if (AdvertConfig.OnFinished != null)
                        {
                            AdvertConfig.OnFinished.Invoke();
                        }
                        break;
                    }
                case AdvertProvider.AdvertState.Canceled:
                    {
                        if (AdvertConfig.OnCanceled != null)
                        {
                            AdvertConfig.OnCanceled.Invoke();
                        }
                        break;
                    }
            }
        }
    }

    #region Json Load/Save
    private static void Save(string name, string data)
    {
        var path = Path.Combine(Application.persistentDataPath, name);
        File.WriteAllText(path, data);
    }

    /// <summary>
    /// A missing file gives an empty string, which Setup treats as having no saved limits.
    /// </summary>
    private static string Load(string name)
    {
        var path = Path.Combine(Application.persistentDataPath, name);
        return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
    }
    #endregion
}

[Serializable]
public class AdvertConfig
{
    public string GamePlacement;
    public string ProviderPlacement;
    public AdvertProvider.AdvertType Type;
    public UnityEvent OnStart;
    public UnityEvent OnFinished;
    public UnityEvent OnCanceled;
}

public abstract class AdvertProvider : MonoBehaviour
{
    public enum AdvertState
    {
        Started,
        Finished,
        Canceled,
    }

    public enum AdvertType
    {
        Video,
        RewardVideo,
    }

    [SerializeField]
    private string m_name;

    public string Name
    {
        get { return m_name; }
    }

    public abstract void Initialise(Action<bool> callback);

    public abstract bool IsReady(string placement);

    public abstract void Show(string placement, Action<AdvertState> callback);

    public abstract void Load(string placement);

    public abstract void Register(string placement, AdvertType type);
}
