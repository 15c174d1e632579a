/*
 * Inspector-edited data that pairs each step threshold label with the DanceOrderList used at that
 * level.
 */
using FullInspector;
using System;
using UnityEngine;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using Random = System.Random;

/// <summary>
/// DanceDifficulty class that holds the different level requirements
/// </summary>
public class DanceDifficulty : BaseBehavior
{
    public enum StepThreshold
    {
        A1,

        B1,
        B2,

        C1,
        C2,
        C3,

        D1,
        D2,
        D3,
        D4,

        E1,
        E2,
        E3,
        E4,
        E5,
        E6,
        E7,
        E8,
        E9,
        E10,

        Ftue1,
        Ftue2,
    }

    /// <summary>
    /// This is an array of pairs rather than a dictionary, so entries keep their inspector order
    /// and the same threshold may appear more than once.
    /// </summary>
    public KeyValuePair<StepThreshold, DanceOrderList>[] m_difficultyLevels;
}
