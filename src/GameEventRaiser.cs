/*
 * Raises named game events through the GameManager's event manager, either on demand or
 * automatically for the names listed for enable and disable.
 */
using FullInspector;
using UnityEngine;

public class GameEventRaiser : BaseBehavior
{
	public string[] m_eventsToAutoRaiseOnEnable;
	public string[] m_eventsToAutoRaiseOnDisable;

	private void OnEnable()
	{
		if (m_eventsToAutoRaiseOnEnable != null)
		{
			for (int i = 0; i < m_eventsToAutoRaiseOnEnable.Length; ++i)
			{
				RaiseEvent(m_eventsToAutoRaiseOnEnable[i]);
			}
		}
	}

	private void OnDisable()
	{
		if (m_eventsToAutoRaiseOnDisable != null)
		{
			for (int i = 0; i < m_eventsToAutoRaiseOnDisable.Length; ++i)
			{
				RaiseEvent(m_eventsToAutoRaiseOnDisable[i]);
			}
		}
	}

	public void RaiseEvent(string eventName)
	{
		// An unknown name is logged and dropped before parsing; a missing GameManager or event
		// manager drops the event without a message.
		if (!EventManager.EventTypeExists(eventName))
		{
			Debug.LogError("Event " + eventName + " does not exist");
			return;
		}

		EventManager.EventType eventType = EventManager.ParseEventType(eventName);

		if (GameManager.Instance != null && GameManager.Instance.m_eventManager != null)
		{
			GameManager.Instance.m_eventManager.RaiseEvent(this, eventType);
		}
	}
}
