/*
 * Holds one daily challenge's saved state (challenge, difficulty, progress, threshold, lifetime
 * and reward-taken flags) and converts it to and from a compact text form such as
 * "EarnStars(Easy)[3]<5>+!". GetActiveString writes that form. ParseActiveString cuts the
 * bracketed parts and the flag characters out of a copy, then parses the remainder as the
 * challenge name. The getters read the parsed fields, and completion is judged on progress capped
 * at the threshold.
 */
using System;
using FullInspector;
using BRIBERO;

public class ActiveChallengeParameters
{
    public enum Difficulty
    {
        None = 0,
        Easy,
        Medium,
        Hard,
    }

    protected DailyChallengeEntries.Challenge m_challenge;

    public static bool ToDifficulty(string difficultyString, ref Difficulty result)
    {
        // sanity check for safe cast
	    if (!Enum.IsDefined(typeof (Difficulty), difficultyString))
	    {
	        return false;
	    }

        Difficulty difficulty = (Difficulty)Enum.Parse(typeof(Difficulty), difficultyString, true);
        result = difficulty;
        return true;
    }

    protected Difficulty m_difficulty;
    protected int m_progress;
    protected int m_threshold = 1;
    protected bool m_lifetimeChallenge;
    protected bool m_rewardTaken;

    /// <summary>
    /// Returns the text between the first start marker and the next end marker, and removes that
    /// whole span, markers included, from s. The length indexEnd - indexStart - 1 is exact because
    /// every caller passes a one-character start marker. Returns an empty string and leaves s
    /// unchanged when either marker is missing.
    /// </summary>
    private static string TakePartString(ref string s, string start, string end, string activeString)
    {
        int indexStart = s.IndexOf(start);
        if (indexStart == -1)
            return string.Empty;
        int indexEnd = s.IndexOf(end, indexStart + start.Length);
        if (indexEnd == -1)
            return string.Empty;

        string thePartString = s.Substring(indexStart + start.Length, indexEnd - indexStart - 1);
        s = s.Substring(0, indexStart) + s.Substring(indexEnd + end.Length);

        return thePartString;
    }

    private static bool TakeOption(ref string s, string option)
    {
        // Removes every occurrence of the option character, so its position in the string does not
        // matter.
        if (!s.Contains(option))
            return false;
        s = s.Replace(option, String.Empty);
        return true;
    }

    public bool ParseActiveString(string activeString)
    {
        if(string.IsNullOrEmpty(activeString))
        {
            return false;
        }

        string s = activeString;

        // Order matters, because each call shrinks s and the flag characters are removed only
        // after the bracketed numbers. For "EarnStars(Easy)[3]<5>+!", the three parts leave
        // "EarnStars+!", and removing the two flags leaves "EarnStars" for ToChallenge.
        string difficultyString = TakePartString(ref s, "(", ")", activeString);
        string progressString = TakePartString(ref s, "[", "]", activeString);
        string thresholdString = TakePartString(ref s, "<", ">", activeString);

        m_rewardTaken = TakeOption(ref s, "!");
        m_lifetimeChallenge = TakeOption(ref s, "+");

        // All four parses run even after one fails. int.TryParse writes 0 into the field it fails
        // on, so a missing threshold replaces the default of 1 with 0.
        bool success = true;
        if(DailyChallengeEntries.ToChallenge(s, ref m_challenge) == false)
        {
            success = false;
        }
        if (ToDifficulty(difficultyString, ref m_difficulty) == false)
        {
            success = false;
        }
        if (int.TryParse(progressString, out m_progress) == false)
        {
            success = false;
        }
        if (int.TryParse(thresholdString, out m_threshold) == false)
        {
            success = false;
        }
        return success;
    }

    public string GetActiveString()
    {
        return string.Format("{0}({1})[{2}]<{3}>{4}{5}", m_challenge.ToString(), m_difficulty.ToString(), m_progress, m_threshold, m_lifetimeChallenge?"+":string.Empty, m_rewardTaken?"!":string.Empty);
    }

    public DailyChallengeEntries.Challenge GetChallenge()
    {
        return m_challenge;
    }

    public Difficulty GetDifficulty()
    {
        return m_difficulty;
    }

    public int GetUncappedProgress()
    {
        return m_progress;
    }

    /// <summary>
    /// Caps progress at the threshold, so progress 7 with threshold 5 returns 5, while
    /// GetUncappedProgress still returns 7.
    /// </summary>
    public int GetProgress()
    {
        if (m_progress > m_threshold)
            return m_threshold;
        return m_progress;
    }

    public int GetThreshold()
    {
        return m_threshold;
    }

    public bool IsLifetimeChallenge()
    {
        return m_lifetimeChallenge;
    }

    public bool GetRewardTaken()
    {
        return m_rewardTaken;
    }

    public bool HasCompleted()
    {
        return GetProgress() >= GetThreshold();
    }

}
