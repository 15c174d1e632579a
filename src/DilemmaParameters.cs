/*
 * Scene component holding the inspector-set weekday flags and random ranges that DilemmaManager
 * reads at the start of each day.
 */
using UnityEngine;
using BRIBERO;

public class DilemmaParameters : MonoBehaviour 
{
	/// <summary>
	/// Bit n matches day index n in DilemmaManager's 1 &lt;&lt; day test.
	/// </summary>
	public enum DayOfWeekFlags
	{
		Day1			= (1 << 0),
		Day2			= (1 << 1),
		Day3			= (1 << 2),
		Day4			= (1 << 3),
		Day5			= (1 << 4),
		Dress			= (1 << 5),
		Show			= (1 << 6)
	};
	
	[EnumFlag]
	public DayOfWeekFlags m_coreDilemmaDays;
	
	public int m_minCoreLoopsBeforeCoreDilemma;
	public int m_maxCoreLoopsBeforeCoreDilemma;

	[EnumFlag]
	public DayOfWeekFlags m_redDilemmaDays;
	
	public int m_minCoreLoopsBeforeRedDilemma;
	public int m_maxCoreLoopsBeforeRedDilemma;

	public int m_minDaysBeftweenRedDilemmas;
	public int m_maxDaysBeftweenRedDilemmas;
	
	// Use this for initialization
	void Start () 
	{
		// StartOfNewDay also finds this object by name and stores it again.
		DilemmaManager.Instance.m_dilemmaParameters = this;
	}
}
