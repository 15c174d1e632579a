/*
 * Start finds the index of the player's tier in the league display data. For each position set in
 * that tier, it takes the first run of digits in the set's text as that prize's starting position.
 * Update, each time the current character index changes, hides every prize object and shows one,
 * chosen by comparing the 1-based position with the first three parsed starts.
 */
using System.Collections.Generic;
using UnityEngine;

// Turns prize UI on and off according to the current leaderboard position.
public class LeaderboardPrizes : MonoBehaviour
{
	[SerializeField]
	List<GameObject> m_prizes;

	[SerializeField]
	LeaderboardCharacterManager m_leaderboardCharacterManager;

	/// <summary>
	/// Index into leagueData.Tiers; it stays 0 when no tier id matches the player's.
	/// </summary>
	private int m_currentLeague;
	/// <summary>
	/// Starts at -1 so the first Update always differs and sets the prize display.
	/// </summary>
	private int m_currentPlayer = -1;
    private List<int> m_prizePositions = new List<int>();

    private void Start()
	{
		if (m_leaderboardCharacterManager != null)
		{
            LeagueConfig league = LeaderboardConfigToUse();
		    LeagueDisplayData leagueData = LeaderboardsLeagueManager.Instance.GetLeagueDisplayData( league );

			for (int i = 0; i < leagueData.Tiers.Count; ++i)
			{
				if (leagueData.Tiers[ i ].Id == league.playerInfo.tierId)
				{
					m_currentLeague = i;
					break;
				}
			}

            // Read text from Prize TierPositions to pick the correct prize
            for (int index = 0; index < leagueData.Tiers[m_currentLeague].PositionSets.Count; ++index)
            {
                string number = string.Empty;
                // Only the first digit run is kept: "Places 4-10" yields 4, and "12th" yields 12.
                string tierText = leagueData.Tiers[m_currentLeague].PositionSets[index].TextData.Text;
                // Assumes gold, silver then bronze
                for (int j = 0; j < tierText.Length; ++j)
                {
                    char c = tierText[j];
                    if (char.IsDigit(c))
                    {
                        number += c;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(number))
                            break;
                    }
                }
                m_prizePositions.Add(int.Parse(number));
            }
        }
	}

	private void Update()
	{
		if (m_leaderboardCharacterManager.GetCurrentCharacter() != m_currentPlayer)
		{
			m_currentPlayer = m_leaderboardCharacterManager.GetCurrentCharacter();

			foreach (GameObject go in m_prizes)
			{
				go.SetActive(false);
			}

            // Character indices are 0-based and positions are 1-based. With starts 1, 4 and 11,
            // position 3 shows prize 0 and positions 4 to 10 show prize 1. Any other position, 11
            // or above or below the first start, shows prize 2.
            int position = m_currentPlayer + 1;
            // config lists should be in order of gold, then silver then bronze
            if (position >= m_prizePositions[0] && position < m_prizePositions[1])
            {
                m_prizes[0].SetActive(true);
            }
            else if (position >= m_prizePositions[1] && position < m_prizePositions[2])
            {
                m_prizes[1].SetActive(true);
            }
            else
            {
                m_prizes[2].SetActive(true);
            }
        }
    }

	LeagueConfig LeaderboardConfigToUse()
	{
	    return GalvodorApiLeaderboard.LeagueConfigForLeaderboard();
	}
}
