/*
 * Fetches server configuration from the "/general" endpoint and keeps a static clock offset
 * between local and server time. Initialise runs Sync once and marks the component initialised
 * when Sync returns. Pausing stops every coroutine and clears the sync flags; resuming restarts
 * Sync or Initialise, depending on how far startup got. Sync retries once a second until a
 * response reports success, then stores ServerInfo, updates the offset, may switch the adapter's
 * base URI to the returned CDN, toggles stats and fills the rarity enums of gacha entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BRIBERO;
using System;
using Zenject;

/// <summary>
/// Energy settings carried inside ServerInformation.
/// </summary>
[Serializable]
public class EnergyData
{
    public int   startingEnergy;
    public int   maxEnergy;
    public float energyPerSecond;
    public int   trainingEnergyCost;
    public int   rehearsalEnergyCost;
    public int   showEnergyCost;
    public int   refilEnergyCostHardCurrency;
    public float[] energyPerSecondTariffs;
    public int[] maxEnergyTariffs;
}

// Server values for Leaderboard Rewards
[Serializable]
public class LeaderboardRewards
{
    public List<GachaType> rewards;
}

[Serializable]
public class RewardItem
{
    public string id;
    public string type;
    public int quantity;
    public long requiredFame;

    public RewardItem()
    {
    }
}

[Serializable]
public class RankUpRewards
{
    public List<RewardItem> rewards;
}

[Serializable]
public class SKURankUpRewards
{
    public int minGameVersion;
    public string skuMode;
    public List<RewardItem> skuRewards;
}

[Serializable]
public class SKURankUpRewardsContainer
{
    public List<SKURankUpRewards> rewards;
}

/// <summary>
/// Entries of ServerInformation.versionUpdateRewards, pairing a version string with a reward
/// amount.
/// </summary>
[Serializable]
public class VersionUpdate
{
    public string Version;
    public int Reward;
}

public class GalvodorApiGeneral : MonoBehaviour
{
    [Inject]
    GalvodorApiAdapter m_galvodorApiAdapter;

    bool m_syncedSincePause;
    bool m_initialiseAttempted;
    bool m_initialised;
    bool m_syncing;

    public bool GettingGeneral { get; private set; }

    public ServerInformation ServerInfo { get; private set; }

    /// <summary>
    /// Seconds added to local Unix time to get server time, shared by all instances; for example
    /// server 1000 and local 990 give +10. It stays 0 until a sync succeeds.
    /// </summary>
    static int ms_timeDiff;
    // The developer's skip ahead in time (dev menu), on top of the server's time.
    public static int ms_developerTimeOffset;

    /// <summary>
    /// Local Unix seconds plus the offset, so it matches the server's clock in whole seconds.
    /// </summary>
    public static int GetServerTimestampNow()
    {
        return Utilities.GetUnixTimestampNow() + ms_timeDiff;
    }

    /// <summary>
    /// returns the correct game server time NOT adjusted to domestic-local time. Use ONLY
    /// for things like cooldowns that should rollover no matter the player. This function always returns
    /// the time the game server will treat as the current time.
    /// </summary>
    public static DateTime GetServerTimeNow()
    {
        // Same offset applied to UtcNow; the developer offset is not included here.
        return DateTime.UtcNow.AddSeconds(ms_timeDiff);
    }

    public static DateTime GetDeveloperServerTimeNow()
    {
        // Only this getter adds the developer offset, so the other time helpers are unaffected by
        // the dev menu.
        return GetServerTimeNow().AddSeconds(ms_developerTimeOffset);
    }

    public static int GetServerTimeOffsetSec()
    {
        return ms_timeDiff;
    }
	

    public bool Initialised
    {
        get
        {
            return m_initialised;
        }
    }

    public bool SyncedSincePause
    {
        get
        {
            return m_syncedSincePause;
        }
    }

    /// <summary>
    /// The attempted flag is set first so that resuming during the first sync restarts Initialise.
    /// Initialised turns true once Sync returns, which is after a successful response or at once if
    /// another Sync was already running.
    /// </summary>
    public IEnumerator Initialise()
    {
        m_initialiseAttempted = true;
        m_initialised = false;
        yield return Sync();
        m_initialised = true;
    }

    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            // StopAllCoroutines ends a running Sync without reaching its own reset, so the flags
            // are cleared here; a stale m_syncing would make every later Sync exit immediately.
            StopAllCoroutines();
            GettingGeneral = false;
            m_syncing = false;
            m_syncedSincePause = false;
        }
        else if (m_initialised)
        {
            // After startup, resuming only refreshes the data.
            StartCoroutine(Sync());
        }
        else if (m_initialiseAttempted)
        {
            StartCoroutine(Initialise());
        }
    }

    IEnumerator Sync()
    {
        // Guard against two retry loops running at the same time.
        if (m_syncing)
        {
            yield break;
        }

        m_syncing = true;

        int failCount = 0;

        while (m_syncing)
        {
            GettingGeneral = true;

            // The operation is run as a coroutine first and its response is read afterwards.
            var operation = m_galvodorApiAdapter.Download("/general");
            yield return StartCoroutine(operation);

            GettingGeneral = false;

            var data = operation.DeserializeResponse<ServerInfoBlob>();
            // A null result and success false both count as a failed attempt.
            if ((data != null) && data.success)
            {
                ServerInfo = data.info;

                ms_timeDiff = ServerInfo.serverTime - BRIBERO.Utilities.GetUnixTimestampNow();

                // Only https CDN addresses replace the base URI; otherwise the current one is
                // kept.
                if (!string.IsNullOrEmpty(ServerInfo.cdn) && ServerInfo.cdn.StartsWith("https://"))
                {
                    m_galvodorApiAdapter.SetBaseURI(ServerInfo.cdn, true);
                }

                // Bit 0 of clientMetrics switches stats on; 3 enables them, 2 disables them.
                GalvodorApiStats.Enable((ServerInfo.clientMetrics & 1) != 0);

                // Clearing m_syncing ends the loop after this pass and skips the wait.
                m_syncing = false;
                m_syncedSincePause = true;

                FixupGachaData();
            }
            else
            {
                ++failCount;
                // Equality means the default base URI is set once, on the third failure; later
                // failures keep retrying without resetting it.
                if (failCount == 3)
                {
                    // May not have a base uri yet, fallback to default
                    m_galvodorApiAdapter.SetBaseURI(GalvodorApiAdapter.DefaultBaseURI(), true);
                }
            }

            if (m_syncing)
            {
                // One-second delay between retries.
                yield return new WaitForSeconds(1);
            }
        }
    }

    /// <summary>
    /// Converts each entry's rarity string into rarityAsEnum, walking every gacha type, prize and
    /// entry.
    /// </summary>
    void FixupGachaData()
    {
        foreach (var gachaData in ServerInfo.gachaData)
        {
            foreach (var prize in gachaData.prizes)
            {
                foreach (var entry in prize.entries)
                {
                    entry.rarityAsEnum = BRIBERO.Utilities.ParseEnum<ItemRarity>(entry.rarity);
                }
            }
        }
    }

    [Serializable]
    public class GachaEntry
    {
        public ItemType type;
        public string rarity;
        public ItemRarity rarityAsEnum;
        public int quantity;
        public float chance;
        /// <summary>
        /// Starts at -1 before any value is assigned.
        /// </summary>
        public int prizeLink = -1;
    }

    [Serializable]
    public class GachaPrize
    {
        public List<GachaEntry> entries;
    }

    [Serializable]
    public class GachaData
    {
        public GachaType type;
        public int cost;
        public bool usesTimer;
        public List<GachaPrize> prizes;
    }

    [Serializable]
    public class ServerInformation
    {
        public string minimumSupportedVersion;

        public LeaderboardRewards leaderboardRewards;

        public RankUpRewards rankUpRewards;
    
        public EnergyData energyData;

        public List<GachaData> gachaData;

        public int showTimer;
        public int showCost;
        public int gachaTimer;

        /// <summary>
        /// Field initialisers give these costs their starting values before any deserialized value
        /// is assigned.
        /// </summary>
        public int extraDanceMoveCost1 = 50;
        public int extraDanceMoveCost2 = 100;
        public int extraDanceMoveCost3 = 200;
        public int extraDanceMoveCost4 = 400;
        public int autoPaymentThreshold = 200;
        public int renameCost = 200;

        public int respinCost1 = 5;
        public int respinCost2 = 10;
        public int respinCost3 = 20;
        public int respinCost4 = 40;

        //This is the server configured cost of the VIP game mode
        public int VIPCost = 300;

        public List<VersionUpdate> versionUpdateRewards;

        public int serverTime;
        public string cdn;
        public int clientMetrics;

        /// <summary>
        /// Linear search returning the first matching type, or null.
        /// </summary>
        public GachaData GetGachaDataForType(GachaType type)
        {
            foreach (var data in gachaData)
            {
                if (data.type == type)
                {
                    return data;
                }
            }
            return null;
        }

        public List<ProDancerCosts> proDancerCosts;
        /// <summary>
        /// Looks up the id, then the "DEFAULT" entry, then built-in costs. For an unknown id "X",
        /// the recursive call searches for "DEFAULT". If that is also absent, it returns built-in
        /// costs whose m_proID is "DEFAULT", not "X". A null list gives built-in costs carrying the
        /// requested id.
        /// </summary>
        public ProDancerCosts GetProDancerCosts(string proDancerID)
        {
            if (proDancerCosts != null)
            {
                foreach (var i in proDancerCosts)
                {
                    if (i.m_proID == proDancerID)
                    {
                        return i;
                    }
                }

                if (proDancerID != "DEFAULT")
                {
                    return GetProDancerCosts("DEFAULT");
                }
            }

            ProDancerCosts res = new ProDancerCosts();
            res.m_proID    = proDancerID;
            res.m_buyCost  = 500;
            res.m_swapCost = 100;
            // Two strength levels, costing 500 and 3000.
            res.m_strengths = new ProDancerStrength[2];
            res.m_strengths[0].m_fullCost  = 500;
            res.m_strengths[1].m_fullCost  = 3000;
            res.m_strengths[0].m_chemistry = 500;
            res.m_strengths[1].m_chemistry = 3000;
            return res;
        }
    }

    [Serializable]
    public class ServerInfoBlob
    {
        public bool success;
        public ServerInformation info;
    }
}
