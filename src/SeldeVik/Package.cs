using System.Collections.Generic;

namespace SeldeVik
{
	/// <summary>
	/// A versioned bundle of assets on the server, such as the rules script at "assets/rules".
	/// assets may list each file with its checksum; files it does not list are fetched unchecked.
	/// </summary>
	public class Package : BratazoObject
	{
		public string packageId;
		public string version;
		public List<Asset> assets;

		public Asset getAsset(string path)
		{
			if (assets != null) {
				foreach (Asset a in assets) {
					if (a != null && a.name == path) {
						return a;
					}
				}
			}
			return null;
		}
	}
}
