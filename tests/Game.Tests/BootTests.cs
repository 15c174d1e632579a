/*
 * Runs the game's boot sequence against a GameEnvironment and checks what the player's side and
 * the environment's server hold afterwards. Each test builds its own environment in a using block,
 * so the environment is disposed even when an assertion fails. The culture test also restores the
 * culture it changes in a finally block.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using BRIBERO;
using BRIBERO.AssetBundles;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void Boot_runs_every_loading_job_and_logs_into_the_profile_the_server_created()
	{
		using var env = new GameEnvironment();

		BootResult result = Boot.Run(900);

		Assert.True(result.Succeeded, result.Message);
		Assert.Equal("SplashScreenScene", result.NextScene);
		Assert.Equal(14, Object.FindObjectOfType<LoadingManager>().Jobs.Count(j => j.Done));
		string profile = Object.FindObjectOfType<PlayerProfile>().Profile;
		Assert.Equal(profile, PlayerPrefs.GetString("Profile"));
		// Profiles and RequestLog are read under env.Server.Sync, as in the culture test.
		lock (env.Server.Sync)
		{
			Assert.True(env.Server.Profiles.ContainsKey(profile));
			Assert.Contains("POST /combi/" + profile + "/login 200", env.Server.RequestLog);
		}
	}

	[Fact]
	public void Boot_logs_in_under_a_culture_whose_calendar_counts_other_years()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// th-TH uses the Thai Buddhist calendar, whose year numbers differ from the Gregorian
		// ones. Setting DefaultThreadCurrentCulture as well makes threads started later use th-TH
		// too.
		CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("th-TH");
		try
		{
			using var env = new GameEnvironment();

			Assert.True(Boot.Run(900).Succeeded);
			lock (env.Server.Sync)
				Assert.Contains("POST /combi/" + PlayerPrefs.GetString("Profile") + "/login 200", env.Server.RequestLog);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
			// Null returns DefaultThreadCurrentCulture to its unset state.
			CultureInfo.DefaultThreadCurrentCulture = null;
		}
	}

	[Fact]
	public void Boot_downloads_the_core_stage_and_stops_at_the_error_popup_on_a_bad_hash()
	{
		string content = Directory.CreateTempSubdirectory("game-content").FullName;
		string platform = Path.Combine(content, "AssetBundles", "Linux");
		Directory.CreateDirectory(platform);
		File.WriteAllText(Path.Combine(platform, "core"), "core bundle");
		// One Core stage listing the file "core". Size 11 is the byte length of "core bundle" as
		// written by WriteAllText, and {0} receives the hash.
		string stages = "<ArrayOfAvailableDownloadStage><AvailableDownloadStage><Name>Core</Name><Files>"
			+ "<AvailableFile><Path>core</Path><Hash>{0}</Hash><Size>11</Size></AvailableFile>"
			+ "</Files></AvailableDownloadStage></ArrayOfAvailableDownloadStage>";
		// The hash is computed from the written file itself, so the downloaded copy matches it.
		File.WriteAllText(Path.Combine(platform, "stages.xml"), string.Format(stages, GameUpdater.HashFile(Path.Combine(platform, "core"))));

		using (var env = new GameEnvironment(content))
		{
			Assert.True(Boot.Run(900).Succeeded);
			Assert.Equal("core bundle", File.ReadAllText(Path.Combine(env.DataDir, "downloadedContent", "core")));
			Assert.Contains("core", GameUpdater.CoreAssetBundles);

			// A bundle asked for again while its first load is under way loads twice, and both loads finish.
			BundleLoadOperation first = Singleton<BundleManager>.Instance.LoadBundleAsync("extra");
			BundleLoadOperation second = Singleton<BundleManager>.Instance.LoadBundleAsync("extra");
			Assert.True(first.IsDone() && second.IsDone());
			Assert.NotNull(Singleton<BundleManager>.Instance.GetLoadedAssetBundle("extra"));
		}

		// A hash that does not match the file's content. The expected outcome is an unfinished
		// DownloadPackages job, the error popup shown and no file kept.
		File.WriteAllText(Path.Combine(platform, "stages.xml"), string.Format(stages, "0123456789abcdef0123456789abcdef"));
		using (var env = new GameEnvironment(content))
		{
			BootResult result = Boot.Run(150);
			Assert.False(result.Succeeded);
			Assert.Contains(result.UnfinishedJobs, j => j.StartsWith("DownloadPackages"));
			Assert.True(GameObject.Find("downloadErrorPopup").activeInHierarchy);
			Assert.False(File.Exists(Path.Combine(env.DataDir, "downloadedContent", "core")));
		}
	}

	[Fact]
	public void The_client_reads_the_gzip_answer_it_asks_for()
	{
		using var env = new GameEnvironment();
		GalvodorApiAdapter adapter = new GameObject("api").AddComponent<GalvodorApiAdapter>();

		GalvodorApiOperation op = adapter.Download("/general");
		// Steps the operation until MoveNext returns false, at most 500 times with 10 ms sleeps,
		// which is about 5 seconds.
		for (int i = 0; i < 500 && op.MoveNext(); i++) System.Threading.Thread.Sleep(10);

		Assert.Contains("\"serverTime\"", op.Response);
		// Exactly one reply from the server was gzip-compressed.
		Assert.Equal(1, env.Server.GzipReplies);
	}
}
