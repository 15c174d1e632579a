// The start's part of the engine player: it builds the bootstrap scene's objects as the scene
// file would, has them injected as the scene composition root would, and runs frames until the
// loading jobs are done and the next scene is asked for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public class BootResult
{
	public bool Succeeded;
	public string NextScene;
	public int Frames;
	public List<string> UnfinishedJobs = new List<string>();
	public string Message;
}

public static class Boot
{
	public const string BootstrapScene = "BootstrapScene";

	/// <summary>
	/// Loads the bootstrap scene and steps frames until every loading job is done and another
	/// scene has loaded, or maxFrames pass.
	/// </summary>
	public static BootResult Run(int maxFrames)
	{
		var result = new BootResult();
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
		{
			if (scene.name != BootstrapScene && result.NextScene == null)
				result.NextScene = scene.name;
		};
		SceneManager.RegisterSceneBuilder(BootstrapScene, BuildBootstrapScene);
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			SceneManager.LoadScene(BootstrapScene);
			var reported = new HashSet<string>();
			EngineLoop.RunUntil(() =>
			{
				LoadingManager loading = UnityEngine.Object.FindObjectOfType<LoadingManager>();
				ReportJobs(loading, reported);
				return result.NextScene != null && Unfinished(loading).Count == 0;
			}, maxFrames);
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}

		result.Frames = EngineLoop.FrameCount;
		result.UnfinishedJobs = Unfinished(UnityEngine.Object.FindObjectOfType<LoadingManager>());
		result.Succeeded = result.NextScene != null && result.UnfinishedJobs.Count == 0;
		result.Message = result.Succeeded
			? string.Format("Boot finished in {0} frames: every loading job done, next scene '{1}' loaded.", result.Frames, result.NextScene)
			: string.Format("Boot did not finish in {0} frames. Loading jobs not finished: {1}. Next scene asked for: {2}.",
				result.Frames, result.UnfinishedJobs.Count == 0 ? "none" : string.Join(", ", result.UnfinishedJobs), result.NextScene ?? "none");
		return result;
	}

	// Prints each loading job as it starts and ends.
	static void ReportJobs(LoadingManager loading, HashSet<string> reported)
	{
		if (loading == null)
			return;
		foreach (LoadingManager.RunningJob job in loading.Jobs)
		{
			string state = job.Done ? "done" : job.InProgress ? "started" : null;
			if (state == "done" && reported.Add(job.job.Name + " started"))
				Debug.Log("Loading job " + job.job.Name + " started");
			if (state != null && reported.Add(job.job.Name + " " + state))
				Debug.Log(string.Format("Loading job {0} {1}{2}", job.job.Name, state, state == "done" ? string.Format(" ({0:0.00} s)", job.duration) : ""));
		}
	}

	static List<string> Unfinished(LoadingManager loading)
	{
		if (loading == null)
			return new List<string> { "(loading not started)" };
		return loading.Jobs.Where(j => !j.Done).Select(j => j.job.Name + (j.InProgress ? " (running)" : " (waiting)")).ToList();
	}

	/// <summary>
	/// What the bootstrap scene holds: the global container with GlobalInstaller, and the scene's
	/// GlobalObjectLoader and BootstrapScript. The scene's objects are made inactive, injected,
	/// then activated, so that every Awake sees its injected fields, as with the engine's load.
	/// </summary>
	static void BuildBootstrapScene(Scene scene)
	{
		// Prefabs are assets, not scene objects: they are kept under an inactive holder so that
		// their components never wake; the game instantiates them.
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		UnityEngine.Object.DontDestroyOnLoad(prefabs);
		GameObject analyticsManagerPrefab = new GameObject("AnalyticsManager");
		analyticsManagerPrefab.transform.SetParent(prefabs.transform);
		analyticsManagerPrefab.AddComponent<AnalyticsManager>();

		GlobalCompositionRoot root = GlobalCompositionRoot.Instance;
		GlobalInstaller installer = root.gameObject.AddComponent<GlobalInstaller>();
		SetSerializedField(installer, "m_analyticsManagerPrefab", analyticsManagerPrefab);
		root.Install(installer);

		// The one-off global objects GlobalObjectLoader instantiates: the SDK's embedding object
		// with the game's bridge to it.
		GameObject globalObjects = new GameObject("GlobalObjects");
		globalObjects.transform.SetParent(prefabs.transform);
		GameObject bratazo = new GameObject("Bratazo");
		bratazo.transform.SetParent(globalObjects.transform);
		bratazo.AddComponent<Canvas>();
		bratazo.AddComponent<GraphicRaycaster>();
		bratazo.AddComponent<SeldeVik.BratazoMonoBehaviour>();
		bratazo.AddComponent<BratazoManagerScript>();

		var sceneObjects = new List<GameObject>();
		GameObject loader = Inactive<GlobalObjectLoader>("GlobalObjectLoader");
		loader.GetComponent<GlobalObjectLoader>().m_globalObjects = globalObjects;
		sceneObjects.Add(loader);
		GameObject bootstrap = Inactive<BootstrapScript>("Bootstrap");
		sceneObjects.Add(bootstrap);
		sceneObjects.Add(BuildLoadingScreen(bootstrap.GetComponent<BootstrapScript>()));

		SceneCompositionRoot.InjectScene(root.Container, scene);
		foreach (GameObject go in sceneObjects)
			go.SetActive(true);
	}

	/// <summary>
	/// The loading screen's canvas: the progress bar and its texts, and the three popups, hidden,
	/// that BootstrapScript shows on errors.
	/// </summary>
	static GameObject BuildLoadingScreen(BootstrapScript bootstrap)
	{
		GameObject canvas = new GameObject("LoadingCanvas");
		canvas.SetActive(false);
		canvas.AddComponent<Canvas>();
		SetSerializedField(bootstrap, "m_progressBarFill", UiChild<Image>(canvas, "ProgressBarFill"));
		SetSerializedField(bootstrap, "m_progressBarFileText", UiChild<Text>(canvas, "ProgressBarFileText"));
		SetSerializedField(bootstrap, "m_progressBarBytesText", UiChild<Text>(canvas, "ProgressBarBytesText"));
		SetSerializedField(bootstrap, "m_progressBarCenteredText", UiChild<Text>(canvas, "ProgressBarCenteredText"));
		foreach (string popup in new[] { "m_downloadErrorPopup", "m_internetErrorPopup", "m_unsupportedVersionPopup" })
		{
			GameObject go = new GameObject(popup.Substring(2));
			go.transform.SetParent(canvas.transform);
			go.SetActive(false);
			SetSerializedField(bootstrap, popup, go);
			if (popup == "m_downloadErrorPopup")
				SetSerializedField(bootstrap, "m_downloadErrorText", UiChild<Text>(go, "DownloadErrorText"));
		}
		return canvas;
	}

	static T UiChild<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go.AddComponent<T>();
	}

	static GameObject Inactive<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.AddComponent<T>();
		return go;
	}

	static void SetSerializedField(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}
}
