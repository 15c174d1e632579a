/*
 * Drives the game through GameEnvironment.Play step strings to check scene flow. The first test
 * covers the first boot, which runs from the splash screen to the live tutorial round, and also
 * covers Play.Run's error text for an unknown component type or scene. The second opens the dev
 * menu, skips the tutorial to the map, sees the skip saved on the server, and switches between map
 * and round through SwitchManagedScene. The third finishes the tutorial, restarts, and records
 * every scene load to show that the round is never loaded again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class NavigationTests
{
	[Fact]
	public void First_boot_goes_from_the_splash_scene_to_the_live_tutorial_round()
	{
		using var env = new GameEnvironment();

		env.Play("scene Match3SceneLive");

		Assert.Equal(FtueStoreState.FTUEState.Match3Intro, FtueStoreState.GetSuperState());
		Assert.Equal("Match3SceneLive", BRIBERO.Singleton<ScenePackageManager>.Instance.GetCurrentSceneName());
		Assert.False(SceneManager.GetSceneByName("SplashScreenScene").isLoaded);
		Assert.False(GameManager.Instance.m_loadingScreenManager.IsLoadingCanvasActive());
		// Play.Run reports a failed step as returned text instead of throwing, so the bad type and
		// scene name are checked as strings.
		Assert.StartsWith("Play stopped at 'tap NoSuchType.Open': no component type named NoSuchType", global::Play.Run(new[] { "tap NoSuchType.Open" }));
		Assert.Contains("no scene named Nowhere", global::Play.Run(new[] { "scene Nowhere" }));
	}

	[Fact]
	public void Dev_menu_skips_the_tutorial_to_the_map_and_scenes_switch_there_and_back()
	{
		using var env = new GameEnvironment();

		env.Play("scene Match3SceneLive", "key BackQuote");
		Assert.True(GameObject.Find("DevOptionsScene/RootMenu/Canvas").activeInHierarchy);
		Assert.Equal(7, GameObject.Find("DevOptionsScene/RootMenu/Canvas/Content").transform.childCount);
		// The dev function ends the tutorial at once, which the next asserts see both locally and
		// in the server profile's ftue entry.
		env.Play("tap DevDebugFunctions.callFtueStoreStateDisable", "scene MapScene");

		Assert.Equal(FtueStoreState.FTUEState.End, FtueStoreState.GetSuperState());
		lock (env.Server.Sync)
			Assert.Equal("End", (string)env.Server.Profiles.Values.Single().Info["ftue"]);
		env.Play("tap SwitchManagedScene.PushNextScene MapScene", "tap SwitchManagedScene.SwitchTo Match3SceneLive", "scene Match3SceneLive",
			"tap SwitchManagedScene.SwitchToNextScene", "scene MapScene");
		Assert.False(SceneManager.GetSceneByName("Match3SceneLive").isLoaded);
	}

	[Fact]
	public void Once_the_tutorial_is_done_the_splash_scene_goes_straight_to_the_map()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive", "tap DevDebugFunctions.callFtueStoreStateDisable", "frames 5");

		env.Restart();
		string[] loaded = null;
		// Subscribed only after Restart, so only the second start's loads are collected; each load
		// copies the array with one more name appended.
		SceneManager.sceneLoaded += (scene, mode) => loaded = (loaded ?? new string[0]).Append(scene.name).ToArray();
		env.Play("scene MapScene");

		Assert.DoesNotContain("Match3SceneLive", loaded);
		Assert.Equal("MapScene", BRIBERO.Singleton<ScenePackageManager>.Instance.GetCurrentSceneName());
		Assert.Equal(FtueStoreState.FTUEState.End, FtueStoreState.GetSuperState());
	}
}
