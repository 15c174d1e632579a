/*
 * Counts adverts within time windows and keeps both the count and the window's end in PlayerPrefs,
 * keyed by counter id. Every GetCount or Increment first checks whether the window has ended. If
 * it has, the count is zeroed and a new window of TimeWindow seconds starts from now.
 * AdvertLimitSettings is the JSON root that AdvertManager.Setup deserializes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AdvertTimeWindowCounter
{
    public string id;
    public int timeWindow;
}

public class AdvertTimeWindowCounterRecord
{
    public static readonly string TIME_WINDOW_END_ID_FORMAT = "AdTimeWindowEnd-{0}";
    public static readonly string AD_COUNTER_ID_FORMAT = "AdCounter-{0}";
    public readonly string Id;
    public DateTime EndTime;
    public readonly int TimeWindow;
    /// <summary>
    /// The number of adverts in the current window; it is restored from PlayerPrefs on
    /// construction.
    /// </summary>
    private int m_count;

    public AdvertTimeWindowCounterRecord(AdvertTimeWindowCounter timeCounter)
    {
        Id = timeCounter.id;
        TimeWindow = timeCounter.timeWindow;
        EndTime = BRIBERO.Utilities.UnixTimestampZeroDateTime + TimeSpan.FromSeconds(PlayerPrefs.GetInt(string.Format(TIME_WINDOW_END_ID_FORMAT, Id)));
        m_count = PlayerPrefs.GetInt(string.Format(AD_COUNTER_ID_FORMAT, Id));
    }

    public AdvertTimeWindowCounterRecord(string id, int timeWindow)
    {
        Id = id;
        TimeWindow = timeWindow;
        EndTime = BRIBERO.Utilities.UnixTimestampZeroDateTime + TimeSpan.FromSeconds(PlayerPrefs.GetInt(string.Format(TIME_WINDOW_END_ID_FORMAT, Id)));
        m_count = PlayerPrefs.GetInt(string.Format(AD_COUNTER_ID_FORMAT, Id));
    }

    /// <summary>
    /// Windows start lazily on first access after expiry. Example: TimeWindow 3600, checked at
    /// 10:00 after expiry, gives count 0 and EndTime 11:00. Only EndTime is saved here; callers
    /// save the count.
    /// </summary>
    private void TestTimeWindow()
    {
        var now = GameManager.GetCurrentTime();
        if (EndTime < now)
        {
            m_count = 0;
            EndTime = now + TimeSpan.FromSeconds(TimeWindow);
            PlayerPrefs.SetInt(string.Format(TIME_WINDOW_END_ID_FORMAT, Id), EndTime.GetUnixTimestamp());
        }
    }

    /// <summary>
    /// The count is written back only when a reset changed it, which avoids a PlayerPrefs write on
    /// every read.
    /// </summary>
    public int GetCount()
    {
        int prevCount = m_count;
        TestTimeWindow();
        if (prevCount != m_count)
        {
            PlayerPrefs.SetInt(string.Format(AD_COUNTER_ID_FORMAT, Id), m_count);
        }
        return m_count;
    }

    public void Increment()
    {
        TestTimeWindow();
        m_count++;
        PlayerPrefs.SetInt(string.Format(AD_COUNTER_ID_FORMAT, Id), m_count);
    }

    /// <summary>
    /// Clears only the in-memory count; the stored count and EndTime stay as they were until the
    /// next Increment or reset-triggered write.
    /// </summary>
    public void ResetCount()
    {
        m_count = 0;
    }
}

[Serializable]
public class AdvertLimitSettings
{
    public List<AdvertTimeWindowCounter> globalCounters;
    public List<AdvertLimit> adLimits;
}
