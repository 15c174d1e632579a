// Stand-in for the Facebook SDK (namespace Facebook.Unity): never signed in; login and Graph API calls answer at once with an error; app events and purchases are recorded.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }

    public interface IGraphResult : IResult { Texture2D Texture { get; } }

    public class AccessToken
    {
        /// <summary>Nobody signs in here, so there is never a token.</summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class AppEventName
    {
        public const string CompletedTutorial = "fb_mobile_tutorial_completion";
    }

    public static class AppEventParameterName
    {
        public const string ContentID = "fb_content_id";
        public const string Success = "fb_success";
    }

    public static class FB
    {
        const string k_unavailable = "Facebook sign-in is not available";

        class ErrorResult : ILoginResult, IGraphResult
        {
            public string Error { get { return k_unavailable; } }
            public IDictionary<string, object> ResultDictionary { get { return null; } }
            public bool Cancelled { get { return false; } }
            public AccessToken AccessToken { get { return null; } }
            public Texture2D Texture { get { return null; } }
        }

        public static bool IsLoggedIn { get { return false; } }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (callback != null) callback(new ErrorResult());
        }

        public static void LogOut() { }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (callback != null) callback(new ErrorResult());
        }

        /// <summary>Every app event given to LogAppEvent, in order (nothing is sent).</summary>
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> LoggedAppEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

        /// <summary>Every purchase given to LogPurchase, in order (nothing is sent).</summary>
        public static readonly List<KeyValuePair<float, string>> LoggedPurchases = new List<KeyValuePair<float, string>>();

        /// <summary>
        /// valueToSum is ignored here, whereas the Facebook SDK sends it with the event.
        /// </summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            LoggedAppEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(logEvent, parameters));
            Debug.Log("Facebook app event logged: " + logEvent);
        }

        /// <summary>
        /// parameters are dropped here, whereas the Facebook SDK sends them with the purchase.
        /// </summary>
        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null)
        {
            LoggedPurchases.Add(new KeyValuePair<float, string>(logPurchase, currency));
            Debug.Log("Facebook purchase logged: " + logPurchase + " " + currency);
        }
    }
}
