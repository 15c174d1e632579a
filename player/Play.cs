// The play file: stands in for the user's fingers and the screen once the boot is done. Each line
// is echoed, then done; a line that can't be done stops the play with its reason.
//   frames N                 step N frames
//   scene NAME               step until the scene NAME has loaded and no switch is under way
//   tap TYPE.METHOD [ARG]    the button wired to that handler: the public method of the active
//                            component of TYPE, with ARG (int, float, bool or string); then one frame
//   swipe X1 Y1 X2 Y2        one finger from screen point to screen point over a few frames
//   key NAME                 a KeyCode held down for one frame
//   click PATH               a finger on the button at PATH (a list's item, whatever it is wired to)
//   show [PATH]              the active objects below PATH (every loaded scene without it)
//   random SEED              the engine's random numbers start again from SEED (UnityEngine.Random.InitState),
//                            so that the round that follows has the same board on every day
// In a PATH, NAME[N] is the Nth (from 1) of the active children named NAME at that step.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayException : Exception
{
	public PlayException(string message) : base(message) { }
}

public static class Play
{
	/// <summary>How many frames a `scene` line may wait.</summary>
	public static int MaxFrames = 3000;
	const int SwipeMoveFrames = 4;

	/// <summary>Runs the lines in order; returns null when all were done, else why the play stopped.</summary>
	public static string Run(IEnumerable<string> lines)
	{
		foreach (string raw in lines)
		{
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			Console.WriteLine("> " + line);
			try
			{
				Do(line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries));
			}
			catch (PlayException e)
			{
				return string.Format("Play stopped at '{0}': {1}", line, e.Message);
			}
		}
		return null;
	}

	static void Do(string[] words)
	{
		string arg = words.Length > 1 ? words[1].Trim() : null;
		switch (words[0])
		{
			case "frames":
				EngineLoop.Run(int.Parse(Need(arg, "a number of frames"), CultureInfo.InvariantCulture));
				break;
			case "scene":
				WaitForScene(Need(arg, "a scene name"));
				break;
			case "tap":
				Tap(Need(arg, "TYPE.METHOD"));
				break;
			case "swipe":
				float[] p = Need(arg, "X1 Y1 X2 Y2").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
				if (p.Length != 4)
					throw new PlayException("swipe takes X1 Y1 X2 Y2");
				Swipe(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]));
				break;
			case "key":
				if (!Enum.TryParse(Need(arg, "a key name"), out KeyCode key))
					throw new PlayException("no key named " + arg);
				UnityEngine.Input.PressKey(key);
				EngineLoop.Step();
				UnityEngine.Input.ReleaseKey(key);
				break;
			case "show":
				Show(arg);
				break;
			case "click":
				Click(Need(arg, "a path"));
				break;
			case "random":
				UnityEngine.Random.InitState(int.Parse(Need(arg, "a seed"), CultureInfo.InvariantCulture));
				break;
			default:
				throw new PlayException("no such line kind: " + words[0]);
		}
	}

	static string Need(string arg, string what)
	{
		if (string.IsNullOrEmpty(arg))
			throw new PlayException("missing " + what);
		return arg;
	}

	static void WaitForScene(string name)
	{
		if (!SceneManager.HasSceneBuilder(name))
			throw new PlayException("no scene named " + name);
		bool ready = EngineLoop.RunUntil(() =>
		{
			if (!SceneManager.GetSceneByName(name).isLoaded)
				return false;
			ScenePackageManager packages = UnityEngine.Object.FindObjectOfType<ScenePackageManager>();
			LoadingScreenManager loading = UnityEngine.Object.FindObjectOfType<LoadingScreenManager>();
			return (packages == null || !packages.IsStreaming()) && (loading == null || !loading.IsLoadingCanvasActive());
		}, MaxFrames);
		if (!ready)
			throw new PlayException(string.Format("scene {0} did not load within {1} frames", name, MaxFrames));
	}

	static void Tap(string target)
	{
		int dot = target.IndexOf('.');
		int space = target.IndexOf(' ');
		string call = space < 0 ? target : target.Substring(0, space);
		string value = space < 0 ? null : target.Substring(space + 1).Trim();
		if (dot < 0 || dot > call.Length)
			throw new PlayException("tap takes TYPE.METHOD");
		string typeName = call.Substring(0, dot), methodName = call.Substring(dot + 1);
		Type type = FindType(typeName);
		Component component = UnityEngine.Object.FindObjectsOfType(type).Cast<Component>()
			.FirstOrDefault(c => c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled));
		if (component == null)
			throw new PlayException("no active " + typeName + " in the loaded scenes");
		MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
			.Where(m => m.Name == methodName && m.GetParameters().Length == (value == null ? 0 : 1))
			.OrderBy(m => value == null ? 0 : Rank(m.GetParameters()[0].ParameterType, value))
			.FirstOrDefault(m => value == null || Rank(m.GetParameters()[0].ParameterType, value) < 4);
		if (method == null)
			throw new PlayException(string.Format("{0} has no public method {1} taking {2}", typeName, methodName, value == null ? "nothing" : "'" + value + "'"));
		object[] args = value == null ? null : new[] { Convert(method.GetParameters()[0].ParameterType, value) };
		try
		{
			method.Invoke(component, args);
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException ?? e);
		}
		EngineLoop.Step();
	}

	static void Click(string path)
	{
		GameObject found = Find(path);
		Button button = found == null ? null : found.GetComponent<Button>();
		if (button == null || !button.isActiveAndEnabled)
			throw new PlayException("no active button at " + path);
		button.Press();
		EngineLoop.Step();
	}

	// The active object at PATH; from its first NAME[N] step on, each step is taken among the active children.
	static GameObject Find(string path)
	{
		int open = path.IndexOf('[');
		int slash = open < 0 ? -1 : path.LastIndexOf('/', open);
		if (slash < 0)
			return GameObject.Find(path);
		GameObject at = GameObject.Find(path.Substring(0, slash));
		foreach (string step in path.Substring(slash + 1).Split('/'))
		{
			if (at == null)
				return null;
			Match m = Regex.Match(step, @"^(.*)\[(\d+)\]$");
			string name = m.Success ? m.Groups[1].Value : step;
			int n = m.Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 1;
			Transform child = at.transform.Cast<Transform>().Where(c => c.gameObject.activeInHierarchy && c.name == name).Skip(n - 1).FirstOrDefault();
			at = child == null ? null : child.gameObject;
		}
		return at;
	}

	// How well a tap's argument fits a parameter type, as the button's persistent call would take it.
	static int Rank(Type t, string value)
	{
		if (t == typeof(int) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)) return 0;
		if (t == typeof(float) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) return 1;
		if (t == typeof(bool) && bool.TryParse(value, out _)) return 0;
		if (t == typeof(string)) return 2;
		return 4;
	}

	static object Convert(Type t, string value)
	{
		if (t == typeof(int)) return int.Parse(value, CultureInfo.InvariantCulture);
		if (t == typeof(float)) return float.Parse(value, CultureInfo.InvariantCulture);
		if (t == typeof(bool)) return bool.Parse(value);
		return value;
	}

	static Type FindType(string name)
	{
		foreach (Assembly assembly in new[] { typeof(GameManager).Assembly, typeof(UnityEngine.Object).Assembly })
			foreach (Type t in assembly.GetTypes())
				if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t))
					return t;
		throw new PlayException("no component type named " + name);
	}

	// One finger: Began at the first point, Moved towards the second over a few frames, Ended there.
	static void Swipe(Vector2 from, Vector2 to)
	{
		Vector2 last = from;
		for (int i = 0; i <= SwipeMoveFrames + 1; i++)
		{
			Vector2 at = i == 0 ? from : Vector2.Lerp(from, to, Math.Min(1f, (float)i / SwipeMoveFrames));
			TouchPhase phase = i == 0 ? TouchPhase.Began : i > SwipeMoveFrames ? TouchPhase.Ended : TouchPhase.Moved;
			UnityEngine.Input.SetTouches(new Touch { fingerId = 0, position = at, rawPosition = from, deltaPosition = at - last, deltaTime = Time.deltaTime, tapCount = 1, phase = phase });
			UnityEngine.Input.mousePosition = at;
			last = at;
			EngineLoop.Step();
		}
		UnityEngine.Input.SetTouches();
	}

	/// <summary>Prints what the screen would show: the active objects, their texts and screen points.</summary>
	static void Show(string path)
	{
		if (path != null)
		{
			GameObject found = Find(path);
			if (found == null)
				throw new PlayException("no active object at " + path);
			ShowObject(found.transform, Path(found.transform), SceneCamera(found.scene));
			return;
		}
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			Scene scene = SceneManager.GetSceneAt(i);
			Console.WriteLine("scene " + scene.name);
			Camera camera = SceneCamera(scene);
			foreach (GameObject root in scene.GetRootGameObjects().Where(g => g.activeInHierarchy))
				ShowObject(root.transform, root.name, camera);
		}
	}

	/// <summary>The camera that shows a scene's objects: the scene's own first one (the match-3 camera, which turns the swipes'
	/// screen points into the board's world), else the main or the first active one. Another scene's camera may be the main one
	/// (the SDK's popup, which the shop's opening shows, keeps its camera tagged MainCamera while it is up).</summary>
	static Camera SceneCamera(Scene scene)
	{
		return Camera.allCameras.FirstOrDefault(c => c.gameObject.scene == scene) ?? Camera.main ?? Camera.allCameras.FirstOrDefault();
	}

	static void ShowObject(Transform t, string path, Camera camera)
	{
		var line = new List<string> { path };
		foreach (Text text in t.GetComponents<Text>())
			if (text.enabled && text.text.Length > 0)
				line.Add("\"" + text.text.Replace("\n", "\\n") + "\"");
		SpriteRenderer sprite = t.GetComponent<SpriteRenderer>();
		if (sprite != null && sprite.enabled && sprite.sprite != null)
			line.Add("[" + sprite.sprite.name + "]");
		if (camera != null && !(t is RectTransform) && t.position != Vector3.zero)
		{
			Vector3 screenPoint = camera.WorldToScreenPoint(t.position);
			line.Add(string.Format(CultureInfo.InvariantCulture, "at ({0:0}, {1:0})", screenPoint.x, screenPoint.y));
		}
		Console.WriteLine(string.Join(" ", line));
		foreach (Transform child in t)
			if (child.gameObject.activeInHierarchy)
				ShowObject(child, path + "/" + child.name, camera);
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
