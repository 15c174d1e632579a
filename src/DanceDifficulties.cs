using FullInspector;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A class that allows for inspector editing of dance order data
/// </summary>
public class DanceDifficulties : BaseBehavior
{
    /// <summary>
    /// One difficulty per core loop: training, rehearsal and live show.
    /// </summary>
    public DanceDifficulty m_training;
    public DanceDifficulty m_rehearsal;
    public DanceDifficulty m_liveshow;
    public AlternativePatterns m_alternativePatterns;

    /// <summary>
    /// Per-dance overrides of the three difficulties above, kept as pairs so the inspector can edit
    /// them.
    /// </summary>
    public KeyValuePair<DanceScript.DanceType, DanceDifficulty>[] m_trainingDanceOverrides;
    public KeyValuePair<DanceScript.DanceType, DanceDifficulty>[] m_rehearsalDanceOverrides;
    public KeyValuePair<DanceScript.DanceType, DanceDifficulty>[] m_liveShowDanceOverrides;
}
