// The round's threats, as the board's Match3Threats asset and the dance's threat list would hold them:
// one "Move Bomb" (the name the board reads), a coloured tile with a move countdown that takes a move
// when it runs out and goes, or goes at once when matched; the dance's levels spawn at least one.
using System.Collections.Generic;
using UnityEngine;

public static class Match3ThreatsBuilder
{
	public static void Add(Match3Threats threats)
	{
		var sprites = new List<Sprite>();
		for (int i = 0; i < 5; i++)
			sprites.Add(Placeholders.Sprite("MoveBomb" + i));
		// The countdown's k value is the board's own default for a Move Bomb (5 moves).
		var countdown = new ThreatEffect { m_effect = ThreatEffectEnum.ReduceMoves, m_quantity = 1, m_frequency = ThreatFrequency.AfterKMoves, m_kValue = 5,
			m_frequencyDeterminesNumber = true, m_destroyAfterActivation = true };
		threats.m_threats = new List<Threat> { new Threat { m_name = "Move Bomb", m_sprites = sprites, m_health = 1, m_hasColour = true, m_addToPlayerScore = true,
			m_moveableByPlayer = true, m_destroyTileAtZeroHealth = true, m_threatEffects = new List<ThreatEffect> { countdown } } };
	}

	/// <summary>The dance's threat list, in trainings too, in the level tables of every scene that holds them.</summary>
	public static void AddLevelThreats(DanceOrderList order)
	{
		order.m_threats = order.gameObject.AddComponent<DanceThreatList>();
		order.m_threats.m_threats = new List<DanceLevelThreat> { new DanceLevelThreat { m_threats = new List<ThreatLevelSettings> {
			new ThreatLevelSettings { m_name = "Move Bomb", m_spawnFrequency = 0.05f, m_minOnBoard = 1, m_maxOnBoard = 2, m_maxSpawnedPerTurn = 1 } } } };
		foreach (DanceLevelProperties level in order.m_danceLevelProperties)
			level.m_threatsInTraining = true;
	}
}
