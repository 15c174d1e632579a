// The map scene: its package and the scene switcher that its buttons call.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class MapSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		Placeholders.Child<SwitchManagedScene>(package.gameObject, "SceneSwitcher");
		OptionsMenuBuilder.Build(package.gameObject);
		OptionsMenuBuilder.BuildPlayerName(package.gameObject);
		ProDilemmaMap.Add(package.gameObject);
		Placeholders.Finish(scene);
	}
}
