// The tutorial's part of the live round's scene (Match3SceneLive): the FtueScene whose Match3Intro
// sub-states open the round's conversation and, when the round is over, move the tutorial to its
// next super state and go to the map; and the conversation popup with its states, each a line and
// one option that moves it on; its last option sets up the tutorial's fixed board. Also the pieces
// other scenes' tutorials use: conversations, a character's line, sub-states, the round's end.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class TutorialLiveRound
{
	public static FtueScene Add(GameObject root)
	{
		SwitchManagedScene switcher = root.GetComponentInChildren<SwitchManagedScene>(true);
		Match3Script match3 = root.GetComponentInChildren<Match3Script>(true);
		FtueScene ftue = Placeholders.Child<FtueScene>(root, "FtueSceneManager");
		ConversationScript conversation = Conversation(root, "RoundConversation");
		// Its last option sets up the tutorial's own board and objectives, then the round begins.
		ConversationState rules = State(conversation, "Rules", "Judge", "Match three tiles of a move to dance it. Fill the judges' meter before your moves run out!", "Let's dance!",
			(match3, "SetupPredefinedBoardForFtue", true), (conversation, "ConverationClose", null));
		conversation.m_startingState = State(conversation, "Welcome", "Judge", "Welcome to your first show! The judges are watching.", "How do I dance?",
			(conversation, "ConversationChangeState", rules));

		HoldRound(root, conversation);

		// Sub-state 0 opens the conversation; the next, once the round is over (its end raises
		// TriggerIncrementSubState), ends the live round's super state and goes to the map.
		ftue.m_StateNodeList = new[]
		{
			new FtueScene.StateNode
			{
				superStateName = FtueStoreState.FTUEState.Match3Intro,
				m_subState = new[]
				{
					SubState("0100_RoundConversation", (root.AddComponent<ConversationActions>(), "BeginConversation", conversation)),
					RoundCompleted(ftue, switcher),
				},
			},
		};
		return ftue;
	}

	/// <summary>Adds a state node to the scene's list: its super state and its sub-states in order.</summary>
	public static void Node(FtueScene ftue, FtueStoreState.FTUEState state, params FtueScene.SubStates[] subStates)
	{
		AddNodes(ftue, new FtueScene.StateNode { superStateName = state, m_subState = subStates });
	}

	/// <summary>The round's objectives banner, and with it the board's input, waits for the conversation to close.</summary>
	public static void HoldRound(GameObject root, ConversationScript conversation)
	{
		Placeholders.Set(root.GetComponentInChildren<SwooshScript>(true), "m_swooshBlockers", new List<GameObject> { conversation.m_conversationPopupPanel });
	}

	/// <summary>A tutorial round's end (the results' tutorial event raises it): the next super state, and the map.</summary>
	public static FtueScene.SubStates RoundCompleted(FtueScene ftue, SwitchManagedScene switcher)
	{
		return SubState("0200_RoundCompleted", (ftue, "IncrementSuperState", null), (switcher, "SwitchTo", "MapScene"));
	}

	public static FtueScene.SubStates SubState(string name, params (Object target, string method, object argument)[] calls)
	{
		var subState = new FtueScene.SubStates { m_subStateName = name, m_event = new UnityEvent() };
		foreach (var call in calls)
			Placeholders.Wire(subState.m_event, call.target, call.method, call.argument);
		return subState;
	}

	/// <summary>The scene's FtueScene: the one under root, else a new one.</summary>
	public static FtueScene SceneFtue(GameObject root)
	{
		FtueScene ftue = root.GetComponentInChildren<FtueScene>(true);
		if (ftue == null)
		{
			ftue = Placeholders.Child<FtueScene>(root, "FtueSceneManager");
			ftue.m_StateNodeList = new FtueScene.StateNode[0];
		}
		return ftue;
	}

	/// <summary>Adds state nodes to the scene's FtueScene list.</summary>
	public static void AddNodes(FtueScene ftue, params FtueScene.StateNode[] nodes)
	{
		var list = new List<FtueScene.StateNode>(ftue.m_StateNodeList ?? new FtueScene.StateNode[0]);
		list.AddRange(nodes);
		ftue.m_StateNodeList = list.ToArray();
	}

	/// <summary>
	/// A tutorial character's line: a conversation of one state, whose option closes it and runs the calls.
	/// </summary>
	public static ConversationScript Line(GameObject parent, string name, string header, string line, string option, params (Object target, string method, object argument)[] calls)
	{
		ConversationScript conversation = Conversation(parent, name);
		var action = new List<(Object, string, object)> { (conversation, "ConverationClose", null) };
		action.AddRange(calls);
		conversation.m_startingState = State(conversation, "Line", header, line, option, action.ToArray());
		return conversation;
	}

	/// <summary>
	/// A conversation: its popup (hidden) with the hangers that its states fill, the default top
	/// panel and option panel prefabs, and the tags its texts read.
	/// </summary>
	public static ConversationScript Conversation(GameObject parent, string name)
	{
		ConversationScript conversation = Placeholders.Child<ConversationScript>(parent, name);
		conversation.m_conversationPopupPanel = Placeholders.Child(conversation.gameObject, "Popup");
		conversation.m_conversationPopupPanel.SetActive(false);
		conversation.m_chatPopupRect = conversation.m_conversationPopupPanel.AddComponent<RectTransform>();
		conversation.m_topPanelHanger = Placeholders.Child(conversation.m_conversationPopupPanel, "Top");
		conversation.m_optionPanelsHanger = Placeholders.Child(conversation.m_conversationPopupPanel, "Options");
		conversation.m_i2Tags = conversation.gameObject.AddComponent<I2Tags>();

		ConversationTopPanel top = Placeholders.Prefab(name + "TopPanel").AddComponent<ConversationTopPanel>();
		top.m_headerPanel = Placeholders.Child(top.gameObject, "Header");
		top.m_header = Placeholders.Child<Text>(top.m_headerPanel, "HeaderText");
		top.m_bodyPanel = Placeholders.Child(top.gameObject, "Body");
		top.m_text = Placeholders.Child<Text>(top.m_bodyPanel, "BodyText");
		conversation.m_defaultTopPanelToUse = top;

		ConversationOptionPanel option = Placeholders.Prefab(name + "OptionPanel").AddComponent<ConversationOptionPanel>();
		option.gameObject.AddComponent<Button>();
		option.m_text = Placeholders.Child<Text>(option.gameObject, "Text");
		conversation.m_defaultOptionPanelToUse = option;
		return conversation;
	}

	/// <summary>A state: the top panel's header and line, and one option whose action runs the calls.</summary>
	public static ConversationState State(ConversationScript conversation, string name, string header, string line, string option, params (Object target, string method, object argument)[] action)
	{
		ConversationState state = Placeholders.Child<ConversationState>(conversation.gameObject, name);
		state.m_topPanel = state.gameObject.AddComponent<ConversationTopPanelInstance>();
		state.m_topPanel.m_headerTerm = header;
		state.m_topPanel.m_textTerm = line;
		ConversationOptionPanelInstance optionInstance = Placeholders.Child<ConversationOptionPanelInstance>(state.gameObject, "Option");
		optionInstance.m_textTerm = option;
		optionInstance.m_action = new UnityEvent();
		foreach (var call in action)
			Placeholders.Wire(optionInstance.m_action, call.target, call.method, call.argument);
		state.m_optionsPanels = new[] { optionInstance };
		return state;
	}
}
