/*
 * UI entry point that builds a context from its serialized UnityEvents and placement-specific
 * analytics values, then asks the advert manager to show the advert. With no manager, it fires its
 * cancel event instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

public class GalvodorAdvertManagerCaller : MonoBehaviour
{
    [SerializeField]
    private GalvodorAdvertManagerPlacement m_gamePlacement;

    [SerializeField]
    private UnityEvent m_onStartAd;

    [SerializeField]
    private UnityEvent m_onFinishAd;

    [SerializeField]
    private UnityEvent m_onCancelAd;

    /// <summary>
    /// Shows the advert for the configured placement, or cancels when no advert manager exists.
    /// </summary>
    public void ShowAd()
    {
        if (AdvertManager<GalvodorAdvertManagerContext>.Instance != null)
        {
            var context = new GalvodorAdvertManagerContext();
            context.AnalyticsData = new Dictionary<string, object>();
            context.OnStart = m_onStartAd;
            context.OnFinished = m_onFinishAd;
            context.OnCanceled = m_onCancelAd;

            // Example: EnergyTraining adds energy_in 10. Placements not listed add no extra
            // analytics.
            switch (m_gamePlacement)
            {
                case GalvodorAdvertManagerPlacement.Gacha:
                    context.AnalyticsData["gacha_in"] = 1;
                    break;
                case GalvodorAdvertManagerPlacement.ExtraMoves:
                    context.AnalyticsData["moves_in"] = 5;
                    break;
                case GalvodorAdvertManagerPlacement.EnergyTraining:
                    context.AnalyticsData["energy_in"] = 10;
                    break;
                case GalvodorAdvertManagerPlacement.EnergyDressRehearsal:
                    context.AnalyticsData["energy_in"] = 15;
                    break;
                case GalvodorAdvertManagerPlacement.EnergyHUD:
                    context.AnalyticsData["energy_in"] = 15;
                    break;
            }

            // The enum name must match an AdvertConfig.GamePlacement. If the advert is not ready,
            // the config's OnCanceled fires, not m_onCancelAd.
            AdvertManager<GalvodorAdvertManagerContext>.Instance.ShowAdvert(m_gamePlacement.ToString(), context);
        }
        else
        {
            if (m_onCancelAd != null)
            {
                m_onCancelAd.Invoke();
            }
        }
    }
}
