/*
 * Loads a timed event schedule and exposes the entry that is running now. Update and
 * OnApplicationFocus start Initialise, which asks the DeltaDNA "MidWeek" engagement for a source
 * address. FetchSchedule downloads that address, falling back to a cached file, then stores the
 * item whose time window holds the current time. The getters read that stored item and return null
 * or 0 when none matched. m_initialising stops runs from overlapping, and m_scheduleLoaded ends
 * further polling once a schedule reports success.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Zenject;
using DeltaDNA;

/// <summary>
/// Start keeps the first enabled instance as the singleton and destroys the game object of any
/// later one. A disabled instance returns before registering, so Instance can stay null.
/// </summary>
public class MidWeekScheduleManager : MonoBehaviour
{
	[Inject]
	PlayerProfile		m_playerProfile;
	[Inject]
	GalvodorApiGeneral	m_galvodorApiGeneral;

	[SerializeField]
	private bool	 m_bMidweekEnabled = true;

	private bool	 m_scheduleLoaded;
	private bool	 m_initialising;
	private int		 m_eventEndTime;
	/// <summary>
	/// Counts engagement responses that carried "parameters". Update stops polling once this passes
	/// 3, and each regain of focus resets it to 0.
	/// </summary>
	private int		 m_initialize_retries;
	/// <summary>
	/// Holds the matched item's parameters string, and stays empty until an item's window contains
	/// the current time.
	/// </summary>
	private string	 m_parametersSource = string.Empty;

	static MidWeekScheduleManager m_instance;
	public static MidWeekScheduleManager Instance {
		get {
			return m_instance;
		}
	}

	[Serializable]
	public class Schedule{
		public List<ScheduleItem> schedule;
		public bool success;
	}

	[Serializable]
	public class ScheduleItem{
		public int startTime;
		public int duration;
		public int cooldownTimer = 3600;
		public int skipCost = 50;
		public string popupImage = string.Empty;
		public string parameters = string.Empty;
		public string location = string.Empty;
		public string eventType = string.Empty;
		public string requirement = string.Empty;
		public string requirementLoc = string.Empty;
		public int entryCost;
	}

	Schedule m_Schedule;
	ScheduleItem m_CurrentScheduleItem;

	// Use this for initialization
	void Start()
	{
		if (!m_bMidweekEnabled) {
			return;
		}
		
		if (m_instance == null) {
			m_instance = this;
		}
		else {
			GameObject.Destroy(this.gameObject);
		}
	}

	void Update()
	{
		if (!m_bMidweekEnabled) {
			return;
		}

		// Polls every frame until a schedule loads, but only while no run is in flight and the
		// analytics SDK has started.
		if (Application.internetReachability != NetworkReachability.NotReachable && !m_scheduleLoaded && !m_initialising && m_initialize_retries <= 3 && DDNA.Instance.HasStarted){
			StartCoroutine(Initialise());
		}
	}

	void OnApplicationFocus(bool hasFocus) {
		if (!m_bMidweekEnabled) {
			return;
		}

		// Regaining focus starts a fresh run even after a successful load, so the current item is
		// picked again against the new time.
		if (hasFocus && !m_initialising) {
			m_initialize_retries = 0;
			if (Application.internetReachability != NetworkReachability.NotReachable && DDNA.Instance.HasStarted) {
				StartCoroutine(Initialise());
			}
		}
	}

	/// <summary>
	/// The coroutine ends at once, and the rest happens in the engagement callback, which clears
	/// m_initialising whenever it does not hand off to Setup.
	/// </summary>
	IEnumerator Initialise() {
		m_initialising = true;

		Engagement engagement = new Engagement("MidWeek");
		DDNA.Instance.RequestEngagement(engagement, response => {
			string parametersSource = null;
			object parameterObject = null;
			
			if( response != null && response.TryGetValue("parameters", out parameterObject) )
			{
				// Only responses that contain parameters count toward the retry limit. Null
				// responses, or responses without parameters, leave the count unchanged, so Update
				// keeps retrying them.
				m_initialize_retries++;
				Dictionary<string,object> result = parameterObject as Dictionary<string,object>;
				
				object data = null;
				if (result.TryGetValue("source", out data) == true)
				{
					parametersSource = data.ToString();
				}
			}
			else
			{
				m_initialising = false;
			}
			
			if( m_initialising && !string.IsNullOrEmpty(parametersSource))
			{
				StartCoroutine(Setup(parametersSource));
			}
			else
			{
				m_initialising = false;
			}
				});
		yield break;
	}

	IEnumerator Setup(string source){
		yield return StartCoroutine(FetchSchedule(source));
	}

	IEnumerator FetchSchedule(string source){
		string scheduleJSON = null;
		bool success = false;
		
		// Waits one frame before any network work starts.
		yield return null;

		if(!string.IsNullOrEmpty(source)){
			WWW www = new WWW(source);
			yield return www;
			if(string.IsNullOrEmpty(www.error))
				scheduleJSON = www.text;
		}

		m_Schedule = new Schedule();
		// A body starting with '<' is taken as markup rather than JSON, so the schedule is read
		// from the cached copy instead. Only a fresh JSON body that parses overwrites the cache.
		try
		{
			if(!string.IsNullOrEmpty(scheduleJSON) && scheduleJSON[0] != '<')
			{
				m_Schedule = JsonUtility.FromJson<Schedule>(scheduleJSON);
				Save("MidWeekSchedule.json", scheduleJSON);
			}
			else
			{
				scheduleJSON = Load("MidWeekSchedule.json");
				m_Schedule = JsonUtility.FromJson<Schedule>(scheduleJSON);
			}
		}
		catch (ArgumentException)
		{
			// A parse failure leaves no schedule, so m_scheduleLoaded stays false and Update tries
			// again.
			m_Schedule = null;
		}

		//Calculate time window of current schedule item
		double currentTime = (GameManager.GetCurrentTime () - new DateTime (1970, 1, 1)).TotalSeconds;
		if(m_Schedule != null && m_Schedule.success)
		{
			m_scheduleLoaded = true;
			foreach (ScheduleItem item in m_Schedule.schedule) {
				// The window excludes both ends. With startTime 1000 and duration 500, only times
				// strictly between 1000 and 1500 match, and the first matching item wins.
				if (currentTime > item.startTime && currentTime < item.startTime + item.duration) {
					m_CurrentScheduleItem = item;
					m_parametersSource = item.parameters;
					m_eventEndTime = item.startTime + item.duration;
					break;
				}
			}
		}
		
		// This is cleared after every outcome, so Update or a focus change can start another run.
		m_initialising = false;
	}

	//Get mde parameters
	public string GetParametersSource(){
		return m_parametersSource;
	}
	
	public static void Save(string name, string data) {
		string path = Path.Combine(Application.persistentDataPath, name);
		File.WriteAllText(path, data);
	}
	
	public static string Load(string name) {
		string path = Path.Combine(Application.persistentDataPath, name);
		
		if (File.Exists(path)) {
			return File.ReadAllText(path);
		}
		
		// A missing cache file yields an empty string rather than null.
		return string.Empty;
	}

	public bool IsEventCurrentlyAvailable(){
		
		if (m_CurrentScheduleItem != null) {
			double currentTime = (GameManager.GetCurrentTime () - new DateTime (1970, 1, 1)).TotalSeconds;
			// This repeats the window check with the current time, because the stored item can
			// expire after it was chosen.
			if (currentTime > m_CurrentScheduleItem.startTime && currentTime < m_CurrentScheduleItem.startTime + m_CurrentScheduleItem.duration) {
				return true;
			}
		}
		return false;
	}

	//Trigger New Midweek Event
	public void TriggerNewMidweekEvent(){
		// Records the trigger moment in Unix seconds, and the cooldown methods measure from this
		// value.
		m_playerProfile.LastMidWeekEventTimeStamp = (int)(GameManager.GetCurrentTime () - new DateTime (1970, 1, 1)).TotalSeconds;
	}
	
	//Requirments
	public string GetCurrentEventRequirment(){
		if (m_CurrentScheduleItem != null) {
			return m_CurrentScheduleItem.requirement;
		}
		return null;
	}
	
	//Requirments Location
	public string GetCurrentEventRequirmentLoc(){
		if (m_CurrentScheduleItem != null) {
			return m_CurrentScheduleItem.requirementLoc;
		}
		return null;
	}
	
	//Location
	public string GetCurrentEventLocation(){
		if (m_CurrentScheduleItem != null) {
			return m_CurrentScheduleItem.location;
		}
		return null;
	}
	
	//EVENT Type
	public string GetCurrentEventType(){
		if (m_CurrentScheduleItem != null) {
			return m_CurrentScheduleItem.eventType;
		}
		return null;
	}
	
	//Cool Down Time (Time before we can trigger again)
	public int GetTotalCoolDownTime(){
		if (m_CurrentScheduleItem != null) {
			return m_CurrentScheduleItem.cooldownTimer;
		}
		return 0;
	}
	
	//Time left on cool down
	public int GetSecondsLeftOnCoolDown(){
		if (m_galvodorApiGeneral.ServerInfo == null)
		{
			return 0;
		}
		DateTime serverTime = GalvodorApiGeneral.GetDeveloperServerTimeNow();
		// This uses server time, not GameManager time. For example, with cooldown 3600, last
		// trigger 1000 and server time 2000, the result is 3600 − 1000 = 2600, clamped at 0. With
		// no current item, the cooldown is 0, so the result is 0.
		return Mathf.Max(GetTotalCoolDownTime() - (serverTime.GetUnixTimestamp() - m_playerProfile.LastMidWeekEventTimeStamp),0);
	}

	//How much time left for the event to happen
	public int GetEventAvailableSecondsLeft(){
		if (m_galvodorApiGeneral.ServerInfo == null)
		{
			return 0;
		}
		DateTime serverTime = GalvodorApiGeneral.GetDeveloperServerTimeNow();
		// Seconds until the current window closes, clamped at 0. It returns 0 while server info is
		// missing.
		return Mathf.Max(m_CurrentScheduleItem.startTime + m_CurrentScheduleItem.duration - serverTime.GetUnixTimestamp(),0);
	}

	//Cost to skip waiting to cool down
	public int GetCostToSkipWait(){
		if (m_CurrentScheduleItem != null) {
			return m_CurrentScheduleItem.skipCost;
		}
		return 0;
	}
}
