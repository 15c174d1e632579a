/*
 * Keeps one enabled camera per CameraCategory, using a static dictionary shared by every instance.
 * Enabling a camera makes it the active one and remembers the one it displaced; disabling the
 * active camera reactivates that remembered camera, or clears the entry when there is none.
 */
using System.Collections.Generic;
using UnityEngine;

public class UniqueCamera : MonoBehaviour
{
	public enum CameraCategory
	{
		Main = 0
	}

	class CameraPair
	{
		public Camera activeCamera;
		/// <summary>
		/// Only one earlier camera is kept, so after three cameras enable in turn, disabling the
		/// third restores the second and the first is forgotten.
		/// </summary>
		public Camera previousCamera;
	}

	private static Dictionary<CameraCategory, CameraPair> m_ActiveCameras = new Dictionary<CameraCategory, CameraPair>();

	public CameraCategory m_Key;

	private Camera m_Camera;

	void OnEnable()
	{
		m_Camera = GetComponent<Camera>();
		
		CameraPair oldCamera = null;
		CameraPair newCamera = null;
		Camera conflictingCamera = null;
		if (m_ActiveCameras.TryGetValue(m_Key, out oldCamera))
		{
			if (oldCamera.activeCamera != m_Camera && oldCamera.activeCamera.isActiveAndEnabled)
			{
				conflictingCamera = oldCamera.activeCamera;

				Debug.LogError("Attempting to enable a unique camera of a type that already has an active camera");
			}

			newCamera = oldCamera;
		}
		else
		{
			newCamera = new CameraPair();
		}

		// Re-enabling the camera that is already active leaves previousCamera as it was.
		if (oldCamera != null && oldCamera.activeCamera != m_Camera)
			newCamera.previousCamera = oldCamera.activeCamera;
		newCamera.activeCamera = m_Camera;
		m_ActiveCameras[m_Key] = newCamera;

		// The clash is switched off only after this camera is registered, so the displaced
		// camera's OnDisable finds it isn't active and hands nothing back.
		if (conflictingCamera != null)
			conflictingCamera.gameObject.SetActive(false);
	}

	void OnDisable()
	{
		CameraPair camera = null;

		if (m_ActiveCameras.TryGetValue(m_Key, out camera))
		{
			if (camera.activeCamera == m_Camera)
			{
				if (camera.previousCamera != null)
				{
					camera.activeCamera = camera.previousCamera;
					camera.previousCamera = null;
					// Turning the GameObject back on runs that camera's OnEnable, which finds
					// itself already active in this entry.
					camera.activeCamera.gameObject.SetActive(true);
				}
				else
				{
					m_ActiveCameras.Remove(m_Key);
				}
			}
			else
			{
				Debug.LogError("Disabling a UniqueCamera that isn't the active camera. This camera should not have been enabled?");
			}
		}
	}
}
