/*
 * Switches the wardrobe to a named tab by invoking the event of the first tab whose name matches;
 * the name is forced to FTUE while the tutorial checker object is active. When the game manager
 * asks to return to the costume designer, it also opens the clothing view filtered by the current
 * objective's dance type and hides the filter panel.
 */
using FullInspector;
using UnityEngine;
using Zenject;
using UnityEngine.Events;

public class WardrobeTabScript : BaseBehavior
{
	class WardrobeTabs
	{
		public UnityEvent showscript;
		public string name;
	}

	[Inject]
	Match3Objectives m_match3Objectives;

	[SerializeField]
	WardrobeTabs[] m_Tabs;

	[SerializeField]
	GameObject m_FTUEChecker;
	[SerializeField]
	WardrobeContentPopulator m_wardrobe;
	[SerializeField]
	GameObject m_filtersPanel;

	public void ActivateTabs(string thetab)
	{
		bool jumpdirectlyToClothing = BRIBERO.Singleton<GameManager>.Instance.RedRoomReturnToCostumeDesigner;


		bool exitflag = false;
		if (m_FTUEChecker != null)
		{
			if (m_FTUEChecker.activeInHierarchy)
			{
				thetab = "FTUE";
			}
		}

		foreach (var t in m_Tabs)
		{
			if (t.name == thetab)
			{
				exitflag = true;
				t.showscript.Invoke();
				break;
			}
		}

		if (jumpdirectlyToClothing)
		{
			// The dance type is read from the objective list for the current core loop type.
			DanceScript.DanceType objectiveDance = m_match3Objectives.m_objectiveLists[BRIBERO.Singleton<GameManager>.Instance.CoreLoopType].m_danceType;

			m_wardrobe.ShowClothing();
			m_wardrobe.FilterItems( (int)objectiveDance );
			m_filtersPanel.SetActive( false );
		}
	}
}
