using System;
using System.Collections.Generic;
using System.IO;
using SeldeVik.MiniJSON;
using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// The SDK's data calls to the server, each answered as a KarmaDataResult. The last schedule
	/// received is kept in a data file, so a start without network still finds its rules package.
	/// </summary>
	public class DataManager
	{
		public const string SCHEDULE_FILE = "schedule.json";

		private Server server { get { return BratazoEngine.instance.server; } }
		private string gameId { get { return BratazoEngine.instance.BratazoAppId; } }

		public static string dataDirectory()
		{
			return Application.persistentDataPath + "/bratazo";
		}

		public static string readDataFile(string name)
		{
			string path = dataDirectory() + "/" + name;
			try {
				return File.Exists(path) ? File.ReadAllText(path) : null;
			} catch (Exception e) {
				Logger.debug("DataManager: cannot read " + path + ": " + e.Message);
				return null;
			}
		}

		public static void writeDataFile(string name, string text)
		{
			string path = dataDirectory() + "/" + name;
			try {
				Directory.CreateDirectory(dataDirectory());
				File.WriteAllText(path, text);
			} catch (Exception e) {
				Logger.debug("DataManager: cannot write " + path + ": " + e.Message);
			}
		}

		private static string esc(string s)
		{
			return Uri.EscapeDataString(s ?? string.Empty);
		}

		/// <summary>
		/// "success" without "data" reads as null data; an answer that does not fit T becomes an
		/// "error" result. The callback always runs.
		/// </summary>
		private static void deliver<T>(Dictionary<string, object> res, Func<KarmaDataResult<T>, object> cb)
		{
			KarmaDataResult<T> r;
			try {
				if ("success".Equals(res["status"]) && !res.ContainsKey("data")) {
					res["data"] = null;
				}
				r = new KarmaDataResult<T>(res);
			} catch (Exception e) {
				Logger.debug("DataManager: cannot read answer: " + e.Message);
				r = new KarmaDataResult<T>("error", "badResponse");
			}
			if (cb != null) {
				cb(r);
			}
		}

		private void call<T>(string method, string path, Dictionary<string, object> body, Func<KarmaDataResult<T>, object> cb)
		{
			server.call(method, path, body, delegate (Dictionary<string, object> res) { deliver(res, cb); });
		}

		private bool noUser<T>(string userId, Func<KarmaDataResult<T>, object> cb)
		{
			if (userId != null) {
				return false;
			}
			if (cb != null) {
				cb(new KarmaDataResult<T>("fail", "notAuthenticated"));
			}
			return true;
		}

		/// <summary>
		/// POST /bratazo/events. The server answers with the events that result, if any.
		/// </summary>
		public void sendEvent(Dictionary<string, object> evt, Func<KarmaDataResult<EventResult>, object> cb)
		{
			call("POST", "/bratazo/events", evt, delegate (KarmaDataResult<EventResult> r) {
				if (r.status == "success" && r.data == null) {
					r.data = new EventResult();
				}
				if (r.status == "success" && r.data.events == null) {
					r.data.events = new List<Dictionary<string, object>>();
				}
				return cb == null ? null : cb(r);
			});
		}

		/// <summary>
		/// GET /bratazo/games/{gameId}/schedule. When the server cannot be reached, the schedule
		/// saved from the last answer is used. Any answer without a schedule is a "fail".
		/// </summary>
		public void getSchedule(Func<KarmaDataResult<Schedule>, object> cb)
		{
			string path = "/bratazo/games/" + esc(gameId) + "/schedule?deviceId=" + esc(server.deviceId)
				+ "&platform=" + esc(Application.platform.ToString()) + "&sdkVersion=" + esc(BratazoVersion.shortVersion);
			server.call("GET", path, null, delegate (Dictionary<string, object> res) {
				if ("success".Equals(res["status"])) {
					writeDataFile(SCHEDULE_FILE, Json.Serialize(res));
				} else if ("networkError".Equals(res.ContainsKey("reason") ? res["reason"] : null)) {
					Dictionary<string, object> saved = Json.Deserialize(readDataFile(SCHEDULE_FILE) ?? "null") as Dictionary<string, object>;
					if (saved != null && saved.ContainsKey("status")) {
						Logger.debug("DataManager.getSchedule: offline, using the saved schedule", Logger.Priority.INFO);
						res = saved;
					}
				}
				deliver(res, delegate (KarmaDataResult<Schedule> r) {
					if (r.status != "success" || r.data == null || r.data.content == null) {
						r = new KarmaDataResult<Schedule>("fail", r.reason ?? "noSchedule");
					}
					return cb == null ? null : cb(r);
				});
			});
		}

		/// <summary>
		/// POST /bratazo/log, fire and forget.
		/// </summary>
		public void sendLogMessage(object msg)
		{
			UserStatus us = BratazoEngine.instance.userManager == null ? null : BratazoEngine.instance.userManager.getUserStatus();
			Dictionary<string, object> body = new Dictionary<string, object> {
				{"deviceId", server.deviceId}, {"gameId", gameId}, {"userId", us == null ? null : us.userId}, {"msg", msg}
			};
			server.call("POST", "/bratazo/log", body, null);
		}

		public void sendLogMessage(string msg)
		{
			sendLogMessage((object) msg);
		}

		/// <summary>
		/// PUT /bratazo/users/{userId}/settings/{gameId}: merges the given settings into the
		/// user's settings for that game; the answer holds all of them.
		/// </summary>
		public void SetUserSettings(string userId, string gameId, Dictionary<string, object> settings, Func<KarmaDataResult<UserSettings>, object> cb)
		{
			if (noUser(userId, cb)) {
				return;
			}
			Dictionary<string, object> body = new Dictionary<string, object> { {"settings", settings} };
			call("PUT", "/bratazo/users/" + esc(userId) + "/settings/" + esc(gameId), body, cb);
		}

		/// <summary>
		/// POST /bratazo/login with a credentials object (see Credentials.toDict) plus the device
		/// facts and gameId. Unknown device credentials make a new anonymous user.
		/// </summary>
		public void login(Dictionary<string, object> credentials, Func<KarmaDataResult<User>, object> cb)
		{
			Dictionary<string, object> body = Device.getDeviceInfo();
			foreach (KeyValuePair<string, object> kv in credentials) {
				body[kv.Key] = kv.Value;
			}
			body["gameId"] = gameId;
			call("POST", "/bratazo/login", body, cb);
		}

		/// <summary>
		/// POST /bratazo/register {userId, userName, email, password}: gives the current user a
		/// name and an e-mail login.
		/// </summary>
		public void register(string userId, string userName, string email, string password, Func<KarmaDataResult<User>, object> cb)
		{
			Dictionary<string, object> body = new Dictionary<string, object> {
				{"userId", userId}, {"userName", userName}, {"email", email}, {"password", password}, {"gameId", gameId}
			};
			call("POST", "/bratazo/register", body, cb);
		}

		/// <summary>
		/// POST /bratazo/users/{userId}/credentials with a credentials object: links another way of
		/// signing in to the user.
		/// </summary>
		public void addCredentials(string userId, Dictionary<string, object> credentials, Func<KarmaDataResult<User>, object> cb)
		{
			if (noUser(userId, cb)) {
				return;
			}
			call("POST", "/bratazo/users/" + esc(userId) + "/credentials", credentials, cb);
		}

		/// <summary>
		/// GET /bratazo/users/{userId}/summary?gameId=: the user with kp, support (each with its
		/// cause and game), settings and achievements.
		/// </summary>
		public void getUserSummary(string userId, Func<KarmaDataResult<UserSummary>, object> cb)
		{
			if (noUser(userId, cb)) {
				return;
			}
			call("GET", "/bratazo/users/" + esc(userId) + "/summary?gameId=" + esc(gameId), null, cb);
		}

		/// <summary>
		/// GET /bratazo/users/{userId}/expgroups: the experiment groups the user is in, each
		/// {gameId, expName, egName}.
		/// </summary>
		public void getUserExpGroups(string userId, Func<KarmaDataResult<List<Dictionary<string, object>>>, object> cb)
		{
			if (noUser(userId, cb)) {
				return;
			}
			call("GET", "/bratazo/users/" + esc(userId) + "/expgroups", null, cb);
		}
	}
}
