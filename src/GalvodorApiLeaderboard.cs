/*
 * Keeps the player's weekly leaderboard in step with the game server and handles what happens when
 * a leaderboard bucket finishes. The coroutines download the newest pending bucket, post added
 * score, change the league type and harvest ended buckets for rewards. Each of them waits on the
 * shared SyncBlock before calling the server. The sync and post paths pass their responses to
 * SetLeaderboard, which trims the server rows to a ten-row window and fills gaps with ghost rows.
 * Harvest results are written to a text file so they can be reloaded when no bucket is ready, and
 * their league config is preferred over the live one while results are shown. Update re-syncs
 * about hourly while a leaderboard is live.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using BRIBERO;
using Zenject;

public class GalvodorApiLeaderboard : MonoBehaviour
{
    /// <summary>
    /// Every server Download and Upload in this class goes through this adapter, and it also waits
    /// on each operation to finish.
    /// </summary>
    [Inject]
    GalvodorApiAdapter            m_galvodorApiAdapter;

    [Inject]
    GalvodorApiGeneral            m_galvodorApiGeneral;

    [Inject]
    PlayerProfile               m_playerProfile;

    [Inject]
    PlayerInventory             m_playerInventory;

    /// <summary>
    /// Assigned in Awake, so a later Awake replaces it; the static league-config helpers read
    /// results through it.
    /// </summary>
    private static GalvodorApiLeaderboard         m_instance;

    public static GalvodorApiLeaderboard          Instance
    {
        get 
        {
            return m_instance; 
        }
    }

    /// <summary>
    /// Unix seconds of the last successful SetLeaderboard. It stays zero until then, which stops
    /// Update from starting automatic syncs before anything has loaded.
    /// </summary>
    private int                 m_lastUpdateTime;

    /// <summary>
    /// Results of the latest harvest, or results reloaded from LeaderboardResults.txt; null after
    /// Awake until one of those happens.
    /// </summary>
    public GalvodorApiLeaderboard.LeaderboardResults m_leaderboardResults;
    /// <summary>
    /// The live leaderboard; SetLeaderboard clears and refills it in place rather than replacing
    /// the object.
    /// </summary>
    public GalvodorApiLeaderboard.LeaderboardData Leaderboard { get; private set; }
    /// <summary>
    /// Lock shared by the sync, type-change, score-post and harvest coroutines; Busy reports
    /// whether it is currently held.
    /// </summary>
    private SyncBlock           m_syncBlock = new SyncBlock();
    
    public bool Busy { get { return m_syncBlock.Locked(); } }

    /// <summary>
    /// Set true when TryHarvestLeaderboard starts looking for a bucket, and reset on both the
    /// no-bucket exit and the end of the request; the FTUE exit never sets it.
    /// </summary>
    public static bool          AttemptingHarvest { get; private set; }

    /// <summary>
    /// Params from the latest successful sync, score post or type change; null until one succeeds,
    /// in which case GetShowStartTimeLocal falls back to two days.
    /// </summary>
    public GalvodorApiLeaderboard.LeaderboardParam            LeaderboardInfo { get; private set; }

    /// <summary>
    /// Available needs at least one row, an unharvested board and an end time still ahead of server
    /// time; e.g. end 1000 and now 990 gives 10 &gt; 0, so it is available.
    /// </summary>
    public bool                 LeaderboardAvailable { get  {  return Leaderboard.m_players.Count > 0 && !Leaderboard.Harvested && Leaderboard.m_endTimestamp - GalvodorApiGeneral.GetServerTimestampNow() > 0; } }

    [System.Serializable]
    public class HarvestPostData
    {
        public int      position;

        public HarvestPostData(int pos)
        {
            position = pos;
        }
    }

    [System.Serializable]
    public class LeaderboardMetadata
    {
        public string                                           name;
        public CoupleCharacterDataGalvodorApi                     character;
        public string                                           partnerID;

        public bool                                             harvested;
        public double                                           initialFame;

        public List<PlayerInventory.InventoryItemData>          misc;

        /// <summary>
        /// Returns the quantity of the first item whose id matches, so with duplicate ids the
        /// earlier entry wins; a null or empty list, or no match, returns defaultValue.
        /// </summary>
        public int                                              GetMiscQuantity(string id, int defaultValue = 0)
        {
            if (misc == null || misc.Count == 0)
                return defaultValue;

            foreach(PlayerInventory.InventoryItemData item in misc)
            {
                if (item.id == id)
                    return item.quantity;
            }

            return defaultValue;
        }
    }

    [System.Serializable]
    public class LeaderboardPlayerData
    {
        /// <summary>
        /// Compared with m_playerProfile.Profile to locate the player's own row.
        /// </summary>
        public string                                   id;

        /// <summary>
        /// Stored as a double here; SetLeaderboard truncates it to a long for PlayerScore.
        /// </summary>
        public double                                   score;

        public LeaderboardMetadata                      metadata;
    }

    [System.Serializable]
    public class LeaderboardTypeResponseData
    {
        public bool                                     success;

        public LeaderboardParam                         currentParams;
        public LeaderboardParam                         nextParams;
    }

    [System.Serializable]
    public class LeaderboardResponseData
    {
        public bool                                     success;

        /// <summary>
        /// Replaces the profile's pending buckets after a harvest, and after a score post when
        /// non-null.
        /// </summary>
        public List<PlayerProfile.PendingBucket>        bucketList2;

        public int                                      endTimestamp;

        /// <summary>
        /// data holds the real ranked rows; ghost holds filler rows used only when data runs out
        /// inside the ten-row window.
        /// </summary>
        public List<LeaderboardPlayerData>              data;
        public List<LeaderboardPlayerData>              ghost;

        public bool                                     haveBucketData;

        public LeaderboardParam                         lbParams;
    }

    [System.Serializable]
    public class LeaderboardParam
    {
        public LiveShowData                             liveShow;
        public LeaderboardSchedule                      schedule;
    }

    [System.Serializable]
    public class LiveShowData
    {
        /// <summary>
        /// Hours before the leaderboard end at which the show opens; zero makes
        /// GetShowStartTimeLocal use two days instead.
        /// </summary>
        public int                                      availableFrom;
        public int                                      timer;
        public int                                      cost;
    }

    [System.Serializable]
    public class LeaderboardSchedule
    {
        public string                                   relativeTo;
        public int                                      duration;
        public bool                                     global;
        public string                                   validFrom;
    }

    [System.Serializable]
    public class LeaderboardPostData
    {
        public int                                      addedScore;
        public int                                      fame;
        public LeaderboardMetadata                      metadata = new LeaderboardMetadata();

        /// <summary>
        /// The name is copied only when non-empty, so an empty name leaves metadata.name at its
        /// default.
        /// </summary>
        public LeaderboardPostData(int newAddedScore, int newFame, CoupleCharacterDataGalvodorApi charData, string name, string partnerID)
        {
            addedScore                     = newAddedScore;
            fame                           = newFame;
            metadata.character             = charData;
            metadata.partnerID             = partnerID;

            if (!string.IsNullOrEmpty(name))
            {
                metadata.name              = name;
            }
        }
    }

    [Serializable]
    public class LeaderboardData
    {
        public int                                      PlayerPosition = 0;
        public long                                     PlayerScore = 0;
        public bool                                     Harvested = false;
        public int                                      m_endTimestamp;

        public List<LeaderboardPlayerData>              m_players = new List<LeaderboardPlayerData>();

        public LeaderboardData()
        {
        }

        /// <summary>
        /// The player list is a new list holding the same row objects, so clearing the source list
        /// later does not empty this copy.
        /// </summary>
        public LeaderboardData(LeaderboardData source)
        {
            PlayerPosition = source.PlayerPosition;
            PlayerScore = source.PlayerScore;
            Harvested = source.Harvested;
            m_players = new List<LeaderboardPlayerData>(source.m_players);
            m_endTimestamp = source.m_endTimestamp;
        }
    }

    [Serializable]
    public class LeaderboardResultRewardsData
    {
        public List<LeagueTierPositionRewardItem> inventoryRewards;
        public int              energyReward;
        public int              hardCurrencyReward;
    }

    [Serializable]
    public class LeaderboardResultsResponse
    {
        public bool                                     success;
        public GalvodorApiLeaderboard.LeaderboardResponseData    leaderboardData;
        public GalvodorApiGacha.GachaData                        gachaData;
        public GalvodorApiGacha.GachaRewards                     rewardsData;
    }

    [Serializable]
    public class LeaderboardResults
    {
        public GalvodorApiGacha.GachaRewards             gachaRewards;
        public GalvodorApiLeaderboard.LeaderboardData             leaderboardData;
        public LeagueConfig                             leagueConfig;  //  Optional per-bucket league configuration, which will override what's in LeaderboardsLeagueManager.Config (which can be null if the server didn't send it)
    }

    public static LeaderboardsResultManager.LeaderboardDisplayState LeaderboardsResultState { get; set; }

    /// <summary>
    /// A stored config counts only when the result screen state is Completed and its leagueVersion
    /// is not -1, the marker the harvest sets when the bucket's config could not be fetched.
    /// Otherwise the live manager config is used, or null when there is no manager.
    /// </summary>
    public static LeagueConfig LeagueConfigForLeaderboard()
    {
        //  Take the league configuration from the results if we have one and we're not showing the rewards popup.
        //  If not, use the current league configuration
        if (LeaderboardsResultState == LeaderboardsResultManager.LeaderboardDisplayState.Completed && m_instance != null && m_instance.m_leaderboardResults != null && m_instance.m_leaderboardResults.leagueConfig != null && m_instance.m_leaderboardResults.leagueConfig.leagueVersion != -1)
        {
            return m_instance.m_leaderboardResults.leagueConfig;
        }
        else if (LeaderboardsLeagueManager.Instance != null)
        {
            return LeaderboardsLeagueManager.Instance.Config;
        }

        return null;
    }

    /// <summary>
    /// Same preference as LeagueConfigForLeaderboard but without the display-state check, so a
    /// stored config wins whenever one is present.
    /// </summary>
    public static LeagueConfig LeagueConfigForWeeklyResultsLeaderboard()
    {
        if (m_instance.m_leaderboardResults != null && m_instance.m_leaderboardResults.leagueConfig != null && m_instance.m_leaderboardResults.leagueConfig.leagueVersion != -1)
        {
            return m_instance.m_leaderboardResults.leagueConfig;
        }
        else if (LeaderboardsLeagueManager.Instance != null)
        {
            return LeaderboardsLeagueManager.Instance.Config;
        }

        return null;
    }

    void Awake()
    { 
        Leaderboard                     = new LeaderboardData();
        Leaderboard.Harvested           = false;
        m_leaderboardResults            = null;

        m_instance = this;
    }

    /// <summary>
    /// Overwrites LeaderboardResults.txt under the persistent data path with the JSON of the
    /// results, or with an empty string when there are none. An empty file makes
    /// TryGetLeaderboardResults return false. Exceptions are swallowed, and the finally block
    /// closes the writer on every path.
    /// </summary>
    public void SaveLeaderboardResultsData()
    {
        StreamWriter writer = null;

        try
        {
            writer = File.CreateText(BootstrapScript.m_persistentDataPath + "/LeaderboardResults.txt");

            string leaderboardResultString = string.Empty;

            if (m_leaderboardResults != null)
                leaderboardResultString = JsonUtility.ToJson(m_leaderboardResults);

            writer.Write(leaderboardResultString);
        }
        catch
        {

        }
        finally
        {
            if (writer != null) { writer.Close(); writer.Dispose(); }
        }
    }

    /// <summary>
    /// Returns true only when the file exists, is non-empty and parses. A missing file or bad JSON
    /// throws inside the try and yields false.
    /// </summary>
    public bool TryGetLeaderboardResults()
    {
        try
        {
            string fileContext = File.ReadAllText(BootstrapScript.m_persistentDataPath + "/LeaderboardResults.txt");
            
            if (!string.IsNullOrEmpty(fileContext))
            {
                m_leaderboardResults = JsonUtility.FromJson<LeaderboardResults>(fileContext);

                //  If the leaderboard results don't have a valid leagueConfig, take it from the LeaderboardsLeagueManager instead
                if (m_leaderboardResults.leagueConfig == null || m_leaderboardResults.leagueConfig.leagueVersion == 0
                    || m_leaderboardResults.leagueConfig.playerInfo == null || m_leaderboardResults.leagueConfig.tiers == null)
                {
                    m_leaderboardResults.leagueConfig = null;

                    if (LeaderboardsLeagueManager.Instance != null)
                    {
                        m_leaderboardResults.leagueConfig = LeaderboardsLeagueManager.Instance.Config;
                    }
                }

                return true;
            }
        }

        catch
        {
        }

        return false;
    }

    void Update()
    {
        // Checks run cheapest-first each frame; a resync only starts when the board is live, the
        // lock is free and a previous sync has set m_lastUpdateTime.
        if(LeaderboardAvailable)
        { 
            if(Busy == false)
            { 
                if(m_lastUpdateTime > 0)
                {
                    DateTime now = GalvodorApiGeneral.GetDeveloperServerTimeNow();
                    int currentTime = now.GetUnixTimestamp();

                    // 3600 seconds is one hour since the last applied response; SetLeaderboard
                    // refreshes m_lastUpdateTime, which restarts the hour.
                    if (currentTime - m_lastUpdateTime > 3600)
                        StartCoroutine(SyncCurrentLeaderboard(null, null));
                }
            }
        }
    }


    /// <summary>
    /// Buckets are pairs of timezones (e.g. Timezone of 2,3 maps to bucket of 1, Timezone 0,1 is bucket 0)
    /// This function maps the timezone to the correct bucket.
    /// </summary>
    /// <param name="timezone"></param>
    /// <returns></returns>
    public static int GenerateBucketTimezone(int timezone)
    {
        // Integer division truncates toward zero, so 3 and 2 give 1, while -1, 0 and 1 all give 0,
        // and -2 and -3 give -1.
        return timezone / 2;
    }

    /// <summary>
    /// Given a bucket timezone calculate the lowest (i.e. earliest) timezone for this bucket.
    /// </summary>
    /// <param name="bucketTimezone"></param>
    /// <returns></returns>
    public static int GetWeeklyBucketMinimumTimezone(int bucketTimezone)
    {
        // A positive bucket b starts at timezone 2b, e.g. bucket 1 at timezone 2. Bucket 0 starts
        // at -1, because it covers -1, 0 and 1. A negative bucket b starts at 2b-1, e.g. bucket -1
        // at timezone -3.
        if (bucketTimezone > 0)
            return bucketTimezone * 2;

        return (bucketTimezone * 2) - 1;
    }

    /// <summary>
    /// Return date of the start of the next bucket resetting time (coordinated time)
    /// </summary>
    /// <returns></returns>
    public static DateTime GetBucketDate(int timezone)
    {
        // E.g. timezone 5 gives bucket 2, minimum timezone 4, and so server time now plus four
        // hours.
        int bucketTimezone = GenerateBucketTimezone(timezone);
        int minTimezone = GetWeeklyBucketMinimumTimezone(bucketTimezone);

        DateTime bucketDate = GalvodorApiGeneral.GetDeveloperServerTimeNow().AddHours(minTimezone);

        return bucketDate;
    }

    private DateTime GetWeeklyLeaderboardEndTimeLocal()
    {
        DateTime playerLeaderboardDate = GetBucketDate(m_playerProfile.Timezone);

        DateTime now = GalvodorApiGeneral.GetDeveloperServerTimeNow();
        // Equals minus the bucket's minimum timezone in hours; it is added back at the end to
        // return from bucket-local time to server time.
        TimeSpan timezoneDifference = now - playerLeaderboardDate;

        // The four steps move the time to 23:59:59.000 of the same day; the hours step runs last
        // so the earlier steps cannot roll the date.
        playerLeaderboardDate = playerLeaderboardDate.AddMilliseconds(-playerLeaderboardDate.Millisecond);
        playerLeaderboardDate = playerLeaderboardDate.AddSeconds(59 - playerLeaderboardDate.Second);
        playerLeaderboardDate = playerLeaderboardDate.AddMinutes(59 - playerLeaderboardDate.Minute);
        playerLeaderboardDate = playerLeaderboardDate.AddHours(23 - playerLeaderboardDate.Hour);

        // Days since Monday, with Sunday wrapped from -1 to 6; adding 6 minus that lands on
        // Sunday. E.g. Wednesday gives 2, so four days are added.
        int days = (int)playerLeaderboardDate.DayOfWeek - (int)DayOfWeek.Monday;

        if (days < 0)
            days += 7;

        playerLeaderboardDate = playerLeaderboardDate.AddDays(6 - days);

        playerLeaderboardDate = playerLeaderboardDate.Add(timezoneDifference);

        return playerLeaderboardDate.ToLocalTime();
    }

    public DateTime GetLeaderboardEndTimeLocal()
    {
        // The newest pending bucket's end time is used only while it is still ahead of server
        // time; otherwise the computed weekly Sunday end applies.
        if (m_playerProfile.PendingBuckets != null && m_playerProfile.PendingBuckets.Count > 0)
        {
            PlayerProfile.PendingBucket bucket = GetNewestBucket();
            DateTime end = Utilities.UnixTimeStampToDateTime((uint)bucket.endTime);

            if (end > GalvodorApiGeneral.GetDeveloperServerTimeNow())
            {
                return end.ToLocalTime();
            }
        }

        return GetWeeklyLeaderboardEndTimeLocal();
    }

    public DateTime GetShowStartTimeLocal()
    {
        DateTime cutoffTime = GetLeaderboardEndTimeLocal();

        // E.g. availableFrom 12 puts the show start twelve hours before the leaderboard end.
        if(LeaderboardInfo != null && LeaderboardInfo.liveShow.availableFrom != 0)
        {
            cutoffTime = cutoffTime.AddHours(-LeaderboardInfo.liveShow.availableFrom);
        }
        else
        {
            cutoffTime = cutoffTime.AddDays(-2);
        }

        return cutoffTime;
    }

    /// <summary>
    /// Picks the bucket with the smallest endTime; on ties the first one in the list is kept, and a
    /// null or empty list gives null.
    /// </summary>
    private PlayerProfile.PendingBucket GetOldestBucket()
    {
        if (m_playerProfile.PendingBuckets == null)
            return null;

        PlayerProfile.PendingBucket oldestBucket = null;

        foreach (PlayerProfile.PendingBucket bucket in m_playerProfile.PendingBuckets)
        {
            if (oldestBucket == null || bucket.endTime < oldestBucket.endTime)
                oldestBucket = bucket;
        }

        return oldestBucket;
    }

    /// <summary>
    /// Picks the bucket with the largest endTime; on ties the first one in the list is kept, and a
    /// null or empty list gives null.
    /// </summary>
    private PlayerProfile.PendingBucket GetNewestBucket()
    {
        if (m_playerProfile.PendingBuckets == null)
            return null;

        PlayerProfile.PendingBucket newestBucket = null;

        foreach (PlayerProfile.PendingBucket bucket in m_playerProfile.PendingBuckets)
        {
            if (newestBucket == null || bucket.endTime > newestBucket.endTime)
                newestBucket = bucket;
        }

        return newestBucket;
    }


    // When the player is inactive in a leaderboard we update to get the latest data so we have the correct row
    // but we don't want to lockout the player when he does have an event so we call this function rather than
    // the boilerplate 
    public IEnumerator SyncCurrentLeaderboard(Action onSuccess = null, Action onFailure = null)
    {
        // With no pending buckets it reports failure at once without taking the lock.
        if (m_playerProfile.PendingBuckets == null || m_playerProfile.PendingBuckets.Count <= 0)
        {
            if (onFailure != null) onFailure();
            yield break;
        }

        PlayerProfile.PendingBucket newestBucket = GetNewestBucket();

        yield return StartCoroutine(SyncLeaderboard(newestBucket.v2id, onSuccess, onFailure));
    }

    private IEnumerator SyncLeaderboard(string id, Action onSuccess, Action onFailure)
    {
        SyncBlock.Locker lck = new SyncBlock.Locker();
        // Waits until the shared lock is free, so this request never overlaps another locked
        // leaderboard request from this component.
        yield return lck.Lock(m_syncBlock, "SyncLeaderboard");

        GalvodorApiOperation op = m_galvodorApiAdapter.Download("/weeklyleaderboards/v2/" + id, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(op));

        LeaderboardResponseData resp = op.DeserializeResponse<LeaderboardResponseData>();
        // LeaderboardInfo changes only on a successful response. SetLeaderboard repeats the null
        // and success check itself, and it leaves the pending bucket list untouched here.
        if (resp != null && resp.success)
            LeaderboardInfo = resp.lbParams;

        if (SetLeaderboard(Leaderboard, resp, false))
        {
            // Callbacks run before Unlock, so the lock is still held while they execute.
            if (onSuccess != null) onSuccess();
        }
        else
        {
            if (onFailure != null) onFailure();
        }

        lck.Unlock();
    }

    public IEnumerator SetLeaderboardType(string leagueType, Action onSuccess, Action onFailure)
    {
        SyncBlock.Locker lck = new SyncBlock.Locker();
        yield return lck.Lock(m_syncBlock, "SetLeaderboardType");

        // The body is the JSON object {"lbType": leagueType}; only currentParams from the reply is
        // kept.
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("lbType", leagueType);
        string data = MiniJSON.Json.Serialize(dict); 

        GalvodorApiOperation op = m_galvodorApiAdapter.Upload("PUT", "/weeklyleaderboards/type", data, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(op));

        LeaderboardTypeResponseData resp = op.DeserializeResponse<LeaderboardTypeResponseData>();
        if (resp != null && resp.success)
        {
            LeaderboardInfo = resp.currentParams;

            if (onSuccess != null) onSuccess();
        }
        else
        {
            if (onFailure != null) onFailure();
        }

        lck.Unlock();
    }

    public IEnumerator UpdateLeaderboard(int addedScore, Action onSuccess, Action onFailure)
    {
        // Harvest is attempted first and outside this lock, because TryHarvestLeaderboard takes
        // the same lock itself and runs to completion before the score is posted.
        yield return StartCoroutine(TryHarvestLeaderboard(null, null));

        SyncBlock.Locker lck = new SyncBlock.Locker();
        yield return lck.Lock(m_syncBlock, "UpdateLeaderboard");

        bool isMaleProDancer = ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer);
        CharacterDataGalvodorApi apiCharacterData = new CharacterDataGalvodorApi(m_playerProfile.FemaleCharacter, m_playerProfile.MaleCharacter, isMaleProDancer);
        // Fame is the index of the player's current fan rank, not a fan count.
        string data = JsonUtility.ToJson(new LeaderboardPostData(addedScore, FansManager.Instance.GetCurrentRank().m_index, apiCharacterData.character, m_playerProfile.PlayerName, m_playerProfile.PartnerCharacterID));

        GalvodorApiOperation op = m_galvodorApiAdapter.Upload("POST", "/weeklyleaderboards", data, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
        yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(op));

        LeaderboardResponseData resp = op.DeserializeResponse<LeaderboardResponseData>();
        if (resp != null && resp.success)
            LeaderboardInfo = resp.lbParams;

        // true lets a non-null bucket list in the reply replace the profile's pending buckets.
        if (SetLeaderboard(Leaderboard, resp, true))
        {
            if (onSuccess != null) onSuccess();
        }
        else
        {
            if (onFailure != null) onFailure();
        }

        lck.Unlock();
    }

    private bool TryGetBucketForHarvest(out PlayerProfile.PendingBucket bucketToHarvest)
    {
        bucketToHarvest = null;

        // Each exit writes a distinct HarvestTestValidity value recording which check stopped the
        // harvest or let it through.
        if(m_playerProfile.PendingBuckets == null || m_playerProfile.PendingBuckets.Count <= 0)
        {
            PlayerPrefs.SetInt("HarvestTestValidity", 1);
            PlayerPrefs.Save();

            return false;
        }

        // The candidate is the earliest-ending bucket, so ended buckets are harvested oldest
        // first, one per call.
        PlayerProfile.PendingBucket newestBucket = GetOldestBucket();

        if (newestBucket == null)
        {
            PlayerPrefs.SetInt("HarvestTestValidity", 2);
            PlayerPrefs.Save();
            return false;
        }

        DateTime bucketEnd = Utilities.UnixTimeStampToDateTime((uint)newestBucket.endTime);

        // A bucket still running by server time cannot be harvested yet.
        if (bucketEnd > GalvodorApiGeneral.GetServerTimeNow())
        {
            PlayerPrefs.SetInt("HarvestTestValidity", 3);
            PlayerPrefs.Save();

            return false;
        }

        bucketToHarvest = newestBucket;

        PlayerPrefs.SetInt("HarvestTestValidity", 4);
        PlayerPrefs.Save();

        return true;
    }

    public void BeginSyncAndTryHarvestLeaderboard(Action onSuccess = null, Action onFailure = null)
    {
        StartCoroutine(SyncAndTryHarvestLeaderboard(onSuccess, onFailure));
    }

    private IEnumerator SyncAndTryHarvestLeaderboard(Action onSuccess, Action onFailure)
    {
        // The harvest runs whatever the sync result, so onFailure may be called by the sync and
        // then again, or followed by onSuccess, from the harvest.
        yield return StartCoroutine(SyncCurrentLeaderboard(null, onFailure));
        yield return StartCoroutine(TryHarvestLeaderboard(onSuccess, onFailure));
    }

    public IEnumerator TryHarvestLeaderboard(Action onSuccess = null, Action onFailure = null)
    {
        // The FTUE exit calls neither callback and leaves AttemptingHarvest untouched.
        if (FtueStoreState.IsInFTUE())
            yield break;

        GalvodorApiLeaderboard.LeaderboardResultsResponse resp = null;

        AttemptingHarvest = true;

        string bucket = null;

        {
            PlayerProfile.PendingBucket bucketToHarvest = null;

            if (!TryGetBucketForHarvest(out bucketToHarvest) || bucketToHarvest == null)
            {
                // With nothing to harvest, previously saved results are reloaded and the state is
                // set to Completed so they can be shown; neither callback is called on this path.
                if (TryGetLeaderboardResults())
                {
                    Debug.LogError("This Used To Create Game Manager");
                    LeaderboardsResultState = LeaderboardsResultManager.LeaderboardDisplayState.Completed;
                }

                AttemptingHarvest = false;

                yield break;
            }

            bucket = bucketToHarvest.pendingBucket;
        }

        SyncBlock.Locker lck = new SyncBlock.Locker();
        yield return lck.Lock(m_syncBlock, "TryHarvestLeaderboard");

        PlayerPrefs.SetInt("HarvestTestShow", 0);
        PlayerPrefs.Save();

        {
            GalvodorApiOperation op = m_galvodorApiAdapter.Upload("POST", "/weeklyleaderboards/" + bucket + "/harvest", "{}", m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
            yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(op));

            resp = op.DeserializeResponse<LeaderboardResultsResponse>();
        }

        bool sendHarvestAnalytic = false;

        if (resp != null && resp.success)
        {
            // The top-level success flag is copied in because SetLeaderboard rejects responses
            // whose own success is false.
            resp.leaderboardData.success = resp.success;

            m_playerProfile.PendingBuckets = resp.leaderboardData.bucketList2;

            m_leaderboardResults = new LeaderboardResults();
            // Results get their own LeaderboardData, so the harvested bucket's final standings
            // never overwrite the live Leaderboard.
            m_leaderboardResults.leaderboardData = new LeaderboardData();

            // rewardsData is used when it carries inventory rewards; otherwise rewards come from
            // gachaData. Only this first branch can trigger the analytics event, and only if the
            // standings were applied.
            if (resp.rewardsData != null && resp.rewardsData.inventoryRewards != null)
            {
                m_leaderboardResults.gachaRewards = resp.rewardsData;
                m_playerInventory.AddRewardsToLocalInventory(m_leaderboardResults.gachaRewards);

                if (SetLeaderboard(m_leaderboardResults.leaderboardData, resp.leaderboardData, false))
                {
                    sendHarvestAnalytic = true;
                }
                m_playerProfile.RefreshProfileBegin();
            }
            else
            {
                m_leaderboardResults.gachaRewards = resp.gachaData.rewards;
                m_playerInventory.AddRewardsToLocalInventory(m_leaderboardResults.gachaRewards);

                SetLeaderboard(m_leaderboardResults.leaderboardData, resp.leaderboardData, false);

                if (resp.gachaData.needsProfileUpdate)
                {
                    PlayerProfile.ProfileBlob profileBlob = new PlayerProfile.ProfileBlob();

                    profileBlob.success = true;
                    profileBlob.profile = resp.gachaData.profile;

                    m_playerProfile.UpdateProfile(profileBlob);
                }
            }

            //  Try to get the league configuration for the bucket we just harvested
            bool gotLeagueConfig = false;

            if (bucket != null)
            {
                GalvodorApiOperation leagueOperation = m_galvodorApiAdapter.Download("/weeklyleaderboards/league/" + bucket, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);
                // The league config is fetched for the harvested bucket specifically, so results
                // show the tiers that applied in that week.
                yield return StartCoroutine(leagueOperation);

                LeagueConfigBlob profileLeagueBlob = leagueOperation.DeserializeResponse<LeagueConfigBlob>();

                if (profileLeagueBlob != null && profileLeagueBlob.success)
                {
                    m_leaderboardResults.leagueConfig = profileLeagueBlob.data;
                    gotLeagueConfig = true;
                }
            }

            //  Couldn't retrieve league configuration for this bucket.  Mark leagueConfig as not ready so it will use the current configuration instead.
            if (!gotLeagueConfig)
            {
                //  Config may already be present in a legacy LeaderboardResults instance.  Re-use it if so.
                if (m_leaderboardResults.leagueConfig == null)
                {
                    m_leaderboardResults.leagueConfig = new LeagueConfig();
                }

                // -1 makes both league-config helpers skip this stored config and use the live
                // manager's config instead.
                m_leaderboardResults.leagueConfig.leagueVersion = -1;
            }

            if (sendHarvestAnalytic)
            {
                HarvestAnalytic();
            }

            // Saved before the analytics event below, so the results survive a restart even if
            // that step throws.
            SaveLeaderboardResultsData();

            if (Instance.m_leaderboardResults != null)
            {
                LeagueConfig leagueConfig = LeagueConfigForWeeklyResultsLeaderboard();
                LeagueTierConfig leagueTier = leagueConfig.GetPlayerTier();

                // PlayerPosition is 1-based while positions is 0-based; e.g. first place reads
                // positions[0].
                int playerPosition = Instance.m_leaderboardResults.leaderboardData.PlayerPosition - 1;
                LeagueTierPosition leagueTierPosition = leagueTier.positions[playerPosition];
                bool tierUp = leagueTierPosition.tierUp;
                Dictionary<string, object> eventValue = new Dictionary<string, object>();

                // Each tier reward becomes an entry keyed by item id holding its quantity and
                // type.
                if (leagueTierPosition.rewards.Count > 0)
                {
                    foreach (LeagueTierPositionRewardItem item in leagueTierPosition.rewards)
                    {
                        Dictionary<string, object> rewardInfo = new Dictionary<string, object>();
                        rewardInfo.Add("quantity", item.quantity);
                        rewardInfo.Add("type", item.type);
                        eventValue.Add(item.id, rewardInfo);
                    }
                }

                Dictionary<string, object> bratazoEventValue = new Dictionary<string, object>();
                bratazoEventValue.Add("kind", "leaderboardResults");
                bratazoEventValue.Add("position", Instance.m_leaderboardResults.leaderboardData.PlayerPosition);
                bratazoEventValue.Add("fan_score", Instance.m_leaderboardResults.leaderboardData.PlayerScore);
                bratazoEventValue.Add("qualified", tierUp);
                bratazoEventValue.Add("prizes", eventValue);
                bratazoEventValue.Add("league_id", leagueTier.id);
                bratazoEventValue.Add("league_name", leagueTier.name);
                SeldeVik.BratazoHelper.SendBratazoEvent(bratazoEventValue);
            }

            LeaderboardsResultState = LeaderboardsResultManager.LeaderboardDisplayState.Completed;

            PlayerPrefs.SetInt("HarvestTestHarvest", 1);
            PlayerPrefs.Save();

            // Marks the live board harvested, which makes LeaderboardAvailable false and stops
            // Update from auto-syncing it.
            Leaderboard.Harvested = true;
            m_playerProfile.ProDancerSwapIsFree = true;

            if (onSuccess != null) onSuccess();
        }
        else
        {
            PlayerPrefs.SetInt("HarvestTestShown", 0);
            PlayerPrefs.Save();

            if (onFailure != null) onFailure();
        }

        AttemptingHarvest = false;

        lck.Unlock();
    }

    private void HarvestAnalytic()
    {
        // The delegate captures this results object, but the league config is looked up when the
        // delegate runs, not now.
        GalvodorApiLeaderboard.LeaderboardResults localResults = this.m_leaderboardResults;

        DelayedAnalyticsFunc func = () =>
        {
            // Returning false signals that a dependency is not ready yet and the event was not
            // sent; true means it was sent.
            if (DeltaDNA.DDNA.Instance == null)
            {
                return false;
            }

            LeagueConfig leagueConfig = LeagueConfigForWeeklyResultsLeaderboard();
            if (leagueConfig == null)
            {
                return false;
            }

            long playerScore = 0;
            string playerPosition = string.Empty;
            bool wasPromoted = false;
            string prize = string.Empty;
            string leagueId = string.Empty;
            string leagueName = string.Empty;
            string fanCurrencyReceived = string.Empty;
            int hardCurrencyReceived = 0;

            // Currency rewards are summed into gems_in, while other rewards are joined as "id :
            // quantity," into dress_id.
            if (localResults.gachaRewards.inventoryRewards.Count > 0)
            {
                for (int i = 0; i < localResults.gachaRewards.inventoryRewards.Count; i++)
                {
                    if (localResults.gachaRewards.inventoryRewards[i].type == ItemType.Currency)
                    {
                        hardCurrencyReceived += localResults.gachaRewards.inventoryRewards[i].quantity;
                    }
                    else
                    {
                        prize += string.Format("{0} : {1},", localResults.gachaRewards.inventoryRewards[i].id, localResults.gachaRewards.inventoryRewards[i].quantity);
                    }
                }
            }

            // Position, score and league are filled only for league version 1 or later; otherwise
            // the event reports "No Position" and a score of 0.
            if (leagueConfig.leagueVersion >= 1)
            {
                int playerPositionIndex = localResults.leaderboardData.PlayerPosition - 1;
                LeagueTierPosition leagueTierPosition = leagueConfig.GetPlayerTier().positions[playerPositionIndex];
                wasPromoted = leagueTierPosition.tierUp;
                playerScore = localResults.leaderboardData.PlayerScore;
                playerPosition = localResults.leaderboardData.PlayerPosition.ToString();
                leagueId = leagueConfig.id;
                leagueName = leagueConfig.GetPlayerTier().name;
            }

            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "lineup_position", string.IsNullOrEmpty(playerPosition) ? "No Position" : playerPosition },
                { "lineup_progression", wasPromoted ? "promoted" : "remain" },
                { "lineup_tier", leagueName },
                { "lineup_league", leagueId },
                { "weekly_fans", playerScore },
                { "dress_id", string.IsNullOrEmpty(prize) ? "No Prize" : prize },
                { "gender", ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer) ? "FEMALE" : "MALE" }
            };

            if (hardCurrencyReceived > 0)
            {
                data.Add("gems_in", hardCurrencyReceived);
            }

            AnalyticsManager.Instance.SendAnalytics("lineupResults", data);

            return true;
        };

        GlobalObjectLoader.m_delayedAnalytics.Add(func);
    }

    public void AddFansBegin(long amount, string reason, bool ignoreLeaderboard = false)
    {
        // The leaderboard post happens only in the success callback of the profile update, so
        // failed fan grants never reach the leaderboard.
        StartCoroutine(m_playerProfile.AddFans(amount, reason, () =>
        {
            if (!ignoreLeaderboard)
            {
                // The long is narrowed to int without a check, so values beyond the int range
                // wrap; e.g. 3,000,000,000 becomes -1,294,967,296.
                StartCoroutine(UpdateLeaderboard((int)amount, null, null));
            }
        }, null));
    }

    public void SetFans(long amount)
    {
        // Only the profile is updated; unlike AddFansBegin, no leaderboard post follows.
        StartCoroutine(m_playerProfile.SetFans(amount, () => { }, null));
    }

    //! Returns whether the response was successful and applied to the destination leaderboard
    private bool SetLeaderboard(LeaderboardData destLeaderboard, LeaderboardResponseData data, bool updateBucketList)
    {
        // A null or unsuccessful response leaves destLeaderboard and m_lastUpdateTime unchanged
        // and returns false.
        if (data != null && data.success)
        {
            LeaderboardData leaderboardBeforeData = new LeaderboardData(destLeaderboard);

            if (updateBucketList && data.bucketList2 != null)
            {
                m_playerProfile.PendingBuckets = data.bucketList2;
            }
            destLeaderboard.m_endTimestamp = data.endTimestamp;

            destLeaderboard.m_players.Clear();

            // When the player's id is not in data, index stays 0 and the window starts at the top.
            int index = 0;
            for (int i = 0; i < data.data.Count; ++i)
            {
                if (data.data[i].id == m_playerProfile.Profile)
                {
                    index = i;
                    break;
                }
            }

            int startIndex = 0;
            // For a player at index 10 or more, the window ends on the player's row; e.g. index 14
            // gives startIndex 5 and rows 5 to 14.
            if (index >= 10)
            {
                startIndex = index - 9;
            }

            List<LeaderboardPlayerData> ghosts = data.ghost;
            // This sorts the response's own ghost list in ascending score, so the lowest-scoring
            // ghosts fill gaps first.
            ghosts.Sort((LeaderboardPlayerData s1, LeaderboardPlayerData s2) => { return s1.score.CompareTo(s2.score); });

            int nextListIdx = startIndex, nextGhostIdx = 0;
            // Exactly ten slots are tried: real rows from startIndex come first, and ghosts are
            // used only after data runs out.
            for (int n = 0; n < 10; ++n)
            {
                if (data.data.Count > nextListIdx)
                {
                    destLeaderboard.m_players.Add(data.data[nextListIdx]);
                    ++nextListIdx;
                }
                else if (data.ghost.Count > nextGhostIdx)
                {
                    bool duplicate = false;
                    foreach (LeaderboardPlayerData destPlayerData in destLeaderboard.m_players)
                    {
                        if (destPlayerData.id == data.ghost[nextGhostIdx].id)
                        {
                            duplicate = true;
                            break;
                        }
                    }

                    // A ghost whose id is already listed is skipped but still uses up its slot, so
                    // fewer than ten rows can result.
                    if (!duplicate)
                    {
                        destLeaderboard.m_players.Add(data.ghost[nextGhostIdx]);
                    }
                    ++nextGhostIdx;
                }
            }

            destLeaderboard.m_players.Sort((LeaderboardPlayerData s1, LeaderboardPlayerData s2) => { return s1.score.CompareTo(s2.score) * -1; });  // sort from highest score to lowest now

            // The player's 1-based position comes from the re-sorted list. If the player's row is
            // absent, PlayerPosition, PlayerScore and Harvested keep their earlier values.
            for (int p = 0; p < destLeaderboard.m_players.Count; ++p)
            {
                if (destLeaderboard.m_players[p].id == m_playerProfile.Profile)
                {
                    destLeaderboard.PlayerPosition = p + 1;
                    destLeaderboard.PlayerScore = (long)destLeaderboard.m_players[p].score;
                    destLeaderboard.Harvested = destLeaderboard.m_players[p].metadata.harvested;

                    break;
                }
            }

            DateTime now = GalvodorApiGeneral.GetDeveloperServerTimeNow();
            m_lastUpdateTime = now.GetUnixTimestamp();

            return true;
        }
        return false;
    }
}
