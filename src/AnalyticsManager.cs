/*
 * Records named analytics events through the DeltaDNA SDK and keeps the player's session
 * statistics up to date. When focus is gained, it waits for the player profile to sync, then
 * updates session counts, the consecutive-day streak, the daily session count and the weekly fan
 * reset. It also stores start-of-session snapshots in static BootstrapScript fields. When focus is
 * lost or the app quits, it stores the end time and adds the played seconds, then waits for the
 * profile's analytics send. Helper methods build event parameters from the current core loop's
 * objectives and the partner dancer.
 */
using Nebula;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BRIBERO;
using Zenject;

public class AnalyticsManager : MonoBehaviour
{
	//DeltaDNA doc here: https://developer.deltadna.com/documentation/unity-sdk
	private static AnalyticsManager m_instance;
	/// <summary>
	/// Returns whichever instance last ran Awake; it is null until then.
	/// </summary>
	public static AnalyticsManager Instance
	{
		get { return m_instance; }
	}

    public string m_sIndiaAndroidApiKey;
    public string m_sIndiaIosApiKey;
    public string m_sUKAndroidApiKey;
    public string m_sUKIosApiKey;
    public string m_sGlobalAndroidApiKey;
    public string m_sGlobalIosApiKey;

	[Inject] private AnalyticsHelper m_analyticsHelper;
	[Inject] private PlayerProfile m_playerProfile;
    [Inject] private Match3Objectives m_match3Objectives;
    [Inject] private PlayerInventory m_playerInventory;

	private void Awake()
	{
		// Assigned every time without a check, so a second instance replaces the first.
		m_instance = this;
	}

	/// <summary>
	/// If the SDK instance is missing, the event is dropped without notice. Otherwise each entry
	/// becomes a parameter, and clientVersion is always appended. A null dictionary throws in the
	/// foreach.
	/// </summary>
	public void SendAnalytics(string eventName, Dictionary<string, object> analytic)
	{
		if (DeltaDNA.DDNA.Instance != null)
		{
			var gameEvent = new DeltaDNA.GameEvent(eventName);
			foreach (var pair in analytic)
			{
				gameEvent.AddParam(pair.Key, pair.Value);
            }
			gameEvent.AddParam("clientVersion", Application.version);
			DeltaDNA.DDNA.Instance.RecordEvent(gameEvent);
		}
	}

	IEnumerator OnApplicationFocus(bool focus)
	{
		if (focus)
		{

			// Waits for the sync to finish so that the counters below change the synced profile
			// data.
			yield return StartCoroutine(m_playerProfile.Sync());
			
			m_analyticsHelper.m_StartTimeSession = Time.time;
			// Captures the count before the increment. For example, 4 is stored here and the
			// profile then holds 5.
			BootstrapScript.SessionCountAtStart = m_playerProfile.AnalyticsInfo.sessionCount;
			m_playerProfile.AnalyticsInfo.sessionCount++;

			if (m_playerProfile.AnalyticsInfo.UserType == 1)
			{
				m_playerProfile.AnalyticsInfo.sessionCountSinceReturn++;
			}

			DateTime today = DateTime.Today.ToUniversalTime();
			var todayTime = today.Subtract(Utilities.UnixTimestampZeroDateTime);

			DateTime yesterday = DateTime.Today.ToUniversalTime();
			var yesterdayTime = yesterday.Subtract(Utilities.UnixTimestampZeroDateTime) - TimeSpan.FromDays(1);

			// sessionEndTime holds the Unix seconds of the last focus loss or quit. If it is 0, or
			// the session ended before yesterday's midnight, the streak resets to 1. If it ended
			// yesterday, the streak grows by one. If it ended today, neither branch runs and the
			// streak stays the same.
			if (m_playerProfile.AnalyticsInfo.sessionEndTime == 0 || yesterdayTime.TotalSeconds > m_playerProfile.AnalyticsInfo.sessionEndTime)
			{
				m_playerProfile.AnalyticsInfo.consecutiveDatePlayed = 1;
			}
			else if (todayTime.TotalSeconds > m_playerProfile.AnalyticsInfo.sessionEndTime)
			{
				m_playerProfile.AnalyticsInfo.consecutiveDatePlayed++;
			}

			DateTime todayTimeStart = DateTime.Today;
			var elapsedTime = todayTimeStart.Subtract(Utilities.UnixTimestampZeroDateTime);

			// Unlike the streak check, local midnight is used here without ToUniversalTime, so the
			// seconds count is measured from local midnight.
			int currentTimeSecond = (int)elapsedTime.TotalSeconds;
			// A matching midnight means another session on the same day. A different one starts a
			// new day with a count of 1.
			if (m_playerProfile.AnalyticsInfo.TodayStartTime == currentTimeSecond)
			{
				m_playerProfile.AnalyticsInfo.sessionTodayCount++;
			}
			else
			{
				m_playerProfile.AnalyticsInfo.TodayStartTime = currentTimeSecond;
				m_playerProfile.AnalyticsInfo.sessionTodayCount = 1;
			}

			// Steps back one day at a time to the latest Monday, or stays on today if today is
			// Monday. For example, Thursday steps back 3 days.
			DateTime loop = DateTime.Today;
			while (loop.DayOfWeek != DayOfWeek.Monday)
			{
				loop = loop.Subtract(TimeSpan.FromDays(1));
			}
			var DiffTime = loop.ToUniversalTime().Subtract(Utilities.UnixTimestampZeroDateTime);
			BootstrapScript.m_lastMondayTimeSecond = (int)DiffTime.TotalSeconds;
			// If the last session ended before that Monday's midnight, the weekly fan total starts
			// again from 0.
			if (m_playerProfile.AnalyticsInfo.sessionEndTime - BootstrapScript.m_lastMondayTimeSecond < 0)
			{
				m_playerProfile.AnalyticsInfo.totalFanThisWeek = 0;
			}

			BootstrapScript.m_energyAtStart = m_playerProfile.Energy;
			BootstrapScript.m_timeToGachaAtStart = m_playerProfile.TimeToGacha;
			BootstrapScript.m_eventCountInSession = 0;

			Dictionary<string, string> analytic = new Dictionary<string, string>() { { "ss_reas", "focus" } };

			// The focus-loss branch and OnApplicationQuit subtract this value to get the played
			// time.
			BootstrapScript.SessionStartTime = DateTime.UtcNow;
		}
		else
		{
			// Stores the end time as whole Unix seconds, then adds the session length. For
			// example, a start at 10:00:00 and a loss at 10:05:30 adds 330.
			var DiffTime = DateTime.UtcNow.Subtract(Utilities.UnixTimestampZeroDateTime);
			int currentTimeSecond = (int)DiffTime.TotalSeconds;
			m_playerProfile.AnalyticsInfo.sessionEndTime = currentTimeSecond;

			DiffTime = DateTime.UtcNow.Subtract(BootstrapScript.SessionStartTime);
			int timePlayedCurrentSession = (int)DiffTime.TotalSeconds;
			m_playerProfile.AnalyticsInfo.totalPlayedTime += timePlayedCurrentSession;

			yield return StartCoroutine(m_playerProfile.SendAnalyticsWait());

			Dictionary<string, string> analytic = new Dictionary<string, string>() { { "se_reas", "focus" } };
		}
	}

	/// <summary>
	/// Repeats the focus-loss bookkeeping so that quitting also records the end time and the played
	/// seconds.
	/// </summary>
	IEnumerator OnApplicationQuit()
	{
		var DiffTime = DateTime.UtcNow.Subtract(Utilities.UnixTimestampZeroDateTime);
		int currentTimeSecond = (int)DiffTime.TotalSeconds;
		m_playerProfile.AnalyticsInfo.sessionEndTime = currentTimeSecond;

		DiffTime = DateTime.UtcNow.Subtract(BootstrapScript.SessionStartTime);
		int timePlayedCurrentSession = (int)DiffTime.TotalSeconds;
		m_playerProfile.AnalyticsInfo.totalPlayedTime += timePlayedCurrentSession;

		yield return StartCoroutine(m_playerProfile.SendAnalyticsWait());
	}

	public void SendUserFields()
	{
		var analytic = new Dictionary<string, object>();
		string attrSKU = "EVMERA";
		analytic.Add("sku", attrSKU);
        string attrPlat = "Android";
        analytic.Add("customPlatform", attrPlat);
        // Sends through the static Instance rather than this object.
        AnalyticsManager.Instance.SendAnalytics("userField", analytic);
	}

    /// <summary>
    /// Counts the moves in the current dance's pool that the player holds any of, matched by each
    /// move's generated unique ID.
    /// </summary>
    public int MovesUnlocked()
    {
        int unlocked = 0;

        var danceType = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType;
        var movesPool = DanceScript.GetMovesPoolForDance(danceType);
        foreach (var move in movesPool)
        {
            var uniqueId = DanceScript.GenerateUniqueID(move);
            if (m_playerInventory.HasAnyOf(uniqueId))
            {
                unlocked++;
            }
        }

        return unlocked;
    }

    /// <summary>
    /// Joins the numeric move types of that star objective's steps with ", ". For example, move
    /// types 2 and 5 give "2, 5". Only the upper bound of starNum is checked, and an index at or
    /// past the count returns an empty string.
    /// </summary>
    public string StarMoves(int starNum)
    {
        var text = string.Empty;
        if (starNum >= m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_starObjectives.Count)
        {
            return text;
        }

        for (int i=0; i < m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_starObjectives[starNum].m_steps.Count; ++i)
        {
            if (i != 0)
            {
                text += ", ";
            }

            text += (int)m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_starObjectives[starNum].m_steps[i].m_moveType;
        }
        return text;
    }

    /// <summary>
    /// Adds to the dictionary it is given and returns that same dictionary. Dictionary.Add throws
    /// if either key is already present.
    /// </summary>
    public Dictionary<string, object> ProInfo(Dictionary<string, object> analytic)
    {
        analytic.Add("dancer_id", m_playerProfile.PartnerProDancer.m_id);
        analytic.Add("dancer_chemistry", m_playerInventory.GetQuantityOf(m_playerProfile.PartnerProDancer.m_inventoryId));
        return analytic;
    }

    /// <summary>
    /// The names of the game's own analytics events.
    /// </summary>
    public static class GameAnalyticsEvents
    {
        public const string purchaseRename = "purchaseRename";
        public const string purchaseLiveShowReplay = "purchaseLiveShowReplay";
        public const string fameRankUp = "fameRankUp";
        public const string purchaseExtraMoves = "purchaseExtraMoves";
        public const string purchaseEnergy = "purchaseEnergy";
    }
}
