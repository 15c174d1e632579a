/*
 * Shows Unity Ads videos and applies ad rewards from a per-frame loop. The public ShowAdRewardFor
 * methods only raise a flag. On the next frame Update consumes each raised flag: it sets the
 * placement, reward name and amount, fires the matching event, stamps a PlayerPrefs time and
 * decrements a PlayerPrefs counter. Ad limits start from Inspector fields, which a DeltaDNA
 * engagement can override, and they are kept in PlayerPrefs counters that the Reset methods
 * restore. Showing an ad sets Time.timeScale to 0, and AdWillClose sets it back and wakes the
 * sound engine.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Advertisements;
using System;

public class provider : MonoBehaviour
{

    [SerializeField]
    private string m_unityAdsZoneId;

    [SerializeField]
    private string m_unityAdsGameIdIOS = "YOUR_UNITY_ADS_GAME_ID_IOS";
    [SerializeField]
    private string m_unityAdsGameIdAndroid = "YOUR_UNITY_ADS_GAME_ID_ANDROID";

    public string zoneID;

    /// <summary>
    /// This flag is static, so every provider instance shares it. It is true from the moment a show
    /// is requested until AdWillClose runs.
    /// </summary>
    public static bool isAdShow;

    /// <summary>
    /// These request flags are cleared by Update once their reward is handled. If several are
    /// raised in one frame, they are handled in the order the branches appear.
    /// </summary>
    public bool isAddingEnergyForTraining;
    public bool isAddingEnergyForRehearsal;
    public bool isAddingNormalEnergy;
    public bool isAddingDanceMove;
    public bool isGivingGacha;

    [Zenject.Inject]
    private AnalyticsHelper m_analyticsHelper;

    /// <summary>
    /// These are the starting ad counts for each reward type. AdvertLimitCheck may replace them,
    /// and they seed the PlayerPrefs counters and the Reset methods.
    /// </summary>
    public int m_EnergyAdLimit = 1;
    public int m_DanceAdLimit = 1;
    public int m_GachaAdLimit = 1;
	public int m_EnergyResetTime = 86400;
	public int m_DanceResetTime = 86400;
	public int m_GachaResetTime = 86400;


    //Event for other game features.
    public UnityEngine.Events.UnityEvent m_DoTrainning;
    public UnityEngine.Events.UnityEvent m_DoDressRehearsal;
    public UnityEngine.Events.UnityEvent m_DoGacha;

    /// <summary>
    /// This is the context of the last handled reward, and ServerIsSuccess reads it. Every Update
    /// branch overwrites all three values, so when several branches run in one frame, the last one
    /// wins.
    /// </summary>
    public string currentReward;
    public string triggleFrom;
    public int rewardAmount;

    void Start()
    {
        isAdShow = false;
        isAddingEnergyForTraining = false;
        isAddingEnergyForRehearsal = false;
        isAddingNormalEnergy = false;
        isAddingDanceMove = false;
        isGivingGacha = false;

        // Writes back the stored value, or 0 when none exists. A value of 0 is what lets the next
        // energy reward in Update stamp a fresh time.
        PlayerPrefs.SetInt("lastEnergyAdTime", PlayerPrefs.GetInt("lastEnergyAdTime", 0));
        PlayerPrefs.SetInt("lastDanceAdTime", PlayerPrefs.GetInt("lastDanceAdTime", 0));

        // The limits are written inside the engagement callback, not here, so they exist only once
        // that callback has run.
        AdvertLimitCheck();

        #region Init Unity Ads
        if (Advertisement.isSupported)
        {
            // The iOS id is used only on the iPhone player. Every other platform, the editor
            // included, gets the Android id.
            string gameId = Application.platform == RuntimePlatform.IPhonePlayer ? m_unityAdsGameIdIOS : m_unityAdsGameIdAndroid;
            bool testModeEnabled = false;
            Debug.Log("Video initialising with id " + gameId);
            Advertisement.Initialize(gameId, testModeEnabled);
        }
        #endregion//init
    }

    void AdvertLimitCheck()
    {


        DeltaDNA.Engagement checkNow = new DeltaDNA.Engagement("AdLimits");
        DeltaDNA.DDNA.Instance.RequestEngagement(checkNow, (response) =>
        {
            // Each known key under parameters replaces the matching field. A missing key leaves
            // the Inspector value in place.
            if (response.ContainsKey("parameters"))
            {
                object v;
                Dictionary<string, object> parameters = response["parameters"] as Dictionary<string, object>;
                if (parameters.TryGetValue("energyAdLimit", out v)) { m_EnergyAdLimit = Convert.ToInt32(v); }
				if (parameters.TryGetValue("danceAdLimit", out v)) { m_DanceAdLimit = Convert.ToInt32(v); }
				if (parameters.TryGetValue("gachaAdLimit", out v)) { m_GachaAdLimit = Convert.ToInt32(v); }

				if (parameters.TryGetValue("energyResetTime", out v)) { m_EnergyResetTime = Convert.ToInt32(v); }
				if (parameters.TryGetValue("danceResetTime", out v)) { m_DanceResetTime = Convert.ToInt32(v); }
				if (parameters.TryGetValue("gachaResetTime", out v)) { m_GachaResetTime = Convert.ToInt32(v); }
            }

            // GetInt uses the field as its default, so an existing counter is kept and only a
            // missing one is seeded. For example, a stored 0 stays 0 even if the server now sends
            // 3.
            PlayerPrefs.SetInt("EnergyAdLimit", PlayerPrefs.GetInt("EnergyAdLimit", m_EnergyAdLimit));
            PlayerPrefs.SetInt("DanceAdLimit", PlayerPrefs.GetInt("DanceAdLimit", m_DanceAdLimit));
            PlayerPrefs.SetInt("GachaAdLimit", PlayerPrefs.GetInt("GachaAdLimit", m_GachaAdLimit));

        });
    }




    void Update()
    {
        // The energy branches stamp lastEnergyAdTime only while it is 0. The stored time therefore
        // marks the first energy ad since the last reset, not the latest one.
        if (isAddingEnergyForTraining)
        {
            triggleFrom = "ProdancerTraining";
            currentReward = "Energy";
            rewardAmount = 15;
            if (m_DoTrainning != null)
            {
                m_DoTrainning.Invoke();
            }
            isAddingEnergyForTraining = false;
            if (PlayerPrefs.GetInt("lastEnergyAdTime", 0) == 0)
            {
                PlayerPrefs.SetInt("lastEnergyAdTime", GameManager.GetCurrentTime().GetUnixTimestamp());
            }
            DecreaseEnergyAdLimit();
        }


        if (isAddingEnergyForRehearsal)
        {
            triggleFrom = "ProdancerDressRehearsal";
            currentReward = "Energy";
            rewardAmount = 15;
            if (m_DoDressRehearsal != null)
            {
                m_DoDressRehearsal.Invoke();
            }
            isAddingEnergyForRehearsal = false;
            if (PlayerPrefs.GetInt("lastEnergyAdTime", 0) == 0)
            {
                PlayerPrefs.SetInt("lastEnergyAdTime", GameManager.GetCurrentTime().GetUnixTimestamp());
            }
            DecreaseEnergyAdLimit();
        }

        if (isAddingNormalEnergy)
        {
            triggleFrom = "HUD";
            currentReward = "Energy";
            rewardAmount = 15;
            // Unlike the other two energy branches, this one raises CloseEnergyPanel through the
            // event manager instead of invoking a UnityEvent.
            GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseEnergyPanel);
            isAddingNormalEnergy = false;
            if (PlayerPrefs.GetInt("lastEnergyAdTime", 0) == 0)
            {
                PlayerPrefs.SetInt("lastEnergyAdTime", GameManager.GetCurrentTime().GetUnixTimestamp());
            }
            DecreaseEnergyAdLimit();
        }

        if (isAddingDanceMove)
        {
            triggleFrom = GameManager.Instance.CoreLoopType.ToString();
            currentReward = "ExtraMoves";
            rewardAmount = 5;
            GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.DoAddMove);
            isAddingDanceMove = false;
            // The dance and gacha times are overwritten on every reward. Only these two branches
            // send the advertWatched analytics.
            PlayerPrefs.SetInt("lastDanceAdTime", GameManager.GetCurrentTime().GetUnixTimestamp());
            ServerIsSuccess();
            DecreaseDanceAdLimit();
        }


        if (isGivingGacha)
        {
            triggleFrom = "Gacha";
            currentReward = "Gacha";
            rewardAmount = 1;
            if (m_DoGacha != null)
            {
                m_DoGacha.Invoke();
            }
            isGivingGacha = false;
            PlayerPrefs.SetInt("lastGachaAdTime", GameManager.GetCurrentTime().GetUnixTimestamp());
            ServerIsSuccess();
            DecreaseGachaAdLimit();

        }
    }


    public void DecreaseDanceAdLimit()
    {
        // A missing key reads as 0, so the first decrement stores -1. Nothing here stops the
        // counter at zero.
        PlayerPrefs.SetInt("DanceAdLimit", PlayerPrefs.GetInt("DanceAdLimit") - 1);
    }


    public void DecreaseEnergyAdLimit()
    {
        PlayerPrefs.SetInt("EnergyAdLimit", PlayerPrefs.GetInt("EnergyAdLimit") - 1);
    }


    public void DecreaseGachaAdLimit()
    {
        PlayerPrefs.SetInt("GachaAdLimit", PlayerPrefs.GetInt("GachaAdLimit") - 1);
    }




    public void ResetDanceAdLimit()
    {
        // Restores the counter from the field, which may hold the server value, and sets the
        // stored time back to 0.
        PlayerPrefs.SetInt("DanceAdLimit", m_DanceAdLimit);
        PlayerPrefs.SetInt("lastDanceAdTime", 0);
    }


    public void ResetEnergyAdLimit()
    {
        // Setting the time to 0 lets the next energy reward in Update stamp a new start time.
        PlayerPrefs.SetInt("EnergyAdLimit", m_EnergyAdLimit);
        PlayerPrefs.SetInt("lastEnergyAdTime", 0);
    }


    public void ResetGachaAdLimit()
    {
        PlayerPrefs.SetInt("GachaAdLimit", m_GachaAdLimit);
        PlayerPrefs.SetInt("lastGachaAdTime", 0);
    }

    /// <summary>
    /// Only raises a flag. The event, the counter change and the analytics run in Update on the
    /// next frame.
    /// </summary>
    public void ShowAdRewardForDanceMoveAdd()
    {
        isAddingDanceMove = true;
    }

    public void ShowAdRewardForNormalenergyAdd()
    {
        isAddingNormalEnergy = true;

    }

    public void ShowAdRewardForTraining()

    {
        isAddingEnergyForTraining = true;
    }

    public void ShowAdRewardForRehearsal()
    {
        isAddingEnergyForRehearsal = true;
    }

    public void ShowAdRewardForGacha()
    {
        isGivingGacha = true;
    }

	public void ServerIsSuccess()
	{
        // Every event carries the placement and the provider. Reward keys are added below
        // according to triggleFrom.
        Dictionary<string, object> dict = new Dictionary<string, object>
        {
             {"advert_placement", triggleFrom },
             {"advert_provider", "Unity" }
        };

        // The Gacha test below is separate from this one, so an energy placement gets both keys.
        // For example, triggleFrom HUD with rewardAmount 15 sends energy_in 15 and moves_in 15.
        if (triggleFrom == "ProdancerTraining" || triggleFrom == "ProdancerDressRehearsal" || triggleFrom == "HUD")
        {
            dict.Add("energy_in", rewardAmount);
            
        }
        // A dance placement, such as the core loop name with rewardAmount 5, adds only moves_in 5.
        if(triggleFrom == "Gacha")
        {
            dict.Add("gacha_in", 1);
        }
        else
        {
            dict.Add("moves_in", rewardAmount);
        }

        AnalyticsManager.Instance.SendAnalytics("advertWatched", dict);
     

    }

    public void ShowAd()
    {
        Debug.Log("Video - ShowAd");

        ShowAdReward();
    }


    // Implement a method to execute when the ad finishes and pass the finish state
    private
        void HandleUnityAdsShowResult(ShowResult result)
    {
        // Use a switch statement to handle the possible values of Advertisement.finishState from the onFinish callback 
        switch (result)
        {
            // Respond to the outcome of an ad that finished successfully
            case ShowResult.Finished:
                Debug.Log("Video - Video completed.");
                break;

            // Respond to the outcome of an ad that the user skipped
            case ShowResult.Skipped:
                Debug.LogWarning("Video - Video was skipped.");
                break;

            // Respond to the outcome of an ad that experienced an error
            case ShowResult.Failed:
                Debug.LogError("Video - Video failed to show.");
                break;
        }
        // Runs for every outcome, so time resumes and audio wakes whether the ad finished, was
        // skipped or failed. No reward is granted here.
        AdWillClose();
    }


    /// <summary>
    /// Normal video ads
    /// </summary>
    public void ShowNormalAd()
    {
        System.GC.Collect();
        // Paused before Show, so a result that comes back at once (no ad filled) resumes it.
        isAdShow = true;
        Timepause();
        var normalOptions = new ShowOptions();
        normalOptions.resultCallback = HandleUnityAdsShowResult;
        // Passes a null placement id, unlike ShowAdReward, which uses the configured zone.
        Advertisement.Show(null, normalOptions);
    }

    public bool IsAdReady()
    {
        // Reads the zone id as stored. Only ShowAdReward turns an empty string into null.
        return Advertisement.IsReady(m_unityAdsZoneId);
    }


    /// <summary>
    /// Unity video ads
    /// </summary>
    public void ShowAdReward()
    {
        Debug.Log("Video - ShowAdReward");
        if (string.IsNullOrEmpty(m_unityAdsZoneId))
        {
            // Turns an empty id into null, so IsReady and Show receive null rather than an empty
            // placement id.
            m_unityAdsZoneId = null;
        }
        Debug.Log("Video - m_unityAdsZoneId = " + m_unityAdsZoneId);
        var options = new ShowOptions();
        options.resultCallback = HandleUnityAdsShowResult;
        Debug.Log("Video - Ads: IsReady " + Advertisement.IsReady(m_unityAdsZoneId));
        Debug.Log("Video - Ads: IsInitialized " + Advertisement.isInitialized);
        isAdShow = true;

        // When no ad is ready, the pause and the close run back to back. Time ends at 1, isAdShow
        // ends false and the sound engine is woken without any ad being shown.
        if (!Advertisement.IsReady(m_unityAdsZoneId))
        {
            Timepause();
            AdWillClose();
            return;
        }
        // Call the Show() method and provide for the options parameter
        Debug.Log("Video - Calling Unity Advertisement.Show()");

        System.GC.Collect();

        Advertisement.Show(m_unityAdsZoneId, options);
        // Here time is paused after Show returns, the reverse of the order in ShowNormalAd.
        Timepause();
    }

    public void ShowAdWithButton()
    {
        ShowAdReward();
    }

    public void AdWillClose()
    {
        isAdShow = false;
        TimeResume();
        Debug.Log("Video - AkSoundEngine calls...");
        // Wakes the AkSoundEngine and renders audio after every close, including the path where no
        // ad was ready.
        AkSoundEngine.WakeupFromSuspend();
        AkSoundEngine.RenderAudio();
    }

    public void Awake()
    {
    }

    public void onDestroy()
    {
    }


    public void Timepause()
    {
        Debug.Log("Video - Timepause");
        // A timeScale of 0 stops time-scaled work, but Update still runs each frame, so pending
        // reward flags are handled even while paused.
        Time.timeScale = 0;
        if (Camera.main)
        {
        }

    }

    public void TimeResume()
    {
        Debug.Log("Video - TimeResume");
        // Sets 1 rather than the value in use before the ad, so any other time scale set earlier
        // is lost.
        Time.timeScale = 1;
        if (Camera.main)
        {
        }
    }
}
