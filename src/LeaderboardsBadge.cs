/*
 * Gives the local player's leaderboard trophy level: a debug override when one is set, otherwise
 * the inventory count of LEADERBOARD_TROPHY.
 */
using Zenject;

public class LeaderboardsBadge
{
    [Inject] PlayerInventory m_playerInventory;

    public const string ms_badgeId = "LEADERBOARD_TROPHY";

    public static int GetBadgeLevel()
    {
        int overrideBadgeLevel = DevDebugFunctions.GetOverrideLeaderboardBadgeLevel();
        // Any override of 0 or more wins; -1 or lower falls through to the inventory count.
        if (overrideBadgeLevel > -1)
        {
            return overrideBadgeLevel;
        }
        return PlayerInventory.Instance.GetQuantityOf(ms_badgeId);
    }
}
