using UnityEngine.EventSystems;
using UnityEngine.Scripting;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// This script is to be attached to loops containing the two charaters and it's animations.
/// </summary>
public class CoupleAnimScript : MonoBehaviour
{
	/// <summary>
	/// Drives the female and male animators together through the shared Next trigger.
	/// </summary>
	[SerializeField]
	private Animator m_animatorFemale;

	[SerializeField]
	private Animator m_animatorMale;
	
	private int m_NextPoseID = Animator.StringToHash( "Next" );
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Set animator's parameter to trigger.
	/// </summary>
	public void TriggerNextPose()
	{
		// Both animators are fired in the same call so the two characters stay in step.
		m_animatorFemale.SetTrigger( m_NextPoseID );
		m_animatorMale.SetTrigger( m_NextPoseID );
	}
}
