using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using SeldeVik.MiniJSON;
using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// Client of the SDK's remote service. Requests go through HTTP.Request; their results are
	/// waited for by a coroutine of the embedding script, so every callback runs on the main thread.
	/// The address is the engine's BratazoServer, else DEFAULT_SERVER_ADDRESS.
	/// </summary>
	public class Server
	{
		public const string DEFAULT_SERVER_ADDRESS = "http://localhost:3000";
		public const int TIMEOUT_SECONDS = 20;

		public string deviceId;
		public string address;

		public Server()
		{
			deviceId = Device.getDeviceId();
			address = serverAddress();
			Logger.debug("Server: using " + address, Logger.Priority.INFO);
		}

		public static string serverAddress()
		{
			string s = BratazoEngine.instance.BratazoServer;
			if (string.IsNullOrEmpty(s)) {
				s = DEFAULT_SERVER_ADDRESS;
			}
			return s.TrimEnd('/');
		}

		/// <summary>
		/// Calls a JSON route (path starts with "/") and hands back the answer, which has at least
		/// "status". A request that gets no answer gives {status: "fail", reason: "networkError"};
		/// an answer that is not a status object gives {status: "error", reason: "http CODE"}.
		/// </summary>
		public void call(string method, string path, Dictionary<string, object> body, Action<Dictionary<string, object>> cb)
		{
			byte[] payload = body == null ? null : Encoding.UTF8.GetBytes(Json.Serialize(body));
			Logger.debug("Server.call " + method + " " + path);
			send(method, address + path, payload, delegate (int status, byte[] data, string error) {
				Dictionary<string, object> res = null;
				if (error != null) {
					res = new Dictionary<string, object> { {"status", "fail"}, {"reason", "networkError"} };
				} else {
					try {
						res = Json.Deserialize(Encoding.UTF8.GetString(data)) as Dictionary<string, object>;
					} catch (Exception) {
						res = null;
					}
					if (res == null || !(res.ContainsKey("status") && res["status"] is string)) {
						res = new Dictionary<string, object> { {"status", "error"}, {"reason", "http " + status} };
					}
				}
				if (cb != null) {
					cb(res);
				}
			});
		}

		/// <summary>
		/// GETs a URL's bytes; on failure the bytes are null and error says why.
		/// </summary>
		public static void fetch(string url, Action<byte[], string> cb)
		{
			send("GET", url, null, delegate (int status, byte[] data, string error) {
				if (error == null && (status < 200 || status >= 300)) {
					error = "http " + status;
				}
				cb(error == null ? data : null, error);
			});
		}

		private static void send(string method, string url, byte[] payload, Action<int, byte[], string> cb)
		{
			HTTP.Request req = new HTTP.Request(method, url, payload);
			req.Send();
			MonoBehaviour runner = BratazoEngine.instance.embeddingScript;
			if (runner != null) {
				runner.StartCoroutine(waitFor(req, cb));
			} else {
				DateTime deadline = DateTime.UtcNow.AddSeconds(TIMEOUT_SECONDS);
				while (!req.isDone && DateTime.UtcNow < deadline) {
					Thread.Sleep(10);
				}
				finish(req, cb);
			}
		}

		private static IEnumerator waitFor(HTTP.Request req, Action<int, byte[], string> cb)
		{
			DateTime deadline = DateTime.UtcNow.AddSeconds(TIMEOUT_SECONDS);
			while (!req.isDone && DateTime.UtcNow < deadline) {
				yield return null;
			}
			finish(req, cb);
		}

		private static void finish(HTTP.Request req, Action<int, byte[], string> cb)
		{
			if (!req.isDone || req.exception != null) {
				string error = req.isDone ? req.exception.GetBaseException().Message : "timeout";
				Logger.debug("Server: request failed: " + error, Logger.Priority.INFO);
				cb(0, null, error);
			} else {
				cb(req.response.status, req.response.bytes, null);
			}
		}
	}
}
