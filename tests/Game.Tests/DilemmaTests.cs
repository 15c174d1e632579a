/*
 * Drives the game through scripted steps against a local server to check the day's dilemma, a
 * delayed choice, the live round's conversation, how the tutorial state is saved, and the pro
 * dilemma popup. Each test makes its own GameEnvironment and plays lists of steps: scenes to
 * reach, methods to tap, frames to run and objects to click. It then reads the scene's UI text and
 * the server's single profile, always under env.Server.Sync. ToTheMap and TextAt are shared by the
 * tests.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DilemmaTests
{
	/// <summary>
	/// Goes from the live round to the map with the tutorial's store state disabled through the
	/// debug function, the starting point of most tests here.
	/// </summary>
	static readonly string[] ToTheMap = { "scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene" };

	/// <summary>
	/// GameObject.Find returns null for a missing path, so a missing element or one without a Text
	/// fails the test right at this call.
	/// </summary>
	static string TextAt(string path)
	{
		return GameObject.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void The_days_dilemma_opens_from_the_map_and_a_choice_shows_its_result_and_adds_its_fans()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);

		// On a day with a fresh dilemma this push-then-switch lands on DilemmaScene; the same pair
		// at the end of the test lands back on MapScene.
		env.Play("tap SwitchManagedScene.PushDilemmaSceneIfRequired", "tap SwitchManagedScene.SwitchToNextScene", "scene DilemmaScene");
		Assert.Equal("A rival spills her drink on your dress just before the rehearsal.", TextAt("DilemmaScene/DilemmaScreen/DilemmaText"));
		Assert.Equal("Demand an apology", TextAt("DilemmaScene/DilemmaScreen/ChoiceB/Label"));
		// The Result panel does not exist until a choice is made.
		Assert.Null(GameObject.Find("DilemmaScene/DilemmaScreen/Result"));

		// Choice A pays at once: 30 frames later the result text, one cloned reward row and the
		// Complete state are all there.
		env.Play("tap DilemmaScreenScript.OnChoiceAClicked", "frames 30");
		Assert.Equal("The crowd loves your good humour.", TextAt("DilemmaScene/DilemmaScreen/Result/ResultText"));
		Assert.Equal("+50 fans", TextAt("DilemmaScene/DilemmaScreen/Result/Rewards/RewardRow(Clone)"));
		Assert.Equal(DilemmaInstance.GameDilemmaStateEnum.Complete, DilemmaManager.Instance.ActiveDilemma.GameDilemmaState);
		// The choice's 50 fans reach the server's profile, not just the screen.
		lock (env.Server.Sync)
			Assert.Equal(50, env.Server.Profiles.Values.Single().Fans);

		// OK leaves for the map; with the dilemma Complete, the second push-and-switch stays on
		// MapScene instead of reopening it.
		env.Play("tap DilemmaScreenScript.OkPressed", "tap SwitchManagedScene.SwitchToNextScene", "scene MapScene",
			"tap SwitchManagedScene.PushDilemmaSceneIfRequired", "tap SwitchManagedScene.SwitchToNextScene", "scene MapScene");
		Assert.Equal("MapScene", BRIBERO.Singleton<ScenePackageManager>.Instance.GetCurrentSceneName());
	}

	[Fact]
	public void A_delayed_choice_shows_its_result_the_next_day()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);
		// Choice B is delayed, so ComebackLater shows and no Result panel is made.
		env.Play("tap SwitchManagedScene.PushDilemmaSceneIfRequired", "tap SwitchManagedScene.SwitchToNextScene", "scene DilemmaScene",
			"tap DilemmaScreenScript.OnChoiceBClicked", "frames 30");
		Assert.NotNull(GameObject.Find("DilemmaScene/DilemmaScreen/ComebackLater"));
		Assert.Null(GameObject.Find("DilemmaScene/DilemmaScreen/Result"));
		env.Play("tap SwitchManagedScene.SwitchToNextScene", "scene MapScene");

		// The next day: the game comes back from the background to a server a day later.
		try
		{
			// 24 * 60 * 60 = 86400 seconds, one day; the finally block sets it back to 0 so the
			// shifted clock does not reach later tests.
			GameServer.Server.ClockOffset = 24 * 60 * 60;
			// The pause and resume pair, then 60 frames, let the game act on the server's new day.
			EngineLoop.SetPause(true);
			EngineLoop.SetPause(false);
			env.Play("frames 60");
		}
		finally
		{
			GameServer.Server.ClockOffset = 0;
		}
		// The CoreLoop dilemma is read by its source from m_activeDilemmas; after the day change
		// it waits in PlayerChosenResultToday to be shown.
		Assert.Equal(DilemmaInstance.GameDilemmaStateEnum.PlayerChosenResultToday, DilemmaManager.Instance.m_activeDilemmas[Dilemma.DilemmaSource.CoreLoop].GameDilemmaState);
		env.Play("tap SwitchManagedScene.PushDilemmaSceneIfRequired", "tap SwitchManagedScene.SwitchToNextScene", "scene DilemmaScene", "frames 30");
		// Either of choice B's two outcomes passes: the shown text is the item and the array is
		// the set it must be in.
		Assert.Contains(TextAt("DilemmaScene/DilemmaScreen/Result/ResultText"), new[] { "She apologises in front of everyone.", "She ignores you, and you rest instead." });
		Assert.NotNull(GameObject.Find("DilemmaScene/DilemmaScreen/Okay"));
		// Showing the delayed result moves the dilemma to Complete.
		Assert.Equal(DilemmaInstance.GameDilemmaStateEnum.Complete, DilemmaManager.Instance.ActiveDilemma.GameDilemmaState);
	}

	[Fact]
	public void The_live_rounds_conversation_shows_its_lines_and_an_option_moves_it_on_then_closes_it()
	{
		using var env = new GameEnvironment();
		const string Popup = "Match3SceneLive/RoundConversation/Popup";
		// There is no tutorial skip here, so within 60 frames the live round opens its
		// conversation popup with its first line and option.
		env.Play("scene Match3SceneLive", "frames 60");
		Assert.Equal("Welcome to your first show! The judges are watching.", TextAt(Popup + "/Top/RoundConversationTopPanel(Clone)/Body/BodyText"));
		Assert.Equal("How do I dance?", TextAt(Popup + "/Options/RoundConversationOptionPanel(Clone)/Text"));

		// Tapping the option moves the conversation to its next line and a new option.
		env.Play("tap ConversationOptionPanel.OnClickListener", "frames 60");
		Assert.StartsWith("Match three tiles", TextAt(Popup + "/Top/RoundConversationTopPanel(Clone)/Body/BodyText"));
		Assert.Equal("Let's dance!", TextAt(Popup + "/Options/RoundConversationOptionPanel(Clone)/Text"));
		// Only one option panel remains under Options, so the tap replaced the old option rather
		// than adding another.
		Assert.Single(GameObject.Find(Popup + "/Options").transform.Cast<Transform>());

		// The last option closes the popup within two frames and leaves the tutorial's super state
		// at Match3Intro.
		env.Play("tap ConversationOptionPanel.OnClickListener", "frames 2");
		Assert.Null(GameObject.Find(Popup));
		Assert.Equal(FtueStoreState.FTUEState.Match3Intro, FtueStoreState.GetSuperState());
	}

	[Fact]
	public void The_tutorial_moves_past_the_live_round_saves_its_state_and_a_restart_resumes_there()
	{
		using var env = new GameEnvironment();
		// Both options, then the sub state increment, take the tutorial on to BloggerIntro.
		env.Play("scene Match3SceneLive", "tap ConversationOptionPanel.OnClickListener", "tap ConversationOptionPanel.OnClickListener",
			"tap FtueScene.TriggerIncrementSubState", "scene MapScene", "frames 5");
		Assert.Equal(FtueStoreState.FTUEState.BloggerIntro, FtueStoreState.GetSuperState());
		// The server keeps the state as its enum name in the profile's Info["ftue"].
		lock (env.Server.Sync)
			Assert.Equal("BloggerIntro", (string)env.Server.Profiles.Values.Single().Info["ftue"]);

		// Reaching MapScene after the restart with BloggerIntro still set shows the state was
		// resumed, not started over.
		env.Restart();
		env.Play("scene MapScene");
		Assert.Equal(FtueStoreState.FTUEState.BloggerIntro, FtueStoreState.GetSuperState());
		Assert.Equal("MapScene", BRIBERO.Singleton<ScenePackageManager>.Instance.GetCurrentSceneName());
	}

	// The pro dilemmas that the "ProDilemmas" engagement's source serves, kept by an earlier download.
	static readonly string ProDilemmasJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/DeltaDNA/Engage/ProDilemmas.json"));

	[Fact]
	public void The_days_pro_dilemma_opens_from_the_map_a_choice_gets_the_pros_reply_and_its_reward()
	{
		using var env = new GameEnvironment();
		// Written into the environment's data folder before the map loads, so the popup finds the
		// dilemmas on disk.
		File.WriteAllText(Path.Combine(env.DataDir, "ProDilemmas.json"), ProDilemmasJson);
		env.Play(ToTheMap);
		// For a player who came before pro dilemmas the map's button opens their tutorial window, whose OK opens the
		// popup, which sets the dilemma up: its question once, its choices, nothing thrown.
		PlayerPrefs.SetInt("ProDilemmaFTUE", 0);
		// Only exceptions are kept, and the handler is removed right after the steps, since
		// logMessageReceived is a static event and would keep collecting from later code.
		var exceptions = new System.Collections.Generic.List<string>();
		Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message); };
		Application.logMessageReceived += log;
		env.Play("frames 5", "click MapScene/ProDilemmaButton", "frames 5", "click MapScene/ProDilemmas/DilemmaFTUEExisting/OK", "frames 5");
		Application.logMessageReceived -= log;
		Assert.Empty(exceptions);
		// A single bubble means the question was added once.
		Assert.Single(GameObject.Find("MapScene/ProDilemmas/DilemmaPopup/Chat").GetComponentsInChildren<DilemmaBubble>());
		Assert.Equal("Marisol", TextAt("MapScene/ProDilemmas/DilemmaPopup/ProName"));
		Assert.Equal("The big one", TextAt("MapScene/ProDilemmas/DilemmaPopup/Choice0/Text"));

		// Choice 0 is picked; the 200 frames let the chat play out before the reward is asked for.
		env.Play("tap ProDilemmaManager.SelectChoice 0", "frames 200", "tap ProDilemmaManager.ContinueToReward");
		string[] chat = GameObject.Find("MapScene/ProDilemmas/DilemmaPopup/Chat").GetComponentsInChildren<DilemmaBubble>().Select(b => b.GetComponentInChildren<Text>().text).ToArray();
		// The bubbles read in order: the pro's question, the chosen answer, then the pro's reply.
		Assert.Equal(new[] { "I have two shows tonight. Which one should I dance in?", "Go for the big show!", "You're right, thank you!" }, chat);
		Assert.Equal("The crowd loved her.\n\nFANS IMAGE 40", TextAt("MapScene/ProDilemmas/DilemmaPopup/Reward"));

		// The OK button's listeners are called directly, and the 30 frames after let the popup
		// close.
		GameObject.Find("MapScene/ProDilemmas/DilemmaPopup/OK").GetComponent<Button>().onClick.Invoke();
		env.Play("frames 30");
		Assert.Null(GameObject.Find("MapScene/ProDilemmas/DilemmaPopup"));
		// The last pro dilemma's date is stored as the day of the year; -1 is returned only if
		// nothing was stored.
		Assert.Equal(GameManager.GetCurrentTime().DayOfYear, PlayerPrefs.GetInt("LastProDilemmaDate", -1));
		// The reward's 40 fans shown in the popup reach the server's profile.
		lock (env.Server.Sync)
			Assert.Equal(40, env.Server.Profiles.Values.Single().Fans);
	}
}
