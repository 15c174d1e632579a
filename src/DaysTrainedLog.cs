using UnityEngine;
using System;

public class DaysTrainedLog : MonoBehaviour
{
    /// <summary>
    /// m_endDay is the leaderboard end as whole days since the Unix epoch. m_playcount holds one
    /// counter per day, with the most recent day last.
    /// </summary>
    private class DaysPlayedLog
    {
        public int m_endDay;
        public int[] m_playcount;
    }

    private DaysPlayedLog m_daysPlayed;

    [Zenject.Inject] GalvodorApiLeaderboard m_galvodorApiLeaderboard;

    void Start()
    {
        LocalLoadDaysPlayed();
    }

    int GetDay(DateTime dateTime)
    {
        TimeSpan ts = dateTime - BRIBERO.Utilities.UnixTimestampZeroDateTime;
        // Truncates toward zero, so any time within a day maps to the same index.
        int days = (int)ts.TotalDays;
        return days;
    }

    /// <summary>
    /// Set all the playcounts to zero and update the end date
    /// </summary>
    void ClearDaysPlayed()
    {
        for (int index = 0; index < m_daysPlayed.m_playcount.Length; ++index)
        {
            m_daysPlayed.m_playcount[index] = 0;
        }

        var endDate = m_galvodorApiLeaderboard.GetLeaderboardEndTimeLocal();
        m_daysPlayed.m_endDay = GetDay(endDate);
    }

    /// <summary>
    /// Check if the logged days played data is valid
    /// if it isn't then it resets it
    /// </summary>
    void EnsureDaysPlayedIsValid()
    {
        // Not created, then do that and return
        if (m_daysPlayed == null)
        {
            m_daysPlayed = new DaysPlayedLog();
            m_daysPlayed.m_playcount = new int[7];
            // This already sets m_endDay, so the drift check below sees a difference of 0 on a
            // fresh log.
            ClearDaysPlayed();
        }

        var endDate = m_galvodorApiLeaderboard.GetLeaderboardEndTimeLocal();
        int endDay = GetDay(endDate);
        int diffDay = endDay - m_daysPlayed.m_endDay;

        // More than a days difference, then its out of sync
        if (diffDay < -1 || diffDay > 1)
        {
            ClearDaysPlayed();
        }
    }

    public void TrainedToday()
    {
        EnsureDaysPlayedIsValid();

        var endTimeLocal = m_galvodorApiLeaderboard.GetLeaderboardEndTimeLocal();
        var nowTimeLocal = GameManager.GetCurrentTime();

        TimeSpan ts = endTimeLocal - nowTimeLocal;
        double timeLeftInDays = ts.TotalDays;

        // Whole days remaining; for example, 0.4 days left gives index 0, which maps to slot 6,
        // today.
        int index = (int)timeLeftInDays;

        // most recent = end of array
        index = m_daysPlayed.m_playcount.Length - 1 - index;

        // Times outside the 7-day window, or after the end time, are dropped without counting.
        if (index >= 0 && index < m_daysPlayed.m_playcount.Length)
        {
            ++m_daysPlayed.m_playcount[index];
        }

        LocalSaveDaysPlayed();
    }

    public int[] GetRecentTraining()
    {
        EnsureDaysPlayedIsValid();
        // Returns the live array, so callers that change it also change the saved log.
        return m_daysPlayed.m_playcount;
    }

    void LocalSaveDaysPlayed()
    {
        string dataJson = JsonUtility.ToJson(m_daysPlayed);
        PlayerPrefs.SetString("TrainDays", dataJson);
        PlayerPrefs.Save();
    }

    void LocalLoadDaysPlayed()
    {
        string dataJson = PlayerPrefs.GetString("TrainDays");
        if (!string.IsNullOrEmpty(dataJson))
        {
            // If nothing is stored, m_daysPlayed stays null until EnsureDaysPlayedIsValid creates
            // it.
            m_daysPlayed = JsonUtility.FromJson<DaysPlayedLog>(dataJson);
        }
    }
}
