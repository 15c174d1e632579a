/*
 * Checks the map's daily and social features end to end: daily rewards, the daily login panel,
 * daily challenges, the mid-week event and its emoji game, the what's new popup, the stats screen,
 * the fame map, local notifications, popup order, the server's next day, network errors and
 * energy. Each test reaches the map through ToTheMap, then acts through steps, clicks or direct
 * calls. It checks the UI and the server's one profile, read under env.Server.Sync. AwayAndBack
 * reloads the map so its start-up runs again, and SkipToMonday or the server's clock offset moves
 * the game to a new day.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using GameServer;
using Xunit;

// The map's daily features, played from the map that the dev menu's tutorial skip lands on.
public class MapTests
{
	/// <summary>
	/// Ends with 30 frames so the map's popups have opened before any check.
	/// </summary>
	static readonly string[] ToTheMap = { "scene Match3SceneLive", "key BackQuote", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene", "frames 30" };
	// Away to another scene and back, so that the map starts anew.
	static readonly string[] AwayAndBack = { "tap SwitchManagedScene.PushNextScene MapScene", "tap SwitchManagedScene.SwitchTo Match3SceneLive",
		"scene Match3SceneLive", "tap SwitchManagedScene.SwitchToNextScene", "scene MapScene", "frames 30" };

	/// <summary>
	/// The profile's hard currency, counted as gems; Single fails if the server holds more than one
	/// profile.
	/// </summary>
	static int Gems(GameEnvironment env)
	{
		lock (env.Server.Sync)
			return env.Server.Profiles.Values.Single().HardCurrency;
	}

	[Fact]
	public void Daily_reward_is_collected_once_a_day_and_the_next_day_gives_the_next_one()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);
		int start = Gems(env);
		Assert.Equal("5", GameObject.Find("MapScene/DailyRewards/DailyRewardsPopup/Days/Day0/Value").GetComponent<Text>().text);

		// Two collects on the same day add the 5 gems only once.
		env.Play("tap DailyRewardsManager.CollectReward", "frames 100", "tap DailyRewardsManager.CollectReward", "frames 100");
		Assert.Equal(start + 5, Gems(env));
		Assert.Contains("DailyRewardsData", DeltaDNA.DDNA.Instance.RequestedEngagements.Select(e => e.DecisionPoint));

		// After SkipToMonday and a reload, the next reward is 10 gems: 15 in total minus the first
		// 5.
		env.Play(new[] { "tap DevDebugFunctions.SkipToMonday" }.Concat(AwayAndBack).Concat(new[] { "tap DailyRewardsManager.CollectReward", "frames 100" }).ToArray());
		Assert.Equal(start + 15, Gems(env));
	}

	[Fact]
	public void Daily_login_panel_opens_on_a_days_first_start_and_its_gacha_button_opens_the_free_bag()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);
		Assert.Equal("Welcome back! Your free bag is waiting.", GameObject.Find("MapScene/DailyLogin/DailyLoginPanel/Message").GetComponent<Text>().text);

		// The gacha button closes the panel, shows the pointers and puts an AMULET item into the
		// inventory.
		env.Play("click MapScene/DailyLogin/DailyLoginPanel/GachaButton", "frames 100");
		Assert.Null(GameObject.Find("MapScene/DailyLogin/DailyLoginPanel"));
		Assert.True(GameObject.Find("MapScene/Pointers") != null);
		lock (env.Server.Sync)
			Assert.Contains(env.Server.Profiles.Values.Single().Inventory.Keys, id => id.StartsWith("AMULET"));
		// A reload on the same day does not bring the panel back; after SkipToMonday it does.
		env.Play(AwayAndBack);
		Assert.Null(GameObject.Find("MapScene/DailyLogin/DailyLoginPanel"));

		env.Play(new[] { "tap DevDebugFunctions.SkipToMonday" }.Concat(AwayAndBack).ToArray());
		Assert.True(GameObject.Find("MapScene/DailyLogin/DailyLoginPanel") != null);
	}

	[Fact]
	public void Daily_challenges_are_listed_progress_and_pay_their_reward_once_claimed()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap.Concat(new[] { "tap DailyChallengePopupHelper.Open", "frames 5" }).ToArray());
		// Only cells active in the hierarchy are read.
		string[] listed = Object.FindObjectsOfType<DailyChallengeCellScript>().Where(c => c.gameObject.activeInHierarchy)
			.Select(c => c.transform.Find("Challenge").GetComponent<Text>().text).ToArray();
		Assert.Contains("Earn stars", listed);
		Assert.Contains("Complete all daily challenges", listed);
		int start = Gems(env);

		// The stars of a round played (the round's scene is not the map's).
		DailyChallengeManager.Progress(DailyChallengeEntries.Challenge.EarnStars, 9);
		env.Play("frames 5");
		Assert.Equal("Earn stars", GameObject.Find("MapScene/ChallengeNotification/Challenge").GetComponent<Text>().text);
		// Finds the Earn stars cell's claim button among all cells.
		Button claim = Object.FindObjectsOfType<DailyChallengeCellScript>().Single(c => c.transform.Find("Challenge").GetComponent<Text>().text == "Earn stars")
			.transform.Find("ClaimButton").GetComponent<Button>();
		// The button is used twice, once by Press and once through its listeners, yet gems rise by
		// 5 only, so a claimed reward is not paid again.
		claim.Press();
		env.Play("frames 100");
		claim.onClick.Invoke();
		env.Play("frames 100");

		Assert.Equal(start + 5, Gems(env));
		Assert.True(DailyChallengeManager.FindActiveChallenge(DailyChallengeEntries.Challenge.EarnStars).GetRewardTaken());
		// The server records the challenge as finished under "daily/earnstars".
		lock (env.Server.Sync)
			Assert.Contains("daily/earnstars", env.Server.Profiles.Values.Single().FinishedChallenges);
	}

	[Fact]
	public void Mid_week_schedule_is_fetched_and_saved_and_the_event_is_open_until_taken_part_in()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);

		// The fetched schedule is saved as a file in the data folder.
		Assert.True(System.IO.File.Exists(System.IO.Path.Combine(env.DataDir, "MidWeekSchedule.json")));
		Assert.True(MidWeekScheduleManager.Instance.IsEventCurrentlyAvailable());
		Assert.Equal("Studio", MidWeekScheduleManager.Instance.GetCurrentEventLocation());
		GameObject.Find("MapScene/MidWeekButton").GetComponent<Button>().Press();
		Assert.True(GameObject.Find("MapScene/MidWeekEvent/IntroPopup") != null);

		// The emoji screen marks the event taken part in as it starts.
		MidWeekScheduleManager.Instance.TriggerNewMidweekEvent();
		env.Play(AwayAndBack);
		// Once the event is marked, the reloaded map's button opens the cooldown popup instead of
		// the intro.
		GameObject.Find("MapScene/MidWeekButton").GetComponent<Button>().Press();
		Assert.True(GameObject.Find("MapScene/MidWeekEvent/CoolDownPopup") != null);
		// Close to an hour of cooldown is left: between 3500 and 3600 seconds.
		Assert.InRange(MidWeekScheduleManager.Instance.GetSecondsLeftOnCoolDown(), 3500, 3600);
		// The start is also kept on the server as LastMidweekTimeStamp.
		lock (env.Server.Sync)
			Assert.True((int)env.Server.Profiles.Values.Single().Kv["LastMidweekTimeStamp"] > 0);
	}

	[Fact]
	public void Mid_week_cooldown_skip_is_paid_in_gems_and_reopens_the_event()
	{
		using var env = new GameEnvironment();
		// Under the server's auto-payment threshold (200): paid without a confirmation.
		env.Play(ToTheMap);
		MidWeekScheduleManager.Instance.TriggerNewMidweekEvent();
		env.Play(AwayAndBack);
		int gems = Gems(env);

		// The skip costs 50 gems, ends the cooldown and reopens the intro.
		env.Play("click MapScene/MidWeekButton", "click MapScene/MidWeekEvent/CoolDownPopup/SkipButton", "frames 60");
		Assert.Equal(gems - 50, Gems(env));
		Assert.True(MidWeekScheduleManager.Instance.GetSecondsLeftOnCoolDown() <= 0);
		Assert.True(GameObject.Find("MapScene/MidWeekEvent/IntroPopup") != null);
	}

	[Fact]
	public void Emoji_game_counts_the_taps_and_awards_the_fans_through_the_server()
	{
		using var env = new GameEnvironment();
		const string emoji = "click MapScene/EmojiGame/PlayArea/EmojiButton(Clone)";
		// Three emoji taps 20 frames apart, after 180 frames for the game to start.
		env.Play(ToTheMap.Concat(new[] { "click MapScene/MidWeekButton", "click MapScene/MidWeekEvent/IntroPopup/PlayButton", "frames 180",
			emoji, "frames 20", emoji, "frames 20", emoji }).ToArray());
		// RunUntil waits up to 900 frames for the results, whose Count texts add up to the three
		// taps.
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MapScene/EmojiGame/PlayArea/Results/Fans/Value") != null, 900));
		GameObject results = GameObject.Find("MapScene/EmojiGame/PlayArea/Results");
		Assert.Equal(3, results.GetComponentsInChildren<Text>().Where(t => t.name == "Count").Sum(t => int.Parse(t.text)));
		long fans = long.Parse(GameObject.Find("MapScene/EmojiGame/PlayArea/Results/Fans/Value").GetComponent<Text>().text);
		// The fans shown lie between 30 and 150.
		Assert.InRange(fans, 30, 150);
		double before;
		lock (env.Server.Sync)
			before = env.Server.Profiles.Values.Single().Fans;

		// Collecting adds exactly the shown fans to the server.
		env.Play("click MapScene/EmojiGame/PlayArea/Results/CollectButton", "frames 60");
		lock (env.Server.Sync)
			Assert.Equal(before + fans, env.Server.Profiles.Values.Single().Fans);

		// A paid skip of the cooldown: the play button starts a fresh game, whose own results and fans are paid.
		env.Play("click MapScene/MidWeekButton", "click MapScene/MidWeekEvent/CoolDownPopup/SkipButton", "frames 60", "click MapScene/MidWeekEvent/IntroPopup/PlayButton");
		// The old results are gone once the new game starts.
		Assert.Null(GameObject.Find("MapScene/EmojiGame/PlayArea/Results"));
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MapScene/EmojiGame/PlayArea/EmojiButton(Clone)") != null, 600));
		env.Play(emoji);
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MapScene/EmojiGame/PlayArea/Results/Fans/Value") != null, 900));
		results = GameObject.Find("MapScene/EmojiGame/PlayArea/Results");
		// Four Count rows summing to this game's single tap, so the counts start again from zero.
		Assert.Equal(4, results.GetComponentsInChildren<Text>().Count(t => t.name == "Count"));
		Assert.Equal(1, results.GetComponentsInChildren<Text>().Where(t => t.name == "Count").Sum(t => int.Parse(t.text)));
		long more = long.Parse(GameObject.Find("MapScene/EmojiGame/PlayArea/Results/Fans/Value").GetComponent<Text>().text);
		env.Play("click MapScene/EmojiGame/PlayArea/Results/CollectButton", "frames 60");
		lock (env.Server.Sync)
			Assert.Equal(before + fans + more, env.Server.Profiles.Values.Single().Fans);
	}

	[Fact]
	public void Whats_new_popup_claims_the_versions_gems_through_the_server_once()
	{
		using var env = new GameEnvironment();
		// Set before Play, so the map sees a version reward of 25 gems.
		env.Server.Config.General["versionUpdateRewards"] = Newtonsoft.Json.Linq.JArray.Parse("[{ \"Version\": \"2.2.0\", \"Reward\": 25 }]");
		env.Play(ToTheMap.Concat(new[] { "frames 60" }).ToArray());
		// The daily rewards popup is hidden so that the what's new popup, queued behind it, can
		// show.
		GameObject.Find("MapScene/DailyRewards/DailyRewardsPopup").SetActive(false);
		env.Play("frames 2");

		Assert.True(GameObject.Find("MapScene/WhatsNew/WhatsNewPopup") != null);
		lock (env.Server.Sync)
		{
			Profile profile = env.Server.Profiles.Values.Single();
			// The gems are the starting amount plus 25, the version's lifetime challenge is
			// finished, and the version list ends with a ";".
			Assert.Equal(env.Server.Config.StartingHardCurrency + 25, profile.HardCurrency);
			Assert.Contains("lifetime/versionupdate2.2.0", profile.FinishedChallenges);
			Assert.Equal("2.2.0;", (string)profile.Kv["VersionsWhereReceivedDiamonds"]);
		}

		env.Play(AwayAndBack);
		// After a reload the popup does not come back.
		Assert.Null(GameObject.Find("MapScene/WhatsNew/WhatsNewPopup"));
	}

	[Fact]
	public void Stats_screen_opens_from_the_red_room_on_a_card_per_dance_whose_moves_show_and_its_back_buttons_work()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);
		Assert.Null(GameObject.Find("MapScene/StatsScreen"));
		env.Play("click MapScene/RedRoom/StatsButton");

		DanceInformationPanel[] cards = Object.FindObjectsOfType<DanceInformationPanel>().Where(c => c.gameObject.activeInHierarchy).ToArray();
		// One active card per public dance.
		Assert.Equal(DanceScript.m_dancesForPublic.Length, cards.Length);
		DanceInformationPanel quickstep = cards.Single(c => c.DanceType == DanceScript.DanceType.Quickstep);
		// Quickstep is open at level 1, while Jive is locked.
		Assert.Equal("LEVEL 1", quickstep.transform.Find("Level").GetComponent<Text>().text);
		Assert.False(quickstep.IsLocked);
		Assert.True(cards.Single(c => c.DanceType == DanceScript.DanceType.Jive).IsLocked);

		// The Quickstep's card lists its moves, those not owned marked so.
		quickstep.GetButton().Press();
		DanceCardScript[] moves = Object.FindObjectsOfType<DanceCardScript>().Where(c => c.gameObject.activeInHierarchy).ToArray();
		// One move card per move in Quickstep's pool, with at least one owned move (Quarter Turn)
		// and one not owned.
		Assert.Equal(DanceScript.GetMovesPoolForDance(DanceScript.DanceType.Quickstep).Count, moves.Length);
		Assert.Contains(moves, m => m.m_moveName.text == "Quarter Turn" && !m.m_disabled.activeSelf);
		Assert.Contains(moves, m => m.m_disabled.activeSelf);
		// BackToDances returns to the dance cards, and BackToRedroom closes the screen.
		env.Play("click MapScene/StatsScreen/BackToDances");
		Assert.Equal(DanceScript.m_dancesForPublic.Length, Object.FindObjectsOfType<DanceInformationPanel>().Count(c => c.gameObject.activeInHierarchy));
		env.Play("click MapScene/StatsScreen/BackToRedroom");
		Assert.Null(GameObject.Find("MapScene/StatsScreen"));
	}

	[Fact]
	public void Fame_map_shows_the_ranks_and_reward_steps_and_asks_to_sign_in()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);
		GameObject.Find("MapScene/FameMapButton").GetComponent<Button>().Press();
		env.Play("frames 30");

		FameMap fameMap = Object.FindObjectOfType<FameMap>();
		Assert.Equal(10, fameMap.GetComponentsInChildren<FameMapRank>().Length);
		// The steps inside the ranks: the rewards at 500, 1500 and 5000 fans (3000 starts a rank).
		Assert.Equal(new long[] { 500, 1500, 5000 }, fameMap.GetComponentsInChildren<FameMapStep>().Where(s => s.Rewards.Count > 0 && s.transform.parent == fameMap.transform)
			.Select(s => s.Rewards[0].requiredFame).ToArray());
		// With no fans the marker is at rank 0, and the sign-in button shows instead of the
		// friends' board.
		Assert.Equal(0, fameMap.CurrentRank.m_index);
		Assert.True(GameObject.Find("MapScene/FameMapPopup/FacebookButton") != null);
		Assert.Null(GameObject.Find("MapScene/FameMapPopup/FacebookLeaderboard"));
		// Its close button closes it; its button opens it again below.
		env.Play("click MapScene/FameMapPopup/CloseButton");
		Assert.Null(GameObject.Find("MapScene/FameMapPopup"));

		// Fans won (as a round or the mid-week event awards them): the marker moves past the 500 fans step and its gems fly in.
		int gems = Gems(env);
		// 600 fans pass the 500 step, whose 10 gems reach both the profile and the top bar.
		Object.FindObjectOfType<GalvodorApiLeaderboard>().AddFansBegin(600, "test", false);
		env.Play("frames 60");
		GameObject.Find("MapScene/FameMapButton").GetComponent<Button>().Press();
		env.Play("frames 300");
		Assert.NotNull(GameObject.Find("MapScene/FameMapPopup"));
		Assert.Equal(600, fameMap.GetDisplayFans());
		Assert.True(fameMap.GetComponentsInChildren<FameMapStep>().Single(s => s.Rewards.Count > 0 && s.Rewards[0].requiredFame == 500).IsPassed);
		Assert.Equal(gems + 10, Gems(env));
		// Both sides use "N0" (thousands grouped, no decimals), so they match under the same
		// culture.
		Assert.Equal((gems + 10).ToString("N0"), GameObject.Find("MapScene/TopBar/Gems").GetComponent<Text>().text);
	}

	[Fact]
	public void Fame_map_rank_up_shows_the_reward_popup_whose_close_lets_the_gems_reach_the_top_bar()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);
		int gems = Gems(env);
		// Past rank D (1000 fans) and the rank that starts at 3000, each with its 10 energy, and both gem steps:
		// each rank's popup in turn, the marker going on once it is closed.
		Object.FindObjectOfType<GalvodorApiLeaderboard>().AddFansBegin(3100, "test", false);
		// 3100 fans pass two ranks and both gem steps; 30 gems in all means the 1500 step gives 20
		// on top of the 500 step's 10.
		env.Play("frames 60", "click MapScene/FameMapButton");
		for (int rank = 0; rank < 2; rank++)
		{
			// Waits up to 1200 frames for each rank's popup, then closes it and gives the marker
			// 300 frames to move on.
			Assert.True(EngineLoop.RunUntil(() => GameObject.Find("MapScene/FameMapPopup/RewardPopup") != null, 1200));
			Assert.Equal("+10", GameObject.Find("MapScene/FameMapPopup/RewardPopup/Energy/Value").GetComponent<Text>().text);
			Assert.True(GameObject.Find("MapScene/FameMapPopup/RewardPopup/Rank") != null);
			env.Play("click MapScene/FameMapPopup/RewardPopup/CloseButton", "frames 300");
		}
		// After the last popup no reward background is left.
		Assert.Null(GameObject.Find("MapScene/FameMapPopup/RewardBackground"));
		Assert.Equal(gems + 30, Gems(env));
		Assert.Equal((gems + 30).ToString("N0"), GameObject.Find("MapScene/TopBar/Gems").GetComponent<Text>().text);
		// The sign-in button starts the login, which the sign-in stand-in refuses: the button stays.
		var logged = new System.Collections.Generic.List<string>();
		// Every log message is kept while the sign-in button is clicked, and the handler is
		// removed right after.
		Application.LogCallback log = (message, stack, type) => logged.Add(message);
		Application.logMessageReceived += log;
		env.Play("click MapScene/FameMapPopup/FacebookButton");
		Application.logMessageReceived -= log;
		Assert.Contains(logged, m => m.StartsWith("Facebook login did not complete"));
		Assert.True(GameObject.Find("MapScene/FameMapPopup/FacebookButton") != null);
	}

	[Fact]
	public void Leaving_the_game_schedules_the_local_notifications_and_coming_back_clears_them()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);

		// Losing focus schedules the notifications.
		EngineLoop.SetFocus(false);
		// Each notification's message is its term's text.
		var scheduled = LocalNotification.Scheduled.Values.GroupBy(n => n.Message).ToDictionary(g => g.Key, g => g.First().Delay);
		System.DateTime now = GameManager.GetCurrentTime();
		// Notifications are grouped by message, keeping the first delay. The daily reward fires at
		// 9:00 the next day with up to 5 s of slack: at 22:00 the delay is 11 h = 39600 s,
		// accepted from 39595 to 39600.
		Assert.InRange(scheduled["Your daily reward is waiting!"], (long)(now.Date.AddDays(1).AddHours(9) - now).TotalSeconds - 5, (long)(now.Date.AddDays(1).AddHours(9) - now).TotalSeconds);
		// New challenges fire 8 hours after the current ones end, within 5 s.
		Assert.Equal(DailyChallengeManager.GetRemainingTime() + 8 * 3600, scheduled["New daily challenges are waiting!"], 5.0);
		Assert.Contains("The live show is on! Dance for the judges.", scheduled.Keys);

		// Getting focus back clears every scheduled notification.
		EngineLoop.SetFocus(true);
		Assert.Empty(LocalNotification.Scheduled);
	}

	[Fact]
	public void Popups_show_one_at_a_time_the_highest_priority_first()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);
		Assert.True(GameObject.Find("MapScene/DailyRewards/DailyRewardsPopup") != null);
		Assert.Null(GameObject.Find("MapScene/WhatsNew/WhatsNewPopup"));
		// Two popups are queued, but only daily rewards is showing.
		Assert.Equal(2, PopupManager.Instance.GetPopupsCount());

		// Collecting and closing daily rewards lets the what's new popup show, and it becomes the
		// active one.
		env.Play("tap DailyRewardsManager.CollectReward", "frames 2");
		GameObject.Find("MapScene/DailyRewards/DailyRewardsPopup/CloseButton").GetComponent<Button>().Press();
		env.Play("frames 2");

		Assert.Null(GameObject.Find("MapScene/DailyRewards/DailyRewardsPopup"));
		Assert.True(GameObject.Find("MapScene/WhatsNew/WhatsNewPopup") != null);
		Assert.Equal("WhatsNewPopup", PopupManager.Instance.GetCurrentlyActive().name);
	}

	[Fact]
	public void The_servers_next_day_brings_the_next_reward_and_new_challenges_after_a_return_to_the_game()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap.Concat(new[] { "tap DailyRewardsManager.CollectReward", "frames 60" }).ToArray());
		// The gems, the challenge set's id and its end are kept to compare after the day change.
		int gems = Gems(env), challenges = DailyChallengeManager.GetActiveChallenges().GetId(), end = DailyChallengeManager.GetActiveChallenges().GetEndUtc();

		// The server runs a day ahead, and the game is paused, unfocused, resumed and refocused,
		// as on a return to the game.
		GameServer.Server.ClockOffset = 24 * 60 * 60;
		EngineLoop.SetPause(true);
		EngineLoop.SetFocus(false);
		EngineLoop.SetPause(false);
		env.Play("frames 30");
		EngineLoop.SetFocus(true);
		env.Play("frames 60", "tap DailyRewardsManager.CollectReward", "frames 60");

		// The second day's reward is 10 gems, as in the daily reward test.
		Assert.Equal(gems + 10, Gems(env));
		// A new challenge set with a later end replaces the old one.
		Assert.NotEqual(challenges, DailyChallengeManager.GetActiveChallenges().GetId());
		Assert.True(DailyChallengeManager.GetActiveChallenges().GetEndUtc() > end);
	}

	[Fact]
	public void A_request_with_no_answer_shows_the_error_popup_and_its_retry_goes_through()
	{
		using var env = new GameEnvironment();
		env.Play(ToTheMap);
		int gems = Gems(env);

		// With the server stopped the collect gets no answer, and the error canvas opens.
		env.Server.Stop();
		env.Play("tap DailyRewardsManager.CollectReward", "frames 60");
		Assert.True(GameObject.Find("MapScene/InternetError/ErrorCanvas") != null);

		// Restarted at the same address, the retry goes through: the canvas closes and the first
		// day's 5 gems are paid.
		env.Server.Start(env.Server.BaseUrl);
		GameObject.Find("MapScene/InternetError/ErrorCanvas/RetryButton").GetComponent<Button>().Press();
		env.Play("frames 60");
		Assert.Null(GameObject.Find("MapScene/InternetError/ErrorCanvas"));
		Assert.Equal(gems + 5, Gems(env));
	}

	[Fact]
	public void Energy_bar_shows_the_energy_and_the_dev_menus_added_energy()
	{
		using var env = new GameEnvironment();
		// Starting energy is set in the server's config before the map loads.
		env.Server.Config.General["energyData"]["startingEnergy"] = 20;
		env.Play(ToTheMap);
		Assert.Equal("20", GameObject.Find("MapScene/TopBar/Energy/Value").GetComponent<Text>().text);

		// Adding 10 shows 30, and the server's current energy is also 30.
		env.Play("tap DevDebugFunctions.AddEnergy 10", "frames 30");
		Assert.Equal("30", GameObject.Find("MapScene/TopBar/Energy/Value").GetComponent<Text>().text);
		lock (env.Server.Sync)
			Assert.Equal(30, env.Server.EnergyNow(env.Server.Profiles.Values.Single()), 0);
	}
}
