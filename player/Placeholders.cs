// Shared helpers of the scene builders: what a scene file would hold, with blank placeholders for
// art and prefabs. A scene's objects are made inactive, injected, then activated, so that every
// Awake sees its injected fields, as with the engine's load.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;

public static class Placeholders
{
	/// <summary>Every scene the player can build, by name.</summary>
	public static void RegisterScenes()
	{
		SceneManager.RegisterSceneBuilder(Boot.BootstrapScene, Boot.BuildBootstrapScene);
		SceneManager.RegisterSceneBuilder("SplashScreenScene", SplashScreenSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder(TutorialStateSceneBuilder.Name, TutorialStateSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder("MapScene", MapSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder("Match3SceneLive", Match3SceneLiveBuilder.Build);
		SceneManager.RegisterSceneBuilder("Match3Scene", scene => Match3SceneBuilder.Build(scene));
		SceneManager.RegisterSceneBuilder("Match3SceneTraining", scene => Match3SceneBuilder.Build(scene, TutorialFirstSteps.Training));
		foreach (string dance in DanceSceneBuilder.Names)
			SceneManager.RegisterSceneBuilder(dance, DanceSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder("DevOptionsScene", DevOptionsSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder("DilemmaChoosingScene", DilemmaChoosingSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder("DilemmaScene", DilemmaSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder("LeaderboardsScene", LeaderboardsSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder("DanceShopScene", DanceShopSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder("WardrobeScene", WardrobeSceneBuilder.Build);
		SceneManager.RegisterSceneBuilder(GemShop.Scene, GemShop.Build);
		SceneManager.RegisterSceneBuilder("SuspendScene", SuspendSceneBuilder.Build);
	}

	/// <summary>Prefabs are assets, not scene objects: they are kept under an inactive holder, so that their components never wake.</summary>
	public static GameObject Prefab(string name)
	{
		if (s_prefabs == null)
		{
			s_prefabs = new GameObject("Prefabs");
			s_prefabs.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(s_prefabs);
		}
		return Child(s_prefabs, name);
	}

	static GameObject s_prefabs;

	/// <summary>A blank sprite, for the art a scene's field holds, named as its art.</summary>
	public static Sprite Sprite(string name = "Sprite")
	{
		return UnityEngine.Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0f, 0f, 1f, 1f), Vector2.zero);
	}

	/// <summary>A scene's root object, inactive until the scene is injected.</summary>
	public static GameObject Root(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>The root of a managed scene: its ScenePackage, named after the scene.</summary>
	public static ScenePackage Package(Scene scene)
	{
		return Root(scene.name).AddComponent<ScenePackage>();
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go;
	}

	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	/// <summary>The scene's injection, then its root objects wake.</summary>
	public static void Finish(Scene scene)
	{
		SceneCompositionRoot.InjectScene(GlobalCompositionRoot.Instance.Container, scene);
		foreach (GameObject go in scene.GetRootGameObjects())
			go.SetActive(true);
	}

	public static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}

	/// <summary>A persistent call, as the scene's inspector wires a button or event to a handler.</summary>
	public static void Wire(UnityEventBase unityEvent, UnityEngine.Object target, string method, object argument = null)
	{
		unityEvent.AddPersistentListener(target, method, argument);
	}

	/// <summary>
	/// A purchase panel's text (PurchasePanelsHelper's m_localiseTextId): its Localize, whose term the helper sets,
	/// and its I2Tags, whose COST and NEEDED the helper's GetCostString fills; the panel data's m_localiseId names
	/// the panel's term.
	/// </summary>
	public static void PurchasePanelText(PurchasePanelsHelper helper, PanelData data)
	{
		GameObject text = Child<UnityEngine.UI.Text>(helper.gameObject, "Text").gameObject;
		I2Tags tags = text.AddComponent<I2Tags>();
		var cost = new LocalizationVariableEvent();
		Wire(cost, helper, "GetCostString");
		Set(tags, "m_variableArray", new[] { new I2Variable { m_tag = "COST", m_context = new VariableContext(cost) },
			new I2Variable { m_tag = "NEEDED", m_context = new VariableContext(cost) } });
		text.AddComponent<I2.Loc.Localize>().LocalizeCallBack = new I2.Loc.EventCallback { Target = tags, MethodName = "OnModifyLocalization" };
		Set(helper, "m_localiseTextId", text);
		data.m_localiseId = data is PanelDataNotEnoughCurrency ? "POPUP_NOT_ENOUGH_CURRENCY_SINGLE"
			: data is PanelDataBuyConfirmation ? "POPUP_PURCHASE_SINGLE" : "POPUP_PURCHASE_FAILED";
	}
}
