// Stand-in for the engine's social API (UnityEngine.Social, UnityEngine.SocialPlatforms): the local user never signs in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    /// <summary>A user that is never signed in: Authenticate reports failure at once.</summary>
    class NeverSignedInUser : ILocalUser
    {
        public bool authenticated { get { return false; } }
        public void Authenticate(Action<bool> callback)
        {
            Debug.Log("Social stand-in: sign-in refused, the player stays signed out");
            if (callback != null) callback(false);
        }
    }

    class LocalPlatform : ISocialPlatform
    {
        public ILocalUser localUser { get; } = new NeverSignedInUser();
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform s_active;

        public static ISocialPlatform Active
        {
            get { return s_active ?? (s_active = new LocalPlatform()); }
            set { s_active = value; }
        }

        public static ILocalUser localUser { get { return Active.localUser; } }
    }
}
