/*
 * Checks the weekly leaderboard: the sync on a restart, the rank and neighbouring slots shown, the
 * score posted when fans are added, and the end-of-week result, tier up and one-time prize. Tests
 * add fans through the debug functions, restart the game, and compare the map's and the
 * leaderboard scene's text with the server's buckets, profile and request log. The server's
 * EndWeek closes the week before the next start.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeaderboardTests
{
	/// <summary>
	/// The same way to the map as in the dilemma tests, with a BackQuote key press before the debug
	/// function.
	/// </summary>
	static readonly string[] SkipTutorial = { "scene Match3SceneLive", "key BackQuote", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene" };

	static string Shown(string path)
	{
		return GameObject.Find(path).GetComponent<Text>().text;
	}

	[Fact]
	public void The_next_start_syncs_the_players_board_and_the_scene_lists_its_entries_and_rank()
	{
		using var env = new GameEnvironment();
		env.Play(SkipTutorial);
		// 4000 fans put the player 5th on the server's board.
		env.Play("tap DevDebugFunctions.AddFans 4000", "frames 60");

		env.Restart();
		env.Play("scene MapScene", "frames 5");
		// Each log line starts with the method and path, so a prefix match finds the sync request.
		lock (env.Server.Sync)
			Assert.Contains(env.Server.RequestLog, l => l.StartsWith("GET /weeklyleaderboards/v2/"));
		Assert.Equal("5th", Shown("MapScene/LeaderboardButtonUpdater/LeaderboardButton/Position"));
		env.Play("tap SwitchManagedScene.SetLeaderboard true", "scene LeaderboardsScene", "frames 5");

		GalvodorApiLeaderboard.LeaderboardData board = GalvodorApiLeaderboard.Instance.Leaderboard;
		// The board holds ten players with the player fifth; the slots either side come from the
		// neighbouring entries.
		Assert.Equal(10, board.m_players.Count);
		Assert.Equal(5, board.PlayerPosition);
		Assert.Equal("5th", Shown("LeaderboardsScene/LeaderboardCanvas/ActiveSlot/position"));
		Assert.Equal("4000", Shown("LeaderboardsScene/LeaderboardCanvas/ActiveSlot/playerScore"));
		Assert.Equal("Lucas", Shown("LeaderboardsScene/LeaderboardCanvas/PreviousSlot/playerName"));
		Assert.Equal("Amelie", Shown("LeaderboardsScene/LeaderboardCanvas/NextSlot/playerName"));
	}

	[Fact]
	public void Fans_added_are_posted_as_the_weeks_score_and_the_rank_moves_up()
	{
		using var env = new GameEnvironment();
		env.Play(SkipTutorial);
		env.Play("tap DevDebugFunctions.AddFans 4000", "frames 60");
		Assert.Equal("5th", Shown("MapScene/LeaderboardButtonUpdater/LeaderboardButton/Position"));

		// 8000 fans in all move the player from 5th to 3rd.
		env.Play("tap DevDebugFunctions.AddFans 4000", "frames 60");

		Assert.Equal("3rd", Shown("MapScene/LeaderboardButtonUpdater/LeaderboardButton/Position"));
		// The one bucket's score for the one profile id is the week's total: 4000 + 4000 = 8000.
		lock (env.Server.Sync)
			Assert.Equal(8000, env.Server.Buckets.Values.Single().Scores[env.Server.Profiles.Keys.Single()]);
		env.Play("tap SwitchManagedScene.SetLeaderboard true", "scene LeaderboardsScene", "frames 5");
		Assert.Equal("3rd", Shown("LeaderboardsScene/LeaderboardCanvas/ActiveSlot/position"));
		Assert.Equal("8000", Shown("LeaderboardsScene/LeaderboardCanvas/ActiveSlot/playerScore"));
		Assert.Equal("Marco", Shown("LeaderboardsScene/LeaderboardCanvas/PreviousSlot/playerName"));
	}

	[Fact]
	public void At_the_end_of_the_week_the_next_visit_harvests_the_result_shows_the_tier_up_and_the_prize_is_granted_once()
	{
		using var env = new GameEnvironment();
		env.Play(SkipTutorial);
		env.Play("tap DevDebugFunctions.AddFans 8000", "frames 60");
		GameServer.Profile me;
		int gems;
		// The profile and gems are read and the week ended under one lock, so the gem count is
		// taken before any prize.
		lock (env.Server.Sync)
		{
			me = env.Server.Profiles.Values.Single();
			gems = me.HardCurrency;
			env.Server.EndWeek();
		}

		string[] visit = { "scene MapScene", "frames 30" };
		env.Restart();
		env.Play(visit);

		const string popup = "MapScene/LeaderboardsResultManager/ResultCanvas/WeeklyResults/ResultPopup";
		Assert.Equal("3", Shown(popup + "/Result/Position"));
		// The place's term (LEADERBOARD_3RD) split around its number.
		Assert.Equal("", Shown(popup + "/Result/PositionPrefix"));
		// For 3rd the prefix is empty and the suffix is "rd".
		Assert.Equal("rd", Shown(popup + "/Result/PositionSuffix"));
		Assert.Equal("Bronze League", Shown(popup + "/Result/TierName"));
		// The tier goes from Bronze to Silver, so the tier id becomes 2 and 20 gems are paid.
		Assert.Equal("Silver League", Shown(popup + "/TierUp/TierName"));
		lock (env.Server.Sync)
		{
			Assert.Equal(2, me.Int("leagueTierId"));
			Assert.Equal(gems + 20, me.HardCurrency);
		}
		// The result popup's button opens the board, and 300 frames let it fill.
		env.Play("tap LeaderboardsResultManager.OnClickListenerOpenLeaderboard", "scene LeaderboardsScene", "frames 300");
		Assert.Equal("Valentina", Shown("LeaderboardsScene/LeaderboardCanvas/ActiveSlot/playerName"));
		// No second prize is shown for this result.
		Assert.True(GameObject.Find("LeaderboardsScene/LeaderboardCanvas/SecondPrize") == null);

		// A second restart pays nothing more: gems stay at +20, and only one harvest POST got a
		// 200.
		env.Restart();
		env.Play(visit);
		lock (env.Server.Sync)
		{
			Assert.Equal(gems + 20, me.HardCurrency);
			Assert.Single(env.Server.RequestLog, l => l.StartsWith("POST /weeklyleaderboards/") && l.EndsWith("/harvest 200"));
		}
	}

	[Fact]
	public void At_the_end_of_the_week_the_boards_OK_reveals_the_prize_and_the_results_do_not_come_back()
	{
		using var env = new GameEnvironment();
		env.Play(SkipTutorial);
		env.Play("tap DevDebugFunctions.AddFans 8000", "frames 60");
		lock (env.Server.Sync)
			env.Server.EndWeek();
		env.Restart();
		// This time the board's OK button gives the prize, shown as +20 in the box results, and
		// clears m_leaderboardResults.
		env.Play("scene MapScene", "frames 30", "tap LeaderboardsResultManager.OnClickListenerOpenLeaderboard", "scene LeaderboardsScene", "frames 300",
			"tap LeaderboardsOKButton.TriggerLeaderboardRewardsOrExit", "frames 60");

		const string results = "LeaderboardsScene/Gacha/OpenTheBox/Results";
		Assert.Equal("+20", Shown(results + "/AddedQuantity"));
		Assert.Null(GalvodorApiLeaderboard.Instance.m_leaderboardResults);
		env.Play("click " + results + "/QuitButton", "scene MapScene", "frames 30");
		Assert.True(GameObject.Find("LeaderboardsScene") == null);

		// Once the prize is taken, the results do not open again on the next start.
		env.Restart();
		env.Play("scene MapScene", "frames 30");
		Assert.True(GameObject.Find("MapScene/LeaderboardsResultManager/ResultCanvas") == null);
	}

	[Fact]
	public void A_start_at_the_tutorials_leaderboard_intro_goes_from_the_splash_to_the_board()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive");
		// A player who left the tutorial at its leaderboard intro: the state is kept on the server and in the prefs.
		lock (env.Server.Sync)
			env.Server.Profiles.Values.Single().Info["ftue"] = "LeaderboardIntro";
		// The state is written both to the server's profile and to the prefs before the restart.
		PlayerPrefs.SetString("FtueState", "LeaderboardIntro");

		// The restart goes from the splash straight to the leaderboard scene, and the
		// enterLeaderboard event names SplashScreenScene as the screen it came from.
		env.Restart();
		env.Play("scene LeaderboardsScene", "frames 5");

		Assert.Equal("LeaderboardsScene", BRIBERO.Singleton<ScenePackageManager>.Instance.GetCurrentSceneName());
		Assert.Equal(FtueStoreState.FTUEState.LeaderboardIntro, FtueStoreState.GetSuperState());
		Assert.Equal("SplashScreenScene", DeltaDNA.DDNA.Instance.RecordedEvents.Last(e => e.Name == "enterLeaderboard").Parameters["current_screen"]);
	}
}
