/*
 * The list of costume bonuses granted at one dress level.
 */
using System.Collections.Generic;

[System.Serializable]
public class CostumeLevelBonuses
{
    public List<CostumeBonus> m_bonuses;
}
