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
		messenger.OnMessagesSynced += () => synced++;

		GalvodorApiMessenger.Message sent = null;
		var message = new GalvodorApiMessenger.Message("npc1", "Npc", "MSG_WELCOME", new List<GalvodorApiMessenger.Message.LocTagValues>());
		messenger.AddMessageBegin(message, GalvodorApiMessenger.MessengerType.Private, m => sent = m);

		Assert.True(EngineLoop.RunUntil(() => sent != null, 300));
		Assert.Same(message, messenger.AllMessages.Last());
		Assert.Equal(1, synced);
		string profile = PlayerPrefs.GetString("Profile");
		lock (env.Server.Sync)
			Assert.Equal("MSG_WELCOME", (string)env.Server.Profiles[profile].Messages.Single()["contents"]);

		// A fresh start reads the messages back from the server during the boot.
		env.Restart();
		Assert.True(Boot.Run(900).Succeeded);
		Assert.Equal("MSG_WELCOME", GalvodorApiMessenger.Instance.AllMessages.Single().contents);
	}
}
