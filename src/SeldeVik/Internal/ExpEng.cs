using System.Collections.Generic;

namespace SeldeVik.Internal
{
	/// <summary>
	/// The rules' "exp_eng": the experiment groups ({gameId, expName, egName}) users are in.
	/// </summary>
	public class ExpEng
	{
		private Database db;

		public ExpEng(Database db)
		{
			this.db = db;
		}

		public List<Dictionary<string, object>> getUserExpGroups(string userId)
		{
			return db.userEng.getUserExpGroups(userId);
		}

		/// <summary>
		/// The user's group in the experiment named expId (in this game first), or null.
		/// </summary>
		public Dictionary<string, object> getUserExpGroup(string userId, string expId)
		{
			Dictionary<string, object> found = null;
			foreach (Dictionary<string, object> g in getUserExpGroups(userId)) {
				if (expId != null && expId.Equals(g["expName"])) {
					if (found == null || BratazoEngine.instance.BratazoAppId == (g["gameId"] as string)) {
						found = g;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Every stored group of every user that matches the query; each result holds its userId.
		/// </summary>
		public List<Dictionary<string, object>> searchUserExpGroup(Dictionary<string, object> query)
		{
			List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
			foreach (string k in db.keysWithPrefix("expGroups/")) {
				string userId = k.Substring("expGroups/".Length);
				foreach (Dictionary<string, object> g in getUserExpGroups(userId)) {
					Dictionary<string, object> r = new Dictionary<string, object>(g);
					r["userId"] = userId;
					if (Database.matches(r, query)) {
						res.Add(r);
					}
				}
			}
			return res;
		}
	}
}
