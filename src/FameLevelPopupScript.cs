/*
 * Shows the fame rank-up popup when the fans manager reports that a rank-up was shown. It first
 * records the level-up time on the profile, then sends an analytics event with the new rank. The
 * handler is subscribed in Start and removed in OnDestroy. This object and the popup both start
 * hidden and are activated together before the animation plays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class FameLevelPopupScript : MonoBehaviour
{
	DateTime				levelUpStartTime;

    public GameObject       m_famePopup = null;

	[Inject]
	private AnalyticsHelper m_analyticsHelper = null;
	[Inject]
	private PlayerProfile m_playerProfile = null;

    void Start()
    {
        gameObject.SetActive(false);
        m_famePopup.SetActive(false);
        FansManager.Instance.OnRankUpShown += RankUpEventHandler;
    }

    void OnDestroy()
    {
        if (FansManager.Instance != null)
        {
            FansManager.Instance.OnRankUpShown -= RankUpEventHandler;
        }
    }

    void RankUpEventHandler( int newRank )
    {
		m_playerProfile.AnalyticsInfo.levelUpTime = DateTime.UtcNow.GetUnixTimestamp();
		TriggerFameLevelPopup();
        var data = new Dictionary<string, object>()
        {
            {"new_rank", FansManager.Instance.GetCurrentRank().m_index + 1 }
        };
        AnalyticsManager.Instance.SendAnalytics( "fameRankUp", data );
    }

    public void TriggerFameLevelPopup()
    {
        var animator = m_famePopup.GetComponent<Animator>();
        
        gameObject.SetActive( true );
        m_famePopup.SetActive( true );
        animator.Play( "UIpopUp" );
    }
}
