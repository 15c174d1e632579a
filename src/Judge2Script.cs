/*
 * Picks a judge comment from recent training. It counts the days with any training and finds the
 * smallest nonzero per-day count, then takes the last term whose minimum days and minimum
 * trainings per day are both met, falling back to the first term, and returns a random localised
 * string from it.
 */
using UnityEngine;
using Zenject;

public class Judge2Script : JudgeSecondCommentScript
{
    [System.Serializable]
    public class Judge2Term
    {
        public int m_minTrainedDays;
        public int m_minTrainingsPerDay;
        public string[] m_terms;
    }
    public Judge2Term[] m_terms;

    [Inject]
    DaysTrainedLog m_daysTrainedLog;

    public I2Tags m_i2Tags;

    public override string GetComment()
    {
        int[] trainings = m_daysTrainedLog.GetRecentTraining();
        // With no trained days, both counts stay 0, so only terms whose minimums are both 0 or
        // below can match.
        int lowestDayCount = 0;
        int numDaysTrained = 0;
        bool lowestIsInited = false;
        for (int i = 0; i < trainings.Length; ++i)
        {
            if(trainings[i] > 0)
            {
                ++numDaysTrained;
                if(!lowestIsInited || trainings[i] < lowestDayCount)
                {
                    lowestDayCount = trainings[i];
                    lowestIsInited = true;
                }
            }
        }

        int index = 0;
        var t = m_terms[index];
        // Scanning from the end picks the last satisfied term in array order, not the one with the
        // highest thresholds.
        for(int i = m_terms.Length - 1; i >= 0; --i)
        {
            if(numDaysTrained >= m_terms[i].m_minTrainedDays && lowestDayCount >= m_terms[i].m_minTrainingsPerDay)
            {
                t = m_terms[i];
                break;
            }
        }

        int j = Random.Range(0, t.m_terms.Length);
        string tt = t.m_terms[j];
        string translate = DynamicLocalize.Translate(tt, m_i2Tags);        
        return translate;
    }
}
