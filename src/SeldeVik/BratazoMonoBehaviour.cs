using UnityEngine;

namespace SeldeVik
{
	/// <summary>
	/// Base of the SDK's scene components. It names the game's ad provider, so SDK code can hold
	/// back while an ad is on screen (provider.isAdShow is the game's own static flag).
	/// </summary>
	public class BratazoMonoBehaviour : MonoBehaviour
	{
		public class provider : global::provider
		{
		}
	}
}
