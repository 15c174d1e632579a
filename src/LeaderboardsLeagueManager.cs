/*
 * Keeps the league configuration fetched from the weekly leaderboard backend and turns it into
 * data the leaderboard UI can show. On Start a coroutine downloads the config, retrying after the
 * adapter's network-retry prompt until a successful response arrives. Only then does the component
 * publish itself through the static Instance. GetLeagueDisplayData walks each tier and folds runs
 * of identical positions into labelled position sets, and GetRewardImage maps a reward onto the
 * inspector-configured single-spin art.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using FullInspector;
using Zenject;

public class LeaderboardsLeagueManager : BaseBehavior
{
    // config singletom
    private static LeaderboardsLeagueManager m_instance = null;
    /// <summary>
    /// Stays null until Start has finished its first successful sync, so callers reading it earlier
    /// get null.
    /// </summary>
    public static LeaderboardsLeagueManager Instance
    {
        get
        {
            return m_instance;
        }
    }

    //Zenject
    [Inject]
    private GalvodorApiAdapter m_galvodorApiAdapter;
    [Inject]
    private PlayerProfile m_playerProfile;

    // internal
    private bool m_syncing;
    /// <summary>
    /// Replaced by each successful sync and null before the first one completes.
    /// </summary>
    private LeagueConfig m_leagueConfig;

    // reward config
    // Reward id element separators
    public static readonly string[] RewardIdElementSeperators = new string[] { "/" };
    // unity
    [SerializeField]
    private List<LeagueRewardConfigSingleSpin>
        m_leagueSingleSpinRewardConfig = new List<LeagueRewardConfigSingleSpin>();

    public LeagueConfig Config
    {
        get
        {
            return m_leagueConfig;
        }
    }

    /// <summary>
    /// Only SingleSpin rewards get art. The id is split on "/" with empty parts dropped: part 0
    /// must equal a config Prefix, and part 1 must parse case-insensitively as an ItemRarity. The
    /// first config matching both wins. Any other type, no match, or any exception (an unknown type
    /// string, or an id with fewer than two parts) ends in the fallback of clear colour, scale 1
    /// and a null sprite.
    /// </summary>
    public Sprite GetRewardImage(LeagueTierPositionRewardItem reward, out Color colourOut, out float scaleOut)
    {
        try
        {
            LeaderboardsLeagueRewardType rewardType = (LeaderboardsLeagueRewardType)System.Enum.Parse(
                typeof(LeaderboardsLeagueRewardType),
                reward.type,
                true);
            if (rewardType == LeaderboardsLeagueRewardType.SingleSpin)
            {
                string[] rewardIdElements = reward.id.Split(RewardIdElementSeperators, System.StringSplitOptions.RemoveEmptyEntries);
                ItemRarity rewardRarity = (ItemRarity)System.Enum.Parse(typeof(ItemRarity), rewardIdElements[1], true);
                for (int i = m_leagueSingleSpinRewardConfig.Count, j = 0; j < i; j++)
                {
                    LeagueRewardConfigSingleSpin config = m_leagueSingleSpinRewardConfig[j];
                    if (config.Rarity == rewardRarity)
                    {
                        if (config.Prefix == rewardIdElements[0])
                        {
                            colourOut = config.Colour;
                            scaleOut = config.Scale;
                            return config.Texture;
                        }
                    }
                }
            }
        }
        catch (System.Exception)
        {
        }
        colourOut = Color.clear;
        scaleOut = 1.0f;
        return null;
    }

    /// <summary>
    /// A tens digit of 1 forces "th", so 11 to 13 (and 111 to 113) end in "th". Otherwise the ones
    /// digit decides, e.g. 22 has ones digit 2 and becomes "22nd".
    /// </summary>
    private static string ToEnglishOrdinal(int number)
    {
        string result = string.Empty;
        int ones = (number % 10);
        int tens = (number / 10) % 10;
        if (tens == 1)
        {
            result = "th";
        }
        else
        {
            switch (ones)
            {
                case 1:
                    result = "st";
                    break;
                case 2:
                    result = "nd";
                    break;
                case 3:
                    result = "rd";
                    break;
                default:
                    result = "th";
                    break;
            }
        }
        return string.Format("{0}{1}", number, result);
    }

    /// <summary>
    /// Takes zero-based positions. Equal indexes give one place labelled from a localized term,
    /// e.g. index 2 becomes 3 and key LEADERBOARD_3RD, and the numeral is located in the
    /// translation so Text can be styled apart from Prefix and Suffix. A range such as 2 to 4 is
    /// written "3-5", unlocalized, with empty prefix and suffix.
    /// </summary>
    public static LeagueTierPositionSetTextData GetPositionSetText(int startPosIndex, int endPosIndex)
    {
        string prefix = string.Empty;
        string suffix = string.Empty;
        string text = string.Empty;

        if (startPosIndex == endPosIndex)
        {
            int pos = startPosIndex + 1;
            string posText = pos.ToString();
            string termName = string.Format("LEADERBOARD_{0}", ToEnglishOrdinal(pos).ToUpper());
            string result = DynamicLocalize.Translate(termName, null);
            text = result;
            int indexOfNum = result.IndexOf(posText);
            // If the numeral is absent, the whole translation stays in Text.
            if (indexOfNum >= 0)
            {
                text = posText;
                if (indexOfNum == 0)
                {
                    suffix = result.Substring(posText.Length);
                }
                else
                {
                    // Empty pieces are dropped, so a translation ending with the numeral yields
                    // only a prefix.
                    string[] splits = result.Split(new string[] { posText }, System.StringSplitOptions.RemoveEmptyEntries);
                    prefix = splits[0];
                    if(splits.Length > 1)
                    {
                        suffix = splits[1];
                    }
                }
            }
        }
        else
        {
            text = string.Format("{0}-{1}", startPosIndex + 1, endPosIndex + 1);
        }
        LeagueTierPositionSetTextData positionSetData = new LeagueTierPositionSetTextData();
        positionSetData.Text = text;
        positionSetData.Prefix = prefix;
        positionSetData.Suffix = suffix;
        return positionSetData;
    }

    /// <summary>
    /// A null argument falls back to the synced Config; null is returned only when neither exists.
    /// </summary>
    public LeagueDisplayData GetLeagueDisplayData(LeagueConfig leagueConfig)
    {
        if (leagueConfig == null)
        {
            leagueConfig = Config;
        }
        if (leagueConfig == null)
        {
            return null;
        }

        LeagueDisplayData displayData = new LeagueDisplayData();

        int numTiers = leagueConfig.tiers.Count;
        for (int i = 0; i < numTiers; i++)
        {
            LeagueTierConfig tierConfig = leagueConfig.tiers[i];
            LeagueTierDisplayData tierDisplayData = new LeagueTierDisplayData();
            tierDisplayData.Id = tierConfig.id;
            tierDisplayData.Name = tierConfig.name;
            tierDisplayData.TierIndex = i;
            int numPositions = tierConfig.positions.Count;
            // j jumps to k at the bottom, so each pass consumes one run of positions Identical to
            // its first. Example: positions A, A, B give a set for indexes 0 to 1 labelled "1-2"
            // and one for index 2 with its localized ordinal.
            for (int j = 0; j < numPositions;)
            {
                LeagueTierPosition startPosition = tierConfig.positions[j];
                int k;
                for (k = j + 1; k < numPositions; k++)
                {
                    if (!startPosition.Identical(tierConfig.positions[k]))
                    {
                        break;
                    }
                }

                LeagueTierPositionSetDisplayData positionSetDisplayData = new LeagueTierPositionSetDisplayData();
                positionSetDisplayData.Data = startPosition;
                positionSetDisplayData.TextData = GetPositionSetText(j, k - 1);
                tierDisplayData.PositionSets.Add(positionSetDisplayData);

                j = k;
            }

            displayData.Tiers.Add(tierDisplayData);
        }

        return displayData;
    }

    public void StartSync()
    {
        StartCoroutine(SyncLeagueConfig());
    }

    /// <summary>
    /// Waits out any sync already running, then repeats the download until the backend reports
    /// success. A failed or unreadable response shows the network retry and tries again, so this
    /// only finishes once a config is stored. m_syncing makes overlapping StartSync calls queue
    /// instead of running together.
    /// </summary>
    private IEnumerator SyncLeagueConfig()
    {
        while(m_syncing)
        {
            yield return null;
        }

        m_syncing = true;
        bool syncComplete = false;
        while(!syncComplete)
        {
            var fameRewardsOperation = m_galvodorApiAdapter.Download(
                "/weeklyleaderboards/league",
                m_playerProfile.Id,
                m_playerProfile.Secret,
                m_playerProfile.Profile);
            yield return StartCoroutine(fameRewardsOperation);

            var profileLeagueBlob = fameRewardsOperation.DeserializeResponse<LeagueConfigBlob>();
            if(profileLeagueBlob != null && profileLeagueBlob.success)
            {
                m_leagueConfig = profileLeagueBlob.data;
                syncComplete = true;
            }

            if (!syncComplete)
            {
                yield return m_galvodorApiAdapter.ShowNetworkRetryAndWait();
            }
        }
        m_syncing = false;
    }

    /// <summary>
    /// Clears the sync flag so this first sync does not wait; Instance is assigned only after the
    /// config is in place.
    /// </summary>
    private IEnumerator Start()
    {
        m_syncing = false;
        yield return SyncLeagueConfig();

        m_instance = this;
    }
}
