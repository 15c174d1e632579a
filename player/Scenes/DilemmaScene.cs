// The dilemma scene: DilemmaScreenScript with the dilemma's text, its choice buttons and the
// buttons that leave; the result panel (hidden) with the result's text and a row per reward.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class DilemmaSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		package.gameObject.AddComponent<Solrenia_DilemmaScene>();
		SwitchManagedScene switcher = Placeholders.Child<SwitchManagedScene>(package.gameObject, "SceneSwitcher");
		DilemmaScreenScript screen = Placeholders.Child<DilemmaScreenScript>(package.gameObject, "DilemmaScreen");
		screen.m_coreLoopDilemmaData = DilemmaChoosingSceneBuilder.CoreLoopData;
		screen.m_redRoomDilemmaData = DilemmaChoosingSceneBuilder.RedRoomData;
		screen.m_defaultSceneName = "DilemmaScene";

		screen.m_dilemmaText = Text(screen.gameObject, "DilemmaText", DilemmaText.DilemmaTextType.Dilemma);
		screen.m_choiceAButton = Button(screen.gameObject, "ChoiceA", screen, "OnChoiceAClicked", DilemmaText.DilemmaTextType.ChoiceA);
		Text(screen.m_choiceAButton.gameObject, "Cost", DilemmaText.DilemmaTextType.ChoiceACost);
		screen.m_choiceBButton = Button(screen.gameObject, "ChoiceB", screen, "OnChoiceBClicked", DilemmaText.DilemmaTextType.ChoiceB);
		Text(screen.m_choiceBButton.gameObject, "Cost", DilemmaText.DilemmaTextType.ChoiceBCost);
		screen.m_noChoiceButton = Button(screen.gameObject, "NoChoice", screen, "OnNoChoiceClicked", DilemmaText.DilemmaTextType.ChoiceA);
		screen.m_waitForFriendsButton = Button(screen.gameObject, "WaitForFriends", switcher, "SwitchToNextScene");
		screen.m_okayButton = Button(screen.gameObject, "Okay", screen, "OkPressed");
		Placeholders.Wire(screen.m_okayButton.onClick, switcher, "SwitchToNextScene");
		screen.m_comebackLaterButton = Button(screen.gameObject, "ComebackLater", switcher, "SwitchToNextScene");
		screen.m_microgameButton = Button(screen.gameObject, "Microgame", switcher, "SwitchToNextScene");
		foreach (Button leave in new[] { screen.m_okayButton, screen.m_comebackLaterButton, screen.m_microgameButton })
			leave.gameObject.SetActive(false);

		screen.m_dilemmaResultContainer = Placeholders.Child(screen.gameObject, "Result");
		screen.m_dilemmaResultContainer.SetActive(false);
		screen.m_dilemmaResultText = Text(screen.m_dilemmaResultContainer, "ResultText", DilemmaText.DilemmaTextType.Result);
		Rewards(screen.m_dilemmaResultContainer);
		Placeholders.Finish(scene);
	}

	/// <summary>
	/// The global objects that the dilemmas read: their days and counters (a core loop dilemma every
	/// day from the first visit to the map, a red room one on the show day after two rounds, then
	/// two to three days apart). The fans' ranks and the pro dancers are the leaderboards' and
	/// the boot's.
	/// </summary>
	public static void AddGlobalObjects(GameObject globalObjects)
	{
		DilemmaParameters parameters = Placeholders.Child<DilemmaParameters>(globalObjects, "DilemmaParameters");
		parameters.m_coreDilemmaDays = (DilemmaParameters.DayOfWeekFlags)0x7f;
		parameters.m_minCoreLoopsBeforeCoreDilemma = parameters.m_maxCoreLoopsBeforeCoreDilemma = 0;
		parameters.m_redDilemmaDays = DilemmaParameters.DayOfWeekFlags.Show;
		parameters.m_minCoreLoopsBeforeRedDilemma = parameters.m_maxCoreLoopsBeforeRedDilemma = 2;
		parameters.m_minDaysBeftweenRedDilemmas = 2;
		parameters.m_maxDaysBeftweenRedDilemmas = 3;
	}

	/// <summary>A text that DilemmaText fills from the active dilemma when it is shown.</summary>
	static Text Text(GameObject parent, string name, DilemmaText.DilemmaTextType type)
	{
		Text text = Placeholders.Child<Text>(parent, name);
		DilemmaText dilemmaText = text.gameObject.AddComponent<DilemmaText>();
		dilemmaText.m_textObject = text;
		dilemmaText.m_textType = type;
		dilemmaText.m_costTypeStrings = new Dictionary<Dilemma.ChoiceCostType, string> { { Dilemma.ChoiceCostType.Nothing, "" }, { Dilemma.ChoiceCostType.Fans, "<AMOUNT> fans" }, { Dilemma.ChoiceCostType.Energy, "<AMOUNT> energy" } };
		Tags(text.gameObject, "AMOUNT", dilemmaText, "I2Amount");
		return text;
	}

	static Button Button(GameObject parent, string name, Object target, string method, object labelOrArgument = null)
	{
		Button button = Placeholders.Child<Button>(parent, name);
		Placeholders.Child<Image>(button.gameObject, "Background");
		if (labelOrArgument is DilemmaText.DilemmaTextType label)
			Text(button.gameObject, "Label", label);
		Placeholders.Wire(button.onClick, target, method, labelOrArgument is DilemmaText.DilemmaTextType ? null : labelOrArgument);
		return button;
	}

	/// <summary>The rewards' rows: a hidden reference row that DilemmaResultMultiPopulator copies for each reward.</summary>
	static void Rewards(GameObject parent)
	{
		DilemmaResultMultiPopulator rewards = Placeholders.Child<DilemmaResultMultiPopulator>(parent, "Rewards");
		GameObject row = Placeholders.Child(rewards.gameObject, "RewardRow");
		rewards.m_referenceObject = row;
		DilemmaResultStringPopulator text = row.AddComponent<DilemmaResultStringPopulator>();
		text.m_text = row.AddComponent<Text>();
		text.m_rewardTypeStrings = new Dictionary<Dilemma.DilemmaRewardType, string> { { Dilemma.DilemmaRewardType.Fans, "+<AMOUNT> fans" }, { Dilemma.DilemmaRewardType.Energy, "+<AMOUNT> energy" }, { Dilemma.DilemmaRewardType.Confidence, "+<AMOUNT> confidence" } };
		Tags(row, "AMOUNT", text, "I2Amount");
		DilemmaResultImagePopulator image = row.AddComponent<DilemmaResultImagePopulator>();
		image.m_resultImage = Placeholders.Child<Image>(row, "Icon");
		image.m_iconLookup = row.AddComponent<DilemmaResultIconLookup>();
		image.m_iconLookup.m_resultIcons = new Dictionary<Dilemma.DilemmaRewardType, Sprite>();
		foreach (Dilemma.DilemmaRewardType type in System.Enum.GetValues(typeof(Dilemma.DilemmaRewardType)))
			image.m_iconLookup.m_resultIcons[type] = null;
	}

	/// <summary>The text's variable, filled by the handler that the inspector wires to it.</summary>
	static void Tags(GameObject go, string tag, Object target, string method)
	{
		I2Tags tags = go.AddComponent<I2Tags>();
		var callback = new LocalizationVariableEvent();
		Placeholders.Wire(callback, target, method);
		Placeholders.Set(tags, "m_variableArray", new[] { new I2Variable { m_tag = tag, m_context = new VariableContext(callback) } });
	}
}
