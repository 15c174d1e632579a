/*
 * Forwards Unity lifecycle callbacks to inspector-assigned UnityEvents: Awake, then OnEnable, then
 * Start on first activation, and OnDisable whenever the object or component is switched off; each
 * invoke is skipped when its event field is null.
 */
using UnityEngine;
using UnityEngine.Events;

//===================================================================================
/// <summary>
/// Triggers events depending on the stage the game object is in.
/// </summary>
public class EventsOnEnable : MonoBehaviour {
	public UnityEvent m_onAwakeEvent;
	public UnityEvent m_onEnableEvent;
	public UnityEvent m_onStartEvent;
	public UnityEvent m_onDisableEvent;

	void Awake () {
		if (m_onAwakeEvent != null) m_onAwakeEvent.Invoke();
	}

	void OnEnable () {
		if (m_onEnableEvent != null) m_onEnableEvent.Invoke();
	}

	void Start () {
		if (m_onStartEvent != null) m_onStartEvent.Invoke();
	}

	void OnDisable () {
		if (m_onDisableEvent != null) m_onDisableEvent.Invoke();
	}
}
