using FullInspector;
using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Holds the Booster information
/// </summary>
[Serializable]
public class Booster
{
    /// <summary>
    /// Nothing marks a slot that spawns no booster.
    /// </summary>
    public enum BoosterType
    {
        VerticalBomb,
        HorizontalBomb,
        CornerBomb,
        ColourBomb,
        Nothing,
    }

    public BoosterType m_booster;
    public bool m_autoDetonate;
    /// <summary>
    /// These flags place a booster next to the one spawned before it.
    /// </summary>
    public bool m_spawnAbovePrevious;
    public bool m_spawnRightPrevious;
    public bool m_spawnBelowPrevious;
    public bool m_spawnLeftPrevious;
}

/// <summary>
/// Class that shows the boosters dynamically
/// </summary>
public class DanceStepBoosters : BaseBehavior
{
    /// <summary>
    /// One entry per move index, each holding level tiers.
    /// </summary>
    [Serializable]
    public class DanceStepBooster
    {
        public DanceStepBoosterLevels[] m_levels;
    }

    [Serializable]
    public class DanceStepBoosterLevels
    {
        public int m_levelRequired;
        public List<Booster> m_boosters;
    }

    [SerializeField]
    private DanceStepBooster[] m_boosters;

    /// <summary>
    /// Gets the Boosters from parameters and outputs the booster list
    /// </summary>
    /// <param name="moveIndex">The current move Index</param>
    /// <param name="moveLevel">The Move Level</param>
    public DanceStepBoosterLevels GetBoosters(int moveIndex, int moveLevel)
    {
        if (moveIndex >= m_boosters.Length)
        {
            moveIndex = m_boosters.Length - 1;
        }
        if (moveIndex < 0)
        {
            moveIndex = 0;
        }

        DanceStepBooster daBooster = m_boosters[moveIndex];

        // Scans from the end, so the levels must be sorted by m_levelRequired ascending; the
        // highest tier the level reaches wins. Returns null if moveLevel is below every tier.
        for (int i = daBooster.m_levels.Length - 1; i >= 0; --i)
        {
            if (moveLevel >= daBooster.m_levels[i].m_levelRequired)
            {
                return daBooster.m_levels[i];
            }
        }

        return null;
    }
}
