using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SeldeVik;
using UnityEngine;
using Xunit;

public class SdkTests
{
	[Fact]
	public void The_sdk_signs_in_loads_the_scheduled_rules_and_becomes_ready_during_the_boot()
	{
		string content = Directory.CreateTempSubdirectory("sdk-content").FullName;
		string rules = "var rules = { appActivated: function(evt) { return { kind: 'noop' }; } };\nfunction initFuncs() {}\n";
		Directory.CreateDirectory(Path.Combine(content, "bratazo", "packages", "rules1", "assets"));
		File.WriteAllText(Path.Combine(content, "bratazo", "packages", "rules1", "assets", "rules"), rules);

		using var env = new GameEnvironment(content);
		env.Server.Config.SdkSchedule = JObject.FromObject(new
		{
			scheduleId = "s1",
			content = new { bratazoAssets = new[] { new { packageId = "rules1", version = "1", assets = new[] { new { name = "assets/rules", md5 = Asset.Md5Sum(rules) } } } } }
		});

		Assert.True(Boot.Run(900).Succeeded);
		Assert.True(EngineLoop.RunUntil(() => BratazoEngine.instance.ready, 300));

		UserStatus user = BratazoEngine.instance.userManager.getUserStatus();
		lock (env.Server.Sync)
		{
			Assert.True(env.Server.SdkUsers.ContainsKey(user.userId));
			Assert.Contains("GET /bratazo/games/dancegame/schedule 200", env.Server.RequestLog);
		}
		Assert.NotNull(BratazoEngine.instance.database.getObject("supports/" + user.userId));
		Assert.True(File.Exists(Path.Combine(env.DataDir, "bratazo", "packages", "rules1", "assets", "rules")));
	}
}
