/*
 * Fires m_resetCameraEvents once, on the next enable after ResetCameraOnEnable arms the flag, then
 * clears the flag.
 */
using UnityEngine;
using UnityEngine.Events;

public class ResetCamera : MonoBehaviour {
	[SerializeField]
	private bool m_resetCamera = false;
	[SerializeField]
	private UnityEvent m_resetCameraEvents;

	void Start()
	{
	}

	void OnEnable()
	{
		if (m_resetCamera )
		{
			m_resetCameraEvents.Invoke();
			m_resetCamera = false;
		}
	}

	public void ResetCameraOnEnable()
	{
		m_resetCamera = true;
	}
	
}
