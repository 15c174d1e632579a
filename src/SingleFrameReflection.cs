using UnityEngine;
using System.Collections;

public class SingleFrameReflection : MonoBehaviour {

	/// <summary>
	/// Leaves the object active for exactly one frame so the cameras render it once.
	/// </summary>
	public IEnumerator CaptureFrame () {
        // Wait for Start() to complete and cameras to render
        yield return null;
        // Cameras have rendered, done with reflection so turn off
        gameObject.SetActive(false);
	}
	
}
