// Stand-in for the DeltaDNA analytics SDK (namespace DeltaDNA): DDNA and its Singleton base.
// Plain: events are kept in a list and logged, not sent; engagements answer at once with an empty parameter set.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DeltaDNA
{
    /// <summary>Component singleton: the first access finds the component or makes a kept GameObject holding it.</summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<T>();
                    if (s_instance == null)
                    {
                        var go = new GameObject(typeof(T).Name);
                        s_instance = go.AddComponent<T>();
                        DontDestroyOnLoad(go);
                    }
                }
                return s_instance;
            }
        }
    }

    public class DDNA : Singleton<DDNA>
    {
        /// <summary>Every event given to RecordEvent, in order (nothing is uploaded).</summary>
        public readonly List<GameEvent> RecordedEvents = new List<GameEvent>();

        public string ClientVersion { get; set; }
        public bool HasStarted { get; private set; }
        public string UserID { get; private set; }

        public void StartSDK(string envKey, string collectURL, string engageURL) { StartSDK(envKey, collectURL, engageURL, null); }

        /// <summary>Starts with the given user id, or a new one for this run when none is given.</summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            UserID = !string.IsNullOrEmpty(userID) ? userID : UserID ?? Guid.NewGuid().ToString();
            HasStarted = true;
        }

        public void RecordEvent(GameEvent gameEvent)
        {
            if (gameEvent == null) return;
            RecordedEvents.Add(gameEvent);
            Debug.Log("DeltaDNA event recorded: " + gameEvent.Name + " " + MiniJSON.Json.Serialize(gameEvent.Parameters));
        }

        static Dictionary<string, object> EmptyResponse()
        {
            return new Dictionary<string, object> { { "parameters", new Dictionary<string, object>() } };
        }

        public void RequestEngagement(Engagement engagement, Action<Dictionary<string, object>> callback)
        {
            if (callback != null) callback(EmptyResponse());
        }

        public void RequestEngagement(Engagement engagement, Action<Engagement> onCompleted, Action<Exception> onError)
        {
            engagement.JSON = EmptyResponse();
            if (onCompleted != null) onCompleted(engagement);
        }
    }
}
