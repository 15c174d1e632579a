// The splash scene: its package, which requires the tutorial's state scene, and the splash screen
// that waits for its reasons and picks the first scene from the tutorial's state. The screen
// wakes when the scene transitions in, once the scenes it requires are loaded. Leaving the scene
// sets the graphics quality (DeviceScaling and its quality table).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static class SplashScreenSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		package.m_cacheScenes = new[] { new ScenePackage.CacheScene { m_identifier = TutorialStateSceneBuilder.Name, m_priority = ScenePackage.PriorityType.Permanent }, GemShop.Permanent };
		GameObject splash = Placeholders.Child(package.gameObject, "SplashScreen");
		splash.SetActive(false);
		splash.AddComponent<SwitchManagedScene>();
		splash.AddComponent<SplashScreenManager>();
		var transitionIn = new UnityEvent();
		Placeholders.Wire(transitionIn, splash, "SetActive", true);
		Placeholders.Set(package, "m_transitionInEvent", transitionIn);
		BuildDeviceScaling(package.gameObject);
		Placeholders.Finish(scene);
	}

	/// <summary>
	/// The quality table that DeviceScaling picks from when the splash scene is left: one level per
	/// engine quality setting, in the engine's order (a saved or server level is an index into both),
	/// a device entry (the manufacturer "generic", taking the medium level) and the hardware
	/// conditions of the guess.
	/// </summary>
	static void BuildDeviceScaling(GameObject parent)
	{
		DeviceScaling scaling = Placeholders.Child<DeviceScaling>(parent, "DeviceScaling");
		Placeholders.Set(scaling, "m_autoSetOnStart", true);
		var table = new QualityLevelContainer();
		foreach (string[] level in new[] { new[] { "lowest", "Very Low" }, new[] { "low", "Low" }, new[] { "medium", "Medium" }, new[] { "high", "High" }, new[] { "veryhigh", "Very High" }, new[] { "ultra", "Ultra" } })
		{
			var quality = new QualityLevel { m_name = level[0] };
			quality.m_qualitySetting.m_setting = level[1];
			quality.m_resolutionScale.m_scale = 1f;
			table.m_qualityLevels.Add(quality);
		}
		table.m_qualityLevels.Add(new QualityLevel { m_name = "generic", m_qualityLevelOverride = "medium" });
		table.m_autoQualityConditions.Add(new QualityLevelConditions { m_qualityLevelName = "high", m_minRam = 4096, m_minCpuCores = 4 });
		typeof(BRIBERO.XML.SerializableContainer<QualityLevelContainer>).GetField("m_container", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(scaling, table);
	}
}
