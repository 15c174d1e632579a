using System.Collections.Generic;

namespace SeldeVik
{
	/// <summary>
	/// Who the user is to the SDK. status is "unauthenticated" until the server has signed the
	/// device in, then "authenticated"; only then are events sent to the server. kps counts all
	/// karma points, kpsInGame those earned in this game; settings are the user's settings for
	/// this game.
	/// </summary>
	public class UserStatus : BratazoObject
	{
		public const string AUTHENTICATED = "authenticated";
		public const string UNAUTHENTICATED = "unauthenticated";

		public string userId;
		public string userName;
		public string email;
		public string status = UNAUTHENTICATED;
		public int kps;
		public int kpsInGame;
		public Dictionary<string, object> settings = new Dictionary<string, object>();

		public bool isAuthenticated()
		{
			return status == AUTHENTICATED && userId != null;
		}

		public Dictionary<string, object> toDict()
		{
			return new Dictionary<string, object> {
				{"userId", userId},
				{"userName", userName},
				{"email", email},
				{"status", status},
				{"kps", kps},
				{"kpsInGame", kpsInGame},
				{"settings", settings == null ? new Dictionary<string, object>() : new Dictionary<string, object>(settings)}
			};
		}

		public static UserStatus fromDict(Dictionary<string, object> d)
		{
			UserStatus us = d == null ? null : (UserStatus) Deserializer.instantiateFromData(typeof(UserStatus), d);
			if (us == null) {
				us = new UserStatus();
			}
			if (us.settings == null) {
				us.settings = new Dictionary<string, object>();
			}
			return us;
		}
	}
}
