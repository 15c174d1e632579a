/*
 * Asks DeltaDNA's "LeagueType" engagement which league type to use once the device has network
 * access. It then switches the leaderboard type through GalvodorApiLeaderboard when the answer
 * differs from the one stored on PlayerProfile.
 */
using System.Collections;
using System.Collections.Generic;
using DeltaDNA;
using UnityEngine;
using Zenject;
using BRIBERO;

public class LeaderboardTypeManager : MonoBehaviour
{
    [Inject] private GalvodorApiLeaderboard m_galvodorApiLeaderboards;
    [Inject] private PlayerProfile m_playerProfile;

    private bool m_initialising;

    void Update()
    {        
        // m_initialising is set in Initialise and never cleared here, so only the first frame with
        // network access starts a request.
        if (m_initialising == false && Application.internetReachability != NetworkReachability.NotReachable)
        {
            StartCoroutine(Initialise());
        }
    }

    IEnumerator Initialise()
    {
        m_initialising = true;

        Engagement engagement = new Engagement("LeagueType");
        DDNA.Instance.RequestEngagement(engagement, response =>
        {
            string leagueToSet = null;
            // Reads parameters.leagueType from the response. leagueToSet stays null when the
            // response or either key is missing.
            if (response != null)
            {
                object parametersObj;
                if (response.TryGetValue("parameters", out parametersObj))
                {
                    var settingsParams = parametersObj as Dictionary<string, object>;
                    object leagueTypeData = 0;
                    if (settingsParams.TryGetValue("leagueType", out leagueTypeData))
                    {
                        leagueToSet = leagueTypeData.ToString();
                    }
                }
            }

            // Started from the response callback, so SetLeagueType runs after the engagement
            // answers and not inside Initialise.
            StartCoroutine(SetLeagueType(leagueToSet));
        });

        yield break;
    }

    private IEnumerator SetLeagueType(string leagueType)
    {
        // The type is sent only when it differs from the profile's LbType; both callbacks are
        // passed as null.
        if (leagueType != m_playerProfile.LbType)
        {
            yield return m_galvodorApiLeaderboards.StartCoroutine(m_galvodorApiLeaderboards.SetLeaderboardType(leagueType, null, null));
        }
    }
}
