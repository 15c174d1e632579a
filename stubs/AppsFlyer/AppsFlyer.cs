// Stand-in for the AppsFlyer attribution SDK (static AppsFlyer class): plain; tracked events are kept and logged, no attribution ever arrives.
using System.Collections.Generic;

public static class AppsFlyer
{
    /// <summary>Every event given to trackRichEvent, in order (nothing is sent).</summary>
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public static void init(string devKey, string callbackObjectName) { }
    public static void setAppID(string appId) { }
    public static void setCustomerUserID(string id) { }

    /// <summary>No device id here: null.</summary>
    public static string getAppsFlyerId() { return null; }

    /// <summary>No conversion data exists, so the named callbacks are never called.</summary>
    public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod) { }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, eventValues));
        UnityEngine.Debug.Log("AppsFlyer event tracked: " + eventName);
    }
}
