/*
 * Watches the customised character's current clothes each frame. When their name changes,
 * including the first time clothes appear after the empty starting name, it records the time in
 * the analytics helper under Wardrobe Start Time and refreshes the dress labels through the
 * DressStringPopulator found in Start.
 */
using FullInspector;
using I2.Loc;
using UnityEngine;
using Zenject;

public class WardrobeUIManager : BaseBehavior
{
	[SerializeField]
	DressStringPopulator.DressLabels m_dressLabels;

	[SerializeField]
	CharacterCustomisation m_charCustomisation;

	public System.DateTime wardrobeStartTime;

	string m_lastName = string.Empty;
	DressStringPopulator m_populator;

	[Inject]
	AnalyticsHelper m_analyticsHelper;

	void Start()
	{
		m_populator = gameObject.GetComponent<DressStringPopulator>();
	}

	void Update()
	{
		if (m_charCustomisation != null &&
			m_charCustomisation.CurrentClothes != null
		    && m_charCustomisation.CurrentClothes.m_name != m_lastName)
		{
			wardrobeStartTime = System.DateTime.UtcNow;
			m_analyticsHelper.SetElementData ("Wardrobe Start Time", wardrobeStartTime);
			m_lastName = m_charCustomisation.CurrentClothes.m_name;
			m_populator.PerformLocalization(m_charCustomisation.m_currentCharacterInfo, m_charCustomisation.CurrentClothes, m_dressLabels, m_charCustomisation.GetClothingData());
		}
	}
}
