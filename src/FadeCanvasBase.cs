/*
 * Drives a 0-to-1 fade value over time and leaves how that value is shown to subclasses through
 * ApplyFade. FadeCanvasIn and FadeCanvasOut read m_state to decide whether to ignore the request,
 * start a fade coroutine, or stop the running one and start the opposite. Each coroutine steps
 * m_currentValue every frame, calls ApplyFade, and at the end sets the final state and invokes its
 * UnityEvent. With m_autoEnable set, the coroutines also switch the canvas GameObject's active
 * flag and blocksRaycasts.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;
using BRIBERO;

public abstract class FadeCanvasBase : MonoBehaviour
{
	/// <summary>
	/// FadingInWithGUI marks a fade-in that has passed m_autoBlockFraction and already blocks
	/// raycasts; FadeCanvasIn and FadeCanvasOut treat it like FadingIn.
	/// </summary>
	public enum State
	{
		Off,
		FadingIn,
		FadingInWithGUI,
		On,
		FadingOut
	}
	
	[Tooltip("A canvas (with a CanvasGroup component)")]
	[SerializeField] protected CanvasGroup m_canvasGroup;

	[SerializeField]
	[Tooltip("Time in seconds for the fade")]
	protected float m_timeForFade = 0.25f;

	[SerializeField]
	[Tooltip("0.0f = Start off faded out")]
	protected float m_currentValue;

	[Tooltip("Should the fade automatically SetActive() and set/clear blocksRaycasts?")]
	[SerializeField] protected bool m_autoEnable = true;

	[Tooltip("Fade-in point at which the canvas blocks raycasts, if autoEnable is set (0 = immediately, 1 = when fully faded in)")]
	[SerializeField] [Range(0.0f, 1.0f)] private float m_autoBlockFraction = 0.5f;

	[Tooltip("Events to run when fully faded in")]
	[SerializeField] protected UnityEvent m_fadedInEvent;

	[SerializeField]
	[Tooltip("Events to run when fully faded out")]
	protected UnityEvent m_fadedOutEvent;


	/// <summary>
	/// Starts as Off, the enum default; Start moves it to On only when m_currentValue is already 1
	/// or more.
	/// </summary>
	protected State m_state;
	protected float m_timeSpentFading;

	/// <summary>
	/// Kept so that a running fade can be stopped when the opposite fade is requested.
	/// </summary>
	private IEnumerator m_fadeRoutine;

	private void Start ()
	{
		ApplyFade();

		// A canvas starting at exactly 0 is hidden and stops catching input; a value between 0 and
		// 1 leaves the state Off, so FadeCanvasIn later restarts the fade from 0.
		if (m_currentValue == 0.0f && m_autoEnable)
		{
			m_canvasGroup.blocksRaycasts = false;
			m_canvasGroup.gameObject.SetActive(false);
		}
		else if (m_currentValue >= 1.0f)
		{
			m_state = State.On;
		}
	}

	protected abstract void ApplyFade();

	public void FadeCanvasOut()
	{
		switch (m_state)
		{
		case State.Off:
		case State.FadingOut:
			break;

		case State.FadingIn:
		case State.FadingInWithGUI:
			StopCoroutine(m_fadeRoutine);
			m_fadeRoutine = FadeOutCoroutine();
			StartCoroutine(m_fadeRoutine);
			break;

		case State.On:
			m_fadeRoutine = FadeOutCoroutine();
			StartCoroutine(m_fadeRoutine);
			break;
		}
	}

	public void FadeCanvasIn()
	{
		switch (m_state)
		{
		case State.FadingIn:
		case State.FadingInWithGUI:
		case State.On:
			break;

		case State.FadingOut:
			StopCoroutine(m_fadeRoutine);
			m_fadeRoutine = FadeInCoroutine();
			StartCoroutine(m_fadeRoutine);
			break;

		case State.Off:
			m_fadeRoutine = FadeInCoroutine();
			StartCoroutine(m_fadeRoutine);
			break;
		}
	}


	private IEnumerator FadeOutCoroutine()
	{
		m_state = State.FadingOut;
		m_timeSpentFading = 0.0f;

		if (m_autoEnable)
		{
			m_canvasGroup.blocksRaycasts = false;
		}

		while (m_currentValue > 0.0f)
		{
			// Mathf.Lerp clamps its t, so once the elapsed time reaches m_timeForFade the value
			// lands exactly on 0 and the loop ends. Example: a 0.25 s fade at 0.1 s per frame
			// gives 0.6, 0.2, then 0 on the third frame.
			m_timeSpentFading += Singleton<BRIBERO.Time>.Instance.UnscaledDeltaTime;

			float lerpTime = m_timeSpentFading / m_timeForFade;

			m_currentValue = Mathf.Lerp(1.0f, 0.0f, lerpTime);

			ApplyFade();

			yield return null;
		}

		ApplyFade();

		if (m_autoEnable)
		{
			m_canvasGroup.gameObject.SetActive(false);
		}

		m_state = State.Off;

		if (m_fadedOutEvent != null)
		{
			m_fadedOutEvent.Invoke();
		}
	}

	private IEnumerator FadeInCoroutine()
	{
		m_state = State.FadingIn;
		m_timeSpentFading = 0.0f;

		if (m_autoEnable)
		{
			m_canvasGroup.blocksRaycasts = false;
			m_canvasGroup.gameObject.SetActive(true);
		}

		while (m_currentValue < 1.0f)
		{
			m_timeSpentFading += Singleton<BRIBERO.Time>.Instance.UnscaledDeltaTime;

			float lerpTime = m_timeSpentFading / m_timeForFade;

			m_currentValue = Mathf.Lerp(0.0f, 1.0f, lerpTime);

			ApplyFade();

			if (m_autoEnable)
			{
				// Example: with a 0.25 s fade and fraction 0.5, raycasts are blocked once 0.125 s
				// have passed; the state change makes this happen only once per fade-in.
				if (m_state == State.FadingIn && lerpTime >= m_autoBlockFraction)
				{
					m_state = State.FadingInWithGUI;
					m_canvasGroup.blocksRaycasts = true;
				}
			}

			yield return null;
		}

		ApplyFade();

		if (m_autoEnable)
		{
			m_canvasGroup.blocksRaycasts = true;
		}

		// The state is set before the event, so a handler that calls FadeCanvasIn or FadeCanvasOut
		// sees the finished fade.
		m_state = State.On;

		if (m_fadedInEvent != null)
		{
			m_fadedInEvent.Invoke();
		}
	}
}
