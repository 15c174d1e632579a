// Stand-in of the game's server: HTTP plumbing, request signatures, content files, analytics and the SDK's routes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

public class Req
{
	public string Method, Path, Body;
	public JToken Json;
	public Dictionary<string, string> Args = new Dictionary<string, string>();
	public Profile Me;
	public HttpListenerRequest Http;
	public string this[string key] => Args[key];
	public JToken J(string key) => Json is JObject o ? o[key] : null;
	public int I(string key, int or = 0) => (int?)J(key) ?? or;
	public float F(string key) => (float?)J(key) ?? 0;
	public string S(string key) => J(key)?.Type == JTokenType.String ? (string)J(key) : null;
	public JArray A(string key) => J(key) as JArray ?? new JArray();
}

public class Reply
{
	public int Status = 200;
	public byte[] Bytes;
	public string ContentType = "application/json";
	public Dictionary<string, string> Headers = new Dictionary<string, string>();
	public static Reply Of(JToken json, int status = 200) =>
		new Reply { Status = status, Bytes = Encoding.UTF8.GetBytes(json.ToString(Formatting.None)) };
}

// The game server stand-in. Start(prefix) listens with HttpListener; all state is in memory and
// readable (under Sync) by tests: Profiles, Buckets, AnalyticsEvents, ClientStats, SdkEvents ...
public partial class Server
{
	class Route { public string Method; public string[] Parts; public bool Auth; public Func<Req, Reply> Handle; }

	readonly List<Route> m_routes = new List<Route>();
	HttpListener m_listener;

	// Lock to hold while reading or changing the state from another thread.
	public readonly object Sync = new object();
	public ServerConfig Config = new ServerConfig();
	// Profiles by profile id.
	public readonly Dictionary<string, Profile> Profiles = new Dictionary<string, Profile>();
	public readonly Dictionary<string, Bucket> Buckets = new Dictionary<string, Bucket>();
	public readonly Dictionary<string, JObject> QualityReports = new Dictionary<string, JObject>();
	// Events POSTed by the native analytics library to /analytics.
	public readonly List<JObject> AnalyticsEvents = new List<JObject>();
	public int AnalyticsEventCount { get { lock (Sync) return AnalyticsEvents.Count; } }
	// Request statistics PUT to /analytics/client.
	public readonly List<JObject> ClientStats = new List<JObject>();
	public readonly Dictionary<string, SdkUser> SdkUsers = new Dictionary<string, SdkUser>();
	public readonly List<JToken> SdkEvents = new List<JToken>(), SdkLog = new List<JToken>();
	// Every request as "METHOD path status", in order.
	public readonly List<string> RequestLog = new List<string>();
	// Answers sent gzip-compressed, because the client asked for it.
	public int GzipReplies;
	// Folder served under /AssetBundles/... and /bratazo/(packages|images)/..., with the SDK's schedules and experiment groups; null serves none.
	public string ContentDir;
	// File that keeps the profiles, buckets and SDK users across runs, as the real server does; null keeps none.
	public string StateFile;
	public Action<string> Log;
	public string Prefix { get; private set; }

	public Server()
	{
		AddGameRoutes();
		AddSdkRoutes();
		Add("POST", "/analytics", false, r =>
		{
			foreach (JToken e in r.Json is JArray a ? (IEnumerable<JToken>)a : new[] { r.Json })
				if (e is JObject o) AnalyticsEvents.Add(o);
			return Reply.Of(new JObject { ["success"] = true });
		});
		Add("PUT", "/analytics/client", false, r =>
		{
			foreach (JToken s in (r.J("requests") as JArray) ?? new JArray()) if (s is JObject o) ClientStats.Add(o);
			return Ok();
		});
	}

	void Add(string method, string pattern, bool auth, Func<Req, Reply> handle) =>
		m_routes.Add(new Route { Method = method, Parts = pattern.Split('/', StringSplitOptions.RemoveEmptyEntries), Auth = auth, Handle = handle });

	/// <summary>Seconds that the server's clock is ahead of the machine's: a test moves it to a later day.</summary>
	public static int ClockOffset;
	public static int Now() => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockOffset;
	static Reply Ok(JObject more = null) { var o = new JObject { ["success"] = true }; if (more != null) o.Merge(more); return Reply.Of(o); }
	static Reply Fail(int status = 200, string why = null) => Reply.Of(new JObject { ["success"] = false, ["error"] = why }, status);

	public void Start(string prefix)
	{
		if (StateFile != null && File.Exists(StateFile))
		{
			JObject saved = JObject.Parse(File.ReadAllText(StateFile));
			foreach (var p in saved["Profiles"].ToObject<Dictionary<string, Profile>>()) Profiles[p.Key] = p.Value;
			foreach (var b in saved["Buckets"].ToObject<Dictionary<string, Bucket>>()) Buckets[b.Key] = b.Value;
			foreach (var u in saved["SdkUsers"].ToObject<Dictionary<string, SdkUser>>()) SdkUsers[u.Key] = u.Value;
		}
		Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
		m_listener = new HttpListener();
		m_listener.Prefixes.Add(Prefix);
		if (Prefix.Contains("//localhost:")) m_listener.Prefixes.Add(Prefix.Replace("//localhost:", "//127.0.0.1:"));
		m_listener.Start();
		Task.Run(Loop);
	}

	// Starts on a free localhost port and returns the base address without the final slash.
	public string StartOnFreePort()
	{
		for (int attempt = 0; ; attempt++)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			try { Start("http://localhost:" + port + "/"); return BaseUrl; }
			catch (HttpListenerException) when (attempt < 5) { }
		}
	}

	public string BaseUrl => Prefix?.TrimEnd('/');

	public void Stop()
	{
		try { m_listener?.Stop(); m_listener?.Close(); } catch (ObjectDisposedException) { }
		m_listener = null;
	}

	async Task Loop()
	{
		HttpListener listener = m_listener;
		while (listener != null && listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = await listener.GetContextAsync(); }
			catch (Exception) { return; }
			_ = Task.Run(() => Serve(ctx));
		}
	}

	void Serve(HttpListenerContext ctx)
	{
		Reply reply;
		var req = new Req { Method = ctx.Request.HttpMethod, Http = ctx.Request };
		try
		{
			byte[] raw;
			using (var ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); raw = ms.ToArray(); }
			req.Body = Encoding.UTF8.GetString(raw);
			string rawUrl = ctx.Request.RawUrl ?? "/";
			int queryStart = rawUrl.IndexOf('?');
			req.Path = queryStart < 0 ? rawUrl : rawUrl.Substring(0, queryStart);
			try { req.Json = string.IsNullOrWhiteSpace(req.Body) ? null : JToken.Parse(req.Body); } catch (JsonException) { req.Json = null; }
			lock (Sync)
			{
				reply = Dispatch(req, raw, queryStart < 0 ? string.Empty : rawUrl.Substring(queryStart));
				RequestLog.Add(req.Method + " " + req.Path + " " + reply.Status);
				if (StateFile != null && req.Method != "GET")
					File.WriteAllText(StateFile, JsonConvert.SerializeObject(new { Profiles, Buckets, SdkUsers }));
			}
		}
		catch (Exception e)
		{
			reply = Fail(500, e.GetType().Name + ": " + e.Message);
		}
		Log?.Invoke(req.Method + " " + req.Path + " -> " + reply.Status);
		try
		{
			ctx.Response.StatusCode = reply.Status;
			ctx.Response.ContentType = reply.ContentType;
			foreach (var h in reply.Headers) ctx.Response.Headers[h.Key] = h.Value;
			// Compressed when the client asks for gzip, as the real server's front does.
			if ((ctx.Request.Headers["Accept-Encoding"] ?? "").Contains("gzip"))
			{
				using var zipped = new MemoryStream();
				using (var gzip = new System.IO.Compression.GZipStream(zipped, System.IO.Compression.CompressionMode.Compress)) gzip.Write(reply.Bytes, 0, reply.Bytes.Length);
				reply.Bytes = zipped.ToArray();
				ctx.Response.Headers["Content-Encoding"] = "gzip";
				System.Threading.Interlocked.Increment(ref GzipReplies);
			}
			ctx.Response.ContentLength64 = reply.Bytes.Length;
			ctx.Response.OutputStream.Write(reply.Bytes, 0, reply.Bytes.Length);
			ctx.Response.Close();
		}
		catch (Exception) { }
	}

	Reply Dispatch(Req req, byte[] raw, string query)
	{
		// Inner empty segments stay: the SDK sends an empty game id as "/games//schedule".
		string[] parts = req.Path.TrimStart('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
		if (req.Method == "GET" && parts.Length > 0 && (parts[0] == "AssetBundles" || (parts[0] == "bratazo" && parts.Length > 2 && (parts[1] == "packages" || parts[1] == "images"))))
			return Content(parts);
		foreach (Route route in m_routes)
		{
			if (route.Method != req.Method || route.Parts.Length != parts.Length) continue;
			req.Args.Clear();
			bool match = true;
			for (int i = 0; i < parts.Length && match; i++)
			{
				if (route.Parts[i].StartsWith("{")) req.Args[route.Parts[i].Trim('{', '}')] = parts[i];
				else match = route.Parts[i] == parts[i];
			}
			if (!match) continue;
			if (route.Auth)
			{
				req.Me = Verify(req.Http, raw, req.Method, req.Path, query);
				if (req.Me == null) return Fail(401, "bad signature");
				if (req.Args.TryGetValue("p", out string p) && p != req.Me.ProfileId) return Fail(403, "not your profile");
			}
			return route.Handle(req);
		}
		return Fail(404, "no route");
	}

	// The client's scheme (GalvodorHeaderSign): a canonical request of method, path, query, the signed
	// headers as "name:value\n", their names and the body's SHA-256, signed with a key derived from
	// the profile's secret, the date and "xn_request".
	static readonly Regex s_auth = new Regex(@"^RALLARIX-HMAC-SHA256 Credential=([^/]*)/(\d{8})/xn_request, SignedHeaders=([^,]*), Signature=([0-9a-f]{64})$");

	Profile Verify(HttpListenerRequest http, byte[] body, string method, string path, string query)
	{
		Match m = s_auth.Match(http.Headers["XNAuthorisation"] ?? string.Empty);
		string pid = http.Headers["X-Profile"], longDate = http.Headers["x-xn-date"] ?? string.Empty;
		if (!m.Success || pid == null || !Profiles.TryGetValue(pid, out Profile prof) || prof.Id != m.Groups[1].Value) return null;
		if (!longDate.StartsWith(m.Groups[2].Value) || !DateTime.TryParseExact(longDate, "yyyyMMddTHHmmss", CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime date) || Math.Abs((DateTime.UtcNow - date).TotalMinutes) > 15)
			return null;
		string names = m.Groups[3].Value;
		string[] list = names.Split(';', StringSplitOptions.RemoveEmptyEntries);
		foreach (string need in new[] { "X-Profile", "X-RequestId", "x-xn-date" })
			if (!list.Contains(need, StringComparer.OrdinalIgnoreCase)) return null;
		var map = new StringBuilder();
		foreach (string n in list) map.Append(n).Append(':').Append(http.Headers[n]).Append('\n');
		string canonical = string.Join("\n", method, path, query, map.ToString(), names, Hex(SHA256.HashData(body)));
		string toSign = string.Join("\n", "RALLARIX-HMAC-SHA256", longDate, Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonical))));
		byte[] key = HMACSHA256.HashData(Encoding.UTF8.GetBytes("RALLARIX" + prof.Secret), Encoding.UTF8.GetBytes(m.Groups[2].Value));
		key = HMACSHA256.HashData(key, Encoding.UTF8.GetBytes("xn_request"));
		string sig = Hex(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(toSign)));
		return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(sig), Encoding.ASCII.GetBytes(m.Groups[4].Value)) ? prof : null;
	}

	static string Hex(byte[] b) => Convert.ToHexString(b).ToLowerInvariant();

	static string NewKey(int bytes) => Hex(RandomNumberGenerator.GetBytes(bytes));

	// Files of ContentDir; without one, an empty stage list for any .../stages.xml.
	Reply Content(string[] parts)
	{
		if (ContentDir != null && !parts.Any(p => p == ".." || p == "." || p.Contains('\\')))
		{
			string file = Path.Combine(new[] { Path.GetFullPath(ContentDir) }.Concat(parts).ToArray());
			if (File.Exists(file))
			{
				byte[] bytes = File.ReadAllBytes(file);
				var r = new Reply { Bytes = bytes, ContentType = file.EndsWith(".xml") ? "application/xml" : "application/octet-stream" };
				r.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(file).ToString("R");
				r.Headers["ETag"] = "\"" + Hex(SHA256.HashData(bytes)).Substring(0, 32) + "\"";
				return r;
			}
		}
		if (parts[0] == "AssetBundles" && parts.Length == 3 && parts[2] == "stages.xml")
			return new Reply { ContentType = "application/xml", Bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ArrayOfAvailableDownloadStage />") };
		return Fail(404, "no such file");
	}

	// ---- The SDK's remote service (src/SeldeVik/DataManager.cs): answers {status, data} ----

	static Reply Sdk(JToken data) => Reply.Of(new JObject { ["status"] = "success", ["data"] = data });
	static Reply SdkFail(string reason) => Reply.Of(new JObject { ["status"] = "fail", ["reason"] = reason });

	JObject SdkUserJson(SdkUser u) => new JObject
	{
		["userId"] = u.UserId, ["userName"] = u.UserName, ["kp"] = 0, ["games"] = new JArray(), ["friends"] = new JArray(), ["causes"] = new JArray(),
		["credentials"] = new JArray(u.Credentials.Select(c => new JObject { ["type"] = c["type"], ["authority"] = c["authority"], ["identity"] = c["identity"] }))
	};

	// The user holding credentials like c ({type, authority, identity}), and that credential.
	(SdkUser, JObject) FindSdk(JToken c)
	{
		JObject want = Cred(c);
		foreach (SdkUser u in SdkUsers.Values)
			foreach (JObject k in u.Credentials)
				if (new[] { "type", "authority", "identity" }.All(f => Str(k[f]) == Str(want[f]))) return (u, k);
		return (null, null);
	}

	static JObject Cred(JToken c) => (string)c["type"] == "emailPwd"
		? new JObject { ["type"] = "emailPwd", ["identity"] = c["email"], ["secret"] = c["password"] }
		: new JObject { ["type"] = c["type"], ["authority"] = c["authority"], ["identity"] = c["identity"], ["secret"] = c["secret"] };

	void AddSdkRoutes()
	{
		Add("POST", "/bratazo/events", false, r => { SdkEvents.Add(r.Json); return Sdk(new JObject { ["events"] = new JArray() }); });
		Add("POST", "/bratazo/log", false, r => { SdkLog.Add(r.Json); return Sdk(null); });
		Add("GET", "/bratazo/games/{g}/schedule", false, r => (Config.SdkSchedule ?? ContentJson("bratazo", "games", r["g"], "schedule.json")) is JToken s ? Sdk(s) : SdkFail("noSchedule"));
		Add("POST", "/bratazo/login", false, r =>
		{
			JToken c = r.Json ?? new JObject();
			(SdkUser u, JObject known) = FindSdk(c);
			if (u != null && Str(known["secret"]) != Str(Cred(c)["secret"])) return SdkFail("invalidCredentials");
			if (u == null)
			{
				if ((string)c["type"] != "external" || (string)c["authority"] != "device" || string.IsNullOrEmpty((string)c["identity"])) return SdkFail("unknownUser");
				u = new SdkUser { UserId = NewKey(12) };
				u.Credentials.Add(Cred(c));
				SdkUsers[u.UserId] = u;
			}
			return Sdk(SdkUserJson(u));
		});
		Add("POST", "/bratazo/register", false, r =>
		{
			if (!SdkUsers.TryGetValue((string)r.J("userId") ?? string.Empty, out SdkUser u)) return SdkFail("unknownUser");
			string email = (string)r.J("email");
			if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty((string)r.J("password"))) return SdkFail("invalidCredentials");
			if (SdkUsers.Values.Any(x => x != u && x.Email == email)) return SdkFail("emailInUse");
			u.UserName = (string)r.J("userName"); u.Email = email;
			u.Credentials.RemoveAll(k => (string)k["type"] == "emailPwd");
			u.Credentials.Add(Cred(new JObject { ["type"] = "emailPwd", ["email"] = email, ["password"] = r.J("password") }));
			return Sdk(SdkUserJson(u));
		});
		Add("POST", "/bratazo/users/{u}/credentials", false, r =>
		{
			if (!SdkUsers.TryGetValue(r["u"], out SdkUser u) || r.Json == null) return SdkFail("unknownUser");
			SdkUser other = FindSdk(r.Json).Item1;
			if (other != null && other != u) return SdkFail("credentialsInUse");
			if (other == null) u.Credentials.Add(Cred(r.Json));
			return Sdk(SdkUserJson(u));
		});
		Add("PUT", "/bratazo/users/{u}/settings/{g}", false, r =>
		{
			if (!SdkUsers.TryGetValue(r["u"], out SdkUser u)) return SdkFail("unknownUser");
			if (r.J("settings") is JObject s) u.Settings.Merge(s);
			return Sdk(new JObject { ["settings"] = u.Settings });
		});
		Add("GET", "/bratazo/users/{u}/summary", false, r =>
		{
			if (!SdkUsers.TryGetValue(r["u"], out SdkUser u)) return SdkFail("unknownUser");
			JObject o = SdkUserJson(u);
			o["support"] = new JArray(); o["achievements"] = new JArray(); o["settings"] = new JObject { ["settings"] = u.Settings };
			return Sdk(o);
		});
		Add("GET", "/bratazo/users/{u}/expgroups", false, r => SdkUsers.ContainsKey(r["u"]) ? Sdk(ContentJson("bratazo", "expgroups.json") ?? new JArray()) : SdkFail("unknownUser"));
	}

	// A JSON file of ContentDir (the SDK's schedule of a game, the experiment groups every user is in); null without one.
	JToken ContentJson(params string[] parts)
	{
		string file = ContentDir == null || parts.Any(p => p.Contains("..") || p.Contains('/')) ? null : Path.Combine(new[] { ContentDir }.Concat(parts).ToArray());
		return file != null && File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : null;
	}
}
