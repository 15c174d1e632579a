/*
 * Maps event names set in the inspector to UnityEvents and invokes the matching one whenever the
 * GameManager's event manager raises that event type, unless SetIsActive(false) has been called.
 */
using FullInspector;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GameEventListener : BaseBehavior
{
	public SingleEventListener[] m_eventsToListenFor;

	private bool m_isActive = true;

	private Dictionary<EventManager.EventType, SingleEventListener> m_eventLookup = new Dictionary<EventManager.EventType, SingleEventListener>();

	public void SetIsActive(bool active)
	{
		m_isActive = active;
	}

	protected override void Awake()
	{
		base.Awake();

		// Names are parsed once here; if two entries parse to the same type, the later entry
		// replaces the earlier one in the lookup.
		for (int i = 0; i < m_eventsToListenFor.Length; ++i)
		{
			SingleEventListener singleEventListener = m_eventsToListenFor[i];
			EventManager.EventType eventType = EventManager.ParseEventType(singleEventListener.m_eventToListenFor);
			m_eventLookup[eventType] = singleEventListener;
		}

		GameManager.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
	}

	void OnDestroy()
	{
		// The GameManager or its event manager may already be gone when this object is destroyed,
		// so unsubscribing is skipped in that case.
		if (GameManager.Instance != null &&
			GameManager.Instance.m_eventManager != null)
		{
			GameManager.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
		}
	}

	private void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
	{
		SingleEventListener singleEventListener;
		if (m_isActive && m_eventLookup.TryGetValue(eventArgs.Event, out singleEventListener))
		{
			singleEventListener.m_actionsOnEvent.Invoke();
		}
	}

	public class SingleEventListener
	{
		public string m_eventToListenFor;
		public UnityEvent m_actionsOnEvent;
	}
}
