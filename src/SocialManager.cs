/*
 * Starts Google Play Games with a default configuration, makes it the active Social platform and
 * signs in the local user. On success, or if the user is already signed in, it starts a Google
 * link on the injected player profile.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Zenject;

public class SocialManager
{
    [Inject] private PlayerProfile playerProfile;

    public bool Initialised { get; private set; }

    public void Initialise()
    {
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();

        Social.localUser.Authenticate((bool success) =>
        {
            if (success || Social.localUser.authenticated)
            {
                playerProfile.SocialLinkBegin(LinkType.Google);
            }
        });
    }
}
