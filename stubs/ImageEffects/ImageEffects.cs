// Stand-in for UnityStandardAssets.ImageEffects: the camera effects src/ uses; plain holders.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	/// <summary>Bloom on the camera's image.</summary>
	public class BloomOptimized : MonoBehaviour
	{
		public float threshold = 0.25f;
		public float intensity = 0.75f;
	}

	/// <summary>Edge antialiasing on the camera's image.</summary>
	public class Antialiasing : MonoBehaviour
	{
	}
}
