/*
 * Holds inspector-tuned show scoring values: performance-to-points curves per dance level, a
 * points-to-fans curve, card fan multipliers, the fan method and happiness ranges. Update waits
 * until the network is reachable and the DeltaDNA SDK has started. It then requests the
 * "SundayShowFansData" engagement, whose parameters can override the fan method and the card
 * multipliers.
 */
using System.Collections.Generic;
using System.Globalization;
using FullInspector;

using UnityEngine;
using BRIBERO;

public class SundayShowParameters : BaseBehavior
{
    [System.Serializable]
    public class PerformanceToPoints
    {
        public int m_lowDanceLevel;
        public AnimationCurve m_performanceToPoints;
    }

    private bool m_initialised = false;
    private bool m_initialising = false;

    [Header("Performance -> JudgeScore")]
    public PerformanceToPoints[] m_performanceToPoints;
    public AnimationCurve m_pointsToFans;
    public float[] m_moveCardFansMultiplier;

    public enum FansMethod
    {
        AverageCardLevel,
        PointsToFansCurve,
    }

    public FansMethod m_fansMethod;
    
    [Header("Show Happiness")]
    public float m_minHappinessFromMove = 0.1f;
    public float m_maxHappinessFromMove = 0.25f;

    public int m_maxMovesShownInReplay = 5;

    void Update()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable 
            && !m_initialised 
            && !m_initialising 
            && DeltaDNA.DDNA.Instance.HasStarted)
        {
            // Set before the asynchronous request so that Update sends no second request while one
            // is pending. It stays set afterwards, even when the response carries no parameters.
            m_initialising = true;

            DeltaDNA.Engagement engagement = new DeltaDNA.Engagement("SundayShowFansData");

            DeltaDNA.DDNA.Instance.RequestEngagement(engagement, (Dictionary<string, object> response) =>
            {
                object data;
                if (response != null && response.TryGetValue("parameters", out data))
                {
                    var item = data as Dictionary<string, object>;

                    object blob;

                    // If parameters is not a string-to-object dictionary, the as cast gives null
                    // and this lookup throws.
                    if (item.TryGetValue("fansMethod", out blob))
                    {
                        m_fansMethod = Utilities.ParseEnum<FansMethod>(blob.ToString());
                    }

                    if (item.TryGetValue("cardFans", out blob))
                    {
                        // The multipliers arrive as one comma-separated string parsed in invariant
                        // culture, so "1,1.5,2" gives 1, 1.5 and 2. Any piece that fails to parse
                        // leaves 0 in its slot.
                        string str = blob.ToString();
                        string[] bits = str.Split(',');

                        m_moveCardFansMultiplier = new float[bits.Length];
                        for(int i=0;i<bits.Length;++i)
                        {
                            float.TryParse(bits[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out m_moveCardFansMultiplier[i]);
                        }
                    }

                    m_initialised = true;
                }
            });
        }
    }
}
