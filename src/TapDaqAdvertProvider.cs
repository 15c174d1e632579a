/*
 * Adapts the game's advert provider interface to Tapdaq, connecting Tapjoy first. Initialise
 * connects to Tapjoy, and success or failure both go on to start Tapdaq and report true, while
 * only success also initialises the offer wall. Register maps each placement to show, ready-check
 * and load functions for its ad type. Show queues the caller's callback, which the Tapdaq ad
 * events later take from the queue and call with the ad state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tapdaq;

public class TapDaqAdvertProvider : AdvertProvider
{
    /// <summary>
    /// Set by Initialise and called when Tapdaq setup runs.
    /// </summary>
    private Action<bool> m_initialiseFinishedCallback;

    private Dictionary<string, AdvertTypeFunctionality> m_placementFunctionality = new Dictionary<string, AdvertTypeFunctionality>();
    /// <summary>
    /// Holds at most one pending show callback, because Show clears the queue before adding to it.
    /// </summary>
    private Queue<Action<AdvertState>> m_showRequests = new Queue<Action<AdvertState>>();

	void OnEnable ()
	{
		TapjoyUnity.Tapjoy.OnConnectSuccess += OnSuccessConnectToTapJoy;
		TapjoyUnity.Tapjoy.OnConnectFailure += FailedToConnectToTapJoy;
	}

	void OnDisable ()
	{
		TapjoyUnity.Tapjoy.OnConnectSuccess -= OnSuccessConnectToTapJoy;
		TapjoyUnity.Tapjoy.OnConnectFailure -= FailedToConnectToTapJoy;
	}
	
    #region Dictionary Functions

    /// <summary>
    /// Show has already queued the callback, and the ad events deliver it through OnAdCallback.
    /// </summary>
    void ShowVideo(string placement, Action<AdvertState> callback)
    {
        AdManager.ShowVideo(placement);
    }

    bool IsReadyVideo(string placement)
    {
        return AdManager.IsVideoReadyWithTag(placement);
    }

    void LoadVideo(string placement)
    {
        AdManager.LoadVideoWithTag(placement);
    }

    void ShowRewardVideo(string placement, Action<AdvertState> callback)
    {
        AdManager.ShowRewardVideo(placement);
    }

    bool IsReadyRewardVideo(string placement)
    {
        return AdManager.IsRewardedVideoReady(placement);
    }

    void LoadRewardVideo(string placement)
    {
        AdManager.LoadRewardedVideo(placement);
    }

    #endregion //Dictionary Functions

    #region Callbacks

    /// <summary>
    /// Started only peeks, so the same callback also receives the later Finished or Canceled state,
    /// which dequeues it. With an empty queue the event is dropped.
    /// </summary>
    public void OnAdCallback(TDAdEvent obj, AdvertState state)
    {
        if (m_showRequests != null && m_showRequests.Count > 0)
        {
            Action<AdvertState> callback = null;

            if (state == AdvertState.Started)
            {
                callback = m_showRequests.Peek();
            }
            else
            {
                callback = m_showRequests.Dequeue();
            }

            if (callback != null)
            {
                callback(state);
            }
        }
    }

    public void OnAdStarted(TDAdEvent obj)
    {
        OnAdCallback(obj, AdvertState.Started);
    }

    /// <summary>
    /// A close carrying the DECLINED_TO_VIEW message is reported as Canceled, and any other close
    /// as Finished.
    /// </summary>
    public void OnAdFinished(TDAdEvent obj)
    {
        if (obj.message == "DECLINED_TO_VIEW")
        {
            OnAdCallback(obj, AdvertState.Canceled);
        }
        else
        {
            OnAdCallback(obj, AdvertState.Finished);
        }
    }

    public void OnAdCanceled(TDAdEvent obj)
    {
        OnAdCallback(obj, AdvertState.Canceled);
    }

    #endregion //Callbacks

    #region Base Member Functions

    public override void Initialise(Action<bool> callback)
    {
        m_initialiseFinishedCallback = callback;

        TapjoyUnity.Tapjoy.Connect("YOUR_TAPJOY_SDK_KEY");
        TapjoyUnity.Tapjoy.SetDebugEnabled(true);
    }

    /// <summary>
    /// Only a successful connection sets up the offer wall, and both paths continue to Tapdaq
    /// setup.
    /// </summary>
    private void OnSuccessConnectToTapJoy()
	{
        OfferWall.Instance.Initialise();
		InitialiseTapdaqWithConsent();
	}

	private void FailedToConnectToTapJoy ()
	{
		InitialiseTapdaqWithConsent();
	}
	
	/// <summary>
	/// Reports true to the Initialise callback whatever the connection result was.
	/// </summary>
	private void InitialiseTapdaqWithConsent()
	{
		TDStatus consent = TDStatus.TRUE;

        AdManager.InitWithConsent(consent);

        TDCallbacks.AdWillDisplay += OnAdStarted;
        TDCallbacks.AdClosed += OnAdFinished;
        TDCallbacks.AdError += OnAdCanceled;

        if (m_initialiseFinishedCallback != null)
        {
            m_initialiseFinishedCallback(true);
        }
    }

    /// <summary>
    /// Returns false for an unregistered placement or for one without a ready check.
    /// </summary>
    public override bool IsReady(string placement)
    {
        AdvertTypeFunctionality func = null;
        return m_placementFunctionality.TryGetValue(placement, out func) && (func.IsReadyAction != null && func.IsReadyAction(placement));
    }

    /// <summary>
    /// A registered placement replaces any pending callback with this one before showing, and an
    /// unregistered one is reported as Canceled at once. A registered placement with no show
    /// function does nothing, and its callback is never called.
    /// </summary>
    public override void Show(string placement, Action<AdvertState> callback)
    {
        AdvertTypeFunctionality func = null;
        if (m_placementFunctionality.TryGetValue(placement, out func))
        {
            if (func.ShowAction != null)
            {
                if (m_showRequests != null)
                {
                    if (m_showRequests.Count > 0)
                    {
                        m_showRequests.Clear();
                    }

                    m_showRequests.Enqueue(callback);
                }
                func.ShowAction(placement, callback);
            }
        }
        else
        {
            if (callback != null)
            {
                callback(AdvertState.Canceled);
            }
        }
    }

    /// <summary>
    /// Unregistered placements are ignored.
    /// </summary>
    public override void Load(string placement)
    {
        AdvertTypeFunctionality func = null;
        if (m_placementFunctionality.TryGetValue(placement, out func) && func.IsReadyAction != null)
        {
            func.LoadAction(placement);
        }
    }

    /// <summary>
    /// Registering again replaces the earlier mapping. Other advert types are ignored, so Show
    /// later cancels them.
    /// </summary>
    public override void Register(string placement, AdvertType type)
    {
        switch (type)
        {
            case AdvertType.Video:
                m_placementFunctionality[placement] = new AdvertTypeFunctionality(ShowVideo, IsReadyVideo, LoadVideo);
                break;
            case AdvertType.RewardVideo:
                m_placementFunctionality[placement] = new AdvertTypeFunctionality(ShowRewardVideo, IsReadyRewardVideo, LoadRewardVideo);
                break;
            default:
                break;
        }
    }
    #endregion //Base Member Functions

    /// <summary>
    /// Bundles the three delegates stored for one placement.
    /// </summary>
    private class AdvertTypeFunctionality
    {
        public AdvertTypeFunctionality(Action<string, Action<AdvertState>> show, Func<string, bool> isReady, Action<string> load)
        {
            ShowAction = show;
            IsReadyAction = isReady;
            LoadAction = load;
        }

        public Action<string, Action<AdvertState>> ShowAction;
        public Func<string, bool> IsReadyAction;
        public Action<string> LoadAction;
    }
}
