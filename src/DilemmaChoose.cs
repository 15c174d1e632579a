/*
 * On its first Update, picks a random dilemma from the core loop or red room data, depending on
 * the active dilemma's source. Candidates are filtered by the player's current rank and a fixed
 * territory bit. The choice and reset state are written into the shared DilemmaManager instance,
 * and then the dilemma's scene is loaded.
 */
using UnityEngine;
using BRIBERO;
using System;
using System.Collections.Generic;

/// <summary>
/// Chooses a dilemma from the dilemma data on scene start, updates the instance to match this choice and 
/// then moves on to the next screen.
/// </summary>

public class DilemmaChoose : MonoBehaviour
{
	public DilemmaData 	m_coreLoopDilemmaData;
	public DilemmaData 	m_redRoomDilemmaData;
	public string 		m_defaultSceneName;

	bool m_chosen;

	// Use this for initialization
	void Start()
	{
	}
	
	/// Update is called once per frame
	void Update()
	{
		// The flag limits selection and the scene switch to the first Update of this component.
		if (!m_chosen)
		{
			m_chosen = true;
			if (Singleton<DilemmaManager>.Instance.ActiveDilemma.m_source == Dilemma.DilemmaSource.CoreLoop)
			{
				ChooseDilemma(m_coreLoopDilemmaData);
			}
			else
			{
				ChooseDilemma(m_redRoomDilemmaData);
			}
			
			MoveToNextScreen();
		}
	}
	
	void ChooseDilemma(DilemmaData dilemmaData)
	{
		// Set up territory filter
		int betaTerritory = 2;

		// The territory value 2 is the TerritoryFlags.US bit. Rank index 0 to 4 maps to E to A,
		// and any other index allows all ranks. Example: index 2 gives C (4), and a dilemma
		// filtered C|B (12) passes because 12 & 4 = 4.
		int currentRankBitmap;
		int currentRankIndex = FansManager.Instance.GetCurrentRank().m_index;
		switch (currentRankIndex)
		{
		case 0: currentRankBitmap = (int)Dilemma.RankFlags.E; break;
		case 1: currentRankBitmap = (int)Dilemma.RankFlags.D; break;
		case 2: currentRankBitmap = (int)Dilemma.RankFlags.C; break;
		case 3: currentRankBitmap = (int)Dilemma.RankFlags.B; break;
		case 4: currentRankBitmap = (int)Dilemma.RankFlags.A; break;
		default: currentRankBitmap = (int)Dilemma.RankFlags.E|(int)Dilemma.RankFlags.D|(int)Dilemma.RankFlags.C|(int)Dilemma.RankFlags.B|(int)Dilemma.RankFlags.A; break;
		}

		List<Dilemma> dilemmaList = dilemmaData.GetContainer().m_dilemmas;
		// Indices of passing dilemmas are packed at the front of numberStorage, and
		// numberOfDilemmas counts them.
		int[] numberStorage = new int[dilemmaList.Count];
		int numberOfDilemmas = 0;
		for (int i = 0 ; i < dilemmaList.Count ; ++i)
		{

            Dilemma dilemma = dilemmaList[i];

			bool isTerritoryValid = ( (int)dilemma.m_territories & betaTerritory ) != 0 ? true : false;
			bool isRankValid = ( ((int)dilemma.m_rankFilter & currentRankBitmap) != 0 ) ? true : false;
			if (isTerritoryValid && isRankValid)
			{
				numberStorage[numberOfDilemmas] = i;
				numberOfDilemmas++;
			}
		}

		// Integer Random.Range excludes the upper bound, giving 0 to count-1. If none pass,
		// Range(0, 0) returns 0 and the zero-filled array selects the first dilemma.
		int randomNumber = UnityEngine.Random.Range(0, numberOfDilemmas);
		int chosenDilemmaIndex = numberStorage[randomNumber];
		Dilemma dailyDilemma = dilemmaList[chosenDilemmaIndex];
		Singleton<DilemmaManager>.Instance.ActiveDilemma.GameDilemmaState = DilemmaInstance.GameDilemmaStateEnum.GameChosenPlayerNot;
		Singleton<DilemmaManager>.Instance.ActiveDilemma.GameDilemmaChoice = DilemmaInstance.GameDilemmaChoiceEnum.Chosen;
		Singleton<DilemmaManager>.Instance.ActiveDilemma.m_dailyDilemma = dailyDilemma;
		Singleton<DilemmaManager>.Instance.ActiveDilemma.PlayerDilemmaChoiceMade = DilemmaInstance.PlayerDilemmaChoice.NotChosenYet;
		Singleton<DilemmaManager>.Instance.ActiveDilemma.ForceDilemmaRandomiserType = dilemmaData.GetContainer().m_forceRandomiserType;
		Singleton<DilemmaManager>.Instance.ActiveDilemma.WonMicrogame = false;
		// A null or empty scene name falls back to m_defaultSceneName.
		if(dailyDilemma.m_sceneName != null && dailyDilemma.m_sceneName.Length > 0)
		{
			Singleton<DilemmaManager>.Instance.ActiveDilemma.DilemmaSceneName = dailyDilemma.m_sceneName;
		}
		else
		{
			Singleton<DilemmaManager>.Instance.ActiveDilemma.DilemmaSceneName = m_defaultSceneName;
		}
	}

	void MoveToNextScreen()
	{
		// No scene switch happens without a ScenePackageManager.
		if (ScenePackageManager.Instance != null)
		{
			//Switch to the microgame
			ScenePackageManager.Instance.SwitchTo(Singleton<DilemmaManager>.Instance.ActiveDilemma.DilemmaSceneName);
		}
	}
}
