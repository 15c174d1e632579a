using System.Linq;
using UnityEngine;
using Xunit;

// The tutorial's middle part (player/Scenes/TutorialRehearsal.cs), from a start seeded at DressRehearsalIntro.
public class TutorialRehearsalTests
{
	[Fact]
	public void The_rehearsal_part_moves_from_DressRehearsalIntro_to_LeaderboardIntro_kept_by_the_server()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive");
		lock (env.Server.Sync)
			env.Server.Profiles.Values.Single().Info["ftue"] = "DressRehearsalIntro";
		PlayerPrefs.SetString("FtueState", "DressRehearsalIntro");
		env.Restart();

		// The pro dancer's lines, the runner's bag and its reveal: the dress unlocked by default that a new player owns, with its name.
		env.Play("scene MapScene", "frames 30", "tap ConversationOptionPanel.OnClickListener", "frames 5", "tap ConversationOptionPanel.OnClickListener", "frames 5",
			"click MapScene/Gacha/GachaPick/FtueBag", "frames 100", "tap GalvodorApiGacha.OnClickNext");
		const string name = "MapScene/Gacha/OpenTheBox/Results/DressInfoPanel/DressName";
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(name)?.GetComponent<UnityEngine.UI.Text>().text == "CLOTHES3", 300));
		// The runner's line closes the reveal; the designer's dress (the pro dancer's popup stays open), the rehearsal, its
		// board seeded as tutorial.play's.
		env.Play("tap ConversationOptionPanel.OnClickListener", "frames 5", "tap ConversationOptionPanel.OnClickListener", "frames 30",
			"click MapScene/RedRoom/CostumeDesignerButton", "frames 5", "click MapScene/RedRoom/CostumeDesignerPopup/Dresses/Optimal/DesignerDressItem(Clone)",
			"frames 30", "random 1", "click MapScene/RedRoom/ProDancerPopup/ChoicePanel/DressRehearsalPanel/RehearsalButton",
			"scene Match3SceneLive", "frames 200", "tap ConversationOptionPanel.OnClickListener", "frames 100");
		Assert.True(Match3Script.Instance.m_runningRehearsalSecondFtue);

		// The round to its last move: each swipe makes a line.
		while (Match3Script.Instance != null && Match3Script.Instance.m_topPanelScript.GetMovesRemaining() > 0)
			env.Play(Match3BoardTests.Swipe((s, i, j) => Match3BoardTests.Lines(s).Length), "frames 150");
		env.Play("scene LeaderboardsScene", "frames 5");

		Assert.Equal(FtueStoreState.FTUEState.LeaderboardIntro, FtueStoreState.GetSuperState());
		lock (env.Server.Sync)
			Assert.Equal("LeaderboardIntro", (string)env.Server.Profiles.Values.Single().Info["ftue"]);
		var funnel = DeltaDNA.DDNA.Instance.RecordedEvents.Where(e => e.Name == "ftueFunnel").Select(e => (string)e.Parameters["ftue_super"]).ToList();
		foreach (string state in new[] { "DressRehearsalIntro", "GachaIntro", "GachaRunnerIntro", "GachaRunnerOutro", "DressSelect", "DressRehearsalMatch3" })
			Assert.Contains(state, funnel);
		// Each sub-state is sent once: one node holds it (DressRehearsalMatch3's are the round's).
		var subStates = DeltaDNA.DDNA.Instance.RecordedEvents.Where(e => e.Name == "ftueFunnel").Select(e => (string)e.Parameters["ftue_super"] + " " + (string)e.Parameters["ftue_sub"]).ToList();
		Assert.Equal(subStates.Distinct(), subStates);
	}
}
