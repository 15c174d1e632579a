/*
 * On each enable, gives this object's Canvas the Camera on the object tagged UI_Camera; when none
 * is found, the canvas keeps its camera.
 */
using UnityEngine;

public class AutoDetectCanvasCamera : MonoBehaviour
{
	private const string m_CameraTag = "UI_Camera";
	
	void OnEnable()
	{
		Camera cameraCamera = null;
		GameObject cameraObject = GameObject.FindWithTag(m_CameraTag);
		if( cameraObject != null )
		{
			cameraCamera = cameraObject.GetComponent<Camera>();
		}
		
		if( cameraCamera != null )
		{
			Canvas canvas = GetComponent<Canvas>();
			canvas.worldCamera = cameraCamera;
		}
	}
}
