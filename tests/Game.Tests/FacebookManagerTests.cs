/*
 * Checks FacebookManager with hand-made graph answers: a login that never calls back, an error
 * answer that leaves no friends, a good answer sorted by fans, and the completed-tutorial event.
 * The manager is a component on a new GameObject inside a GameEnvironment.
 */
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

public class FacebookManagerTests
{
	/// <summary>
	/// A graph answer whose error and result dictionary the test sets; it is never cancelled and
	/// has no texture.
	/// </summary>
	class GraphResult : IGraphResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public bool Cancelled => false;
		public Texture2D Texture => null;
	}

	[Fact]
	public void Login_never_completes_and_friends_come_only_from_a_good_graph_answer()
	{
		using var env = new GameEnvironment();
		var facebook = new GameObject("Facebook").AddComponent<FacebookManager>();

		bool loggedIn = false;
		// The login callback is never called and the friends permission is not granted.
		facebook.Login(() => loggedIn = true);
		Assert.False(loggedIn);
		Assert.False(facebook.CheckForPermission("user_friends"));

		// An error answer leaves the list empty, not null.
		facebook.GetFriends(new GraphResult { Error = "expired" });
		Assert.Empty(facebook.fbFriends);

		var friends = new List<object>
		{
			new Dictionary<string, object> { { "id", "1" }, { "name", "Ann" } },
			new Dictionary<string, object> { { "id", "2" }, { "name", "Bo" } },
		};
		facebook.GetFriends(new GraphResult { ResultDictionary = new Dictionary<string, object> { { "data", friends } } });
		// With both friends at 0 fans, they keep the order of the answer.
		Assert.Equal(new[] { "Ann", "Bo" }, facebook.fbFriends.ConvertAll(f => f.m_name));
		// Fans looked up for a friend stay with a new answer, the most fans first.
		facebook.fbFriends[1].m_fans = 40;
		facebook.GetFriends(new GraphResult { ResultDictionary = new Dictionary<string, object> { { "data", friends } } });
		Assert.Equal(new[] { "Bo", "Ann" }, facebook.fbFriends.ConvertAll(f => f.m_name));
		// The fans set on the old entry carry over to the new one.
		Assert.Equal(40, facebook.fbFriends[0].m_fans);

		facebook.DestroyFriends();
		Assert.Null(facebook.fbFriends);

		facebook.LogCompletedTutorialEvent("Finished_FTUE", true);
		// A success of true is logged as the string "1".
		Assert.Equal("1", FB.LoggedAppEvents.Last(e => e.Key == AppEventName.CompletedTutorial).Value[AppEventParameterName.Success]);
	}
}
