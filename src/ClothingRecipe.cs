/*
 * A clothing item's definition: asset references for its meshes and materials, the mannequin body
 * to use, and a per-level table of costume bonuses. The three lookup methods share one rule. A
 * null or empty table yields nothing, and a level past the end is clamped to the last entry, so
 * the highest defined level covers all higher ones. GetBonusAmount sums the matching bonuses
 * active at a move count, GetBoosterList gathers their booster bombs, and GetBonus returns the
 * first match without checking timing.
 */
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

[System.Serializable]
public class ClothingRecipe : CustomDataBase
{
    public bool m_unlockedByDefault;
    public string m_stats;
    /// <summary>
    /// Indexed by level from 0 in the lookups below, then clamped to the last entry.
    /// </summary>
    public CostumeLevelBonuses[] m_levelBonuses;

    // PREFAB
    [AssetString(typeof(GameObject))]
    public string m_bodyMesh;
    [AssetString(typeof(GameObject))]
    public string m_topMesh;
    [AssetString(typeof(Material))]
    public string m_topMaterial;
    [AssetString(typeof(Material))]
    public string m_topMaterial2;
    [AssetString(typeof(GameObject))]
    public string m_bottomMesh;
    [AssetString(typeof(Material))]
    public string m_bottomMaterial;
    [AssetString(typeof(GameObject))]
    public string m_clothParameters;

    public enum MannequinToUse { Default, Short, Athletic}
    public MannequinToUse m_mannequinToUse = MannequinToUse.Default;

    /// <summary>
    /// Adds up m_bonusAmount for every bonus of bonusType at that level whose frequency fires at
    /// movesMade: Start only at move 0, EveryKMoves on positive multiples of m_moveFrequency, and
    /// Throughout always. Example: a level with a Start +2 and a Throughout +3 of the same type
    /// returns 5 at move 0 and 3 after that.
    /// </summary>
    public int GetBonusAmount(int level, CostumeBonusType bonusType, int movesMade = 0)
    {
        if(m_levelBonuses == null || m_levelBonuses.Length == 0)
        {
            return 0;
        }
        // Clamping example: with 3 level entries, level 7 reads index 2.
        if(level >= m_levelBonuses.Length)
        {
            level = m_levelBonuses.Length - 1;
        }
        CostumeLevelBonuses bonuses = m_levelBonuses[level];
        List<CostumeBonus> bonusList = bonuses.m_bonuses;
        // A level whose bonus list is null or empty gives 0, the same as having no table.
        if (bonusList != null && bonusList.Count > 0)
        {
            int result = 0;

            for (int i = 0; i < bonusList.Count; i++)
            {
                if (bonusList[i].m_bonus == bonusType)
                {
                    // EveryKMoves with m_moveFrequency 0 throws on the modulo. With K=3 it fires
                    // on moves 3, 6, 9…, never on move 0, which Start covers.
                    if ((bonusList[i].m_bonusFrequency == BonusFrequency.Start && movesMade == 0) ||
                        (bonusList[i].m_bonusFrequency == BonusFrequency.EveryKMoves && (movesMade % bonusList[i].m_moveFrequency == 0) && movesMade > 0) ||
                         (bonusList[i].m_bonusFrequency == BonusFrequency.Throughout))
                    {
                        result += bonusList[i].m_bonusAmount;
                    }
                }
            }

            return result;
        }
        return 0;
    }

    /// <summary>
    /// Returns the first bonus of bonusType in list order at the clamped level, or null. movesMade
    /// is not consulted, so the bonus is returned whatever its frequency.
    /// </summary>
    public CostumeBonus GetBonus(int level, CostumeBonusType bonusType, int movesMade)
    {
        if (m_levelBonuses == null || m_levelBonuses.Length == 0)
        {
            return null;
        }
        if (level >= m_levelBonuses.Length)
        {
            level = m_levelBonuses.Length - 1;
        }  

        CostumeLevelBonuses bonuses = m_levelBonuses[level];
        List<CostumeBonus> bonusList = bonuses.m_bonuses;
        if (bonusList != null && bonusList.Count > 0)
        {
            for (int i = 0; i < bonusList.Count; i++)
            {
                if (bonusList[i].m_bonus == bonusType)
                {
                    return bonusList[i];
                }
            }        
        }
        return null;
    }

    /// <summary>
    /// Uses the same firing rule as GetBonusAmount, but instead of summing it appends each firing
    /// bonus's m_dressBoosterBombs in list order. Duplicates across bonuses are kept. It always
    /// returns a new list, which is empty when nothing matches.
    /// </summary>
    public List<Booster> GetBoosterList(int level, CostumeBonusType bonusType, int movesMade)
    {
        if (m_levelBonuses == null || m_levelBonuses.Length == 0) return new List<Booster>();
        if (level >= m_levelBonuses.Length)
        {
            level = m_levelBonuses.Length - 1;
        }

        CostumeLevelBonuses bonuses = m_levelBonuses[level];
        List<CostumeBonus> bonusList = bonuses.m_bonuses;
        List<Booster> boosterList = new List<Booster>();
        if (bonusList != null && bonusList.Count > 0)
        {
            for (int i = 0; i < bonusList.Count; i++)
            {
                if (bonusList[i].m_bonus == bonusType)
                {
                    if ((bonusList[i].m_bonusFrequency == BonusFrequency.Start && movesMade == 0) ||
                        (bonusList[i].m_bonusFrequency == BonusFrequency.EveryKMoves && (movesMade % bonusList[i].m_moveFrequency == 0) && movesMade > 0) ||
                        (bonusList[i].m_bonusFrequency == BonusFrequency.Throughout))
                    {
                        for (int j = 0; j < bonusList[i].m_dressBoosterBombs.Count; j++)
                        {
                            boosterList.Add(bonusList[i].m_dressBoosterBombs[j]);
                        }
                    }
                }
            }
        }
        return boosterList;
    }
}
