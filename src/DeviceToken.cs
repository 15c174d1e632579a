using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The token text and flag are not yet set anywhere in this class.
/// </summary>
public class DeviceToken : MonoBehaviour
{
	public	Text		m_deviceTokenText;
	private bool        m_deviceTokenInitialised;

	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}
}
