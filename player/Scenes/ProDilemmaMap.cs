// The map's pro dilemmas: ProDilemmaManager with its chat popup (the pro's name, the chat panel, the
// choice buttons, continue and OK, the reward text), its tutorial windows, the chat bubble prefabs,
// and the map's pro dilemma button. The dilemmas themselves are downloaded (the "ProDilemmas"
// engagement names their source: stubs/DeltaDNA/Engage/ProDilemmas.json) and kept as
// ProDilemmas.json in the data folder.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ProDilemmaMap
{
	public static void Add(GameObject map)
	{
		ProDilemmaManager manager = Placeholders.Child<ProDilemmaManager>(map, "ProDilemmas");
		I2Tags tags = manager.gameObject.AddComponent<I2Tags>();
		manager.gameObject.AddComponent<DynamicLocalize>();
		Placeholders.Set(manager, "m_tags", tags);
		Placeholders.Set(manager, "m_proDilemmas", new ProDilemmaManager.DilemmaContainer { dilemmas = new List<ProDilemmaManager.Dilemmas>() });
		Placeholders.Set(manager, "m_proRemapsEVMERA", new List<ProDilemmaManager.ProRemap>());

		GameObject popup = Placeholders.Child(manager.gameObject, "DilemmaPopup");
		popup.SetActive(false);
		// Each opening of the popup (the map's button, or a tutorial window's OK) sets the day's dilemma up in it.
		EventsOnEnable onOpen = popup.AddComponent<EventsOnEnable>();
		onOpen.m_onEnableEvent = new UnityEngine.Events.UnityEvent();
		Placeholders.Wire(onOpen.m_onEnableEvent, manager, "SetupDilemmas");
		Placeholders.Set(manager, "m_DilemmaPopup", popup);
		Placeholders.Set(manager, "m_proName", Placeholders.Child<Text>(popup, "ProName"));
		Placeholders.Set(manager, "m_chatPanel", Placeholders.Child(popup, "Chat"));
		var choices = new List<GameObject>();
		for (int i = 0; i < 2; i++)
		{
			Button choice = Button(popup, "Choice" + i, manager, "SelectChoice", i);
			DynamicLocalize label = Placeholders.Child<DynamicLocalize>(choice.gameObject, "Text");
			label.m_text = label.gameObject.AddComponent<Text>();
			choices.Add(choice.gameObject);
		}
		Placeholders.Set(manager, "m_choiceButtons", choices);
		Placeholders.Set(manager, "m_continueButton", Button(popup, "Continue", manager, "ContinueToReward").gameObject);
		Button ok = Button(popup, "OK", manager, "CloseDilemma", popup);
		Placeholders.Wire(ok.onClick, manager, "ShowFTUEEnd");
		Placeholders.Set(manager, "m_okButton", ok.gameObject);
		Placeholders.Set(manager, "m_rewardText", Placeholders.Child<UI.Sources.TextWithIcon>(popup, "Reward"));

		// The tutorial's windows: the first pro dilemma during the tutorial, for a player who came
		// before pro dilemmas, and its end; each opens the dilemma's popup or closes.
		GameObject ftueNew = Window(manager.gameObject, "DilemmaFTUENew", "Your pro dancer has a dilemma for you!", popup);
		GameObject ftueExisting = Window(manager.gameObject, "DilemmaFTUEExisting", "Pro dancers now ask you for advice every day!", popup);
		GameObject ftueEnd = Window(manager.gameObject, "DilemmaFTUEEnd", "Come back tomorrow for another pro dilemma.", null);
		Placeholders.Set(manager, "m_DilemmaFTUENew", ftueNew);
		Placeholders.Set(manager, "m_DilemmaFTUEExisting", ftueExisting);
		Placeholders.Set(manager, "m_DilemmaFTUEEnd", ftueEnd);
		GameObject newBadge = Placeholders.Child(manager.gameObject, "NewFeatureBadge");
		newBadge.SetActive(false);
		Placeholders.Set(manager, "m_ftueObjects", new[] { newBadge });

		Placeholders.Set(manager, "m_proBubble", Bubble("ProBubble", false));
		Placeholders.Set(manager, "m_playerBubble", Bubble("PlayerBubble", true));
		Placeholders.Set(manager, "m_loading", Bubble("LoadingBubble", false));

		// The map's button: it hides itself and opens the day's dilemma.
		GameObject buttonObject = Placeholders.Child(map, "ProDilemmaButton");
		ProDilemmaButton proButton = buttonObject.AddComponent<ProDilemmaButton>();
		Placeholders.Set(proButton, "m_proDilemmaManager", manager);
		Placeholders.Set(proButton, "m_bringToAttention", Placeholders.Child(buttonObject, "Attention"));
		Button button = buttonObject.AddComponent<Button>();
		Placeholders.Wire(button.onClick, proButton, "OnPress");
		Placeholders.Wire(button.onClick, manager, "OpenDilemma");
	}

	static Button Button(GameObject parent, string name, Object target, string method, object argument = null)
	{
		Button button = Placeholders.Child<Button>(parent, name);
		button.gameObject.SetActive(false);
		Placeholders.Wire(button.onClick, target, method, argument);
		return button;
	}

	/// <summary>A tutorial window: its text and a button that closes it (and opens the dilemma's popup).</summary>
	static GameObject Window(GameObject parent, string name, string text, GameObject opens)
	{
		GameObject window = Placeholders.Child(parent, name);
		window.SetActive(false);
		Placeholders.Child<Text>(window, "Text").text = text;
		Button ok = Placeholders.Child<Button>(window, "OK");
		Placeholders.Wire(ok.onClick, window, "SetActive", false);
		if (opens != null)
		{
			Placeholders.Wire(ok.onClick, opens, "SetActive", true);
		}
		return window;
	}

	/// <summary>A chat bubble prefab: its message (typed out in the player's) and the pro's picture.</summary>
	static GameObject Bubble(string name, bool typed)
	{
		GameObject bubble = Placeholders.Prefab(name);
		bubble.AddComponent<RectTransform>();
		bubble.AddComponent<LayoutElement>();
		DilemmaBubble dilemmaBubble = bubble.AddComponent<DilemmaBubble>();
		Text message = Placeholders.Child<Text>(bubble, "Message");
		message.gameObject.AddComponent<RectTransform>();
		if (typed)
			message.gameObject.AddComponent<TeleTypeText>();
		Placeholders.Set(dilemmaBubble, "m_message", message);
		Placeholders.Set(dilemmaBubble, "m_picture", Placeholders.Child<Image>(bubble, "Picture"));
		return bubble;
	}
}
