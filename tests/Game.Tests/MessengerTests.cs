/*
 * Checks the messenger end to end against the test server run by GameEnvironment. The first test
 * sends a private message and waits for its callback. It then checks the local list, the
 * OnMessagesSynced count and the contents stored on the server profile, and boots again after a
 * restart to see the message read back. The second test reaches the map, names the player and buys
 * the Charleston through ShopTests' shared step lists. It waits for the server's fans message,
 * then restarts and reads the text the map's social feed renders for it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MessengerTests
{
	[Fact]
	public void A_private_message_goes_to_the_server_and_into_the_synced_messages_and_comes_back_after_a_restart()
	{
		using var env = new GameEnvironment();
		Assert.True(Boot.Run(900).Succeeded);
		GalvodorApiMessenger messenger = GalvodorApiMessenger.Instance;
		int synced = 0;
		// Counts every sync event so the test can later require exactly one for the single message
		// sent.
		messenger.OnMessagesSynced += () => synced++;

		GalvodorApiMessenger.Message sent = null;
		var message = new GalvodorApiMessenger.Message("npc1", "Npc", "MSG_WELCOME", new List<GalvodorApiMessenger.Message.LocTagValues>());
		// The callback only records the message it is handed; the wait below polls for it, and
		// only then are the list, the sync count and the server read.
		messenger.AddMessageBegin(message, GalvodorApiMessenger.MessengerType.Private, m => sent = m);

		Assert.True(EngineLoop.RunUntil(() => sent != null, 300));
		Assert.Same(message, messenger.AllMessages.Last());
		Assert.Equal(1, synced);
		// The profile id saved in PlayerPrefs is the key of the server's Profiles map, as in every
		// server lookup here.
		string profile = PlayerPrefs.GetString("Profile");
		lock (env.Server.Sync)
			Assert.Equal("MSG_WELCOME", (string)env.Server.Profiles[profile].Messages.Single()["contents"]);

		// A fresh start reads the messages back from the server during the boot.
		env.Restart();
		Assert.True(Boot.Run(900).Succeeded);
		Assert.Equal("MSG_WELCOME", GalvodorApiMessenger.Instance.AllMessages.Single().contents);
	}

	[Fact]
	public void A_dance_bought_makes_a_fans_message_on_the_server_that_the_maps_feed_shows_after_a_restart()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene",
			"tap InputField.set_text Bella", "tap PlayerNameScript.ButtonSubmitName");
		env.Play(ShopTests.DanceShopTutorial);
		env.Play(ShopTests.CharlestonCard, "tap DanceShopManager.DiamondPurchase 30", ShopTests.DanceShopBuy);
		string profile = PlayerPrefs.GetString("Profile");
		// The purchase reaches the server later than the button press, so the message count is
		// polled under the server's lock rather than read once.
		Assert.True(EngineLoop.RunUntil(() => { lock (env.Server.Sync) return env.Server.Profiles[profile].Messages.Count == 1; }, 600));
		lock (env.Server.Sync)
			Assert.Equal("SOCIAL_NEW_DANCE", (string)env.Server.Profiles[profile].Messages.Single()["contents"]);

		env.Restart();
		env.Play("scene MapScene", "click MapScene/SocialMedia/GlitterButton");
		const string contents = "MapScene/SocialMedia/Panel/Messages/SocialMessage(Clone)/Panel/Contents";
		Assert.True(EngineLoop.RunUntil(() => GameObject.Find(contents) != null, 60));
		Assert.Equal("Bella just learned a new dance! Can't wait to see it on the show.", GameObject.Find(contents).GetComponent<UnityEngine.UI.Text>().text);
	}
}
