/*
 * Records two gacha timestamps in the player's analytics info by watching the profile's gacha
 * countdown every frame. A 0/1 flag in that shared info means each edge is stamped once: when the
 * countdown starts running and when it reaches zero.
 */
using System;
using DeltaDNA;
using BRIBERO;
using UnityEngine;
using Zenject;

public class AnalyticGachaTimer : MonoBehaviour {
	[Inject]
    private PlayerProfile m_playerProfile;

	[Inject]
    private GalvodorApiGeneral m_galvodorApiGeneral;

	[Inject]
	private AnalyticsHelper m_analyticsHelper;

    private int isReadyFromStart;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		//isReportGachaStart 0 - false, 1 -true
        if (m_playerProfile.AnalyticsInfo.isReportGachaStart == 0 && m_playerProfile.TimeToGacha > 0)
        {
            // Setting the flag stops later frames from stamping the start again while the
            // countdown keeps running.
            m_playerProfile.AnalyticsInfo.isReportGachaStart = 1;
            m_playerProfile.AnalyticsInfo.timeSinceLastRecieveGacha = DateTime.UtcNow.GetUnixTimestamp();
        }
        else
        {
            if (m_playerProfile.AnalyticsInfo.isReportGachaStart == 1 && m_playerProfile.TimeToGacha == 0)
            {
                // This is 1 when the bootstrap saw a zero countdown at start, and 0 otherwise.
                if (BootstrapScript.m_timeToGachaAtStart == 0)
                {
                    isReadyFromStart = 1;
                }
                else
                {
                    isReadyFromStart = 0;
                }

                m_playerProfile.AnalyticsInfo.isReportGachaStart = 0;
                m_playerProfile.AnalyticsInfo.timeSinceGachaReady = DateTime.UtcNow.GetUnixTimestamp();
            }
        }
	}
}
