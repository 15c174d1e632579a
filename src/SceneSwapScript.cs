/*
 * Drives the dancer scene through a state machine that Update advances each frame: after
 * StartSwap, a delay counts down, the bloom ramps to white, holds, then ramps back into the show,
 * while game manager events move the camera to full screen at match end or switch to the judges
 * step. Start chooses, by core loop type, which parts of the swap apply (bloom, costume change,
 * background change, camera lerp), and stores them in flags that OnStateEnter and
 * UpdateInterpolations read. SetState resets the per-state timer, runs the entry actions and then
 * raises OnStateChangedEvent.
 */
using System;


using System.Collections.Generic;

using System.Text;



using UnityEngine;

using UnityEngine.Events;



using Zenject;



using BRIBERO;

using UnityStandardAssets.ImageEffects;





public class SceneSwapScript : MonoBehaviour

{

	[Inject] private Match3Objectives m_match3Objectives;



	public CoreTopPanelScript m_topPanelScript;

	public Match3Script m_match3Script;

	public Camera m_cameraWithDancers;

	public GameObject m_cameraWithBloomObj;

	private Camera m_cameraWithBloom;

	private BloomOptimized m_bloomScript;

	

	public GameObject m_trainingBackground;

	public GameObject m_showBackground;

	public GameObject m_rehearsalTutorial;
	public GameObject m_liveShowTutorial;
	public UnityEvent m_danceUnlockedPopup;

	public GameObject m_lensFlareObj;

	/// <summary>
	/// Bloom values read in Start; every ramp lerps between these and the target values by the
	/// output of a curve.
	/// </summary>
	private float m_startingThreshold;

	private float m_startingIntensity;

	public float m_targetThreshold = -0.05f;

	public float m_targetIntensity = 50f;



	/// <summary>
	/// Durations in seconds: the camera move at match end, the ramp to white, the hold in white and
	/// the ramp back.
	/// </summary>
	public float m_timeToEndGame = 2.0f;

	public float m_timeToWhite = 1.0f;

	public float m_timeInWhite = 2.0f;

	public float m_timeFromWhite = 1.0f;

	public float m_timeToFullscreen = 0.5f;

	public AnimationCurve m_thresholdCurveToWhite;

	public AnimationCurve m_thresholdCurveFromWhite;

	public AnimationCurve m_intensityCurveToWhite;

	public AnimationCurve m_intensityCurveFromWhite;

	public AnimationCurve m_cameraToFullScreenCurve;



	public float m_endCameraDepth = 21f;



	public enum SceneState

	{

		Training,

		TrainingToEndGame,

		TrainingToFlash,

		Flash,

		FlashToShow,

		Show,

		ShowToEnd,

		End,

		Judges,

	};

	public SceneState m_sceneState;



	/// <summary>
	/// Elapsed time of the current ramp, advanced by the BRIBERO time service; only the entry
	/// actions that start a ramp reset it.
	/// </summary>
	private float m_stepTime = 0.0f;

	/// <summary>
	/// 0 places the dancer view at the layout's bloom rect and 1 at full screen;
	/// SetFullScreenCamera sets it to 1.
	/// </summary>
	private float m_lerpValue = 0.0f;

	/// <summary>
	/// StartSwap sets this and nothing here clears it, so any later return to Training with no
	/// delay left moves straight on to TrainingToFlash.
	/// </summary>
	private bool m_doSwap = false;

	private float m_swapDelay = 0.0f;



	public Rect m_bloomCamPortrait;

	public Rect m_bloomCamLandscapeRH;

	public Rect m_bloomCamLandscapeLH;



	public static event Action<SceneState> OnStateChangedEvent;

	

	public static event Action OnSwitchToShowCostumes;

		

	/// <summary>
	/// Entering TrainingToEndGame clears the bloom flag, so a swap after that has no bloom ramp and
	/// no lens flare.
	/// </summary>
	private bool m_bSwapIncludesBloom;

	private bool m_bSwapIncludesCostumeChange;

	private bool m_bSwapIncludesSceneChange;

	private bool m_bSwapIncludesCameraLerp;



	/// <summary>
	/// SetState resets this on every change; only Flash reads it, to hold for m_timeInWhite
	/// seconds.
	/// </summary>
	private float m_timeInState = 0.0f;



	[SerializeField] private GameObject[] m_toggleObjectsOnWin;

	[SerializeField] private GameObject[] m_disableObjectsAfterSwitch;

	[SerializeField] private GameObject[] m_disableObjectsAtJudges;



	void Awake()

	{

		this.m_cameraWithBloom = this.m_cameraWithBloomObj.GetComponent<Camera>();

		this.m_bloomScript = this.m_cameraWithBloomObj.GetComponent<BloomOptimized>();

	}

	

	// Use this for initialization

	void Start ()

	{

		// Captured before any ramp has changed the bloom effect.
		this.m_startingThreshold = this.m_bloomScript.threshold;

		this.m_startingIntensity = this.m_bloomScript.intensity;

		

		switch (Singleton<GameManager>.Instance.CoreLoopType)

		{

		case GameManager.CoreLoopTypeEnum.FullDanceShow:

			// Show day: costumes switch now, so the swap changes bloom and background but not
			// costumes.
			SwitchToShowCostumeMeshes();

			SetCameraPlacement(m_lerpValue);

			SetState(SceneState.Training);

			m_bSwapIncludesBloom = true;

			m_bSwapIncludesCostumeChange = false;

			m_bSwapIncludesSceneChange = true;

			m_bSwapIncludesCameraLerp = true;

				

			break;

			

		case GameManager.CoreLoopTypeEnum.FullDanceTraining:

			// Full-dance training shows the show background and costumes from the start, so the
			// swap only moves the camera.
			SwitchToShowSceneMeshes();

			SwitchToShowCostumeMeshes();

			SetCameraPlacement(m_lerpValue);

			SetState(SceneState.Training);

			m_bSwapIncludesBloom = false;

			m_bSwapIncludesCostumeChange = false;

			m_bSwapIncludesSceneChange = false;

			m_bSwapIncludesCameraLerp = true;

			

			break;

			

		default: //Single Move Training

			// Single-move training starts on the training background, and the swap does every
			// part.
			SwitchToShowTrainingMeshes();

			SetCameraPlacement(this.m_lerpValue);

			SetState(SceneState.Training);

			m_bSwapIncludesBloom = true;

			m_bSwapIncludesCostumeChange = true;

			m_bSwapIncludesSceneChange = true;

			m_bSwapIncludesCameraLerp = true;

			break;

		}



		// Subscribed after the initial state is set; OnDestroy removes it.
		Singleton<GameManager>.Instance.m_eventManager.Subscribe(this.HandleGameManagerEvent);

	}

	

	void OnSceneTransitionIn()

	{

		// Looks up the objective list for the current core loop type, which must have an entry.
		DanceScript.DanceType activeDance = this.m_match3Objectives.m_objectiveLists[Singleton<GameManager>.Instance.CoreLoopType].m_danceType;



		switch (Singleton<GameManager>.Instance.CoreLoopType)

		{

		case GameManager.CoreLoopTypeEnum.FullDanceShow:

			m_liveShowTutorial.SetActive(true);

			break;

		case GameManager.CoreLoopTypeEnum.FullDanceTraining:			

			// A missing key reads as -1 and never equals a day of year; this method only reads the
			// key.
			if ((PlayerPrefs.GetInt("RehearsalFTUE", -1) != GameManager.GetCurrentTime().DayOfYear) && (!FtueStoreState.IsInFTUE())) //NOT todays direct day of year
			{

				m_rehearsalTutorial.SetActive(true);

			}

			break;
		case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
			{
				this.IntroduceNewDance(activeDance);
				break;
			}
		default:

			break;

		


		}

		return;

	}

	

	private void IntroduceNewDance(DanceScript.DanceType danceType)

	{	

		string playerPrefKey = "Unlocked" + DanceScript.DanceToDanceNameAbbreviation(danceType);



		// The popup shows only when the stored value is exactly 0, and a missing key (-1) shows
		// nothing; writing 1 afterwards means it shows once.
		if(PlayerPrefs.GetInt(playerPrefKey, -1) == 0)

		{

			this.m_danceUnlockedPopup.Invoke();

			PlayerPrefs.SetInt(playerPrefKey, 1);

		}

	}

	

	void OnDestroy()

	{

		// Unsubscribes only if the singleton and its event manager both still exist.
		if (Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.m_eventManager != null)

		{

			Singleton<GameManager>.Instance.m_eventManager.Unsubscribe(this.HandleGameManagerEvent);

		}

	}

	

	void Update ()

	{

		this.UpdateState();

	}

	

	private void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)

	{

		EventManager.EventType eventType = eventArgs.Event;



		switch(eventType)

		{

			case EventManager.EventType.ResolutionChanged:

				// Reapplies the stored placement using the rect for the new layout.
				SetCameraPlacement(this.m_lerpValue);

				break;

			case EventManager.EventType.DanceShowToJudges:

				this.SetState(SceneState.Judges);

				break;

			case EventManager.EventType.Match3EndGame:

				SetState(SceneState.TrainingToEndGame);

				break;

			case EventManager.EventType.Match3PostGameEmote:

				// Goes to full screen without changing m_lerpValue or the camera depth, so a later
				// ResolutionChanged puts back the stored placement.
				this.SetCameraPlacement(1f);

				break;

		}

	}

	

	private void UpdateState()

	{

		// This uses Unity time, while the step timers below use the BRIBERO time service.
		this.m_timeInState += UnityEngine.Time.deltaTime;



		switch(this.m_sceneState)

		{

		case SceneState.Training:

			if (this.m_doSwap)

			{

				// The delay is tested before it is reduced, so the state changes on the first
				// frame that finds it at or below zero.
				if(this.m_swapDelay <= 0.0f)

				{

					this.m_swapDelay = 0.0f;

					SetState(SceneState.TrainingToFlash);

				}

				else

				{

					this.m_swapDelay -= Singleton<BRIBERO.Time>.Instance.DeltaTime;

				}

			}			

			break;

			

		case SceneState.TrainingToEndGame:

			{

				// Uses the time from before this frame's increment, so the first frame places the
				// camera at the curve's value for 0.
				float phase = Mathf.Min((this.m_stepTime / this.m_timeToEndGame), 1.0f);

				phase = m_cameraToFullScreenCurve.Evaluate(phase);

				this.SetCameraPlacement(phase);



				// The test uses the curved value, so the return to Training needs
				// m_cameraToFullScreenCurve to give exactly 1 at its end.
				if (phase == 1.0f)

				{

					this.SetState(SceneState.Training);

				}

				m_stepTime += Singleton<BRIBERO.Time>.Instance.DeltaTime;

				break;

			}

			

		case SceneState.TrainingToFlash:

			if (this.UpdateInterpolations(m_thresholdCurveToWhite, m_intensityCurveToWhite, m_timeToWhite))

			{

				this.SetState(SceneState.Flash);

			}

			break;

			

		case SceneState.Flash:

			// The white-end event is raised before FlashToShow's entry actions run.
			if (this.m_timeInState > this.m_timeInWhite)

			{

				Singleton<GameManager>.Instance.m_eventManager.RaiseEvent (this, EventManager.EventType.LiveShowWhiteEnd);

				this.SetState(SceneState.FlashToShow);

			}

			break;

			

		case SceneState.FlashToShow:

			if (this.UpdateInterpolations(m_thresholdCurveFromWhite, m_intensityCurveFromWhite, m_timeFromWhite))

			{

				this.SetState(SceneState.Show);

			}

			break;

			

		case SceneState.Show:

			//Animation does the rest..

			break;

			

		case SceneState.ShowToEnd:

			//Animation does the rest..

			break;

			

		case SceneState.End:

			break;

		}

	}



	private bool UpdateInterpolations(AnimationCurve thresholdCurve, AnimationCurve intensityCurve, float totalInterpTime)

	{

		// With totalInterpTime 1 and m_stepTime 0.5, phase is 0.5. Time is added only after
		// evaluating, so the method returns true on the first frame whose earlier elapsed time
		// reaches the total.
		float phase = Mathf.Min((this.m_stepTime / totalInterpTime), 1.0f);



		if (this.m_bSwapIncludesBloom)

		{

			this.m_bloomScript.threshold = Mathf.Lerp(this.m_startingThreshold, this.m_targetThreshold, thresholdCurve.Evaluate(phase));

			this.m_bloomScript.intensity = Mathf.Lerp(this.m_startingIntensity, this.m_targetIntensity, intensityCurve.Evaluate(phase));

		}



		// The ramp leaves m_lerpValue unchanged, so this reapplies the current placement every
		// frame of TrainingToFlash.
		if (this.m_sceneState == SceneState.TrainingToFlash && this.m_bSwapIncludesCameraLerp)

		{

			this.SetCameraPlacement(m_lerpValue);

		}

		

		this.m_stepTime += Singleton<BRIBERO.Time>.Instance.DeltaTime;

		if (phase == 1.0f)

		{

			return true;

		}

		return false;

	}



	public void SetCameraPlacement(float lerpValue)

	{

		Rect bloomCamRect = this.GetBloomRect();

		// The bloom camera always fills the screen; only the dancer camera's vanishing point
		// moves.
		this.m_cameraWithBloom.rect = new Rect(0f, 0f, 1f, 1f);



		// Mathf.Lerp clamps lerpValue to 0..1. This rect is used only to find the vanishing point;
		// the dancer camera's own rect is not set.
		Rect dancerCam = new Rect(Mathf.Lerp(bloomCamRect.x, 0f, lerpValue),

		                          Mathf.Lerp(bloomCamRect.y, 0f, lerpValue),

		                          Mathf.Lerp(bloomCamRect.width, 1f, lerpValue),

		                          Mathf.Lerp(bloomCamRect.height, 1f, lerpValue));

		// Offset of the rect's centre from the screen centre: rect (0, 0.5, 1, 0.5) at lerpValue 0
		// has centre (0.5, 0.75), which gives (0, 0.25); at lerpValue 1 it gives (0, 0).
		Vector2 vanishPoint = new Vector2(	dancerCam.x + (0.5f * dancerCam.width) - 0.5f,

		                                  	dancerCam.y + (0.5f * dancerCam.height) - 0.5f);

		OffsetVanishingPoint.SetVanishingPoint(this.m_cameraWithDancers, vanishPoint);

	}

		

	private void OnStateEnter(SceneState newSceneState)

	{

		switch(newSceneState)

		{

		case SceneState.Training:

			break;


		case SceneState.TrainingToEndGame:

			m_bSwapIncludesCameraLerp = true;

			m_bSwapIncludesBloom = false;

			m_stepTime = 0f;

			break;



		case SceneState.TrainingToFlash:

			// The lens flare shows only when the swap includes bloom; entering Flash hides it
			// again.
			if (this.m_bSwapIncludesBloom)

			{

				this.m_lensFlareObj.SetActive(true);

			}

			this.m_stepTime = 0.0f;

			break;

			

		case SceneState.Flash:

			// Flash entry does the swap while the screen is white: post-switch objects and the
			// training background are hidden, costumes change if configured, the view goes full
			// screen and the match-3 UI is hidden.
			Singleton<GameManager>.Instance.m_eventManager.RaiseEvent (this, EventManager.EventType.LiveShowWhiteStart);

			this.DisablePostSwitchObjects();



			this.m_lensFlareObj.SetActive(false);

			if (this.m_bSwapIncludesSceneChange)

			{

				if (this.m_trainingBackground)

				{

					this.m_trainingBackground.SetActive(false);

				}

			}

			if (this.m_bSwapIncludesCostumeChange)

			{

				SwitchToShowCostumeMeshes();

			}

			SetFullScreenCamera();

			m_topPanelScript.HideMatch3UI();

			break;

			

		case SceneState.FlashToShow:

			if (this.m_bSwapIncludesSceneChange)

			{

				if (this.m_showBackground)

				{

					this.m_showBackground.SetActive(true);

				}	

			}

			// Reset so the ramp back from white starts at phase 0.
			this.m_stepTime = 0.0f;

			break;

			

		case SceneState.Show:

			break;

			

		case SceneState.ShowToEnd:

			this.m_topPanelScript.ShowToEnd();

			this.m_stepTime = 0.0f;

			break;

			

		case SceneState.End:

			break;



		case SceneState.Judges:

			// The array may be null, but each of its entries must be set.
			if (this.m_disableObjectsAtJudges != null)

			{

				foreach(GameObject obj in this.m_disableObjectsAtJudges)

				{

					obj.SetActive(false);

				}

			}

			break;

		}



		if (SceneSwapScript.OnStateChangedEvent != null)

		{

			SceneSwapScript.OnStateChangedEvent(newSceneState);

		}

	}



	public void SwitchToShowTrainingMeshes()

	{

		if (this.m_trainingBackground) this.m_trainingBackground.SetActive(true);

		if (this.m_showBackground) this.m_showBackground.SetActive(false);

	}

	

	public void SwitchToShowSceneMeshes()

	{

		if (this.m_trainingBackground) this.m_trainingBackground.SetActive(false);

		if (this.m_showBackground) this.m_showBackground.SetActive(true);

	}

	public void SwitchToShowCostumeMeshes()

	{

		if (SceneSwapScript.OnSwitchToShowCostumes != null)

		{

			SceneSwapScript.OnSwitchToShowCostumes();

		}

	}

	

	public void SetFullScreenCamera()

	{

		// Storing 1 keeps the full-screen placement for later ResolutionChanged and
		// TrainingToFlash updates.
		this.m_lerpValue = 1.0f;

		this.m_cameraWithDancers.depth = m_endCameraDepth;

		this.SetCameraPlacement(this.m_lerpValue);

	}



	public void SetState(SceneState newSceneState)

	{

		// Entering the current state again still resets the timer and reruns its entry actions.
		this.m_sceneState = newSceneState;

		this.m_timeInState = 0f;

		this.OnStateEnter(newSceneState);

	}

	

	public SceneState GetState()

	{

		return this.m_sceneState;

	}



	public void StartSwap(float timeToMusicTransition)

	{

		// Starts early so the ramp ends close to the music transition: with 3.5 s to go and
		// m_timeToWhite 1, the delay is 2.5 s; with 0.4 s it clamps to 0.
		this.m_swapDelay = Mathf.Max(0.0f, timeToMusicTransition - m_timeToWhite);

		m_doSwap = true;

	}

	

	public Rect GetBloomRect()

	{

		switch(Singleton<GameManager>.Instance.ScreenLayout)

		{

			case GameManager.ScreenLayoutType.Portrait: 

				return this.m_bloomCamPortrait;

			

			case GameManager.ScreenLayoutType.LandscapeRightHanded:

				return this.m_bloomCamLandscapeRH;

			

			case GameManager.ScreenLayoutType.LandscapeLeftHanded:

				return this.m_bloomCamLandscapeLH;

		}



		// Any other layout uses the portrait rect.
		return this.m_bloomCamPortrait;

	}



	public void DisableObjects()

	{

		for (int i = 0; i < m_toggleObjectsOnWin.Length; i++) 

		{

			m_toggleObjectsOnWin [i].SetActive (false);

		}

	}

	

	public void EnableObjects()

	{

		for (int i = 0; i < m_toggleObjectsOnWin.Length; i++) 

		{

			m_toggleObjectsOnWin [i].SetActive (true);

		}

	}

	

	private void DisablePostSwitchObjects()

	{

		// Null entries are skipped, but the array itself must be set.
		for(int i = 0; i < m_disableObjectsAfterSwitch.Length; i++)

		{

			if (m_disableObjectsAfterSwitch[i] != null)

			{

				m_disableObjectsAfterSwitch[i].SetActive(false);

			}

		}

	}



	private DanceScript.DanceType GetDanceType()

	{

		GameManager.CoreLoopTypeEnum coreLoopType = Singleton<GameManager>.Instance.CoreLoopType;

		Match3Objectives.ObjectiveList objList = this.m_match3Objectives.m_objectiveLists[coreLoopType];

		DanceScript.DanceType danceType = objList.m_danceType;



		return danceType;

	}



	/// <summary>
	/// Appends the current dance's name to builder; variable is not read.
	/// </summary>
	public void I2DanceName(string variable, StringBuilder builder)

	{

		DanceScript.DanceType danceType = GetDanceType();

		string danceName = DanceScript.DanceToDanceName(danceType);

		builder.Append(danceName);

	}



	public void I2MoveName(string variable, StringBuilder builder)

	{

		DanceScript.DanceType danceType = GetDanceType();

		List<DanceScript.MoveType> moves = DanceScript.GetMovesPoolForDance(danceType);

		// Takes the first move in the dance's pool, so the pool must not be empty.
		string moveName = DanceScript.DanceMoveToDanceMoveName(moves[0]);

		builder.Append(moveName);

	}



}
