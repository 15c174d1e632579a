/*
 * Drives the dilemma screen for whichever instance DilemmaManager marked active. Awake picks a
 * dilemma from the core or red data set, and Start then shows either the question with its choice
 * buttons or the delayed result of an earlier choice. The click handlers record the choice through
 * the manager and apply an immediate result at once. A coroutine waits for the profile sync and
 * the leaderboard to go idle before showing the button that leaves the screen.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Picks a dilemma in Awake unless the player already chose, then sets up buttons in Start based
/// on whether the player already chose.
/// </summary>
public class DilemmaScreenScript : MonoBehaviour 
{
	public DilemmaData m_coreLoopDilemmaData;
	public DilemmaData m_redRoomDilemmaData;
	
	public string m_defaultSceneName;
		
	public Button m_choiceAButton;
	public Button m_choiceBButton;
	public Button m_noChoiceButton;
	public Button m_waitForFriendsButton;
	public Button m_okayButton;
	public Button m_comebackLaterButton;
	public Button m_microgameButton;

	public Text m_dilemmaText;

	public GameObject m_dilemmaResultContainer;
	public Text m_dilemmaResultText;

	/// <summary>
	/// True when Start showed a result from an earlier visit; OkPressed then resets the instance so
	/// a new dilemma is picked next time.
	/// </summary>
	private bool m_delayedResult;

	[Zenject.Inject]
	private PlayerProfile m_playerProfile;

	[Zenject.Inject]
	private GalvodorApiLeaderboard m_galvodorApiLeaderboard;
	
	private void Awake()
	{
		// A choice already made keeps its dilemma, so that Start shows its delayed result.
		if(DilemmaManager.Instance.ActiveDilemma.PlayerDilemmaChoiceMade != DilemmaInstance.PlayerDilemmaChoice.NotChosenYet)
		{
			return;
		}

		// Any source other than CoreLoop draws from the red room set.
		if(DilemmaManager.Instance.ActiveDilemma.m_source == Dilemma.DilemmaSource.CoreLoop)
		{
			ChooseDilemma(m_coreLoopDilemmaData);
		}
		else
		{
			ChooseDilemma(m_redRoomDilemmaData);
		}
	}

	// Use this for initialization
	private void Start () 
	{
		// Read in Start rather than Awake so it sees the dilemma that Awake may have just stored.
		Dilemma chosenDilemma = DilemmaManager.Instance.ActiveDilemma.m_dailyDilemma;

		//turn off all different buttons, they will be turned on later.
		m_dilemmaText.gameObject.SetActive(false);
		m_choiceAButton.gameObject.SetActive(false);
		m_choiceBButton.gameObject.SetActive(false);
		m_noChoiceButton.gameObject.SetActive(false);
		m_dilemmaResultText.gameObject.SetActive(false);
		m_dilemmaResultContainer.SetActive(false);
		
		//choose depending on if its giving an immediate result or delayed result
		switch(DilemmaManager.Instance.ActiveDilemma.PlayerDilemmaChoiceMade)
		{
		case DilemmaInstance.PlayerDilemmaChoice.NotChosenYet:
				
			m_dilemmaResultText.gameObject.SetActive(false);
			m_dilemmaResultContainer.SetActive(false);

			if(chosenDilemma != null)
			{
				// Record start time analytics
				if(m_playerProfile.AnalyticsInfo.DilemmaLastTime == 0)
				{
					// Only written while still zero, whereas DilemmaStartTime below is overwritten
					// on every showing.
					m_playerProfile.AnalyticsInfo.DilemmaLastTime = System.DateTime.UtcNow.GetUnixTimestamp();
				}
				m_playerProfile.AnalyticsInfo.DilemmaStartTime = System.DateTime.UtcNow.GetUnixTimestamp();

				m_dilemmaText.gameObject.SetActive(true);

				// One choice shows the single no-choice button. Two choices show A and B, each
				// enabled only if its cost can be paid. Any other count leaves every choice button
				// hidden.
				switch(chosenDilemma.m_choices.Count)
				{
				case 1:
					m_choiceAButton.gameObject.SetActive(false);
					m_choiceBButton.gameObject.SetActive(false);
					m_noChoiceButton.gameObject.SetActive(true);
					m_noChoiceButton.interactable = true;
					break;
				case 2:
					m_choiceAButton.gameObject.SetActive(true);
					m_choiceAButton.interactable = true;
					m_choiceBButton.gameObject.SetActive(true);
					m_choiceBButton.interactable = true;
					m_noChoiceButton.gameObject.SetActive(false);
					
					SetChoiceAvailable(chosenDilemma.m_choices[0], m_choiceAButton);
					SetChoiceAvailable(chosenDilemma.m_choices[1], m_choiceBButton);
					break;
				}
			}
			
			m_delayedResult = false;
			break;
		// Any earlier choice means this visit only shows the delayed result, whichever button it
		// was.
		case DilemmaInstance.PlayerDilemmaChoice.ButtonA:
		case DilemmaInstance.PlayerDilemmaChoice.NoChoice:
			DelayedResultCommonSetup();
			m_delayedResult = true;
			break;
		case DilemmaInstance.PlayerDilemmaChoice.ButtonB:
			DelayedResultCommonSetup();
			m_delayedResult = true;
			break;
		default:
			break;
		}
	}

	// Update is called once per frame
	private void Update () 
	{
		// Energy costs are rechecked every frame so a button turns on once enough energy exists;
		// other costs are only checked in Start.
		Dilemma chosenDilemma = DilemmaManager.Instance.ActiveDilemma.m_dailyDilemma;

		//check to see if cost has been met.
		if(m_choiceAButton.IsActive() && chosenDilemma.m_choices[0].m_cost == Dilemma.ChoiceCostType.Energy)
		{
			SetChoiceAvailable(chosenDilemma.m_choices[0], m_choiceAButton);
		}
		// The count check keeps a one-choice dilemma from indexing a missing second choice.
		if(m_choiceBButton.IsActive() && chosenDilemma.m_choices.Count > 1 && chosenDilemma.m_choices[1].m_cost == Dilemma.ChoiceCostType.Energy)
		{
			SetChoiceAvailable(chosenDilemma.m_choices[1], m_choiceBButton);
		}
	}

	private void SetChoiceAvailable(Dilemma.Choice choice, Button button)
	{
		// Cost types other than Fans and Energy leave the button enabled. For example, a Fans cost
		// of 50 with 40 fans disables it, while exactly 50 keeps it on.
		bool buttonAvailable = true;

		switch(choice.m_cost)
		{
		case Dilemma.ChoiceCostType.Nothing:
			break;
		case Dilemma.ChoiceCostType.Fans:
			if(m_playerProfile.Fans < choice.m_amount)
			{
				buttonAvailable = false;
			}
			break;
		case Dilemma.ChoiceCostType.Energy:
			if(m_playerProfile.Energy < choice.m_amount)
			{
				buttonAvailable = false;
			}
			break;
		}

		button.interactable = buttonAvailable;
	}

	/// <summary>
	/// Applies the stored result through the active instance when the screen reopens after a
	/// delayed choice.
	/// </summary>
	private void DelayedResultCommonSetup()
	{
		m_dilemmaResultText.gameObject.SetActive(true);
		m_dilemmaResultContainer.SetActive(true);

		m_okayButton.gameObject.SetActive(true);
		m_choiceAButton.gameObject.SetActive(false);
		m_choiceBButton.gameObject.SetActive(false);
		m_noChoiceButton.gameObject.SetActive(false);
		m_dilemmaText.gameObject.SetActive(false);
		m_waitForFriendsButton.gameObject.SetActive(false);

		//call the DilemmaManager function
		DilemmaManager.Instance.ApplyDelayedResult();
	}

	//return a text string depending on choice index. 0, 1 is A or 2.
	private string GetChoiceResult(int choiceIndex)
	{
		Dilemma chosenDilemma = DilemmaManager.Instance.ActiveDilemma.m_dailyDilemma;
		if(chosenDilemma == null)
		{
			return "No Dilemma Result Found";
		}

		Dilemma.Choice daChosenChoice = chosenDilemma.m_choices[choiceIndex];
		// PlayerDilemmaResult indexes this choice's result list, so it must be within that list's
		// range.
		int chosenResult = DilemmaManager.Instance.ActiveDilemma.PlayerDilemmaResult;
		return daChosenChoice.m_results[chosenResult].m_text;
	}

	public void OnChoiceAClicked()
	{
		// Both buttons are locked at once so a second click cannot record another choice.
		m_choiceAButton.interactable = false;
		m_choiceBButton.interactable = false;
		m_waitForFriendsButton.gameObject.SetActive(false);

		// Index 0 is the first choice. Its randomiser type decides whether the result is applied
		// now, later or after a microgame.
		Dilemma.ChoiceRandomiserType randomiserType = DilemmaManager.Instance.DetermineRandomiserType(0);

		// delayResult is true exactly when the type is RandomNumberDelayed.
		DilemmaManager.Instance.SetPlayerDilemmaChoice(DilemmaInstance.PlayerDilemmaChoice.ButtonA, randomiserType == Dilemma.ChoiceRandomiserType.RandomNumberDelayed);

		// Only RandomNumber results are applied here; delayed ones wait for a later visit, where
		// Start applies them.
		if(randomiserType == Dilemma.ChoiceRandomiserType.RandomNumber)
		{
			m_dilemmaResultText.gameObject.SetActive(true);
			m_dilemmaResultContainer.SetActive(true);

			//call the DilemmaManager function
			DilemmaManager.Instance.ApplyResult();
		}

		StartCoroutine(ShowOkOrLaterButton(randomiserType));
	}
	
	public void OnChoiceBClicked()
	{
		m_choiceAButton.interactable = false;
		m_choiceBButton.interactable = false;
		m_waitForFriendsButton.gameObject.SetActive(false);

		// Same flow as choice A, with the second choice at index 1.
		Dilemma.ChoiceRandomiserType randomiserType = DilemmaManager.Instance.DetermineRandomiserType(1);

		DilemmaManager.Instance.SetPlayerDilemmaChoice(DilemmaInstance.PlayerDilemmaChoice.ButtonB, randomiserType == Dilemma.ChoiceRandomiserType.RandomNumberDelayed);

		if(randomiserType == Dilemma.ChoiceRandomiserType.RandomNumber)
		{
			m_dilemmaResultText.gameObject.SetActive(true);
			m_dilemmaResultContainer.SetActive(true);

			//call the DilemmaManager function
			DilemmaManager.Instance.ApplyResult();
		}

		StartCoroutine(ShowOkOrLaterButton(randomiserType));
	}
	
	public void OnNoChoiceClicked()
	{
		m_noChoiceButton.interactable = false;
		m_waitForFriendsButton.gameObject.SetActive(false);
		// The single choice sits at index 0, as with button A.
		Dilemma.ChoiceRandomiserType randomiserType = DilemmaManager.Instance.DetermineRandomiserType(0);

		DilemmaManager.Instance.SetPlayerDilemmaChoice(DilemmaInstance.PlayerDilemmaChoice.NoChoice, randomiserType == Dilemma.ChoiceRandomiserType.RandomNumberDelayed);

		if(randomiserType == Dilemma.ChoiceRandomiserType.RandomNumber)
		{
			m_dilemmaResultText.gameObject.SetActive(true);
			m_dilemmaResultContainer.SetActive(true);

			//call the DilemmaManager function
			DilemmaManager.Instance.ApplyResult();
		}

		StartCoroutine(ShowOkOrLaterButton(randomiserType));
	}

	public IEnumerator ShowOkOrLaterButton(Dilemma.ChoiceRandomiserType randomiserType)
	{
		// Polls once per frame until the profile stops syncing and the leaderboard is no longer
		// busy, so the exit button appears only after both finish.
		while(m_playerProfile.Syncing ||
			m_galvodorApiLeaderboard.Busy)
		{
			yield return null;
		}

		// Everything is done, show the buttons and leave the dilemma screen
		switch(randomiserType)
		{
		case Dilemma.ChoiceRandomiserType.Microgame:
			m_microgameButton.gameObject.SetActive(true);
			break;
		case Dilemma.ChoiceRandomiserType.RandomNumberDelayed:
			m_comebackLaterButton.gameObject.SetActive(true);
			break;
		// Any type not listed also gets the okay button.
		case Dilemma.ChoiceRandomiserType.RandomNumber:
		default:
			m_okayButton.gameObject.SetActive(true);
			break;
		}
	}

	public void OkPressed()
	{	
		// After a delayed result, both player and game states go back to NotChosenYet so the next
		// visit picks a new dilemma in Awake.
		if (m_delayedResult) 
		{
			DilemmaManager.Instance.ActiveDilemma.PlayerDilemmaChoiceMade = DilemmaInstance.PlayerDilemmaChoice.NotChosenYet;
			DilemmaManager.Instance.ActiveDilemma.GameDilemmaState = DilemmaInstance.GameDilemmaStateEnum.NotChosenYet;
		}
		
		// Counts one resolved dilemma on every press, whether the result was delayed or immediate.
		DailyChallengeManager.Progress(DailyChallengeEntries.Challenge.ResolveDilemmas, 1);
	}
	
	private void ChooseDilemma(DilemmaData dilemmaData)
	{
		// Get bitfield of our current rank
		int localRankMask;
		// Rank index 0 to 4 maps to flags E to A; any other index allows all five ranks.
		switch (FansManager.Instance.GetCurrentRank().m_index)
		{
		case 0: localRankMask = (int) Dilemma.RankFlags.E; break;
		case 1: localRankMask = (int) Dilemma.RankFlags.D; break;
		case 2: localRankMask = (int) Dilemma.RankFlags.C; break;
		case 3: localRankMask = (int) Dilemma.RankFlags.B; break;
		case 4: localRankMask = (int) Dilemma.RankFlags.A; break;
		default: localRankMask = (int) (Dilemma.RankFlags.E|Dilemma.RankFlags.D|Dilemma.RankFlags.C|Dilemma.RankFlags.B|Dilemma.RankFlags.A); break;
		}
		
		// Fixed territory mask: only dilemmas whose territory flags contain the bit with value 2
		// pass.
		int localTerrMask = 2;
		
		// Filter based on territory and reputation

		System.Collections.Generic.List<Dilemma> dilemmaList = dilemmaData.GetContainer().m_dilemmas;
		// Matching indices are packed at the front of this array, and iValid counts them.
		int[] aValidIndicies = new int[dilemmaList.Count];

		int iValid = 0;
		for (int i = 0; i < dilemmaList.Count; ++i)
		{	
			Dilemma dilemma = dilemmaList[i];
			
			bool isValidTerritory = false;
			bool isValidRank = false;
			if ((((int) dilemma.m_territories) & localTerrMask) != 0) isValidTerritory = true;
			if ((((int) dilemma.m_rankFilter) & localRankMask) != 0) isValidRank = true;
			
			if (isValidTerritory == true && isValidRank == true)
			{
				aValidIndicies[iValid] = i;
				++iValid;
			}
		}
		
		// Picks uniformly among the first iValid entries: with 3 matches, iRand is 0, 1 or 2.
		int iRand = Random.Range(0, iValid);
		int iSelectedDilemma = aValidIndicies[iRand];
		Dilemma chosenDilemma = dilemmaList[iSelectedDilemma];
		
		// Marks the instance as chosen by the game but not yet by the player, the state that
		// DilemmaButtonOnMap offers first.
		DilemmaManager.Instance.ActiveDilemma.GameDilemmaState = DilemmaInstance.GameDilemmaStateEnum.GameChosenPlayerNot;
		DilemmaManager.Instance.ActiveDilemma.GameDilemmaChoice = DilemmaInstance.GameDilemmaChoiceEnum.Chosen;
		DilemmaManager.Instance.ActiveDilemma.m_dailyDilemma = chosenDilemma;
		DilemmaManager.Instance.ActiveDilemma.PlayerDilemmaChoiceMade = DilemmaInstance.PlayerDilemmaChoice.NotChosenYet;
		DilemmaManager.Instance.ActiveDilemma.ForceDilemmaRandomiserType = dilemmaData.GetContainer().m_forceRandomiserType;

		DilemmaManager.Instance.ActiveDilemma.WonMicrogame = false;

		// A dilemma without its own scene name uses the screen's default.
		if(chosenDilemma.m_sceneName != null && chosenDilemma.m_sceneName.Length > 0)
		{
			DilemmaManager.Instance.ActiveDilemma.DilemmaSceneName = chosenDilemma.m_sceneName; 
		}
		else
		{
			DilemmaManager.Instance.ActiveDilemma.DilemmaSceneName = m_defaultSceneName;
		}
	}
}
