using UnityEngine;
using UnityEngine.UI;

public class HueShifter : MonoBehaviour 
{
	Text m_text;
	public float m_speed = 1.0f;
	// Use this for initialization
	void Start () 
	{
		m_text = this.GetComponent<Text>();
	}
	
	// FixedUpdate is called every fixed timestep
	void FixedUpdate () 
	{
		// PingPong keeps the hue between 0 and 1, so colours sweep back and forth at full
		// saturation.
		m_text.color = Color.HSVToRGB(Mathf.PingPong(Time.time * m_speed, 1), 1, 1);
	}
}
