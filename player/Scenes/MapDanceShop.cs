// The map's dance shop button: its click raises the game's OpenDanceShop event, which the dance shop's
// scene beside the map hears (player/Scenes/DanceShopScene.cs); its new-dance badge, shown and hidden
// by the ShowNewDanceNotification and HideNewDanceNotification events that DanceShopManager raises. The button
// is offered once the main tutorial has ended: the map's transition in enables it (FTUEActiveChecker) unless the
// red room's tutorial backdrop is up, and so do the tutorial's last step (player/Scenes/TutorialEnd.cs) and the end of
// the shop's own tutorial.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class MapDanceShop
{
	public static void Add(GameObject map, UnityEvent transitionIn)
	{
		Button button = Placeholders.Child<Button>(map, "DanceShopButton");
		button.gameObject.SetActive(false);
		FTUEActiveChecker checker = map.AddComponent<FTUEActiveChecker>();
		SetRedroomStatus status = map.GetComponentInChildren<SetRedroomStatus>(true);
		Placeholders.Set(checker, "m_checkerObject", status.m_ftueBackdrop);
		Placeholders.Set(checker, "m_objectToEnable", button.gameObject);
		Placeholders.Wire(transitionIn, checker, "EnableIfNotFTUE");
		Placeholders.Wire(button.onClick, button.gameObject.AddComponent<GameEventRaiser>(), "RaiseEvent", "OpenDanceShop");
		GameObject badge = Placeholders.Child(button.gameObject, "NewDance");
		badge.SetActive(false);
		var show = new UnityEvent();
		Placeholders.Wire(show, badge, "SetActive", true);
		var hide = new UnityEvent();
		Placeholders.Wire(hide, badge, "SetActive", false);
		// The shop's own tutorial's end (its ShowOnlyShopBar, after a start in it): the map sets its backdrop and offers the
		// button, as at the main tutorial's last line.
		var shopTutorialDone = new UnityEvent();
		Placeholders.Wire(shopTutorialDone, status, "SetupBackdrop");
		Placeholders.Wire(shopTutorialDone, checker, "EnableIfNotFTUE");
		// Heard beside the button, which is hidden during the tutorial.
		map.AddComponent<GameEventListener>().m_eventsToListenFor = new[]
		{
			new GameEventListener.SingleEventListener { m_eventToListenFor = "ShowOnlyShopBar", m_actionsOnEvent = shopTutorialDone },
			new GameEventListener.SingleEventListener { m_eventToListenFor = "ShowNewDanceNotification", m_actionsOnEvent = show },
			new GameEventListener.SingleEventListener { m_eventToListenFor = "HideNewDanceNotification", m_actionsOnEvent = hide },
		};
	}
}
