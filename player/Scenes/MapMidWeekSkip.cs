// The mid-week event's cooldown skip: the cooldown popup's skip button, paid in gems through
// the map's purchase panels, and the paid events' collection that the purchase raises.
using UnityEngine;
using UnityEngine.UI;

public static class MapMidWeekSkip
{
	public static void Add(MidWeekEventScript popup, GameObject panels)
	{
		Placeholders.Set(popup, "m_purchasePanelsData", panels);
		EventsCollection paid = popup.gameObject.AddComponent<EventsCollection>();
		paid.m_eventsCollection = new UnityEngine.Events.UnityEvent();
		Placeholders.Set(popup, "m_paidValidEvents", paid);
		Placeholders.Wire(Placeholders.Child<Button>(popup.transform.Find("CoolDownPopup").gameObject, "SkipButton").onClick, popup, "ConfirmPurchase");
	}
}
