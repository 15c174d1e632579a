// The map's red room, as far as the respin of the week's dance and the costume designer need it:
// the pro dancer popup with the respin buttons (paid through the map's purchase panels), the dance
// select popup that the respin's events open, whose cards re-roll the week's objectives, and the
// costume designer popup with its dress and accessory panels and the quit script that saves the costume.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class MapRedRoomBuilder
{
	public static void Build(GameObject map)
	{
		GameObject room = Placeholders.Child(map, "RedRoom");
		GameObject panels = map.transform.Find("Shop/PurchasePanels").gameObject;

		// The pro dancer: her button asks the map's popup manager to open her popup, which holds the respin.
		GameObject popup = Placeholders.Child(room, "ProDancerPopup");
		popup.SetActive(false);
		PopupHandler handler = popup.AddComponent<PopupHandler>();
		Placeholders.Set(handler, "m_enableThroughRequest", true);
		Placeholders.Set(handler, "m_priority", 3);
		Placeholders.Set(handler, "m_popupContainer", popup);
		Placeholders.Wire(Placeholders.Child<Button>(room, "ProDancerButton").onClick, handler, "OpenIfHighEnoughPriorityOtherwiseDont");
		RespinDance respin = Placeholders.Child<RespinDance>(popup, "Respin");
		Placeholders.Set(respin, "m_proDancerPopupHandler", handler);
		Placeholders.Set(respin, "m_panelDataObject", panels);
		foreach (string mode in new[] { "Training", "Rehearsal" })
		{
			Button button = Placeholders.Child<Button>(respin.gameObject, "Respin" + mode + "Button");
			Placeholders.Wire(button.onClick, respin, "Set" + mode);
			Placeholders.Wire(button.onClick, respin, "PaidRespin");
			Placeholders.Set(respin, "m_respin" + mode + "Button", button.gameObject);
		}

		DanceSelect(room);
	}

	// The dance select popup: a paid respin's event fills it with a card per dance, a card's tap
	// generates the week's objectives again for that dance.
	static void DanceSelect(GameObject room)
	{
		DanceSelectPopup select = Placeholders.Child<DanceSelectPopup>(room, "DanceSelect");
		GameObject go = select.gameObject;
		DanceCardImages images = Placeholders.Child<DanceCardImages>(go, "DanceCardImages");
		images.m_logoImagesUnlocked = new Dictionary<DanceScript.DanceType, Sprite>();
		images.m_trainingLogoImages = new Dictionary<DanceScript.DanceType, Sprite>();
		foreach (DanceScript.DanceType dance in DanceScript.m_dancesForPublic)
			images.m_logoImagesUnlocked[dance] = images.m_trainingLogoImages[dance] = Placeholders.Sprite(dance.ToString());
		Placeholders.Set(select, "m_danceImages", images);
		Placeholders.Set(select, "m_scrollWindow", Placeholders.Child<ScrollRect>(go, "Dances").gameObject);
		Placeholders.Set(select, "m_backToRedroomButton", Placeholders.Child<Button>(go, "BackToRedroom").gameObject);
		Placeholders.Set(select, "m_respinHeading", Placeholders.Child(go, "RespinHeading"));
		Placeholders.Set(select, "m_liveShowHeading", Placeholders.Child(go, "LiveShowHeading"));
		Placeholders.Set(select, "m_backButtonRoot", Placeholders.Child(go, "BackButtonRoot"));
		DanceSelectLockedPopup locked = Placeholders.Child<DanceSelectLockedPopup>(go, "LockedPopup");
		Placeholders.Set(locked, "m_popupObject", Placeholders.Child(locked.gameObject, "Popup"));
		Placeholders.Set(select, "m_lockedPopup", locked);
		foreach (string events in new[] { "m_danceChosenEvents", "m_respinChosenEventsTrainingOK", "m_respinChosenEventsTrainingFail", "m_respinChosenEventsRehearsalOK", "m_respinChosenEventsRehearsalFail" })
		{
			EventsCollection collection = Placeholders.Child<EventsCollection>(go, events.Substring(2));
			collection.m_eventsCollection = new UnityEvent();
			Placeholders.Set(select, events, collection);
		}

		// The dance card prefab: its texts, logo, background and button.
		GameObject card = Placeholders.Prefab("DanceCard");
		DanceInformationPanel info = card.AddComponent<DanceInformationPanel>();
		Placeholders.Set(info, "m_levelText", Placeholders.Child<Text>(card, "Level"));
		Placeholders.Set(info, "m_danceText", Placeholders.Child<Text>(card, "Dance"));
		Placeholders.Set(info, "m_danceImage", Placeholders.Child<Image>(card, "Logo"));
		Placeholders.Set(info, "m_background", Placeholders.Child<Image>(card, "Background"));
		Placeholders.Set(info, "m_button", card.AddComponent<Button>());
		DanceColourData colours = ScriptableObject.CreateInstance<DanceColourData>();
		colours.DanceColours = new List<DanceColourData.DanceColour>();
		Placeholders.Set(info, "m_danceColours", colours);
		Placeholders.Set(info, "m_lockedObjects", new GameObject[0]);
		Placeholders.Set(info, "m_unlockedObjects", new GameObject[0]);
		Placeholders.Set(select, "m_dancePrefab", card);

		// The respin's events open the popup for the mode that was paid for.
		GameEventListener listener = go.AddComponent<GameEventListener>();
		var training = new UnityEvent();
		Placeholders.Wire(training, select, "PopulateForTrainingRespin");
		var rehearsal = new UnityEvent();
		Placeholders.Wire(rehearsal, select, "PopulateForRehearsalRespin");
		listener.m_eventsToListenFor = new[]
		{
			new GameEventListener.SingleEventListener { m_eventToListenFor = "OpenRespinTraining", m_actionsOnEvent = training },
			new GameEventListener.SingleEventListener { m_eventToListenFor = "OpenRespinRehearsal", m_actionsOnEvent = rehearsal },
		};
	}
}
