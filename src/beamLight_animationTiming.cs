using UnityEngine;

public class beamLight_animationTiming : MonoBehaviour 
{
	public float m_musicBMP;
	public float m_cycleOffset;

	private Animator m_animator;
	
	// Use this for initialization
	void Start () 
	{
		m_animator = GetComponent<Animator>();
		// Passes the inspector values to the animator parameters "musicBPM" and "cycleOffset" at
		// start only.
		m_animator.SetFloat( "musicBPM", m_musicBMP );
		m_animator.SetFloat( "cycleOffset", m_cycleOffset );
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
