using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Match3Tests
{
	/// <summary>The first boot's live round, its conversation answered: its last option sets up the tutorial's board, the round begins.</summary>
	internal static readonly string[] TutorialRound = { "scene Match3SceneLive", "frames 30", "tap ConversationOptionPanel.OnClickListener", "frames 5", "tap ConversationOptionPanel.OnClickListener", "frames 300" };

	[Fact]
	public void A_swipe_that_matches_clears_refills_and_spends_a_move_and_one_that_does_not_swaps_back()
	{
		using var env = new GameEnvironment();
		env.Play(TutorialRound);
		Match3Script match3 = Match3Script.Instance;
		int moves = match3.m_topPanelScript.GetMovesRemaining();
		int[] before = Colours();

		env.Play(Swipe(false), "frames 60");
		Assert.Equal(before, Colours());
		Assert.Equal(moves, match3.m_topPanelScript.GetMovesRemaining());

		env.Play(Swipe(true), "frames 60");
		// The cleared tiles fall and refill, and any cascade clears in turn, until the board is still.
		Assert.True(EngineLoop.RunUntil(() => match3.m_gridState == Match3Script.GridState.Idle, 600));
		Assert.Equal(moves - 1, match3.m_topPanelScript.GetMovesRemaining());
		Assert.Equal((moves - 1).ToString(), GameObject.Find("Match3SceneLive/Canvas/TopPanel/Moves/MovesText").GetComponent<Text>().text);
		Assert.True(Colours().Where((c, i) => c != before[i]).Count() >= 3);
		Assert.DoesNotContain(-1, Colours());
	}

	[Fact]
	public void The_tutorial_round_on_its_fixed_board_played_to_its_last_move_shows_its_results_and_goes_on_with_the_tutorial()
	{
		using var env = new GameEnvironment();
		env.Play(TutorialRound);
		// The tutorial's own board (its fixed seed), not one drawn from the engine's Random after the day's other draws.
		Assert.Equal("2032430423344242", string.Concat(Colours().Take(Match3Script.Instance.m_gridWidth * 2).Select(c => c & 0xFF)));
		for (int i = 0; i < 40 && Match3Script.Instance.m_topPanelScript.GetMovesRemaining() > 0; i++)
			env.Play(Swipe(true), "frames 100");
		Assert.Equal(0, Match3Script.Instance.m_topPanelScript.GetMovesRemaining());

		Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Match3SceneLive/Results/Objectives/FansPanel/NewFans") != null, 300));
		env.Play("scene MapScene");
		Assert.Equal(FtueStoreState.FTUEState.BloggerIntro, FtueStoreState.GetSuperState());
		lock (env.Server.Sync)
			Assert.Equal("BloggerIntro", (string)env.Server.Profiles.Values.Single().Info["ftue"]);
	}

	static int[] Colours()
	{
		return (int[])((int[])typeof(Match3Script).GetField("m_tileColours", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Match3Script.Instance)).Clone();
	}

	/// <summary>A swipe between two neighbouring tiles whose swap makes a line of three, or makes none.</summary>
	internal static string Swipe(bool matching)
	{
		Match3Script match3 = Match3Script.Instance;
		return Match3BoardTests.Swipe((swapped, i, j) => HasLine(swapped, match3.m_gridWidth, match3.m_gridHeight) == matching ? 1 : 0);
	}

	static bool HasLine(int[] c, int w, int h)
	{
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
			{
				int k = c[x + y * w];
				if (x + 2 < w && c[x + 1 + y * w] == k && c[x + 2 + y * w] == k)
					return true;
				if (y + 2 < h && c[x + (y + 1) * w] == k && c[x + (y + 2) * w] == k)
					return true;
			}
		return false;
	}
}
