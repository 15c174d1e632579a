using FullInspector;
using System.Collections.Generic;
using UnityEngine;
using Nebula;

/// <summary>
/// Only the per-colour match counts are sent to analytics; the other fields are not.
/// </summary>
public class CoreLoopScoreData: IAnalyticsSerialisable
{
	//Matches and bonus tokens
	public int[] m_tileMatchesByColour; //Minus star matches
	public int[] m_tileMatchesByColourBonusTime;
	public bool[] m_danceMovesDone;
	public int m_starMatches;
	public int m_starMatchesBonusTime;

	//Stars (sustained objectives)
	public int m_totalStarsAwarded;
	public bool[] m_starsAwarded;
	public bool[] m_stepsAchieved;

	//Score
	public int m_score;
	public int m_scoreBeforeBonusTime;

	//Post recital addition
	public int m_fanAddedFromDressRehearsal;

	//Remaining bonus time
	public int m_maxMove; //The number of moves switch (not the current move target)
	public int m_moveLeft; //The current temporary moves left (can change)

	public int m_movesUsed; //to measure how much time is left

	//Add in fan bonus
	public int m_rehearsalFanScore;
	public float m_rehearsalFanMultiplier;
	public float m_dressFanMultiplier;

	//Track if player has gotten objectives during a given move
	public int[] m_stepObjectivesCompleted;
	//Track if player has gotten sub-objective completion like in Waltz
	public int[] m_stepObjectivesCompletedByPlayer;

	public float[] m_judgeHappiness;


	public object ToAnalyticsValue()
	{
		return new Dictionary<string, object>()
		{
        	{"tileMatchesByColour", m_tileMatchesByColour},
        	{"tileMatchesByColourBonusTime", m_tileMatchesByColourBonusTime},
		};
	}
}
