// Stand-in for the DeltaDNA analytics SDK (namespace DeltaDNA): DDNA and its Singleton base.
// Plain: events are kept in a list and logged, not sent; engagements are recorded and answer at once with the
// parameters that the engage service's data file (Engage/engage.json beside the binaries) gives the
// decision point, none for one it doesn't list. A parameter value "file:NAME" names a file of that
// folder (the content the engage service points at) and is answered as its file:// URL; a file that itself
// names others so (a schedule naming its parameters) is answered as a copy with their file:// URLs in place.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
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

        /// <summary>Every engagement requested, in order.</summary>
        public readonly List<Engagement> RequestedEngagements = new List<Engagement>();

        static readonly string s_engageFolder = Path.Combine(AppContext.BaseDirectory, "Engage");

        Dictionary<string, object> Respond(Engagement engagement)
        {
            RequestedEngagements.Add(engagement);
            string file = Path.Combine(s_engageFolder, "engage.json");
            JObject points = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            var parameters = (points[engagement.DecisionPoint] as JObject ?? new JObject()).Properties().ToDictionary(p => p.Name, p => Value(p.Value));
            return new Dictionary<string, object> { { "parameters", parameters } };
        }

        static object Value(JToken token)
        {
            object value = ((JValue)token).Value;
            string text = value as string;
            return text != null && text.StartsWith("file:") ? FileUrl(text.Substring(5)) : value;
        }

        static string FileUrl(string name)
        {
            string path = Path.Combine(s_engageFolder, name);
            string content = File.Exists(path) ? File.ReadAllText(path) : "";
            if (content.Contains("\"file:"))
            {
                path = Path.Combine(Path.GetTempPath(), "engage-" + Environment.ProcessId + "-" + name);
                File.WriteAllText(path, Regex.Replace(content, "\"file:([^\"]+)\"", m => "\"" + FileUrl(m.Groups[1].Value) + "\""));
            }
            return new Uri(path).AbsoluteUri;
        }

        public void RequestEngagement(Engagement engagement, Action<Dictionary<string, object>> callback)
        {
            Dictionary<string, object> response = Respond(engagement);
            if (callback != null) callback(response);
        }

        public void RequestEngagement(Engagement engagement, Action<Engagement> onCompleted, Action<Exception> onError)
        {
            engagement.JSON = Respond(engagement);
            if (onCompleted != null) onCompleted(engagement);
        }
    }
}
