/*
 * Invoke fires m_events only when the game manager's core loop type matches the chosen condition,
 * or, with m_not set, only when it does not. Training maps to single-move training, rehearsal to
 * full-dance training, and live show to full-dance show. For example, IsLiveShow with m_not fires
 * in both training modes.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventsDependingOnCondition : MonoBehaviour
{
	public enum Condition
	{
		IsTraining,
		IsRehearsal,
		IsLiveShow
	}

	public Condition m_condition;
	public bool m_not;
	public UnityEvent m_events;

	public void Invoke()
	{
		bool doInvoke = false;
		switch (m_condition)
		{
		case Condition.IsTraining:
			{
				doInvoke = GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.SingleMoveTraining;
			}
			break;
		case Condition.IsRehearsal:
			{
				doInvoke = GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining;
			}
			break;
		case Condition.IsLiveShow:
			{
				doInvoke = GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow;
			}
			break;
		}

		if (m_not)
		{
			doInvoke = !doInvoke;
		}

		if (doInvoke && m_events != null)
		{
			m_events.Invoke();
		}
	}
}
