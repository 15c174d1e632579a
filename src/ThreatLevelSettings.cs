/*
 * Serializable settings for one named threat level: spawn frequency, minimum and maximum counts on
 * the board, and a cap on spawns per turn.
 */
using UnityEngine;

using System;

[System.Serializable]
public class ThreatLevelSettings
{
	public string m_name;
	public float m_spawnFrequency;	
	public int m_minOnBoard;
	public int m_maxOnBoard;
	public int m_maxSpawnedPerTurn;
}
