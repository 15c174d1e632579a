/*
 * Loads dance card unlock rules, starting from the inspector array and replacing it with remotely
 * served JSON when available. Update polls until the network is reachable and the DDNA SDK has
 * started. Initialise then asks for the "DanceCardUnlockParameters" engagement, whose response may
 * name a source URL that FetchParameters downloads and parses. The two flags keep this to one
 * request per component.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using FullInspector;
using Newtonsoft.Json.Linq;
using DeltaDNA;

public class DanceCardUnlockParameters: BaseBehavior
{
	public enum UnlockType
	{
		ByGameProgression,
		ByPreviousCardLevel,
		ByDanceLevel
	}

	[Serializable]
	public struct DanceCardUnlock
	{
		public UnlockType m_unlockType;
		public int m_level;
	}

	public class UnlockParameters
	{
		public DanceCardUnlock[] danceCardUnlockParameters;
		public bool success;
	}

	[SerializeField] private DanceCardUnlock[] m_unlocks;

	private  bool m_initialised;
	private  bool m_initialising;
	private  UnlockParameters m_blob = new UnlockParameters();

	/// <summary>
	/// Returns whichever array is current, so callers before a fetch completes get the inspector
	/// values.
	/// </summary>
	public DanceCardUnlock[] GetUnlocks()
	{
		return m_unlocks;
	}

	private void Update()
	{
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			if (!m_initialised && !m_initialising && DDNA.Instance.HasStarted)
			{
				StartCoroutine(Initialise());
			}
		}
	}

	private IEnumerator Initialise()
	{
		m_initialising = true;
		var engagement = new Engagement("DanceCardUnlockParameters");
		DDNA.Instance.RequestEngagement(engagement, (response) =>
		{
			string source = null;
			// The engagement's parameters dictionary may carry a "source" value; without it source
			// stays null.
			if (response != null && response.TryGetValue("parameters", out object blob))
			{
				var paramDict = blob as Dictionary<string, object>;

				object v = 0;
				if ( paramDict.TryGetValue("source", out v) )
				{
					source = v.ToString();
				}
			}

			string localPath = Path.Combine(Application.persistentDataPath, "DanceCardUnlockParameters.json");
			if (!string.IsNullOrEmpty(source))
			{
				StartCoroutine(FetchParameters(source));
			}
			else if (System.IO.File.Exists(localPath))
			{
				StartCoroutine(FetchParameters(string.Empty));
			}
		});

		yield break;
	}

	private IEnumerator FetchParameters(string source)
	{
		string scheduleJSON = null;

		yield return null;

		if (!string.IsNullOrEmpty(source))
		{
			WWW www = new WWW(source);

			yield return www;

			if (string.IsNullOrEmpty(www.error))
			{
				scheduleJSON = www.text;
			}
		}

		// Text starting with '<' is rejected without parsing, so markup responses never reach
		// JsonUtility.
		if (!string.IsNullOrEmpty(scheduleJSON) && scheduleJSON[0] != '<')
		{
			try
			{
				m_blob = JsonUtility.FromJson<UnlockParameters>(scheduleJSON);
			}
			catch (ArgumentException)
			{
				m_blob = null;
			}
		}
		// Only a parsed blob with success true replaces the unlocks; a download error, parse
		// failure or success of false keeps the previous array.
		if (m_blob != null && m_blob.success)
		{
			m_unlocks = m_blob.danceCardUnlockParameters;
		}

		m_initialising = false;
		// Set even when nothing was applied, so Update does not request again.
		m_initialised = true;
	}

	private static void Save(string name, string data)
	{
		string path = Path.Combine(Application.persistentDataPath, name);
		File.WriteAllText(path, data);
	}

	private static string Load(string name)
	{
		string path = System.IO.Path.Combine(Application.persistentDataPath, name);
		if (File.Exists(path))
		{
			return File.ReadAllText(path);
		}
		// Returns an empty string rather than null when the file does not exist.
		return string.Empty;
	}
}
