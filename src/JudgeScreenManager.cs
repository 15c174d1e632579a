/*
 * Computes and shows live-show judge scores. CalculateRawScore acts only for the full dance show
 * loop type. It picks a points curve by dance level, turns each judge's happiness into a score
 * capped at 10, sums the scores, and derives new fans from the fan level, the total and the dress
 * multiplier. It stores all of this in the game manager's Sunday show data and sends an analytics
 * event. UpdateSundayScore then writes the stored values into the text fields, adds the new fans
 * to the profile's analytics totals and submits them to the leaderboard API. With m_runOnStart
 * set, Awake computes and Start displays; otherwise CalculateScores does both, in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class JudgeScreenManager: MonoBehaviour
{
    //Inject
    [Inject]
    PlayerProfile m_playerProfile;
    [Inject]
    PlayerInventory m_playerInventory;
    [Inject]
    AnalyticsHelper m_analyticsHelper;
    [Inject]
    Match3Objectives  m_match3Objectives;

    /// <summary>
    /// When set, scores are computed in Awake and displayed in Start, so the stored data is filled
    /// before this object's display step reads it.
    /// </summary>
    public bool m_runOnStart = false;

    [System.Serializable]
    public class Judge
    {
        public Text m_judgeScoreTxt;
    }

    //Judges script
    [SerializeField]
    List<Judge> m_judges;

    [SerializeField]
    Text m_totalScoreText;

    //New Fans script
    [SerializeField]
    Text m_newFansText;

    /// <summary>
    /// Holds the profile's fan count as read in Start.
    /// </summary>
    long m_previousFans;

    //SundayShow Parameters
    SundayShowParameters m_sundayShowParameters;

	[Inject]
	GalvodorApiLeaderboard m_galvodorApiLeaderboards;

    void Awake()
    {
        if (m_runOnStart)
        {
            CalculateRawScore();
        }
    }

    void Start()
    {
        m_previousFans = m_playerProfile.Fans;

        if (m_runOnStart)
        {
            UpdateSundayScore();
        }
    }

    /// <summary>
    /// This is the entry point when m_runOnStart is off. The raw score must be stored before
    /// UpdateSundayScore reads it.
    /// </summary>
    public void CalculateScores()
    {
        CalculateRawScore();
        UpdateSundayScore();
    }

    /// <summary>
    /// Reads the stored score, which this class fills only after CalculateRawScore has run for a
    /// full dance show.
    /// </summary>
    public int GetJudgeScore(int whichJudge)
    {
        SundayShowScoreData sundayShowScoreData = BRIBERO.Singleton<GameManager>.Instance.m_sundayShowScoreData;
        return sundayShowScoreData.m_judgeScores[whichJudge];
    }

    /// <summary>
    /// Averages the first m_judges.Count stored scores; for example, 7, 8, 9 and 6 give 30 / 4 =
    /// 7.5. With no judges, the float division 0/0 gives NaN.
    /// </summary>
    public float GetAverageScore()
    {
        int total = 0;

        SundayShowScoreData sundayShowScoreData = BRIBERO.Singleton<GameManager>.Instance.m_sundayShowScoreData;

        for (int i = 0; i < m_judges.Count; ++i)
        {
            total += sundayShowScoreData.m_judgeScores[i];
        }

        float average = ((float)total) / ((float)m_judges.Count);

        return average;
    }

    void CalculateRawScore()
    {
        //SundayShowParameters
        var sundayShowParametersGO = GameObject.Find("SundayShowParameters");
        // The parameters object is looked up by name in the scene on every call.
        m_sundayShowParameters = sundayShowParametersGO.GetComponent<SundayShowParameters>();

        SundayShowScoreData sundayShowScoreData = BRIBERO.Singleton<GameManager>.Instance.m_sundayShowScoreData;

        // Both training types leave the score data untouched; only a full dance show computes
        // scores.
        switch (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType)
        {
            case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
            case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                break;
            case GameManager.CoreLoopTypeEnum.FullDanceShow:    

                Match3Objectives.ObjectiveList objectiveList = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType];

                DanceScript.DanceType danceType = objectiveList.m_danceType;
                int danceLevel = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceLevel(danceType);

                // This starts from the first band. The loop scans from the last band down and
                // takes the first one whose m_lowDanceLevel is at or below the dance level. For
                // example, with bands at 0, 5 and 10, a level of 7 picks index 1. A level below
                // every band keeps entry 0.
                SundayShowParameters.PerformanceToPoints performanceToPoints = m_sundayShowParameters.m_performanceToPoints[0];
                for (int levelIndex = m_sundayShowParameters.m_performanceToPoints.Length - 1; levelIndex >= 0; --levelIndex)
                {
                    if (danceLevel >= m_sundayShowParameters.m_performanceToPoints[levelIndex].m_lowDanceLevel)
                    {
                        performanceToPoints = m_sundayShowParameters.m_performanceToPoints[levelIndex];
                        break;
                    }
                }  

                // A fresh array is made on each call, one slot per judge, so m_judgeHappiness must
                // have at least m_judges.Count values.
                sundayShowScoreData.m_judgeScores = new int[m_judges.Count];
                int totalScore = 0;
                //for score for each judge
                for (int judgeIndex = 0; judgeIndex < m_judges.Count; ++judgeIndex)
                {
                    //find the judges happiness
                    float happiness = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_judgeHappiness[judgeIndex];
                    // The curve maps happiness to points, which are rounded to the nearest integer
                    // and capped at 10 with no lower cap. For example, 7.4 gives 7, and 12.3 gives
                    // 12 and then 10.
                    float floatScore = performanceToPoints.m_performanceToPoints.Evaluate(happiness);
                    int intScore = Mathf.RoundToInt(floatScore);

                    if (intScore > 10)
                    {
                        intScore = 10;
                    }

                    sundayShowScoreData.m_judgeScores[judgeIndex] = intScore;
                    totalScore += intScore;
                }

                // The total is raised to at least 1 before the fans lookup and storage; four zero
                // scores store a total of 1.
                if (totalScore < 1)
                {
                    totalScore = 1;
                }

                //the fans you gain depend on your current fans and this score
                int fanLevel = BRIBERO.Singleton<FanLevelManager>.Instance.GetFanLevel();
                // Fans for this level and total are multiplied by the dress multiplier and
                // truncated by the cast to long; for example, 200 × 1.25 gives 250.
                long newFans = (long)(BRIBERO.Singleton<FanLevelManager>.Instance.GetFansForLiveShow(fanLevel, totalScore) * BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_dressFanMultiplier);

                sundayShowScoreData.m_judgeScoreTotal = totalScore;
                sundayShowScoreData.m_newFans = newFans;

                // The event is sent after the scores and fans are stored, because it reads them
                // back from the score data.
                LiveShowScoreAnalyticEvent(newFans, fanLevel);

                break;
        }
    }

    float JudgeMultiplier(int judgeIntScore, float averageFans)
    {
        // Judge scores 1 to 10 select entries 0 to 9 of m_moveCardFansMultiplier, which are then
        // scaled by the average fans.
        float multiplier = m_sundayShowParameters.m_moveCardFansMultiplier[(judgeIntScore - 1)] * averageFans;

        return multiplier;
    }

    void UpdateSundayScore()
    {
        //New Fans
        SundayShowScoreData sundayShowScoreData = BRIBERO.Singleton<GameManager>.Instance.m_sundayShowScoreData;

        long newFans = sundayShowScoreData.m_newFans;
        // Each text field is optional and is skipped when unassigned.
        if (m_newFansText)
            m_newFansText.text = newFans.ToString();

        if (m_totalScoreText)
            m_totalScoreText.text = sundayShowScoreData.m_judgeScoreTotal.ToString();

        //Update Judges Total
        for (int i = 0; i < m_judges.Count; i++)
        {
            if (m_judges[i].m_judgeScoreTxt)
            {
                m_judges[i].m_judgeScoreTxt.text = sundayShowScoreData.m_judgeScores[i].ToString();
            }
        }

        // Every call adds the new fans, cast to int, to both analytics totals again and then
        // submits them to the leaderboard with the string "show".
        m_playerProfile.AnalyticsInfo.totalFanThisWeek += (int)newFans;
        m_playerProfile.AnalyticsInfo.totalFanFromLiveShow += (int)newFans;

		//add fan amount
		m_galvodorApiLeaderboards.AddFansBegin(newFans, "show", false);
    }

    void LiveShowScoreAnalyticEvent(long fansAmount, int fanLevel)
    {
        SundayShowScoreData sundayShowScoresData = BRIBERO.Singleton<GameManager>.Instance.m_sundayShowScoreData;

        // Takes the show length in whole seconds since DanceShowScript.liveShowStartTime and pairs
        // it with the current Unix timestamp.
        TimeSpan timeSpan = DateTime.UtcNow.Subtract(DanceShowScript.liveShowStartTime);

        int showDuration = (int)timeSpan.TotalSeconds;

        int[] timeStampStart = new int[2] { showDuration, (DateTime.UtcNow).GetUnixTimestamp() };

        // The indices are fixed at five step slots and four judges, so the happiness and judge
        // score arrays need at least four entries each. The fans balance adds this show's fans to
        // the profile count, which this method does not change.
        var pars = new Dictionary<string, object>() {
            { "max_moves", BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_maxMove }, 
            { "step_one_acts", m_analyticsHelper.StepsPerformedByPlayer(0) }, 
            { "step_two_acts", m_analyticsHelper.StepsPerformedByPlayer(1) }, 
            { "step_three_acts", m_analyticsHelper.StepsPerformedByPlayer(2) }, 
            { "step_four_acts", m_analyticsHelper.StepsPerformedByPlayer(3) }, 
            { "step_five_acts", m_analyticsHelper.StepsPerformedByPlayer(4) }, 
            { "step_one_coll", m_analyticsHelper.TilesCollectedByPlayer(0) }, 
            { "step_two_coll", m_analyticsHelper.TilesCollectedByPlayer(1) }, 
            { "step_three_coll", m_analyticsHelper.TilesCollectedByPlayer(2) },
            { "step_four_coll", m_analyticsHelper.TilesCollectedByPlayer(3) }, 
            { "step_five_coll", m_analyticsHelper.TilesCollectedByPlayer(4) }, 
            { "judge_one_hap", BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_judgeHappiness[0] }, 
            { "judge_two_hap", BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_judgeHappiness[1] }, 
            { "judge_three_hap", BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_judgeHappiness[2] },
            { "judge_four_hap", BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_judgeHappiness[3] }, 
            { "judge_one_score", sundayShowScoresData.m_judgeScores[0] }, 
            { "judge_two_score", sundayShowScoresData.m_judgeScores[1] }, 
            { "judge_three_score", sundayShowScoresData.m_judgeScores[2] }, 
            { "judge_four_score", sundayShowScoresData.m_judgeScores[3] }, 
            { "moves_used", BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData.m_movesUsed }, 
            { "total_score", sundayShowScoresData.m_judgeScoreTotal }, 
            { "fans_in", fansAmount }, 
            { "fans_balance", m_playerProfile.Fans + fansAmount }, 
            { "gender", ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer) ? "FEMALE" : "MALE" } 
        };

        // The dictionary returned by ProInfo is the one sent; the helper call afterwards reports
        // the same score data and fan figures.
        pars = AnalyticsManager.Instance.ProInfo(pars);

        AnalyticsManager.Instance.SendAnalytics("finishLiveShow", pars);

        SeldeVik.BratazoHelper.LiveShowFinished(BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData, sundayShowScoresData, m_playerProfile.Fans, fansAmount, m_playerProfile.PartnerProDancer);
    }
}
