using System;
using UnityEngine;
using System.Linq;
using FullInspector;

/// <summary>
/// A class that allows for inspector editing of dance order data
/// </summary>
public class DanceOrderList : BaseBehavior
{
    /// <summary>
    /// Tile weights, a dance threat list and the weighted pool of level properties that
    /// ChooseProperties picks from.
    /// </summary>
    public float[] m_tileProbabilities;
    public DanceThreatList m_threats;
    public DanceLevelProperties[] m_danceLevelProperties;

    private float m_totalProbability;

    // probability summed for all the non-easy lists. Used for chance when checkpointing
    private float m_hardProbability;

    // Use this for initialization
    void Start()
    {
        // Totals are computed only once, at Start, so changes to probabilities after that are not
        // seen by ChooseProperties.
        SumProbabilities();
    }

    /// <summary>
    /// Keeps two totals: all entries, and only the entries not marked easy. Example: weights 1
    /// (easy), 2 and 3 give a total of 6 and a hard total of 5.
    /// </summary>
    void SumProbabilities()
    {
        // Sum probabilities from the dance levels
        float sum = 0.0f;
        float sum_hard = 0.0f;
        foreach (DanceLevelProperties properties in m_danceLevelProperties)
        {
            sum += properties.m_probability;
            if (!properties.m_easy)
            {
                sum_hard += properties.m_probability;
            }
        }
        m_totalProbability = sum;
        m_hardProbability = sum_hard;
    }

    /// <summary>
    /// Weighted random pick. With hard set, easy entries are skipped and the roll is scaled to the
    /// hard total. Example: weights 2 and 3 with a roll of 0.5 give 2.5, and 2.5 is not below 2 but
    /// is below 5, so the second entry is picked.
    /// </summary>
    public DanceLevelProperties ChooseProperties(System.Random randomiser, bool hard)
    {
        float totalProbability = hard ? m_hardProbability : m_totalProbability;
        float rand = (float)randomiser.NextDouble() * totalProbability;
        float accum = 0.0f;
        foreach (DanceLevelProperties properties in m_danceLevelProperties)
        {
            if (hard && properties.m_easy)
            {
                continue;
            }
            accum += properties.m_probability;
            // Zero-weight entries are never returned from the roll, even when rand falls on their
            // boundary.
            if (rand < accum && properties.m_probability != 0.0f)
                return properties;
        }
        //Fallback, shouldn't get here unless someone is setting probabilities wrongly, e.g.
        //using negative probabilities instead of 0
        {
            // Falls back to the last positive-weight entry that passes the hard filter, else the
            // first entry, else null when the array is empty.
            DanceLevelProperties first = null;
            if (m_danceLevelProperties.Length > 0)
            {
                first = m_danceLevelProperties[0];
            }

            foreach (DanceLevelProperties properties in m_danceLevelProperties)
            {
                if (properties.m_probability > 0.0f && (!hard || !properties.m_easy))
                {
                    first = properties;
                }
            }
            return first;
        }
    }
}
