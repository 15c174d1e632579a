/*
 * Keeps one persistent loader across scene loads. The first instance instantiates and injects the
 * global-objects prefab under itself, starts the DDNA SDK, sends startup analytics and registers
 * permanent, preload-permanent and dev-build scenes with ScenePackageManager. Later instances have
 * the surviving one Validate and then destroy themselves. Each frame the loader also retries the
 * static queue of delayed analytics functions.
 */
using System;
using System.Collections.Generic;
using DeltaDNA;
using Jurassic;
using SeldeVik;
using UnityEngine;
using Zenject;

public class GlobalObjectLoader : MonoBehaviour
{

	[Inject] PlayerProfile m_playerProfile;
	[Inject] AnalyticsManager m_analyticsManager;

	public const string ENVIRONMENT_KEY = "YOUR_DELTADNA_ENVIRONMENT_KEY";
	public const string COLLECT_URL = "https://collect.example/collect/api";
	public const string ENGAGE_URL = "https://engage.example";

        
	private static GlobalObjectLoader m_instance;

	[Tooltip("A prefab containing a collection of GameObjects / Components that are one-off and global")]
	public GameObject m_globalObjects;

	public string[] m_permanentScenes;
	public string[] m_preloadPermanentScenes;
	public string[] m_devBuildScenes;

    /// <summary>
    /// Event payloads keyed by name; SendPending sends each through AnalyticsManager.Instance and
    /// then clears the dictionary.
    /// </summary>
    public static Dictionary<string, Dictionary<string, object>> m_pendingOm = new Dictionary<string, Dictionary<string, object>>();


    /// <summary>
    /// Each function returns true once its work is done; Update keeps calling it every frame until
    /// then.
    /// </summary>
    public static List<DelayedAnalyticsFunc> m_delayedAnalytics = new List<DelayedAnalyticsFunc>();

   
  
	private void Awake()
	{
		if (m_instance == null)
		{
			DontDestroyOnLoad(gameObject);
			m_instance = this;

			if (m_globalObjects != null)
			{
				CreateGlobalObjects();
			}

			CreateDDNA();

			SendStartupAnalytics();

			if (m_permanentScenes != null)
			{
				for (int i = 0; i < m_permanentScenes.Length; ++i)
				{
					CreatePermanentScene(m_permanentScenes[i], ScenePackage.PriorityType.Permanent);
				}
			}

			if (m_preloadPermanentScenes != null)
			{
				for (int i = 0; i < m_preloadPermanentScenes.Length; ++i)
				{
					CreatePermanentScene(m_preloadPermanentScenes[i], ScenePackage.PriorityType.PreloadPermanent);
				}
			}
			if (m_devBuildScenes != null)
			{
				for (int i = 0; i < m_devBuildScenes.Length; ++i)
				{
					ScenePackageManager.Instance.AddSceneToManagedList(m_devBuildScenes[i], ScenePackage.PriorityType.Permanent);
				}
			}

		}
		else if (m_instance != this)
		{
			// The duplicate's own settings are not used; it only has the surviving instance check
			// that its global objects exist and its permanent scenes are still managed.
			m_instance.Validate();
			Destroy(gameObject);
		}
	}

	public void Validate()
	{
		// A loader with no children is taken to have lost its global objects, since
		// CreateGlobalObjects parents them under this transform.
		if (m_globalObjects != null && transform.childCount == 0)
		{
			CreateGlobalObjects();
		}

		if (m_permanentScenes != null)
		{
			for (int i = 0; i < m_permanentScenes.Length; ++i)
			{
				if(ScenePackageManager.Instance.IsSceneManaged(m_permanentScenes[i]) == null)
				{
					CreatePermanentScene(m_permanentScenes[i], ScenePackage.PriorityType.Permanent);
				}
			}
		}
	}

	void Update()
	{
		// The count is read first, so functions added during this pass wait until the next frame;
		// one that throws is dropped just like one that finished.
		int count = m_delayedAnalytics.Count;

		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				try
				{
					if (m_delayedAnalytics[i]())
					{
						m_delayedAnalytics[i] = null;
					}
				}
				catch
				{
					m_delayedAnalytics[i] = null;
				}
				
			}

			// Removal runs backwards so that removing an entry does not shift the indices still to
			// be checked.
			for (int i = count - 1; i >= 0; i--)
			{
				if (m_delayedAnalytics[i] == null)
				{
					m_delayedAnalytics.RemoveAt(i);
				}
			}
		}
	}

	private void CreateGlobalObjects()
	{
		GameObject globalObjects = GameObject.Instantiate(m_globalObjects) as GameObject;
        
		Zenject.GlobalCompositionRoot.Instance.Container.InjectGameObject(globalObjects, true, true);

		// Parenting under this DontDestroyOnLoad object keeps the global objects alive across
		// scene loads.
		globalObjects.transform.parent = transform;
	}

	private void SendStartupAnalytics()
	{
		m_analyticsManager.SendUserFields();
		SendPending();
	}

    private void SendPending()
    {
        if (m_pendingOm.Count != 0)
        {
            foreach (KeyValuePair<string, Dictionary<string, object>> pair in m_pendingOm)
            {
               AnalyticsManager.Instance.SendAnalytics(pair.Key, pair.Value);
            }
            m_pendingOm.Clear();
        }
    }

	private void CreatePermanentScene(string scene, ScenePackage.PriorityType priorityType)
	{
		// DevOptionsScene is never registered through this path; m_devBuildScenes call
		// AddSceneToManagedList directly and bypass this check.
		if (!scene.Equals("DevOptionsScene"))
		{
			ScenePackageManager.Instance.AddSceneToManagedList(scene, priorityType);
		}
	}

	private void CreateDDNA()
    {
		string text = Application.version;
        DDNA.Instance.ClientVersion = text ?? "Version number not found";
        DDNA.Instance.StartSDK(ENVIRONMENT_KEY, COLLECT_URL, ENGAGE_URL);
    }
}
