/*
 * Decides which gacha bags are offered by reading a timed schedule and toggling each bag's
 * selection object. Once the DeltaDNA SDK has started, Update or regaining focus runs Initialise,
 * which requests the "GachaData" engagement to get a schedule URL. FetchSchedule downloads and
 * parses the JSON, falling back to a copy cached on disk, then picks the schedule entry covering
 * the current time and sets when to check again. SetupGacha then maps each managed GachaType to a
 * flag of that entry. The current entry, the next check time and the in-flight flag are static, so
 * all instances share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GachaManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Start; later instances destroy their own game object.
    /// </summary>
    public static GachaManager Instance;

    [System.Serializable]
    public class Schedule
    {
        /// <summary>
        /// Field names match the JSON keys read by JsonUtility, so renaming a field changes which
        /// key is parsed.
        /// </summary>
        public List<ScheduleItem> schedule;
        public bool success;
    }
    [System.Serializable]
    public class ScheduleItem
    {
        /// <summary>
        /// Unix seconds; an entry is active strictly after startTime and strictly before startTime
        /// + duration.
        /// </summary>
        public int startTime;
        public int duration;

        /// <summary>
        /// These defaults apply to the entry used before any schedule is loaded: the free,
        /// coming-soon and first two premium bags are shown, and everything else is hidden.
        /// </summary>
        public bool free = true;
        public bool comingSoon = true;
        public bool charleston = false;
        public bool quickstep = false;
        public bool jive = false;
        public bool tango = false;
        public bool salsa = false;
        public bool waltz = false;
        public bool pasoDoble = false;
        public bool chaCha = false;
        public bool rumba = false;
        public bool premium1 = true;
        public bool premium2 = true;
        public bool premium3 = false;
        public bool halloween = false;
        public bool xmas = false;
        public bool indian = false;
        public bool sports = false;
        public bool easter = false;
        public bool shoes = false;
        public bool hair = false;
        public bool makeup = false;
        public bool amulet = false;
        public bool accessory = false;
        public bool vip = false;
    };

    /// <summary>
    /// Kept between fetches, so if a new schedule has no entry covering the current time, the
    /// previous entry stays in effect.
    /// </summary>
    private static ScheduleItem m_currentItem = new ScheduleItem();

    [System.Serializable]
    public class ManagedGachaUI
    {
        public GachaType m_gachaType;
        /// <summary>
        /// Shown or hidden by SetupGacha; entries with no selection object are skipped.
        /// </summary>
        public GameObject m_selectionObject;
        public GameObject m_infoObject;
    };

    [SerializeField] private ManagedGachaUI[] m_managedGachas;

    bool m_initialised = false;
    /// <summary>
    /// True from the start of Initialise until SetupGacha finishes, which blocks new engagement
    /// requests in between.
    /// </summary>
    static bool m_initialising = false;
    /// <summary>
    /// Unix seconds after which Update fetches the schedule again; it is 0 at start, so the first
    /// Update after the SDK starts triggers a fetch.
    /// </summary>
    static int m_offerEndTime = 0;

    private void Start()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // Safety Check
        if (!m_initialised)
        {
            // Applies the current entry, which holds the defaults if nothing is loaded yet, until
            // a first SetupGacha has run.
            SetupGacha();
        }

        if (DeltaDNA.DDNA.Instance.HasStarted && !m_initialising)
        {
            // Seconds since the Unix epoch from the game clock, compared against m_offerEndTime.
            var time = (GameManager.GetCurrentTime() - new System.DateTime(1970, 1, 1)).TotalSeconds;
            if (time > m_offerEndTime && Application.internetReachability != NetworkReachability.NotReachable)
            {
                StartCoroutine(Initialise());
            }
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (DeltaDNA.DDNA.Instance.HasStarted && !m_initialising)
        {
            // Regaining focus refetches regardless of m_offerEndTime, as long as no request is in
            // flight and the network is reachable.
            if (hasFocus && Application.internetReachability != NetworkReachability.NotReachable)
            {
                StartCoroutine(Initialise());
            }
        }
    }

    IEnumerator Initialise()
    {
        m_initialising = true;
        DeltaDNA.Engagement engagement =
            new DeltaDNA.Engagement("GachaData");
        // The schedule fetch starts from this callback, so the coroutine itself ends at once.
        // source stays null when the response or its "source" parameter is missing, which sends
        // FetchSchedule to the cached copy.
        DeltaDNA.DDNA.Instance.RequestEngagement(engagement, (response) =>
        {
            string source = null;
            object outValue;
            if (response != null && response.TryGetValue("parameters", out outValue))
            {
                var outParameters = outValue as Dictionary<string, object>;
                object outSource = 0;

                if (outParameters.TryGetValue("source", out outSource))
                {
                    source = outSource.ToString();
                }
            }

            StartCoroutine(FetchSchedule(source));
        });
        yield break;
    }

    IEnumerator FetchSchedule(string source)
    {
        string scheduleJSON = null;
        // Waits one frame before doing any work.
        yield return null;

        if (!string.IsNullOrEmpty(source))
        {
            WWW scheduleWWW = new WWW(source);
            yield return scheduleWWW;
            if (string.IsNullOrEmpty(scheduleWWW.error))
            {
                scheduleJSON = scheduleWWW.text;
            }
        }

        Schedule scheduleBlob = new Schedule();

        // Downloaded text is used only when it is non-empty and does not start with '<'. A failed
        // download, empty text or such a reply falls back to the file saved by an earlier
        // successful parse.
        if (!string.IsNullOrEmpty(scheduleJSON) && (scheduleJSON[0] != '<'))
        {
            scheduleBlob = ParseSchedule(scheduleJSON);
            if (scheduleBlob != null)
            {
                // The raw text is cached whenever parsing returned an object, even if its success
                // flag is false.
                Save("GachaSchedule.json", scheduleJSON);
            }
        }
        else
        {
            scheduleJSON = Load("GachaSchedule.json");
            scheduleBlob = ParseSchedule(scheduleJSON);
        }

        double currentTimeUtc = (GameManager.GetCurrentTime() - new System.DateTime(1970, 1, 1)).TotalSeconds;

        if ((scheduleBlob != null) && (scheduleBlob.success))
        {
            // With a valid schedule, the next check defaults to five minutes ahead and is moved to
            // the active entry's end when one is found. Example: at now 1000, an entry with start
            // 900 and duration 200 is active, so the next check is at 1100.
            m_offerEndTime = (int)currentTimeUtc + 300;

            foreach (ScheduleItem item in scheduleBlob.schedule)
            {
                if ((currentTimeUtc > item.startTime) && (currentTimeUtc < item.startTime + item.duration))
                {
                    m_currentItem = item;
                    m_offerEndTime = item.startTime + item.duration;
                    break;
                }
            }
        }
        else
        {
            // With no usable schedule, retry after one minute and keep the previous entry.
            m_offerEndTime = (int)currentTimeUtc + 60;
        }

        SetupGacha();
        yield break;
    }
    void SetupGacha()
    {
        for (int j = 0; j < m_managedGachas.Length; ++j)
        {
            ManagedGachaUI uiGachaObject = m_managedGachas[j];
            bool gachaAvailable = false;

            switch (uiGachaObject.m_gachaType)
            {
                case GachaType.Free:
                    gachaAvailable = SetupVIP(uiGachaObject.m_gachaType);
                    break;
                case GachaType.ComingSoon:
                    gachaAvailable = m_currentItem.comingSoon;
                    break;
                case GachaType.Charleston:
                    gachaAvailable = m_currentItem.charleston;
                    break;
                case GachaType.QuickStep:
                    gachaAvailable = m_currentItem.quickstep;
                    break;
                case GachaType.Jive:
                    gachaAvailable = m_currentItem.jive;
                    break;
                case GachaType.Tango:
                    gachaAvailable = m_currentItem.tango;
                    break;
                case GachaType.Salsa:
                    gachaAvailable = m_currentItem.salsa;
                    break;
                case GachaType.Waltz:
                    gachaAvailable = m_currentItem.waltz;
                    break;
                case GachaType.PasoDoble:
                    gachaAvailable = m_currentItem.pasoDoble;
                    break;
                case GachaType.ChaCha:
                    gachaAvailable = m_currentItem.chaCha;
                    break;
                case GachaType.Rumba:
                    gachaAvailable = m_currentItem.rumba;
                    break;
                case GachaType.Premium1:
                    gachaAvailable = m_currentItem.premium1;
                    break;
                case GachaType.Premium2:
                    gachaAvailable = m_currentItem.premium2;
                    break;
                case GachaType.Premium3:
                    gachaAvailable = m_currentItem.premium3;
                    break;
                case GachaType.Halloween:
                    gachaAvailable = m_currentItem.halloween;
                    break;
                case GachaType.Xmas:
                    gachaAvailable = m_currentItem.xmas;
                    break;
                case GachaType.Easter:
                    gachaAvailable = m_currentItem.easter;
                    break;
                case GachaType.Shoes:
                    gachaAvailable = m_currentItem.shoes;
                    break;
                case GachaType.Hair:
                    gachaAvailable = m_currentItem.hair;
                    break;
                case GachaType.Makeup:
                    gachaAvailable = m_currentItem.makeup;
                    break;
                case GachaType.Amulet:
                    gachaAvailable = m_currentItem.amulet;
                    break;
                case GachaType.Accessory:
                    gachaAvailable = m_currentItem.accessory;
                    break;
                case GachaType.Indian:
                    gachaAvailable = m_currentItem.indian;
                    break;
                case GachaType.Sports:
                    gachaAvailable = m_currentItem.sports;
                    break;
                case GachaType.VIPFree:
                    gachaAvailable = SetupVIP(uiGachaObject.m_gachaType);
                    break;
                // Types with no case here, such as the advert bags, stay unavailable and their
                // selection objects are hidden.
                default:
                    break;
            }

            if (uiGachaObject.m_selectionObject != null)
            {
                uiGachaObject.m_selectionObject.SetActive(gachaAvailable);
            }
        }

        // Clears the in-flight flag so Update or focus can start the next fetch once
        // m_offerEndTime passes.
        m_initialised = true;
        m_initialising = false;
    }

    /// <summary>
    /// Shared by the Free and VIPFree bags. With the free flag on, Free is offered to non-VIP
    /// players and VIPFree to VIP players; with it off, neither is offered.
    /// </summary>
    bool SetupVIP(GachaType type)
    {
        if (m_currentItem.free)
        {
            bool vip = PlayerProfile.Instance.IsVIP();

            if (type == GachaType.Free)
            {
                return !vip;
            }

            return vip;
        }

        return false;
    }

    /// <summary>
    /// Returns null when JsonUtility throws ArgumentException for malformed text.
    /// </summary>
    private static Schedule ParseSchedule(string json)
    {
        try
        {
            return JsonUtility.FromJson<Schedule>(json);
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    private static void Save(string name, string data)
    {
        // Stored under Application.persistentDataPath, so it survives restarts and serves as the
        // offline copy.
        var file = Path.Combine(Application.persistentDataPath, name);
        File.WriteAllText(file, data);
    }

    private static string Load(string name)
    {
        var file = Path.Combine(Application.persistentDataPath, name);
        if (File.Exists(file))
        {
            return File.ReadAllText(file);
        }
        // An empty string when nothing was ever saved.
        return string.Empty;
    }

    /// <summary>
    /// Reapplies the current schedule entry and the player's VIP status without fetching anything.
    /// </summary>
    public void UpdateAvailable()
    {
        SetupGacha();
    }
};
