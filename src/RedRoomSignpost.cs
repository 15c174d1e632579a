using System.Collections.Generic;
using UnityEngine;
using BRIBERO;

/// <summary>
/// Controls the signpost in the core loop room which changes the text based on the current
/// core loop set. (training, rehearsal or live show)
/// </summary>
public class RedRoomSignpost : MonoBehaviour 
{
	[Zenject.Inject]
	private PlayerProfile m_playerProfile;

	[UnityEngine.SerializeField]
	private DynamicLocalize m_text;

	[UnityEngine.SerializeField]
	private List<string> m_training;

	[UnityEngine.SerializeField]
	private List<string> m_rehearsal;

	[UnityEngine.SerializeField]
	private List<string> m_liveShow;

	void OnEnable()
	{
		// Priority order: a live show on a full show day, then rehearsal once enough stars are
		// earned, otherwise training.
		if (m_playerProfile.ShowAvailable && Singleton<GameManager>.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceShow)
		{
			// Random.Range with ints excludes the upper bound; each list must not be empty.
			m_text.SetTerm(m_liveShow[UnityEngine.Random.Range(0, m_liveShow.Count)]);
		}
		else
		{
			if (m_playerProfile.Stars >= Singleton<GameManager>.Instance.CoreLoopStarsRequiredForRehearsal)
			{
				m_text.SetTerm(m_rehearsal[UnityEngine.Random.Range(0, m_rehearsal.Count)]);
			}
			else
			{
				m_text.SetTerm(m_training[UnityEngine.Random.Range(0, m_training.Count)]);
			}
		}
	}
}
