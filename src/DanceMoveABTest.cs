/*
 * Asks the DeltaDNA engagement "DanceMoveData" for move settings and keeps them in static fields
 * that the static getters read, so every caller sees the last response from any instance. Update
 * sends the request once, after the SDK has started and the network is reachable; m_initialising
 * blocks repeats while the callback is pending. Until a response carrying "parameters" arrives,
 * the defaults hold: moves cost nothing, the booster is on and all offsets are zero.
 */
using System.Collections.Generic;
using DeltaDNA;
using UnityEngine;

public class DanceMoveABTest : MonoBehaviour {
	
    static bool m_moveCosts = false;
    static bool m_moveBooster = true;
    static int m_movesOffset = 0;
    static int m_movesOffsetDR = 0;
    static int m_movesOffsetLS = 0;

    /// <summary>
    /// Instance flags: each component sends its own request, though results land in the shared
    /// statics.
    /// </summary>
    bool m_initialised = false;
    bool m_initialising = false;
    
    void Update()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable && !m_initialised && !m_initialising
            &&  DDNA.Instance.HasStarted == true)
        {
            // Set before the request, so later frames do not send another while this one is out.
            m_initialising = true;
            DeltaDNA.Engagement engagement = new DeltaDNA.Engagement("DanceMoveData");
            DDNA.Instance.RequestEngagement(engagement, (response) => 
                {
                    if(response != null)
                    {
                        object data;
                        if (response.TryGetValue("parameters", out data))
                        {
                            Dictionary<string, object> parameters = data as Dictionary<string, object>;
                            object parameter = 0;
                            if (parameters.TryGetValue("moveCost",out parameter))
                            {
                                // TryParse writes false or 0 when the text does not parse, so a
                                // malformed value replaces the default rather than keeping it.
                                bool.TryParse(parameter.ToString(), out m_moveCosts);
                            }
                            if (parameters.TryGetValue("moveBooster", out parameter))
                            {
                                bool.TryParse(parameter.ToString(), out m_moveBooster);
                            }
                            if (parameters.TryGetValue("moves", out parameter))
                            {
                                int.TryParse(parameter.ToString(), out m_movesOffset);
                            }
                            if (parameters.TryGetValue("movesDR", out parameter))
                            {
                                int.TryParse(parameter.ToString(), out m_movesOffsetDR);
                            }
                            if (parameters.TryGetValue("movesLS", out parameter))
                            {
                                int.TryParse(parameter.ToString(), out m_movesOffsetLS);
                            }
                            // Set only when parameters were present; a null response or one
                            // without them leaves m_initialising true and m_initialised false.
                            m_initialised = true;
                        }
                    }
                    
                });
        }
    }

    public static bool MoveHasCost()
    {
        return m_moveCosts;
    }

    public static bool MoveHasBooster()
    {
        return m_moveBooster;
    }

    public static float GetMovesOffset()
    {
        // Offsets arrive as whole percentages, so a value of 25 returns 0.25.
        return ((float)m_movesOffset)/100;
    }

    public static float GetMovesOffsetDR()
    {
        return ((float)m_movesOffsetDR) / 100;
    }

    public static float GetMovesOffsetLS()
    {
        return ((float)m_movesOffsetLS) / 100;
    }
}
