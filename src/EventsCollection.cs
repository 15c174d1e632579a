/*
 * Exposes one UnityEvent, so a single TriggerEventsCollection call fires every listener assigned
 * to it.
 */
using UnityEngine;
using UnityEngine.Events;
using FullInspector;

public class EventsCollection : BaseBehavior
{
	public UnityEvent m_eventsCollection;

	public void TriggerEventsCollection()
	{
		m_eventsCollection.Invoke();
	}
}
