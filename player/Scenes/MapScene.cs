// The map scene: its package and the scene switcher that its buttons call.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class MapSceneBuilder
{
	public static void Build(Scene scene)
	{
		ScenePackage package = Placeholders.Package(scene);
		package.m_cacheScenes = new[] { new ScenePackage.CacheScene { m_identifier = CharacterCustomisationSceneBuilder.Name, m_priority = ScenePackage.PriorityType.Permanent } };
		Placeholders.Child<SwitchManagedScene>(package.gameObject, "SceneSwitcher");
		Placeholders.Finish(scene);
	}
}
