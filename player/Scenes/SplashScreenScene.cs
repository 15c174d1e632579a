// The splash scene: its package, and the splash screen that waits for its reasons and picks the
// first scene from the tutorial's state.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SplashScreenSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		GameObject splash = Placeholders.Child(package.gameObject, "SplashScreen");
		splash.AddComponent<SwitchManagedScene>();
		splash.AddComponent<SplashScreenManager>();
		Placeholders.Finish(scene);
	}
}
