/*
 * Runs the match-3 top panel. It builds the tile and dance-step objective UI for the current core
 * loop type, animates the objective cards in when the swoosh signals, counts moves, and turns
 * step-tile activations into dance-step progress, fan score and stars. Handlers for the static
 * swoosh events and the dress-boost events are added in Start and removed in OnDestroy.
 * OnSceneTransitionIn resets the level and rebuilds objectives. DanceTileObjectiveActivated writes
 * to the shared GameManager score data, refreshes tile highlights and recalculates stars. On a
 * level with more than five moves, the first move starts TakeEnergy, which charges energy and
 * sends start analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FullInspector; 
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CoreTopPanelScript : BaseBehavior
{
	/// <summary>
	/// Injected by Zenject. The inventory is used to unlock one partner-dancer item when a level
	/// starts, and is passed on when the partner's abilities are updated.
	/// </summary>
	[Inject] private PlayerInventory m_playerInventory;
	/// <summary>
	/// Objective lists keyed by core loop type. The entry for GameManager.Instance.CoreLoopType
	/// drives objective creation, tile highlighting and analytics.
	/// </summary>
	[Inject] private Match3Objectives m_match3Objectives;

	[Inject] private DaysTrainedLog m_daysTrainedLog;

	[Inject] private AnalyticsManager m_analyticsManager;
	[Inject] private GalvodorApiGeneral m_galvodorApiGeneral;

    /// <summary>
    /// Passed through to the moves display by UpdateMovesText. Nothing here subtracts from it;
    /// SetMovesForLevel replaces it.
    /// </summary>
    public int m_extraMoves = 0;

	/// <summary>
	/// Full move count for the level. m_movesRemaining is reset to it, and DecreaseMovesRemaining
	/// treats remaining == this value as the level's first move.
	/// </summary>
	public int m_movesForLevel = 20;
	public Match3MovesScript m_movesScript;

	public GameObject m_objectiveUI;
	public GameObject m_danceStepUI;

	public GameObject m_rehearsalFansUI;
	public Text m_rehearsalFansText;

	public GameObject m_dressFansMultiplierUI;
	public Text m_dressFansMultiplierText;

	public StepTilesObjective m_referenceTilesObjective;

	public DanceObjective m_danceObjective;

	public ParticleEffectManager m_particleEffectManager;

	/// <summary>
	/// Counts down from m_movesForLevel. The parameterless DecreaseMovesRemaining only decrements
	/// while it is above zero, and the int overload clamps it to zero.
	/// </summary>
	public int m_movesRemaining = 0;
	
	bool m_playedStarSound = false;

	/// <summary>
	/// Makes sure the completion swoosh and CheckForEnd in CheckForStarObjectives run once per
	/// level. OnSceneTransitionIn clears it.
	/// </summary>
	bool m_popupShown = false;

    /// <summary>
    /// One clone of m_referenceTilesObjective per tile objective, in the same order as the
    /// objective list. FreeObjectives destroys them before each rebuild.
    /// </summary>
    public StepTilesObjective[] m_stepTileObjectives;
	[HideInInspector]
	public DanceStarObjective[] m_danceStarObjectives;

	/// <summary>
	/// Raised near the end of DanceTileObjectiveActivated, after highlights are refreshed and
	/// before stars are recalculated.
	/// </summary>
	public static event Action<StepTilesObjective> OnStepObjectiveActivated;

	public Match3Script m_match3;

    /// <summary>
    /// Booster table read by ActivateStepObjectiveBooster. It is indexed by move index and by the
    /// player's level in that move's dance.
    /// </summary>
    [SerializeField] private DanceStepBoosters m_defaultDanceStepBoosters;

	public SwooshScript m_swooshScript;

	/// <summary>
	/// Indexed by DanceScript.DanceMoveToDanceMoveIndex, so it needs an entry for every move index
	/// that an objective can use.
	/// </summary>
	[SerializeField] public List<Color> m_cardBackgroundColours;

	[SerializeField] private float m_objectiveMoveSpeed = 1.0f;

	/// <summary>
	/// DisplayObjectives waits this value minus one second before flying the cards to their slots.
	/// A value of one or less gives no timed pause.
	/// </summary>
	[SerializeField] private float m_swooshObjectivesDelay;
	// cards
	[SerializeField] private GameObject[] m_objectiveBucket;
	/// <summary>
	/// Upward offset that each card rises by in the second phase of DisplayObjectives. The rise
	/// runs at m_objectiveCardYSpeed.
	/// </summary>
	[SerializeField] private float m_objectiveCardYPosition;
	[SerializeField] private float m_objectiveCardYSpeed;
	/// <summary>
	/// The stagger between cards is this value minus one second. For example, 1.2 starts the next
	/// card 0.2 seconds later.
	/// </summary>
	[SerializeField] private float m_objectiveCardDelay;

	[SerializeField] private Camera m_uiCamera;
	[SerializeField] private Camera m_spinnyDressCamera;
	public Camera UICamera { get { return m_uiCamera; } }

	[SerializeField] private float m_danceStepCardDelay;
	[SerializeField] private float m_danceStepCardMoveSpeed;
	[SerializeField] private float m_danceStepCardScaleSpeed;

	[SerializeField] private GameObject m_danceLogoRoot;
	[SerializeField] private Image m_danceLogoImage;

    [SerializeField] private GameObject m_fansBucket;
    [SerializeField] private float m_fanParticlesDelay;
    [SerializeField] private float m_fanParticleTime;

	private ObjectiveImages m_gemImages;

	/// <summary>
	/// Found in the scene at Start if it was not assigned. Its moves-boost and fans-boost events
	/// update the moves display and the fans bucket.
	/// </summary>
	private Match3DressBoosts m_dressBoosts;

	/// <summary>
	/// Set once a moves boost arrives and never cleared here, so every later UpdateMovesText keeps
	/// the extra moves visible.
	/// </summary>
	bool m_showExtraMoves = false;
	[SerializeField] private GameObject m_showExtraMovesContainer;

	[Inject] private PlayerProfile m_playerProfile;
	[Inject] private GalvodorApiAdapter m_galvodorApiAdapter;
	[Inject] private GalvodorApiLeaderboard m_galvodorApiLeaderboard;

	/// <summary>
	/// One-shot flag. TakeEnergy clears it and skips the energy request for that single level
	/// start, but still runs the chemistry, training-log and analytics steps.
	/// </summary>
	private bool m_disableEnergyCheckAndUse = false;

	/// <summary>
	/// Plays the objectives swoosh at once, without waiting for a conversation the way
	/// OnSceneTransitionIn does.
	/// </summary>
	public void ShowSwooshLiveShow()
	{
		ShowSwoosh(TitleState.Objectives);
	}

	// Use this for initialization
	void Start () 
	{
		// These events are static, so they keep a reference to this component until OnDestroy
		// removes the handlers. Without that removal, a destroyed panel would still be called.
		SwooshScript.OnDisplayObjectives += OnDisplayObjectives;
		SwooshScript.OnDisplayDressBoosters += OnDisplayDressBoosters;
		SwooshScript.OnApplyDressBoosters += OnApplyDressBoosters;

		// Start needs a Match3DressBoosts in the scene at this point, because the event
		// subscriptions below dereference it.
		if( m_dressBoosts == null )
		{
			m_dressBoosts = FindObjectOfType<Match3DressBoosts>();
		}

		m_dressBoosts.OnMovesBoostArrives += MovesBoostArrives;
		m_dressBoosts.OnFansBoostArrives += FansBoostArrives;

		// Hides the swoosh straight away so nothing shows until ShowSwoosh or
		// BeginShowSwooshAfterConversation asks for it.
		m_swooshScript.InstantHideSwoosh();
	}

	void OnDestroy()
	{
		SwooshScript.OnDisplayObjectives -= OnDisplayObjectives;
		SwooshScript.OnDisplayDressBoosters -= OnDisplayDressBoosters;
		SwooshScript.OnApplyDressBoosters -= OnApplyDressBoosters;
		
		m_dressBoosts.OnMovesBoostArrives -= MovesBoostArrives;
		m_dressBoosts.OnFansBoostArrives -= FansBoostArrives;
	}

	public void ShowSwoosh(TitleState state)
	{
		m_swooshScript.ShowSwoosh(state);
	}

	void OnDisplayObjectives()
	{
		// The card sequence runs on this component, so Unity stops it if this object is disabled
		// or destroyed partway through.
		StartCoroutine(DisplayObjectives());
	}

	void OnDisplayDressBoosters()
	{
		m_dressBoosts.InitialiseDressBoosters(m_dressFansMultiplierUI, m_dressFansMultiplierText);
	}
	void OnApplyDressBoosters()
	{
		// The dress bonuses are applied to the match-3 game first. The boosters are then animated
		// toward the moves counter, the fans UI and the step tiles.
		m_match3.ApplyDressBonuses(true);
		m_dressBoosts.AnimateDressBoosters(m_movesScript, m_rehearsalFansUI, m_uiCamera, m_spinnyDressCamera, m_stepTileObjectives, m_match3.m_match3Camera);
	}

	/// <summary>
	/// Public so it can be called directly as well as through the dress-boost event. It turns on
	/// the extra-moves container and redraws the counter with the extra moves shown.
	/// </summary>
	public void MovesBoostArrives()
	{
		m_showExtraMoves = true;
		m_showExtraMovesContainer.SetActive(true);
		UpdateMovesText();
	}

	void FansBoostArrives()
	{
		// The animation trigger only fires if the fans bucket has an Animator; the fan score is
		// not changed here.
		Animator fansBucketAnimator = m_fansBucket.GetComponent<Animator>();
		if(fansBucketAnimator)
		{
			fansBucketAnimator.SetTrigger ("NewFans");
		}
	}

	/// <summary>
	/// Runs in four phases: fill each star's cards with sprite and colour, raise the cards one by
	/// one, fly and shrink every card onto its step objective, then reveal the step objectives with
	/// a hit effect. The first three phases index bucket children by step index, so each bucket
	/// needs at least as many children as its star has steps.
	/// </summary>
	IEnumerator DisplayObjectives()
	{
		for( int starIndex = 0; starIndex  <  m_danceStarObjectives.Length; starIndex++ )
		{
			m_objectiveBucket[starIndex].SetActive (true);

			for( int i = 0; i < m_danceStarObjectives[starIndex].m_stepObjectives.Length; ++i )
			{
				var card = m_objectiveBucket[starIndex].transform.GetChild(i);
				card.gameObject.SetActive (true);

				// set card image
				var cardImage = card.Find ("DanceMoveImage").GetComponent<Image> ();
				cardImage.sprite = m_danceStarObjectives[starIndex].m_stepObjectives[i].m_objectiveSprite;

				// set card background colour
				var moveType = m_danceStarObjectives[starIndex].m_stepObjectives [i].Objective.m_moveType;
				// The background colour comes from the move's index. This is also how the tile and
				// particle code pick colours per move.
				var danceIndex = DanceScript.DanceMoveToDanceMoveIndex (moveType);
				var colour = m_cardBackgroundColours [danceIndex];
				card.GetComponent<Image> ().color = colour;
			}
		}
			
		for( int starIndex = 0; starIndex  <  m_danceStarObjectives.Length; starIndex++ )
		{
			for( int i = 0; i < m_danceStarObjectives[starIndex].m_stepObjectives.Length; ++i )
			{
				// move each card to card spot
				
				var card = m_objectiveBucket[starIndex].transform.GetChild (i);
				var rect = card.GetComponent<RectTransform> ();

				// Each card moves up from its anchored position by m_objectiveCardYPosition at
				// m_objectiveCardYSpeed.
				UIAnimation.LinearInterpolation (UIAnimation.AnimationType.Translate, card.gameObject, rect.anchoredPosition, new Vector3 (rect.anchoredPosition.x, rect.anchoredPosition.y + m_objectiveCardYPosition, 0.0f), m_objectiveCardYSpeed);
				yield return new WaitForSeconds (m_objectiveCardDelay - 1.0f);

			}
		}

		yield return new WaitForSeconds(m_swooshObjectivesDelay - 1.0f);

		for( int starIndex = 0; starIndex < m_danceStarObjectives.Length; starIndex++ )
		{
			for( int i = 0; i < m_danceStarObjectives[starIndex].m_stepObjectives.Length; ++i )
			{
				Transform card = m_objectiveBucket[starIndex].transform.GetChild (i);
				RectTransform cardRect  = card.GetComponent<RectTransform> ();
				RectTransform finalCardRect  = m_danceStarObjectives[starIndex].m_stepObjectives[i].GetComponent<RectTransform> ();
				// The move uses world positions, from the card to the step objective's image. The
				// same speed shrinks the card to 0.2 scale, so both animations finish together.
				UIAnimation.LinearInterpolation (UIAnimation.AnimationType.Translate, card.gameObject, card.transform.position, m_danceStarObjectives[starIndex].m_stepObjectives[i].m_objectiveImage.gameObject.transform.position, m_objectiveMoveSpeed, true, true);
				UIAnimation.LinearInterpolation (UIAnimation.AnimationType.Scale, card.gameObject, card.localScale, new Vector3(0.2f,0.2f,0.2f), m_objectiveMoveSpeed);
			}
		}

		AkSoundEngine.PostEvent("ui_ECL_match3_objectives", WwiseAudioEvent.DefaultSoundObject);

		// wait until moved to destination
		yield return new WaitForSeconds(0.5f);


		// change card into outlined icons
		for( int starIndex = 0; starIndex  <  m_danceStarObjectives.Length; starIndex++ )
		{
			for( int i = 0; i < m_danceStarObjectives[starIndex].m_stepObjectives.Length; ++i )
			{

				// The real step objective only becomes visible after the cards have flown onto it.
				m_danceStarObjectives[starIndex].m_stepObjectives[i].m_visibleObject.SetActive(true);


				// Only this phase checks childCount, so a step without a matching card is still
				// revealed but gets no effect. Every effect uses the Lift move's background
				// colour.
				if (i < m_objectiveBucket[starIndex].transform.childCount)
				{
					var card = m_objectiveBucket[starIndex].transform.GetChild(i);

					m_particleEffectManager.TileEffect( ParticleEffectManager.EffectType.ScoreHitsObject, m_danceStarObjectives[starIndex].m_stepObjectives[i].m_objectiveImage.transform.position,
														m_cardBackgroundColours[DanceScript.DanceMoveToDanceMoveIndex(DanceScript.MoveType.Lift)], card.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Does nothing unless the fans bucket exists and is active. The coroutine runs on
	/// OffNodeCoroutine.Instance, so it belongs to that object and not to this component.
	/// </summary>
	public void BeginTriggerFanParticles(Vector3 screenPos, int fansToAdd, int tileIndex)
	{
		if(m_fansBucket && m_fansBucket.activeInHierarchy)
		{
			OffNodeCoroutine.Instance.StartCoroutine(TriggerFanParticles(screenPos, fansToAdd, tileIndex));
		}
	}

	/// <summary>
	/// The fans are added to the shared score only when the particle's travel time has passed, so
	/// the counter changes as the particle lands. For example, a 1-second particle at 60 fps waits
	/// about 60 frames.
	/// </summary>
	IEnumerator TriggerFanParticles(Vector3 screenPos, int fansToAdd, int tileIndex)
	{
		ParticleEffectManager.MovingParticle particle = m_particleEffectManager.FansParticle(screenPos, m_fansBucket, m_fanParticleTime, tileIndex);

		// Both timing values are declared in the for header. timePassed starts at one frame's
		// deltaTime and grows by each frame's deltaTime until it reaches the particle's
		// m_totalTime.
		for(float fanParticleTime = particle.m_totalTime, timePassed = Time.deltaTime; timePassed < fanParticleTime; timePassed += Time.deltaTime)
		{
			yield return null;
		}

		CoreLoopScoreData scoreData = GameManager.Instance.m_coreLoopScoreData;
		scoreData.m_rehearsalFanScore += fansToAdd;
		m_rehearsalFansText.text = scoreData.m_rehearsalFanScore.ToString();

		Animator fansBucketAnimator = m_fansBucket.GetComponent<Animator>();
		if(fansBucketAnimator)
		{
			fansBucketAnimator.SetTrigger ("NewFans");
		}
	}

	/// <summary>
	/// Same as the screen-position overload, but the particle starts from a tile object after an
	/// extra m_fanParticlesDelay. DanceTileObjectiveActivated starts it on this component.
	/// </summary>
	IEnumerator TriggerFanParticles(GameObject fromObject, int fansToAdd, int tileIndex)
	{
		yield return new WaitForSeconds(m_fanParticlesDelay);	

		ParticleEffectManager.MovingParticle particle = m_particleEffectManager.FansParticle(fromObject, m_fansBucket, m_fanParticleTime, tileIndex);

		for(float fanParticleTime = particle.m_totalTime, timePassed = Time.deltaTime; timePassed < fanParticleTime; timePassed += Time.deltaTime)
		{
			yield return null;
		}
		
		CoreLoopScoreData scoreData = GameManager.Instance.m_coreLoopScoreData;
		scoreData.m_rehearsalFanScore += fansToAdd;
		m_rehearsalFansText.text = scoreData.m_rehearsalFanScore.ToString();
		
		Animator fansBucketAnimator = m_fansBucket.GetComponent<Animator>();
		if(fansBucketAnimator)
		{
			fansBucketAnimator.SetTrigger ("NewFans");
		}
	}

	/// <summary>
	/// Resets the panel for a new level: it resizes the camera viewports, restores the full move
	/// count, rebuilds objectives, picks the swoosh path, and sets the visibility of the objective,
	/// step and fans UI.
	/// </summary>
	void OnSceneTransitionIn()
	{
		if (m_particleEffectManager == null)
		{
			m_particleEffectManager = FindObjectOfType<ParticleEffectManager>();
		}

		// The cameras that render the UI are expanded upwards a little bit to account for the
		// difference in aspect ratio from the development viewport.
		Rect adjustedUIRect = m_uiCamera.rect;
		// Rect height is a fraction of the screen, so 0.999 keeps each camera at almost full
		// height above its y origin.
		adjustedUIRect.height = 0.999f;
		m_uiCamera.rect = adjustedUIRect;
		
		Rect adjustedScreenSpaceRect = m_particleEffectManager.m_particleCamera.rect;
		adjustedScreenSpaceRect.height = 0.999f;
		m_particleEffectManager.m_particleCamera.rect = adjustedScreenSpaceRect;
		
		Rect adjustedDressCameraRect = m_spinnyDressCamera.rect;
		adjustedDressCameraRect.height = 0.999f;
		m_spinnyDressCamera.rect = adjustedDressCameraRect;

		// Moves are restored before UpdateMovesText so the counter shows the full count. This also
		// makes the next DecreaseMovesRemaining count as the first move.
		m_movesRemaining = m_movesForLevel;

		m_popupShown = false;

		UpdateMovesText();

		// Objectives must exist before any swoosh starts, because DisplayObjectives reads
		// m_danceStarObjectives.
		CreateObjectives();

		m_gemImages = FindObjectOfType<ObjectiveImages>();

		// Single-move training always queues the objectives swoosh. Other non-show loops queue it
		// inside FTUE, or when RehearsalFTUE already holds today's day of year. Otherwise today is
		// stored. For example, with the pref at 120 on day 121 outside FTUE, a rehearsal stores
		// 121 and queues no swoosh; a second rehearsal on day 121 takes the swoosh branch.
		if (GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
		{
			m_swooshScript.BeginShowSwooshAfterConversation(TitleState.Objectives);
		}
		else if (GameManager.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.FullDanceShow && (PlayerPrefs.GetInt("RehearsalFTUE", -1) == GameManager.GetCurrentTime().DayOfYear || FtueStoreState.IsInFTUE()))
		{
			m_swooshScript.BeginShowSwooshAfterConversation(TitleState.Objectives);
		}
		else if(PlayerPrefs.GetInt("RehearsalFTUE", -1) != GameManager.GetCurrentTime().DayOfYear && !FtueStoreState.IsInFTUE())
		{
			PlayerPrefs.SetInt("RehearsalFTUE", GameManager.GetCurrentTime().DayOfYear);
		}

		m_objectiveUI.SetActive(true);
		m_danceStepUI.SetActive(true);


		// The fan counter is shown only in full-dance training. In the other loops
		// DanceTileObjectiveActivated still adds to the fan score.
		m_rehearsalFansUI.SetActive (GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining);
		m_playedStarSound = false;

		m_rehearsalFansText.text = "0";

		m_danceObjective.m_populateOnEnable = false;

		if (m_dressFansMultiplierUI != null)
		{
			m_dressFansMultiplierUI.SetActive(false);
		}

	}

	/// <summary>
	/// Moves the fans UI up to its fifth ancestor and keeps its world position, since the second
	/// argument is true. The object must have at least five parents.
	/// </summary>
	public void ReparentFansUI()
	{
		GameObject go = m_rehearsalFansUI;
		Transform transform = go.transform.parent.parent.parent.parent.parent;
		go.transform.SetParent(transform, true);
	}

    /// <summary>
    /// Chooses a booster set from the move's index and the player's level in that move's dance
    /// type, then hands its boosters to the match-3 game.
    /// </summary>
    public void ActivateStepObjectiveBooster(DanceScript.MoveType moveType)
    {
		DanceStepBoosters defaultBoosters = m_defaultDanceStepBoosters;
		int danceMoveIndex = DanceScript.DanceMoveToDanceMoveIndex(moveType);
		DanceScript.DanceType danceType = DanceScript.DanceMoveToDanceType(moveType);
		int danceLevel = FanLevelManager.Instance.GetDanceLevel(danceType);


		var boosterLevels = defaultBoosters.GetBoosters(danceMoveIndex, danceLevel);

		m_match3.UseDanceStepBoosters(boosterLevels.m_boosters, true, false);
	}

	/// <summary>
	/// With immediately true it checks each star's ImmediateComplete; otherwise it checks Complete.
	/// It stops at the first unfinished star and returns true when there are no stars.
	/// </summary>
	public bool AllObjectivesComplete(bool immediately = false)
	{
		bool allComplete = true;
		
		if(immediately)
		{
			for(int i = 0; i < m_danceStarObjectives.Length; i++)
			{
				if(!m_danceStarObjectives[i].ImmediateComplete)
				{
					allComplete = false;
					break;
				}
			}
		}
		else
		{
			for(int i = 0; i < m_danceStarObjectives.Length; i++)
			{
				if(!m_danceStarObjectives[i].Complete)
				{
					allComplete = false;
					break;
				}
			}
		}
		
		return allComplete;
	}

	/// <summary>
	/// Rebuilds all objective UI for the current loop type. Old tiles are freed first, one tile
	/// clone is made per tile objective, the dance objective is repopulated, and tiles are
	/// highlighted. It needs at least one star with one step, because it reads index 0 of both.
	/// </summary>
	public void CreateObjectives()
	{
		FreeObjectives();

		var currentLoopType = GameManager.Instance.CoreLoopType;
		var objectiveList = m_match3Objectives.m_objectiveLists[currentLoopType];

        m_stepTileObjectives = new StepTilesObjective[objectiveList.m_tileObjectives.Count];
		m_danceStarObjectives = new DanceStarObjective[objectiveList.m_starObjectives.Count];

		bool is3Columns = true;

		var particleEffectManager = FindObjectOfType<ParticleEffectManager>();

		// The template stays hidden so only the clones show. The clones are parented under the
		// same object with local coordinates, so they follow its layout.
		m_referenceTilesObjective.gameObject.SetActive(false);
		for (int i = 0; i < objectiveList.m_tileObjectives.Count; ++i)
        {
			var tileObjective = objectiveList.m_tileObjectives[i];
			bool match3GameObjective = false;

			// Sets whether a tile takes part in the match-3 objectives. Training and live show
			// accept any move in the dance list; other loops accept only the first move. For
			// example, with the dance [A, B, C] in rehearsal, only A's tile gets true.
			switch (currentLoopType)
			{
				case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
					match3GameObjective = objectiveList.m_dance.Contains(tileObjective.m_moveType);
					break;
				case GameManager.CoreLoopTypeEnum.FullDanceShow:
					match3GameObjective = objectiveList.m_dance.Contains(tileObjective.m_moveType);
					break;
				default:
					match3GameObjective = (tileObjective.m_moveType == objectiveList.m_dance[0]);
					break;
			}

			var object1 = GameObject.Instantiate(m_referenceTilesObjective);
			object1.transform.SetParent(m_referenceTilesObjective.transform.parent, false);
			object1.gameObject.SetActive(true);

			m_stepTileObjectives[i] = object1;

			object1.InitialPopulate(tileObjective, match3GameObjective);

			// Only tiles that are not greyed out are registered as particle targets, under the
			// tile's index i.
			if (!object1.IsGreyedOut())
			{
				particleEffectManager.SetObjectiveBucket(i, object1.gameObject);
			}
		}

		m_danceObjective.InitialPopulation();
		m_danceStarObjectives = m_danceObjective.m_danceStarObjectives;

		// Unlocks only the first step of the first star, so play starts from there.
		if(m_danceStarObjectives != null && m_danceStarObjectives[0].m_stepObjectives[0] != null)
		{
			m_danceStarObjectives[0].m_stepObjectives[0].DisableLock(false);
		}

		HighlightStepTiles(objectiveList);
	}

	/// <summary>
	/// Clears the dance population and destroys every tile clone. A null tile array, as on the
	/// first call, is skipped.
	/// </summary>
	public void FreeObjectives()
	{
		m_danceObjective.FreePopulation();
		m_danceStarObjectives = null;

		if (m_stepTileObjectives != null)
		{
			foreach (var tile in m_stepTileObjectives)
			{
				Destroy(tile.gameObject);
			}

			m_stepTileObjectives = null;
		}
	}
	
	void Update ()
	{
	}
	
	public int GetMovesRemaining()
	{
		return m_movesRemaining;
	}
	
	/// <summary>
	/// Resetting remaining moves to the full count makes the next DecreaseMovesRemaining call count
	/// as the first move again.
	/// </summary>
	public void SetMovesForLevel(int movesForLevel, int extraMoves)
	{
		m_movesForLevel = movesForLevel;
		
		m_movesRemaining = movesForLevel;

		m_extraMoves = extraMoves;
		
		UpdateMovesText();
	}

	public void DisableEnergyCheckAndUse()
	{
		m_disableEnergyCheckAndUse = true;
	}

	/// <summary>
	/// The first-move check runs before the decrement. For example, on a 20-move level the first
	/// call sees 20 == 20, starts TakeEnergy, and then drops to 19. A level of five or fewer moves
	/// never starts it from here.
	/// </summary>
	public void DecreaseMovesRemaining()
	{
		if (m_movesRemaining == m_movesForLevel && m_movesForLevel > 5)
		{
			StartCoroutine(TakeEnergy ());
			// update training respin playerpref for use in endgame prompts.
			if(GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
			{
				// The respin pref for the current loop is reset to 0 when a new level is charged.
				PlayerPrefs.SetInt ("TrainingRespin", 0);
			} else if(GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining) {
				PlayerPrefs.SetInt ("RehearsalRespin", 0);
			}
		}
		
		if (m_movesRemaining > 0)
		{
			--m_movesRemaining;
			UpdateMovesText();

			var scoreData = GameManager.Instance.m_coreLoopScoreData;
			// The moves-used count only rises when a move was actually available, so it stops at
			// the level total.
			scoreData.m_movesUsed++;
		}
	}

	/// <summary>
	/// Starts a level: it raises partner chemistry, charges energy through the server unless the
	/// one-shot skip flag or FTUE applies, and then logs training and sends start analytics. An
	/// invalid or unsuccessful energy response, or a failed star charge in rehearsal, ends the
	/// coroutine before the log and analytics steps.
	/// </summary>
	private IEnumerator TakeEnergy()
	{
		IncreaseProChemistry();

		if (m_disableEnergyCheckAndUse)
		{
			m_disableEnergyCheckAndUse = false;
		}
		else
		{
			if (!FtueStoreState.IsInFTUE()) {
				// Stays "training" if the loop type matches none of the cases below.
				string danceTypeStr = "training";
				var coreLoopType = GameManager.Instance.CoreLoopType;
				switch (coreLoopType)
				{
					case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
						danceTypeStr = "training";
						break;
					case GameManager.CoreLoopTypeEnum.FullDanceTraining:
						danceTypeStr = "rehearsal";
						break;
					case GameManager.CoreLoopTypeEnum.FullDanceShow:
						danceTypeStr = "show";
						break;
				}
					
				string energyDataJson = JsonUtility.ToJson(new EnergyPostData(danceTypeStr));

				// JsonUtility writes the public field as the key, so a rehearsal sends
				// {"coreLoopType":"rehearsal"} to the profile's energy path.
				GalvodorApiOperation operation = m_galvodorApiAdapter.Upload("POST", "/profiles/" + m_playerProfile.Profile + "/energy", energyDataJson, m_playerProfile.Id, m_playerProfile.Secret, m_playerProfile.Profile);

				// Waits for the upload operation before anything reads its response.
				yield return StartCoroutine(m_galvodorApiAdapter.WaitOnOperationRepeat(operation));

				bool consumeSuccess = true;
				// The same response is read twice, first as a profile blob to update the profile
				// and then as a subtraction blob for its valid flag.
				var data = operation.DeserializeResponse<PlayerProfile.ProfileBlob>();
				if (data != null && data.success)
				{
					m_playerProfile.UpdateProfile(data);
					var subtractionData = operation.DeserializeResponse<EnergySubtractionBlob>();
					if (!subtractionData.valid)
					{
						// An invalid subtraction refreshes the profile and stops here, so neither
						// the star charge nor the analytics run.
						m_playerProfile.RefreshProfileBegin();
						yield break;
					}


					if (GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
					{
						// The second callback clears consumeSuccess. Because the lambda captures
						// the local variable, the check below sees that change once the coroutine
						// returns.
						yield return StartCoroutine(m_playerProfile.ConsumeStars(null, () =>
						{
							consumeSuccess = false;
						}));

						if(!consumeSuccess)
						{
							yield break;
						}
					}
				}
				else
				{
					yield break;
				}
			}
		}

		// Only single-move training adds a day to the trained log.
		if(GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
			m_daysTrainedLog.TrainedToday();

		// Analytics
		Match3Objectives.ObjectiveList objectiveList = m_match3Objectives.m_objectiveLists [GameManager.Instance.CoreLoopType];
		switch (GameManager.Instance.CoreLoopType) {
		case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
				// FTUE milestone events depend on the NumOfTrainingPlayed pref being 0 or 1.
				// Nothing here increments that pref.
				if (!FtueStoreState.IsInFTUE()) {
					if (PlayerPrefs.GetInt ("NumOfTrainingPlayed", 0) == 0) {
						FtueStoreState.BeginPostFtueAnalyticEvent ("6500_IndepTrain1Start");
					} else if (PlayerPrefs.GetInt ("NumOfTrainingPlayed", 0) == 1) {
						FtueStoreState.BeginPostFtueAnalyticEvent ("6700_IndepTrain2Start");
					}
				}
			// energy_balance takes the configured training cost away from the profile's Energy as
			// it stands now, after any UpdateProfile above.
			var dataSb = new Dictionary<string, object > 
				{
					{ "dance_type", m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType.ToString()},
					{ "steps_unlk", m_analyticsManager.MovesUnlocked()},
					{ "obj_one", m_analyticsManager.StarMoves(0)},
					{ "obj_two", m_analyticsManager.StarMoves(1)},
					{ "obj_three", m_analyticsManager.StarMoves(2)},
					{ "max_moves", objectiveList.m_movesToComplete},
					{ "energy_out", m_galvodorApiGeneral.ServerInfo.energyData.trainingEnergyCost},
					{ "energy_balance", m_playerProfile.Energy - m_galvodorApiGeneral.ServerInfo.energyData.trainingEnergyCost }
				};

				Dictionary<string, object> dataDict = dataSb;
				// ProInfo returns a dictionary that replaces the local one before it is sent.
				dataDict = AnalyticsManager.Instance.ProInfo (dataDict);
				AnalyticsManager.Instance.SendAnalytics ("startBasicTraining", dataDict);
				break;
		case GameManager.CoreLoopTypeEnum.FullDanceTraining:
				if (PlayerPrefs.GetInt ("NumOfRehearsalPlayed", 0) == 0) {
					FtueStoreState.BeginPostFtueAnalyticEvent ("6900_IndepDRStart");
				}
			var dataRd = new Dictionary<string, object > 
				{
					{ "dance_type", m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType.ToString()},
					{ "steps_unlk", m_analyticsManager.MovesUnlocked()},
					{ "obj_one", m_analyticsManager.StarMoves(0)},
					{ "obj_two", m_analyticsManager.StarMoves(1)},
					{ "obj_three", m_analyticsManager.StarMoves(2)},
					{ "max_moves", objectiveList.m_movesToComplete},
					{ "energy_out", m_galvodorApiGeneral.ServerInfo.energyData.rehearsalEnergyCost},
					{ "energy_balance", m_playerProfile.Energy - m_galvodorApiGeneral.ServerInfo.energyData.rehearsalEnergyCost }
				};

				Dictionary<string, object> dataDictRd = dataRd;
				dataDictRd = AnalyticsManager.Instance.ProInfo (dataDictRd);
			AnalyticsManager.Instance.SendAnalytics ("startDressRehearsal", dataDictRd);
			   break;
		// The live-show payload has only the dance type, unlocked steps and move limit; it has no
		// objective or energy fields.
		case GameManager.CoreLoopTypeEnum.FullDanceShow:
			var dataLs = new Dictionary<string, object > 
				{
					{ "dance_type", m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType].m_danceType.ToString()},
					{ "steps_unlk", m_analyticsManager.MovesUnlocked()},		
					{ "max_moves", objectiveList.m_movesToComplete}
				};

				Dictionary<string, object> dataDictLs = dataLs;
				dataDictLs = AnalyticsManager.Instance.ProInfo (dataDictLs);
			AnalyticsManager.Instance.SendAnalytics ("startLiveShow", dataDictLs);
			break;
		default:
			break;
		}

	}

	/// <summary>
	/// Runs on OffNodeCoroutine.Instance, so the chemistry update is not owned by this component.
	/// </summary>
	private void IncreaseProChemistry()
	{
		OffNodeCoroutine.Instance.StartCoroutine(IncreaseProChemistryCoroutine());
	}

	/// <summary>
	/// Reads the upgrade amount before the partner's item is unlocked, then adds one to the cached
	/// chemistry. Abilities are recomputed only when that earlier amount was 1.
	/// </summary>
	private IEnumerator IncreaseProChemistryCoroutine()
	{
		var upgradeAmount = ProDancers.Instance.ChemistryUpgradeAmount();
		var currentDancer = m_playerProfile.PartnerProDancer;
		var itemsToUnlock = new List<PlayerInventory.InventoryItemData>();
		var inventoryItem =  new PlayerInventory.InventoryItemData(currentDancer.m_inventoryId, 1);
		itemsToUnlock.Add(inventoryItem);

		// This StartCoroutine belongs to this component, so the nested unlock runs here even
		// though the outer coroutine runs on OffNodeCoroutine.
		yield return StartCoroutine(m_playerInventory.UnlockItems(itemsToUnlock, null, null));

		ProDancers.Instance.IncreaseCachedChemistry(1);
		if (upgradeAmount == 1)
		{
			ProDancers.Instance.UpdateCurrentProDancerAbilities(m_playerProfile, m_galvodorApiGeneral, m_playerInventory, currentDancer, false);
		}
	}

	/// <summary>
	/// Unlike the parameterless overload, this one does not charge energy or count moves used. It
	/// clamps at zero, so 3 remaining minus 5 gives 0.
	/// </summary>
	public void DecreaseMovesRemaining(int amount)
	{
		m_movesRemaining-= amount;
		
		if (m_movesRemaining <= 0)
		{
			m_movesRemaining = 0;
		}
		
		UpdateMovesText();
	}

	public void HideMatch3UI()
	{
		m_objectiveUI.gameObject.SetActive(false);
		m_danceStepUI.SetActive(false);
		m_movesScript.ShowUI(false);

		m_danceLogoRoot.SetActive(false);

	}

	/// <summary>
	/// Gets every step objective ready for the replay, then shows the step UI that the replay
	/// sliders draw on.
	/// </summary>
	public void ShowReplayJudges()
	{
		for(int i = 0; i < m_danceStarObjectives.Length; i++)
		{
			var starObjective = m_danceStarObjectives[i];
			
			for(int j = 0; j < starObjective.m_stepObjectives.Length; j++)
			{
				var stepObjective = starObjective.m_stepObjectives[j];
				stepObjective.PrepareForShowReplay();
			}
		}

		m_danceStepUI.SetActive(true);
	}

	/// <summary>
	/// Every step in star i shows judge happiness i, so m_judgeHappiness needs at least one entry
	/// per star.
	/// </summary>
	public void SetReplayJudgeSliders(float fraction)
	{
		var scoreData = GameManager.Instance.m_coreLoopScoreData;

		for (int i = 0; i < m_danceStarObjectives.Length; i++)
		{
			var starObjective = m_danceStarObjectives[i];

			for (int j = 0; j < starObjective.m_stepObjectives.Length; j++)
			{
				var stepObjective = starObjective.m_stepObjectives[j];

				var happiness = scoreData.m_judgeHappiness[i];

				stepObjective.SetReplaySlider( fraction, happiness );
			}
		}
	}

	public void DanceReplayComplete()
	{
		m_danceStepUI.SetActive(false);
	}

	public void ShowToEnd()
	{
	}


	/// <summary>
	/// Every change to the move count goes through here, so the counter text and the low-moves
	/// warning stay in step.
	/// </summary>
	private void UpdateMovesText()
	{
		m_movesScript.UpdateText(m_movesForLevel, m_movesRemaining, m_extraMoves, m_showExtraMoves);
		m_movesScript.UpdateWarning(m_movesRemaining);
	}
	
	public void UnfreezeTime()
	{
		Time.timeScale = 1.0f;
	}
	
	public void PauseButtonPressed()
	{
		GameManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.PauseGame);
	}

	/// <summary>
	/// Uses the first step's move index as an index into m_stepTileObjectives. This relies on the
	/// tiles being ordered by move index. It then activates that tile immediately, with no particle
	/// travel.
	/// </summary>
	public void CompleteFirstStepObjective()
	{
		var stepObjective = m_danceStarObjectives[0].m_stepObjectives[0];
		var moveIndex = DanceScript.DanceMoveToDanceMoveIndex(stepObjective.Objective.m_moveType);
		var tileObjective = m_stepTileObjectives[moveIndex];

		DanceTileObjectiveActivated(tileObjective, true);
	}

	/// <summary>
	/// Applies one tile activation. It adds fans, adds experience to the player and total counters,
	/// then marks matching step objectives. Each (star, step) pair is turned into one running
	/// index, so with stars of 3 and 2 steps, star 1 step 0 is index 3. Training stops after its
	/// first match. Live show marks every pending step with that move. Other loops stop at the
	/// first pending step, matched or not, so a tile counts only if it is the next step.
	/// </summary>
	public void DanceTileObjectiveActivated(StepTilesObjective tileObjective, bool immediate = false)
	{
		var objective = tileObjective.GetObjective();
		var scoreData = GameManager.Instance.m_coreLoopScoreData;

		var objectiveType = (int)objective.m_objectiveType;
		// With the bucket visible, the fans arrive later through the particle coroutine. Otherwise
		// they are added to the score at once.
		if(m_fansBucket && m_fansBucket.activeInHierarchy)
		{
			StartCoroutine(TriggerFanParticles(tileObjective.gameObject, tileObjective.GetRehearsalFansPerActivation(), objectiveType));
		}
		else
		{
			scoreData.m_rehearsalFanScore += tileObjective.GetRehearsalFansPerActivation();
		}

		// End-game-controlled activations still count toward the totals, but not toward the
		// player's own completions.
		if(!StepTilesObjective.EndGameControlled)
		{
			scoreData.m_stepObjectivesCompletedByPlayer[objectiveType] += tileObjective.GetTrainingExperiencePerActivation();
		}
		scoreData.m_stepObjectivesCompleted[objectiveType] += tileObjective.GetTrainingExperiencePerActivation();

		int danceMoveIndex = 0;

		bool immediateActed = false;

		bool foundOutOfOrderDanceObjective = false;
		int tileObjectiveIndex = DanceScript.DanceMoveToDanceMoveIndex(objective.m_moveType);

		for(int i = 0; i < m_danceStarObjectives.Length && !foundOutOfOrderDanceObjective; i++)
		{
			var starObjective = m_danceStarObjectives[i];
			
			for(int j = 0; j < starObjective.m_stepObjectives.Length && !foundOutOfOrderDanceObjective; danceMoveIndex++, j++)
			{
				var stepObjective = starObjective.m_stepObjectives[j];

				var danceObjectiveIndex = DanceScript.DanceMoveToDanceMoveIndex(stepObjective.Objective.m_moveType);
				if(danceObjectiveIndex == tileObjectiveIndex)
				{
					if(!stepObjective.ImmediateCompleted)
					{
						// m_danceMovesDone is indexed by the running step index, not by move
						// index.
						scoreData.m_danceMovesDone[danceMoveIndex] = true;

						if (immediate)
						{
							// Immediate activations report zero delay. Otherwise a step particle
							// is launched and its travel time is passed to Matched.
							stepObjective.Matched( 0.0f );
						}
						else
						{
							var objectiveImage = tileObjective.m_objectiveImage.overrideSprite;
							var colour = m_particleEffectManager.GetTileColour(objectiveType);
							var movement = m_particleEffectManager.StepParticle(objective.m_index, danceMoveIndex, colour, objectiveImage, objectiveType);
							stepObjective.Matched( movement.m_totalTime );
						}
						
						// In full-dance training, each matched step points to the next step in its
						// star, or to the first step of the next star. The last step of the last
						// star gets no link.
						if (GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
						{
							if (j + 1 < starObjective.m_stepObjectives.Length)
							{
								stepObjective.NextDanceStepObjective = starObjective.m_stepObjectives[j + 1];
							}
							else if (i + 1 < m_danceStarObjectives.Length)
							{
								stepObjective.NextDanceStepObjective = m_danceStarObjectives[i + 1].m_stepObjectives[0];
							}
						}
						
						immediateActed = stepObjective.ImmediateCompleted;
						foundOutOfOrderDanceObjective = (GameManager.Instance.CoreLoopType != GameManager.CoreLoopTypeEnum.FullDanceShow);
					}
				}
				else
				{
					if(!stepObjective.ImmediateCompleted)
					{
						switch (GameManager.Instance.CoreLoopType)
						{
							case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
								// This continue applies to the for loop, so the running index
								// still advances and the scan moves to the next step.
								continue;
							case GameManager.CoreLoopTypeEnum.FullDanceShow:
								continue;
						}
						foundOutOfOrderDanceObjective = true;
					}
				}
			}

			// Star completion is rechecked once a matched step reports ImmediateCompleted. The fan
			// text is then refreshed for each star scanned.
			if (immediateActed)
			{
				CheckForStarObjectives();
			}
			
			m_rehearsalFansText.text = GameManager.Instance.m_coreLoopScoreData.m_rehearsalFanScore.ToString();
		}

		var match3Objectives = m_match3Objectives.m_objectiveLists[GameManager.Instance.CoreLoopType];
		HighlightStepTiles(match3Objectives);
		if (OnStepObjectiveActivated != null)
		{
			OnStepObjectiveActivated(tileObjective);
		}

		CalculateStars();
	}

	/// <summary>
	/// Sets each star's Complete flag from its steps' Completed flags, and its ImmediateComplete
	/// flag from their ImmediateCompleted flags. When all stars are immediately complete, the
	/// remaining moves go into the level data. When all are complete, the completion swoosh and end
	/// check run once, unless an FTUE other than the second rehearsal FTUE is running.
	/// </summary>
	public void CheckForStarObjectives()
	{
		for (int i = 0; i < m_danceStarObjectives.Length; ++i)
		{
			var stepObjectives = m_danceStarObjectives[i];
			
			if (!stepObjectives.Complete)
			{
				bool allMatched = true;
				
				for (int j = 0; j < stepObjectives.m_stepObjectives.Length; ++j)
				{
					var objective = stepObjectives.m_stepObjectives[j];
					
					if (!objective.Completed)
					{
						allMatched = false;
						break;
					}
				}
				
				if (allMatched)
				{
					stepObjectives.SetComplete();
				}
			}
			
			if (!stepObjectives.ImmediateComplete)
			{
				bool allMatched = true;
				
				for (int j = 0; j < stepObjectives.m_stepObjectives.Length; ++j)
				{
					var objective = stepObjectives.m_stepObjectives[j];
					
					if (!objective.ImmediateCompleted)
					{
						allMatched = false;
						break;
					}
				}
				
				if (allMatched)
				{
					stepObjectives.SetImmediateComplete();
				}
			}
		}

		if (AllObjectivesComplete(true))
		{
			GameManager.Instance.m_levelData.movesLeft = GetMovesRemaining();
		}

		if (AllObjectivesComplete(false) && !m_popupShown)
		{

			if (
				(!m_match3.m_runningFtue) ||
				(m_match3.m_runningRehearsalSecondFtue)
			)
			{
				ShowSwoosh(TitleState.ObjectivesCompleted);
				StartCoroutine(CloseTrainingPopup());
				m_popupShown = true;
				m_match3.CheckForEnd();
			}
		}
	}

	IEnumerator CloseTrainingPopup()
	{
		yield return new WaitForSeconds(5.0f);
	}

	/// <summary>
	/// Single-move training highlights tiles in any order; every other loop highlights only the
	/// next step of the dance.
	/// </summary>
	private void HighlightStepTiles(Match3Objectives.ObjectiveList objectiveList)
	{
		var coreLoopType = GameManager.Instance.CoreLoopType;
		switch (coreLoopType)
		{
			case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
				HighlightStepTilesUnorderedDance(objectiveList);
				break;
			default:
				HighlightStepTilesOrderedDance(objectiveList);
				break;
		}
	}

	/// <summary>
	/// Highlights a tile if any step that is not yet Completed, in any star, uses the tile's move
	/// type.
	/// </summary>
	private void HighlightStepTilesUnorderedDance(Match3Objectives.ObjectiveList objectiveList)
	{
		foreach (var stepTileObjective in m_stepTileObjectives) {
			
			var stepObjectiveMoveType = stepTileObjective.GetObjective().m_moveType;
			bool highlight = false;
			
			foreach (var danceStarObjective in m_danceStarObjectives) {
				foreach (var danceStepObjective in danceStarObjective.m_stepObjectives) {
					if (!danceStepObjective.Completed) {
						
						var starObjectiveMoveType = danceStepObjective.Objective.m_moveType;
						if (starObjectiveMoveType == stepObjectiveMoveType) {
							highlight = true;
						}
					}
				}
			}
			
			stepTileObjective.Highlight(highlight);
		}
	}
	
	/// <summary>
	/// The running index of the first unfinished step is read from objectiveList.m_dance, so the
	/// steps must be in the same order as that list. Once every step is done, the index equals the
	/// count. For example, 6 of 6 done gives index 6, and tiles of type Lift are highlighted.
	/// </summary>
	private void HighlightStepTilesOrderedDance(Match3Objectives.ObjectiveList objectiveList)
	{
		var uncompletedStep = FirstUncompletedDanceStep();
		
		DanceScript.MoveType highlightedMoveType = DanceScript.MoveType.Lift;
		if (uncompletedStep < objectiveList.m_dance.Count) {
			highlightedMoveType = objectiveList.m_dance[uncompletedStep];
		}
		
		foreach (var stepTileObjective in m_stepTileObjectives) {
			stepTileObjective.Highlight(stepTileObjective.GetObjective().m_moveType == highlightedMoveType);
		}
	}

	/// <summary>
	/// Counts steps in star-then-step order and returns the first one not Completed. If every step
	/// is done, or there are no stars, it returns the total count.
	/// </summary>
	private int FirstUncompletedDanceStep()
	{
		int step = 0;
		foreach (var stepObjective in m_danceStarObjectives) {
			foreach (var danceStepObjective in stepObjective.m_stepObjectives) {
				if (!danceStepObjective.Completed) {
					return step;
				}
				++step;
			}
		}
		return step;
	}

	/// <summary>
	/// Rebuilds the award arrays from scratch on every call. Stars come only from immediately
	/// complete stars. For example, stars worth 1 and 2 with only the first immediately complete
	/// give a total of 1 and m_starsAwarded [true, false]; m_stepsAchieved lists each step's
	/// ImmediateCompleted in order.
	/// </summary>
	public void CalculateStars()
	{
		var scoreData = GameManager.Instance.m_coreLoopScoreData;
		int totalStarsGranted = 0;
		int numSteps = 0;

		for(int c = 0; c < m_danceStarObjectives.Length; c++)
		{
			numSteps += m_danceStarObjectives[c].m_stepObjectives.Length;
		}

		scoreData.m_starsAwarded = new bool[m_danceStarObjectives.Length];
		scoreData.m_stepsAchieved = new bool[numSteps];
		numSteps = 0;

		for(int i = 0; i < m_danceStarObjectives.Length; i++)
		{
			if(m_danceStarObjectives[i].ImmediateComplete)
			{
				totalStarsGranted += m_danceStarObjectives[i].Objective.m_noofStars;
				scoreData.m_starsAwarded[i] = true;
			}
			
			for(int j = 0; j < m_danceStarObjectives[i].m_stepObjectives.Length; j++)
			{
				scoreData.m_stepsAchieved[numSteps] = m_danceStarObjectives[i].m_stepObjectives[j].ImmediateCompleted;
				numSteps ++;
			}
		}
		
		scoreData.m_totalStarsAwarded = totalStarsGranted;
	}
	
	/// <summary>
	/// Force-completes the first unfinished star, or every unfinished star when completeAll is set.
	/// Each forced step adds exactly one to its type's completed count. Finishing the last star
	/// calls OutOfMoves before moves are zeroed.
	/// </summary>
	public void CompleteStarObjective(bool completeAll = false)
	{
		for(int i = 0; i < m_danceStarObjectives.Length; i++)
		{
			if (!m_danceStarObjectives[i].Complete)
			{
				for(int j = 0; j < m_danceStarObjectives[i].m_stepObjectives.Length; j++)
				{
					m_danceStarObjectives[i].m_stepObjectives[j].Completed = true;
					m_danceStarObjectives[i].m_stepObjectives[j].ImmediateCompleted = true;
					
					int objectiveType = (int)m_danceStarObjectives[i].m_stepObjectives[j].Objective.m_objectiveType;
					GameManager.Instance.m_coreLoopScoreData.m_stepObjectivesCompleted[objectiveType]++;
				}
				
				m_danceStarObjectives[i].SetComplete();
				m_danceStarObjectives[i].SetImmediateComplete();
				
				CalculateStars();
				
				if (i == m_danceStarObjectives.Length - 1)
				{
					m_match3.OutOfMoves();
				}
				
				if (!completeAll)
				{
					break;
				}
				
				m_movesRemaining = 0;
			}
		}
	}
	
	/// <summary>
	/// Activates the first full tile it finds and returns true. It returns false when no tile is
	/// full. reduceMoves is passed straight to Activate.
	/// </summary>
	public bool ActivateSingleRemainingStepObjective(bool reduceMoves = true)
	{
		for (int i = 0; i < m_stepTileObjectives.Length; ++i)
		{
			if (m_stepTileObjectives[i].IsFull())
			{
				m_stepTileObjectives[i].Activate(true, reduceMoves, true);
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Activates every full tile and returns whether at least one was activated.
	/// </summary>
	public bool ActivateAllRemainingStepObjectives(bool reduceMoves = true)
	{
		bool activated = false;
		for (int i = 0; i < m_stepTileObjectives.Length; ++i)
		{
			if (m_stepTileObjectives[i].IsFull())
			{
				m_stepTileObjectives[i].Activate(false, reduceMoves, true);
				activated = true;
			}
		}

		return activated;
	}

	/// <summary>
	/// Saves each star's judge happiness from its first step. The loop stops at whichever is
	/// shorter, the stars or the score array.
	/// </summary>
	public void CacheJudgeHappiness()
	{
		var scoreData = GameManager.Instance.m_coreLoopScoreData;

		for (int i = 0; i < m_danceStarObjectives.Length && i < scoreData.m_judgeHappiness.Length; i++)
		{
			var starObjective = m_danceStarObjectives[i];

			var stepObjective = starObjective.m_stepObjectives[0];
			scoreData.m_judgeHappiness[i] = stepObjective.Happiness;
		}
	}

	/// <summary>
	/// Returns true as soon as one tile is flip animating. An empty tile array gives false.
	/// </summary>
	public bool AnyStepTileFlipAnimating()
	{
		foreach (var tile in m_stepTileObjectives)
		{
			if (tile.IsFlipAnimating())
				return true;
		}
		return false;
	}


	/// <summary>
	/// Request body for TakeEnergy's energy upload. JsonUtility serializes the public field, so the
	/// field name is the JSON key.
	/// </summary>
	[System.Serializable]
	public class EnergyPostData
	{
		public string coreLoopType;
		
		public EnergyPostData(string type)
		{
			coreLoopType = type;
		}
	}

	/// <summary>
	/// Second shape read from the energy response. TakeEnergy only reads valid, and both fields
	/// start as false.
	/// </summary>
	[System.Serializable]
	public class EnergySubtractionBlob
	{
		public bool success = false;
		public bool valid = false;
	}
}
