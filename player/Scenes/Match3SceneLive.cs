// The live tutorial round's scene: its package and the scene switcher.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Match3SceneLiveBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		Placeholders.Child<SwitchManagedScene>(package.gameObject, "SceneSwitcher");
		TutorialLiveRound.Add(package.gameObject);
		Placeholders.Finish(scene);
	}
}
