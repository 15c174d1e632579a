/*
 * Tests that analytics leaves the game by two routes: a Nebula factory queues events and flushes
 * them as JSON to the local test server's analytics endpoint, and the game's own events go to
 * DeltaDNA with their parameters. Each test builds a GameEnvironment in a using block, so it is
 * torn down even when an assert fails. The server's recorded lists are read only while Server.Sync
 * is held. The failure test stops the server and starts a new one on the same base URL, so the
 * same factory can retry.
 */
using System.Collections.Generic;
using System.Linq;
using Nebula;
using Nebula.Values;
using Newtonsoft.Json.Linq;
using UnityEngine;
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
		// The event is looked for only after FlushEvents returns true.
		Assert.True(factory.FlushEvents());

		lock (env.Server.Sync)
		{
			JObject e = env.Server.AnalyticsEvents.Single();
			Assert.Equal("levelUp", (string)e["eventName"]);
			// JSON integers come back as long, so 3 is compared as 3L; 0.5 is exact in binary, so
			// the float and the double compare equal without rounding.
			Assert.Equal(3, (long)e["level"]);
			Assert.Equal(0.5, (double)e["ratio"]);
			Assert.Equal(new[] { "a", "b" }, e["tags"].Values<string>());
			Assert.True((bool)e["detail"]["won"]);
			// A null value is expected to arrive as the string "??", not as JSON null.
			Assert.Equal("??", (string)e["missing"]);
		}
	}

	[Fact]
	public void A_repeated_key_is_refused_and_a_failed_flush_keeps_the_events()
	{
		using var env = new GameEnvironment();
		var e = new NebulaEvent();
		Assert.True(e.WriteProperty("kind", "a"));
		// A second write of the same key returns false and keeps the first value, which is why the
		// server later sees "a".
		Assert.False(e.WriteProperty("kind", "b"));

		string baseUrl = env.Server.BaseUrl;
		// The server is stopped before the factory is made, so the first flush has nowhere to go
		// and must fail while keeping the queued event.
		env.Server.Stop();
		var factory = new NebulaFactory(baseUrl + "/analytics");
		Assert.True(factory.SendEvent(e));
		Assert.False(factory.FlushEvents());

		var restarted = new GameServer.Server();
		// Same base URL as before, so the factory's endpoint now reaches this server; Single
		// proves the retried flush sends the kept event exactly once.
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
			// Single throws on none or on more than one, so boot must send exactly one event whose
			// "t" is "ss".
			JObject start = env.Server.AnalyticsEvents.Single(e => (string)e["t"] == "ss");
			Assert.Equal(1, (long)start["e"]);
			Assert.Equal("n", (string)start["u_typ"]);
			Assert.Equal(5, start["cur_dol"].Count());
		}
	}

	[Fact]
	public void The_games_events_reach_deltadna_with_their_parameters_and_the_attribution_on_the_next_start()
	{
		using var env = new GameEnvironment();
		// The script steps run in order; the AppsFlyer data is set through a debug tap, so no
		// appsFlyer event is expected until the game starts again.
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "tap DevDebugFunctions.SetAppsFlyerData false",
			"scene MapScene", "frames 30", "click MapScene/OptionsCanvas/OptionsButton", "tap BuyEnergyRenderer.checkCurrency");
		List<DeltaDNA.GameEvent> events = DeltaDNA.DDNA.Instance.RecordedEvents;
		// The purchase event can arrive some frames later, so the loop polls for it; the assert
		// fails if it has not appeared within the limit of 300.
		Assert.True(EngineLoop.RunUntil(() => events.Any(e => e.Name == "purchaseEnergy"), 300));
		env.Play("tap SwitchManagedScene.SwitchTo WardrobeScene", "scene WardrobeScene");

		Assert.Equal("MapScene", events.Single(e => e.Name == "openOptions").Parameters["screen"]);
		Assert.Equal(20, events.Single(e => e.Name == "purchaseEnergy").Parameters["gems_out"]);
		Assert.Equal("MapScene", events.Single(e => e.Name == "enterWardrobe").Parameters["current_screen"]);
		Assert.DoesNotContain(events, e => e.Name == "appsFlyer");

		// After the restart, DDNA.Instance is read again rather than reusing the events list from
		// before it.
		env.Restart();
		env.Play("scene MapScene");
		var attribution = DeltaDNA.DDNA.Instance.RecordedEvents.Single(e => e.Name == "appsFlyer").Parameters;
		Assert.Equal("Non-organic", attribution["af_status"]);
		Assert.Equal("Facebook Ads", attribution["media_source"]);
	}
}
