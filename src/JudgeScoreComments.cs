/*
 * Picks a localized judge comment for a dance level and a performance score. It first chooses a
 * dance-level tier, then a performance band inside that tier, and translates a random term from
 * that band with the configured I2Tags. Both arrays must be sorted by ascending threshold, because
 * each scan runs from the end and takes the first entry whose threshold is met.
 */
using System;

using UnityEngine;

public class JudgeScoreComments : FullInspector.BaseBehavior
{
    [Serializable]
    public class DanceLevelStrings
    {
        [Range(0, 1)]
        public float m_lowPerformance;
        public bool m_happy;
        public string[] m_commentTerms;
    }

    [Serializable]
    public class PerformanceToStrings
    {
        [Range(0, 50)] 
        public int m_lowDanceLevel;
        public DanceLevelStrings[] m_danceLevelStrings;
    }

    public I2Tags m_i2Tags;
    public PerformanceToStrings[] m_performanceToStrings;
   
    public string GetString(int danceLevel, float performanceLevel, out bool happyAnim)
    {
        happyAnim = false;

        // Find performance to strings
        PerformanceToStrings performanceToStrings = m_performanceToStrings[0];
        // With thresholds 0, 10 and 20, dance level 15 selects the tier at 10. If no threshold is
        // met, the first tier stays selected.
        for (int i = m_performanceToStrings.Length - 1; i >= 0; --i)
        {
            if (danceLevel >= m_performanceToStrings[i].m_lowDanceLevel)
            {
                performanceToStrings = m_performanceToStrings[i];
                break;                
            }
        }

        // Find dance level strings
        DanceLevelStrings danceLevelStrings = performanceToStrings.m_danceLevelStrings[0];
        // Falling back to the first band leaves happyAnim false even when that band is marked
        // happy.
        for (int i = performanceToStrings.m_danceLevelStrings.Length - 1; i >= 0; --i)
        {
            if (performanceLevel >= performanceToStrings.m_danceLevelStrings[i].m_lowPerformance)
            {
                danceLevelStrings = performanceToStrings.m_danceLevelStrings[i];
                happyAnim = danceLevelStrings.m_happy;
                break;
            }
        }

        // The integer Range excludes its upper bound, so any returned index is valid; an empty
        // term array throws.
        int random = UnityEngine.Random.Range(0, danceLevelStrings.m_commentTerms.Length);
        string term = danceLevelStrings.m_commentTerms[random];
        string translated = DynamicLocalize.Translate(term, m_i2Tags);
        return translated;
    }


}
