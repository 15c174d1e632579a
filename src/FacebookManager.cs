/*
 * Wraps the Facebook SDK calls the game makes, handing each answer to a callback the caller
 * supplies. GetFriends is meant to be passed as the callback of a friends graph request.
 * GetCurrentPermissions is a coroutine that waits until its own request has answered. fbFriends,
 * m_permissions and m_friendsLoaded are state shared by these methods: GetFriends rebuilds the
 * list, GetFriendPicture indexes into it, and Logout and DestroyFriends clear it along with the
 * GameObjects hung off each friend. CheckForPermission prefers the list read by
 * GetCurrentPermissions and falls back to the access token's permissions.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// The game's side of the Facebook SDK: login, the player's friends and their pictures, the
/// permissions granted, and the app events sent. fbFriends stays null until a friends list
/// is asked for.
/// </summary>
public class FacebookManager : MonoBehaviour {

    /// <summary>
    /// One entry per friend. GetFriends sets only the id, the name and the fans carried over from
    /// the previous list. DestroyFriends destroys the two GameObjects.
    /// </summary>
    public class FacebookFriends
    {
        public string m_id;
        public string m_name;
        public long m_fans;
        public int m_rank;
        public GameObject m_fameMapPerson;
        public GameObject m_facebookLeaderboardContent;
    }

    /// <summary>
    /// Only these read permissions are asked for at login. RequestPublish checks for
    /// publish_actions separately.
    /// </summary>
    static readonly string[] s_readPermissions = { "public_profile", "user_friends" };
    /// <summary>
    /// Appended to a graph path ("/me" or "/" plus a friend id), so the answer carries a 128 by 128
    /// square picture in the result's Texture.
    /// </summary>
    const string k_pictureQuery = "/picture?type=square&width=128&height=128";

    public List<FacebookFriends> fbFriends;
    /// <summary>
    /// This class only ever writes false to it, in GetFriends and in DestroyFriends.
    /// </summary>
    public bool m_friendsLoaded;
    /// <summary>
    /// Destroyed by DestroyFriends together with the friends' own objects.
    /// </summary>
    public GameObject m_playerFBLContent;
    /// <summary>
    /// Null before GetCurrentPermissions has succeeded and again after Logout; while it is null,
    /// CheckForPermission reads the access token instead.
    /// </summary>
    public List<string> m_permissions;

    public void Login(Action onLogin)
    {
        // The callback tests FB.IsLoggedIn rather than the result, so onLogin runs only when a
        // session actually exists afterwards.
        FB.LogInWithReadPermissions(s_readPermissions, result =>
        {
            if (FB.IsLoggedIn)
            {
                onLogin();
            }
            else
            {
                // A cancelled login is reported as "cancelled"; any other failure is reported by
                // its error text.
                Debug.Log("Facebook login did not complete: " + (result.Cancelled ? "cancelled" : result.Error));
            }
        });
    }

    public void Logout()
    {
        FB.LogOut();
        // Destroys the friends' GameObjects and sets fbFriends back to null, so a later login
        // starts with no fans to carry over.
        DestroyFriends();
        m_permissions = null;
        // Stores 0 under the FBLoggedIn key in PlayerPrefs, which keeps the value across sessions.
        PlayerPrefs.SetInt("FBLoggedIn", 0);
    }

    public string GetUserId()
    {
        // Null when there is no session.
        return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null;
    }

    /// <summary>
    /// Replaces the friends list with the graph answer (empty when the request failed), keeping the
    /// fans already looked up for a friend, with the most fans first as the fame map reads it.
    /// </summary>
    public void GetFriends(IGraphResult result)
    {
        // The previous list is kept only to carry fans over; on the first call, or after
        // DestroyFriends, it is empty.
        List<FacebookFriends> known = fbFriends ?? new List<FacebookFriends>();
        fbFriends = new List<FacebookFriends>();
        m_friendsLoaded = false;
        object data = null;
        // TryGetValue is tested last, so data is read only when a dictionary exists. Any failure
        // leaves fbFriends as a new empty list, never null.
        if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null || !result.ResultDictionary.TryGetValue("data", out data))
        {
            Debug.Log("Facebook friends request failed: " + result.Error);
            return;
        }

        // data is cast to a list of dictionaries with "id" and "name" keys; an answer of any other
        // shape throws InvalidCastException or KeyNotFoundException.
        foreach (object entry in (List<object>)data)
        {
            var friend = (Dictionary<string, object>)entry;
            // A friend not found in the previous list starts at 0 fans.
            FacebookFriends before = known.Find(f => f.m_id == (string)friend["id"]);
            fbFriends.Add(new FacebookFriends { m_id = (string)friend["id"], m_name = (string)friend["name"], m_fans = before != null ? before.m_fans : 0 });
        }
        // Sorts by fans, highest first: fans of 5, 12 and 0 come out as 12, 5, 0. List.Sort is not
        // stable, so friends with equal fans can come out in either order.
        fbFriends.Sort((x, y) => y.m_fans.CompareTo(x.m_fans));
    }

    /// <summary>
    /// Ends once the permissions have been read; m_permissions stays null if the request fails.
    /// </summary>
    public IEnumerator GetCurrentPermissions()
    {
        // Captured by the callback; the loop below polls it once per frame.
        bool answered = false;
        FB.API("/me/permissions", HttpMethod.GET, result =>
        {
            // Set before the checks, so the coroutine also ends when the request fails.
            answered = true;
            object data;
            if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null || !result.ResultDictionary.TryGetValue("data", out data))
            {
                // On failure the previous m_permissions is left as it is.
                return;
            }

            // Replaced by a new list only on success. For example, public_profile "granted" and
            // user_friends "declined" give ["public_profile"].
            m_permissions = new List<string>();
            foreach (object entry in (List<object>)data)
            {
                var permission = (Dictionary<string, object>)entry;
                if ((string)permission["status"] == "granted")
                {
                    m_permissions.Add((string)permission["permission"]);
                }
            }
        });

        // Yields one frame at a time until the callback has run. If the callback runs before API
        // returns, the loop never yields.
        while (!answered)
        {
            yield return null;
        }
    }

    public bool CheckForPermission(string permission)
    {
        // The list read by GetCurrentPermissions, once present, is used instead of the token, even
        // if the token's permissions have since changed.
        if (m_permissions != null)
        {
            return m_permissions.Contains(permission);
        }
        AccessToken token = AccessToken.CurrentAccessToken;
        // No token, or a token without permissions, gives false. The permissions are copied into a
        // list only to call Contains on them.
        return token != null && token.Permissions != null && new List<string>(token.Permissions).Contains(permission);
    }

    public void DestroyFriends()
    {
        if (fbFriends != null)
        {
            foreach (FacebookFriends friend in fbFriends)
            {
                if (friend.m_fameMapPerson != null)
                {
                    // Unity's Destroy takes effect at the end of the frame, so these objects still
                    // exist during the rest of this frame.
                    Destroy(friend.m_fameMapPerson);
                }
                if (friend.m_facebookLeaderboardContent != null)
                {
                    Destroy(friend.m_facebookLeaderboardContent);
                }
            }
        }
        if (m_playerFBLContent != null)
        {
            Destroy(m_playerFBLContent);
        }
        // Set back to null rather than emptied, so the next GetFriends has no previous fans to
        // keep.
        fbFriends = null;
        m_friendsLoaded = false;
    }

    public void GetProfilePicture(Action<Texture2D> onPicture)
    {
        FB.API("/me" + k_pictureQuery, HttpMethod.GET, result =>
        {
            // With no texture the callback is never called, so a caller must not wait on it.
            if (result.Texture != null)
            {
                onPicture(result.Texture);
            }
        });
    }

    public void GetFriendPicture(Action<Texture2D, int> onPicture, int index)
    {
        // fbFriends must be non-null and index in range when this is called. The index is passed
        // back so the caller can match each picture to its friend, whatever order the answers
        // arrive in.
        FB.API("/" + fbFriends[index].m_id + k_pictureQuery, HttpMethod.GET, result =>
        {
            if (result.Texture != null)
            {
                onPicture(result.Texture, index);
            }
        });
    }

    /// <summary>
    /// Posts the player's fans as their score; without the publish permission it calls
    /// onNoPermission instead, so the caller can ask for it.
    /// </summary>
    public void RequestPublish(long fans, Action onNoPermission)
    {
        if (!CheckForPermission("publish_actions"))
        {
            onNoPermission();
            return;
        }

        // The score is sent as a form field holding the decimal text of fans.
        var scoreData = new Dictionary<string, string> { { "score", fans.ToString() } };
        FB.API("/me/scores", HttpMethod.POST, result =>
        {
            // A successful post is silent; only errors are logged.
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.Log("Facebook score post failed: " + result.Error);
            }
        }, scoreData);
    }

    public void LogCompletedTutorialEvent(string contentId, bool success)
    {
        // Success is sent as the string "1" or "0", not as a bool.
        var parameters = new Dictionary<string, object>
        {
            { AppEventParameterName.ContentID, contentId },
            { AppEventParameterName.Success, success ? "1" : "0" }
        };
        // A null valueToSum means the event carries no value to be summed.
        FB.LogAppEvent(AppEventName.CompletedTutorial, null, parameters);
    }
}
