using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LeaderboardTests
{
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
		env.Play("tap DevDebugFunctions.AddFans 4000", "frames 60");

		env.Restart();
		env.Play("scene MapScene", "frames 5");
		lock (env.Server.Sync)
			Assert.Contains(env.Server.RequestLog, l => l.StartsWith("GET /weeklyleaderboards/v2/"));
		Assert.Equal("5th", Shown("MapScene/LeaderboardButtonUpdater/LeaderboardButton/Position"));
		env.Play("tap SwitchManagedScene.SetLeaderboard true", "scene LeaderboardsScene", "frames 5");

		GalvodorApiLeaderboard.LeaderboardData board = GalvodorApiLeaderboard.Instance.Leaderboard;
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

		env.Play("tap DevDebugFunctions.AddFans 4000", "frames 60");

		Assert.Equal("3rd", Shown("MapScene/LeaderboardButtonUpdater/LeaderboardButton/Position"));
		lock (env.Server.Sync)
			Assert.Equal(8000, env.Server.Buckets.Values.Single().Scores[env.Server.Profiles.Keys.Single()]);
		env.Play("tap SwitchManagedScene.SetLeaderboard true", "scene LeaderboardsScene", "frames 5");
		Assert.Equal("3rd", Shown("LeaderboardsScene/LeaderboardCanvas/ActiveSlot/position"));
		Assert.Equal("8000", Shown("LeaderboardsScene/LeaderboardCanvas/ActiveSlot/playerScore"));
		Assert.Equal("Marco", Shown("LeaderboardsScene/LeaderboardCanvas/PreviousSlot/playerName"));
	}
}
