/*
 * On Start, fills the linked result display with position 0 of the last tier in the league config
 * returned by GalvodorApiLeaderboard.
 */
using UnityEngine;

public class LeaderboardsTierResultDisplayLastWeek : MonoBehaviour
{
	[SerializeField] private LeaderboardsTierResultDisplay m_resultDisplay = null;

	private void Start()
	{
		if (m_resultDisplay != null) {
			LeagueConfig lastWorldConfig = GalvodorApiLeaderboard.LeagueConfigForLeaderboard();
			if (lastWorldConfig != null) {
				// Always the last tier of the last week.
				LeagueTierConfig tier = lastWorldConfig.tiers[lastWorldConfig.tiers.Count - 1];
				m_resultDisplay.SetProperties (tier, 0);
			}
		}
	}
}
