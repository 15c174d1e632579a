using System.Collections.Generic;

namespace SeldeVik.Internal
{
	/// <summary>
	/// The rules' "user_eng": users, their support, settings, experiment groups, collections,
	/// achievements and friends, read from the Database. Lists are never null.
	/// </summary>
	public class UserEng
	{
		private Database db;

		public UserEng(Database db)
		{
			this.db = db;
		}

		/// <summary>
		/// The signed-in user's record (it always holds "userId"), or null when nobody is signed in.
		/// </summary>
		public Dictionary<string, object> getCurrentUser()
		{
			string userId = db.getObject("currentUserId") as string;
			if (userId == null) {
				return null;
			}
			Dictionary<string, object> user = getUser(userId);
			if (user == null || !user.ContainsKey("userId")) {
				user = new Dictionary<string, object>(user ?? new Dictionary<string, object>());
				user["userId"] = userId;
			}
			return user;
		}

		public object getCurrentUserStatus()
		{
			return db.getObject("userStatus");
		}

		public Dictionary<string, object> getUser(string userId)
		{
			return db.getObject("users/" + userId) as Dictionary<string, object>;
		}

		public object getUserCollection(string userId, string collId)
		{
			return db.getObject("collections/" + userId + "/" + collId);
		}

		public List<Dictionary<string, object>> getUserAchievement(string userId)
		{
			return Database.dictList(db.getObject("achievements/" + userId));
		}

		public List<Dictionary<string, object>> getUserFriends(string userId)
		{
			return Database.dictList(db.getObject("friends/" + userId));
		}

		/// <summary>
		/// Support records ({userId, causeId, gameId, kp}) that match the query; they are those of
		/// the query's userId, else of the current user.
		/// </summary>
		public List<Dictionary<string, object>> getSupports(Dictionary<string, object> query)
		{
			string userId = query != null && query.ContainsKey("userId") ? query["userId"] as string : db.getObject("currentUserId") as string;
			List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
			foreach (Dictionary<string, object> s in Database.dictList(db.getObject("supports/" + userId))) {
				if (Database.matches(s, query)) {
					res.Add(s);
				}
			}
			return res;
		}

		/// <summary>
		/// The user's settings of the query's gameId, or of every game as {gameId: settings}.
		/// </summary>
		public Dictionary<string, object> getUserSettings(string userId, Dictionary<string, object> query)
		{
			if (query != null && query.ContainsKey("gameId")) {
				return db.getObject("settings/" + userId + "/" + query["gameId"]) as Dictionary<string, object>;
			}
			string prefix = "settings/" + userId + "/";
			Dictionary<string, object> res = new Dictionary<string, object>();
			foreach (string k in db.keysWithPrefix(prefix)) {
				res[k.Substring(prefix.Length)] = db.getObject(k);
			}
			return res;
		}

		public object getUserSetting(string userId, string gameId, string name)
		{
			Dictionary<string, object> settings = db.getObject("settings/" + userId + "/" + gameId) as Dictionary<string, object>;
			object v;
			return settings != null && settings.TryGetValue(name, out v) ? v : null;
		}

		/// <summary>
		/// Stores the value; a setting of the current user in this game also goes to the server,
		/// through the user manager on the main thread.
		/// </summary>
		public object setUserSetting(string userId, string gameId, string name, object value)
		{
			storeUserSetting(userId, gameId, name, value);
			BratazoEngine engine = BratazoEngine.instance;
			UserStatus us = engine.userManager == null ? null : engine.userManager.getUserStatus();
			if (us != null && us.userId == userId && gameId == engine.BratazoAppId) {
				engine.executeOnMainThread(() => engine.userManager.setUserSetting(name, value, null));
			}
			return value;
		}

		public void storeUserSetting(string userId, string gameId, string name, object value)
		{
			string key = "settings/" + userId + "/" + gameId;
			Dictionary<string, object> settings = db.getObject(key) as Dictionary<string, object>;
			settings = settings == null ? new Dictionary<string, object>() : new Dictionary<string, object>(settings);
			settings[name] = value;
			db.setObject(key, settings);
		}

		/// <summary>
		/// The user's experiment groups; only whole records {gameId, expName, egName} are given.
		/// </summary>
		public List<Dictionary<string, object>> getUserExpGroups(string userId)
		{
			List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
			foreach (Dictionary<string, object> g in Database.dictList(db.getObject("expGroups/" + userId))) {
				if (g.ContainsKey("gameId") && g["gameId"] != null && g.ContainsKey("expName") && g["expName"] != null && g.ContainsKey("egName") && g["egName"] is string) {
					res.Add(g);
				}
			}
			return res;
		}
	}
}
