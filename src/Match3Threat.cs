/*
 * Defines the threat data a board tile can carry: a serializable struct of inspector-set settings
 * plus hidden per-instance counters, and a component that holds a list of threat templates.
 * Instances are built from a template through the copy constructor.
 */
using FullInspector;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct Threat
{
	public string m_name;
	public List<Sprite> m_sprites;
    public string m_destroySound;
	public int m_health;
	public bool m_healthDeterminesSprite;
	public bool m_hasColour;
    public bool m_onlySpawnUnlockedColours;
    public bool m_addToPlayerScore;

    public bool m_moveableByPlayer;
	public bool m_damageByAdjacentMatch;
	public bool m_blocksSpecials;
	public bool m_replaceableByBoosters;
    public bool m_destroyTileAtZeroHealth;

	/// <summary>
	/// The copy constructor fills this from the template's m_health, so it records the starting
	/// health.
	/// </summary>
	[HideInInspector]
	public int m_maxHealth;

	[HideInInspector]
	public int m_timeAlive;

	[HideInInspector]
	public bool m_activatedThisTurn;

	[HideInInspector]
	public bool m_destroyedBySelf;

    public ParticleEffectManager.EffectType m_selfDestroyEffect;
    public ParticleEffectManager.EffectType m_playerDestroyEffect;
    public bool m_threatAnimation;
    public List<ThreatEffect> m_threatEffects;

	/// <summary>
	/// Copies every visible setting field, with the hidden runtime fields starting at zero or false
	/// whatever the template holds. The sprite and effect lists are copied as references, so
	/// instances share them with the template. m_maxHealth takes the template's m_health, not its
	/// m_maxHealth.
	/// </summary>
	public Threat(Threat template)
	{
		m_name = template.m_name;
		m_sprites = template.m_sprites;
        m_destroySound = template.m_destroySound;
		m_health = template.m_health;
		m_healthDeterminesSprite = template.m_healthDeterminesSprite;
		m_hasColour = template.m_hasColour;
		m_moveableByPlayer = template.m_moveableByPlayer;
		m_damageByAdjacentMatch = template.m_damageByAdjacentMatch;
		m_blocksSpecials = template.m_blocksSpecials;
		m_replaceableByBoosters = template.m_replaceableByBoosters;
        m_threatEffects = template.m_threatEffects;
		m_maxHealth = template.m_health;
        m_destroyTileAtZeroHealth = template.m_destroyTileAtZeroHealth;

		m_activatedThisTurn = false;
		m_destroyedBySelf = false;
		m_timeAlive = 0;
        m_onlySpawnUnlockedColours = template.m_onlySpawnUnlockedColours;
        m_addToPlayerScore = template.m_addToPlayerScore;
        m_selfDestroyEffect = template.m_selfDestroyEffect;
        m_playerDestroyEffect = template.m_playerDestroyEffect;
        m_threatAnimation = template.m_threatAnimation;
	}
}

public class Match3Threats : BaseBehavior
{
	[SerializeField]
	public List<Threat> m_threats;

    public bool m_threatsInFtue;
}
