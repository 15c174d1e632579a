/*
 * Reads cause dictionaries stored in the shared Database under keys "causes/" plus an id. getCause
 * fetches one cause. searchCause scans every key with that prefix and keeps the entries
 * Database.matches accepts for the query. getCauses is a search with a null query.
 */
using System.Collections.Generic;

namespace SeldeVik.Internal
{
	/// <summary>
	/// The rules' "cause_eng": the causes users support, as stored from the server's summaries.
	/// </summary>
	public class CauseEng
	{
		private Database db;

		public CauseEng(Database db)
		{
			this.db = db;
		}

		public Dictionary<string, object> getCause(string causeId)
		{
			return db.getObject("causes/" + causeId) as Dictionary<string, object>;
		}

		public List<Dictionary<string, object>> getCauses()
		{
			return searchCause(null);
		}

		public List<Dictionary<string, object>> searchCause(Dictionary<string, object> query)
		{
			List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
			foreach (string k in db.keysWithPrefix("causes/")) {
				Dictionary<string, object> c = db.getObject(k) as Dictionary<string, object>;
				// Entries that are not dictionaries are skipped before matching.
				if (c != null && Database.matches(c, query)) {
					res.Add(c);
				}
			}
			return res;
		}
	}
}
