/*
 * Serves as an inspector-configured catalogue of daily challenge definitions and FTUE progress
 * rules, exposed through a static instance that the challenge manager reads. Start registers the
 * first instance and then initialises DailyChallengeManager, which needs that instance to exist.
 * GenerateChallenges filters the catalogue into a day's set by challenge type, FTUE status and
 * live-show timing. FindDefinition looks up a single definition, and FindFtueProgress returns the
 * rules that fire on a given FTUE state transition. Static helpers parse challenge names and
 * compute the time left until the next midnight.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using FullInspector;
using BRIBERO;

public class DailyChallengeEntries : BaseBehavior
{
    /// <summary>
    /// One catalogue row. Each threshold starts at -1, meaning it is not set.
    /// </summary>
    [Serializable]
    public class DailyChallengeEntry
    {
        public DailyChallengeEntries.Challenge m_challenge;
        public DailyChallengeEntries.ChallengeType m_challengeType;
        public string m_description;
        public int m_reward;
        public RewardType m_rewardType;
        public int m_easyThreshold = -1;
        public int m_mediumThreshold = -1;
        public int m_hardThreshold = -1;

        /// <summary>
        /// True only when all three thresholds are positive, so a single unset threshold makes the
        /// definition difficulty-less.
        /// </summary>
        public bool HasDifficulty()
        {
            return (m_easyThreshold > 0) && (m_mediumThreshold > 0) && (m_hardThreshold > 0);
        }

        /// <summary>
        /// Only Ftue-type definitions count as lifetime challenges.
        /// </summary>
        public bool IsLifetimeChallenge()
        {
            switch (m_challengeType)
            {
                case DailyChallengeEntries.ChallengeType.Ftue:
                    return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Rule that adds m_progress to m_challenge when the FTUE moves from m_oldState to m_newState.
    /// </summary>
    [Serializable]
    public class FtueProgress
    {
        [SerializeField]
        FtueStoreState.FTUEState m_oldState;
        [SerializeField]
        FtueStoreState.FTUEState m_newState;
        [SerializeField]
        DailyChallengeEntries.Challenge m_challenge;
        [SerializeField]
        int m_progress = 1;

        public bool DoStatesMatch(FtueStoreState.FTUEState oldState, FtueStoreState.FTUEState newState)
        {
            return (m_oldState == oldState) && (m_newState == newState);
        }

        public Challenge GetChallenge()
        {
            return m_challenge;
        }

        public int GetProgress()
        {
            return m_progress;
        }

        public void Check()
        {
            if (m_oldState == FtueStoreState.FTUEState.Boot)
                return;
            if (m_newState == FtueStoreState.FTUEState.Boot)
                return;
            if (m_challenge == Challenge.None)
                return;

            int expectedNewValue = (int)m_oldState + 1;
            int actualNewValue = (int)m_newState;
            if (actualNewValue != expectedNewValue)
            {

            }
        }

    }

    public enum ChallengeType
    {
        None = 0,
	    Ftue,
	    Standard,
        SomethingDifferent,
        LiveShow,
    }

    public enum Challenge
    {
        None = 0,
        CompleteAllDailyChallenges,
        CompleteFirstDressRehearsal,
        CompleteNameInputTutorial,
        CompleteWardrobeTutorial,
        CompleteFirstTrainingLevel,
        CompleteGachaTutorial,
        CompleteSecondDressRehearsal,
        CompleteFtue,
        CollectFreeBagFromSonia,
        EarnStars,
        CompleteDressRehearsals,
        CompleteDressRehearsalsInDifferentDresses,
        CompleteLiveShow,
        PerformDanceSteps,
        ResolveDilemmas,
        TakeSelfieInWardrobe,
    }

    public enum RewardType
    {
        None = 0,
        Gems,
    }


    [SerializeField]
    public List<DailyChallengeEntry> m_dailyChallenges = new List<DailyChallengeEntry>();

    int m_minHoursRemainingToCreateShowChallenge = 6;
    int m_maxHoursRemainingToCreateShowChallenge = 48;

    [SerializeField]
    List<FtueProgress> m_ftueProgress = new List<FtueProgress>();

    static DailyChallengeEntries ms_instance;

    void Start()
    {
        // Only the first instance registers. ms_instance is assigned before Initialise because
        // Initialise returns early while GetInstance is null.
        if(ms_instance == null)
        {
            ms_instance = this;
            DailyChallengeManager.Initialise();
        }

        foreach(FtueProgress ftueProgress in m_ftueProgress)
        {
            ftueProgress.Check();
        }
    }

    void OnDestroy()
    {
    }

    public static DailyChallengeEntries GetInstance()
    {
        return ms_instance;
    }

    /// <summary>
    /// Time from now to the next midnight of the game clock, taken as the difference of the two
    /// Unix timestamps; at 22:30 the target is 00:00 the next day, 90 minutes away.
    /// </summary>
    public static int GetChallengeDurationSeconds()
    {
        DateTime now = GameManager.GetCurrentTime();
        DateTime tomorrow = now.AddDays(1);
        tomorrow = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 0, 0, 0);
        return (tomorrow.GetUnixTimestamp() - now.GetUnixTimestamp());
    }

    /// <summary>
    /// Parses case-insensitively, and Enum.Parse also accepts numeric text. Any exception, such as
    /// for an unknown name or null input, is swallowed, and the method returns false with result
    /// unchanged.
    /// </summary>
    public static bool ToChallenge(string challengeString, ref Challenge result)
    {
        try
        {
            Challenge challenge = (Challenge)Enum.Parse(typeof(Challenge), challengeString, true);
            result = challenge;
            return true;
        }
        catch { }
        return false;
    }

    /// <summary>
    /// Linear scan that returns the first definition for the challenge, or null.
    /// </summary>
    public DailyChallengeEntry FindDefinition(Challenge challenge)
    {
        if (m_dailyChallenges == null)
            return null;

        foreach (DailyChallengeEntry entry in m_dailyChallenges)
        {
            if (entry.m_challenge == challenge)
                return entry;
        }
        return null;
    }

    /// <summary>
    /// Appends one SomethingDifferent definition chosen at random. Range's upper bound is
    /// exclusive, so with 3 candidates the index is 0, 1 or 2.
    /// </summary>
    void HandleSomethingDifferent(ref List<DailyChallengeEntry> challenges)
    {
        List<DailyChallengeEntry> eligibleTemplates = new List<DailyChallengeEntry>();

        foreach (DailyChallengeEntry entry in m_dailyChallenges)
        {
            if (entry.m_challengeType == ChallengeType.SomethingDifferent)
            {
                eligibleTemplates.Add(entry);
            }
        }

        if (eligibleTemplates.Count == 0)
            return;

        challenges.Add(eligibleTemplates[UnityEngine.Random.Range(0, eligibleTemplates.Count)]);
    }

    /// <summary>
    /// Standard definitions are always included, None never, and Ftue ones only during the FTUE.
    /// Outside the FTUE at most one random SomethingDifferent definition is added, at the position
    /// of the first such entry in the list.
    /// </summary>
    public List<DailyChallengeEntry> GenerateChallenges(bool isInFtue)
    {
        List<DailyChallengeEntry> challenges = new List<DailyChallengeEntry>();

        if (m_dailyChallenges == null)
            return challenges;

        bool addedSomethingDifferent = false;

        foreach(DailyChallengeEntry entry in m_dailyChallenges)
        {
            switch (entry.m_challengeType)
            {
                case ChallengeType.None:
                    // never add
                    break;
                case ChallengeType.Ftue:
                    if (isInFtue)
                    {
                        challenges.Add(entry);
                    }
                    break;
                case ChallengeType.Standard:
                    challenges.Add(entry);
                    break;
                case ChallengeType.SomethingDifferent:
                    {
                        if (isInFtue == false)
                        {
                            if (addedSomethingDifferent == false)
                            {
                                HandleSomethingDifferent(ref challenges);

                                addedSomethingDifferent = true;
                            }
                        }
                    }
                    break;
                case ChallengeType.LiveShow:
                    {
                        // Live-show challenges appear only on full dance show days when the
                        // leaderboard ends in more than 6 and at most 48 hours. With 10 hours left
                        // it qualifies, with exactly 6 it does not, and with exactly 48 it does.
                        if (GameManager.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceShow)
                        {
                            DateTime endTime = GalvodorApiLeaderboard.Instance.GetLeaderboardEndTimeLocal();

                            DateTime timeNow = GalvodorApiGeneral.GetDeveloperServerTimeNow().ToLocalTime();

                            TimeSpan remainingTime = endTime - timeNow;

                            if (remainingTime.TotalHours > m_minHoursRemainingToCreateShowChallenge &&
                                remainingTime.TotalHours <= m_maxHoursRemainingToCreateShowChallenge)
                            {
                                challenges.Add(entry);
                            }
                        }
                    }
                    break;
            }
        }

        return challenges;
    }

    /// <summary>
    /// A transition can match several rules. Rules with no challenge or a non-positive amount are
    /// skipped.
    /// </summary>
    public List<FtueProgress> FindFtueProgress(FtueStoreState.FTUEState oldState, FtueStoreState.FTUEState newState)
    {
        List<FtueProgress> ftueProgresses = new List<FtueProgress>();

        foreach (FtueProgress ftueProgress in m_ftueProgress)
        {
            if (ftueProgress.DoStatesMatch(oldState, newState))
            {
                if (ftueProgress.GetChallenge() == Challenge.None)
                    continue;
                if (ftueProgress.GetProgress() <= 0)
                    continue;

                ftueProgresses.Add(ftueProgress);
            }
        }

        return ftueProgresses;
    }

}
