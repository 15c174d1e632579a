/*
 * Reassigning the Animator's controller returns it to its default state, and Update(0) applies
 * that state at once. The animator is fetched in Start, which runs after the first OnEnable, so a
 * reset on that first enable finds no animator.
 */
using UnityEngine;

public class ResetAnimatorOnDisable : MonoBehaviour 
{
	private Animator m_animator;
	[SerializeField]
	private bool m_onEnable = false;
	[SerializeField]
	private bool m_onDisable = true;

	void Start()
	{
		m_animator = gameObject.GetComponent<Animator>();
	}

	void OnEnable() 
	{
		if (m_onEnable)
		{
			ResetAnimator();
		}
	}

	void OnDisable() 
	{
		if (m_onDisable)
		{
			ResetAnimator();
		}
	}

	private void ResetAnimator()
	{
		if (m_animator != null)
		{
			RuntimeAnimatorController rac = m_animator.runtimeAnimatorController;
			m_animator.runtimeAnimatorController = null;
			m_animator.runtimeAnimatorController = rac;
			m_animator.Update(0.0f);
		}
	}
}
