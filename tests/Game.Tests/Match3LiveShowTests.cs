/*
 * Plays a live show loaded from the dev menu through its board to the full dance, then checks the
 * judges' screen and the server's profile against the game's score data. The board is swiped until
 * the round leaves training or runs out of moves, and each full move card is tapped so that its
 * move joins the replay. Once the extra moves offer times out, a counter on DanceControl counts
 * each move as it begins. The test waits for the results phase and checks that count against the
 * replay.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Match3LiveShowTests
{
	[Fact]
	public void The_live_show_played_to_its_end_dances_the_activated_moves_and_the_judges_show_their_scores()
	{
		using var env = new GameEnvironment();
		// The dev menu opens twice: once to turn the tutorial off, and once to load the show after
		// "random 1", so the board is the same whatever ran before.
		env.Play("scene Match3SceneLive", "key BackQuote", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene", "tap DevOptionsMenu.CloseDevMenu",
			"key BackQuote", "random 1", "tap DevDebugFunctions.LoadLiveShow", "scene Match3Scene", "tap DevOptionsMenu.CloseDevMenu", "frames 30",
			"tap ConversationOptionPanel.OnClickListener", "frames 5", "tap ConversationOptionPanel.OnClickListener", "frames 300");
		SceneSwapScript swap = Object.FindObjectOfType<SceneSwapScript>();
		// At most 40 swipes; the loop also stops once the board has swapped to the stage or has no
		// moves left.
		for (int i = 0; i < 40 && swap.m_sceneState == SceneSwapScript.SceneState.Training && Match3Script.Instance.m_topPanelScript.GetMovesRemaining() > 0; i++)
		{
			env.Play(Match3Tests.Swipe(true), "frames 100");
			// A full move card is tapped: its move goes to the show's replay.
			StepTilesObjective card = Object.FindObjectsOfType<StepTilesObjective>().FirstOrDefault(c => c.CanActivate());
			if (card != null)
			{
				card.m_button.onClick.Invoke();
				env.Play("frames 100");
			}
		}
		// Out of moves, the extra moves offer times out; the board flashes to the stage, the couple dances the moves, the judges score.
		env.Play("frames 200", "tap Match3Script.BuyDanceMoveTimeout");
		// The handler is attached only after the timeout tap, so it counts the moves the dance
		// begins from then on, and that must equal the replay's length.
		DanceControl dance = Object.FindObjectOfType<DanceControl>();
		int danced = 0;
		dance.OnShowMoveBegin += move => danced++;
		// On failure, the message gives the dance's phases, the swap state and the swoosh flag.
		Assert.True(EngineLoop.RunUntil(() => dance.m_fullDanceCurrentPhase == DanceControl.FullDanceAnimPhaseEnum.ResultsReact, 1500),
			dance.m_fullDanceCurrentPhase + " " + swap.m_sceneState + " " + dance.m_trainingCurrentPhase + " " + SwooshScript.SwooshActive);
		SundayShowScoreData scores = GameManager.Instance.m_sundayShowScoreData;
		Assert.NotEmpty(scores.m_danceReplay);
		Assert.Equal(scores.m_danceReplay.Count, danced);
		// The four judges' texts, Judge0Score to Judge3Score, each match their score in the data.
		for (int i = 0; i < 4; i++)
			Assert.Equal(scores.m_judgeScores[i].ToString(), GameObject.Find("DanceScene_QS/JudgeScreen/Judge" + i + "Score").GetComponent<Text>().text);
		Assert.Equal(scores.m_judgeScoreTotal.ToString(), GameObject.Find("DanceScene_QS/JudgeScreen/TotalScore").GetComponent<Text>().text);
		// The show's new fans go to the profile on the server.
		string newFans = GameObject.Find("DanceScene_QS/JudgeScreen/NewFans").GetComponent<Text>().text;
		// The fan count is read before this scene change, while the judge screen is still loaded.
		env.Play("scene LeaderboardsScene");
		Assert.NotEqual("0", newFans);
		// Single() also checks that the server holds exactly one profile.
		lock (env.Server.Sync)
			Assert.Equal(newFans, env.Server.Profiles.Values.Single().Fans.ToString());
	}
}
