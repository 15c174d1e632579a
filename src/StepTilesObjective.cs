/*
 * Drives one objective card in a match-3 side panel: matched tiles, boosts and threat bombs raise
 * or lower its count toward a target, and a full card can be activated to play a dance move. Tile
 * charges arrive through a delayed coroutine that reserves space in m_pendingFlyers until they
 * land. UpdateNumbers is the single point that stores m_renderedCount, refreshes the label,
 * detects the moment of filling and redraws through FilledImageAndColour. Activation raises the
 * target, records the move, spins out a result card over four timed steps, and restarts the count
 * from the banked boost total. A second class animates a highlight that sweeps across a text
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// A card starts with InitialPopulate, fills through DelayedAddCharge and OnDressBoostArrival, and
/// is played through either Activate overload, which both go through CanActivate before
/// ActivateCommon.
/// </summary>
public class StepTilesObjective : MonoBehaviour {
	[SpaceAttribute(10)]
	public ObjectiveImages m_images;
	public Match3Script m_Match3Script;
	public GameObject m_visibleObject;
	public Text m_descriptionText;
	public Text m_countText;
	public Text m_flareText;
	public Image m_cardBackImage;
	public Image m_objectiveImage;
	public Image m_objectiveDanceImage;
	public Image m_completeTick;
	public Image m_flareImage;
	public Image m_boosterFlareImage;
	public bool m_update;
	public Button m_button;
	public GameObject m_sparkleOverlay;
	public UnityEvent m_greyOutEvent;
	public UnityEvent m_unGreyOutEvent;
	public UnityEvent m_boostArrivesNormalEvent;
	public UnityEvent m_boostArrivesGreyEvent;
	public UnityEvent m_threatBombArrivesEvent;
	public GameObject m_objectiveGlow;
	[SerializeField] private GameObject m_outerGlow;
	[SerializeField] private GameObject m_riseParticles;
	public DanceMoveImages m_danceImages;
	public GameObject m_ftueFinger;
	public GameObject m_normalFinger;
	/// <summary>
	/// Seconds left to show the normal finger hint; TestForFtueFinger restarts it at 1.5 and counts
	/// it down each frame.
	/// </summary>
	private float m_normalFingerTimer;
	int m_danceCardSpinHash = Animator.StringToHash("danceCardSpin");
	int m_danceCardSpinHideHash = Animator.StringToHash("danceCardSpinHide");
	/// <summary>
	/// Shared by every card: when false, arriving tiles make no sound but still update the count.
	/// </summary>
	public static bool m_initSound = false;
	int m_animatorTriggerCancel = Animator.StringToHash("FillingPulse");
	/// <summary>
	/// The full or empty state last drawn, so rise particles only replay when that state changes.
	/// </summary>
	bool m_renderingAsFull = false;
	/// <summary>
	/// Set for the length of the activation spin so the card keeps its full look even though its
	/// count has already been reset.
	/// </summary>
	bool m_keepRenderingAsFull = false;
	bool m_greyedOut = false;
	int m_baseRehearsalFansPerActivation;
	public FtueMatch3Checker m_FtueMatch3Checker;
	Color m_originalColour;
	Color m_objectiveColour;
	public bool DontShowFinger { get; set; }

	Match3Objectives.TileObjective Objective { get; set; }
	/// <summary>
	/// Static, so shared by all cards; InitialPopulate resets both to false.
	/// </summary>
	public static bool EndGameControlled { get; set; }
	public static bool InEndGame { get; set; }


	public int GetRehearsalFansPerActivation()
	{
		//base rehearsal fans is per move, not per dance move individually
		int fansPerMove = Mathf.FloorToInt (m_baseRehearsalFansPerActivation);
		return fansPerMove;
	}
	int m_trainingExperiencePerActivation;
	public int GetTrainingExperiencePerActivation()
	{
		return m_trainingExperiencePerActivation;
	}

	CoreTopPanelScript m_topPanel;
	bool m_ftueFingerEventNeeded = false;
	public bool m_ftueFingerEventShown = false;
	bool m_flipAnimating = false;
	Animator m_animator;
	[SerializeField] private Animator m_objectiveReadyAnim;
	int m_objectiveFingerHash = Animator.StringToHash("ObjectiveFinger");
	int m_objectReadyAnimHash = Animator.StringToHash("Pulse");
	int m_objectIdleAnimHash = Animator.StringToHash("Idle");
	GameObject m_tempDanceCard = null;
	ResultCard m_tempDanceResult = null;
	/// <summary>
	/// Charges needed to fill the card; it starts at the objective's count and grows by
	/// Objective.m_increment on each activation.
	/// </summary>
	int m_currentObjectiveCount;
	int m_noofActivations;
	/// <summary>
	/// Running total of all boost amounts; after each activation the count restarts from this
	/// value.
	/// </summary>
	int m_startingBonus;
	/// <summary>
	/// Charges already launched toward the card but not yet landed.
	/// </summary>
	int m_pendingFlyers;
	/// <summary>
	/// The last count passed to UpdateNumbers; it is stored before clamping, so it can be higher
	/// than the target.
	/// </summary>
	int m_renderedCount;
	ParticleEffectManager m_particleEffectManager;

	void Start()
	{
		m_FtueMatch3Checker = FindObjectOfType<FtueMatch3Checker> ();
		m_animator = GetComponent<Animator> ();
		m_originalColour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		m_particleEffectManager = FindObjectOfType<ParticleEffectManager> ();
	}

	public Match3Objectives.TileObjective GetObjective()
	{
		return Objective;
	}

	/// <summary>
	/// Full once the count reaches the target: with a target of 5, a count of 5 gives 5 &gt; 4,
	/// which is true.
	/// </summary>
	public bool IsFull()
	{
		return (m_renderedCount >  m_currentObjectiveCount -1);
	}

	/// <summary>
	/// In-flight charges count as space already taken: target 5, count 3 and 2 pending gives 5 &lt;
	/// 5, false, so no more particles are accepted.
	/// </summary>
	public bool AcceptingScoreParticles()
	{
		return (m_renderedCount + m_pendingFlyers < m_currentObjectiveCount);
	}

	public bool IsFlipAnimating()
	{
		return m_flipAnimating;
	}

	/// <summary>
	/// The finger hint is only polled per frame while m_update is set; UpdateNumbers also checks it
	/// after each count change.
	/// </summary>
	void Update()
	{
		if(m_update)
		{
			TestForFtueFinger ();
		}
	}



	/// <summary>
	/// Greying out also clears this card from its particle bucket, and un-greying registers it
	/// again, so bucket targeting follows the grey state.
	/// </summary>
	public void GreyOut(bool grey)
	{
		ParticleEffectManager particleMan = FindObjectOfType<ParticleEffectManager> ();

		// With no objective yet, the Tile1 bucket is used.
		int bucketIndex = Objective == null ? (int)GameManager.CoreLoopObjectiveType.Tile1 : (int)Objective.m_objectiveType;
		if(grey)
		{
			if(m_greyOutEvent != null)
				m_greyOutEvent.Invoke ();
			m_sparkleOverlay.gameObject.SetActive(false);
			particleMan.SetObjectiveBucket (bucketIndex, null);
		}
		else
		{
			if(m_unGreyOutEvent != null)
				m_unGreyOutEvent.Invoke ();
			m_objectiveImage.color = new Color(1f, 1f, 1f, 1f);
			particleMan.SetObjectiveBucket (bucketIndex, gameObject);
		}

		m_greyedOut = grey;
	}

	public void SetImageAlpha(float alpha)
	{
		m_objectiveImage.color = new Color (1f, 1f, 1f, alpha);
	}

	public bool IsGreyedOut() { return m_greyedOut; }

	public void Highlight(bool highlight) { }


	public void DebugFill()
	{
		int objectType = (int)Objective.m_objectiveType;
		UpdateNumbers(m_currentObjectiveCount);
	}

	/// <summary>
	/// Must run before any count or activation call, as every other method reads Objective and
	/// m_currentObjectiveCount.
	/// </summary>
	public void InitialPopulate(Match3Objectives.TileObjective objective, bool isStepObjective)
	{
		Objective = objective;
		m_currentObjectiveCount = Objective.m_count;
		InEndGame = false;
		EndGameControlled = false;
		Sprite icon = m_images.m_objectiveImages[objective.m_objectiveType];
		m_objectiveImage.overrideSprite = icon;
		DanceScript.MoveType moveType = objective.m_moveType;
		int fanLevel = BRIBERO.Singleton<FanLevelManager>.Instance.GetFanLevel ();
		int count = BRIBERO.Singleton<FanLevelManager>.Instance.GetDanceMoveQuantity (moveType);
		m_baseRehearsalFansPerActivation = BRIBERO.Singleton<FanLevelManager>.Instance.GetFansForFanLevel (fanLevel);

		//label description
		if(m_descriptionText != null)
		{
			string desc = DanceScript.DanceMoveToDanceMoveName(moveType);
			m_descriptionText.text = desc;
		}

		m_button.interactable = false;
		if(m_completeTick != null)
			m_completeTick.gameObject.SetActive(false);

		if(m_countText != null)
		{
			m_countText.text = "0 / " + m_currentObjectiveCount;
		}


		if(m_topPanel == null)
		{
			m_topPanel = FindObjectOfType<CoreTopPanelScript>();
		}	
		// The card's full colour is picked from the top panel's list by the move's index; it is
		// used for the glow, flares and card back.
		m_objectiveColour = m_topPanel.m_cardBackgroundColours[DanceScript.DanceMoveToDanceMoveIndex(Objective.m_moveType)];

		// A move the player has none of is greyed out, except QuickstepHopScotch, which is never
		// greyed here.
		if(count == 0  &&  objective.m_moveType != DanceScript.MoveType.QuickstepHopScotch)
			GreyOut(true);


		// During the FTUE every card other than QuickstepHopScotch is greyed, unless it is
		// QuickstepSpin while the super state is TrainingMatch3 or LiveShowPlaying.
		if (m_Match3Script.m_runningFtue && objective.m_moveType != DanceScript.MoveType.QuickstepHopScotch) {
			FtueStoreState.FTUEState superState = FindObjectOfType<FtueScene>().currentSuperState;
			if ((superState != FtueStoreState.FTUEState.TrainingMatch3 && superState != FtueStoreState.FTUEState.LiveShowPlaying  ) || objective.m_moveType != DanceScript.MoveType.QuickstepSpin)
				GreyOut (true);
		}
			
			
		if (Objective == null) {
			GreyOut (true);
		}


		// Each activation gives 1 experience, or 2 when the current pro has the double-experience
		// ability for this objective type.
		m_trainingExperiencePerActivation = 1;
		ProDancerAbility ability = ProDancers.Instance.CurrentProHasAbility(ProDancerAbilityType.DoubleExperienceOnMove, objective.m_objectiveType.ToString());
		if (ability != null)
        {
			m_trainingExperiencePerActivation = 2;
        }
	}	

	/// <summary>
	/// Follows the same 0.7 s then 0.3 s timing as DelayedAddChargeCoroutine, but sets the count
	/// directly to gotCount and leaves m_pendingFlyers alone.
	/// </summary>
	IEnumerator Incoming(int gotCount)
	{
		yield return new WaitForSeconds(0.7f);

		if(m_initSound && !m_greyedOut)
		{
			AkSoundEngine.PostEvent("ui_ECL_match3_tileGet", m_visibleObject.gameObject);
		}



		yield return new WaitForSeconds(0.3f);

		if(!m_greyedOut)
		{
			m_particleEffectManager.TileEffect(ParticleEffectManager.EffectType.ScoreHitsObject, transform.position, m_particleEffectManager.m_tileColours[Objective.m_index], gameObject);
		}

		UpdateNumbers (gotCount);
	}
	/// <summary>
	/// Greyed cards only fire the grey arrival event; either way the amount is still banked and
	/// added.
	/// </summary>
	public void OnDressBoostArrival(int amount) 
	{
		if(m_greyedOut)
		{
			if(m_boostArrivesGreyEvent != null)
			{
				m_boostArrivesGreyEvent.Invoke();
			}
		}
		else
		{
			// The booster flare takes the move's colour before the arrival event plays it.
			m_boosterFlareImage.color = m_objectiveColour;

			if(m_boostArrivesNormalEvent != null)
				m_boostArrivesNormalEvent.Invoke();

			m_particleEffectManager.TileEffect(ParticleEffectManager.EffectType.ScoreHitsObject, transform.position, m_particleEffectManager.m_tileColours[Objective.m_index], gameObject);
		}

		// Boosts add up in m_startingBonus. Each boost is added to the card's count, and after each
		// activation the card restarts from the running total.
		m_startingBonus += amount;
		UpdateNumbers (m_renderedCount + amount);
	}

	/// <summary>
	/// While the super state is TrainningIntro, clears the incorrect-match flag on the FTUE checker
	/// whenever that flag is set.
	/// </summary>
	void FtueNumbersUpdateCheck(){
		if ((FindObjectOfType<FtueStoreState>().getSuperState().Equals("TrainningIntro"))) {
			if (m_FtueMatch3Checker != null && m_FtueMatch3Checker.TileMatchCheck && m_FtueMatch3Checker.IncorrectTileMatchCheck) 
			{
				m_FtueMatch3Checker.IncorrectTileMatchCheck = false;
			}
			else if(m_FtueMatch3Checker != null && !m_FtueMatch3Checker.TileMatchCheck && m_FtueMatch3Checker.IncorrectTileMatchCheck) 
			{
				m_FtueMatch3Checker.IncorrectTileMatchCheck = false;
			}
		}
	}

	/// <summary>
	/// Redraws the card for a new count and fires the fill effects only on the call that first
	/// reaches the target.
	/// </summary>
	void UpdateNumbers(int gotCount)
	{
		FtueNumbersUpdateCheck ();
		// The previous count is kept so that only a change from below the target to at or above it
		// counts as filling up.
		int originalCount = m_renderedCount;
		m_renderedCount = gotCount;

		//store the final count before greyed out removes the count

		if (m_greyedOut) 
		{
			// A greyed card always shows and stores 0, whatever count it was given.
			gotCount = 0;
			m_renderedCount = 0;
		}

		// Only the displayed value is clamped: a count of 7 against a target of 5 shows 5 / 5,
		// while m_renderedCount stays 7.
		if(gotCount > m_currentObjectiveCount)
			gotCount = m_currentObjectiveCount;

		if(m_countText != null)
		{
			m_countText.text = gotCount + " / " + m_currentObjectiveCount;
		}

		// The button is enabled on every full update, but JustFilledUp only fires on the update
		// that crossed the target.
		if(gotCount >= m_currentObjectiveCount)
		{
			if (originalCount < m_currentObjectiveCount) 
			{
				JustFilledUp();
			}
			m_button.interactable = true;
		}

		if(!m_greyedOut)
		{
			FilledImageAndColour();
		}

		if(m_completeTick != null)
		{
			m_completeTick.gameObject.SetActive(false);
			// Arms the one-time FTUE event; TestForFtueFinger fires it once the card can be
			// activated.
			m_ftueFingerEventNeeded = true; // trying out tutorial arrow after 1st match3
			TestForFtueFinger();
		}



	}

	/// <summary>
	/// Posts the pitched sound; the pulse is held back during the flip spin, and FlipOutComplete
	/// plays it there instead.
	/// </summary>
	void JustFilledUp()
	{
		AkSoundEngine.SetSwitch("PitchedSound", "Star_Achieved", WwiseAudioEvent.DefaultSoundObject);
		AkSoundEngine.PostEvent("ui_ECL_match3_pitchedSound", WwiseAudioEvent.DefaultSoundObject);
		if (!m_flipAnimating) 
		{
			PlayObjectivePulseAnim ();
		}
	}

	/// <summary>
	/// ShowFinger on the ready animator is turned off while the FTUE finger is visible or the end
	/// game has control.
	/// </summary>
	public void TestForFtueFinger()
	{
		bool canActivate = true;
		if(m_ftueFinger.gameObject.activeInHierarchy || EndGameControlled)
		{
			m_objectiveReadyAnim.SetBool("ShowFinger",false);
			canActivate = false;
		}
		else
		{
			m_objectiveReadyAnim.SetBool("ShowFinger",true);
			canActivate = true;
		}

		// This FTUE step advances at most once per card, as m_ftueFingerEventShown stays set.
		if (m_ftueFingerEventNeeded && m_ftueFingerEventShown == false && m_FtueMatch3Checker != null && m_FtueMatch3Checker.DanceStepCheck && CanActivate()) {
			m_ftueFingerEventShown = true;
			m_ftueFingerEventNeeded = false;
			m_FtueMatch3Checker.incrementSubStateByDanceStep();
		}

		if (DontShowFinger)
			return;
				
		if (m_normalFinger != null) {
			if (canActivate && CanActivate ()) {
				// Each time the animator is in the ObjectiveFinger state after the timer has
				// expired, the normal finger appears for 1.5 seconds.
				AnimatorStateInfo st = m_objectiveReadyAnim.GetCurrentAnimatorStateInfo (0);
				bool bFingerAnimIsPlaying = st.shortNameHash == m_objectiveFingerHash;
				if (bFingerAnimIsPlaying && m_normalFingerTimer <= 0) {
					m_normalFingerTimer = 1.5f;
				}
				m_normalFinger.SetActive (m_normalFingerTimer > 0);
				m_normalFingerTimer -= Time.deltaTime;
			} else {
				m_normalFinger.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Activation needs a full card, an idle grid, at least one move left, no spin in progress and
	/// no end-game control; the top panel is found on first use.
	/// </summary>
	public bool CanActivate() 
	{
		if(m_topPanel == null)
		{
			m_topPanel = FindObjectOfType<CoreTopPanelScript>();
		}	

		if (!IsFull () || m_topPanel.m_match3.m_gridState != Match3Script.GridState.Idle || m_topPanel.m_movesRemaining == 0) {
			return false; 
		}

		if (m_flipAnimating) {
			return false;
		}

		if(EndGameControlled) {
			return false;
		}

		return true; 
	}

	/// <summary>
	/// The coroutine is started before the FTUE check, so the sub-state can advance before the
	/// charge lands.
	/// </summary>
	public void DelayedAddCharge(int amount)
	{
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(DelayedAddChargeCoroutine(amount));

		if (amount > 0 && m_FtueMatch3Checker != null && m_FtueMatch3Checker.TileMatchCheck) 
		{
			m_FtueMatch3Checker.incrementSubStateByTileMatch();
		}
	}

	/// <summary>
	/// Pending charges are added at once so AcceptingScoreParticles counts them during the 1 second
	/// flight; the sound plays at 0.7 s and the hit effect at 1.0 s.
	/// </summary>
	IEnumerator DelayedAddChargeCoroutine(int amount)
	{
		m_pendingFlyers += amount;

		yield return new WaitForSeconds(0.7f);

		if(m_initSound && !m_greyedOut)
		{
			AkSoundEngine.PostEvent("ui_ECL_match3_tileGet", m_visibleObject.gameObject);
		}



		yield return new WaitForSeconds(0.3f);

		if(!m_greyedOut)
		{
			m_particleEffectManager.TileEffect(ParticleEffectManager.EffectType.ScoreHitsObject, transform.position, m_particleEffectManager.m_tileColours[Objective.m_index], gameObject);
		}

		// The charge is released from pending and added to the current count in the same step, so
		// the total does not change.
		m_pendingFlyers -= amount;
		int newAmount = m_renderedCount + amount;

		UpdateNumbers (newAmount);
	}

	public void DelayedThreatRemovesCharge(int amount)
	{
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(DelayedThreatRemovesChargeCouroutine(amount));
	}

	/// <summary>
	/// After the same 1 second delay, fires the bomb event, lowers the count and, outside the spin,
	/// returns the card to its idle look.
	/// </summary>
	IEnumerator DelayedThreatRemovesChargeCouroutine(int amount)
	{

		yield return new WaitForSeconds(0.7f);



		yield return new WaitForSeconds(0.3f);


		if(m_threatBombArrivesEvent != null)
			m_threatBombArrivesEvent.Invoke();

		// Any count above the target is ignored before subtracting: target 5, count 7, amount 2
		// gives 3; target 5, count 4, amount 2 gives 2.
		int newAmount = m_renderedCount <= m_currentObjectiveCount ? m_renderedCount - amount : m_currentObjectiveCount - amount;

		if(newAmount < 0)
			newAmount = 0;

		UpdateNumbers (newAmount);

		// During the spin the card must keep its full look, so the redraw and the idle trigger are
		// skipped.
		if(!m_keepRenderingAsFull)
		{
			FilledImageAndColour();
			
			
			if(!m_flipAnimating)
			{
				m_animator.SetTrigger(m_objectIdleAnimHash);
			}
		}
	}

	/// <summary>
	/// Full visuals show when the card is full or when the spin forces it, and swap the icon and
	/// count for the dance image and glows.
	/// </summary>
	void FilledImageAndColour()
	{
		bool isFull = IsFull();
		isFull |= m_keepRenderingAsFull;



		if(m_outerGlow != null)
		{
			m_outerGlow.SetActive (isFull);

			m_outerGlow.GetComponent<Image> ().color = m_objectiveColour;
		}

		if(m_riseParticles != null)
		{
			// Compared with the previous drawn state, so the rise particles play once per change
			// and not on every refresh.
			if(isFull != m_renderingAsFull)
			{
				m_riseParticles.GetComponent<ParticleSystem>().Play();
			}
			
			m_riseParticles.SetActive (isFull);
		}

		if(m_objectiveGlow != null)
		{
			m_objectiveGlow.SetActive (isFull);
		}

		if(m_riseParticles != null)
		{
			m_riseParticles.SetActive (isFull);
		}
		if(m_sparkleOverlay != null)
		{
			m_sparkleOverlay.SetActive (isFull);
		}

		// The plain icon and the dance image are shown one at a time, never both.
		m_objectiveImage.gameObject.SetActive(!isFull);
		m_objectiveDanceImage.gameObject.SetActive (isFull);
		if(m_countText != null)
		{
			m_countText.gameObject.SetActive(!isFull);
		}

		if (isFull)
		{
			m_cardBackImage.color = m_objectiveColour;
		}
		else 
		{
			m_cardBackImage.color = m_originalColour;

		}
		

		m_renderingAsFull = isFull;
	}

	/// <summary>
	/// With checkValid false the CanActivate check is skipped; this path adds no daily challenge
	/// progress.
	/// </summary>
	public void Activate(bool checkValid, bool reduceMoves, bool activateBooster)
	{
		if(checkValid && !CanActivate()) 
			return;
		if(reduceMoves)
		{
			m_topPanel.DecreaseMovesRemaining();
		}
		ActivateCommon (activateBooster,false);
	}

	/// <summary>
	/// The player path: cost and booster come from the DanceMoveABTest checks, and it counts toward
	/// daily challenge progress.
	/// </summary>
	public void Activate() 
	{
		if(m_topPanel == null)
		{
			m_topPanel = FindObjectOfType<CoreTopPanelScript>();
		}	

		if (!CanActivate()) 
			return;

		if (DanceMoveABTest.MoveHasCost())
		{
			m_topPanel.DecreaseMovesRemaining();
		}
		ActivateCommon(DanceMoveABTest.MoveHasBooster(), true);
	}

	/// <summary>
	/// Raises the target, records the move, starts the spin with a temporary result card and
	/// restarts the count from the boost bank.
	/// </summary>
	void ActivateCommon(bool activateBooster, bool dailyChallengeProgress)
	{

		// The layout group is turned off before the sibling change so the spinning card keeps its
		// place in the column.
		VerticalLayoutGroup verticalLayout = GetComponentInParent<VerticalLayoutGroup>();
		if(verticalLayout != null)
		{
			verticalLayout.enabled = false;
		}
		
		// Moving the card to the last sibling draws it over the others while it spins.
		gameObject.transform.SetAsLastSibling ();
		
		// Each activation makes the next fill harder: a target of 5 with an increment of 2 becomes
		// 7.
		m_currentObjectiveCount = m_currentObjectiveCount + Objective.m_increment;


		m_noofActivations++;

		AkSoundEngine.SetSwitch("PitchedSound", "DanceMove_Activate", WwiseAudioEvent.DefaultSoundObject);
		AkSoundEngine.PostEvent("ui_ECL_match3_pitchedSound", WwiseAudioEvent.DefaultSoundObject);
		
		m_button.interactable = false;	
		
		SundayShowScoreData sundayData = GameManager.Instance.m_sundayShowScoreData;

		// m_danceDone records every activation, repeats included, while m_movesDone keeps each
		// move type once.
		sundayData.m_danceDone.Add (Objective.m_moveType);

		if (!sundayData.m_movesDone.Contains(Objective.m_moveType))
		{
			sundayData.m_movesDone.Add(Objective.m_moveType);
		}
		if(activateBooster)
		{
			m_topPanel.ActivateStepObjectiveBooster(Objective.m_moveType);
		}

		m_topPanel.DanceTileObjectiveActivated(this, false);
		
		
		// The result card is parented to this card, shrunk to fit, and kept hidden until
		// FlipOutShowDanceCard shows it.
		ResultCard newCard = FindObjectOfType<DanceShowScript>().PopulateCard(Objective.m_moveType);

		m_tempDanceCard = newCard.gameObject;
		m_tempDanceResult = newCard;


		RectTransform tempFormatRectTransform = m_tempDanceCard.GetComponent<RectTransform>();
		RectTransform incomingFormatRectTransform = gameObject.GetComponent<RectTransform>();
		
		tempFormatRectTransform.pivot = incomingFormatRectTransform.pivot;
		
		gameObject.transform.rotation = Quaternion.identity;
		m_tempDanceCard.transform.SetParent(gameObject.transform);
		m_tempDanceCard.transform.localPosition = new Vector3(0,0,0);
		m_tempDanceCard.transform.localScale = new Vector3(0.38f, 0.36f, 0.30f);
		m_tempDanceCard.SetActive(false);
		
		// These two flags block CanActivate and keep the full look until the spin's timed steps
		// clear them.
		m_flipAnimating = true;
		m_keepRenderingAsFull = true;
		
		m_flareImage.gameObject.SetActive (false);
		m_boosterFlareImage.gameObject.SetActive (false);
		m_animator.SetTrigger(m_danceCardSpinHash);
		BRIBERO.Singleton<OffNodeCoroutine>.Instance.StartCoroutine(FlipOutCoroutine());

		if (m_FtueMatch3Checker != null) {
			m_FtueMatch3Checker. m_LastStateEvent.Invoke();
		}

		if(dailyChallengeProgress)
			DailyChallengeManager.Progress( DailyChallengeEntries.Challenge.PerformDanceSteps, 1 );

		// we have consumed the bank, reset it back to 0
		m_renderedCount = 0;
		// For example, with 3 banked from boosts the card now shows 3 against its new target.
		UpdateNumbers(m_startingBonus);
	}

	/// <summary>
	/// The waits are differences, so the four steps land at t1, t2, t3 and t4 seconds after the
	/// spin starts.
	/// </summary>
	IEnumerator FlipOutCoroutine()
	{
		float t1 = 0.21666f; 
		float t2 = 1.01666f;
		float t3 = 2.03333f;
		float t4 = 2.31666f;



		yield return new WaitForSeconds(t1);
		FlipOutShowDanceCard();
		yield return new WaitForSeconds(t2 - t1);
		FlipOutSpawnShowCard();
		yield return new WaitForSeconds(t3 - t2);
		FlipOutDestroyDanceCard();
		yield return new WaitForSeconds(t4 - t3);
		FlipOutComplete();
	}

	/// <summary>
	/// Plays the ready pulse, unless in the end game, and fills the flare with the move's colour,
	/// name and dance image.
	/// </summary>
	public void PlayObjectivePulseAnim()
	{
		if (!InEndGame) {
			m_objectiveReadyAnim.SetTrigger (m_objectReadyAnimHash);
			// Zeroing the timer lets the next ObjectiveFinger state start a fresh 1.5 second
			// finger.
			m_normalFingerTimer = 0;
		}

		if(m_topPanel == null)
		{
			m_topPanel = FindObjectOfType<CoreTopPanelScript>();
		}	

		FilledImageAndColour ();

		if(m_sparkleOverlay != null)
		{
			m_sparkleOverlay.SetActive (true);
		}



		if(m_topPanel == null)
		{
			m_topPanel = FindObjectOfType<CoreTopPanelScript>();
		}	
		

		int colourIndex = DanceScript.DanceMoveToDanceMoveIndex(Objective.m_moveType);

		m_flareImage.color = m_objectiveColour;
		
		string danceName = DanceScript.DanceMoveToDanceMoveName(Objective.m_moveType);
		string flareAvailable = DynamicLocalize.Translate("AVAILABLE_POPUP");
		// The flare reads as the move name, two spaces, then the translated AVAILABLE_POPUP text.
		m_flareText.text = danceName + "  " + flareAvailable;

		Sprite danceMoveImage = m_danceImages.SafeGetImage(Objective.m_moveType);
		m_objectiveDanceImage.overrideSprite = danceMoveImage;
	}

	public void AnimEventShowDanceCard()
	{
	}
	
	/// <summary>
	/// The card stops being forced full here, so the reset count shows while the result card
	/// appears over it.
	/// </summary>
	void FlipOutShowDanceCard()
	{

		if(m_tempDanceCard != null)
		{

			m_tempDanceCard.SetActive(true);
		}
		
		m_keepRenderingAsFull = false;

		FilledImageAndColour ();

	}

	public void AnimEventDestroyDanceCard()
	{
	}
	
	/// <summary>
	/// Destroys the temporary card and redraws at the current count, which may have changed during
	/// the spin.
	/// </summary>
	void FlipOutDestroyDanceCard()
	{
		if(m_tempDanceCard != null)
		{
			Destroy(m_tempDanceCard);
			m_tempDanceCard = null;
			m_tempDanceResult = null;
		}
		
		UpdateNumbers (m_renderedCount);
	}

	public void AnimEventDestroyTempObjective()
	{
	}

	/// <summary>
	/// Ends the spin; if boosts or charges already filled the card again, the pulse JustFilledUp
	/// held back plays now.
	/// </summary>
	public void FlipOutComplete()
	{
		m_animator.ResetTrigger(m_animatorTriggerCancel);
		
		m_keepRenderingAsFull = false;
		
		FilledImageAndColour ();

		if (m_flipAnimating) 
		{
			m_flipAnimating = false;
			if(IsFull())
			{
				PlayObjectivePulseAnim();
			}
		}
		
		
		// The flares hidden at the start of ActivateCommon come back here.
		m_flareImage.gameObject.SetActive (true);
		m_boosterFlareImage.gameObject.SetActive (true);
	}
	
	public void AnimEventSpawnShowCard()
	{
	}
	
	/// <summary>
	/// Only in the FullDanceShow loop: copies the temporary card and hands the copy to the show
	/// controller.
	/// </summary>
	void FlipOutSpawnShowCard()
	{
		if(GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
		{
			GameObject newGo = GameObject.Instantiate(m_tempDanceCard);

			// Parented two levels up so the copy sits outside this card and its column.
			newGo.transform.SetParent(transform.parent.parent, false);
			newGo.transform.position = transform.position;
			newGo.transform.localScale = new Vector3(1.0f, 0.947368431f, 1.0f);
			newGo.transform.rotation = Quaternion.identity;
			//If passed in info has been populated, extract it
			ResultCard populatedTempDanceCard = m_tempDanceCard.GetComponent<ResultCard>();
			
			ResultCard newCard = newGo.GetComponent<ResultCard>();
			newCard.m_danceIcon.overrideSprite = populatedTempDanceCard.m_danceIcon.overrideSprite;
			newCard.m_moveType = populatedTempDanceCard.m_moveType;
			
			DanceShowScript showController = FindObjectOfType<DanceShowScript>();
			showController.StartCardFromObjectivesPanel(newCard);
		}
	}
}


/// <summary>
/// Sweeps a three-letter highlight, mid, bright, then mid colour tags, across a Text label over
/// m_rippleDuration seconds, then puts back the plain text.
/// </summary>
public class RippleTextScript : MonoBehaviour
{
	public float m_rippleDuration;
	public int m_maxSize;
	public int m_pointSizeIncrease;
	public float m_rippleCurrentTime;
	public Text m_text;
	public string m_startString;
	public int m_len;
	public float m_timePerCharacter;
	public float m_currentTime;
	public bool m_animating;
	
	public string m_tagBaseColour;
	public string m_tagMidColour;
	public string m_tagBrightColour;
	public string m_tagEnd;

	/// <summary>
	/// Takes the label text as it stands when the component starts; StartAnimating takes it again
	/// with padding.
	/// </summary>
	void Start () 
	{
		m_startString = m_text.text;
		m_currentTime = 0;

		m_len = m_startString.Length;
	}

	public void StartAnimating() 
	{

		// Two spaces of padding on each side let the three-letter window reach the text's own
		// first and last letters.
		m_startString = "  " + m_text.text + "  ";
		m_currentTime = 0;
		m_len = m_startString.Length;
		m_animating = true;
		m_maxSize = m_pointSizeIncrease + m_text.fontSize;

		int midSize = (int)((float)m_pointSizeIncrease / 2f) + m_text.fontSize;


		m_tagBaseColour = "<color=ccccccff>";
		m_tagMidColour = "<color=eeeeeeff>";
		m_tagBrightColour = "<color=ffffffff>";
		m_tagEnd = "</color>";
	}

	// Update is called once per frame
	void Update () 
	{
		if(m_animating)
		{
			m_currentTime += Time.deltaTime;
			
			// On the frame the ripple ends, time resets to 0 and the text goes back to its
			// unpadded form without colour tags.
			if(m_currentTime > m_rippleDuration) 
			{
				m_animating = false;
				m_currentTime = 0;
				m_text.text = m_startString.Substring(2, m_len - 4);
				return;
			}
			
			
			// The highlight start moves with elapsed time: 10 characters at half the duration
			// gives index 5.
			float ratio = m_currentTime / m_rippleDuration;
			int index = Mathf.RoundToInt((float)(m_len) * ratio);
			// Capped at m_len - 4 so index + 3 is always within the string: for 10 characters the
			// index stays at most 6.
			index = Mathf.Max(0, Mathf.Min(index, m_len - 4));
			
			string before = m_startString.Substring(0, index);
			string after = m_startString.Substring(index, 1);
			string after1 = m_startString.Substring(index + 1, 1);
			string after2 = m_startString.Substring(index + 2, 1);
			// This tail runs from index + 3 up to, but not including, the final padding space.
			string after3 = m_startString.Substring(index + 3, m_len - (index + 4));

			// Each highlighted letter is wrapped in its own colour tag, so the label must have
			// rich text on for the tags to take effect.
			string newText =
				before +
				m_tagMidColour + after + m_tagEnd +
				m_tagBrightColour + after1 + m_tagEnd +
				m_tagMidColour + after2 + m_tagEnd +
				after3;

			m_text.text = newText;
		}
	}
}
