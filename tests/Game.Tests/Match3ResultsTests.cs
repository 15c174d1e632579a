using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Match3ResultsTests
{
	[Fact]
	public void A_won_training_round_shows_its_results_adds_the_stars_and_move_cards_and_goes_on_to_the_map()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "key BackQuote", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
			"tap DevOptionsMenu.CloseDevMenu", "frames 30", "random 1", "tap DevDebugFunctions.LoadTrainingScene", "frames 200");
		// A matching swipe from the board shown. The round is seeded: on a board drawn from what earlier
		// code left in Random, the out-of-moves bombs can set off a cascade that runs for minutes.
		env.Play(Match3Tests.Swipe(true), "frames 150");
		int cards = Cards(env);
		env.Play("tap DevDebugFunctions.CompleteAllStarObjectives");

		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Match3SceneTraining/Results/Objectives/TapToContinue") != null, 1500));
		Assert.Equal("2", GameObject.Find("Match3SceneTraining/Results/Objectives/DanceProgress/FanLevel/Level").GetComponent<Text>().text);
		// The feedback names the move that the dance's new level unlocks (the results' NEWDANCEMOVE tag).
		Assert.Equal("New dance move: Lock Step!", GameObject.Find("Match3SceneTraining/Results/Objectives/FeedbackText0").GetComponent<Text>().text);
		lock (env.Server.Sync)
		{
			GameServer.Profile profile = env.Server.Profiles.Values.Single();
			Assert.Equal(3, profile.Int("stars"));
			// The dance's level rose: its gems are claimed.
			Assert.Contains("lifetime/dancelevelqs2", profile.FinishedChallenges);
			Assert.Equal(110, profile.HardCurrency);
		}
		Assert.True(Cards(env) > cards);

		env.Play("key Mouse0", "scene MapScene");
	}

	/// <summary>The Quickstep move cards on the server's stand-in.</summary>
	static int Cards(GameEnvironment env)
	{
		lock (env.Server.Sync)
			return env.Server.Profiles.Values.Single().Inventory.Where(i => i.Key.StartsWith("MOVECARDQS")).Sum(i => i.Value);
	}
}
