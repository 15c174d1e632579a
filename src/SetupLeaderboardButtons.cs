/*
 * Shows either the back or the next button on the leaderboard screen. The game manager's
 * back-button flag is consumed on use, so the next visit shows the next button unless the flag is
 * set again.
 */
using UnityEngine;

public class SetupLeaderboardButtons : MonoBehaviour
    {
    public GameObject m_backButton;
    public GameObject m_nextButton;
    void Start()
        {
        if (BRIBERO.Singleton<GameManager>.Instance.LeaderboardScreenNeedsBackButton)
            {
            m_nextButton.SetActive(false);
            m_backButton.SetActive(true);
            BRIBERO.Singleton<GameManager>.Instance.LeaderboardScreenNeedsBackButton = false;
            }
        else
            {
            m_nextButton.SetActive(true);
            m_backButton.SetActive(false);
            }
        }
    }
