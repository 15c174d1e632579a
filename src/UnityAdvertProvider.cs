using System;
using UnityEngine.Advertisements;
using UnityEngine;

public class UnityAdvertProvider : AdvertProvider
{
    [SerializeField]
    string m_gameIdIOS = "YOUR_UNITY_ADS_GAME_ID_IOS";

    [SerializeField]
    string m_gameIdAndroid = "YOUR_UNITY_ADS_GAME_ID_ANDROID";


    public override void Initialise(Action<bool> callback)
    {
        string gameId;

#if UNITY_IOS
        gameId = m_gameIdIOS;
#else
        gameId = m_gameIdAndroid;
#endif //UNITY_IOS

        bool testMode = false;

        if (Advertisement.isSupported)
        {
            Advertisement.Initialize(gameId, testMode);
            callback(true);
        }
        else
        {
            callback(false);
        }
    }

    public override bool IsReady(string placement)
    {
        return Advertisement.IsReady(placement);
    }

    private static void ShowCallback(ShowResult result, Action<AdvertState> callback)
    {
        if(callback != null)
        {
            switch (result)
            {
                case ShowResult.Failed:
                case ShowResult.Skipped:
                    callback(AdvertState.Canceled);
                    break;
                case ShowResult.Finished:
                    callback(AdvertState.Finished);
                    break;
                default:
                    break;
            }
        }
    }

    public override void Show(string placement, Action<AdvertState> callback)
    {
        ShowOptions show_options = new ShowOptions();
        if (callback != null)
        {
            callback(AdvertState.Started);

            show_options.resultCallback = result => ShowCallback(result, callback);
        }

        Advertisement.Show(placement, show_options);
    }

    public override void Load(string placement)
    {
    }

    public override void Register(string placement, AdvertType type)
    {
    }
}
