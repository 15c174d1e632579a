// Stand-in for the Google Play Games plugin (namespaces GooglePlayGames, GooglePlayGames.BasicApi): never signed in.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform s_instance;

        public static PlayGamesPlatform Instance { get { return s_instance ?? (s_instance = new PlayGamesPlatform()); } }

        public ILocalUser localUser { get; } = new NeverSignedInUser();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) { s_instance = new PlayGamesPlatform(); }

        /// <summary>Makes Play Games the platform behind Social.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void SignOut() { }

        /// <summary>No one is signed in, so there is no id token: the callback gets null.</summary>
        public void GetIdToken(Action<string> idTokenCallback) { if (idTokenCallback != null) idTokenCallback(null); }
    }
}
