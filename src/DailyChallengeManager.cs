/*
 * Acts as the static entry point to the player's daily challenges, wrapping one lazily created
 * ActiveChallenges instance. Initialise builds and loads it only once the challenge catalogue and
 * the FTUE store exist. Until then the getters return null and the queries fall back to defaults.
 * Game code reports progress, FTUE transitions and claimed rewards through this class. Panel open
 * and close calls send analytics, and the notification helpers derive their delays from the
 * remaining time.
 */
using UnityEngine;
using System.Collections.Generic;

public class DailyChallengeManager 
{
    /// <summary>
    /// Null until Initialise succeeds. Reset sets it back to null so the next Initialise reloads.
    /// </summary>
    public static ActiveChallenges ms_activeChallenges = null;

    public static PlayerProfile m_playerProfile { get; set; }

    public static void Reset()
    {
        ms_activeChallenges = null;
    }

    public static void Initialise() // just one time!
    {
        // Can be called repeatedly. It returns at once if already built, and returns without
        // building while either dependency is missing, so a later call retries.
        if(ms_activeChallenges != null) // already initialised
            return;

        if (DailyChallengeEntries.GetInstance() == null) // we're not there yet!
            return;

        if (FtueStoreState.Instance == null) // we're not there yet!
            return;

        ms_activeChallenges = new ActiveChallenges();
        ms_activeChallenges.LoadChallenges();
    }

    /// <summary>
    /// May return null before the dependencies exist.
    /// </summary>
    public static ActiveChallenges GetActiveChallenges()
    {
        Initialise();
        return ms_activeChallenges;
    }

    /// <summary>
    /// Unlike Progress, this does not initialise, so nothing happens before initialisation.
    /// </summary>
    public static void CheckChallenges()
    {
        if(ms_activeChallenges != null)
        {
            ms_activeChallenges.CheckChallenges();
        }
    }

    public static void Progress(DailyChallengeEntries.Challenge challenge, int progress)
    {
        ActiveChallenges activeChallenges = GetActiveChallenges();
        if (activeChallenges != null)
        {
            activeChallenges.Progress(challenge, progress);
        }
    }

    public static DailyChallengeEntries.DailyChallengeEntry FindDefinition(DailyChallengeEntries.Challenge challenge)
    {
        DailyChallengeEntries instance = DailyChallengeEntries.GetInstance();
        if (instance == null)
            return null;

        return instance.FindDefinition(challenge);
    }

    #region Ftue

    static Dictionary<FtueStoreState.FTUEState, FtueStoreState.FTUEState> ms_expectedStates = new Dictionary<FtueStoreState.FTUEState, FtueStoreState.FTUEState>
    {
        {FtueStoreState.FTUEState.Boot, FtueStoreState.FTUEState.Match3Intro},
        {FtueStoreState.FTUEState.DesignerIntro, FtueStoreState.FTUEState.WardrobeIntro},
        {FtueStoreState.FTUEState.TrainingIntro, FtueStoreState.FTUEState.TrainingIntroProDancer},
        {FtueStoreState.FTUEState.TrainingIntroProDancer, FtueStoreState.FTUEState.TrainingMatch3},
        {FtueStoreState.FTUEState.TrainingResult, FtueStoreState.FTUEState.DressRehearsalIntro},

        {FtueStoreState.FTUEState.DressRehearsalIntro, FtueStoreState.FTUEState.GachaIntro},
        {FtueStoreState.FTUEState.GachaIntro, FtueStoreState.FTUEState.GachaRunnerIntro},
        {FtueStoreState.FTUEState.GachaRunnerIntro, FtueStoreState.FTUEState.GachaRunnerOutro},

        {FtueStoreState.FTUEState.DressSelect, FtueStoreState.FTUEState.DressRehearsalMatch3},


        {FtueStoreState.FTUEState.LeaderboardIntro, FtueStoreState.FTUEState.FameMapIntro},
        {FtueStoreState.FTUEState.FameMapIntro, FtueStoreState.FTUEState.FameMapRankD},
        {FtueStoreState.FTUEState.Outro, FtueStoreState.FTUEState.OutroProDancer},
        {FtueStoreState.FTUEState.OutroProDancer, FtueStoreState.FTUEState.ProDilemma},
        {FtueStoreState.FTUEState.ProDilemma, FtueStoreState.FTUEState.FreeEnergy},
        {FtueStoreState.FTUEState.FreeEnergy, FtueStoreState.FTUEState.End},

        {FtueStoreState.FTUEState.DanceShop, FtueStoreState.FTUEState.End},
    };

    /// <summary>
    /// Every progress rule that matches the transition adds its amount to its challenge, and a
    /// transition with no matching rule adds nothing. CheckFtueEnd runs whenever active challenges
    /// exist, even if the catalogue instance is missing.
    /// </summary>
    public static void FtueStateChanged(FtueStoreState.FTUEState oldState, FtueStoreState.FTUEState newState)
    {
        Debug.LogFormat("DailyChallengeManager.FtueStateChanged, old state='{0}', new state='{1}'", oldState.ToString(), newState.ToString());

        ActiveChallenges activeChallenges = GetActiveChallenges();
        if (activeChallenges != null)
        {
            DailyChallengeEntries dailyChallengeEntries = DailyChallengeEntries.GetInstance();
            if (dailyChallengeEntries != null)
            {
                List<DailyChallengeEntries.FtueProgress> progresses = dailyChallengeEntries.FindFtueProgress(oldState, newState);
                if (progresses.Count > 0)
                {
                    foreach (DailyChallengeEntries.FtueProgress progress in progresses)
                    {
                        DailyChallengeEntries.Challenge challenge = progress.GetChallenge();
                        int progressValue = progress.GetProgress();

                        activeChallenges.Progress(challenge, progressValue);
                    }
                }
                else
                {
                    FtueStoreState.FTUEState expectedNewState;
                    if (ms_expectedStates.TryGetValue(oldState, out expectedNewState) == true)
                    {
                        if (expectedNewState != newState)
                        {
                        }
                    }
                }
            }
            else
            {
            }

            activeChallenges.CheckFtueEnd();
        }
        else
        {
            if (oldState != FtueStoreState.FTUEState.Boot)
            {
            }
        }
    }

    #endregion Ftue

    /// <summary>
    /// When challenges are not initialised, this loads a temporary ActiveChallenges that is not
    /// stored in ms_activeChallenges, so the call does not count as initialisation.
    /// </summary>
    public static bool SetPreviousDress(string dress)
    {
        ActiveChallenges activeChallenges = ms_activeChallenges;
        if (activeChallenges == null)
        {
            activeChallenges = new ActiveChallenges();
            activeChallenges.LoadChallenges();
        }
        return activeChallenges.SetPreviousDress(dress);
    }

    public static ActiveChallenge FindActiveChallenge(DailyChallengeEntries.Challenge challenge)
    {
        ActiveChallenges activeChallenges = GetActiveChallenges();
        if (activeChallenges == null)
            return null;

        return activeChallenges.FindActiveChallenge(challenge);
    }

    /// <summary>
    /// Returns false when the challenge is not active.
    /// </summary>
    public static bool HasChallengeCompleted(DailyChallengeEntries.Challenge challenge)
    {
        ActiveChallenge activeChallenge = FindActiveChallenge(challenge);
        if (activeChallenge == null)
            return false;

        return activeChallenge.HasCompleted();
    }

    public static void RewardTaken(DailyChallengeEntries.Challenge challenge)
    {
        ActiveChallenges activeChallenges = GetActiveChallenges();
        if (activeChallenges == null)
            return;

        activeChallenges.RewardTaken(challenge);
    }

    /// <summary>
    /// Like ShouldDisplayRemainingTime, this never initialises, returning 0 or false until another
    /// call has done so.
    /// </summary>
    public static int GetRemainingTime()
    {
        if(ms_activeChallenges == null)
            return 0; // not initialized

        return ms_activeChallenges.GetRemainingTime();
    }

    public static bool ShouldDisplayRemainingTime()
    {
        if (ms_activeChallenges == null)
            return false; // not initialized

        return ms_activeChallenges.ShouldDisplayRemainingTime();
    }

    public static void PanelOpened(string fromWhere)
    {
        PanelAnalytics("enterChallengeMenu", fromWhere);
    }

    public static void PanelClosed(string fromWhere)
    {
        PanelAnalytics("exitChallengeMenu", fromWhere);
    }

    /// <summary>
    /// Each value falls back to "?" when the challenges are not initialised or fromWhere is empty.
    /// </summary>
    static void PanelAnalytics(string title, string fromWhere)
    {
        Dictionary<string, object> analyticsAttributes = new Dictionary<string, object>
		{
			{ "chal_num", ms_activeChallenges != null ? ms_activeChallenges.GetActiveCount().ToString() : "?" }, // number of challenges active (if window closed this should be 4)
			{ "chal_comp", ms_activeChallenges != null ? ms_activeChallenges.GetCompletedCount().ToString() : "?"}, // number of challenges completed, but not collected
			{ "chal_coll", ms_activeChallenges != null ? ms_activeChallenges.GetTakenCount().ToString() : "?"}, // number of challenges completed and collected
			{ "current_screen", !string.IsNullOrEmpty(fromWhere) ? fromWhere : "?"}, // the action the user was performing prior to interacting with the daily challenges, like 'navigating through the menu' or 'playing a match 3 dress rehearsal'
		};
        AnalyticsManager.Instance.SendAnalytics(title, analyticsAttributes);
    }

    /// <summary>
    /// Returns 0 when challenges are not initialised, have timed out or have no reward waiting to
    /// be collected; otherwise returns the remaining time.
    /// </summary>
    public static int GetCollectRewardsNotificationDelay()
    {
        if (ms_activeChallenges == null)
            return 0;

        if (ms_activeChallenges.HasTimedOut())
            return 0; // has timed out

        if (ms_activeChallenges.GetCompletedButNotTakenCount() == 0)
            return 0; // no need for notification

        return ms_activeChallenges.GetRemainingTime();
    }

    /// <summary>
    /// Returns 0 when challenges are not initialised or during the FTUE; otherwise returns the
    /// remaining time.
    /// </summary>
    public static int GetNewChallengesNotificationDelay() // "get fresh new challenges!"
    {
        if (ms_activeChallenges == null)
            return 0;

        if (ms_activeChallenges.IsFtue())
            return 0; // can't have new challenge notifications when doing dilemma FTUE

        return ms_activeChallenges.GetRemainingTime();
    }

    /// <summary>
    /// Returns 0 when challenges are not initialised or when every challenge is complete; otherwise
    /// returns the remaining time.
    /// </summary>
    public static int GetIncompleteChallengesNotificationDelay() // "finish your daily challenges!"
    {
        if (ms_activeChallenges == null)
            return 0;

        if (ms_activeChallenges.AreAllCompleted())
            return 0; // there is nothing to complete!

        return ms_activeChallenges.GetRemainingTime();
    }
}
