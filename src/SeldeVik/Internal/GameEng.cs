/*
 * Reads game dictionaries stored in the shared Database under "games/" plus an id. getGames
 * returns every entry under that prefix that is a dictionary, with no filter.
 */
using System.Collections.Generic;

namespace SeldeVik.Internal
{
	/// <summary>
	/// The rules' "game_eng": the games known from the server's summaries.
	/// </summary>
	public class GameEng
	{
		private Database db;

		public GameEng(Database db)
		{
			this.db = db;
		}

		public Dictionary<string, object> getGame(string gameId)
		{
			// The as cast gives null for an entry that is not a dictionary.
			return db.getObject("games/" + gameId) as Dictionary<string, object>;
		}

		public List<Dictionary<string, object>> getGames()
		{
			List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
			foreach (string k in db.keysWithPrefix("games/")) {
				Dictionary<string, object> g = db.getObject(k) as Dictionary<string, object>;
				if (g != null) {
					res.Add(g);
				}
			}
			return res;
		}
	}
}
