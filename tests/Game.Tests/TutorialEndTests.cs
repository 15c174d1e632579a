/*
 * Plays the tutorial's last conversation for a player whose saved tutorial state is LiveShowOutro.
 * It checks that ending the conversation records the funnel event, stores End on the fake server
 * and changes the map. A second restart then shows that the ended state is kept.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialEndTests
{
	[Fact]
	public void Back_from_the_live_show_the_last_line_ends_the_tutorial_the_server_keeps_End_and_the_map_leaves_its_backdrop_and_offers_the_dance_shop()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive");
		// A player back from the tutorial's live show: the state is kept on the server and in the prefs.
		lock (env.Server.Sync)
			env.Server.Profiles.Values.Single().Info["ftue"] = "LiveShowOutro";
		PlayerPrefs.SetString("FtueState", "LiveShowOutro");

		// The restart makes the map start from the state written above, on the server and in the
		// prefs.
		env.Restart();
		env.Play("scene MapScene", "frames 30");
		const string line = "MapScene/TutorialConversation/Popup/Top/TutorialConversationTopPanel(Clone)/Body/BodyText";
		Assert.StartsWith("What a show!", GameObject.Find(line).GetComponent<Text>().text);
		Assert.NotNull(GameObject.Find("MapScene/RedroomStatus/FtueBackdrop"));
		// The dance shop's button is offered only once the main tutorial has ended.
		Assert.Null(GameObject.Find("MapScene/DanceShopButton"));

		// Tapping the conversation's option ends the last line; the frames let the map react
		// before the checks.
		env.Play("tap ConversationOptionPanel.OnClickListener", "frames 30");
		Assert.Equal(FtueStoreState.FTUEState.End, FtueStoreState.GetSuperState());
		Assert.Contains(DeltaDNA.DDNA.Instance.RecordedEvents, e => e.Name == "ftueFunnel" && (string)e.Parameters["ftue_name"] == "0200_TutorialDone");
		lock (env.Server.Sync)
			Assert.Equal("End", (string)env.Server.Profiles.Values.Single().Info["ftue"]);
		Assert.Null(GameObject.Find("MapScene/RedroomStatus/FtueBackdrop"));
		Assert.NotNull(GameObject.Find("MapScene/DanceShopButton"));

		// A second restart shows that End was kept: the map comes up out of the tutorial, with no
		// backdrop and no conversation popup.
		env.Restart();
		env.Play("scene MapScene", "frames 30");
		Assert.False(FtueStoreState.IsInFTUE());
		Assert.Null(GameObject.Find("MapScene/RedroomStatus/FtueBackdrop"));
		Assert.Null(GameObject.Find("MapScene/TutorialConversation/Popup"));
	}
}
