using System.Collections.Generic;
using System.Linq;
using Nebula;
using Nebula.Values;
using Newtonsoft.Json.Linq;
using Xunit;

public class AnalyticsTests
{
	[Fact]
	public void Sent_events_are_flushed_to_the_analytics_endpoint_as_json()
	{
		using var env = new GameEnvironment();
		var factory = new NebulaFactory(env.Server.BaseUrl + "/analytics");

		Assert.True(factory.SendEvent(new Dictionary<string, object>
		{
			{ "eventName", "levelUp" },
			{ "level", 3 },
			{ "ratio", 0.5f },
			{ "tags", new[] { "a", "b" } },
			{ "detail", new Dictionary<string, object> { { "won", true } } },
			{ "missing", null },
		}));
		Assert.True(factory.FlushEvents());

		lock (env.Server.Sync)
		{
			JObject e = env.Server.AnalyticsEvents.Single();
			Assert.Equal("levelUp", (string)e["eventName"]);
			Assert.Equal(3, (long)e["level"]);
			Assert.Equal(0.5, (double)e["ratio"]);
			Assert.Equal(new[] { "a", "b" }, e["tags"].Values<string>());
			Assert.True((bool)e["detail"]["won"]);
			Assert.Equal("??", (string)e["missing"]);
		}
	}

	[Fact]
	public void A_repeated_key_is_refused_and_a_failed_flush_keeps_the_events()
	{
		using var env = new GameEnvironment();
		var e = new NebulaEvent();
		Assert.True(e.WriteProperty("kind", "a"));
		Assert.False(e.WriteProperty("kind", "b"));

		string baseUrl = env.Server.BaseUrl;
		env.Server.Stop();
		var factory = new NebulaFactory(baseUrl + "/analytics");
		Assert.True(factory.SendEvent(e));
		Assert.False(factory.FlushEvents());

		var restarted = new GameServer.Server();
		restarted.Start(baseUrl + "/");
		try
		{
			Assert.True(factory.FlushEvents());
			lock (restarted.Sync)
				Assert.Equal("a", (string)restarted.AnalyticsEvents.Single()["kind"]);
		}
		finally
		{
			restarted.Stop();
		}
	}

	[Fact]
	public void The_boot_sends_the_session_start_event_through_nebula_to_the_analytics_endpoint()
	{
		using var env = new GameEnvironment();
		Assert.True(Boot.Run(900).Succeeded);

		lock (env.Server.Sync)
		{
			JObject start = env.Server.AnalyticsEvents.Single(e => (string)e["t"] == "ss");
			Assert.Equal(1, (long)start["e"]);
			Assert.Equal("n", (string)start["u_typ"]);
			Assert.Equal(5, start["cur_dol"].Count());
		}
	}
}
