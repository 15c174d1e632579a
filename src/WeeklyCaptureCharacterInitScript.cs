using UnityEngine;

// Custom hastag script for idle weekly captures, add your feet to switch on
public class WeeklyCaptureCharacterInitScript : MonoBehaviour 
{
	public SkinnedMeshRenderer m_feet_to_switch_on;

	// Use this for initialization
	void Start () 
	{
		// Keeps the skinned mesh updating when it is off screen.
		m_feet_to_switch_on.updateWhenOffscreen = true;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
