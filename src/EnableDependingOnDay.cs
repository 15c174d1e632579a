/*
 * Shows or hides its GameObject according to the current day. On Start it subscribes to game
 * manager events and checks once, then checks again on every DayHasChanged event. The object is
 * active if today's local weekday is in m_enabledOnDays or any listed day type matches the game
 * manager's current state, and inactive otherwise, including when both arrays are null or empty. A
 * forced show overrides these checks until it is turned off.
 */
using System;
using UnityEngine;

public class EnableDependingOnDay : MonoBehaviour
{
	public enum DaysByType
	{
		TrainingFirstDay,
		TrainingOtherDay,
		TVShowDay,
		TrainingDay,
		FullDanceTrainingDay,
	}

	public DayOfWeek[] m_enabledOnDays;
	public DaysByType[] m_enabledOnDayTypes;

	private bool m_forceShow;

	/// <summary>
	/// Start runs only once the object is first active, so an object that begins inactive never
	/// subscribes and never checks itself.
	/// </summary>
	private void Start()
	{
		GameManager.Instance.m_eventManager.Subscribe(HandleGameManagerEvent);
		CheckAndSetActive();
	}

	private void OnDestroy()
	{
		if (GameManager.Instance != null && GameManager.Instance.m_eventManager != null)
		{
			GameManager.Instance.m_eventManager.Unsubscribe(HandleGameManagerEvent);
		}
	}

	/// <summary>
	/// Passing true shows the object and holds it against day checks. Passing false hides it at
	/// once and leaves the next DayHasChanged event to decide again, rather than checking now.
	/// </summary>
	public void EnableForceShow(bool enable)
	{
		m_forceShow = enable;
		gameObject.SetActive(enable);
	}

	private void HandleGameManagerEvent(MonoBehaviour eventSource, EventManager.EventPayload eventArgs)
	{
		switch (eventArgs.Event)
		{
		case EventManager.EventType.DayHasChanged:
			{
				CheckAndSetActive();
			}
			break;
		}
	}

	private void CheckAndSetActive()
	{
		if (m_forceShow)
		{
			return;
		}

		bool enabled = false;
		DayOfWeek dayToUse;

		DateTime now;
		now = GameManager.GetCurrentTime();
		// The weekday comes from the local-time view of GameManager's current time, and the same
		// weekday is passed to IsFirstDayOfRound below.
		dayToUse = now.ToLocalTime().DayOfWeek;

		if (m_enabledOnDays != null) {
			for (int i = 0; i < m_enabledOnDays.Length; ++i) {
				if (m_enabledOnDays [i] == dayToUse) {
					enabled = true;
					break;
				}
			}
		}

		if (m_enabledOnDayTypes != null)
		{
			// Stops as soon as enabled is set, whether by a weekday match above or by an earlier
			// day type in this loop.
			for (int i = 0; i < m_enabledOnDayTypes.Length && !enabled;++i )
			{
				switch (m_enabledOnDayTypes[i])
				{
				case DaysByType.TrainingFirstDay:
					{
						if (GameManager.Instance.IsFirstDayOfRound(dayToUse))
						{
							enabled = true;
						}
					}
					break;
				case DaysByType.FullDanceTrainingDay:
					{
						if (GameManager.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceTraining)
						{
							enabled = true;
						}
					}
					break;
				case DaysByType.TVShowDay:
					{
						if (GameManager.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceShow)
						{
							enabled = true;
						}
					}
					break;
				case DaysByType.TrainingDay:
					{
						if (GameManager.Instance.DayType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
						{
							enabled = true;
						}
					}
					break;
				case DaysByType.TrainingOtherDay:
					{
						if (
							(!GameManager.Instance.IsFirstDayOfRound(dayToUse)) &&
							(GameManager.Instance.DayType == GameManager.CoreLoopTypeEnum.SingleMoveTraining)
							)
						{
							enabled = true;
						}
					}
					break;
				}
			}
		}

		gameObject.SetActive(enabled);
	}
}
