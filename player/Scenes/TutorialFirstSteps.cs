// The tutorial from the map's first visit to the first training's result (super states BloggerIntro
// to TrainingResult): the map's, the wardrobe's and the training round's FtueScene state nodes. Each
// node's first sub-state has a tutorial character say a line and points at a handler (a hand
// on its button, an IncrementIfActive that the button's click raises once); the next sub-state,
// raised when the player does it, moves the tutorial on (the state is saved on the server).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class TutorialFirstSteps
{
	/// <summary>The map's tutorial; the map's wardrobe button, which the designer points at.</summary>
	public static FtueScene Map(GameObject map, SwitchManagedScene switcher)
	{
		FtueScene ftue = Placeholders.Child<FtueScene>(map, "FtueSceneManager");
		ConversationActions actions = ftue.gameObject.AddComponent<ConversationActions>();
		Button wardrobe = Placeholders.Child<Button>(map, "WardrobeButton");
		Placeholders.Wire(wardrobe.onClick, switcher, "SwitchTo", "WardrobeScene");

		// The name chosen on the name panel (accepted: its confirm actions), the wardrobe's button, the
		// pro dancer's button and her popup's training button.
		var nameConfirmed = (UnityEvent[])typeof(PlayerNameScript).GetField("m_onConfirmActions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.GetValue(map.GetComponentInChildren<PlayerNameScript>(true));
		GameObject name = Pointer(nameConfirmed[0], map.transform.Find("PlayerNameCanvas").gameObject, ftue);
		GameObject wardrobePointer = Pointer(wardrobe.onClick, wardrobe.gameObject, ftue);
		Button proDancer = map.transform.Find("RedRoom/ProDancerButton").GetComponent<Button>();
		GameObject proDancerPointer = Pointer(proDancer.onClick, proDancer.gameObject, ftue);
		Button training = map.transform.Find("RedRoom/ProDancerPopup/ChoicePanel/TrainingPanel/TrainingButton").GetComponent<Button>();
		GameObject trainingPointer = Pointer(training.onClick, training.gameObject, ftue);

		ConversationScript blogger = TutorialLiveRound.Line(ftue.gameObject, "BloggerConversation", "Blogger",
			"Hi, I'm the blogger who will follow your dancing! Tell my readers your name.", "OK");
		ConversationScript designer = TutorialLiveRound.Line(ftue.gameObject, "DesignerConversation", "Designer",
			"Love the name! A dancer needs a look: open your wardrobe.", "OK");
		ConversationScript trainer = TutorialLiveRound.Line(ftue.gameObject, "ProDancerConversation", "Pro dancer",
			"I'm your pro dancer. Come to the red room and train with me!", "OK");
		ConversationScript trainingChoice = TutorialLiveRound.Line(ftue.gameObject, "TrainingConversation", "Pro dancer",
			"Training teaches you your dance's moves. Tap Training!", "OK");
		ConversationScript result = TutorialLiveRound.Line(ftue.gameObject, "TrainingResultConversation", "Pro dancer",
			"Well done! Every training earns stars, and five stars unlock the dress rehearsal.", "OK", (ftue, "TriggerIncrementSubState", null));

		// ---- BloggerIntro to TrainingResult ----
		ftue.m_StateNodeList = new[]
		{
			Node(FtueStoreState.FTUEState.BloggerIntro,
				TutorialLiveRound.SubState("0100_BloggerConversation", (actions, "BeginConversation", blogger), (name, "SetActive", true)),
				TutorialLiveRound.SubState("0200_NameChosen", (ftue, "IncrementSuperState", null))),
			Node(FtueStoreState.FTUEState.DesignerIntro,
				TutorialLiveRound.SubState("0100_DesignerConversation", (actions, "BeginConversation", designer), (wardrobePointer, "SetActive", true)),
				TutorialLiveRound.SubState("0200_WardrobeOpened", (ftue, "IncrementSuperState", null))),
			// Back on the map before the wardrobe (a restart), the hand is on its button again.
			Node(FtueStoreState.FTUEState.WardrobeIntro, TutorialLiveRound.SubState("0100_WardrobePointer", (wardrobePointer, "SetActive", true))),
			Node(FtueStoreState.FTUEState.TrainingIntro,
				TutorialLiveRound.SubState("0100_ProDancerConversation", (actions, "BeginConversation", trainer), (proDancerPointer, "SetActive", true)),
				TutorialLiveRound.SubState("0200_ProDancerOpened", (ftue, "IncrementSuperState", null))),
			Node(FtueStoreState.FTUEState.TrainingIntroProDancer,
				TutorialLiveRound.SubState("0100_TrainingConversation", (actions, "BeginConversation", trainingChoice), (trainingPointer, "SetActive", true)),
				TutorialLiveRound.SubState("0200_TrainingStarted", (ftue, "IncrementSuperState", null))),
			// Back on the map before the training's end (a restart, a lost round), the hands are on the way to it again.
			Node(FtueStoreState.FTUEState.TrainingMatch3,
				TutorialLiveRound.SubState("0100_TrainingPointer", (proDancerPointer, "SetActive", true), (trainingPointer, "SetActive", true))),
			Node(FtueStoreState.FTUEState.TrainingResult,
				TutorialLiveRound.SubState("0100_TrainingResultConversation", (actions, "BeginConversation", result)),
				TutorialLiveRound.SubState("0200_ResultSeen", (ftue, "IncrementSuperState", null))),
		};
		return ftue;
	}

	/// <summary>The wardrobe's tutorial: the designer's line, then the wardrobe's tutorial checker, which the first item's click raises.</summary>
	public static void Wardrobe(GameObject root, GameObject ftueChecker)
	{
		FtueScene ftue = Placeholders.Child<FtueScene>(root, "FtueSceneManager");
		Placeholders.Set(ftueChecker.GetComponent<IncrementIfActive>(), "m_FTUESceneManager", ftue.gameObject);
		ConversationScript designer = TutorialLiveRound.Line(ftue.gameObject, "DesignerConversation", "Designer",
			"Here are your clothes. Tap one to try it on!", "OK");
		ftue.m_StateNodeList = new[]
		{
			Node(FtueStoreState.FTUEState.WardrobeIntro,
				TutorialLiveRound.SubState("0100_WardrobeConversation", (ftue.gameObject.AddComponent<ConversationActions>(), "BeginConversation", designer), (ftueChecker, "SetActive", true)),
				TutorialLiveRound.SubState("0200_ItemTriedOn", (ftue, "IncrementSuperState", null))),
		};
	}

	/// <summary>
	/// The training round's tutorial: the pro dancer's line, whose option sets up the tutorial's
	/// board and objectives and lets the round begin; the round's end goes back to the map.
	/// </summary>
	public static FtueScene Training(GameObject root)
	{
		FtueScene ftue = Placeholders.Child<FtueScene>(root, "FtueSceneManager");
		ConversationScript trainer = TutorialLiveRound.Line(root, "TrainingConversation", "Pro dancer",
			"Match tiles of the move to fill its card, then tap the card to dance it!", "Let's train!",
			(root.GetComponentInChildren<Match3Script>(true), "SetupPredefinedBoardForFtue", true));
		TutorialLiveRound.HoldRound(root, trainer);
		ftue.m_StateNodeList = new[]
		{
			Node(FtueStoreState.FTUEState.TrainingMatch3,
				TutorialLiveRound.SubState("0100_TrainingConversation", (root.AddComponent<ConversationActions>(), "BeginConversation", trainer)),
				TutorialLiveRound.RoundCompleted(ftue, root.GetComponentInChildren<SwitchManagedScene>(true))),
		};
		return ftue;
	}

	static FtueScene.StateNode Node(FtueStoreState.FTUEState state, params FtueScene.SubStates[] subStates)
	{
		return new FtueScene.StateNode { superStateName = state, m_subState = subStates };
	}

	/// <summary>A hand on a handler's object, shown by a sub-state; the handler's event raises the next sub-state once.</summary>
	static GameObject Pointer(UnityEvent handler, GameObject at, FtueScene ftue)
	{
		IncrementIfActive pointer = Placeholders.Child<IncrementIfActive>(at, "FtuePointer");
		Placeholders.Set(pointer, "m_FTUESceneManager", ftue.gameObject);
		pointer.gameObject.SetActive(false);
		Placeholders.Wire(handler, pointer, "IncreaseSubstateIfActive");
		return pointer.gameObject;
	}
}
