/*
 * Serializable league configuration that LeaderboardsLeagueConfig writes as JSON. A set holds
 * leagues, each league holds tiers, each tier holds positions, and each position holds rewards per
 * SKU.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LeagueTierSkuRewardsConfig
{
    public string sku;
    public List<LeagueTierPositionRewardItem> rewards;
}

[Serializable]
public class LeagueTierPositionConfig
{
    public bool tierUp;
    public List<LeagueTierSkuRewardsConfig> skuRewards;
}

[Serializable]
public class LeaderboardsTierConfiguration
{
    public int id;
    public string name;
    public List<LeagueTierPositionConfig> positions;
}
    
[Serializable]
public class LeagueConfiguration
{
    public string id;
    /// <summary>
    /// Read as Unix time in seconds where used elsewhere? Left as an int whose meaning this file
    /// does not define.
    /// </summary>
    public int startTime;
    public int minGameVersion;
    public List<LeaderboardsTierConfiguration> leagueTiers;
}

[Serializable]
public class LeagueConfigurationSet
{
    public List<LeagueConfiguration> leagues;
}
