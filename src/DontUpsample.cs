using UnityEngine;

//NOTE: ATTACH THIS SCRIPT TO THE CAMERA THAT IS USED TO DISPLAY A RENDERTEXTURE
public class DontUpsample : MonoBehaviour
{
    //Make sure to call this on assets that need to be forced to use native resolution (removing this component won't help!)
    void Awake ()
    {
	 	// Reuses an existing composition component so a second one is never added.
	 	CameraComposition cameraComposition = gameObject.GetComponent<CameraComposition>();
		if (!cameraComposition)
		{
		cameraComposition= gameObject.AddComponent<CameraComposition>();
		}
		// This is set in Awake so the native-resolution preference is in place before rendering.
		cameraComposition.CompositionPreference = CameraCompositionPreference.ForceNative;
    }
} 
