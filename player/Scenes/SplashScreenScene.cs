// The splash scene: its package, which requires the tutorial's state scene, and the splash screen
// that waits for its reasons and picks the first scene from the tutorial's state. The screen
// wakes when the scene transitions in, once the scenes it requires are loaded.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static class SplashScreenSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		package.m_cacheScenes = new[] { new ScenePackage.CacheScene { m_identifier = TutorialStateSceneBuilder.Name, m_priority = ScenePackage.PriorityType.Permanent } };
		GameObject splash = Placeholders.Child(package.gameObject, "SplashScreen");
		splash.SetActive(false);
		splash.AddComponent<SwitchManagedScene>();
		splash.AddComponent<SplashScreenManager>();
		var transitionIn = new UnityEvent();
		Placeholders.Wire(transitionIn, splash, "SetActive", true);
		Placeholders.Set(package, "m_transitionInEvent", transitionIn);
		Placeholders.Finish(scene);
	}
}
