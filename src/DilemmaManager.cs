/*
 * Tracks the day's dilemmas and decides which one the map offers next. StartOfNewDay must run
 * first each day. It creates one DilemmaInstance per source on first use, reads the weekday flags,
 * rolls the loop counters and tells each instance whether it fires today. DilemmaButtonOnMap and
 * DilemmaResultButtonOnMap pick an instance and store it in ActiveDilemma. The choice and result
 * methods all forward to that stored instance, so they rely on one of those pickers having run.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenject;

public class DilemmaManager : BRIBERO.Singleton<DilemmaManager> {
	public DilemmaParameters m_dilemmaParameters;
	/// <summary>
	/// Keyed by source. StartOfNewDay fills the CoreLoop and RedroomNPC entries, which the
	/// map-button methods then index directly and would throw on if they were absent.
	/// </summary>
	public Dictionary<Dilemma.DilemmaSource, DilemmaInstance> m_activeDilemmas = new Dictionary<Dilemma.DilemmaSource, DilemmaInstance>();
	
	public DilemmaInstance ActiveDilemma { get; set; }
	
	public int CoreLoopsTillCoreDilemma { get; set; }
	public int CoreLoopsTillRedDilemma { get; set; }
	public int DaysTillRedDilemma { get; set; }
	public bool RedDilemmaToday { get; set; }
	
	public void StartOfNewDay()
	{
		GameObject parametersObject = GameObject.Find("DilemmaParameters");
		// Without the scene object the whole day setup is skipped, so the counters and instances
		// keep yesterday's values.
		if(parametersObject == null)
		{
			return;
		}
		
		m_dilemmaParameters = parametersObject.GetComponent<DilemmaParameters>();
		
		// CoreLoop
		if(m_activeDilemmas.ContainsKey(Dilemma.DilemmaSource.CoreLoop) == false)
		{
			DilemmaInstance dilemmaInstance = new DilemmaInstance();
			GlobalCompositionRoot.Instance.Container.Inject(dilemmaInstance);
			
			m_activeDilemmas.Add(Dilemma.DilemmaSource.CoreLoop, dilemmaInstance);
			m_activeDilemmas[Dilemma.DilemmaSource.CoreLoop].m_source = Dilemma.DilemmaSource.CoreLoop;
		}
		
		// Red room NPC.
		if(m_activeDilemmas.ContainsKey(Dilemma.DilemmaSource.RedroomNPC) == false)
		{
			DilemmaInstance dilemmaInstance = new DilemmaInstance();
			GlobalCompositionRoot.Instance.Container.Inject(dilemmaInstance);
			
			m_activeDilemmas.Add(Dilemma.DilemmaSource.RedroomNPC, dilemmaInstance);
			m_activeDilemmas[Dilemma.DilemmaSource.RedroomNPC].m_source = Dilemma.DilemmaSource.RedroomNPC;
		}

		// get the day of the week
		int dayOfLoop = GameManager.Instance.GetLocalDayOfRound();

		// convert our enums into something we can use
		int dilemmaDays			= (int)m_dilemmaParameters.m_coreDilemmaDays;
		int redDilemmaDays		= (int)m_dilemmaParameters.m_redDilemmaDays;

		// Check if the dilemma is happening today
		bool coreDilemmaToday = (dilemmaDays	 & (1 << dayOfLoop)) != 0;
		// A flagged day still gives no red dilemma while the cooldown is above zero. Any day
		// without a red dilemma counts the cooldown down, so a cooldown of 1 reaches 0 and the
		// next flagged day can fire.
		RedDilemmaToday = (redDilemmaDays & (1 << dayOfLoop)) != 0 && DaysTillRedDilemma == 0;

		// Set the counter that will decide when it occurs
		CoreLoopsTillCoreDilemma = Random.Range(m_dilemmaParameters.m_minCoreLoopsBeforeCoreDilemma, m_dilemmaParameters.m_maxCoreLoopsBeforeCoreDilemma + 1);
		
		if(RedDilemmaToday)
		{
			// Random.Range on ints excludes its upper bound, hence the + 1 here and for the core
			// count above: min 2 and max 4 give 2, 3 or 4.
			CoreLoopsTillRedDilemma = Random.Range(m_dilemmaParameters.m_minCoreLoopsBeforeRedDilemma, m_dilemmaParameters.m_maxCoreLoopsBeforeRedDilemma + 1);
		}
		else if(DaysTillRedDilemma > 0)
		{
			//decrement the days tillred dilemma counter
			DaysTillRedDilemma -= 1;
		}
		
		//tell the dilemmas its a new day.
		m_activeDilemmas[Dilemma.DilemmaSource.CoreLoop].StartOfNewDay(coreDilemmaToday);
		m_activeDilemmas[Dilemma.DilemmaSource.RedroomNPC].StartOfNewDay(RedDilemmaToday);
	}
	
	public void SetPlayerDilemmaChoice(DilemmaInstance.PlayerDilemmaChoice playerDilemmaChoice, bool delayResult)
	{
		// Needs ActiveDilemma set by one of the map-button methods.
		ActiveDilemma.SetPlayerDilemmaChoice(playerDilemmaChoice, delayResult);
		
		if(ActiveDilemma.m_source == Dilemma.DilemmaSource.RedroomNPC)
		{
			// Choosing on a red dilemma restarts the cooldown, with both bounds possible;
			// StartOfNewDay counts it down.
			DaysTillRedDilemma = Random.Range(m_dilemmaParameters.m_minDaysBeftweenRedDilemmas, m_dilemmaParameters.m_maxDaysBeftweenRedDilemmas + 1);
		}
	}

	public Dilemma.Choice.Result GetResult()
	{
		return ActiveDilemma.GetResult();
	}

	public void ApplyDelayedResult()
	{
		ActiveDilemma.ApplyDelayedResult();
	}

	public void ApplyResult()
	{
		ActiveDilemma.ApplyResult();
	}

	public Dilemma.ChoiceRandomiserType DetermineRandomiserType(int choiceIndex)
	{
		return ActiveDilemma.DetermineRandomiserType(choiceIndex);
	}

	/// <summary>
	/// Order sets priority: a core dilemma waiting for the player wins over any red one, and None
	/// means nothing is on offer.
	/// </summary>
	public Dilemma.DilemmaSource DilemmaButtonOnMap()
	{
		//first check if the core dilemma hasnt been chosen.
		if(m_activeDilemmas[Dilemma.DilemmaSource.CoreLoop].GameDilemmaState == DilemmaInstance.GameDilemmaStateEnum.GameChosenPlayerNot)
		{
			ActiveDilemma = m_activeDilemmas[Dilemma.DilemmaSource.CoreLoop];
			return Dilemma.DilemmaSource.CoreLoop;
		}
		
		//now check if its red dilemma day.
		if(RedDilemmaToday && GameManager.Instance.CoreLoopsBegunToday == CoreLoopsTillRedDilemma
			&& m_activeDilemmas[Dilemma.DilemmaSource.RedroomNPC].GameDilemmaState == DilemmaInstance.GameDilemmaStateEnum.NotChosenYet)
		{
			// A fresh red dilemma appears only when the core loops begun today equal the rolled
			// count exactly, not after it.
			ActiveDilemma = m_activeDilemmas[Dilemma.DilemmaSource.RedroomNPC];
			return Dilemma.DilemmaSource.RedroomNPC;
		}

		// A red dilemma the game already picked but the player has not answered stays on offer
		// after that exact loop passes.
		if(m_activeDilemmas[Dilemma.DilemmaSource.RedroomNPC].GameDilemmaState == DilemmaInstance.GameDilemmaStateEnum.GameChosenPlayerNot)
		{
			ActiveDilemma = m_activeDilemmas[Dilemma.DilemmaSource.RedroomNPC];
			return Dilemma.DilemmaSource.RedroomNPC;
		}
		
		return Dilemma.DilemmaSource.None;
	}
	
	/// <summary>
	/// Core results are shown before red ones.
	/// </summary>
	public Dilemma.DilemmaSource DilemmaResultButtonOnMap()
	{
		//first check if the core dilemma has a result.
		if(m_activeDilemmas[Dilemma.DilemmaSource.CoreLoop].GameDilemmaState == DilemmaInstance.GameDilemmaStateEnum.PlayerChosenResultToday)
		{
			ActiveDilemma = m_activeDilemmas[Dilemma.DilemmaSource.CoreLoop];
			return Dilemma.DilemmaSource.CoreLoop;
		}
		
		if(m_activeDilemmas[Dilemma.DilemmaSource.RedroomNPC].GameDilemmaState == DilemmaInstance.GameDilemmaStateEnum.PlayerChosenResultToday)
		{
			ActiveDilemma = m_activeDilemmas[Dilemma.DilemmaSource.RedroomNPC];
			return Dilemma.DilemmaSource.RedroomNPC;
		}
		
		return Dilemma.DilemmaSource.None;
	}
}
