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
			if (mode == LoadSceneMode.Single && scene.name != BootstrapScene && result.NextScene == null)
				result.NextScene = scene.name;
		};
		Placeholders.RegisterScenes();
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
	/// What the bootstrap scene holds: the global container with GlobalInstaller, the scene's
	/// GlobalObjectLoader (with the global objects prefab and the scene lists) and BootstrapScript,
	/// and the camera compositor, which keeps itself across scene loads.
	/// </summary>
	public static void BuildBootstrapScene(Scene scene)
	{
		GameObject analyticsManagerPrefab = Placeholders.Prefab("AnalyticsManager");
		analyticsManagerPrefab.AddComponent<AnalyticsManager>();

		GlobalCompositionRoot root = GlobalCompositionRoot.Instance;
		GlobalInstaller installer = root.gameObject.AddComponent<GlobalInstaller>();
		Placeholders.Set(installer, "m_analyticsManagerPrefab", analyticsManagerPrefab);
		root.Install(installer);

		GameObject loader = Placeholders.Root("GlobalObjectLoader");
		GlobalObjectLoader globalObjectLoader = loader.AddComponent<GlobalObjectLoader>();
		globalObjectLoader.m_globalObjects = BuildGlobalObjects();
		globalObjectLoader.m_devBuildScenes = new[] { "DevOptionsScene" };
		GameObject bootstrap = Placeholders.Root("Bootstrap");
		BuildLoadingScreen(bootstrap.AddComponent<BootstrapScript>());
		Placeholders.Root("CameraCompositor").AddComponent<CameraCompositor>();
		Placeholders.Finish(scene);
	}

	/// <summary>
	/// The one-off global objects that GlobalObjectLoader instantiates: the SDK's embedding object
	/// with the game's bridge to it, the pro dancers, the loading screen that covers each scene
	/// switch, and what the dilemmas and leaderboards read.
	/// </summary>
	static GameObject BuildGlobalObjects()
	{
		GameObject globalObjects = Placeholders.Prefab("GlobalObjects");
		GameObject bratazo = Placeholders.Child(globalObjects, "Bratazo");
		bratazo.AddComponent<Canvas>();
		// The SDK's own camera, off until its popup opens (BratazoManagerScript turns it on and off).
		bratazo.AddComponent<Camera>().enabled = false;
		bratazo.AddComponent<GraphicRaycaster>();
		BratazoUIScript sdk = bratazo.AddComponent<BratazoUIScript>();
		sdk.BratazoAppId = "dancegame";
		sdk.BratazoProdServer = PlayerPrefs.GetString("NebulaURI");
		sdk.Portrait = true;
		bratazo.AddComponent<BratazoManagerScript>();

		// The sound engine's object, which delivers its callbacks each frame.
		Placeholders.Child<AkInitializer>(globalObjects, "WwiseGlobal");
		CharacterObjects.AddGlobalObjects(globalObjects);
		DilemmaSceneBuilder.AddGlobalObjects(globalObjects);
		Match3SceneBuilder.AddGlobalObjects(globalObjects);

		LoadingScreenManager loadingScreen = Placeholders.Child<LoadingScreenManager>(globalObjects, "LoadingScreenManager");
		GameObject loadingCanvas = Placeholders.Child(loadingScreen.gameObject, "LoadingCanvas");
		loadingCanvas.AddComponent<Canvas>();
		loadingCanvas.AddComponent<LoadingBackgroundScript>();
		loadingScreen.m_loadingCanvasObj = loadingCanvas;
		GameObject preloadCanvas = Placeholders.Child(loadingScreen.gameObject, "PreloadDemandCanvas");
		preloadCanvas.AddComponent<Canvas>();
		loadingScreen.m_preloadDemandCanvasObj = preloadCanvas;
		Placeholders.Set(loadingScreen, "m_scenesRequiringSpinner", new HashSet<string> { "MapScene", "Match3Scene", "Match3SceneLive",
			"Match3SceneTraining", "WardrobeScene", "LeaderboardsScene", "DilemmaScene", "DilemmaChoosingScene", "DanceShopScene" });
		LeaderboardsSceneBuilder.AddGlobalObjects(globalObjects);

		// The popup windows' manager: its canvas and the panel that each request copies.
		PopupWindowManager popups = Placeholders.Child<PopupWindowManager>(globalObjects, "PopupWindowManager");
		popups.m_canvas = Placeholders.Child<Canvas>(popups.gameObject, "PopupCanvas");
		popups.m_reference = Placeholders.Child<PopupPanelScript>(popups.m_canvas.gameObject, "PopupPanel");
		popups.m_reference.m_panelTextHeading = Placeholders.Child<Text>(popups.m_reference.gameObject, "Heading");
		popups.m_reference.m_panelTextBody = Placeholders.Child<Text>(popups.m_reference.gameObject, "Body");
		popups.m_reference.m_canvasGroup = popups.m_reference.gameObject.AddComponent<CanvasGroup>();
		Button ok = Placeholders.Child<Button>(popups.m_reference.gameObject, "OKButton");
		Placeholders.Wire(ok.onClick, popups.m_reference, "OnOKClicked");
		popups.m_reference.m_buttons = new[] { new PopupPanelScript.ButtonReference { m_buttonID = PopupPanelScript.ButtonID.OK, m_buttonObject = ok.gameObject } };
		return globalObjects;
	}

	/// <summary>
	/// The loading screen's canvas: the progress bar and its texts, and the three popups, hidden,
	/// that BootstrapScript shows on errors.
	/// </summary>
	static void BuildLoadingScreen(BootstrapScript bootstrap)
	{
		GameObject canvas = Placeholders.Root("LoadingCanvas");
		canvas.AddComponent<Canvas>();
		Placeholders.Set(bootstrap, "m_progressBarFill", Placeholders.Child<Image>(canvas, "ProgressBarFill"));
		Placeholders.Set(bootstrap, "m_progressBarFileText", Placeholders.Child<Text>(canvas, "ProgressBarFileText"));
		Placeholders.Set(bootstrap, "m_progressBarBytesText", Placeholders.Child<Text>(canvas, "ProgressBarBytesText"));
		Placeholders.Set(bootstrap, "m_progressBarCenteredText", Placeholders.Child<Text>(canvas, "ProgressBarCenteredText"));
		foreach (string popup in new[] { "m_downloadErrorPopup", "m_internetErrorPopup", "m_unsupportedVersionPopup" })
		{
			GameObject go = Placeholders.Child(canvas, popup.Substring(2));
			go.SetActive(false);
			Placeholders.Set(bootstrap, popup, go);
			if (popup == "m_downloadErrorPopup")
				Placeholders.Set(bootstrap, "m_downloadErrorText", Placeholders.Child<Text>(go, "DownloadErrorText"));
		}
	}
}
