using System;
using System.IO;
using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// Loads a file named by fileUrl and hands it to a callback as its path, bytes, text or a
	/// Texture2D. fileUrl may be a local path or file:// URL, a package://PACKAGEID/PATH (served
	/// by the AssetCache's folder and route) or an http(s) URL; downloads are kept under
	/// bratazo/cache/ of the data folder and used from there afterwards. The callback runs only
	/// when the file could be loaded; failures are logged.
	/// </summary>
	public class FileLoader
	{
		public enum CbType
		{
			FILENAME,
			BYTES,
			TEXT,
			TEXTURE
		}

		public string fileUrl;

		public void run(CbType type, Func<object, object> cb)
		{
			if (string.IsNullOrEmpty(fileUrl)) {
				Logger.debug("FileLoader: no URL");
				return;
			}
			string url = fileUrl;
			string cached;
			if (url.StartsWith("file://")) {
				deliver(type, url.Substring("file://".Length), cb);
				return;
			} else if (url.StartsWith("package://")) {
				string rest = url.Substring("package://".Length);
				int slash = rest.IndexOf('/');
				string packageId = slash < 0 ? rest : rest.Substring(0, slash);
				string path = slash < 0 ? string.Empty : rest.Substring(slash + 1);
				if (!AssetCache.isSafePath(packageId, path)) {
					Logger.debug("FileLoader: bad package URL " + url);
					return;
				}
				cached = AssetCache.localPath(packageId, path);
				url = AssetCache.remoteUrl(packageId, path);
			} else if (url.StartsWith("http://") || url.StartsWith("https://")) {
				cached = DataManager.dataDirectory() + "/cache/" + Asset.Md5Sum(url) + Path.GetExtension(new Uri(url).AbsolutePath);
			} else {
				deliver(type, url, cb);
				return;
			}
			if (File.Exists(cached)) {
				deliver(type, cached, cb);
				return;
			}
			Server.fetch(url, delegate (byte[] data, string error) {
				if (error != null) {
					Logger.debug("FileLoader: cannot get " + url + ": " + error, Logger.Priority.INFO);
					return;
				}
				try {
					Directory.CreateDirectory(Path.GetDirectoryName(cached));
					File.WriteAllBytes(cached, data);
				} catch (Exception e) {
					Logger.debug("FileLoader: cannot save " + cached + ": " + e.Message);
					return;
				}
				deliver(type, cached, cb);
			});
		}

		private static void deliver(CbType type, string path, Func<object, object> cb)
		{
			object result;
			try {
				if (!File.Exists(path)) {
					Logger.debug("FileLoader: no file " + path);
					return;
				}
				switch (type) {
				case CbType.BYTES:
					result = File.ReadAllBytes(path);
					break;
				case CbType.TEXT:
					result = File.ReadAllText(path);
					break;
				case CbType.TEXTURE:
					Texture2D t = new Texture2D(2, 2);
					t.LoadImage(File.ReadAllBytes(path));
					result = t;
					break;
				default:
					result = path;
					break;
				}
			} catch (Exception e) {
				Logger.debug("FileLoader: cannot read " + path + ": " + e.Message);
				return;
			}
			cb(result);
		}
	}
}
