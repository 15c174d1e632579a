/*
 * Counts down to the current leaderboard's end time each frame and writes it as days, hours,
 * minutes and seconds; for example, 90061 seconds left shows "1d 1h 1m 1s".
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using BRIBERO;

public class LeaderboardTimeUpdater : MonoBehaviour
{
    [Inject] private GalvodorApiLeaderboard m_galvodorApiLeaderboard;

    private Text m_text;

    void Awake()
    {
        m_text = GetComponent<Text>();
    }

    void Update()
    {
        // Difference between two Unix timestamps in seconds. After the end time it goes negative,
        // and each part is then negative too.
        int duration = m_galvodorApiLeaderboard.Leaderboard.m_endTimestamp - GameManager.GetCurrentTime().GetUnixTimestamp();
        int days = duration / 86400;
        duration -= days * 3600 * 24;
        int hours = duration / 3600;
        duration -= hours * 3600;
        int minutes = duration / 60;
        duration -= minutes * 60;
        int seconds = duration;
        m_text.text = string.Format("{0}d {1}h {2}m {3}s", days, hours, minutes, seconds);
    }
}
