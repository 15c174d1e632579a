/*
 * Picks a judge comment from the three judges' happiness values. It takes the last score term
 * whose m_lowScore the summed happiness reaches, falling back to the first term, and returns a
 * random localised string from it.
 */
using UnityEngine;
using Zenject;

public class Judge4Script : JudgeSecondCommentScript
{
    [System.Serializable]
    public class ScoreTerm
    {
        public float m_lowScore;
        
        public string[] m_terms;
    }
    public ScoreTerm[] m_scoreTerms;

    public I2Tags m_i2Tags;

    public override string GetComment()
    {
        var scoreData = GameManager.Instance.m_coreLoopScoreData;

        float judgeHappiness0 = scoreData.m_judgeHappiness[0];
        float judgeHappiness1 = scoreData.m_judgeHappiness[1];
        float judgeHappiness2 = scoreData.m_judgeHappiness[2];

        // The three values are added, not averaged: 0.5, 0.6 and 0.7 give 1.8, so the m_lowScore
        // thresholds are compared against that total.
        float averageHappiness = judgeHappiness0 + judgeHappiness1 + judgeHappiness2;
        
        var term = m_scoreTerms[0];
        for(int i = m_scoreTerms.Length - 1; i >= 0; --i)
        {
            if(averageHappiness >= m_scoreTerms[i].m_lowScore)
            {
                term = m_scoreTerms[i];
                break;
            }
        }

        int index = Random.Range(0, term.m_terms.Length);
        string tt = term.m_terms[index];
        
        string translate = DynamicLocalize.Translate(tt, m_i2Tags);

        return translate;
    }
}
