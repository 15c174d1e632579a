/*
 * Holds tuning values for the match-3 board's animations and effects and has no behaviour of its
 * own. The values are curves plus times, speeds, scales, offsets and forces for tile swaps, hints,
 * vibration, falls, bounces, shrinks, merges, bombs and particle flights. Unity serializes these
 * public fields, so values saved on a scene or prefab override the defaults written here. Changing
 * a default reaches only instances with no saved value.
 */
using UnityEngine;

public class BoardLifeParameters : MonoBehaviour 
{
    public AnimationCurve m_swapTileCurve;
    public AnimationCurve m_shrinkTileCurve;
    public AnimationCurve m_bombReactionCurve;
    public AnimationCurve m_mergeCurve;
	public AnimationCurve m_tileSwapFailCurve;
	public AnimationCurve m_tileSwapHintCurve;
	public AnimationCurve m_dressBonusLandsCurve;

	public AnimationCurve m_curveParticlePositionLerp;

	public float m_swapTime = .25f;
	public float m_hintDelay;
	public float m_hintDelayFtue;
	public float m_vibrateTime = 0.25f;
	public float m_vibrateHintTime = 2.0f;
	public float m_shuffleMoveTime = 0.25f;

	public float m_vibrateAmount = 0.1f;
    public float m_vibrateAmountHint = 0.1f;

    public float m_newSpawnDelay = 0.1f;

    public float m_fallDelay = 0.5f;
	public float m_fallDelayObjectiveButton = 2f;
    public float m_fallTime = 0.1f;
    public float m_fallSquash = 0.01f;
    public float m_fallStartSpeed = 5f;
    public float m_fallStartSpeedColumnVariance = 1f;
    public float m_fallMaxSpeed = 15f;
    public float m_fallAccel = 20f;
    
    /// <summary>
    /// This is the only negative default among the speeds; both fall start speeds are positive.
    /// </summary>
    public float m_bounceStartSpeed = -2f;
    public float m_bounceAccel = 20f;
    
    public float m_touchedScaleMid = 1.25f;
    public float m_touchedScaleMagnitude = 0.1f;
    public float m_touchedScaleSpeed = 8f;
    
	/// <summary>
	/// By default the score, step and fans particle groups share a 0.0019 distance-to-time factor
	/// and a 0.3 random time limit. Only step and fans add a per-index offset to their mid offset.
	/// </summary>
	public Vector3 m_scoreParticleMidOffset = new Vector3(0,75,0);
	public float m_scoreParticleTravelDistanceToTime = 0.0019f;
	public float m_scoreParticleTraveTimeRandomMax = 0.3f;
	

	public Vector3 m_stepParticleMidOffset = new Vector3(0,45,0);
	public Vector3 m_stepParticleMidOffsetPerIndex = new Vector3(0,25,0);
	public float m_stepParticleTravelDistanceToTime = 0.0019f;
	public float m_stepParticleTraveTimeRandomMax = 0.3f;

	public Vector3 m_fansParticleMidOffset = new Vector3(0,45,0);
	public Vector3 m_fansParticleMidOffsetPerIndex = new Vector3(0,25,0);
	public float m_fansParticleTravelDistanceToTime = 0.0019f;
	public float m_fansParticleTraveTimeRandomMax = 0.3f;

	public float m_shrinkTime = 0.25f;
	public float m_mergeTime = 0.25f;
	public float m_XBLBSideDelay = 0.2f;

	public float m_bombReactionTime = 0.25f;
	public float m_bombSpread = 1f;
    public float m_bombForce = 0.5f;
	public float m_bombAlignedStretch = 3f;
	public float m_lineBombDestructionInterval = 0.1f;

	public int m_bombShockwaveEffectLength = 10;
	public float m_bombShockwaveEffectLife = 0.5f;

	public float m_cornerBombDestructionInterval = 0.25f;
	public float m_cornerBombSpread = 1f;
	public float m_cornerBombForce = 0.5f;

	public float m_colourBombDestructionDelay = 1f;
	public float m_colourBombCurveHeight = 0.4f;

	public float m_bonusLandsTime = 0.5f;
}
