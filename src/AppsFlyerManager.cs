/*
 * Starts AppsFlyer attribution tracking and forwards the stored attribution to analytics as an
 * appsFlyer event. Start records the AppsFlyer id in PlayerPrefs and sends any attribution text
 * that is already saved. Otherwise it asks AppsFlyer for conversion data, which is answered
 * through the AppsFlyerTrackerCallbacks object. SendAppsFlyer flattens the saved attribution
 * string into event parameters and either sends them or parks them in
 * GlobalObjectLoader.m_pendingOm.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DeltaDNA;

public class AppsFlyerManager : MonoBehaviour {

    string m_devKey = "YOUR_APPSFLYER_DEV_KEY";
    string m_appId = "YOUR_APP_ID";

    // set up appsflyer and call didReceiveConversionData
    void Start()
    {
        PlayerPrefs.SetString("APPSFLYER_ID", "unset");  // unset here to distinguish null 
        AppsFlyer.init(m_devKey, "AppsFlyerTrackerCallbacks");

        AppsFlyer.setAppID(Application.identifier);
        AppsFlyer.setCustomerUserID(PlayerPrefs.GetString("Profile", "UNKNOWN"));

        string appsFlyerId = AppsFlyer.getAppsFlyerId();
        if (!string.IsNullOrEmpty(appsFlyerId))
        {
            PlayerPrefs.SetString("APPSFLYER_ID", appsFlyerId);
        }

        if (PlayerPrefs.HasKey("Profile"))
        {
            AppsFlyer.setCustomerUserID(PlayerPrefs.GetString("Profile"));
        }

        // APPSFLYER_ID was written above, so only the attribution key decides this branch. With
        // attribution saved but no AnalyticsManager, nothing is sent here.
        if(PlayerPrefs.HasKey("APPSFLYER_ID") && PlayerPrefs.HasKey("APPSFLYER_ATTRIBUTION"))
        {
            if (AnalyticsManager.Instance != null) 
                SendAppsFlyer();
        }
        else
        {
            AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");
        }
    }

    //Pass attribution through to DeltaDNA
    public void SendAppsFlyer()
    {
        Dictionary<string, object> eventParams = new Dictionary<string, object>();

        //pass in appsflyer id regardless
        eventParams.Add("af_ID", PlayerPrefs.GetString("APPSFLYER_ID"));       

        //pass in all the params that were passed to getConversionData
        string retrieved_Dictionary = PlayerPrefs.GetString("APPSFLYER_ATTRIBUTION");
        // Parses flat text by hand. {"media_source":"x","af_id":"5"} loses its braces, splits on
        // commas, then splits on the quote-colon, giving media_source=x and af_id=5 once quotes
        // are removed.
        String stripped_Attr_parens1 = retrieved_Dictionary.Replace("{", string.Empty);
        String strippedAttrString = stripped_Attr_parens1.Replace("}", string.Empty);
        string[] splittedPairs = strippedAttrString.Split(',');

        foreach (string pair in splittedPairs)
        {
            string[] splitted_pair = pair.Split(new[] { "\":" }, StringSplitOptions.None);
            if (splitted_pair.Length < 2) continue;
            String cleared_Key = splitted_pair[0].Replace("\"", string.Empty);
            String cleared_value = splitted_pair[1].Replace("\"", string.Empty);
            // Add throws on a key seen twice, including a key equal to af_ID.
            eventParams.Add(cleared_Key, cleared_value);
        }

        //rename af_id to af_app_id to avoid conflict with appsflyer id
        if(eventParams.ContainsKey("af_id"))
        {
            object af_id = eventParams["af_id"];   //af_id for marketing partners , af_app_id for campaign inside our app
            eventParams.Remove("af_id");            
            eventParams.Add("af_app_id", af_id);   
        }

        //DDNA
        string eventName = "appsFlyer";
        if (DeltaDNA.Singleton<DeltaDNA.DDNA>.Instance && AnalyticsManager.Instance != null) {
            AnalyticsManager.Instance.SendAnalytics(eventName, eventParams);
        } else {
            // A later pending event with the same name replaces this one.
            GlobalObjectLoader.m_pendingOm[eventName] = eventParams;
        }
    }

}
