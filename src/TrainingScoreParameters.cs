/*
 * Stores inspector-held tuning values for training scoring. These include ability, confidence and
 * fan gains for player and bonus-time matches, per-event tile scores and cascade limits. It also
 * holds the gradient, tile-limit and star-point components used for training and rehearsal. It
 * only stores values and contains no behaviour.
 */
using FullInspector;
using UnityEngine;

using Zenject;

public class TrainingScoreParameters : BaseBehavior
{
    /// <summary>
    /// Groups a base score with two cascade multipliers, one of them for bonus time, for each
    /// scoring event listed below.
    /// </summary>
    public class TileScore
    {
        public int m_normalScore;
        public float m_cascadeMultiplier;
        public float m_bonusTimeCascadeMultiplier;
    }
    
    // === Confidence, generic learning gains ===
    public float m_playerMatchAbilityGain = 0;
    public float m_bonusTimeAbilityGain = 0;
    public float m_playerMatchConfidenceGain = 0;
    public float m_bonusTimeConfidenceGain = 0;

    // === Score Parameters ===

    [Space(10)]
    public TileScore m_tileScores;
    public TileScore m_lineBombCreationScores;
    public TileScore m_cornerBombCreationScores;
    public TileScore m_colourBombCreationScores;
    public TileScore m_tileBombedScores;
    public TileScore m_bombBombedScores;

    // Limits per STEP
    // Confidence changes every step
    public int m_tileLimitGranularity;

    // Score
    public float m_bonusTimeScoreMultiplierConstant;

    public int m_maxScoringCascadeCount;
    
    public int m_playerMatchFansGainSuccess;
    public int m_bonusTimeMatchFansGainSuccess;

    public int m_playerMatchFansGainFail;
    public int m_bonusTimeMatchFansGainFail;
   

    [Space(10)]
    public StatGradientsBehaviour m_confidenceGradients;
    public StatGradientsBehaviour m_stepGradients;

    // === Tile Populations and Limits ===    

    [Space(10)]
    public TileLimitBehaviour m_trainingTileLimits;
    public StarPointTargetBehaviour m_trainingStarPoints;

    public TileLimitBehaviour m_rehearsalTileLimits;
    public StarPointTargetBehaviour m_rehearsalStarPoints;

    [Space(10)]
    public float m_defaultTileMultiplierDensity = 0.5f;
}
