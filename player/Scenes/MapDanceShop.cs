// The map's dance shop button: its click raises the game's OpenDanceShop event, which the dance shop's
// scene beside the map hears (player/Scenes/DanceShopScene.cs); its new-dance badge, shown and hidden
// by the ShowNewDanceNotification and HideNewDanceNotification events that DanceShopManager raises.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class MapDanceShop
{
	public static void Add(GameObject map)
	{
		Button button = Placeholders.Child<Button>(map, "DanceShopButton");
		Placeholders.Wire(button.onClick, button.gameObject.AddComponent<GameEventRaiser>(), "RaiseEvent", "OpenDanceShop");
		GameObject badge = Placeholders.Child(button.gameObject, "NewDance");
		badge.SetActive(false);
		var show = new UnityEvent();
		Placeholders.Wire(show, badge, "SetActive", true);
		var hide = new UnityEvent();
		Placeholders.Wire(hide, badge, "SetActive", false);
		button.gameObject.AddComponent<GameEventListener>().m_eventsToListenFor = new[]
		{
			new GameEventListener.SingleEventListener { m_eventToListenFor = "ShowNewDanceNotification", m_actionsOnEvent = show },
			new GameEventListener.SingleEventListener { m_eventToListenFor = "HideNewDanceNotification", m_actionsOnEvent = hide },
		};
	}
}
