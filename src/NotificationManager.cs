using FullInspector;
using System;
using System.Collections.Generic;
using UnityEngine;
using BRIBERO;
using Zenject;

/// <summary>
/// NotificationManager handles pushing local notification events
/// it push notification when energy full / time to gatcha / mondays leaderboard calculation
/// </summary> 
public class NotificationManager : BaseBehavior
{
	[Inject] private GalvodorApiGeneral m_galvodorApiGeneral;
	[Inject] private PlayerProfile m_playerProfile;
	[Inject] private GalvodorApiLeaderboard m_galvodorApiLeaderboard;

	/// <summary>
	/// when energy is about to expire, high priority
	/// </summary>
	public string[] m_EnergyFull;

    /// <summary>
    /// about to find out if they won a goody boost, high priority
    /// </summary>
	public string[] m_GatchaReady;

    /// <summary>
    /// about 3 hours to open, high priority, only send though saturday or sunday
    /// could miss out event
    /// </summary>
    public string[] m_LiveShowAboutToStart;

    /// <summary>
    /// open 9 hours
    /// </summary>
    public string[] m_LiveShowReady;

    /// <summary>
    /// only 3 hours remains
    /// </summary>
    public string[] m_LiveShowAlmostEnd;

    /// <summary>
    /// the result was ready, low priority
    /// </summary>
    public string[] m_MondayResultReady;
    
    /// <summary>
    /// the daily challanges complete reward
    /// </summary>
    public string[] m_dailyChallengesCollectRewards;

    /// <summary>
    /// new batch dialy challenges ready
    /// </summary>
    public string[] m_dailyChallengesNewChallenges;

    /// <summary>
    /// challenges not completed, 3h more to reset
    /// </summary>
    public string[] m_dailyChallengesIncompleteChallenges;

    /// <summary>
    /// daily reward
    /// </summary>
    public string[] m_dailyReward;

    /// <summary>
    /// offsets applied to the daily challenge notification delays
    /// </summary>
    public int m_dailyChallengesCollectRewardsOffsetSeconds = -2 * 3600;
    /// <summary>
    /// Offsets in seconds; the negative ones make the notification fire earlier than the delay,
    /// e.g. -2 * 3600 fires two hours early.
    /// </summary>
    public int m_dailyChallengesNewChallengesOffsetSeconds = 8 * 3600;
    public int m_dailyChallengesIncompleteChallengesOffsetSeconds = -3 * 3600;


    /// <summary>
    /// IDs are handed out in rising order and the issued range is tracked so it can be cancelled
    /// later.
    /// </summary>
    public int m_notificationID = 1;
    public int m_startNotificationID = -1;
    public int m_endNotificationID = -1;

    /// <summary>
    /// Picks a random key and translates it; an empty list or empty translation gives an empty
    /// string, which is then not scheduled.
    /// </summary>
    public string GetRandomString(string[] list)
    {
        if (list.Length > 0)
        {
			string result = list[UnityEngine.Random.Range(0, list.Length)];
            result = DynamicLocalize.Translate(result);
            if (result != null && result.Length > 0)
            {
                return result;
            }
        }
		return string.Empty;
    }

    /// <summary>
    /// Returning to the app clears pending notifications; leaving it schedules a fresh set.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            ClearAllNotificationEvent();
        }
        else
        {
            GenerateNotifications();
        }
    }

    public void GenerateNotifications()
    {
		DateTime currentServerTime = GetCurrentServerTime();
        DateTime serverTimeOnlyDate = new DateTime(currentServerTime.Year, currentServerTime.Month, currentServerTime.Day);

        // Cleared first so a repeat call does not leave duplicates.
        ClearAllNotificationEvent();

        if (m_playerProfile != null && m_playerProfile.Energy < m_playerProfile.EnergyMax())
        {
			int timeSecond = (int)m_playerProfile.GetTimeTillEnergyFull().TotalSeconds;
            SetNotification(m_EnergyFull, timeSecond);
		}

        SetNotification(m_GatchaReady, m_playerProfile.TimeToGacha);

        SetLiveShowNotification();
        
        // setting notifications for daily reward and daily challanges
        SetNotification(m_dailyChallengesCollectRewards, DailyChallengeManager.GetCollectRewardsNotificationDelay(), m_dailyChallengesCollectRewardsOffsetSeconds);
        SetNotification(m_dailyChallengesNewChallenges, DailyChallengeManager.GetNewChallengesNotificationDelay(), m_dailyChallengesNewChallengesOffsetSeconds);
        SetNotification(m_dailyChallengesIncompleteChallenges, DailyChallengeManager.GetIncompleteChallengesNotificationDelay(), m_dailyChallengesIncompleteChallengesOffsetSeconds);
        // Daily reward fires at 9:00 tomorrow, measured from the server date.
        SetNotification(m_dailyReward, serverTimeOnlyDate.AddDays(1).AddHours(9), currentServerTime);
    }

    private static DateTime GetCurrentServerTime()
    {
        return GameManager.GetCurrentTime();
    }

    public void SendTestNotification()
    {
        SetNotification("Test Notification", 3);
    }

	/// <summary>
	/// return has set notification or not
	/// </summary>
	private bool SetNotification(string[] chooseText, DateTime when, DateTime currentServerTime)
	{
		return SetNotification(GetRandomString(chooseText), when, currentServerTime);
	}

	/// <summary>
	/// return has set notification or not
	/// </summary>
	private bool SetNotification(string text, DateTime when, DateTime currentServerTime)
	{
		TimeSpan diffTime = when.Subtract(currentServerTime);
		int when_second = (int)diffTime.TotalSeconds;
		return SetNotificationHelper(text, when_second, currentServerTime);
	}

	/// <summary>
	/// return has set notification or not
	/// </summary>
	private bool SetNotification(string[] chooseText, int delaySeconds, int offsetSeconds = 0)
	{
        return SetNotification(GetRandomString(chooseText), delaySeconds, offsetSeconds);
	}
	
	/// <summary>
	/// return has set notification or not
	/// </summary>
	private bool SetNotification(string text, int delaySeconds, int offsetSeconds = 0)
	{
		// The offset is applied only to a positive delay; a result of zero or below is then
		// dropped by the helper.
		if(delaySeconds > 0)
		{
			delaySeconds += offsetSeconds;
		}
        DateTime currentServerTime = GetCurrentServerTime();
        return SetNotificationHelper(text, delaySeconds, currentServerTime);
    }

    /// <summary>
	/// return has set notification or not
	/// </summary>
	private bool SetNotificationHelper(string text, int delaySeconds, DateTime currentServerTime)
    {
        if (String.IsNullOrEmpty(text))
        {
            return false;
        }

        //eventTime type: local time
        DateTime eventTime = DateTime.Now;

        // Times already passed are not scheduled.
        if (delaySeconds <= 0)
        {
            return false;
        }

        // Notification for Android
        TimeSpan ts = TimeSpan.FromSeconds(delaySeconds);
        DateTime eventTimeFinal = eventTime.Add(ts);
        AndriodNotification(text, delaySeconds);
        return true;
    }

    private void PushAllFixNotification()
    {
        DateTime currentServerTime = GetCurrentServerTime();
        DateTime serverTimeOnlyDate = new DateTime(currentServerTime.Year, currentServerTime.Month, currentServerTime.Day);

        switch (currentServerTime.DayOfWeek)
        {

            /// sent everyday for a week
            case DayOfWeek.Monday:
                SetNotification(m_LiveShowReady, currentServerTime.AddDays(4), currentServerTime);
				break;
            case DayOfWeek.Tuesday:
                SetNotification(m_LiveShowReady, currentServerTime.AddDays(3), currentServerTime);
                break;
            case DayOfWeek.Wednesday:
                SetNotification(m_LiveShowReady, currentServerTime.AddDays(2), currentServerTime);
                break;
            case DayOfWeek.Thursday:
                SetNotification(m_LiveShowReady, currentServerTime.AddDays(1), currentServerTime);
				break;
			case DayOfWeek.Friday:
                /// after finish Friday 

				SetNotification(m_LiveShowReady, serverTimeOnlyDate.AddHours(3), currentServerTime);
                SetNotification(m_LiveShowReady, currentServerTime.AddDays(1), currentServerTime);

				break;
            case DayOfWeek.Saturday:
                // from 0:00 to now, Live Show should been opened, push immediately
                SetNotification(m_LiveShowReady, serverTimeOnlyDate.AddHours(3), currentServerTime);

                // open from tomorrow
                SetNotification(m_LiveShowReady, currentServerTime.AddDays(1), currentServerTime);

                break;
            case DayOfWeek.Sunday:
                // from 0:00 to now, Live Show should been opened, push immediately
                SetNotification(m_LiveShowReady, serverTimeOnlyDate.AddHours(3), currentServerTime);
                break;
        }

        SetNotification(m_MondayResultReady, m_galvodorApiLeaderboard.GetLeaderboardEndTimeLocal(), currentServerTime);
    }

    private void SetLiveShowNotification()
    {
        int futureNightNum = 3;

        DateTime currentServerTime = GetCurrentServerTime();
        DateTime serverTimeOnlyDate = new DateTime(currentServerTime.Year, currentServerTime.Month, currentServerTime.Day);

        int currentDayOfWeek = (int)serverTimeOnlyDate.DayOfWeek;

        /// start offset for liveshow, 5 means Friday start at 0:00
        int offsetDayOfLiveShowWeek = 5; 
        // Days since the last Friday; e.g. Wednesday (3) gives 3 - 5 + 7 = 5.
        int deltaDayOfWeek = currentDayOfWeek - offsetDayOfLiveShowWeek;
        if (deltaDayOfWeek < 0)
        {
            deltaDayOfWeek += 7;
        }

        /// Calc start day of next live show
        int liveShowStartDayOffset = 0;
        // Days until the Thursday before the next show; from Wednesday that is 7 - 5 - 1 = 1, so
        // the warning fires Thursday at 20:00.
        liveShowStartDayOffset = 7 - deltaDayOfWeek - 1;

        /// next live show night countdown warning
        SetNotification(m_LiveShowAboutToStart, serverTimeOnlyDate.AddDays(liveShowStartDayOffset).AddHours(20), currentServerTime);

        // One "ready" notification at 8:00 on each of the three show days, starting on Friday.
        for (int i = 1; i <= futureNightNum; i++)
        {
            SetNotification(m_LiveShowReady, serverTimeOnlyDate.AddDays(liveShowStartDayOffset + i).AddHours(8), currentServerTime);
        }

        /// live show closing countdown warning
        SetNotification(m_LiveShowAlmostEnd, serverTimeOnlyDate.AddDays(liveShowStartDayOffset + futureNightNum).AddHours(20), currentServerTime);

        SetNotification(m_MondayResultReady, m_galvodorApiLeaderboard.GetLeaderboardEndTimeLocal(), currentServerTime);
    }

    void ScheduleNotificationForiOSWithMessage(string text,DateTime fireDate)
    {
    }

    void AndriodNotification(string text, int delaySecond)
    {
        LocalNotification.SendNotification(m_notificationID, delaySecond, Application.productName, text);

        // Only the first ID since the last clear becomes the start of the range.
        if (m_startNotificationID == -1 )
        {
            m_startNotificationID = m_notificationID;
        }
        
        //set the end notification to the last notification
        m_endNotificationID = m_notificationID;
        m_notificationID++;
    }

    public void ClearAllNotificationEvent()
    {
        // Clear all notification event
        if (m_startNotificationID != -1)
        {
            for (int i = m_startNotificationID; i <= m_endNotificationID; i++)
            {
                LocalNotification.CancelNotification(i);
            }
            m_startNotificationID = -1;
            m_endNotificationID = -1;
        }
        // All notifications are cancelled as well, including ones issued before the tracked range.
        LocalNotification.CancelAllNotifications();
    }

	/// <summary>
	/// Finds which message key produced the opened body by comparing translations; no match reports
	/// "ID_UNKNOWN". Daily reward keys are not in this list.
	/// </summary>
	public void OnLocalNotification(string bodyString)
	{
        List<string> messagesKey = new List<string>();

        messagesKey.AddRange(m_EnergyFull);
        messagesKey.AddRange(m_GatchaReady);
        messagesKey.AddRange(m_LiveShowAboutToStart);
        messagesKey.AddRange(m_LiveShowReady);
        messagesKey.AddRange(m_LiveShowAlmostEnd);
        messagesKey.AddRange(m_MondayResultReady);
        messagesKey.AddRange(m_dailyChallengesCollectRewards);
        messagesKey.AddRange(m_dailyChallengesNewChallenges);
        messagesKey.AddRange(m_dailyChallengesIncompleteChallenges);

        string tableValue = "ID_UNKNOWN";
        foreach (string key in messagesKey)
        {
            string resultValue = DynamicLocalize.Translate(key);
            if (resultValue.Equals(bodyString))
            {
                tableValue = key;
                break;
            }
        }

        var analytic = new Dictionary<string, object>()
			{
				{ "notificationId", tableValue },
				{ "notificationLocal", true },
			};
		AnalyticsManager.Instance.SendAnalytics("localNotificationOpened", analytic);
	}
}
