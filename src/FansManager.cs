/*
 * Tracks the player's fame rank and fame rewards. Start builds a rank table from two gradient
 * lists, giving each rank a width and a cumulative starting fan count, and every rank lookup walks
 * those widths. The current rank is recomputed whenever the profile syncs; a rise is remembered
 * until the UI asks to show it, which raises OnRankUpShown. Rewards are downloaded into a static
 * list sorted by required fame. Range queries binary-search that list, and SyncPastRewards,
 * started by Update after the request flag is set at start or on resume, scans it to grant missing
 * clothing and dance moves.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FullInspector;
using Zenject;

public class FansManager : BaseBehavior
{
    public class Rank
    {
        /// <summary>
        /// Width of this rank in fans; m_startingFans is the sum of the widths of all lower ranks.
        /// </summary>
        public long m_fansTillNextRank = 0;
        [HideInInspector]
        public string m_name = null;
        [HideInInspector]
        public Sprite m_sprite = null;
        [HideInInspector]
        public bool m_ShowSpriteInMap = false;
        [HideInInspector]
        public int m_index = 0;
        [HideInInspector]
        public long m_startingFans = 0;
    }

    [Inject]
    private PlayerProfile m_playerProfile;
    [Inject]
    private PlayerInventory m_playerInventory;

    /// <summary>
    /// Set at start and on resume to request a past-rewards pass; the second flag keeps more than
    /// one pass from running at once.
    /// </summary>
    bool m_ensurePastRewards = false;
    bool m_analyzingPastRewards = false;

    public StatGradientsBehaviour m_upToTransitionList;
    public StatGradientsBehaviour m_aboveTransitionList;
    public event Action<int> OnRankUpShown;
    private int m_currentRank;
    private bool m_rankedUp;
    /// <summary>
    /// Static, so rewards downloaded by SyncFameRewards are shared by every instance. It must stay
    /// sorted by ascending requiredFame for FindFameRewards and SyncPastRewards.
    /// </summary>
    private static List<RewardItem> s_rewards = new List<RewardItem>();
    [SerializeField]
    readonly List<Sprite> m_rankImages = new List<Sprite>();
    [SerializeField]
    readonly List<String> m_rankNames = new List<String>();
    [SerializeField]
    readonly List<bool> m_rankImageEnabled = new List<bool>();

    /// <summary>
    /// Assigned in Start, so Instance is null until the first instance has started.
    /// </summary>
    static FansManager m_instance = null;
    public static FansManager Instance
    {
        get
        {
            return m_instance;
        }
    }

    List<Rank> m_ranks = new List<Rank>();

    void OnEnable()
    {
        PlayerProfile.OnProfileSynced += UpdateCurrentRank;
    }

    void OnDisable()
    {
        PlayerProfile.OnProfileSynced -= UpdateCurrentRank;
        // StopAllCoroutines can end a running SyncPastRewards before it clears this flag, so it is
        // cleared here to let a later pass start.
        m_analyzingPastRewards = false;
        StopAllCoroutines();
    }

    // Use this for initialization
    private void Start()
    {
        m_ensurePastRewards = true;
        m_analyzingPastRewards = false;
        m_instance = this;
        // The above-transition list sets the rank count; ranks whose index lies within the up-to
        // list take their width from it instead.
        int numGradients = m_aboveTransitionList.m_gradients.Count;
        for (int i = 0; i < numGradients; ++i)
        {
            Rank rank = new Rank();
            rank.m_index = i;
            if (i < m_upToTransitionList.m_gradients.Count)//if it's in up to transition
            {
                rank.m_fansTillNextRank = (long)m_upToTransitionList.m_gradients[i].NewSubPointsForNextPoint;
            }
            else
            {
                rank.m_fansTillNextRank = (long)m_aboveTransitionList.m_gradients[i].NewSubPointsForNextPoint;
            }
            rank.m_name = GetRankName(i);
            rank.m_sprite = GetRankImage(i);
            rank.m_ShowSpriteInMap = GetRankImageEnabled(i);
            m_ranks.Add(rank);
        }

        // Cumulative starts: widths 10, 20 and 30 give starting fans 0, 10 and 30.
        long startingFans = 0;
        for (int i = 0; i < m_ranks.Count; ++i)
        {
            m_ranks[i].m_startingFans = startingFans;
            startingFans += m_ranks[i].m_fansTillNextRank;
        }
        m_currentRank = CalculateRank(m_playerProfile.Fans);

        DevOptions.Instance.m_intOptions.AddAndSubscribeToOption("Rank", 1, m_ranks.Count, DevRankEventHandler);
        DevOptions.Instance.m_longOptions.AddAndSubscribeToOption("Fans", 0, m_ranks[m_currentRank].m_fansTillNextRank - 1, DevFansEventHandler);
    }

    void OnDestroy()
    {
        // DevOptions may already be gone during teardown, in which case unsubscribing is skipped.
        if (DevOptions.Instance != null)
        {
            DevOptions.Instance.m_intOptions.UnsubscribeFromOption("Rank", DevRankEventHandler);
            DevOptions.Instance.m_longOptions.UnsubscribeFromOption("Fans", DevFansEventHandler);
        }
    }

    public Rank GetRankForFans(long fans)
    {
        int rank = CalculateRank(fans);
        return m_ranks[rank];
    }

    public Rank GetRankInfo(int rank)
    {
        return m_ranks[rank];
    }

    Sprite GetRankImage(int rank)
    {
        // The image, enabled and name lists may be shorter than the rank list; missing entries
        // fall back to null, false or an empty string.
        if (rank < m_rankImages.Count && rank >= 0)
        {
            return m_rankImages[rank];
        }
        return null;
    }

    bool GetRankImageEnabled(int rank)
    {
        if (rank < m_rankImageEnabled.Count && rank >= 0)
        {
            return m_rankImageEnabled[rank];
        }
        return false;
    }

    string GetRankName(int rank)
    {
        if (rank < m_rankNames.Count && rank >= 0)
        {
            return m_rankNames[rank];
        }
        return string.Empty;
    }

    public int MaxRank { get { return m_ranks.Count - 1; } }

    public Rank GetCurrentRank()
    {
        return m_ranks[m_currentRank];
    }

    public string FormatFans(long fans)
    {
        // Below 100000 the exact number is shown. Thousands use integer division, so 250999
        // becomes 250k. The custom formats scale by 1000 for each comma before the decimal point,
        // so 1234567 becomes 1.23m and 1234567890 becomes 1.23b, using the current culture's
        // separators.
        if (fans < 100000)
        {
            return fans.ToString();
        }
        else if (fans < 1000000)
        {
            long fansK = fans / 1000;
            return string.Format("{0}k", fansK);
        }
        else if (fans < 1000000000)
        {
            return string.Format("{0:#,,.00}m", fans);
        }
        else
        {
            return string.Format("{0:#,,,.00}b", fans);
        }
    }

    public float GetFansFractionFor(long fans, Rank rank)
    {
        // Gives the position within the rank: starting at 10 with width 20, 25 fans gives 15 / 20
        // = 0.75. Values past the width are capped at 1, and fans below the start give a negative
        // fraction.
        long fansTillbaseRank = fans - rank.m_startingFans;
        long fansTillNextRank = rank.m_fansTillNextRank;
        if (fansTillbaseRank > fansTillNextRank)
        {
            return 1f;
        }
        float fansFraction = (float)fansTillbaseRank / (float)fansTillNextRank;
        return fansFraction;
    }

    public float GetFansFraction()
    {
        return GetFansFractionFor(m_playerProfile.Fans, m_ranks[m_currentRank]);
    }

    public float GetFriendsFansFraction(long fans, int rank)
    {
        float result = GetFansFractionFor(fans, m_ranks[rank]);
        return result;
    }

    public long GetFansTillNextRank()
    {
        return m_ranks[m_currentRank].m_fansTillNextRank;
    }

    public void TriggerFansShownEventIfRankedUp()
    {
        // Only UpdateCurrentRank sets m_rankedUp, and only when the rank increases, so this fires
        // at most once per rise.
        if (m_rankedUp)
        {
            TriggerFansShownEvent();
            m_rankedUp = false;
        }
    }

    public void TriggerFansShownEvent()
    {
        if (OnRankUpShown != null)
        {
            OnRankUpShown(m_currentRank);
        }
        // Cleared even when nobody subscribes, so a pending rank-up is consumed either way.
        m_rankedUp = false;
    }

    public void UpdateCurrentRank()
    {
        int newRank = CalculateRank(m_playerProfile.Fans);
        // A drop in rank updates the value without flagging anything.
        if (newRank > m_currentRank)
        {
            m_rankedUp = true;
        }
        m_currentRank = newRank;
    }

    public int GetFriendRank(long fans)
    {
        return CalculateRank(fans);
    }

    int CalculateRank(long totalFans)
    {
        // Subtracts each rank's width until the total goes negative. With widths 10 and 20, 15
        // gives 5 and then -15, so rank 1. Exactly 10 also lands in rank 1, since a boundary
        // belongs to the higher rank. Totals past every width stay in the last rank.
        for (int i = 0; i < m_ranks.Count; ++i)
        {
            totalFans -= m_ranks[i].m_fansTillNextRank;
            if (totalFans < 0)
            {
                return i;
            }
        }
        return m_ranks.Count - 1;
    }

    /*
     * 
     * Fame rewards
     * 
     */
    public List<RewardItem> GetFameRewards()
    {
        return s_rewards;
    }

    /// <summary>
    /// Downloads the profile's fame rewards with the profile's credentials, running the request on
    /// the profile's coroutine host. It retries every second until a response deserializes with
    /// success set.
    /// </summary>
    public static IEnumerator SyncFameRewards(GalvodorApiAdapter galvodorApiAdapter, PlayerProfile playerProfile)
    {
        bool syncComplete = false;
        while (!syncComplete)
        {
            GalvodorApiOperation fameRewardsOperation = galvodorApiAdapter.Download(
                "/profiles/" + playerProfile.Profile + "/famerewards",
                playerProfile.Id,
                playerProfile.Secret,
                playerProfile.Profile);

            yield return playerProfile.StartCoroutine(fameRewardsOperation);

            RankUpRewardsBlob fameRewards = fameRewardsOperation.DeserializeResponse<RankUpRewardsBlob>();
            if (fameRewards != null && fameRewards.success)
            {
                // Replaced and re-sorted so the binary searches in FindFameRewards stay valid.
                s_rewards = fameRewards.rewards;
                s_rewards.Sort(FameRewardItemFameComparer.Increasing);

                syncComplete = true;
            }

            if (!syncComplete)
            {
                yield return new WaitForSeconds(1f);
            }
        }
    }

    [Serializable]
    public class RankUpRewardsBlob : RankUpRewards
    {
        public bool success;
    }

    public class FameRewardItemFameComparer : IComparer<RewardItem>
    {
        public static readonly FameRewardItemFameComparer Increasing = new FameRewardItemFameComparer(true);
        public static readonly FameRewardItemFameComparer Decreasing = new FameRewardItemFameComparer(false);

        private int m_orderModifier;

        private FameRewardItemFameComparer(bool increasingOrder)
        {
            m_orderModifier = increasingOrder ? 1 : -1;
        }

        #region IComparer<T>
        public int Compare(RewardItem objA, RewardItem objB)
        {
            return objA.requiredFame.CompareTo(objB.requiredFame) * m_orderModifier;
        }
        #endregion
    }

    // Find all fame rewards in the given range. Assumes both boundaries included.
    public void FindFameRewards(long minFans, long maxFans, List<RewardItem> result)
    {
        RewardItem minItem = new RewardItem();
        minItem.requiredFame = minFans;
        // When nothing matches, List.BinarySearch returns the complement of the insertion point,
        // which is the index of the first larger entry. If that is past the end or above maxFans,
        // nothing is in range.
        int index0 = s_rewards.BinarySearch(minItem, FameRewardItemFameComparer.Increasing);
        if (index0 < 0)
        {
            index0 = ~index0;
            if (index0 < s_rewards.Count)
            {
                if (s_rewards[index0].requiredFame > maxFans)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
        // With duplicates the search may land on any equal entry, so it steps back to the first
        // one.
        while (index0 > 0 && s_rewards[index0 - 1].requiredFame == minFans)
        {
            --index0;
        }

        RewardItem maxItem = new RewardItem();
        maxItem.requiredFame = maxFans;
        // Example with rewards at 5, 10, 10, 20 and range 10 to 15: the start resolves to index 1.
        // 15 is not found, and its insertion point 3 minus one gives index 2, so entries 1 and 2
        // are appended. The result list is appended to, not cleared.
        int index1 = s_rewards.BinarySearch(maxItem, FameRewardItemFameComparer.Increasing);
        if (index1 < 0)
        {
            index1 = ~index1 - 1;
            if (s_rewards[index1].requiredFame < minFans)
            {
                return;
            }
        }
        else
        {
            // An exact match steps forward past further entries equal to maxFans so all of them
            // are included.
            for (int endIndex = index1 + 1;
                endIndex < s_rewards.Count && s_rewards[endIndex].requiredFame == maxFans;
                ++endIndex)
            {
                ++index1;
            }
        }

        int resultCount = index1 - index0 + 1;
        if (resultCount > result.Capacity)
        {
            result.Capacity = resultCount;
        }
        for (int i = index0; i <= index1; ++i)
        {
            result.Add(s_rewards[i]);
        }
    }

    public RewardItem FindFirstFameReward(string id)
    {
        for (int i = 0; i < s_rewards.Count; ++i)
        {
            if (s_rewards[i].id == id)
            {
                return s_rewards[i];
            }
        }
        return null;
    }

    // Find which step in the fame progress bar we are at, starting from 0
    public int FindFameStepIndex(Rank rank, long totalFans)
    {
        long fans = m_playerProfile.Fans;
        if (rank == null)
        {
            rank = FansManager.Instance.GetRankForFans(totalFans);
        }

        // Find all fame rewards that are in when our fans are at currently
        List<RewardItem> items = new List<RewardItem>();
        // The window starts one above the rank's start, so a reward exactly at the starting count
        // falls outside it.
        FindFameRewards(rank.m_startingFans + 1, rank.m_startingFans + rank.m_fansTillNextRank, items);

        // Look at each fame reward and count how many
        // distinct required fame thresholds we have passed
        long prevRequiredFame = 0;
        int rewardsCleared = 0;
        // Rewards at 12, 12 and 18 with totalFans 15 give 1: the second 12 is not a new threshold,
        // and 18 is not reached.
        for (int i = 0; i < items.Count; ++i)
        {
            // If we haven't cleared the fame goal for
            // this fame reward then just return the
            // number of fame rewards we've cleared
            if (items[i].requiredFame > totalFans)
            {
                return rewardsCleared;
            }

            // This is a new fame threshold, add 1 to our count
            if (items[i].requiredFame > prevRequiredFame)
            {
                prevRequiredFame = items[i].requiredFame;
                ++rewardsCleared;
            }
        }

        // If we get here, we've cleared all
        // the fame rewards for this rank.
        return rewardsCleared;
    }

    // Debug
    public void DevRankEventHandler(object sender, DevOptions.DevEventPayload<int> eventArgs)
    {
    }
    public void DevFansEventHandler(object sender, DevOptions.DevEventPayload<long> eventArgs)
    {
    }
    // End Debug

    void OnApplicationPause(bool isPaused)
    {
        // Only a resume (isPaused false) requests a pass; pausing leaves any pending request in
        // place.
        m_ensurePastRewards |= !isPaused;
    }

    IEnumerator SyncPastRewards()
    {
        if (m_analyzingPastRewards)
            yield break;
        m_analyzingPastRewards = true;
        // Waits one frame at a time until fame rewards have been downloaded.
        while (s_rewards.Count <= 0)
        {
            yield return null;
        }

        bool newDanceMoves = false;
        bool newClothes = false;
        List<PlayerInventory.InventoryItemData> newItems = new List<PlayerInventory.InventoryItemData>();
        long currentFame = m_playerProfile.Fans;
        // Because the list is sorted, the first reward above the current fame ends the scan.
        foreach (RewardItem item in s_rewards)
        {
            if (item.requiredFame <= currentFame)
            {
                ItemType itemType;
                try
                {
                    // Type strings that name no ItemType throw, and that reward is skipped.
                    itemType = (ItemType)Enum.Parse(typeof(ItemType), item.type);
                }
                catch (ArgumentException)
                {
                    continue;
                }
                if (itemType == ItemType.Clothing ||
                    itemType == ItemType.DanceMove)
                {
                    // Only the shortfall is granted: a reward of 3 with 1 already owned adds 2,
                    // and owning 3 or more adds none.
                    int quantity = 0;
                    PlayerInventory.InventoryItemInfo itemInfo;
                    if (m_playerInventory.Items.TryGetValue(item.id, out itemInfo))
                    {
                        quantity = item.quantity - itemInfo.quantity;
                    }
                    else
                    {
                        quantity = item.quantity;
                    }

                    if (quantity > 0)
                    {
                        PlayerInventory.InventoryItemData newItem = new PlayerInventory.InventoryItemData(item.id, quantity);
                        newItems.Add(newItem);

                        if (itemType == ItemType.Clothing)
                            newClothes = true;
                        else if (itemType == ItemType.DanceMove)
                            newDanceMoves = true;
                    }
                }
            }
            else
            {
                break;
            }
        }

        if (newItems.Count > 0)
        {
            // The inventory syncs once the unlock finishes, and both run on the inventory's own
            // coroutine host.
            m_playerInventory.StartCoroutine(m_playerInventory.UnlockItems(newItems, delegate ()
            {
                m_playerInventory.StartCoroutine(m_playerInventory.Sync());
            }));
        }
        // Cleared as soon as the unlock has been started, not when it ends.
        m_analyzingPastRewards = false;
    }

    private void Update()
    {
        // Clears the request before starting, so one request yields one pass.
        if (m_ensurePastRewards && !m_analyzingPastRewards)
        {
            m_ensurePastRewards = false;
            StartCoroutine(SyncPastRewards());
        }
    }
}
