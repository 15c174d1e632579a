/*
 * Game-specific advert handling that adds the provider name, placement and current energy to each
 * show's analytics. It suspends Wwise audio while an advert plays and sends a start, watched or
 * canceled analytics event. Base AdvertShowRequest.AdvertCallback calls it for each state before
 * the config's UnityEvents.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class GalvodorAdvertManager : AdvertManager<GalvodorAdvertManagerContext>
{
    /// <summary>
    /// Cached so each callback compares against a fixed string instead of formatting the enum
    /// again.
    /// </summary>
    private static readonly string EXTRA_MOVES_PLACEMENT_STR = GalvodorAdvertManagerPlacement.ExtraMoves.ToString();

    [Inject]
    private PlayerProfile m_playerProfile;

    /// <summary>
    /// request.Context and its AnalyticsData must be set before this runs, as
    /// GalvodorAdvertManagerCaller does.
    /// </summary>
    protected override void OnAdvertCallback(AdvertShowRequest request, AdvertProvider.AdvertState state)
    {

        request.Context.AnalyticsData["advert_provider"] = m_advertProvider.Name;
        request.Context.AnalyticsData["advert_placement"] = request.AdvertConfig.GamePlacement;
        // Only ExtraMoves gets a loop suffix; for example, in FullDanceShow it is reported as
        // "ExtraMovesLiveShow". Other loop types keep the plain name.
        if (request.AdvertConfig.GamePlacement == EXTRA_MOVES_PLACEMENT_STR)
        {
            switch (GameManager.Instance.CoreLoopType)
            {
                case GameManager.CoreLoopTypeEnum.FullDanceShow:
                    request.Context.AnalyticsData["advert_placement"] = request.AdvertConfig.GamePlacement + "LiveShow";
                    break;
                case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                    request.Context.AnalyticsData["advert_placement"] = request.AdvertConfig.GamePlacement + "DressRehearsal";
                    break;
                case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
                    request.Context.AnalyticsData["advert_placement"] = request.AdvertConfig.GamePlacement + "Training";
                    break;
            }
        }

        // Read on every state, so each event reports the energy at that moment.
        request.Context.AnalyticsData["energy_balance"] = m_playerProfile.Energy;

        switch (state)
        {
            case AdvertProvider.AdvertState.Started:
                {
                    // Suspend the game sound
                    AkSoundEngine.Suspend();
                    // RenderAudio is called after the suspend and wake calls so the sound engine
                    // processes them.
                    AkSoundEngine.RenderAudio();

                    // The BratazoHelper call is made only when the context has an OnStart event,
                    // but the analytics event below is sent either way.
                    if(request.Context.OnStart != null)
                    {
                        SeldeVik.BratazoHelper.VideoStarted(m_advertProvider.Name, "GalvodorAdvertManager");
                        request.Context.OnStart.Invoke();
                    }
                    AnalyticsManager.Instance.SendAnalytics("advertStarted", request.Context.AnalyticsData);
                    break;
                }
            case AdvertProvider.AdvertState.Finished:
                {
                    // Wake up the game sound
                    AkSoundEngine.WakeupFromSuspend();
                    AkSoundEngine.RenderAudio();

                    if (request.Context.OnFinished != null)
                    {
                        SeldeVik.BratazoHelper.VideoFinished("finished");
                        request.Context.OnFinished.Invoke();
                    }
                    AnalyticsManager.Instance.SendAnalytics("advertWatched", request.Context.AnalyticsData);

                    // Sent on every Finished state as a rewarded_video completion, whatever the
                    // config's AdvertType.
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("ad_type", "rewarded_video");
                    parameters.Add("ad_action", "ad_completed");
                    AppsFlyer.trackRichEvent("ad_event", parameters);
                    break;
                }
            case AdvertProvider.AdvertState.Canceled:
                {
                    // Wake up the game sound
                    AkSoundEngine.WakeupFromSuspend();
                    AkSoundEngine.RenderAudio();

                    if (request.Context.OnCanceled != null)
                    {
                        SeldeVik.BratazoHelper.VideoFinished("cancelled");
                        request.Context.OnCanceled.Invoke();
                    }
                    AnalyticsManager.Instance.SendAnalytics("advertCanceled", request.Context.AnalyticsData);
                    break;
                }
        }

    }
}
