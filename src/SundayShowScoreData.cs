/*
 * Holds one show result: each judge's score and their total, the new fans, and the move lists,
 * which start empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class SundayShowScoreData
{
    public int[] m_judgeScores;
    public int m_judgeScoreTotal;
    public long m_newFans;

    public List<DanceScript.MoveType> m_danceDone = new List<DanceScript.MoveType>();
    public List<DanceScript.MoveType> m_movesDone = new List<DanceScript.MoveType>();

    public List<DanceScript.MoveType> m_danceReplay = new List<DanceScript.MoveType>();
}
