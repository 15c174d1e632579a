/*
 * One costume bonus: its type, firing rule, amounts, move interval and granted booster bombs.
 */
using System.Collections.Generic;

[System.Serializable]
public class CostumeBonus
{
    public CostumeBonusType m_bonus;
    public DanceScript.MoveType m_bonusMove;
    public BonusFrequency m_bonusFrequency;
    public int m_bonusAmount;
    public float m_bonusFloat;
    public int m_moveFrequency;
    public List<Booster> m_dressBoosterBombs;
}
