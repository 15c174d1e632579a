using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The board's rules in a training round: bombs made from a line of four and set off, threats spawned and resolved.</summary>
public class Match3BoardTests
{
	static readonly string[] Training = { "scene Match3SceneLive", "key BackQuote", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
		"tap DevOptionsMenu.CloseDevMenu", "random 1", "tap DevDebugFunctions.LoadTrainingScene", "scene Match3SceneTraining", "frames 200" };

	[Fact]
	public void A_line_of_four_makes_a_bomb_that_a_match_sets_off()
	{
		using var env = new GameEnvironment();
		env.Play(Training);
		Match3Script match3 = Match3Script.Instance;
		int bomb = -1;
		// Swipes that make the longest line on the board, until a line of four leaves a bomb.
		for (int i = 0; i < 8 && bomb < 0; i++)
		{
			env.Play(Swipe((s, i, j) => Lines(s, 4).Length > 0 ? 2 : Lines(s).Length > 0 ? 1 : 0));
			Assert.True(EngineLoop.RunUntil(() => match3.m_gridState == Match3Script.GridState.Idle, 600));
			env.Play("frames 10");
			bomb = Array.FindIndex(Colours(), c => c >= 0 && (c & 0xF00) != 0);
		}
		Assert.True(bomb >= 0, "no bomb made");
		Assert.Matches("^[HV]Bomb", SpriteName(bomb));

		// Swipes that line a bomb up with two of its colour, or else clear most tiles below and around it, until one goes off:
		// its row or column is removed by the bomb (the board's RemovedByBomb flag, 0x100).
		bool blast = false;
		int w = match3.m_gridWidth;
		while (!blast && match3.m_topPanelScript.GetMovesRemaining() > 0)
		{
			int at = Array.FindIndex(Colours(), c => c >= 0 && (c & 0xF00) != 0);
			env.Play(Swipe((s, i, j) => Lines(s).Any(l => (s[l] & 0xF00) != 0) ? 100
				: Lines(s).Length == 0 ? 0 : 1 + Lines(s).Count(k => Math.Abs(k % w - at % w) <= 1 && k / w <= at / w + 1)));
			Assert.True(EngineLoop.RunUntil(() => { blast |= Changes().Any(f => (f & 0x100) != 0); return match3.m_gridState == Match3Script.GridState.Idle; }, 6000));
		}
		Assert.True(blast);
	}

	[Fact]
	public void A_threat_spawns_with_the_board_and_goes_when_matched()
	{
		using var env = new GameEnvironment();
		env.Play(Training);
		Match3Script match3 = Match3Script.Instance;
		Assert.Equal("Move Bomb", match3.ThreatOnBoard());
		TileScript threat = Field<TileScript[]>("m_tileScripts").First(t => t.IsThreat());
		Assert.StartsWith("MoveBomb", threat.GetComponent<SpriteRenderer>().sprite.name);
		int w = match3.m_gridWidth;

		// The threat has a colour: a swipe that lines it up with two of that colour clears it (else a line near it, until
		// there is one; after five moves its countdown would take a move and clear it).
		while (threat.IsThreat() && match3.m_topPanelScript.GetMovesRemaining() > 0)
		{
			int at = Array.IndexOf(Field<TileScript[]>("m_tileScripts"), threat);
			env.Play(Swipe((s, i, j) => Lines(s).Contains(at == i ? j : at == j ? i : at) ? 100
				: Lines(s).Length == 0 ? 0 : 50 - Lines(s).Min(k => Math.Abs(k % w - at % w) + Math.Abs(k / w - at / w))));
			Assert.True(EngineLoop.RunUntil(() => match3.m_gridState == Match3Script.GridState.Idle, 600));
		}
		Assert.False(threat.IsThreat());
	}

	[Fact]
	public void A_training_from_the_pro_dancer_popup_has_a_threat_on_its_board()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "key BackQuote", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene", "tap DevOptionsMenu.CloseDevMenu",
			"frames 60", "click MapScene/RedRoom/ProDancerButton", "frames 30", "click MapScene/RedRoom/ProDancerPopup/ChoicePanel/TrainingPanel/TrainingButton",
			"scene Match3SceneTraining", "frames 200");
		Assert.Equal("Move Bomb", Match3Script.Instance.ThreatOnBoard());
	}

	[Fact]
	public void A_move_bomb_left_alone_takes_a_move_when_its_countdown_ends_and_the_turn_goes_on_also_with_an_effect_at_its_spawn()
	{
		using var env = new GameEnvironment();
		// The bomb also has an effect (of none) when it spawns, added as the round's scene loads, before its board starts.
		UnityEngine.Events.UnityAction<UnityEngine.SceneManagement.Scene, UnityEngine.SceneManagement.LoadSceneMode> loaded = (scene, mode) =>
		{
			if (scene.name == "Match3SceneTraining")
				scene.GetRootGameObjects()[0].GetComponentInChildren<Match3Threats>(true).m_threats[0].m_threatEffects.Add(new ThreatEffect { m_frequency = ThreatFrequency.AtSpawn });
		};
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += loaded;
		env.Play(Training);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= loaded;
		Match3Script match3 = Match3Script.Instance;
		var exceptions = new System.Collections.Generic.List<string>();
		Application.LogCallback log = (condition, trace, type) => { if (type == LogType.Exception) exceptions.Add(condition + "\n" + trace); };
		Application.logMessageReceived += log;
		try
		{
			int w = match3.m_gridWidth;
			bool expired = false;
			// Swipes whose lines are as far as can be from every threat, until a countdown ends: that turn costs two moves.
			while (!expired && match3.m_topPanelScript.GetMovesRemaining() > 1)
			{
				int[] threats = Enumerable.Range(0, w * match3.m_gridHeight).Where(k => Field<TileScript[]>("m_tileScripts")[k].IsThreat()).ToArray();
				int moves = match3.m_topPanelScript.GetMovesRemaining();
				env.Play(Swipe((s, i, j) => Lines(s).Length == 0 ? 0
					: 1 + Lines(s).Min(k => threats.Select(t => Math.Abs(k % w - t % w) + Math.Abs(k / w - t / w)).DefaultIfEmpty(20).Min())));
				Assert.True(EngineLoop.RunUntil(() => match3.m_gridState == Match3Script.GridState.Idle, 600));
				env.Play("frames 10");
				expired = match3.m_topPanelScript.GetMovesRemaining() == moves - 2;
			}
			Assert.True(expired, "no countdown ended");
		}
		finally
		{
			Application.logMessageReceived -= log;
		}
		Assert.Empty(exceptions);
	}

	static string SpriteName(int index)
	{
		return Field<TileScript[]>("m_tileScripts")[index].GetComponent<SpriteRenderer>().sprite.name;
	}

	static T Field<T>(string name)
	{
		return (T)typeof(Match3Script).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Match3Script.Instance);
	}

	static int[] Colours() => (int[])Field<int[]>("m_tileColours").Clone();

	static int[] Changes() => Field<Array>("m_changes").Cast<object>().Select(Convert.ToInt32).ToArray();

	/// <summary>The swipe between neighbouring tiles whose swapped colours score best (0: none).</summary>
	internal static string Swipe(Func<int[], int, int, int> score)
	{
		Match3Script match3 = Match3Script.Instance;
		int w = match3.m_gridWidth, h = match3.m_gridHeight;
		int[] colours = Colours();
		int best = 0;
		string swipe = null;
		for (int i = 0; i < w * h; i++)
			foreach (int j in new[] { i % w < w - 1 ? i + 1 : -1, i + w < w * h ? i + w : -1 })
			{
				if (j < 0)
					continue;
				int[] swapped = (int[])colours.Clone();
				(swapped[i], swapped[j]) = (swapped[j], swapped[i]);
				int s = score(swapped, i, j);
				if (s <= best)
					continue;
				best = s;
				Vector3 a = match3.m_match3Camera.WorldToScreenPoint(TileScript.GetTilePosition(i % w, i / w));
				Vector3 b = match3.m_match3Camera.WorldToScreenPoint(TileScript.GetTilePosition(j % w, j / w));
				swipe = string.Format("swipe {0:0} {1:0} {2:0} {3:0}", a.x, a.y, b.x, b.y);
			}
		Assert.True(swipe != null, "no such swipe on the board");
		return swipe;
	}

	/// <summary>The cells in lines of three (or length) or more.</summary>
	internal static int[] Lines(int[] c, int length = 3)
	{
		int w = Match3Script.Instance.m_gridWidth, h = Match3Script.Instance.m_gridHeight;
		var cells = new System.Collections.Generic.HashSet<int>();
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				foreach ((int dx, int dy) in new[] { (1, 0), (0, 1) })
				{
					int n = 0;
					while (x + n * dx < w && y + n * dy < h && (c[x + n * dx + (y + n * dy) * w] & 0xFF) == (c[x + y * w] & 0xFF))
						n++;
					if (n >= length)
						for (int k = 0; k < n; k++)
							cells.Add(x + k * dx + (y + k * dy) * w);
				}
		return cells.ToArray();
	}
}
