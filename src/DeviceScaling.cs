/*
 * Chooses and applies a graphics quality level. On first run it asks a server for averaged
 * settings reported for this device model and build. When the owning scene transitions out, it
 * picks a level from those server values, from Android device-name entries in the level list, or
 * from RAM and CPU thresholds, and applies it to Unity's QualitySettings and the lighting rig. The
 * active Unity quality index, plus one, is saved in PlayerPrefs with a set flag, so later
 * transitions skip detection and reload it. Server averages and the active level are static, so
 * every instance shares them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BRIBERO;
using BRIBERO.XML;
using UnityEngine.SceneManagement;

/// <summary>
/// Marker attribute with no members; only its presence on a target can carry meaning.
/// </summary>
public class HideNameAttribute : System.Attribute
{
}

public class QualitySettingsAttribute : System.Attribute
{
}
		
/// <summary>
/// The container supplies m_qualityLevels (named levels, addressed by list position),
/// m_autoQualityConditions and m_fallbackQuality; every lookup here reads them through
/// GetContainer().
/// </summary>
public class DeviceScaling : SerializableContainer<QualityLevelContainer>
{

	//
	// Auto qualtiy setting
	//
	private static string ms_PrefString_QualitySet 		= "QualityLevelSet";
	/// <summary>
	/// The stored value is a Unity quality index plus one; the reload path subtracts one and clamps
	/// it.
	/// </summary>
	private static string ms_PrefString_QualityLevel 	= "QualityLevel";
	/// <summary>
	/// In the fallback path of SetupQuality, GetQualityLevel replaces this object's option fields,
	/// not the object itself.
	/// </summary>
	private static QualityLevel  ms_qualityLevel = new QualityLevel();
	public  static string         ms_qualityName 	{ get; set; }
	/// <summary>
	/// Stays false until a request succeeds, including while the request is still pending when
	/// setup runs; SetupQualityFromServer then returns false and the device rules are used instead.
	/// </summary>
	public static bool m_levelReceivedFromServer { get; set; }
	public static float qualityAVG { get; set; }
	public static float targetFramerateAVG { get; set; }
	public static float ClothQualityAVG { get; set; }

	[Zenject.Inject]
	private GalvodorApiAdapter m_galvodorApiAdapter;

	[SerializeField]
	private bool m_autoSetOnStart;

	Dictionary<string, int> levelLookup = new Dictionary<string, int>();

	protected override void Awake()
	{
		base.Awake();

		if (m_autoSetOnStart)
		{
			// The server request runs only while the set flag is still 0, meaning no quality has
			// been stored yet; it runs asynchronously alongside scene play.
			if (PlayerPrefs.GetInt(ms_PrefString_QualitySet, 0) == 0)
			{
				Singleton<OffNodeCoroutine>.Instance.StartCoroutine(RequestQualityFromServer());
			}

			GameManager.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
		}
	}

	private void OnDestroy()
	{
		// Matches the Awake subscription, which only happens when m_autoSetOnStart is set; the
		// null check covers GameManager.Instance being gone.
		if (m_autoSetOnStart && GameManager.Instance != null)
		{
			GameManager.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
		}
	}

	void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
	{
		EventManager.EventType eventPayload = eventArgs.Event;

		switch (eventPayload)
		{
		case EventManager.EventType.SceneTransitionOut:
			// Reacts only to transitions whose source GameObject is named after this object's
			// scene.
			if (eventSource.gameObject.name == gameObject.scene.name)
			{
				HandleSceneTransitionOutEvent();
			}
			break;
		}
	}

	public static QualityLevel ActiveQualityLevel
	{
		get { return ms_qualityLevel; }
	}

	void HandleSceneTransitionOutEvent()
	{
		// Builds the name-to-index map used by the device and override lookups; Dictionary.Add
		// throws on a key already present, so level names must be unique.
		for (int i = 0 ; i < GetContainer().m_qualityLevels.Count ; ++i)
		{
			levelLookup.Add(GetContainer().m_qualityLevels[i].m_name, i);
		}

		if (PlayerPrefs.GetInt(ms_PrefString_QualitySet, 0) == 1) //Only do this if it is not the first time the player has visited this scene (Has to use left over data from before)
		{
			// Example: a stored 4 gives index 3; a missing key reads 0, giving -1, which is
			// clamped to 0; values past the end clamp to the last level.
			int index = PlayerPrefs.GetInt(ms_PrefString_QualityLevel) - 1;
			if (index < 0) { index = 0; }
			if (index >= GetContainer().m_qualityLevels.Count) { index = GetContainer().m_qualityLevels.Count - 1; }
			ApplyQualityLevel(GetContainer().m_qualityLevels[index]);
		}
		else
		{
			SetupQuality();
		}
	}
	public static string GetQualityDeviceID()
	{
		// The ID is the model string, " V" and the text of the StoreVersion resource, so server
		// reports are grouped per model and per build.
		TextAsset dataFile = Resources.Load("StoreVersion") as TextAsset;
		return SystemInfo.deviceModel + " V" + dataFile.text;
	}
	private IEnumerator RequestQualityFromServer()
	{
		GalvodorApiOperation operation = m_galvodorApiAdapter.Download($"/qualitysettings/{GetQualityDeviceID()}");
		yield return Singleton<OffNodeCoroutine>.Instance.StartCoroutine(operation);

		DeviceInfo data = operation.DeserializeResponse<DeviceInfo>();

		if (data != null && data.success)
		{
			m_levelReceivedFromServer = true;

			// Server sums are divided by reportCount to get averages; a zero cloth or framerate
			// sum is stored as -1, meaning no data.
			qualityAVG = data.info.qualityLevel / data.info.reportCount;
			if (data.info.clothQuality != 0)
			{
				ClothQualityAVG = data.info.clothQuality / data.info.reportCount;
			}
			else
			{
				ClothQualityAVG = -1;
			}
			if (data.info.targetFramerate != 0)
			{
				targetFramerateAVG = data.info.targetFramerate / data.info.reportCount;
			}
			else
			{
				targetFramerateAVG = -1;
			}
		}
		else
		{
			m_levelReceivedFromServer = false;
		}
	}

	private bool SetupQualityFromServer()
	{
		if(m_levelReceivedFromServer)
		{
			// Example: an average of 1.4 rounds to 1 and is raised to 2; 3.6 becomes 4.
			int quality = Mathf.RoundToInt(qualityAVG);
			if( quality < 2 )
				quality = 2;
			
			PlayerPrefs.SetInt(ms_PrefString_QualityLevel, quality); 
			// A cloth average below 1, including the -1 no-data value, stores 1; otherwise it is
			// rounded, so 2.6 stores 3.
			if (ClothQualityAVG < 1f)
			{
				PlayerPrefs.SetInt("ClothSimQuality", 1); 
				PlayerPrefs.SetInt("WorkingClothSimQuality", 1); 
			}
			else
			{
				PlayerPrefs.SetInt("ClothSimQuality", Mathf.RoundToInt(ClothQualityAVG)); 
				PlayerPrefs.SetInt("WorkingClothSimQuality", Mathf.RoundToInt(ClothQualityAVG)); 
			}
			
			return true;
		}

		return false;
	}

	private void SetupQuality()
	{
		if(SetupQualityFromServer())
		{
			// Here the stored server value is used directly as a container index, without the
			// minus one applied on reload.
			ApplyQualityLevel(GetContainer().m_qualityLevels[PlayerPrefs.GetInt(ms_PrefString_QualityLevel, 0)]);
		}
		else
		{
			string qualityLevelName = null;
			// A device-name match is tried first; the hardware guess is used only when none
			// matches.
			if (!TryGetDeviceSpecificQualityLevel(levelLookup, ref qualityLevelName))
			{
				qualityLevelName = GuessBestQualityLevel();
			}
			
			GetQualityLevel(levelLookup, qualityLevelName, ref ms_qualityLevel);
			// A resolved Lowest or Low Unity setting is raised by merging the level named medium
			// over it; if no level has that name, the result is left as it was.
			if(ms_qualityLevel.m_qualitySetting.m_setting == "Lowest" || ms_qualityLevel.m_qualitySetting.m_setting == "Low")
			{
				GetQualityLevel(levelLookup, "medium", ref ms_qualityLevel);
			}
			
			ApplyQualityLevel(ms_qualityLevel);
				
			PlayerPrefs.SetInt("ClothSimQuality", 1); 
			PlayerPrefs.SetInt("WorkingClothSimQuality", 1); 
		}
		
		//Base the result off the current quality level on fresh installs vs. loaded in
		PlayerPrefs.SetInt(ms_PrefString_QualitySet, 1); //Remember that we setup 'quality' for this player
		// On either path the saved value is the active Unity quality index plus one, so index 2
		// saves 3; this overwrites the server value written earlier.
		PlayerPrefs.SetInt(ms_PrefString_QualityLevel, QualitySettings.GetQualityLevel() + 1); //Remember what option we selected so we can load in straight away next time
		PlayerPrefs.Save();
	}

	bool TryGetDeviceSpecificQualityLevel(Dictionary<string, int> levelLookup, ref string qualityLevelName)
	{
		string fullDeviceID = null;
		int tempIndex = 0;

		// Keys are lowercased Build fields, tried from most to least specific:
		// manufacturer-model-product, then manufacturer-model, then manufacturer alone. The first
		// key that names a level becomes the level name.
		AndroidJavaClass buildInfo = new AndroidJavaClass("android.os.Build");
		string model = buildInfo.GetStatic<string>("MODEL").ToLower();
		string manufacturer = buildInfo.GetStatic<string>("MANUFACTURER").ToLower();
		string product = buildInfo.GetStatic<string>("PRODUCT").ToLower();
		fullDeviceID = manufacturer + "-" + model + "-" + product;

		string modelSearch = manufacturer + "-" + model;

		if (levelLookup.TryGetValue(fullDeviceID, out tempIndex))
		{
			qualityLevelName = fullDeviceID;
			return true;
		}
		else if (levelLookup.TryGetValue(modelSearch, out tempIndex))
		{
			qualityLevelName = modelSearch;
			return true;
		}
		else if (levelLookup.TryGetValue(manufacturer, out tempIndex))
		{
			qualityLevelName = manufacturer;
			return true;
		}

		return false;
	}

	string GuessBestQualityLevel()
	{
		int systemMemorySize = SystemInfo.systemMemorySize;
		int processorFrequency = SystemInfo.processorFrequency;
		int processorCount = SystemInfo.processorCount;

		// The first entry whose RAM (MB), CPU MHz and core minimums are all met wins, so entry
		// order sets priority; if none is met, the container's fallback name is returned.
		foreach (QualityLevelConditions qualityConditions in GetContainer().m_autoQualityConditions)
		{
			if (systemMemorySize >= qualityConditions.m_minRam && processorFrequency >= qualityConditions.m_minCpuMhz && processorCount >= qualityConditions.m_minCpuCores)
			{
				return qualityConditions.m_qualityLevelName;
			}
		}

		return GetContainer().m_fallbackQuality;
	}

	void GetQualityLevel(Dictionary<string, int> levelLookup, string qualityLevelName, ref QualityLevel qualityLevel)
	{
		int levelIndex = 0;
		// An unknown name leaves qualityLevel untouched, but ms_qualityName is still refreshed
		// from it.
		if (levelLookup.TryGetValue(qualityLevelName, out levelIndex))
		{
			QualityLevel selectedQuality = GetContainer().m_qualityLevels[levelIndex];

			bool hasOverrideQuality = false;
			if (!string.IsNullOrEmpty(selectedQuality.m_qualityLevelOverride))
			{
				// A level with an override name first resolves that base level into qualityLevel
				// recursively, then copies on top only its own options flagged m_override; a level
				// without a base has every option copied.
				GetQualityLevel(levelLookup, selectedQuality.m_qualityLevelOverride, ref qualityLevel);
				hasOverrideQuality = true;
			}

			CopyQualityOption(ref qualityLevel.m_qualitySetting,      selectedQuality.m_qualitySetting,      hasOverrideQuality);
			CopyQualityOption(ref qualityLevel.m_resolutionScale,     selectedQuality.m_resolutionScale,     hasOverrideQuality);
			CopyQualityOption(ref qualityLevel.m_maxDPI,              selectedQuality.m_maxDPI,              hasOverrideQuality);
			CopyQualityOption(ref qualityLevel.m_maxLighting,         selectedQuality.m_maxLighting,         hasOverrideQuality);
		}
		ms_qualityName = qualityLevel.m_qualitySetting.m_setting;
	}

	void CopyQualityOption<T>(ref T target, T source, bool overrideFlagValid) where T : QualityOptionBase
	{
		// Copies when the source option is flagged as an override, or when there is no base level
		// whose value should be kept.
		if (source.m_override || !overrideFlagValid)
		{
			target = Utilities.DeepCopy(source);
		}
	}

    public void setQualityLevel(int input)
    {
		ApplyQualityLevel(GetContainer().m_qualityLevels[input]);
    }

	public void SetQualityLevelByName(string name)
    {
		// Starts from the last container level, so an unknown name applies that one.
		QualityLevel matched = GetContainer().m_qualityLevels[GetContainer().m_qualityLevels.Count-1];
		
		for (int i = 0 ; i < GetContainer().m_qualityLevels.Count ; ++i)
		{
			if(name == GetContainer().m_qualityLevels[i].m_name)
			{
				matched = GetContainer().m_qualityLevels[i];
				break;
			}
		}

		CameraCompositor.Instance.AllowResolutionChange = false;
		ApplyQualityLevel(matched);
		
		// Saved the same way as in SetupQuality, so the next scene transition reloads this choice
		// directly.
		PlayerPrefs.SetInt(ms_PrefString_QualitySet, 1); //Remember that we setup 'quality' for this player
		PlayerPrefs.SetInt(ms_PrefString_QualityLevel, QualitySettings.GetQualityLevel() + 1); //Remember what option we selected so we can load in straight away next time
		PlayerPrefs.Save();
    }

	void ApplyQualityLevel(QualityLevel qualityLevel)
	{
		float baseScale = qualityLevel.m_resolutionScale.m_scale;
		if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
		{
			baseScale = 1;
		}
		// Without the override flag the lighting cap is Shadows; with it, the level's own maximum
		// is used. ResetCurrent is called only after the cap is set.
		LightingRig.MaxLightingLevel = !qualityLevel.m_maxLighting.m_override ? LightingRig.LightingLevel.Shadows : qualityLevel.m_maxLighting.m_maxLighting;
		LightingRig.ResetCurrent();
		ApplyQualitySettingByName(qualityLevel.m_qualitySetting.m_setting);
	}

	void ApplyQualitySettingByName(string name)
	{
		// An unmatched name falls back to the last Unity quality entry; passing true to
		// SetQualityLevel also applies expensive changes such as anti-aliasing.
		int newSetting = QualitySettings.names.Length - 1;
		for (int i = 0 ; i < QualitySettings.names.Length ; ++i)
		{
			if(name == QualitySettings.names[i])
			{
				newSetting = i;
				break;
			}
		}
		QualitySettings.SetQualityLevel(newSetting, true);
	}
}
