/*
 * Data used to show league rewards and tiers. It includes the reward item and position records
 * that both the configuration and the server blob use, plus a lookup of the player's current tier
 * within a LeagueConfig.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

[Serializable]
public class LeagueRewardConfigSingleSpin
{
    public ItemRarity Rarity;
    public string Prefix;
    public Sprite Texture;
    public Color Colour;
    /// <summary>
    /// Defaults to 1 so unscaled entries keep their natural size.
    /// </summary>
    public float Scale = 1.0f;
}

public class LeagueRewardDisplayData
{
    public ItemType Type;
    public int Quantity;
    public ItemRarity Rarity;
    public Sprite Texture;
    public string Text;
}

[Serializable]
public class LeagueTierPositionRewardItem
{
    public string type;
    public string id;
    public int quantity;
}

[Serializable]
public class LeagueTierPosition
{
    public bool tierUp;
    public List<LeagueTierPositionRewardItem> rewards;

    /// <summary>
    /// Two positions match when tierUp is equal, the reward counts are equal, and every reward here
    /// has some reward in other with the same id and quantity. Type is not compared, and one reward
    /// in other may match several here. other and both reward lists must be non-null.
    /// </summary>
    public bool Identical(LeagueTierPosition other)
    {
        bool isIdentical = (tierUp == other.tierUp);

        int numRewards = rewards.Count;
        int numOtherRewards = other.rewards.Count;

        isIdentical &= (numRewards == numOtherRewards);

        if (isIdentical)
        {
            for(int i = 0; i < numRewards; ++i)
            {
                LeagueTierPositionRewardItem reward = rewards[i];
                int j = 0;
                // Counts were found equal above, so numRewards also bounds other.rewards.
                for (; j < numRewards; ++j)
                {
                    LeagueTierPositionRewardItem otherReward = other.rewards[j];
                    if (reward.id == otherReward.id && reward.quantity == otherReward.quantity)
                    {
                        break;
                    }
                }

                // Reaching the end without a break means this reward has no match, so the
                // positions differ.
                if (j >= numRewards)
                {
                    isIdentical = false;
                    break;
                }
            }
        }

        return isIdentical;
    }
}

[Serializable]
public class LeagueTierConfig
{
    public int id;
    public string name;
    public List<LeagueTierPosition> positions;
}

[Serializable]
public class LeaguePlayerInfo
{
    public int tierId;
}

[Serializable]
public class LeagueConfig
{
    public LeaguePlayerInfo playerInfo;
    public int leagueVersion;
    public List<LeagueTierConfig> tiers;
    public string id;

    public LeagueTierConfig GetPlayerTier()
    {
        int index = 0;
        return GetPlayerTier(out index);
    }

    /// <summary>
    /// Returns the first tier whose id equals playerInfo.tierId, along with its list index. When
    /// none match, it returns null with index -1. tiers and playerInfo must be non-null.
    /// </summary>
    public LeagueTierConfig GetPlayerTier(out int tierIndex)
    {
        for(int i = tiers.Count, j = 0; j < i; ++j)
        {
            if (tiers[j].id == playerInfo.tierId)
            {
                tierIndex = j;
                return tiers[j];
            }
        }

        tierIndex = -1;
        return null;
    }
}

[Serializable]
public class LeagueConfigBlob
{
    public bool success;
    public LeagueConfig data;
}
