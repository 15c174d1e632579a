using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class Match3LiveShowTests
{
	[Fact]
	public void The_live_show_played_to_its_last_move_dances_the_moves_and_the_judges_show_their_scores()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "key BackQuote", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene", "tap DevOptionsMenu.CloseDevMenu",
			"key BackQuote", "tap DevDebugFunctions.LoadLiveShow", "scene Match3Scene", "tap DevOptionsMenu.CloseDevMenu", "frames 30", "tap ConversationOptionPanel.OnClickListener", "frames 5", "tap ConversationOptionPanel.OnClickListener", "frames 300");
		for (int i = 0; i < 40 && Match3Script.Instance.m_topPanelScript.GetMovesRemaining() > 0; i++)
			env.Play(Match3Tests.Swipe(true), "frames 100");
		DanceControl dance = Object.FindObjectOfType<DanceControl>();
		env.Play("frames 200", "tap Match3Script.BuyDanceMoveTimeout");
		for (int i = 0; i < 20; i++)
		{
			System.Console.WriteLine("phase " + dance.m_fullDanceCurrentPhase + " " + Object.FindObjectOfType<SceneSwapScript>()?.m_sceneState);
			env.Play("frames 100");
		}
		env.Play("show");
	}
}
