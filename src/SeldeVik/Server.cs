using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using SeldeVik.MiniJSON;
using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// Client of the SDK's remote service. Requests run on the thread pool; their results are
	/// waited for by a coroutine of the embedding script, so every callback runs on the main thread.
	/// The address is the PlayerPrefs setting SERVER_ADDRESS_KEY, else the engine's BratazoServer,
	/// else DEFAULT_SERVER_ADDRESS.
	/// </summary>
	public class Server
	{
		public const string SERVER_ADDRESS_KEY = "BratazoServerURI";
		public const string DEFAULT_SERVER_ADDRESS = "http://localhost:3000";
		public const int TIMEOUT_SECONDS = 20;

		public string deviceId;
		public string address;

		private static HttpClient client = null;

		public Server()
		{
			deviceId = Device.getDeviceId();
			address = serverAddress();
			Logger.debug("Server: using " + address, Logger.Priority.INFO);
		}

		public static string serverAddress()
		{
			string s = PlayerPrefs.GetString(SERVER_ADDRESS_KEY, string.Empty);
			if (string.IsNullOrEmpty(s)) {
				s = BratazoEngine.instance.BratazoServer;
			}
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

		private static HttpClient httpClient()
		{
			if (client == null) {
				client = new HttpClient();
				client.Timeout = TimeSpan.FromSeconds(TIMEOUT_SECONDS);
			}
			return client;
		}

		private static void send(string method, string url, byte[] payload, Action<int, byte[], string> cb)
		{
			Task<KeyValuePair<int, byte[]>> task = sendAsync(method, url, payload);
			MonoBehaviour runner = BratazoEngine.instance.embeddingScript;
			if (runner != null) {
				runner.StartCoroutine(waitFor(task, cb));
			} else {
				try {
					task.Wait();
				} catch (Exception) {
				}
				finish(task, cb);
			}
		}

		private static async Task<KeyValuePair<int, byte[]>> sendAsync(string method, string url, byte[] payload)
		{
			HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), url);
			if (payload != null) {
				req.Content = new ByteArrayContent(payload);
				req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			}
			using (HttpResponseMessage resp = await httpClient().SendAsync(req).ConfigureAwait(false)) {
				byte[] data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				return new KeyValuePair<int, byte[]>((int) resp.StatusCode, data);
			}
		}

		private static IEnumerator waitFor(Task<KeyValuePair<int, byte[]>> task, Action<int, byte[], string> cb)
		{
			while (!task.IsCompleted) {
				yield return null;
			}
			finish(task, cb);
		}

		private static void finish(Task<KeyValuePair<int, byte[]>> task, Action<int, byte[], string> cb)
		{
			if (task.IsFaulted || task.IsCanceled) {
				string error = task.Exception != null ? task.Exception.GetBaseException().Message : "timeout";
				Logger.debug("Server: request failed: " + error, Logger.Priority.INFO);
				cb(0, null, error);
			} else {
				cb(task.Result.Key, task.Result.Value, null);
			}
		}
	}
}
