using UnityEngine;

/// <summary>
/// Class <c>ActiveChallenge</c> represents an active challenge.
/// </summary>
public class ActiveChallenge : ActiveChallengeParameters
{
    /// <summary>
    /// Constructor that only takes a challenge for new purposes.
    /// </summary>
    /// <param name="challenge">
    /// The challenge.
    /// </param>
	public ActiveChallenge(DailyChallengeEntries.Challenge challenge)
        : base()
    {
        // Progress, threshold, lifetime flag and reward state are left to the base constructor;
        // SetDifficulty sets the threshold afterwards.
        m_challenge = challenge;
    }

    /// <summary>
    /// Constructor that takes a challenge parameters object to copy the
    /// variables from.
    /// </summary>
    /// <param name="challenge">
    /// The challenge parameters.
    /// </param>
    public ActiveChallenge(ActiveChallengeParameters activeParameters)
        : base()
    {
        // Copies every persisted field, so a challenge loaded from PlayerPrefs keeps its saved
        // progress, threshold and claimed state.
        m_challenge = activeParameters.GetChallenge();
        m_difficulty = activeParameters.GetDifficulty();
        // The uncapped value is copied so progress past the threshold survives a reload unchanged.
        m_progress = activeParameters.GetUncappedProgress();
        m_threshold = activeParameters.GetThreshold();
        m_lifetimeChallenge = activeParameters.IsLifetimeChallenge();
        m_rewardTaken = activeParameters.GetRewardTaken();
    }

    /// <summary>
    /// Sets the challenge difficulty.
    /// </summary>
    /// <param name="difficulty">
    /// The difficulty.
    /// </param>
	public void SetDifficulty(Difficulty difficulty)
    {
        // The threshold falls back to 1 when the definition is missing or the difficulty is None,
        // so the challenge still completes after one unit of progress.
        m_difficulty = difficulty;
        m_threshold = 1;

        DailyChallengeEntries entries = DailyChallengeEntries.GetInstance();
        DailyChallengeEntries.DailyChallengeEntry entry = DailyChallengeManager.FindDefinition(GetChallenge());
        if (entry != null)
        {
            switch (GetDifficulty())
            {
                case Difficulty.None:
                    break;
                case Difficulty.Easy:
                    m_threshold = entry.m_easyThreshold;
                    break;
                case Difficulty.Medium:
                    m_threshold = entry.m_mediumThreshold;
                    break;
                case Difficulty.Hard:
                    m_threshold = entry.m_hardThreshold;
                    break;
            }
        }
    }

    /// <summary>
    /// Adds progress to the active challenge.
    /// </summary>
    /// <param name="progress">
    /// The extra progress.
    /// </param>
    public void AddProgress(int progress)
    {
        // No cap or sign check here; callers pass only positive amounts or the exact remaining
        // gap.
        m_progress += progress;
    }

    public void SetThreshold(int threshold)
    {
        m_threshold = threshold;
    }

    public void SetLifetimeChallenge(bool lifetimeChallenge)
    {
        m_lifetimeChallenge = lifetimeChallenge;
    }

    public void SetRewardTaken()
    {
        m_rewardTaken = true;
    }

    public int GetGems()
    {
        DailyChallengeEntries.DailyChallengeEntry entry =
            DailyChallengeManager.FindDefinition(GetChallenge());
        // Returns -1 when no definition exists, so reward sums can drop by one for each such
        // claimed challenge.
        int result = (entry == null) ? -1 : entry.m_reward;
        return result;
    }
}
