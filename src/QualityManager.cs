using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Handles the setting of quality based on device type
/// </summary>
public class QualityManager : MonoBehaviour
{
	/// <summary>
	/// Testing Mode references
	/// </summary>
	public int m_CurrentQuality;

	[Zenject.Inject]
	private PlayerProfile m_playerProfile;

	/// <summary>
	/// Legacy scale values per quality level, may not be used
	/// </summary>
	public float[] scale;

	/// <summary>
	/// Calibration state read from the preferences; 2 means the quality search is done
	/// </summary>
	public int TestingMode;

	/// <summary>
	/// Reference to the loading screen manager
	/// </summary>
	public LoadingScreenManager m_LoadingScreenManager;

	/// <summary>
	/// This is to recond the calcuation of frame per second (FPS)
	/// </summary>
	public FramePerSecond m_FramePerSecond;

	/// <summary>
	/// Quality cloth simulating script
	/// </summary>
	public DynamicQuality[] m_DynamicQuality;

	/// <summary>
	/// Obi cloth found in the scene
	/// </summary>
	public Obi.ObiCloth m_ObiCloth;

	public bool isStuckCheck;

	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start()
	{
		// Get Quality level that currently used
		m_CurrentQuality = QualitySettings.GetQualityLevel() + 1;

		// Detect if this is calibrate mode or not
		TestingMode = PlayerPrefs.GetInt("TestingMode");

		// Get reference
		m_LoadingScreenManager = FindObjectOfType<LoadingScreenManager>();
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update()
	{
	}

	/// <summary>
	/// Update a DynamicQuality
	/// </summary>
	public void UpdateClothSetting()
	{
		// Re-queried on every call so that cloth objects spawned since the last update are
		// included.
		m_DynamicQuality = FindObjectsOfType<DynamicQuality>();
		for (var i = 0; i < m_DynamicQuality.Length; i++)
		{
			if (m_DynamicQuality[i] != null)
			{
				m_DynamicQuality[i].UpdateQuality();
			}
		}

		if (Obi.ObiCloth.IsSupported())
		{
			m_ObiCloth = FindObjectOfType<Obi.ObiCloth>();
			if (m_ObiCloth != null)
			{
				var solver = FindObjectOfType<Obi.ObiSolver>();
				if (solver != null)
				{
					// Passing -1 leaves the quality choice to Obi's own setting logic rather than
					// naming a level.
					Obi.ObiCloth.UpdateSolverSettings(solver, -1);
				}
			}
		}
	}

	public void UpdateQualitySetting(bool applyExpensiveChanges = false)
	{

		// A stored level of 0 means it was never set, so nothing is changed in that case.
		if (m_CurrentQuality != PlayerPrefs.GetInt("QualityLevel"))//if it is differ
		{
			if (PlayerPrefs.GetInt("QualityLevel") > 0)//has alter somewhere else
			{
				m_CurrentQuality = PlayerPrefs.GetInt("QualityLevel");
				// The 1-based level becomes a 0-based index, then is clamped to fit both the
				// quality names and the scale array, and finally floored at 0.
				var i = m_CurrentQuality - 1;

				if (i >= QualitySettings.names.Length)
				{
					i = QualitySettings.names.Length - 1;
				}

				if (i >= scale.Length)
				{
					i = scale.Length - 1;
				}

				if (i < 0)
				{
					i = 0;
				}
			}
		}
	}

	public void ReportToServer()
	{
		string deviceId = DeviceScaling.GetQualityDeviceID();
		int targetFrame = Application.targetFrameRate;
		// Reports the level read from "ClothSimQuality", which is not the "WorkingClothSimQuality"
		// key used while testing; the defaults are 0 and 1.
		StartCoroutine(m_playerProfile.SetQualityInfo(
			deviceId,
			PlayerPrefs.GetInt("QualityLevel", 0),
			PlayerPrefs.GetInt("ClothSimQuality", 1),
			targetFrame,
			null,
			null)
			);
	}
}
