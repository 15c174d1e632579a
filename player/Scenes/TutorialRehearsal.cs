// The tutorial's middle part, from DressRehearsalIntro to LeaderboardIntro: the map's FtueScene nodes
// (the pro dancer's line on the dress rehearsal, the tutorial gacha's bag, its runner and its reveal,
// the dress chosen in the costume designer, whose pro dancer's popup then starts the rehearsal) and
// the live round's node of the second rehearsal, whose board the tutorial sets up and whose end goes
// to the leaderboards. Each node opens a line of its character, then waits for the player's tap.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using State = FtueStoreState.FTUEState;

public static class TutorialRehearsal
{
	public static void AddToMap(GameObject map)
	{
		FtueScene ftue = TutorialLiveRound.SceneFtue(map);
		GameObject tutorial = Placeholders.Child(map, "RehearsalTutorial");
		ConversationActions actions = tutorial.AddComponent<ConversationActions>();
		// The runner who brings the tutorial's bag.
		FtueMapScene runner = tutorial.AddComponent<FtueMapScene>();
		runner.Runner = Placeholders.Child(tutorial, "Runner");
		runner.Runner.SetActive(false);

		// The tutorial's bag, which the runner brings: its tap opens the tutorial gacha; the reveal's Next moves the tutorial on.
		GalvodorApiGacha gacha = map.GetComponentInChildren<GalvodorApiGacha>(true);
		Placeholders.Set(gacha, "m_ftueScene", ftue);
		Button bag = Placeholders.Child<Button>(map.transform.Find("Gacha/GachaPick").gameObject, "FtueBag");
		bag.gameObject.SetActive(false);
		ConversationScript runnerIntro = Line(tutorial, "RunnerIntro", "Runner", "Special delivery from your fans! Tap the bag to open it.", "OK", null);
		Placeholders.Wire(bag.onClick, runnerIntro, "ConverationClose");
		Placeholders.Wire(bag.onClick, gacha, "TriggerGachaFtue");
		Placeholders.Wire(bag.onClick, bag.gameObject, "SetActive", false);
		Placeholders.Wire(bag.onClick, ftue, "TriggerIncrementSubState");
		ConversationScript runnerOutro = Line(tutorial, "RunnerOutro", "Runner", "Lovely! Now pick your dress for the rehearsal in the costume designer.", "Thanks!", ftue);
		UIManager gachaUI = map.GetComponentInChildren<UIManager>(true);
		PopupHandler proDancer = map.transform.Find("RedRoom/ProDancerPopup").GetComponent<PopupHandler>();

		// The bag's reveal: its Next (a sub-state in the tutorial, GalvodorApiGacha.OnClickNext) shows the dress and the
		// runner goes; the runner's line's option then closes the reveal.
		FtueScene.StateNode outro = Node(State.GachaRunnerOutro, runnerOutro, actions,
			TutorialLiveRound.SubState("0200_DressRevealed", (runner, "TriggerRunner", false)), (runner, "TriggerRunner", true));
		outro.m_subState = new[] { outro.m_subState[0], outro.m_subState[1],
			TutorialLiveRound.SubState("0300_RevealClosed", (runnerOutro, "ConverationClose", null), (gachaUI, "ShowGachaPick", null), (ftue, "IncrementSuperState", null)) };

		TutorialLiveRound.AddNodes(ftue,
			Node(State.DressRehearsalIntro, Line(tutorial, "RehearsalIntro", "ProDancer", "Next comes your dress rehearsal: the judges want to see you in a new dress!", "Where do I get one?", ftue), actions,
				TutorialLiveRound.SubState("0200_RehearsalIntroRead", (ftue, "IncrementSuperState", null))),
			Node(State.GachaIntro, Line(tutorial, "GachaIntro", "ProDancer", "Your fans have sent you a gift bag. Here it comes!", "OK", ftue), actions,
				TutorialLiveRound.SubState("0200_GachaIntroRead", (ftue, "IncrementSuperState", null))),
			Node(State.GachaRunnerIntro, runnerIntro, actions,
				TutorialLiveRound.SubState("0200_GachaOpened", (ftue, "IncrementSuperState", null)), (runner, "TriggerRunner", true), (bag.gameObject, "SetActive", true)),
			outro,
			// The designer's dress in the tutorial moves it on by itself (CostumeDesignerPopup.DoneButtonPressed); the pro
			// dancer's popup chooses the week's objectives that the designer recommends for, and its rehearsal button
			// starts DressRehearsalMatch3's round, whose node holds that state's sub-states (AddRound).
			Node(State.DressSelect, Line(tutorial, "DressSelect", "Designer", "Open the costume designer and choose the dress I recommend.", "OK", null), actions, null,
				(proDancer, "OpenIfHighEnoughPriorityOtherwiseDont", null)));
	}

	/// <summary>
	/// The live round's second rehearsal: the judge's line, whose option has the tutorial set up the
	/// round's board; the round's won end (its results' second rehearsal event) saves LeaderboardIntro
	/// and goes to the leaderboards.
	/// </summary>
	public static void AddRound(GameObject root, FtueScene ftue, Match3Script match3)
	{
		GameObject tutorial = Placeholders.Child(root, "RehearsalTutorial");
		ConversationActions actions = tutorial.AddComponent<ConversationActions>();
		SwitchManagedScene switcher = root.GetComponentInChildren<SwitchManagedScene>(true);
		ObjectiveSceneScript results = root.GetComponentInChildren<ObjectiveSceneScript>(true);
		Placeholders.Set(results, "m_ftueSecondRehearsal", new UnityEvent());
		Placeholders.Wire(results.m_ftueSecondRehearsal, ftue, "TriggerIncrementSubState");
		FtueScene.StateNode node = Node(State.DressRehearsalMatch3, Line(tutorial, "SecondRehearsal", "Judge", "Your dress rehearsal! Your dress brings you fans; dance every move of the routine.", "Let's dance!", ftue), actions,
			TutorialLiveRound.SubState("0200_RehearsalBoard", (match3, "SetupBoardForSecondRehearsalFtue", true)));
		node.m_subState = new[] { node.m_subState[0], node.m_subState[1],
			TutorialLiveRound.SubState("0300_RoundCompleted", (ftue, "IncrementSuperState", null), (switcher, "SwitchTo", "LeaderboardsScene")) };
		TutorialLiveRound.AddNodes(ftue, node);
	}

	// A one-line conversation; its option closes it and, given the scene's FtueScene, moves the tutorial on.
	static ConversationScript Line(GameObject parent, string name, string header, string line, string option, FtueScene ftue)
	{
		return ftue == null
			? TutorialLiveRound.Line(parent, name, header, line, option)
			: TutorialLiveRound.Line(parent, name, header, line, option, (ftue, "TriggerIncrementSubState", null));
	}

	// A state's node: sub-state 0 opens its line (and runs the pointing calls), then the given next sub-state.
	static FtueScene.StateNode Node(State state, ConversationScript line, ConversationActions actions, FtueScene.SubStates? next, params (Object target, string method, object argument)[] pointers)
	{
		var calls = new System.Collections.Generic.List<(Object, string, object)> { (actions, "BeginConversation", line) };
		calls.AddRange(pointers);
		FtueScene.SubStates first = TutorialLiveRound.SubState("0100_" + line.name, calls.ToArray());
		return new FtueScene.StateNode { superStateName = state, m_subState = next == null ? new[] { first } : new[] { first, next.Value } };
	}
}
