using UnityEngine;

public class DilemmaAnimation : MonoBehaviour 
{
	private Animator	m_animator;
	/// <summary>
	/// The hash is computed once so SetBool avoids a string lookup.
	/// </summary>
	private	int			m_dilemmaHash = Animator.StringToHash("InDilemma");
	// Use this for initialization
	void Start() 
	{
		m_animator = GetComponent<Animator>();
		// Holds the Animator in the dilemma pose from the first frame.
		m_animator.SetBool(m_dilemmaHash, true);
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
