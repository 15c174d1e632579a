using System;
using System.Collections;
using System.Collections.Generic;
using SeldeVik.MiniJSON;
using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// The user's identity. The device signs in with credentials of its own (authority "device", a
	/// random identity and secret kept in the Database); the server makes a new anonymous user for
	/// unknown device credentials. An e-mail login links fresh device credentials to that user, and
	/// a logout drops them, so the next sign-in is a new anonymous user. After each sign-in the
	/// user's summary and experiment groups are stored in the Database and the game's settings are
	/// sent. Results of the popup actions (login, register, add account, logout) come back as events
	/// with the action's requestId, e.g. "loginSucceeded" or "loginFailed" with a "reason".
	/// </summary>
	public class UserManager : EngineComponent
	{
		public const int RETRY_SECONDS = 60;

		private UserStatus status;
		private UserManagerDelegate del = null;
		private bool retrying = false;

		private BratazoEngine engine { get { return BratazoEngine.instance; } }
		private Database db { get { return BratazoEngine.instance.database; } }
		private DataManager dm { get { return BratazoEngine.instance.dm; } }
		private string gameId { get { return BratazoEngine.instance.BratazoAppId; } }

		public UserManager() : base("UserManager")
		{
			status = UserStatus.fromDict(db.getObject("userStatus") as Dictionary<string, object>);
		}

		public void init(UserManagerDelegate d)
		{
			del = d;
			authenticate();
		}

		public UserStatus getUserStatus()
		{
			return status;
		}

		public string getUserStatusAsJson()
		{
			return Json.Serialize(status.toDict());
		}

		/// <summary>
		/// The user's group in the named experiment of this game, from the stored groups.
		/// </summary>
		public string getExpGroupByName(string name)
		{
			if (status.userId == null) {
				return null;
			}
			foreach (Dictionary<string, object> g in db.userEng.getUserExpGroups(status.userId)) {
				if (name.Equals(g["expName"]) && object.Equals(g["gameId"], gameId)) {
					return g["egName"] as string;
				}
			}
			return null;
		}

		public void addKp(int kp)
		{
			status.kps += kp;
			save();
		}

		public void addKpInGame(int kp)
		{
			status.kpsInGame += kp;
			save();
		}

		private void save()
		{
			db.setObject("userStatus", status.toDict());
		}

		private Dictionary<string, object> deviceCredentials(bool renew)
		{
			Dictionary<string, object> c = db.getObject("deviceCredentials") as Dictionary<string, object>;
			if (c == null || renew) {
				c = new Dictionary<string, object> {
					{"identity", Guid.NewGuid().ToString("N")}, {"secret", Guid.NewGuid().ToString("N")}
				};
				db.setObject("deviceCredentials", c);
			}
			Credentials cred = new Credentials { type = "external", authority = "device", identity = (string) c["identity"], secret = (string) c["secret"] };
			return cred.toDict();
		}

		/// <summary>
		/// Signs the device in. A user stored from an earlier run stays signed in while the server
		/// cannot be reached; without one, sign-in is tried again every RETRY_SECONDS.
		/// </summary>
		private void authenticate()
		{
			dm.login(deviceCredentials(false), delegate (KarmaDataResult<User> res) {
				if (res.status == "success" && res.data != null) {
					setUser(res.data);
				} else {
					Logger.debug("UserManager: sign-in failed: " + res.status + " " + res.reason, Logger.Priority.INFO);
					if (status.userId == null) {
						retryLater();
					}
				}
				if (!ready) {
					componentReady();
				}
				return null;
			});
		}

		private void retryLater()
		{
			MonoBehaviour runner = engine.embeddingScript;
			if (runner != null && !retrying) {
				retrying = true;
				runner.StartCoroutine(retry());
			}
		}

		private IEnumerator retry()
		{
			yield return new WaitForSecondsRealtime(RETRY_SECONDS);
			retrying = false;
			if (!status.isAuthenticated()) {
				authenticate();
			}
		}

		private void setUser(User u)
		{
			if (u.userId != status.userId) {
				status = new UserStatus();
			}
			status.userId = u.userId;
			status.userName = u.userName;
			status.kps = u.kp;
			status.status = UserStatus.AUTHENTICATED;
			db.setObject("users/" + u.userId, u);
			db.setObject("currentUserId", u.userId);
			save();
			if (del != null) {
				del.currentUserChanged();
			}
			syncFromServer(null);
		}

		/// <summary>
		/// Stores the user's summary (user, support with its causes and games, settings) and
		/// experiment groups, tells the Database it changed, then sends the game's user settings.
		/// </summary>
		private void syncFromServer(Func<KarmaDataResult<UserSummary>, object> cb)
		{
			string userId = status.userId;
			dm.getUserSummary(userId, delegate (KarmaDataResult<UserSummary> res) {
				if (res.status == "success" && res.data != null && userId == status.userId) {
					storeSummary(userId, res.data);
				}
				dm.getUserExpGroups(userId, delegate (KarmaDataResult<List<Dictionary<string, object>>> groups) {
					if (groups.status == "success" && groups.data != null && userId == status.userId) {
						db.setObject("expGroups/" + userId, groups.data);
					}
					db.changed();
					Dictionary<string, object> gs = del == null ? null : del.getUserSettings();
					if (gs != null && userId == status.userId) {
						dm.SetUserSettings(userId, gameId, gs, storeSettings);
					}
					return null;
				});
				if (cb != null) {
					cb(res);
				}
				return null;
			});
		}

		private void storeSummary(string userId, UserSummary s)
		{
			db.setObject("users/" + userId, new User { userId = s.userId, userName = s.userName, kp = s.kp, games = s.games, friends = s.friends, causes = s.causes, credentials = s.credentials });
			status.kps = s.kp;
			List<UserSupport> supports = new List<UserSupport>();
			foreach (UserSupport sup in s.support ?? new List<UserSupport>()) {
				if (sup.cause != null && sup.cause.causeId != null) {
					db.setObject("causes/" + sup.cause.causeId, sup.cause);
				}
				if (sup.game != null && sup.game.gameId != null) {
					db.setObject("games/" + sup.game.gameId, sup.game);
				}
				supports.Add(new UserSupport { userId = sup.userId, causeId = sup.causeId, gameId = sup.gameId, kp = sup.kp });
			}
			db.setObject("supports/" + userId, supports);
			if (s.achievements != null) {
				db.setObject("achievements/" + userId, s.achievements);
			}
			if (s.settings != null && s.settings.settings != null) {
				status.settings = new Dictionary<string, object>(s.settings.settings);
				db.setObject("settings/" + userId + "/" + gameId, s.settings.settings);
			}
			save();
		}

		private object storeSettings(KarmaDataResult<UserSettings> res)
		{
			if (res.status == "success" && res.data != null && res.data.settings != null && status.userId != null) {
				status.settings = new Dictionary<string, object>(res.data.settings);
				db.setObject("settings/" + status.userId + "/" + gameId, res.data.settings);
				save();
			}
			return null;
		}

		/// <summary>
		/// Sends an event with the requestId of the popup action, so the waiting popup gets it.
		/// </summary>
		private void report(string kind, string requestId, string reason)
		{
			BratazoEvent e = new BratazoEvent();
			e.dict = new Dictionary<string, object>();
			e.dict["kind"] = kind;
			if (reason != null) {
				e.dict["reason"] = reason;
			}
			if (requestId != null) {
				e.dict["requestId"] = requestId;
			}
			e.requestId = requestId;
			engine.sendEvent(e, null);
		}

		private static string failReason<T>(KarmaDataResult<T> res)
		{
			return res.reason ?? res.status;
		}

		/// <summary>
		/// Re-reads the user's summary (after the user changed the cause they support).
		/// </summary>
		public void updateUserSupport(Func<KarmaDataResult<UserSummary>, object> cb)
		{
			if (!status.isAuthenticated()) {
				if (cb != null) {
					cb(new KarmaDataResult<UserSummary>("fail", "notAuthenticated"));
				}
				return;
			}
			syncFromServer(cb);
		}

		public void loginUserWithEmailAndPassword(string email, string pwd, string requestId, Func<KarmaDataResult<User>, object> cb)
		{
			Credentials c = new Credentials { type = "emailPwd", identity = email, secret = pwd };
			dm.login(c.toDict(), delegate (KarmaDataResult<User> res) {
				if (res.status == "success" && res.data != null) {
					string userId = res.data.userId;
					dm.addCredentials(userId, deviceCredentials(true), null);
					setUser(res.data);
					status.email = email;
					save();
					report("loginSucceeded", requestId, null);
				} else {
					report("loginFailed", requestId, failReason(res));
				}
				if (cb != null) {
					cb(res);
				}
				return null;
			});
		}

		/// <summary>
		/// Forgets the user on this device and signs in again as a new anonymous user.
		/// </summary>
		public void logout(string requestId)
		{
			deviceCredentials(true);
			forgetUser();
			report("logoutSucceeded", requestId, null);
			authenticate();
		}

		private void forgetUser()
		{
			status = new UserStatus();
			db.setObject("currentUserId", null);
			save();
			if (del != null) {
				del.currentUserChanged();
			}
		}

		public void addEmailAndPassword(string email, string pwd, bool reportResult, string requestId, Func<KarmaDataResult<User>, object> cb)
		{
			Credentials c = new Credentials { type = "emailPwd", identity = email, secret = pwd };
			dm.addCredentials(status.isAuthenticated() ? status.userId : null, c.toDict(), delegate (KarmaDataResult<User> res) {
				bool ok = res.status == "success";
				if (ok) {
					status.email = email;
					save();
				}
				if (reportResult) {
					report(ok ? "addAccountSucceeded" : "addAccountFailed", requestId, ok ? null : failReason(res));
				}
				if (cb != null) {
					cb(res);
				}
				return null;
			});
		}

		public void registerUser(string userName, string email, string pwd, string requestId, Func<KarmaDataResult<User>, object> cb)
		{
			if (!status.isAuthenticated()) {
				report("registrationFailed", requestId, "notAuthenticated");
				if (cb != null) {
					cb(new KarmaDataResult<User>("fail", "notAuthenticated"));
				}
				return;
			}
			dm.register(status.userId, userName, email, pwd, delegate (KarmaDataResult<User> res) {
				if (res.status == "success" && res.data != null) {
					setUser(res.data);
					status.email = email;
					save();
					report("registrationSucceeded", requestId, null);
				} else {
					report("registrationFailed", requestId, failReason(res));
				}
				if (cb != null) {
					cb(res);
				}
				return null;
			});
		}

		/// <summary>
		/// Links an outside identity (Facebook, Google, the game's own account ...) to the user.
		/// </summary>
		public void addOauthIdentity(string identity, string authority, string displayName, string secret, string requestId, Func<KarmaDataResult<User>, object> cb)
		{
			Credentials c = new Credentials { type = "external", authority = authority, identity = identity, secret = secret };
			Dictionary<string, object> body = c.toDict();
			if (displayName != null) {
				body["name"] = displayName;
			}
			dm.addCredentials(status.isAuthenticated() ? status.userId : null, body, delegate (KarmaDataResult<User> res) {
				if (res.status != "success") {
					Logger.debug("UserManager.addOauthIdentity " + authority + ": " + failReason(res), Logger.Priority.INFO);
				}
				if (cb != null) {
					cb(res);
				}
				return null;
			});
		}

		/// <summary>
		/// Sets one of the user's settings for this game, here and on the server.
		/// </summary>
		public void setUserSetting(string key, object value, Func<KarmaDataResult<UserSettings>, object> cb)
		{
			status.settings[key] = value;
			save();
			if (status.userId != null) {
				db.userEng.storeUserSetting(status.userId, gameId, key, value);
			}
			Dictionary<string, object> settings = new Dictionary<string, object> { {key, value} };
			dm.SetUserSettings(status.isAuthenticated() ? status.userId : null, gameId, settings, delegate (KarmaDataResult<UserSettings> res) {
				storeSettings(res);
				if (cb != null) {
					cb(res);
				}
				return null;
			});
		}

		/// <summary>
		/// Forgets the user and the device credentials, then signs in afresh.
		/// </summary>
		public void resetStored()
		{
			db.setObject("deviceCredentials", null);
			forgetUser();
			authenticate();
		}
	}
}
