/*
 * Holds the tunable level-up requirements and fan formulas, and exposes the injected player
 * inventory that FanLevelManager reads move counts from.
 */
using UnityEngine;
using Zenject;

public class FanLevelParameters : FullInspector.BaseBehavior
{
    [Inject]
    private PlayerInventory m_playerInventory;

    public int[] m_levelUpRequirements = new int[] { 1, 1, 3, 5, 7, 9, 12, 15, 18, 21, 25, 30, 35, 40, 45, 50, 55, 60, 65, 70, 75, 80, 85, 90,
        100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200, 210, 220, 230, 240, 250, 260, 270, 280, 290, 300,
        300, 300, 300, 300, 300};
    [SerializeField]
    private int m_baseFans;
    [SerializeField]
    private int m_fansMultiplier;
    [SerializeField]
    private int m_judgeMultiplier;
    [SerializeField]
    private int m_randomRange;

    public PlayerInventory PlayerInventory
    {
        get
        {
            return m_playerInventory;
        }
    }

    public int GetFansForFanLevel (int fanLevel)
    {
        return fanLevel * m_fansMultiplier + m_baseFans;
    }

    public int GetFansForLiveShow (int fanLevel, int judgesScore)
    {
        // The int overload of Random.Range excludes its maximum, so the +1 makes the bonus span 0
        // to m_randomRange inclusive. For example, level 3, multiplier 10, base 50, judges 4 and
        // judge multiplier 2 give (80 + bonus) * 8.
        return (fanLevel * m_fansMultiplier + m_baseFans + Random.Range(0, m_randomRange + 1)) * judgesScore * m_judgeMultiplier;
    }
}
