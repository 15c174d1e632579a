// The tutorial's last part, from LeaderboardIntro to End: the state nodes that the leaderboards',
// the map's and the live show's FtueScene hold for it. Each state opens a line of the tutorial's
// character in the scene's conversation; its option closes it, and the sub-states that follow wait
// for the player's tap on the step's own handler (the fame map's button, the rank reached, the pro
// dilemma, the live show's button) before the state moves on.
using UnityEngine;
using UnityEngine.UI;
using State = FtueStoreState.FTUEState;

public static class TutorialEnd
{
	/// <summary>The leaderboards: the board explained; its line answered ends LeaderboardIntro, and the board's OK goes back to the map.</summary>
	public static void AddToLeaderboards(GameObject root)
	{
		FtueScene ftue = TutorialLiveRound.SceneFtue(root);
		ConversationScript conversation = TutorialLiveRound.Conversation(root, "TutorialConversation");
		TutorialLiveRound.Node(ftue, State.LeaderboardIntro,
			Line(ftue, conversation, "0100_LeaderboardConversation", "Blogger", "This is the weekly leaderboard: every fan you win moves you up it. Tap OK to go back to the map.", "Got it", true),
			TutorialLiveRound.SubState("0200_LeaderboardSeen", (ftue, "IncrementSuperState", null)));
	}

	/// <summary>The map: the fame map, the outro, the pro dilemma, the free energy, the live show's intro and outro.</summary>
	public static void AddToMap(GameObject map)
	{
		FtueScene ftue = TutorialLiveRound.SceneFtue(map);
		ConversationScript conversation = TutorialLiveRound.Conversation(map, "TutorialConversation");
		(FtueScene, string, object) next = (ftue, "IncrementSuperState", null);

		// The fame map: opened from its button, its marker waits for the end of FameMapIntro; passing
		// rank D opens the rank's reward, whose close moves FameMapRankD on (FameMap's own code).
		FameMap fameMap = map.GetComponentInChildren<FameMap>(true);
		Placeholders.Set(fameMap, "m_ftueScene", ftue);
		Placeholders.Wire(map.transform.Find("FameMapButton").GetComponent<Button>().onClick, ftue, "TriggerIncrementSubState");
		TutorialLiveRound.Node(ftue, State.FameMapIntro,
			Line(ftue, conversation, "0100_FameMapConversation", "Blogger", "Your fans move you up the fame map. Open it to see your rank!", "Show me", false),
			Line(ftue, conversation, "0200_FameMapOpened", "Blogger", "Each rank you reach brings a reward. Let's see how far your fans take you!", "Go!", true),
			TutorialLiveRound.SubState("0300_FameMapProgress", next));
		TutorialLiveRound.Node(ftue, State.FameMapRankD,
			TutorialLiveRound.SubState("0100_FameMapToRankD"),
			Line(ftue, conversation, "0200_RankDReached", "Blogger", "You reached rank D! Win more fans to climb higher.", "Great", true),
			TutorialLiveRound.SubState("0300_RankDDone", next));

		TutorialLiveRound.Node(ftue, State.Outro,
			Line(ftue, conversation, "0100_OutroConversation", "Blogger", "You're a natural! Your pro dancer has something to tell you.", "OK", true),
			TutorialLiveRound.SubState("0200_OutroDone", next));
		TutorialLiveRound.Node(ftue, State.OutroProDancer,
			Line(ftue, conversation, "0100_ProDancerConversation", "Pro dancer", "I'm proud of you, partner! Come to me whenever you want to train.", "Will do", true),
			TutorialLiveRound.SubState("0200_ProDancerDone", next));

		// The pro dilemma: its button (hidden by its Awake before ProDilemma) shown, the dilemma
		// answered, and the tutorial window's OK after it.
		ProDilemmaButton dilemmaButton = map.GetComponentInChildren<ProDilemmaButton>(true);
		Button dilemmaEnd = map.transform.Find("ProDilemmas/DilemmaFTUEEnd/OK").GetComponent<Button>();
		Placeholders.Wire(dilemmaEnd.onClick, ftue, "TriggerIncrementSubState");
		TutorialLiveRound.Node(ftue, State.ProDilemma,
			Line(ftue, conversation, "0100_ProDilemmaConversation", "Blogger", "Your pro dancer has a dilemma for you: tap the dilemma button and help out!", "OK", false, (dilemmaButton, "ShowDilemmaButton", null)),
			TutorialLiveRound.SubState("0200_ProDilemmaAnswered", next));

		// The free energy: the option's tap fills the energy for the live show (a tutorial map visit
		// drains energy above 50 to it).
		FtueSupportMapScene support = Placeholders.Child<FtueSupportMapScene>(map, "FtueSupport");
		support.m_endOfFtueEnergy = 50f;
		TutorialLiveRound.Node(ftue, State.FreeEnergy,
			Line(ftue, conversation, "0100_FreeEnergyConversation", "Blogger", "Here's free energy for your first live show!", "Thanks!", true, (support, "MaxEnergy", null)),
			TutorialLiveRound.SubState("0200_FreeEnergyGiven", next));

		// The live show: the pro dancer's popup shows its button in LiveShowIntro; its tap starts the
		// show (after a profile sync) and moves the tutorial on to LiveShowPlaying.
		Button show = map.transform.Find("RedRoom/ProDancerPopup/ChoicePanel/LiveShowAvailable/LiveShowButton").GetComponent<Button>();
		Placeholders.Wire(show.onClick, ftue, "TriggerIncrementSubState");
		TutorialLiveRound.Node(ftue, State.LiveShowIntro,
			Line(ftue, conversation, "0100_LiveShowConversation", "Blogger", "Time for your first live show! Open your pro dancer and start the show.", "Let's go", false),
			TutorialLiveRound.SubState("0200_LiveShowStarted", next));

		// Back from the show's leaderboard: the last line ends the tutorial, the map leaves its tutorial backdrop and offers the dance shop's button.
		SetRedroomStatus status = map.GetComponentInChildren<SetRedroomStatus>(true);
		TutorialLiveRound.Node(ftue, State.LiveShowOutro,
			Line(ftue, conversation, "0100_LiveShowOutroConversation", "Blogger", "What a show! The stage is yours now: dance every day to win fans.", "Bye!", true),
			TutorialLiveRound.SubState("0200_TutorialDone", next, (status, "SetupBackdrop", null), (map.GetComponent<FTUEActiveChecker>(), "EnableIfNotFTUE", null)));
	}

	/// <summary>The live show's round: LiveShowPlaying's start is logged; the show's end moves it on (DanceShowScript).</summary>
	public static void AddToShow(FtueScene ftue)
	{
		TutorialLiveRound.Node(ftue, State.LiveShowPlaying, TutorialLiveRound.SubState("0100_LiveShowPlaying", (ftue, "Filler", null)));
	}

	/// <summary>
	/// A line of the tutorial's character: the sub-state that opens it in the scene's conversation.
	/// Its option closes it and runs the calls given; with next set it also moves the tutorial on,
	/// else the player's tap on the step's handler does.
	/// </summary>
	static FtueScene.SubStates Line(FtueScene ftue, ConversationScript conversation, string name, string header, string line, string option, bool next, params (Object, string, object)[] calls)
	{
		var action = new System.Collections.Generic.List<(Object, string, object)>(calls) { (conversation, "ConverationClose", null) };
		if (next)
			action.Add((ftue, "TriggerIncrementSubState", null));
		ConversationState state = TutorialLiveRound.State(conversation, name, header, line, option, action.ToArray());
		return TutorialLiveRound.SubState(name, (conversation, "ConversationStartInState", state));
	}
}
