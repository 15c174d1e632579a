/*
 * Invokes one of two UnityEvents, depending on whether the assigned InteractionLabel reports
 * itself on screen when called.
 */
using UnityEngine;
using UnityEngine.Events;
public class ActionsWithInteractableLabel : MonoBehaviour {
	public InteractionLabel m_label = null;
	public UnityEvent m_onScreenActions = null;
	public UnityEvent m_offScreenActions = null;

	public void TriggerOnOffScreenEvents(){
		if (m_label.OnScreen) {
			m_onScreenActions.Invoke ();
		} else {
			m_offScreenActions.Invoke ();
		}
	}
}
