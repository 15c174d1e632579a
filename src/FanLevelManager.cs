/*
 * Derives each dance's level and progress from how many copies of its moves the player's inventory
 * holds, measured against the level-up requirement table on the scene's FanLevelParameters
 * component. FanLevelManager finds that component lazily, counts moves per dance, then walks the
 * requirement table to turn the count into a level plus progress inside it, packaged as
 * DanceProgression objects. The fan level is the sum of all dance levels. DanceProgression calls
 * back into the singleton, so the manager must be reachable with its parameters found before a
 * progression is advanced or projected.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class DanceProgression
{
    public DanceScript.DanceType DanceType; // The type of this dance
    public int DanceLevel; // This dance's level

    public int DanceMovesDone; // How many moves of this dance have been done
    public int DanceMovesRequired; // How many moves of this dance need to be done to level up

    public DanceProgression() { }

    // Advances to the next level and resets the progress towards it
    public void IncreaseLevel()
    {
        // Past the last table entry, GetQuantityForDanceLevel falls back to the final requirement,
        // so DanceMovesRequired stays non-zero after leveling beyond the table.
        DanceLevel++;
        DanceMovesDone = 0;
        DanceMovesRequired = FanLevelManager.Instance.GetQuantityForDanceLevel(DanceLevel);
    }

    // Determine what level the dance would be at if additional moves were added
    public int CalculatePotentialLevel(int danceMovesMade)
    {
        // Walks forward from the current level, spending the combined move count on each
        // successive requirement. With requirements 1, 1, 3, 5: at level 2 with 2 of 3 done,
        // adding 4 gives 6. That covers 3 and leaves 3 at level 3, which is under the 5 needed, so
        // 3 is returned.
        danceMovesMade += DanceMovesDone;
        int movesRequired = DanceMovesRequired;
        int level = DanceLevel;
        int maxLevel = FanLevelManager.Instance.GetMaxLevel();

        while(danceMovesMade >= movesRequired)
        {
            // Stops at the table length. This also ends the loop when DanceMovesRequired is 0, as
            // GetDanceProgress leaves it for dances already at that level.
            if(level == maxLevel)
            {
                break;
            }

            danceMovesMade -= movesRequired;
            level++;
            movesRequired = FanLevelManager.Instance.GetQuantityForDanceLevel(level);
        }

        return level;
    }
} // End of DanceProgression

public class FanLevelManager: BRIBERO.Singleton<FanLevelManager>
{
    /// <summary>
    /// Both references are filled by EnsureDanceCardParameters. GetMaxLevel, GetFansForFanLevel,
    /// GetFansForLiveShow and GetUnlockParameters read them without calling it, so another member
    /// must have run first.
    /// </summary>
    private FanLevelParameters m_fanLevelParameters;
    private DanceCardUnlockParameters m_danceCardUnlockParameters;

    private int m_baseQuantity;
    private int m_baseLevel = 1;

    public FanLevelManager()
    {
    }

    public int GetMaxLevel()
    {
        return m_fanLevelParameters.m_levelUpRequirements.Length;
    }

    private void EnsureDanceCardParameters()
    {
        // Unity's overloaded bool check also treats a destroyed component as missing, so it is
        // looked up again. Both components come from the one GameObject named FanLevelParameters,
        // which has to exist in the loaded scene.
        if(!m_fanLevelParameters)
        {
            GameObject danceCardParametersObject = GameObject.Find("FanLevelParameters");
            m_fanLevelParameters = danceCardParametersObject.GetComponent<FanLevelParameters>();
        }

        if(!m_danceCardUnlockParameters)
        {
            GameObject danceCardParametersObject = GameObject.Find("FanLevelParameters");
            m_danceCardUnlockParameters = danceCardParametersObject.GetComponent<DanceCardUnlockParameters>();
        }
    }

    public int GetDanceMoveQuantity(DanceScript.MoveType moveType)
    {
        EnsureDanceCardParameters();
        // Quantities are keyed by the ID DanceScript generates for the move type and read through
        // the inventory injected into the parameters component.
        string uniqueKey = DanceScript.GenerateUniqueID(moveType);
        return m_fanLevelParameters.PlayerInventory.GetQuantityOf(uniqueKey);
    }

    // Get the number of dance moves that have been done
    private int CalculateMovesDone(DanceScript.DanceType danceType)
    {
        int danceMovesDone = 0;
        // Starts at -1 so that after the loop it equals the number of owned move types minus one.
        // The total then loses one move for each owned type after the first: quantities 3 and 2
        // give 5 - 1 = 4, and a single type with 3 gives 3.
        int itemsWithMoves = -1;
        List<DanceScript.MoveType> movesPool = DanceScript.GetMovesPoolForDance(danceType);

        if(movesPool.Count > 0)
        {
            foreach(DanceScript.MoveType moveType in movesPool)
            {
                int moveQuantity = GetDanceMoveQuantity(moveType);

                if(moveQuantity > 0)
                {
                    danceMovesDone += moveQuantity;
                    itemsWithMoves++;
                }
            }
        }

        if(danceMovesDone > 0)
        {
            danceMovesDone -= itemsWithMoves;
        }

        return danceMovesDone;
    }
    
	public int GetDanceLevel(DanceScript.DanceType danceType)
    {
        EnsureDanceCardParameters();
        List<DanceScript.MoveType> movesPool = DanceScript.GetMovesPoolForDance(danceType);
        int danceMovesDone = CalculateMovesDone(danceType);

        int level = 0;

        level = CalulateLevel(danceMovesDone);

        return level;
    }

    /// <summary>
    /// Subtracts each level's requirement in turn and returns how many were fully covered. With
    /// requirements 1, 1, 3, a count of 4 goes 3, 2, -1, giving level 2. Exactly 5 reaches 0 and
    /// moves on to the next entry. A count covering the whole table returns its length.
    /// </summary>
    public int CalulateLevel(int danceMoveQuantity)
    {
        EnsureDanceCardParameters();
        int[] levelXPRewards = m_fanLevelParameters.m_levelUpRequirements;

        for(int levelIter = 0; levelIter < (int)levelXPRewards.Length; ++levelIter)
        {
            danceMoveQuantity = danceMoveQuantity - levelXPRewards[levelIter];
            if(danceMoveQuantity < 0)
            {
                return levelIter;
            }
        }
        
        return levelXPRewards.Length;
    }

    /// <summary>
    /// Makes the same walk as CalulateLevel but returns the moves left inside the level reached.
    /// For 4 moves over 1, 1, 3 the walk ends at -1, and adding back 3 gives 2. Beyond the table it
    /// returns what remains after every requirement.
    /// </summary>
    public int CalulateMovesDone(int danceMoveQuantity)
    {
        EnsureDanceCardParameters();
        int[] levelXPRewards = m_fanLevelParameters.m_levelUpRequirements;

        for(int levelIter = 0; levelIter < (int)levelXPRewards.Length; ++levelIter)
        {
            danceMoveQuantity = danceMoveQuantity - levelXPRewards[levelIter];

            if(danceMoveQuantity < 0)
            {
                return danceMoveQuantity + levelXPRewards[levelIter];
            }
        }

        return danceMoveQuantity;
    }

    public class CardLevel
    {
        public int m_totalQuantity;
        public int m_level;
        public int m_substat;
        public int m_substatsInLevel;
        public float m_substatFraction;
    }

    public int GetQuantityForDanceLevel(int level)
    {
        EnsureDanceCardParameters();

        int[] levelXPRewards = m_fanLevelParameters.m_levelUpRequirements;

        // Levels at or past the end reuse the final requirement.
        if(level >= levelXPRewards.Length)
        {
            level = levelXPRewards.Length - 1;
        }

        int quantityRequired = levelXPRewards[level];
        return quantityRequired;
    }

    public int GetFanLevel()
    {
        int fanLevel = 0;

        Array enumerableValues = System.Enum.GetValues(typeof(DanceScript.DanceType));

        foreach(DanceScript.DanceType danceType in enumerableValues)
        {
            fanLevel += GetDanceLevel(danceType);
        }

        return fanLevel;
    }

    public int GetFansForFanLevel(int fanLevel)
    {
        return m_fanLevelParameters.GetFansForFanLevel(fanLevel);
    }

    public int GetFansForLiveShow(int danceLevel, int judgesScore)
    {
        return m_fanLevelParameters.GetFansForLiveShow(danceLevel, judgesScore);
    }

    public DanceProgression GetDanceProgress(DanceScript.DanceType danceType)
    {
        EnsureDanceCardParameters();
        DanceProgression danceProgression = null;
        int[] levelXPRewards = m_fanLevelParameters.m_levelUpRequirements;
        int danceMovesDone = CalculateMovesDone(danceType);

        // Dances with no counted moves yield null, which GetDanceStats filters out.
        if(danceMovesDone > 0)
        {
            danceProgression = new DanceProgression();
            danceProgression.DanceType = danceType;
            danceProgression.DanceLevel = CalulateLevel(danceMovesDone);
            danceProgression.DanceMovesDone = CalulateMovesDone(danceMovesDone);

            // At the maximum level there is no next requirement, so DanceMovesRequired stays 0.
            if(danceProgression.DanceLevel < levelXPRewards.Length)
            {
                danceProgression.DanceMovesRequired = levelXPRewards[danceProgression.DanceLevel];
            }
        }

        return danceProgression;
    }

    public List<DanceProgression> GetDanceStats()
    {
        List<DanceProgression> danceStats = new List<DanceProgression>();

        Array enumerableValues = System.Enum.GetValues(typeof(DanceScript.DanceType));

        foreach(DanceScript.DanceType danceType in enumerableValues)
        {
            DanceProgression danceProgress = GetDanceProgress(danceType);

            if(danceProgress != null)
            {
                danceStats.Add(danceProgress);
            }
        }

        return danceStats;
    }

    public DanceCardUnlockParameters.DanceCardUnlock[] GetUnlockParameters()
    {
        return m_danceCardUnlockParameters.GetUnlocks();
    }

} // End of FanLevelManager
