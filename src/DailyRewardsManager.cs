/*
 * Runs a daily login reward strip. On Start it shows the popup when the saved LastRewardDay
 * differs from today's day of year. Once online and the DDNA SDK has started, it requests the
 * DailyRewardsData engagement to learn a schedule URL and version. FetchSchedule downloads the
 * JSON or reuses the cached DailyRewards.json, and SetupRewards advances or resets the day count
 * and streak and lays out the tiles around today. CollectReward stores the counts in PlayerPrefs,
 * grants gems, sends analytics and player attributes, and plays a particle transition;
 * m_timeToNextDay re-runs all this after the day rolls over.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using BRIBERO;
using DeltaDNA;

public class DailyRewardsManager : MonoBehaviour {
	[Inject]
	PlayerProfile m_playerProfile;
	[Inject]
	GameStateVariables m_gameStateVariables;
	[SerializeField]
	private List<DailyReward> m_dailyRewards;
	[SerializeField]
	private GameObject m_dailyRewardsButton;
	[SerializeField]
	private GameObject m_dailyRewardsPopup;
	[SerializeField]
	private GameEventRaiser	m_gameEventRaiser;
	[SerializeField]
	private GameObject m_collectButton;
	[SerializeField]
	private GameObject m_closeButton;
	[SerializeField]
	private ScrollRect m_scrollRect;
	[SerializeField]
	private ParticleTransitionHelper m_particleTransitionSetup;
	

	/// <summary>
	/// Day of year of the last collection, -1 if never; it is only ever compared with DayOfYear
	/// values.
	/// </summary>
	private int m_lastRewardDay = -1;
	/// <summary>
	/// Schedule index of the current day; -1 before any collection, so the first advance makes it
	/// 0.
	/// </summary>
	private int m_countRewardDay = -1;
	/// <summary>
	/// Consecutive-day count, reset to 0 whenever a day is skipped.
	/// </summary>
	private int m_streakRewardDay = -1;

	private DateTime m_nextDay;
	/// <summary>
	/// Seconds left until m_nextDay; when it reaches zero Update re-initialises so the strip rolls
	/// over to the new day.
	/// </summary>
	private double m_timeToNextDay = 1;

	/// <summary>
	/// Schedule version stored with the cached file, compared with the server's versionNumber.
	/// </summary>
	private int m_version = -1;
	private bool m_initialising = false;
	private bool m_initialised = false;

	/// <summary>
	/// Parsed schedule; a fresh instance has success false, so nothing is laid out until a fetch
	/// succeeds.
	/// </summary>
	private Rewards m_blob = new Rewards();

	// Use this for initialization
	void Start()
    {
		m_particleTransitionSetup.SetPathTarget(0, ShopScreenManager.Instance.GetGemsBarIcon());
		m_lastRewardDay = PlayerPrefs.GetInt("LastRewardDay", -1);
		if(!FtueStoreState.IsInFTUE())
			m_dailyRewardsPopup.SetActive((m_lastRewardDay != GameManager.GetCurrentTime().DayOfYear));
		if (m_dailyRewardsPopup.activeSelf)
		{
			m_gameEventRaiser.RaiseEvent("HideTopBar");
		}
		m_version = PlayerPrefs.GetInt("RewardDayVersion", -1);
	}

	void Update()
	{
		m_particleTransitionSetup.Update();

		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			// Re-initialises when never initialised or after the day rolls over; m_initialising
			// stops a second request starting while one is pending.
			if (!m_initialised || m_timeToNextDay <= 0)
			{
				if (!m_initialising && DeltaDNA.Singleton<DDNA>.Instance.HasStarted)
				{
					StartCoroutine(Initialise());
				}
			}
		}
		// Counts down every frame, even while offline, so a re-init is due as soon as the
		// connection returns.
		m_timeToNextDay -= Time.deltaTime;
	}

	public void DisableParticles()
	{
		m_particleTransitionSetup.Dispose();
	}

	void OnApplicationFocus(bool hasFocus)
	{
		if (hasFocus)
		{
			// On regaining focus, recompute the time left and refresh the tiles, then request the
			// schedule again.
			TimeToNextDay();
			if (DeltaDNA.Singleton<DDNA>.Instance.HasStarted && !m_initialising && Application.internetReachability != NetworkReachability.NotReachable)
			{
				StartCoroutine(Initialise());
			}
		}
	}

	void TimeToNextDay()
	{
		DateTime dateTime = GameManager.GetCurrentTime();
		// m_nextDay starts at DateTime.MinValue, so the first call always sets it, and it only
		// moves on once passed; at 14:30 it becomes 00:00 tomorrow, giving 34200 seconds.
		if (m_nextDay < dateTime)
		{
			m_nextDay = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day).AddDays(1);
		}
		m_timeToNextDay = (m_nextDay - dateTime).TotalSeconds;

		if (m_initialised && !m_initialising)
		{
			SetupRewards();
		}
	}

	IEnumerator Initialise()
	{
		// Cleared so the strip counts as not ready until a fetch succeeds.
		m_initialising = true;
		m_initialised = false;

		Engagement engagement = new Engagement("DailyRewardsData");
		DeltaDNA.Singleton<DDNA>.Instance.RequestEngagement(engagement, delegate (Dictionary<string, object> response) {
            string source = null;
            int version = -1;
			if (response != null && response.TryGetValue("parameters", out object value))
			{
				Dictionary<string, object> dictionary = value as Dictionary<string, object>;
				if (dictionary.TryGetValue("source", out object value2))
				{
					source = value2.ToString();
				}

				if (dictionary.TryGetValue("versionNumber", out value2))
				{
					int.TryParse(value2.ToString(), out version);
				}
			}

			var fullPath = Path.Combine(Application.persistentDataPath, "DailyRewards.json");
			var fileExists = File.Exists(fullPath);

			// Download when a source exists and either the server version is newer or there is no
			// cache; stored 3 and received 4 downloads, while 3 with a cache reuses the file.
			if (!string.IsNullOrEmpty(source) && (version > m_version || !fileExists))
			{
				// Saved to PlayerPrefs only; the m_version field keeps the value read in Start.
				PlayerPrefs.SetInt("RewardDayVersion", version);
				StartCoroutine(FetchSchedule(source));
			}
			else if (fileExists)
			{
				// An empty source makes FetchSchedule skip the download and read the cache.
				StartCoroutine(FetchSchedule(string.Empty));
			}
			else
			{
				// With no source and no cache the reward UI is hidden, and the top bar is restored
				// if the popup was showing.
				if (m_dailyRewardsPopup.activeSelf)
				{
					m_gameEventRaiser.RaiseEvent("ShowTopBar");
				}
				m_dailyRewardsButton.SetActive(false);
				m_dailyRewardsPopup.SetActive(false);
			}
		});

		// The coroutine ends at once; the work continues in the engagement callback.
		yield break;
	}

	IEnumerator FetchSchedule(string source)
	{
		string scheduleJSON = null;
		bool success = false;

		yield return null;
		
		if (!string.IsNullOrEmpty(source))
		{
			WWW www = new WWW(source);
			yield return www;
			scheduleJSON = www.text;
		}
		m_initialising = false;
		// A response starting with '<' is treated as markup rather than JSON, and the cached file
		// is used instead.
		if (!string.IsNullOrEmpty(scheduleJSON) && scheduleJSON[0] != '<')
		{
			m_blob = JsonUtility.FromJson<Rewards>(scheduleJSON);
			Save("DailyRewards.json", scheduleJSON);
		}
		else
		{
			scheduleJSON = Load("DailyRewards.json");
            m_blob = JsonUtility.FromJson<Rewards>(scheduleJSON);
        }

        // Only a schedule with success set is laid out; otherwise m_initialised stays false and
        // Update retries.
        if (m_blob != null && m_blob.success)
        {
            SetupRewards();
            m_initialised = true;
        }
    }


    void SetupRewards()
    {
		// Set while laying out so that TimeToNextDay, called below, does not call back into
		// SetupRewards.
		m_initialising = true;

		DateTime currentDateTime = GameManager.GetCurrentTime();

        TimeToNextDay();

        m_countRewardDay = PlayerPrefs.GetInt("RewardDayCount", -1);
        m_streakRewardDay = PlayerPrefs.GetInt("RewardDayStreak", 0);

        int currentYearLastDay;

        // Last day of the previous year, so that 31 December to 1 January counts as consecutive; a
        // leap year gives 366.
        DateTime lastDay = new DateTime(currentDateTime.Year - 1, 12, 31);
        currentYearLastDay = lastDay.DayOfYear;
        // Advance when the last collection was yesterday, or when resetOnMiss is off and today is
        // uncollected; last 100 and today 101 raises both count and streak, while last 98 and
        // today 101 with resetOnMiss off raises the count but zeroes the streak.
        if (m_lastRewardDay + 1 == currentDateTime.DayOfYear || (currentDateTime.DayOfYear == 1 && m_lastRewardDay == currentYearLastDay) || (!(m_blob.resetOnMiss) && m_lastRewardDay != currentDateTime.DayOfYear))
        {
            if (m_lastRewardDay + 1 == currentDateTime.DayOfYear || (currentDateTime.DayOfYear == 1 && m_lastRewardDay == currentYearLastDay))
                m_streakRewardDay++;
            else
                m_streakRewardDay = 0;

            // Raised in memory only; CollectReward stores it, so running this again before
            // collecting recomputes from the stored value.
            m_countRewardDay++;
            SetupButtons(true);
        }
        else if (m_lastRewardDay != currentDateTime.DayOfYear && m_blob.resetOnMiss)
        {
            // A missed day with resetOnMiss set restarts at day 0 and stores that count at once.
            m_streakRewardDay = 0;
            m_countRewardDay = 0;
            PlayerPrefs.SetInt("RewardDayCount", m_countRewardDay);
            SetupButtons(true);
        }
        else
        {
            // Already collected today, so only the close button shows.
            SetupButtons(false);
        }

        // Tiles are centred on today: with 7 tiles the offset starts at -3, so index 3 shows
        // today.
        int offset = -(m_dailyRewards.Count - 1) / 2;
        m_scrollRect.horizontalNormalizedPosition = 0.5f;
        // Near the start of the schedule the window shifts so no tile shows a day before the
        // first, and the scroll moves one step per shift; count 1 with 7 tiles shifts the offset
        // from -3 to -1, puts today at index 1, and scrolls 0.5 minus 2 times 0.5/3.
        while (offset + m_countRewardDay < 0)
        {
            offset++;
            if (m_scrollRect != null)
                m_scrollRect.horizontalNormalizedPosition -= (1f / 2f) / ((m_dailyRewards.Count - 1) / 2);
        }
        for (int i = 0; i < m_dailyRewards.Count; i++)
        {
            // Displayed day numbers are 1-based.
            m_dailyRewards[i].SetDay(m_countRewardDay + offset + 1);
            // Today's tile shows collected or current; earlier tiles show collected and later ones
            // do not.
            if (offset == 0)
            {
                m_dailyRewards[i].Collected(m_lastRewardDay == currentDateTime.DayOfYear);
                m_dailyRewards[i].CurrentDay(!(m_lastRewardDay == currentDateTime.DayOfYear));
            }
            else
                m_dailyRewards[i].Collected(offset > 0 ? false : true);

            int dayValue = m_countRewardDay + offset;
            // Days past the end of the schedule reuse the last entry; with 10 scheduled days and a
            // count of 12 the value at index 9 is shown.
            if (dayValue > m_blob.day.Count - 1)
                dayValue = m_blob.day.Count - 1;
            // Only the first reward item of each day supplies the tile's value.
            m_dailyRewards[i].SetValue(m_blob.day[dayValue].reward[0].value);
            offset++;
        }

        m_initialising = false;
    }

	void SetupButtons(bool collect)
	{
        m_collectButton.SetActive(collect);
		m_closeButton.SetActive(!collect);
	}

	public void CollectReward()
	{
		DateTime currentDateTime = GameManager.GetCurrentTime();
		// Guards against collecting twice on the same day.
		if (currentDateTime.DayOfYear != m_lastRewardDay)
		{
			m_lastRewardDay = GameManager.GetCurrentTime().DayOfYear;
			PlayerPrefs.SetInt("LastRewardDay", m_lastRewardDay);
			PlayerPrefs.SetInt("RewardDayCount", m_countRewardDay);
			PlayerPrefs.SetInt("RewardDayStreak", m_streakRewardDay);

			// Index of today's tile, capped at the centre to match the layout above; with 7 tiles,
			// count 5 gives 3 and count 1 gives 1.
			int actualRewardDay = (m_countRewardDay >= (Mathf.CeilToInt(m_dailyRewards.Count / 2))) ? Mathf.CeilToInt(m_dailyRewards.Count / 2) : m_countRewardDay;
			
			{
				AnalyticsManager.Instance.SendAnalytics("dailyRewardCollect", new Dictionary<string,object>() {
					{ "reward_streak", m_streakRewardDay }
				,	{ "reward_day", m_countRewardDay + 1 }
				,	{ "gems_in", m_dailyRewards[actualRewardDay].Value }
				,	{ "gem_balance", m_playerProfile.HardCurrency + m_dailyRewards[actualRewardDay].Value } });
			}

			// Holds the displayed balance at the old value while the particles fly;
			// DisableCurrencyCanvas releases it after one second.
			m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = m_playerProfile.HardCurrency;

			m_dailyRewards[actualRewardDay].CollectReward();
			StartCoroutine(m_playerProfile.GiveCurrency(m_dailyRewards[actualRewardDay].Value, "dailyreward", null, null));
			
			SetupButtons(false);

			m_particleTransitionSetup.SpawnParticle(m_closeButton, "Gems");
			BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(DisableCurrencyCanvas());

			// Stored as "lastDay,count,streak".
			Dictionary<string, object> playerAttributes = new Dictionary<string, object>
			{
				{ "DailyReward", ""+m_lastRewardDay+","+m_countRewardDay+","+m_streakRewardDay}
			};

			BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(m_playerProfile.UpdateKVs(null, null, playerAttributes));
		}
	}

	private IEnumerator DisableCurrencyCanvas()
	{
		yield return new WaitForSeconds(1.0f);
		m_gameStateVariables.m_hardCurrencyDisplayTargetOverride = -1;
		yield return new WaitForSeconds(1.5f);
		BRIBERO.Singleton<GameManager>.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseSimpleCurrencyCanvas);
	}

	private static void Save(string name, string data)
	{
		var path = Path.Combine(Application.persistentDataPath, name);
		File.WriteAllText(path, data);
	}

	private static string Load(string name)
	{
		var path = Path.Combine(Application.persistentDataPath, name);

        if (File.Exists(path))
            return File.ReadAllText(path);

        return string.Empty;
	}
	/// <summary>
	/// Shape of the schedule JSON read by JsonUtility; only reward[0].value of each day is used.
	/// </summary>
	[Serializable]
	public class Rewards
	{
		public List<DayItem>	day;
		public bool				success;
		public bool				resetOnMiss = true;
	}
	[Serializable]
	public class DayItem
	{
		public List<RewardItem> reward;
	}
	[Serializable]
	public class RewardItem
	{
		public string type;
		public int value;
	}
}
