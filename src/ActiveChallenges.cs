using UnityEngine;
using System.Collections.Generic;
using SeldeVik;

/// <summary>
/// Class <c>ActiveChallengesLoadHelper</c> is a storage class for loading
/// challenges from PlayerPrefs.
/// </summary>
internal class ActiveChallengesLoadHelper
{
    /// <summary>
    /// Only entries that parse are kept; a malformed or empty saved string gives an empty list.
    /// </summary>
    public List<ActiveChallengeParameters> m_activeParameters = new List<ActiveChallengeParameters>();

	private int m_endUtc;
	private int m_ftue;
	private int m_notify;
	private int m_count;
	private string m_strings = string.Empty;
	private string m_previousDress = string.Empty;

    /// <summary>
    /// Constructor.
    /// </summary>
	public ActiveChallengesLoadHelper()
    {
        // Every int read defaults to -1 so the HasValid methods can tell a missing key from a
        // stored 0.
        m_endUtc = PlayerPrefs.GetInt(ActiveChallenges.ms_activeChallengesEndUtcTag, -1);
		m_ftue = PlayerPrefs.GetInt(ActiveChallenges.ms_activeChallengesFtueTag, -1);
		m_notify = PlayerPrefs.GetInt(ActiveChallenges.ms_activeChallengesNotifyTag, -1);
        m_count = PlayerPrefs.GetInt(ActiveChallenges.ms_activeChallengesCountTag, -1);
	    m_strings = PlayerPrefs.GetString(ActiveChallenges.ms_activeChallengesTag, string.Empty);
	    m_previousDress = PlayerPrefs.GetString(ActiveChallenges.ms_activeChallengesPreviousDressTag, string.Empty);

		// An empty saved string splits into one empty element, which is expected to fail
		// ParseActiveString rather than add a challenge.
		string[] challenges = m_strings.Split(new char[] { ',' });

        foreach (string challenge in challenges)
        {
            ActiveChallengeParameters activeParameters = new ActiveChallengeParameters();
            if (activeParameters.ParseActiveString(challenge))
            {
                m_activeParameters.Add(activeParameters);
            }
        }
    }

	public bool IsFtue()
	{
		// Any stored value other than 1, including the -1 default, reads as false.
		return (m_ftue == 1) ? true : false;
	}

	public bool ShouldNotify()
	{
		return (m_notify == 1) ? true : false;
	}

    /// <summary>
    /// Gets the count.
    /// </summary>
    /// <returns>
    /// The count.
    /// </returns>
    public int GetCount()
    {
        return m_count;
    }

	/// <summary>
	/// Gets the end utc.
	/// </summary>
	/// <returns>
	/// The end utc.
	/// </returns>
	public int GetEndUtc()
	{
		// A missing end time is reported as 0, the value the rest of the code treats as unknown.
		return (m_endUtc < 0) ? 0 : m_endUtc;
	}

	/// <summary>
	/// Gets the previous dress.
	/// </summary>
	/// <returns>
	/// The previous dress.
	/// </returns>
	public string GetPreviousDress()
	{
		return m_previousDress;
	}

	/// <summary>
	/// Determines if the end utc was set in playerprefs.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance has valid end utc; otherwise, <c>false</c>.
	/// </returns>
	public bool HasValidEndUtc()
    {
        return (m_endUtc >= 0);
    }

	/// <summary>
	/// Determines if the ftue state was set in playerprefs.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance has valid ftue state; otherwise, <c>false</c>.
	/// </returns>
	public bool HasValidFtueState()
	{
		return (m_ftue >= 0);
	}

	/// <summary>
	/// Determines if the notify state was set in playerprefs.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance has valid notify state; otherwise, <c>false</c>.
	/// </returns>
	public bool HasValidNotifyState()
	{
		return (m_notify >= 0);
	}

    /// <summary>
    /// Determines if the count variable was set in playerprefs.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance has valid cound; otherwise, <c>false</c>.
    /// </returns>
    public bool HasValidCount()
    {
        return (m_count >= 0);
    }
}

/// <summary>
/// Class <c>ActiveChallenges</c> represents the active challenges.
/// </summary>
public class ActiveChallenges
{
	public const string ms_activeChallengesEndUtcTag = "activeChallengesEndUtc";
	public const string ms_activeChallengesFtueTag = "activeChallengesFtue";
	public const string ms_activeChallengesNotifyTag = "activeChallengesNotify";
    public const string ms_activeChallengesCountTag = "activeChallengesCount";
	public const string ms_activeChallengesTag = "activeChallenges";
    public const string ms_activeChallengesPreviousDressesLegacyTag = "activeChallengesDresses";
	public const string ms_activeChallengesPreviousDressTag = "activeChallengesDress";

	List<ActiveChallenge> m_activeChallenges = new List<ActiveChallenge>();
	Dictionary<DailyChallengeEntries.Challenge, ActiveChallenge> m_activeChallengeLookups = new Dictionary<DailyChallengeEntries.Challenge, ActiveChallenge>();
	/// <summary>
	/// Zero means the end time is unknown and must come from the server; while it is zero,
	/// HasTimedOut is false.
	/// </summary>
	private int m_activeChallengesEndUtc; // Epoch time in seconds
	private bool m_activeChallengesFtue;
	private bool m_activeChallengesNotify;
	string m_activeChallengesPreviousDress = string.Empty;

    int m_id;

    /// <summary>
    /// Static so that every ActiveChallenges instance shares one in-flight server request and one
    /// cooldown.
    /// </summary>
    static bool ms_updateEndUtcFromServerBusy;
    /// <summary>
    /// Cooldown in seconds between server requests; for example, a reply at 1000 blocks the next
    /// request until 1060.
    /// </summary>
    const int ms_delayBetweenUpdateEndUtcFromServerCalls = 60;
    static int ms_delayBeforeNextUpdateEndUtcFromServerCall;

    /// <summary>
    /// Constructor.
    /// </summary>
	public ActiveChallenges()
    {
        m_id = 0;
    }

    /// <summary>
    /// Adds the challenge.
    /// </summary>
    /// <param name="activeChallenge">
    /// The active challenge.
    /// </param>
	private void AddChallenge(ActiveChallenge activeChallenge)
	{
		m_activeChallenges.Add(activeChallenge);
		// The lookup keeps one entry per challenge, so a duplicate replaces the earlier one there
		// while both stay in the list.
		m_activeChallengeLookups[activeChallenge.GetChallenge()] = activeChallenge;
	}

    /// <summary>
    /// Sets the difficulty randomly.
    /// </summary>
    /// <param name="withDifficulty">
    /// With difficulty.
    /// </param>
    /// <param name="difficulty">
    /// The difficulty.
    /// </param>
	private void SetRandomDifficulty(ref List<ActiveChallenge> withDifficulty, ActiveChallengeParameters.Difficulty difficulty)
	{
		// Precondition: the list is not empty. The picked challenge is removed so the next call
		// cannot pick it again.
		int index = Random.Range(0, withDifficulty.Count);

		ActiveChallenge found = withDifficulty[index];
		withDifficulty.Remove(found);
		found.SetDifficulty(difficulty);
	}

	/// <summary>
	/// Gets the id of the ol' challenges.
	/// </summary>
	/// <returns>
	/// The identifier.
	/// </returns>
	public int GetId()
    {
        return m_id;
    }

	/// <summary>
	/// Gets the utc.
	/// </summary>
	/// <returns>
	/// The utc.
	/// </returns>
	public static int GetUtc()
	{
		return GameManager.GetCurrentTime().GetUnixTimestamp();
	}

	/// <summary>
	/// Saves the challenges.
	/// </summary>
	bool SaveChallenges()
	{
		// Challenges are saved in list order, joined by commas; load rebuilds them in the same
		// order.
		int activeCount = 0;
        List<string> activeStrings = new List<string>();
		foreach (ActiveChallenge challenge in m_activeChallenges)
		{
			activeStrings.Add(challenge.GetActiveString());
			activeCount++;
		}

		bool save = false;
        // Each Save call writes only when the stored value differs, so save stays false when
        // nothing changed and PlayerPrefs.Save is skipped.
        if (SaveEndUtc())
        {
            save = true;
        }
		if (SaveFtue())
		{
			save = true;
		}
		if (SaveNotify())
		{
			save = true;
		}
		if (SaveActiveChallenges(activeStrings))
		{
			save = true;
		}
		if (SavePreviousDress())
		{
			save = true;
		}

        // Only the activeStrings are loaded, so this is mostly for debugging
		if (SaveInt(ms_activeChallengesCountTag, activeCount))
        {
            save = true;
        }

        // The old multi-dress key is removed so it is not left behind next to the single-dress
        // key.
        if (PlayerPrefs.HasKey(ms_activeChallengesPreviousDressesLegacyTag))
        {
            PlayerPrefs.DeleteKey(ms_activeChallengesPreviousDressesLegacyTag);
            save = true;
        }

		if (save)
		{
			CommitSave();
		}

		return save;
	}

	/// <summary>
	/// Commits the save.
	/// </summary>
	void CommitSave()
	{
		PlayerPrefs.Save();

		Dump();
	}

	/// <summary>
	/// Saves the int value if different.
	/// </summary>
	/// <returns><c>true</c>, if int was saved, <c>false</c> otherwise.</returns>
	static bool SaveInt(string tag, int value)
	{
		// Compares against the -1 default, so saving -1 to a missing key writes nothing.
		if (PlayerPrefs.GetInt(tag, -1) == value)
        {
			return false;
        }

		PlayerPrefs.SetInt(tag, value);

		return true;
	}

	/// <summary>
	/// Saves the bool value if different.
	/// </summary>
	/// <returns><c>true</c>, if bool was saved, <c>false</c> otherwise.</returns>
	static bool SaveBool(string tag, bool value)
	{
		// Stored as 0 or 1 to match the == 1 test in the load helper.
		int valueAsInt = (value == false) ? 0 : 1;

		if (PlayerPrefs.GetInt(tag, -1) == valueAsInt)
		{
			return false;
		}

		PlayerPrefs.SetInt(tag, valueAsInt);

		return true;
	}

	/// <summary>
	/// Saves the string value if different.
	/// </summary>
	/// <returns><c>true</c>, if string was saved, <c>false</c> otherwise.</returns>
	static bool SaveString(string tag, string value)
	{
		if (PlayerPrefs.GetString(tag, string.Empty) == value)
        {
			return false;
        }

		PlayerPrefs.SetString(tag, value);

		return true;
	}

    /// <summary>
    /// Save the end utc.
    /// </summary>
    /// <returns><c>true</c>, if end utc was saved, <c>false</c> otherwise.</returns>
    bool SaveEndUtc()
    {
        return SaveInt(ms_activeChallengesEndUtcTag, m_activeChallengesEndUtc);
    }

	/// <summary>
	/// Save the ftue state.
	/// </summary>
	/// <returns><c>true</c>, if ftue state was saved, <c>false</c> otherwise.</returns>
	bool SaveFtue()
	{
		return SaveBool(ms_activeChallengesFtueTag, m_activeChallengesFtue);
	}

	/// <summary>
	/// Save the notify state.
	/// </summary>
	/// <returns><c>true</c>, if notify state was saved, <c>false</c> otherwise.</returns>
	bool SaveNotify()
	{
		return SaveBool(ms_activeChallengesNotifyTag, m_activeChallengesNotify);
	}

    /// <summary>
    /// Saves the active challenges string.
    /// </summary>
    /// <param name="activeString">
    /// The string to be saved.
    /// </param>
	static bool SaveActiveChallenges(List<string> activeStrings)
	{
		return SaveString(ms_activeChallengesTag, string.Join(",", activeStrings.ToArray()));
	}

	/// <summary>
	/// Save the previous dress string.
	/// </summary>
	/// <returns><c>true</c>, if previous dress was saved, <c>false</c> otherwise.</returns>
	bool SavePreviousDress()
	{
		return SaveString(ms_activeChallengesPreviousDressTag, m_activeChallengesPreviousDress);
	}

    public bool HasChallenges()
    {
        return m_activeChallenges.Count > 0;
    }

    void ClearChallenges()
    {
        m_activeChallenges = new List<ActiveChallenge>();
        m_activeChallengeLookups = new Dictionary<DailyChallengeEntries.Challenge, ActiveChallenge>();
        m_activeChallengesEndUtc = 0; // Epoch time in seconds
        m_activeChallengesFtue = false;
        m_activeChallengesNotify = false;
        // The id changes every time the set is cleared, so holders of an old id can see the set
        // was replaced.
        m_id++;
    }

	/// <summary>
	/// Generates the current active challenges.
	/// </summary>
	private void GenerateChallenges()
    {
        // Analytics for the old set must be sent before ClearChallenges discards it.
        if (HasChallenges())
        {
            Dictionary<string, object> parms;
            parms = new Dictionary<string, object>();
            parms.Add("chal_num", GetActiveCount().ToString());
            parms.Add("chal_comp", GetCompletedCount().ToString());
            parms.Add("chal_coll", GetTakenCount().ToString());
            parms.Add("gem_balance", DailyChallengeManager.m_playerProfile.HardCurrency);
            parms.Add("gems_in", GetGemsRewarded());
            AnalyticsManager.Instance.SendAnalytics("challengeWrapup", parms);

            foreach (ActiveChallenge activeChallenge in m_activeChallenges)
            {
                if (!activeChallenge.HasCompleted())
                {
                    parms = new Dictionary<string, object>();
                    parms.Add("chal_id", activeChallenge.GetChallenge().ToString());
                    parms.Add("chal_dif", activeChallenge.GetDifficulty().ToString());
                    parms.Add("chal_req", activeChallenge.GetThreshold());
                    parms.Add("chal_ach", activeChallenge.GetProgress());
                    AnalyticsManager.Instance.SendAnalytics("failedDailyChallenge", parms);
                }
            }
        }

        ClearChallenges();

        DailyChallengeEntries definitions = DailyChallengeEntries.GetInstance();
        if (definitions == null)
        {
            SaveChallenges();

            return;
        }

        // Outside the FTUE the new set is built only after the server gives an end time; the
        // empty, cleared set is saved first.
        if (FtueStoreState.IsInFTUE())
        {
            ActuallyGenerateChallenges(definitions);
        }
        else
        {
            SaveChallenges();

            UpdateEndUtcFromServer(
                // success
                delegate()
                {
                    // Runs only when the request succeeds; on failure the set stays empty until a
                    // later CheckChallenges retries.
                    UpdateEndUtcFromServer_ActuallyGenerateChallenges(definitions);
                },
                // failure
                null
            );
        }
    }

    void ActuallyGenerateChallenges(DailyChallengeEntries definitions)
    {
        bool ftueChallenges = FtueStoreState.IsInFTUE();
        m_activeChallengesFtue = ftueChallenges;
        // A new set always raises the notify flag.
        m_activeChallengesNotify = true;

        List<DailyChallengeEntries.DailyChallengeEntry> chosen =
            definitions.GenerateChallenges(ftueChallenges);

        List<ActiveChallenge> withDifficulty = new List<ActiveChallenge>();
        foreach (DailyChallengeEntries.DailyChallengeEntry entry in chosen)
        {
            ActiveChallenge activeChallenge = new ActiveChallenge(entry.m_challenge);
            activeChallenge.SetLifetimeChallenge(entry.IsLifetimeChallenge());

            // Every set with a difficulty starts Easy, so those not chosen as Medium or Hard below
            // stay Easy.
            if (entry.HasDifficulty())
            {
                activeChallenge.SetDifficulty(ActiveChallenge.Difficulty.Easy);
                withDifficulty.Add(activeChallenge);
            }

            AddChallenge(activeChallenge);
        }

        // Needs at least three so that at least one stays Easy after one Medium and one Hard are
        // picked.
        if (withDifficulty.Count >= 3)
        {
            SetRandomDifficulty(ref withDifficulty, ActiveChallenge.Difficulty.Medium);
            SetRandomDifficulty(ref withDifficulty, ActiveChallenge.Difficulty.Hard);
        }

        // Must run after all challenges are added, because the threshold depends on the final
        // count.
        SetAllDailyChallengesThreshold();

        SaveChallenges();
    }

    void UpdateEndUtcFromServer_ActuallyGenerateChallenges(DailyChallengeEntries definitions)
    {
        int utc = GetUtc();
        // Generates only if the server's end time is still ahead; a zero or past end time leaves
        // the set empty.
        if (utc < m_activeChallengesEndUtc)
        {
            ActuallyGenerateChallenges(definitions);
        }
    }

    void UpdateEndUtcFromServer_CheckTimedOut()
    {
        if (HasTimedOut())
        {
            GenerateChallenges();
        }
        else
        {
            // Still running: store any end time the server changed.
            if (SaveEndUtc())
            {
                CommitSave();
            }
        }
    }

    /// <summary>
    /// Loads the challenges.
    /// </summary>
	public void LoadChallenges()
    {
        ClearChallenges();

        ActiveChallengesLoadHelper load = new ActiveChallengesLoadHelper();

		foreach (ActiveChallengeParameters activeParameters in load.m_activeParameters)
		{
			ActiveChallenge challenge = new ActiveChallenge(activeParameters);

			AddChallenge(challenge);
		}

		// When nothing parsed, saved timing and flags are ignored and a new set is generated.
		if (m_activeChallenges.Count > 0)
		{
            m_activeChallengesEndUtc = load.GetEndUtc();
			m_activeChallengesFtue = load.IsFtue();
			m_activeChallengesNotify = load.ShouldNotify();
			m_activeChallengesPreviousDress = load.GetPreviousDress();

            // Runs before the timeout checks because it can end FTUE mode and reset the end time
            // to 0.
            CheckFtueEnd();
            if (!m_activeChallengesFtue)
            {
                // No known end time: ask the server, then check for a timeout.
                if (m_activeChallengesEndUtc == 0)
				{
                    UpdateEndUtcFromServer(
                        // success
                        delegate()
                        {
                            UpdateEndUtcFromServer_CheckTimedOut();
                        }
                    );
				}
                else if (HasTimedOut())
                {
                    GenerateChallenges();
                }
			}
		}
		else
        {
			GenerateChallenges();
        }

		Dump();
    }

	bool CanUpdateEndUtcFromServer()
	{
        // Same gates as UpdateEndUtcFromServer without the FTUE and profile checks, so callers can
        // skip work that request would not do.
        if (ms_updateEndUtcFromServerBusy)
        {
            return false;
        }

        int utc = GetUtc();
        if (utc < ms_delayBeforeNextUpdateEndUtcFromServerCall)
        {
            return false;
        }

        return true;
	}

	void UpdateEndUtcFromServer(System.Action onSuccess, System.Action onFailure = null)
	{
		// Returns without calling onSuccess or onFailure when any gate fails, so callbacks may
		// never run.
		if (m_activeChallengesFtue)
		{
			return;
		}

		if (ms_updateEndUtcFromServerBusy)
		{
			return;
		}
		int utc = GetUtc();
		if (utc < ms_delayBeforeNextUpdateEndUtcFromServerCall)
		{
			return;
		}

		PlayerProfile playerProfile = FtueStoreState.GetPlayerProfile();
        if (playerProfile == null)
        {
            return;
        }

        // Set before the request and cleared only in RegistrationFinished, so only one request
        // runs at a time.
        ms_updateEndUtcFromServerBusy = true;

        playerProfile.RegisterDailyRewards(
                DailyChallengeEntries.GetChallengeDurationSeconds(),
				// success
                delegate()
                {
					RegistrationFinished(onSuccess, playerProfile);
                },
                // failure
                delegate()
                {
					// On failure a null profile is passed, so the stored end time stays as it was.
					RegistrationFinished(onFailure, null);
                }
            );
	}

	void RegistrationFinished(System.Action action, PlayerProfile playerProfile)
	{
		if (playerProfile != null)
		{
			// Epoch time in seconds can only be that high at the earliest post-2017 or so
			// So I can just put an arbitary threshold, to check for server errors while reading the init date
			if (playerProfile.DailyChallengesEndTime > 1500000000)
			{
				// Values at or below the threshold count as invalid and reset the end time to 0,
				// so a later check asks the server again.
				m_activeChallengesEndUtc = playerProfile.DailyChallengesEndTime;
			}
            else
            {
                // Thing is null or < 1500000000 it will be natural time, unless player is playing on a super old device
				m_activeChallengesEndUtc = 0;
            }
		}

        int utc = GetUtc();
        // The cooldown starts on success and on failure alike, so failed requests are also retried
        // at most once per 60 seconds.
        ms_delayBeforeNextUpdateEndUtcFromServerCall = utc + ms_delayBetweenUpdateEndUtcFromServerCalls;
		// Cleared before the callback, so the callback can start a new request once the cooldown
		// has passed.
		ms_updateEndUtcFromServerBusy = false;

		if (action != null)
		{
			action();
		}
	}

    public bool HasTimedOut()
    {
		if (m_activeChallengesFtue)
		{
			return false;
		}

        if (m_activeChallengesEndUtc == 0)
        {
            return false;
        }

        int untc = GetUtc();

        // Inclusive: the set has timed out at the exact end second.
        return (untc >= m_activeChallengesEndUtc);
    }

	public int GetEndUtc()
	{
		return m_activeChallengesEndUtc;
	}

	public bool ShouldDisplayRemainingTime()
	{
		if (m_activeChallengesFtue)
		{
			return false;
		}
		if (m_activeChallengesEndUtc == 0)
		{
			return false;
		}

		return true;
	}

	public int GetRemainingTime()
	{
		if (m_activeChallengesFtue)
		{
			return 0;
		}

		int utc = GetUtc();
		// Also returns 0 when the end time is 0, because the current time is always past it.
		if (utc >= m_activeChallengesEndUtc)
		{
			return 0;
		}

        return m_activeChallengesEndUtc - utc;
	}

	/// <summary>
	/// Checks the challenges.
	/// </summary>
	public void CheckChallenges()
	{
		bool generateChallenges = false;

		bool isInFtue = FtueStoreState.IsInFTUE();

		if (m_activeChallengesFtue)
		{
			if (!HasChallenges())
			{
				generateChallenges = true;
			}
		}
		else
		{
			// Without an end time, this only asks the server; the timeout and empty-set checks
			// wait for its reply.
			if (m_activeChallengesEndUtc == 0)
			{
				if (CanUpdateEndUtcFromServer())
				{
					UpdateEndUtcFromServer(
                        // success
                        delegate()
                        {
                            UpdateEndUtcFromServer_CheckTimedOut();
                        }
                    );
				}

				return;
			}

			// Waits for the cooldown so an empty set does not trigger a server request on every
			// check.
			if (!HasChallenges() && CanUpdateEndUtcFromServer())
			{
				generateChallenges = true;
            }

            if (HasTimedOut())
			{
				generateChallenges = true;
			}
		}

		if (generateChallenges)
		{
			GenerateChallenges();
		}
	}

	/// <summary>
	/// Progress all matching challenges.
	/// </summary>
	/// <param name="challenge">Challenge.</param>
	/// <param name="progress">Progress.</param>
    public void Progress(DailyChallengeEntries.Challenge challenge, int progress)
    {
        // Once timed out, progress is dropped so the old set cannot be completed late.
        if (HasTimedOut())
        {
            return;
        }

        if (progress <= 0)
        {
            return;
        }

        // This challenge advances only through AllDailyChallengesProgress, one step per other
        // completed challenge.
        if (challenge == DailyChallengeEntries.Challenge.CompleteAllDailyChallenges)
        {
            return;
        }

        ActiveChallenge activeChallenge = FindActiveChallenge(challenge);
        if (activeChallenge == null)
        {
            return;
        }

        bool updateEndUtcFromServer = false;
        // Records whether it was complete before the add, so completion events fire only on the
        // crossing and not again when progress goes past it.
        bool allCompleted = activeChallenge.HasCompleted();
        activeChallenge.AddProgress(progress);
        if (!allCompleted && activeChallenge.HasCompleted())
        {
            ChallengeCompleted(activeChallenge);

            if (challenge == DailyChallengeEntries.Challenge.CompleteFtue)
            {
                MakeSureAllFtueChallengesCompleted();

                // Completing the FTUE chain switches to timed mode; the 0 end time forces a server
                // request below.
                m_activeChallengesFtue = false;
                m_activeChallengesEndUtc = 0;
                updateEndUtcFromServer = true;
            }

            AllDailyChallengesProgress();
        }
        // Saves after every valid progress, even when nothing completed.
        SaveChallenges();

        if (updateEndUtcFromServer)
        {
            UpdateEndUtcFromServer(
                delegate()
                {
                    UpdateEndUtcFromServer_CheckTimedOut();
                }
            );
        }
    }

	public void CheckFtueEnd()
	{
		if (FtueStoreState.IsInFTUE())
		{
			// nothing to do
			return;
		}

		// Stored FTUE mode outlasts the FTUE itself; this handles the first run after it ended.
		if (IsFtue())
		{
            if (HasChallengeCompleted(DailyChallengeEntries.Challenge.CompleteFtue))
            {
                // Already handled
            }
            else
            {
                // Calling Progress can already finish the FTUE switch, so the code below would
                // then run twice.
                Progress(DailyChallengeEntries.Challenge.CompleteFtue, 1);

                if (!IsFtue())
                {
                    // the progress run above completed a chain, on the chain completion this already happened,
                    // so no need to run these lines again
                    return;
                }
            }

			MakeSureAllFtueChallengesCompleted();

			m_activeChallengesFtue = false;
			m_activeChallengesEndUtc = 0;
			SaveChallenges();

			UpdateEndUtcFromServer(
                delegate()
                {
		            UpdateEndUtcFromServer_CheckTimedOut();
		        }   
            );
		}
		else
		{
			// Still completes any FTUE challenges left unfinished in a set that is not in FTUE
			// mode.
			if (MakeSureAllFtueChallengesCompleted())
			{
				SaveChallenges();
			}
		}
	}

	/// <summary>
	/// Some entries do not complete with regular progress. This function will
	/// do that for them. For example, some FTUE challenges complete after an
	/// FTUE event, which thus does not go through the regular completion code.
	/// </summary>
	public bool MakeSureAllFtueChallengesCompleted()
	{
		bool saveChallenges = false;

		// make sure all ones that were supposed to start out FTUE did
		// actually start out so
		foreach (ActiveChallenge activeChallenge in m_activeChallenges)
		{
			DailyChallengeEntries.DailyChallengeEntry entry =
				DailyChallengeManager.FindDefinition(activeChallenge.GetChallenge());
			if (entry == null)
			{
				continue;
			}

			if (entry.m_challengeType == DailyChallengeEntries.ChallengeType.Ftue)
			{
                if (!activeChallenge.HasCompleted())
                {
                    // Adds exactly the remaining gap, so progress ends equal to the threshold; for
                    // example, threshold 5 and progress 2 adds 3.
                    activeChallenge.AddProgress(activeChallenge.GetThreshold() - activeChallenge.GetProgress());

                    if (activeChallenge.HasCompleted())
                    {
                        Debug.LogFormat(
                            "ActiveChallenges.MakeSureAllFtueChallengesCompleted, ftue challenge '{0}' forced to completed",
                            activeChallenge.GetChallenge().ToString()
                        );

                        ChallengeCompleted(activeChallenge);
                        // Every forced completion also counts toward the complete-all challenge.
                        AllDailyChallengesProgress();

                        saveChallenges = true;
                    }
                }
			}
		}

		return saveChallenges;
	}

    /// <summary>
    /// The all daily challenges threshold has to be set after the other
    /// challenges are set.
    /// </summary>
    void SetAllDailyChallengesThreshold()
    {
        DailyChallengeEntries.Challenge challenge =
            DailyChallengeEntries.Challenge.CompleteAllDailyChallenges;

        ActiveChallenge activeChallenge = FindActiveChallenge(challenge);
        if (activeChallenge == null)
        {
            return;
        }

        // The complete-all challenge itself is left out of the count; for example, 5 active
        // challenges give a threshold of 4.
        int threshold = GetActiveCount() - 1;
        activeChallenge.SetThreshold(threshold);
    }

    bool AllDailyChallengesProgress()
    {
        DailyChallengeEntries.Challenge challenge =
            DailyChallengeEntries.Challenge.CompleteAllDailyChallenges;

        ActiveChallenge activeChallenge = FindActiveChallenge(challenge);

        if (activeChallenge == null)
        {
            return false;
        }

        if (activeChallenge.HasCompleted())
        {
            return false;
        }

        activeChallenge.AddProgress(1);

        if (!activeChallenge.HasCompleted())
        {
            return false;
        }

        ChallengeCompleted(activeChallenge);

        return true;
    }

    void ChallengeCompleted(ActiveChallenge activeChallenge)
    {
        // Every completion raises the notify flag again, even after CancelShouldNotify.
        m_activeChallengesNotify = true;

        DailyChallengeNotificationPanel.AddToQueue(activeChallenge);

        Dictionary<string, object> parms;
        parms = new Dictionary<string, object>();
        parms.Add("chal_id", activeChallenge.GetChallenge().ToString());
        parms.Add("chal_dif", activeChallenge.GetDifficulty().ToString());
        parms.Add("chal_req", activeChallenge.GetThreshold());
        parms.Add("chal_ach", activeChallenge.GetProgress());
        AnalyticsManager.Instance.SendAnalytics("completedDailyChallenge", parms);
    }

    public int GetActiveCount()
    {
        return m_activeChallenges.Count;
    }

    public int GetCompletedCount()
    {
        int completedCount = 0;

        foreach (ActiveChallenge activeChallenge in m_activeChallenges)
        {
            if (activeChallenge.HasCompleted())
            {
                completedCount++;
            }
        }

        return completedCount;
    }

    public int GetCompletedButNotTakenCount()
    {
        int completedCount = 0;

        foreach (ActiveChallenge activeChallenge in m_activeChallenges)
        {
            if (activeChallenge.HasCompleted() &&
                !activeChallenge.GetRewardTaken())
            {
                completedCount++;
            }
        }

        return completedCount;
    }

    public int GetTakenCount()
    {
        int count = 0;

        foreach (ActiveChallenge activeChallenge in m_activeChallenges)
        {
            if (activeChallenge.GetRewardTaken())
            {
                count++;
            }
        }

        return count;
    }

    public int GetGemsRewarded()
    {
        int gems = 0;

        foreach (ActiveChallenge activeChallenge in m_activeChallenges)
        {
            if (activeChallenge.GetRewardTaken())
            {
                gems += activeChallenge.GetGems();
            }
        }

        return gems;
    }

	public bool AreAllCompleted()
	{
		// True for an empty set, because 0 equals 0.
		return (GetActiveCount() == GetCompletedCount());
	}

    public bool AreAllTaken()
    {
        return (GetActiveCount() == GetTakenCount());
    }

    public void CancelShouldNotify()
    {
        m_activeChallengesNotify = false;

        if (SaveNotify())
		{
			CommitSave();
		}
    }

    public bool ShouldNotify()
    {
        return m_activeChallengesNotify;
    }

	public bool IsFtue()
	{
		return m_activeChallengesFtue;
	}

    public void RewardTaken(DailyChallengeEntries.Challenge challenge)
    {
        ActiveChallenge activeChallenge = FindActiveChallenge(challenge);
        if (activeChallenge == null)
        {
            return;
        }
        // A second claim is ignored, so the save and analytics happen once per challenge.
        if (activeChallenge.GetRewardTaken())
        {
            return;
        }

        activeChallenge.SetRewardTaken();
        // Saved before the events are sent, so the claim is kept even if sending fails.
        SaveChallenges();

        Dictionary<string, object> parms;
        parms = new Dictionary<string, object>();
        parms.Add("chal_id", activeChallenge.GetChallenge().ToString());
        parms.Add("chal_dif", activeChallenge.GetDifficulty().ToString());
        parms.Add("chal_req", activeChallenge.GetThreshold());
        parms.Add("chal_ach", activeChallenge.GetProgress());
        parms.Add("gem_balance", DailyChallengeManager.m_playerProfile.HardCurrency);
        parms.Add("gems_in", activeChallenge.GetGems());
        AnalyticsManager.Instance.SendAnalytics("claimedChallengeReward", parms);

        parms = new Dictionary<string, object>();
        parms.Add("kind", "completeChallenge");
        parms.Add("challengeName", activeChallenge.GetChallenge().ToString());
        parms.Add("chal_dif", activeChallenge.GetDifficulty().ToString());
        parms.Add("chal_req", activeChallenge.GetThreshold());
        parms.Add("chal_ach", activeChallenge.GetProgress());
        parms.Add("gem_balance", DailyChallengeManager.m_playerProfile.HardCurrency);
        parms.Add("gems_in", activeChallenge.GetGems());
        BratazoHelper.SendBratazoEvent(parms);
    }

	/// <summary>
	/// Dump this instance.
	/// </summary>
	public void Dump()
	{
	}

	public List<ActiveChallenge> GetActiveChallengeList()
	{
		return m_activeChallenges;
	}

	public ActiveChallenge FindActiveChallenge(DailyChallengeEntries.Challenge challenge)
	{
		ActiveChallenge found = null;
        if (!m_activeChallengeLookups.TryGetValue(challenge, out found))
        {
            return null;
        }

        return found;
	}

	public bool HasChallengeCompleted(DailyChallengeEntries.Challenge challenge)
	{
		ActiveChallenge found = FindActiveChallenge(challenge);
		if (found == null)
		{
			return false;
		}

		return found.HasCompleted();
	}

	static bool IsValidDanceType(string danceTypeString)
	{
		foreach (DanceScript.DanceType danceType in System.Enum.GetValues(typeof(DanceScript.DanceType)))
		{
			if (danceType.ToString() == danceTypeString)
			{
				return true;
			}
		}

		return false;
	}

	public bool SetPreviousDress(string dress)
	{
		// Case-insensitive check; a change only in case is not saved.
		if (m_activeChallengesPreviousDress.ToUpper() == dress.ToUpper())
        {
			return false;
        }

		m_activeChallengesPreviousDress = dress;

		if (SavePreviousDress())
		{
			CommitSave();
		}

		return true;
	}
}
