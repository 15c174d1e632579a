// Stand-in for UnityEngine.PostProcessing: the profile asset and the camera component; nothing is rendered.
namespace UnityEngine.PostProcessing
{
	/// <summary>A set of post-processing effect settings.</summary>
	public class PostProcessingProfile : ScriptableObject
	{
	}

	/// <summary>Applies a profile to its camera's image.</summary>
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}
}
