/*
 * Renders a countdown for one of several game timers into I2 tag variables and, optionally, into a
 * Text. Each frame Update reads the seconds left through GrabTime, and UpdateTime decides whether
 * to rebuild the strings: once when the seconds value changes and once more half a second later,
 * which makes the COLON variable blink. UpdateStrings splits the seconds into days, hours, minutes
 * and seconds and publishes them as tags. I2TranslateTimer then picks the term of the largest
 * nonzero unit and translates it. Start must find an I2Tags component on the same object, or
 * nothing is rendered.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;


public class TimerI2Renderer : MonoBehaviour
{
	[Inject]
	private PlayerProfile m_playerProfile;
	[Inject]
	private GalvodorApiLeaderboard m_galvodorApiLeaderboard;
	public WhichTimer m_whichTimer;
	public UnityEngine.UI.Text m_text;
	
	/// <summary>
	/// Seconds remaining from the last GrabTime call; never negative.
	/// </summary>
	protected int m_deltaTime;
	private I2Tags m_tags;
	private int m_daysLeft;
	private int m_hoursLeft;
	private int m_minutesLeft;
	private int m_secondsLeft;
	
	public string m_daysLeftTerm = "COUNTDOWN_DAYS_LEFT"; //these are defaults, feel free to change them in inspector!
	public string m_hoursLeftTerm = "COUNTDOWN_HOURS_LEFT";
	public string m_minutesLeftTerm = "COUNTDOWN_MINUTES_LEFT";
	public string m_secondsLeftTerm = "COUNTDOWN_SECONDS_LEFT";

	/// <summary>
	/// Time since the seconds value last changed. m_halfSecondFlagged limits the half-second
	/// refresh to once for each change.
	/// </summary>
	private float m_timeSinceSecondsChange = 0f;
	private bool m_halfSecondFlagged = false;
	/// <summary>
	/// Adds one to the displayed day count only.
	/// </summary>
	public bool m_roundDaysUp = false;

	public enum WhichTimer { 
		LeaderboardCountdown, 
		TVStudioCountdown, 
		TimeTillLiveShowEnd,
		TimeTillLiveShowFree,
		DailyChallengeTimer, 
		ShopOfferCountdown, 
		MidWeekCooldown,
		MidWeekTimeLeft,
		NextExclusive,
		VIPStatus
	};

	/// <summary>
	/// Starts at -1 because GrabTime never returns a negative value, so the first frame always
	/// rebuilds the strings.
	/// </summary>
	int m_lastTime = -1;
	
	public void Start ()
	{
		m_tags = gameObject.GetComponent<I2Tags>();
	}
	
	protected void Update ()
	{
		m_deltaTime = GrabTime();
		UpdateTime();
	}
	
	protected void UpdateTime()
	{
		//needs to update every second

		m_timeSinceSecondsChange = m_timeSinceSecondsChange + Time.deltaTime;
		bool bUpdatedThisFrame = false;
		// Example: when the value drops from 65 to 64, the strings are rebuilt with a visible
		// colon. If it is still 64 half a second later, they are rebuilt again with a hidden
		// colon. A timer held at 0 gets these two refreshes and then no more.
		if (m_deltaTime != m_lastTime) {
			m_halfSecondFlagged = false;
			m_timeSinceSecondsChange = 0f;
			bUpdatedThisFrame = true;
		} else if (!m_halfSecondFlagged && m_timeSinceSecondsChange >= 0.5f) {
			bUpdatedThisFrame = true;
			m_halfSecondFlagged = true;
		}

		if (bUpdatedThisFrame) {

			m_lastTime = m_deltaTime;
			UpdateStrings();
		}		 
	}
	
	/// <summary>
	/// Returns the seconds left for the selected timer, clamped at 0. For TimeTillLiveShowEnd it
	/// returns the seconds remaining until the end time.
	/// </summary>
	public int GrabTime()
	{
		int ret = 0;

		switch(m_whichTimer)
		{
		case WhichTimer.TimeTillLiveShowEnd:
			ret = BRIBERO.Utilities.ToUnixTimestamp(m_galvodorApiLeaderboard.GetLeaderboardEndTimeLocal()) - GameManager.GetCurrentTime().GetUnixTimestamp();
			break;
			
		case WhichTimer.LeaderboardCountdown:
			int targetTimestamp = m_galvodorApiLeaderboard.Leaderboard.m_endTimestamp;
			// A zero end timestamp, or an unavailable leaderboard, falls back to the locally
			// computed end time.
			if (targetTimestamp == 0 || m_galvodorApiLeaderboard.LeaderboardAvailable == false) {
				// Generate the leaderboard end time
				targetTimestamp = (int)BRIBERO.Utilities.ToUnixTimestamp(m_galvodorApiLeaderboard.GetLeaderboardEndTimeLocal());
			}
			ret = targetTimestamp - GameManager.GetCurrentTime().GetUnixTimestamp();
			break;
			
		case WhichTimer.TVStudioCountdown:
			int targetTime = (int) BRIBERO.Utilities.ToUnixTimestamp(m_galvodorApiLeaderboard.GetShowStartTimeLocal());
			// A zero start time falls back to two days before GameManager's next decision time.
			if (targetTime == 0) {
				// Fall back to the default show time.
				DateTime currentTime = GameManager.GetCurrentTime();
				DateTime dt = BRIBERO.Singleton<GameManager>.Instance.AdvanceTimeToNextDecisionTime(currentTime);
				DateTime liveshowTargetDateTime = dt.AddDays(-2);
				TimeSpan daysToAdd = liveshowTargetDateTime - currentTime;
				ret = (int)daysToAdd.TotalSeconds;
			} else {
				ret = targetTime - GameManager.GetCurrentTime().GetUnixTimestamp();
			}

			if (ret < 0) {
				// Use next week's appearance time.
				ret += 604800;
			}
			break;
			
		case WhichTimer.TimeTillLiveShowFree:
			ret = m_playerProfile.ShowCooldown;
			break;
		

		case WhichTimer.DailyChallengeTimer:
			ret = DailyChallengeManager.GetRemainingTime ();
			break;

		case WhichTimer.ShopOfferCountdown:
			// The offer countdown is treated as a Unix time in seconds; subtracting the current
			// seconds since the Unix epoch leaves the seconds remaining.
			ret = (int) (ShopManager.GetInstance().GetOfferCountdown() - (GameManager.GetCurrentTime() - new DateTime(1970, 1, 1)).TotalSeconds);
			break;

		case WhichTimer.MidWeekCooldown:
			ret = MidWeekScheduleManager.Instance.GetSecondsLeftOnCoolDown();
			break;

		case WhichTimer.MidWeekTimeLeft:
			ret = MidWeekScheduleManager.Instance.GetEventAvailableSecondsLeft();
			break;

		case WhichTimer.NextExclusive:
			ret = Exclusives.Instance.GetNextTime();
			break;
		case WhichTimer.VIPStatus:
			ret = m_playerProfile.RemainingVIPTime();
			break;
		}

		// Expired timers show zero instead of negative values.
		if (ret < 0)
			ret = 0;

		return ret;
	}
	
	private void UpdateStrings()
	{
		if (m_tags == null) {
			return;
		}
		
		int seconds = m_deltaTime;
		// Example: 90061 s gives 1 day (86400), leaving 3661, which gives 1 hour, leaving 61,
		// which gives 1 minute and 1 second.
		m_daysLeft = seconds / (24 * 3600);
		seconds = seconds - m_daysLeft * 3600 * 24;
		m_hoursLeft = seconds / 3600;
		seconds = seconds - m_hoursLeft * 3600;
		m_minutesLeft = seconds / 60;
		seconds = seconds - m_minutesLeft * 60;
		m_secondsLeft = seconds;

		// With rounding up, 0 days shows as 1. This changes only the DAYS tag; term selection
		// still uses m_daysLeft.
		int days = (m_roundDaysUp ? m_daysLeft + 1 : m_daysLeft);
		m_tags.SetVariable("DAYS", days.ToString(), false);
		// D2 pads to two digits, so 5 becomes "05". The 0-prefixed tags carry the same padded
		// values.
		m_tags.SetVariable("HOURS", m_hoursLeft.ToString("D2"), false);
		m_tags.SetVariable("MINUTES", m_minutesLeft.ToString("D2"), false);
		m_tags.SetVariable("SECONDS", m_secondsLeft.ToString("D2"), false);
		m_tags.SetVariable("0HOURS", m_hoursLeft.ToString("D2"), false);
		m_tags.SetVariable("0MINUTES", m_minutesLeft.ToString("D2"), false);
		m_tags.SetVariable("0SECONDS", m_secondsLeft.ToString("D2"), false);

		// UpdateStrings runs right after a change, when the timer is near 0, and again at 0.5 s or
		// later. So the colon is visible in the first half of each second and fully transparent in
		// the second half, which keeps its width in the layout.
		if (m_timeSinceSecondsChange < 0.5f)
			m_tags.SetVariable ("COLON", ":",false);
		else
			m_tags.SetVariable ("COLON", "<color=#00000000>:</color>", false); 
		
		if (m_text	!= null)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// The variable name argument is not read by I2TranslateTimer.
			I2TranslateTimer ("COUNTDOWN", stringBuilder);
			m_text.text = stringBuilder.ToString();
		}		
	}
	
	public void I2TranslateTimer(string variable, StringBuilder builder) 
	{
		// Example: 0 days, 0 hours and 5 minutes picks the minutes term; 0 days and 3 hours picks
		// the hours term; 2 days picks the days term whatever the smaller units are. The term is
		// translated with m_tags, so its text can use the DAYS, HOURS and other variables.
		string terminology = m_daysLeftTerm;
		if (m_daysLeft == 0)
		{
			if (m_hoursLeft == 0)
			{
				if (m_minutesLeft == 0)
				{
					terminology = m_secondsLeftTerm;
				}
				else
				{
					terminology = m_minutesLeftTerm;
				}
			}
			else
			{
				terminology=m_hoursLeftTerm;
			}			
		}

		string translated = DynamicLocalize.Translate(terminology, m_tags);
		builder.Append(translated);
	}
}
