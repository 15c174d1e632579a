using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SeldeVik.Internal;
using SeldeVik.MiniJSON;
using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// The SDK's local key-value store of plain JSON values (dictionaries, lists, strings,
	/// numbers), saved to bratazo/database.json under Application.persistentDataPath after every
	/// change. The rules read it through the *_eng engines. Keys: "currentUserId",
	/// "userStatus", "deviceCredentials", "users/ID", "supports/USER", "settings/USER/GAME",
	/// "expGroups/USER", "causes/ID", "games/ID", "images/NAME", "collections/USER/COLL",
	/// "achievements/USER", "friends/USER". Access is locked, as the local server's thread may read
	/// it.
	/// </summary>
	public class Database : EngineComponent
	{
		public const string FILE_NAME = "database.json";

		public UserEng userEng;
		public ExpEng expEng;
		public CauseEng causeEng;
		public GameEng gameEng;

		private Dictionary<string, object> store;

		/// <summary>
		/// Loads the saved store. It reports ready on the engine's next frame, once the engine
		/// holds it, because readiness makes the engine read the database.
		/// </summary>
		public Database() : base("Database")
		{
			userEng = new UserEng(this);
			expEng = new ExpEng(this);
			causeEng = new CauseEng(this);
			gameEng = new GameEng(this);
			store = Json.Deserialize(DataManager.readDataFile(FILE_NAME) ?? "null") as Dictionary<string, object>;
			if (store == null) {
				store = new Dictionary<string, object>();
			}
			BratazoEngine.instance.executeOnMainThread(componentReady);
		}

		public object getObject(object key)
		{
			string k = key as string;
			if (k == null) {
				return null;
			}
			lock (store) {
				object v;
				return store.TryGetValue(k, out v) ? v : null;
			}
		}

		public void setObject(string key, object value)
		{
			lock (store) {
				if (value == null) {
					store.Remove(key);
				} else {
					store[key] = toPlain(value);
				}
				DataManager.writeDataFile(FILE_NAME, Json.Serialize(store));
			}
		}

		public List<string> keysWithPrefix(string prefix)
		{
			List<string> res = new List<string>();
			lock (store) {
				foreach (string k in store.Keys) {
					if (k.StartsWith(prefix, StringComparison.Ordinal)) {
						res.Add(k);
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Tells the engine that the stored data changed (it re-reads the user's bratazoMode).
		/// </summary>
		public void changed()
		{
			componentReady();
		}

		/// <summary>
		/// The URL of an image: a name that is already a URL or a path is kept, a name stored under
		/// "images/NAME" is looked up, any other is served by the server at /bratazo/images/NAME.
		/// </summary>
		public string getImage(string name)
		{
			if (name == null || name.Contains("://") || name.StartsWith("/")) {
				return name;
			}
			string url = getObject("images/" + name) as string;
			return url ?? Server.serverAddress() + "/bratazo/images/" + Uri.EscapeDataString(name);
		}

		/// <summary>
		/// Turns a value into plain JSON values: BratazoObjects become dictionaries of their public
		/// fields (null fields left out), lists become List&lt;object&gt;, dictionaries
		/// Dictionary&lt;string, object&gt;.
		/// </summary>
		public static object toPlain(object o)
		{
			if (o == null || o is string || o.GetType().IsPrimitive || o is decimal) {
				return o;
			}
			if (o is IDictionary) {
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (DictionaryEntry e in (IDictionary) o) {
					d[e.Key.ToString()] = toPlain(e.Value);
				}
				return d;
			}
			if (o is IList) {
				List<object> l = new List<object>();
				foreach (object e in (IList) o) {
					l.Add(toPlain(e));
				}
				return l;
			}
			if (o is BratazoObject) {
				Dictionary<string, object> d = new Dictionary<string, object>();
				foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
					object v = f.GetValue(o);
					if (v != null) {
						d[f.Name] = toPlain(v);
					}
				}
				return d;
			}
			return o.ToString();
		}

		/// <summary>
		/// The dictionaries of a stored list; never null.
		/// </summary>
		public static List<Dictionary<string, object>> dictList(object o)
		{
			List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
			IList l = o as IList;
			if (l != null) {
				foreach (object e in l) {
					if (e is Dictionary<string, object>) {
						res.Add((Dictionary<string, object>) e);
					}
				}
			}
			return res;
		}

		/// <summary>
		/// True when every key of the query is in d with an equal value (numbers compare by value);
		/// a null query matches everything.
		/// </summary>
		public static bool matches(Dictionary<string, object> d, Dictionary<string, object> query)
		{
			if (query == null) {
				return true;
			}
			foreach (KeyValuePair<string, object> kv in query) {
				object v;
				if (!d.TryGetValue(kv.Key, out v)) {
					return false;
				}
				if (v == null || kv.Value == null) {
					if (v != kv.Value) {
						return false;
					}
				} else if (!v.Equals(kv.Value) && v.ToString() != kv.Value.ToString()) {
					return false;
				}
			}
			return true;
		}
	}
}
