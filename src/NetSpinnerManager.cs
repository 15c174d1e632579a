/*
 * Shows a spinning busy overlay while network work is in flight. Static operation events raise and
 * lower a counter. Each frame, Update polls that counter and several injected services' busy
 * flags, enables the matching indicator objects, and fades the canvas group in or out. The object
 * hides itself in Awake and is reactivated by the next operation start, since an inactive object
 * gets no Update. A failed operation sets a flag that shows the no-internet text until an
 * operation completes.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class NetSpinnerManager : BaseBehavior
{

	[Serializable]
	public class ThingClass
	{
		public Things m_thing;
		public GameObject m_gameObject;
		[HideInInspector]
		public float m_timeToFade { get; set; }
	}

	public enum Things
	{
		Operation,
		Profile,
		Leaderboard,
		General,
		Analytic,
		Message,
		Inventory,
		Gacha,
		Noof,
	}

	public List<ThingClass> m_things;

	[SerializeField]
	private GameObject m_spinnerCanvasObj;

	[SerializeField]
	private Image m_spinnerImage;

	[SerializeField]
	private Text m_noInternetText;

	[SerializeField]
	private float m_fadeInSpeed;

	[SerializeField]
	private float m_fadeOutSpeed;

	[SerializeField]
	private float m_spinSpeed;

	[SerializeField]
	private float m_minTimeActive;

	private bool m_anyActive;
	private int m_operationCounter;
	/// <summary>
	/// -1 while fading out, 1 while fading in, 0 at rest.
	/// </summary>
	private float m_fadeDirection;
	private CanvasGroup m_canvasGroup;

	/// <summary>
	/// Unscaled seconds since OperationStart last showed the overlay, compared with m_minTimeActive
	/// before fading out.
	/// </summary>
	private float m_timeActive;

	private bool m_noInternet;

	#region Dependencies

	[Inject]
	private PlayerProfile m_playerProfile;

	[Inject]
	private GalvodorApiLeaderboard m_leaderboard;

	[Inject]
	private GalvodorApiGeneral m_galvodorApiGeneral;

	[Inject]
	private GalvodorApiMessenger m_galvodorApiMessenger;

	[Inject]
	private PlayerInventory m_playerInventory;

	#endregion

	protected override void Awake()
	{
		base.Awake();
		m_canvasGroup = m_spinnerCanvasObj.GetComponent<CanvasGroup>();
		m_spinnerCanvasObj.SetActive(false);
		if (m_noInternetText != null)
		{
			m_noInternetText.enabled = false;
		}
		gameObject.SetActive(false);
		m_canvasGroup.alpha = 0f;
		// Subscribed in Awake rather than OnEnable, so events still arrive while the object is
		// inactive; OnDestroy removes them.
		GalvodorApiOperation.OnOperationStart += OperationStart;
		GalvodorApiOperation.OnOperationComplete += OperationEnd;
		GalvodorApiOperation.OnOperationFailed += OperationFailed;
	}

	void OnDestroy()
	{
		GalvodorApiOperation.OnOperationStart -= OperationStart;
		GalvodorApiOperation.OnOperationComplete -= OperationEnd;
		GalvodorApiOperation.OnOperationFailed -= OperationFailed;
	}

	void Update()
	{
		UpdateEnables();
		UpdateAlpha();
		if (m_spinnerCanvasObj.activeSelf)
		{
			m_spinnerImage.rectTransform.Rotate(0, 0, -Time.fixedDeltaTime * m_spinSpeed * 360f);
		}
	}

	void UpdateEnables()
	{
		bool anyActive = false;
		foreach (var thing in m_things)
		{
			bool active = IsActive(thing.m_thing);
			if (active)
			{
				thing.m_gameObject.SetActive(true);
				anyActive = true;
				thing.m_timeToFade = m_minTimeActive;
			}
			else
			{
				thing.m_timeToFade = 0;
				thing.m_gameObject.SetActive(false);
			}
		}
		m_anyActive = anyActive;
		// The text is only updated while some indicator is active, so it keeps its last state
		// during a fade-out.
		if (m_noInternetText != null && m_anyActive)
		{
			m_noInternetText.enabled = m_noInternet;
		}
	}

	bool IsActive(Things thingType)
	{
		switch (thingType)
		{
			case Things.Operation:
				return m_operationCounter > 0;
			case Things.Profile:
				return m_playerProfile.Syncing;
			case Things.Leaderboard:
				return m_leaderboard.Busy;
			case Things.General:
				return m_galvodorApiGeneral.GettingGeneral;
			case Things.Analytic:
				return m_playerProfile.SendingAnalytics;
			case Things.Message:
				return m_galvodorApiMessenger.Busy;
			case Things.Inventory:
				return m_playerInventory.Busy;
			case Things.Gacha:
				return GalvodorApiGacha.GalvodorApiGachaBusy;
			default:
				return false;
		}
	}

	void UpdateAlpha()
	{
		m_timeActive += Time.unscaledDeltaTime;
		// Fade-out waits until nothing is busy and the minimum time has passed: with
		// m_minTimeActive 0.5 and work ending after 0.2 s, the overlay holds for about 0.3 s more.
		// Renewed activity during a fade-out reverses it.
		if (!m_anyActive && m_timeActive >= m_minTimeActive)
		{
			m_fadeDirection = -1f;
		}
		else if (m_anyActive && m_fadeDirection < 0f)
		{
			m_fadeDirection = 1f;
		}
		// Fading out
		if (m_fadeDirection < 0f)
		{
			m_canvasGroup.alpha -= Time.unscaledDeltaTime * m_fadeOutSpeed;
			if (m_canvasGroup.alpha <= 0f)
			{
				// Fully transparent: both objects are deactivated, so the next OperationStart's
				// activeSelf check shows the overlay again.
				m_fadeDirection = 0f;
				m_canvasGroup.alpha = 0f;
				gameObject.SetActive(false);
				m_spinnerCanvasObj.SetActive(false);
			}
		}
			// Fading in
		else if (m_fadeDirection > 0f)
		{
			m_canvasGroup.alpha += Time.unscaledDeltaTime * m_fadeOutSpeed;
			if (m_canvasGroup.alpha >= 1)
			{
				m_fadeDirection = 0f;
			}
		}
	}

	void OperationStart()
	{
		m_operationCounter++;
		// Only a hidden overlay is reset; starts during a visible one just add to the counter.
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			m_spinnerCanvasObj.SetActive(true);
			m_fadeDirection = 1f;
			m_timeActive = 0f;
		}
	}

	void OperationFailed()
	{
		m_noInternet = true;
	}

	void OperationEnd()
	{
		m_noInternet = false;
		// Clamped at zero so a completion without a matching start cannot drive the counter
		// negative.
		if (m_operationCounter > 0)
		{	
			m_operationCounter--;
		}
	}
}
