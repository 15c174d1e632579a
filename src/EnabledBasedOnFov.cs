/*
 * Switches between two groups of objects by camera field of view: a value below m_threshold counts
 * as zoomed in, and a value equal to or above it counts as zoomed out.
 */
using UnityEngine;
public class EnabledBasedOnFov : MonoBehaviour
{
    public Camera m_camera;
    public float m_threshold;
    public GameObject[] m_enabledWhenZoomedOut;
    public GameObject[] m_enabledWhenZoomedIn;

    private float m_previousFov = -1;

	// Use this for initialization
	void Start ()
    {
        m_previousFov = m_camera.fieldOfView;
        EnableObjects(m_previousFov < m_threshold);
	}
	
	// Update is called once per frame
	void Update ()
    {
		// Reapplies only when the field of view changes, so objects toggled elsewhere keep their
		// state until the next change.
		if (m_previousFov!=m_camera.fieldOfView)
        {
            // if state has changed
            m_previousFov = m_camera.fieldOfView;
            EnableObjects(m_previousFov<m_threshold);
        }
	}

    private void EnableObjects(bool zoomedIn)
    {
        foreach (GameObject go in m_enabledWhenZoomedIn)
            go.SetActive(zoomedIn);

        foreach (GameObject go in m_enabledWhenZoomedOut)
            go.SetActive(!zoomedIn);
    }
}
