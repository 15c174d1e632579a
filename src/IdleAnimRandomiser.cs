/*
 * Drives a female and a male Animator in step, setting the same parameters on both on every call
 * so the couple stays in sync. Idle parameters use hashed IDs cached per instance, while the win
 * triggers are passed by name.
 */
using UnityEngine;
using Zenject;

public class IdleAnimRandomiser : MonoBehaviour 
{
    [SerializeField] 
	private Animator m_animatorFemale;

	[SerializeField] 
	private Animator m_animatorMale;

    [SerializeField] 
	private int m_idleAnimCount;

    [SerializeField] 
	private int m_firstIndex;
	private int m_idleIndexID = Animator.StringToHash("IdleIndex");
	private int m_idleEventID = Animator.StringToHash("GoToCoupleIdle");



	void Start () 
	{
		
	}

	/// <summary>
	/// IdleIndex is set before GoToCoupleIdle fires, so the index is already in place when the
	/// trigger is consumed.
	/// </summary>
	public void SetAnim(int index)
	{
		m_animatorFemale.SetInteger(m_idleIndexID, index);
		m_animatorFemale.SetTrigger(m_idleEventID);

		m_animatorMale.SetInteger(m_idleIndexID, index);
		m_animatorMale.SetTrigger(m_idleEventID);
	}

	/// <summary>
	/// These are the same steps as SetAnim, on the same idle parameters.
	/// </summary>
	public void SetDangerZoneAnim(int index)
	{
		m_animatorFemale.SetInteger(m_idleIndexID, index);
		m_animatorFemale.SetTrigger(m_idleEventID);

		m_animatorMale.SetInteger(m_idleIndexID, index);
		m_animatorMale.SetTrigger(m_idleEventID);
	}

	public void SetWinnerAnimStart()
	{
		m_animatorFemale.SetTrigger("Win");
		m_animatorMale.SetTrigger("Win");
	}

	public void SetWinnerAnimSpin()
	{
		m_animatorFemale.SetTrigger("WinAnim");
		m_animatorMale.SetTrigger("WinAnim");
	}
}
