using System;
using System.IO;
using System.Text;

namespace SeldeVik
{
	/// <summary>
	/// Package files kept on disk under bratazo/packages/PACKAGEID/ of the data folder. A cached
	/// file is used while its package version is unchanged and, when the package lists the file's
	/// MD5, while it matches; otherwise it is fetched again from the server at
	/// /bratazo/packages/PACKAGEID/PATH. Offline, a cached copy of an older version still serves.
	/// </summary>
	public class AssetCache
	{
		public static string packageDirectory(string packageId)
		{
			return DataManager.dataDirectory() + "/packages/" + Uri.EscapeDataString(packageId);
		}

		public static string localPath(string packageId, string path)
		{
			return packageDirectory(packageId) + "/" + path;
		}

		public static string remoteUrl(string packageId, string path)
		{
			StringBuilder sb = new StringBuilder(Server.serverAddress() + "/bratazo/packages/" + Uri.EscapeDataString(packageId));
			foreach (string part in path.Split('/')) {
				sb.Append("/").Append(Uri.EscapeDataString(part));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Paths must stay inside their package: no "..", no rooted path.
		/// </summary>
		public static bool isSafePath(string packageId, string path)
		{
			return !string.IsNullOrEmpty(packageId) && !string.IsNullOrEmpty(path)
				&& !path.Contains("..") && !path.StartsWith("/") && !path.Contains("\\") && !path.Contains(":");
		}

		/// <summary>
		/// Answers with the file's text as data.
		/// </summary>
		public static void getAssetFromPackage(Package p, string path, Func<KarmaDataResult<object>, object> cb)
		{
			if (p == null || !isSafePath(p.packageId, path)) {
				cb(new KarmaDataResult<object>("fail", "badPath"));
				return;
			}
			string file = localPath(p.packageId, path);
			string versionFile = packageDirectory(p.packageId) + "/.version";
			string version = p.version ?? string.Empty;
			bool sameVersion = File.Exists(versionFile) && File.ReadAllText(versionFile) == version;
			Asset asset = p.getAsset(path);
			if (sameVersion && File.Exists(file)) {
				byte[] cached = File.ReadAllBytes(file);
				if (asset == null || asset.md5 == null || Asset.Md5Sum(cached) == asset.md5) {
					cb(new KarmaDataResult<object>("success", null, Encoding.UTF8.GetString(cached)));
					return;
				}
			}
			Server.fetch(remoteUrl(p.packageId, path), delegate (byte[] data, string error) {
				if (error == null && asset != null && asset.md5 != null && Asset.Md5Sum(data) != asset.md5) {
					error = "checksumMismatch";
				}
				if (error != null) {
					Logger.debug("AssetCache: cannot get " + p.packageId + "/" + path + ": " + error, Logger.Priority.INFO);
					if (File.Exists(file)) {
						cb(new KarmaDataResult<object>("success", null, File.ReadAllText(file)));
					} else {
						cb(new KarmaDataResult<object>("fail", error));
					}
					return;
				}
				try {
					if (!sameVersion && Directory.Exists(packageDirectory(p.packageId))) {
						Directory.Delete(packageDirectory(p.packageId), true);
					}
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					File.WriteAllBytes(file, data);
					File.WriteAllText(versionFile, version);
				} catch (Exception e) {
					Logger.debug("AssetCache: cannot save " + file + ": " + e.Message);
				}
				cb(new KarmaDataResult<object>("success", null, Encoding.UTF8.GetString(data)));
			});
		}
	}
}
