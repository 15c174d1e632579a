using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SeldeVik;
using UnityEngine;
using Xunit;

public class SdkTests
{
	[Fact]
	public void The_sdk_signs_in_loads_the_scheduled_rules_and_becomes_ready_during_the_boot_and_its_popups_close_on_a_function_that_is_not_registered()
	{
		// A fresh temporary folder for each test, so the server serves only what the test puts in
		// it.
		string content = Directory.CreateTempSubdirectory("sdk-content").FullName;
		// appActivated returns a noop, and shopOpened returns an info popup with a single Rate
		// action that calls rateApp.
		string rules = "var rules = { appActivated: function(evt) { return { kind: 'noop' }; },\n"
			+ "shopOpened: function(evt) { return { kind: 'info', msg: { version: '2', title: 'Rate us', priority: 100, content: [],"
			+ " actions: [ { label: 'Rate', action: 'function', param: { function: 'rateApp' } } ] } }; } };\nfunction initFuncs() {}\n";
		// The package path matches the schedule's packageId "rules1" and its asset name
		// "assets/rules".
		Directory.CreateDirectory(Path.Combine(content, "bratazo", "packages", "rules1", "assets"));
		File.WriteAllText(Path.Combine(content, "bratazo", "packages", "rules1", "assets", "rules"), rules);
		File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Content", "bratazo", "expgroups.json"), Path.Combine(content, "bratazo", "expgroups.json"));

		using var env = new GameEnvironment(content);
		// The schedule is set before Boot.Run, because the constructor only restarts the engine.
		// Its md5 is taken over the same rules string that was written to the file.
		env.Server.Config.SdkSchedule = JObject.FromObject(new
		{
			scheduleId = "s1",
			content = new { bratazoAssets = new[] { new { packageId = "rules1", version = "1", assets = new[] { new { name = "assets/rules", md5 = Asset.Md5Sum(rules) } } } } }
		});

		// Boot.Run is called directly rather than through Play, so readiness is checked straight
		// after the boot.
		Assert.True(Boot.Run(900).Succeeded);
		Assert.True(EngineLoop.RunUntil(() => BratazoEngine.instance.ready, 300));

		UserStatus user = BratazoEngine.instance.userManager.getUserStatus();
		lock (env.Server.Sync)
		{
			// The sign-in created an SDK user on the server, and the schedule request was answered
			// with 200.
			Assert.True(env.Server.SdkUsers.ContainsKey(user.userId));
			Assert.Contains("GET /bratazo/games/dancegame/schedule 200", env.Server.RequestLog);
		}
		Assert.NotNull(BratazoEngine.instance.database.getObject("supports/" + user.userId));
		// The downloaded asset lands under DataDir, because GAME_DATA_DIR points the game there.
		Assert.True(File.Exists(Path.Combine(env.DataDir, "bratazo", "packages", "rules1", "assets", "rules")));

		// The button of a popup from the rules names a function that the game does not register (it registers share, showShop and notify).
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene", "tap ShopAccessor.OpenShopWindow false");
		// Opening the shop fires the rules' shopOpened, which has up to 60 frames to show its
		// popup.
		Assert.True(EngineLoop.RunUntil(() => BratazoManagerScript.IsShowingPopup(), 60));
		// Clicks the popup's only button, whose function "rateApp" is unregistered; the popup
		// still closes.
		env.Play("click GlobalObjectLoader/GlobalObjects(Clone)/Bratazo/BratazoPopupBackground/Window/main/ButtonBox/SeldeVik.VisualButton");
		Assert.False(BratazoManagerScript.IsShowingPopup());
	}

	[Fact]
	public void Without_a_schedule_the_rules_are_fetched_again_and_the_shipped_rules_open_a_popup_that_closes_when_the_shop_opens_and_show_still_gives_the_boards_points()
	{
		// The content that ships beside the server, first without the game's schedule.
		string shipped = Path.Combine(System.AppContext.BaseDirectory, "Content", "bratazo");
		string content = Directory.CreateTempSubdirectory("sdk-content").FullName;
		Directory.CreateDirectory(Path.Combine(content, "bratazo"));
		File.Copy(Path.Combine(shipped, "expgroups.json"), Path.Combine(content, "bratazo", "expgroups.json"));
		// Only the packages are linked; without games, the schedule fetch fails and the SDK stays
		// not ready.
		Directory.CreateSymbolicLink(Path.Combine(content, "bratazo", "packages"), Path.Combine(shipped, "packages"));
		using var env = new GameEnvironment(content);
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene");
		Assert.False(BratazoEngine.instance.ready);

		// The fetch after a failed schedule gets the rules once the schedule is there.
		Directory.CreateSymbolicLink(Path.Combine(content, "bratazo", "games"), Path.Combine(shipped, "games"));
		// A later fetch finds the linked schedule within 1200 frames.
		Assert.True(EngineLoop.RunUntil(() => BratazoEngine.instance.ready, 1200));
		Assert.Equal("visible", BratazoEngine.instance.bratazoMode);

		env.Play("tap ShopAccessor.OpenShopWindow false");
		Assert.True(EngineLoop.RunUntil(() => BratazoManagerScript.IsShowingPopup(), 60));
		const string window = "GlobalObjectLoader/GlobalObjects(Clone)/Bratazo/BratazoPopupBackground/Window/main/";
		// The title comes from the shipped rules' shop popup.
		Assert.Equal("Welcome to the shop", GameObject.Find(window + "TitleBox/title").GetComponent<UnityEngine.UI.Text>().text);
		// While it shows, its camera is the main one: show still gives a round's tile at the point that a swipe takes (the round's camera's).
		env.Play("tap ShopAccessor.CloseShopWindow", "tap DevDebugFunctions.LoadTrainingScene", "scene Match3SceneTraining", "frames 200");
		// Takes the first tile under the grid container that is active in the scene.
		Transform tile = GameObject.Find("Match3SceneTraining/Match3/GridContainer").transform.Cast<Transform>().First(t => t.gameObject.activeInHierarchy);
		Vector3 point = Match3Script.Instance.m_match3Camera.WorldToScreenPoint(tile.position);
		var shown = new StringWriter();
		TextWriter console = System.Console.Out;
		// The console is captured to read the show line's output, and it is restored in the
		// finally even if Play fails.
		System.Console.SetOut(shown);
		try { env.Play("show Match3SceneTraining/Match3/GridContainer/" + tile.name); }
		finally { System.Console.SetOut(console); }
		// The point is formatted with the invariant culture, rounded to whole pixels, as in the
		// show output.
		Assert.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture, "at ({0:0}, {1:0})", point.x, point.y), shown.ToString());
		env.Play("click " + window + "ButtonBox/SeldeVik.VisualButton");
		Assert.False(BratazoManagerScript.IsShowingPopup());
		// Closing the popup also removes its background object, not just the window.
		Assert.Null(GameObject.Find("GlobalObjectLoader/GlobalObjects(Clone)/Bratazo/BratazoPopupBackground"));
	}
}
