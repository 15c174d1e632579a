/*
 * Builds a results screen of cards, one for each move in the current core-loop objective list and
 * then a final fans card, revealed one at a time. Start makes a MoveValues entry for each move and
 * fills in its new values. After that, Update adds a card whenever the timer passes m_cardInterval
 * and scrolls the panel to it. Once the fans card is added, the fast-forward button is hidden and
 * the next-scene button is shown. Score data comes from the game manager singleton, and random
 * data is generated if none exists yet.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class JudgePartnerScript : MonoBehaviour 
{
	// Internal Classes

	private class MoveValues
	{
        public DanceScript.MoveType m_moveType;
        public int              m_previousLevel;
        public float            m_previousSlider;
        public int              m_newLevel;
        public float            m_newSlider;
	}

    // Private Data

    [Inject]
    PlayerProfile           m_playerProfile;

    [Inject]
    AnalyticsManager        m_analyticsManager;
    [Inject]
    AnalyticsHelper         m_analyticsHelper;
    [Inject]
    PlayerInventory         m_playerInventory;
    [Inject]
    Match3Objectives        m_match3Objectives;

	/// <summary>
	/// Holds one entry per move, in objective-list order, so index i also picks the tile sprite and
	/// match counts for card i. It stays null until Start runs, which keeps Update idle.
	/// </summary>
	private MoveValues[]    m_moveValues = null;
	private int             m_fansIncrease;

	/// <summary>
	/// Counts the seconds since the last card was added; NewCard resets it to 0.
	/// </summary>
	private float           m_cardTimer;
	/// <summary>
	/// Index of the next card to add: 0 to Length-1 are move cards, Length is the fans card, and
	/// Length+1 or more adds nothing.
	/// </summary>
	private int             m_cardCounter; 

	// Public Data

	// References
	public DanceMoveCardScript               m_referencePanel;
	public ResultsFansScript                 m_referenceFans;
	public GameObject                        m_panelHanger;
	public GameObject                        m_fastForwardButton;
    public GameObject                        m_nextSceneButton;
	public ClothingDataInterface			 m_clothingData;

    public Sprite[]                          m_tileImages;

	// Tweakables
	public float                             m_cardInterval = 1.0f;
	public float                             m_autoScrollTime = 0.25f;

	//in case this script is running, before a m_match3objectives has been have one instantiated
	void Start ()
	{
		// This must run before the objective list is read below: it calls EnsureObjective for the
		// current loop type and fills in score data if it is missing.
		DebugKickstart ();

		// The reference cards are templates that AddMoveCard and AddFansCard clone, so the
		// originals are hidden.
		m_referenceFans.gameObject.SetActive (false);
		m_referencePanel.gameObject.SetActive (false);

        List<DanceScript.MoveType> newIdols = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType].m_moves;
        m_moveValues = new MoveValues[newIdols.Count];
        for (int i = 0; i < newIdols.Count; ++i)
        {
        	MoveValues moveValue = new MoveValues ();
        	m_moveValues[i] = moveValue;
        	moveValue.m_moveType = newIdols[i];
        	moveValue.m_previousLevel = 0;
        	moveValue.m_previousSlider = 0;
        }

        // Update the cards with real
        UpdateMoveConfidence ();

        // Don't display next scene button while cards are scrolling
        m_fastForwardButton.SetActive(true);
        m_nextSceneButton.SetActive(false);
	}

	// called to force kick on itself if it is debugged due to have not been launched via a Match3Onjectives
	void DebugKickstart()
	{
		// Only when no core-loop score data exists does this build a random set, sized to the move
		// list so that AddMoveCard's per-index reads stay in range. Each per-move count is 0 to 9,
		// because the integer Random.Range excludes its upper bound.
		m_match3Objectives.EnsureObjective (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType);
		CoreLoopScoreData coreLoopScoreData = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData;
		if (coreLoopScoreData == null)
		{
			coreLoopScoreData = new CoreLoopScoreData ();
			
			List<DanceScript.MoveType> moveTypes = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType].m_moves;
			int numMoveTypes = moveTypes.Count;
			coreLoopScoreData.m_tileMatchesByColour = new int[ numMoveTypes ];
			coreLoopScoreData.m_tileMatchesByColourBonusTime = new int[ numMoveTypes ];
			
			for (int i = 0; i < numMoveTypes; ++i)
			{
				coreLoopScoreData.m_tileMatchesByColour[i] = Random.Range(0, 10);
				coreLoopScoreData.m_tileMatchesByColourBonusTime[i] = Random.Range(0, 10);
			}
			
			// Star matches fall in 0 to 4, and bonus-time star matches fall in 0 to 2.
			coreLoopScoreData.m_starMatches = Random.Range (0, 5);
			coreLoopScoreData.m_starMatchesBonusTime = Random.Range (0, 3);
			
			BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData = coreLoopScoreData;
		}
	}

	void Update()
	{
        if (m_moveValues != null)
            UpdateCardAppearance();
	}

	// Does the card animations
	void UpdateCardAppearance()
	{
		m_cardTimer += Time.deltaTime;
		// The timer starts at 0, so even the first card waits until more than m_cardInterval
		// seconds have built up, for example just over 1.0 s by default.
		if (m_cardTimer > m_cardInterval)
		{
            // With 3 moves, NewCard is called at counters 0, 1, 2 and 3. From counter 4 on nothing
            // is added, although the timer keeps growing.
            if (m_cardCounter < m_moveValues.Length+1)
                NewCard(m_autoScrollTime);
		}
	}

	// Starts the card animations
	void NewCard(float time)
	{
		// Adds the card for m_cardCounter, resets the timer and scrolls the panel to it, then
		// advances the counter. Past the fans card it does nothing.
		bool needNewCard = false;

		if (m_cardCounter < m_moveValues.Length)
		{
			MoveValues moveValue = m_moveValues[m_cardCounter];
            AddMoveCard(moveValue.m_moveType, moveValue.m_newLevel, moveValue.m_newSlider, m_cardCounter);
			needNewCard = true;
		}
		else if (m_cardCounter == m_moveValues.Length)
		{
			// The fans card is always last: it swaps the two buttons and posts the partner
			// response once the weekly score parameter has been set to the fans increase.
			AddFansCard(m_fansIncrease);
            m_fastForwardButton.SetActive(false);
            m_nextSceneButton.SetActive(true);

            AkSoundEngine.SetRTPCValue("WeeklyScore", m_fansIncrease);
            AkSoundEngine.PostEvent("Partner_response", WwiseAudioEvent.DefaultSoundObject);

			needNewCard = true;
		}
		
		if (needNewCard)
		{
			// Reset timer
			m_cardTimer = 0;

            // Check index before warping to go left
            ScrollRectCustomisation rectShifter = m_panelHanger.GetComponent<ScrollRectCustomisation>();
            // For any card after the first, the scroller snaps to the previous index with zero
            // duration, so the timed warp below moves from there. With a time of 0 only the direct
            // warp runs.
            if (m_cardCounter != 0 && time > 0.0f)
                rectShifter.WarpToIndex(m_cardCounter - 1, 0.0f);

            // Increment the index and track the one that needs focussing
            rectShifter.WarpToIndex(m_cardCounter, time);

			// Shift counter to next pos
			++m_cardCounter;
		}
	}

    /// <summary>
    /// For both training loop types this sets every move's new level and slider, and the fans
    /// increase, to 0. Other loop types leave the fields at their defaults, which are also 0. It
    /// uses the same objective list as Start, so the counts match m_moveValues.
    /// </summary>
    void UpdateMoveConfidence ()
    {
        switch (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType)
        {
            case GameManager.CoreLoopTypeEnum.SingleMoveTraining:
            case GameManager.CoreLoopTypeEnum.FullDanceTraining:
                List<DanceScript.MoveType> moveTypes = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType].m_moves;
                for (int i = 0; i < moveTypes.Count; ++i)
                {
                    m_moveValues[i].m_newLevel = 0;
                    m_moveValues[i].m_newSlider = 0;
                }
                m_fansIncrease = 0;
                break;
            default:
                break;
        }
    }

	/// <summary>
	/// Adds a new move card.
	/// </summary>
	void AddMoveCard (DanceScript.MoveType moveType, int confidence, float sliderValue, int imageIndex)
	{
        // DebugKickstart makes sure this data is set before Start creates any cards.
        CoreLoopScoreData scoreData = BRIBERO.Singleton<GameManager>.Instance.m_coreLoopScoreData;

		DanceMoveCardScript newCardAsComponent = Instantiate (m_referencePanel);
		GameObject newCard = newCardAsComponent.gameObject;
		newCard.SetActive(true);
		// Passing false keeps the clone's local layout values, so it fits the panel rather than
		// keeping its world position.
		newCard.transform.SetParent(m_panelHanger.transform, false);

		newCardAsComponent.m_moveText.text = DanceScript.DanceMoveToDanceMoveName(moveType);
		newCardAsComponent.m_currentLevel.text = confidence.ToString();
		newCardAsComponent.m_subStat.value = sliderValue;

        // imageIndex is the card's position, so m_tileImages needs at least as many sprites as
        // there are moves.
        newCardAsComponent.m_tileImage.overrideSprite = m_tileImages[imageIndex];

        int matchedTiles = scoreData.m_tileMatchesByColour[imageIndex];
        int bonusMatchedTiles = scoreData.m_tileMatchesByColourBonusTime[imageIndex];

        // The shown count is normal plus bonus-time matches; for example, 4 and 2 show "6".
        newCardAsComponent.m_tileCountText.text = (matchedTiles + bonusMatchedTiles).ToString();
	}
	
	void AddFansCard (int fansIncrease)
	{
		ResultsFansScript newCardAsComponent = Instantiate (m_referenceFans);
		GameObject newCard = newCardAsComponent.gameObject;
		newCard.SetActive(true);
		newCard.transform.SetParent(m_panelHanger.transform, false);
		
		newCardAsComponent.m_newFansText.text = fansIncrease.ToString();
	}

    // Called from editor for skip cards button
    public void FastForwardCards()
    {
        // A huge timer makes the next Update add a card at once. Because NewCard resets the timer,
        // each call brings forward only one card.
        m_cardTimer = 100000.0f;
    }
}
