/*
 * Moves a camera along m_spline while it looks at the matching point on m_targetSpline. Both
 * positions come from one fraction from 0 to 1 of each path's length. Update reads touch input and
 * then advances the fraction in one of three modes: an eased move to a target (target locking),
 * momentum with damping and springy ends (smooth swipe), or a steady approach to a waypoint's
 * fraction (fixed points). A tracked object, when set, then overrides the fraction by snapping to
 * the nearest point on the target spline. SetOnSpline turns the fraction into camera and marker
 * positions.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using BRIBERO;

public class SwipeSplineCamera : MonoBehaviour
{
	public SplinePath m_spline;
	public SplinePath m_targetSpline;
	public GameObject m_camera;
	public GameObject m_targetMarker;
	public int m_initialPointIndex = 0;
	public float m_lerpFraction = 0.1f;
	public AnimationCurve m_targetSwitchCurve;

	public bool m_smoothSwipe = true;
	public float m_smoothSpeedScale = 0.2f;
	public float m_damping = 0.95f;
	public float m_bounceDistance = 0.5f;
	public float m_bounceSpring = 0.1f;
	public float m_targetSwitchTime = 0.5f;
	public bool m_allowSwiping = true;

	/// <summary>
	/// True while a smooth drag is moving the camera. It stops damping, and at touch end it stops
	/// the discrete waypoint step from firing.
	/// </summary>
	private bool m_smoothSwiping = true;

	private int m_targetPointIndex;
	private float m_targetPointFraction;
	private float m_currentPointFraction;
	private float m_startPointFraction;
	private bool m_targetLocking;
	private int m_swipeFinger;
	private float m_lastX;
	private float m_speed;
	private float m_targetTimeElapsed;
	/// <summary>
	/// Set by the CurrentFraction setter so that Start does not reset a position assigned before it
	/// runs.
	/// </summary>
	private bool m_positionSet;
	/// <summary>
	/// Sentinel finger index meaning no finger owns the swipe.
	/// </summary>
	private int m_invalidFinger = 1000;

	public GameObject m_trackThis;

	private void Start()
	{
		if (!m_positionSet)
		{
			m_targetPointIndex = m_initialPointIndex;
			if (m_targetSpline != null)
			{
				// A waypoint's fraction is its cumulative distance over the total. For example, 4
				// along a 20-unit path gives 0.2.
				m_targetPointFraction = m_targetSpline.GetPointDistance(m_targetPointIndex) / m_targetSpline.m_totalDistance;
			}
			m_currentPointFraction = m_targetPointFraction;
		}
		m_swipeFinger = m_invalidFinger;
	}

	private void Update()
	{
		if(m_allowSwiping)
        {
			UpdateInput();
		}
		else
		{
			// Turning swiping off ends any drag, so momentum damps out.
			m_smoothSwiping = false;
		}
		if (m_smoothSwipe)
		{
			if (m_targetLocking)
			{
				UpdateCameraPositionTargetLocking();
			}
			else
			{
				UpdateCameraPositionSmoothSwipe();
			}
		}
		else
		{
			UpdateCameraPositionFixedPoints();
		}

		if (m_trackThis != null && m_targetSpline != null)
		{
			// The tracked object is applied last, so each frame its fraction replaces whatever the
			// selected mode produced.
			var nearest = m_targetSpline.GetNearestDistance(m_trackThis.transform.position);
			m_currentPointFraction = nearest / m_targetSpline.m_totalDistance;
			m_targetPointFraction = m_currentPointFraction;
			m_startPointFraction = m_currentPointFraction;
			SetOnSpline(m_currentPointFraction);
		}
	}

	void UpdateInput()
	{
		// No input is read while there is no enabled EventSystem.
		if (UnityEngine.EventSystems.EventSystem.current == null || !UnityEngine.EventSystems.EventSystem.current.enabled)
		{
			return;
		}

		BRIBERO.TouchInfo[] touchInfo = BRIBERO.Input.ComputeTouchInfo();
		bool swipeInProgress = false;
		for (int i = 0; i < touchInfo.Length; i++)
		{
			switch (touchInfo[i].SwipePhase)
			{
			case TouchInfo.SwipePhaseEnum.LongEnoughToBeASwipe:
			case TouchInfo.SwipePhaseEnum.IsSwipeUp:
			case TouchInfo.SwipePhaseEnum.IsSwipeDown:
			case TouchInfo.SwipePhaseEnum.IsSwipeLeft:
			case TouchInfo.SwipePhaseEnum.IsSwipeRight:
				if (m_smoothSwipe)
				{
					SmoothSwipeInput(touchInfo[i]);
				}
				swipeInProgress = true;
				break;
			// Small swipes count as swiping only in smooth mode.
			case TouchInfo.SwipePhaseEnum.SmallSwipe:
				if (m_smoothSwipe)
				{
					swipeInProgress = true;
					SmoothSwipeInput(touchInfo[i]);
				}
				break;
			}
			// When a touch ends after a smooth drag, the drag simply stops. Otherwise a right
			// swipe steps to the previous waypoint and a left swipe to the next one. Any ended
			// touch releases the finger.
			if (touchInfo[i].Phase == TouchPhase.Ended)
			{
				if (m_smoothSwiping)
				{
					m_smoothSwiping = false;
				}
				else
				{
					switch (touchInfo[i].SwipePhase)
					{
					case TouchInfo.SwipePhaseEnum.IsSwipeRight:
						MoveLeft();
						break;
					case TouchInfo.SwipePhaseEnum.IsSwipeLeft:
						MoveRight();
						break;
					}
				}
				m_swipeFinger = m_invalidFinger;
			}
		}
		InteractableObject.SwipeInProgress = swipeInProgress;
	}

	private void SmoothSwipeInput(BRIBERO.TouchInfo touchInfo)
	{
		// The first swiping touch claims the swipe; other touches are ignored until it is
		// released.
		if (m_swipeFinger == m_invalidFinger)
		{
			m_swipeFinger = touchInfo.Index;
			m_lastX = touchInfo.Position.x;
		}
		if (m_swipeFinger != touchInfo.Index)
		{
			return;
		}

		float cameraX = this.PixelsToHorizontalWorld(touchInfo.Position.x - this.m_lastX, 10f);

		// The first movement only starts the drag; speed is set from later deltas. Speed is
		// negated, so dragging right lowers the fraction.
		if (!m_smoothSwiping)
		{
			m_smoothSwiping = true;
		}
		else
		{
			m_speed = -cameraX * m_smoothSpeedScale;
		}
		m_lastX = touchInfo.Position.x;
	}
	private float PixelsToHorizontalWorld(float pixels, float zPos)
	{
		// Converts a pixel delta to a world width at depth zPos using the main camera's horizontal
		// half-FOV tangent. For example, 100 px on a 1000 px screen with zPos 10 and tanFOVh 1
		// gives 1 unit.
		float radFOV = Camera.main.fieldOfView * Mathf.Deg2Rad;
		float tanFOV = Mathf.Tan(radFOV * 0.5f);
		float tanFOVh = tanFOV * Camera.main.aspect;

		float result = (pixels * zPos * tanFOVh) / Camera.main.pixelWidth;
		return result;
	}

	public void MoveLeft()
	{
		if (m_targetPointIndex > 0)
		{
			m_targetPointIndex--;
			SetCameraTarget(m_targetPointIndex);
		}
	}

	public void MoveRight()
	{
		// The index is limited by m_spline's point count but converted through m_targetSpline's
		// distances.
		if (m_targetPointIndex < m_spline.m_noofPoints - 1)
		{
			m_targetPointIndex++;
			SetCameraTarget(m_targetPointIndex);
		}
	}

	public void SetCameraTarget(int pointIndex)
	{
		if (m_targetSpline != null)
		{
			// Only the target is changed. The camera moves toward it in fixed-points mode;
			// smooth-swipe mode ignores it unless target locking is on.
			m_targetPointFraction = m_targetSpline.GetPointDistance(pointIndex) / m_targetSpline.m_totalDistance;
		}
	}

	public void SetCameraTargetObject(GameObject targetObject)
	{
		if (m_targetSpline != null)
		{
			var nearest = m_targetSpline.GetNearestDistance(targetObject.transform.position);
			// Starts an eased move from the current fraction. While locking is on, it replaces
			// smooth-swipe movement until m_targetSwitchTime has passed.
			m_startPointFraction = m_currentPointFraction;
			m_targetPointFraction = nearest / m_targetSpline.m_totalDistance;
			m_targetLocking = true;
			m_targetTimeElapsed = 0f;
		}
	}

	public void SetCameraTargetObjectInstant(GameObject targetObject)
	{
		SetCameraTargetObject(targetObject);
		m_currentPointFraction = m_targetPointFraction;
		// Setting elapsed to the full switch time makes the next locking update meet its end
		// condition and turn locking off.
		m_targetTimeElapsed = m_targetSwitchTime;
		SetOnSpline(m_currentPointFraction);
	}

	public float CurrentFraction
	{
		get
		{
			return m_currentPointFraction;
		}
		set
		{
			m_currentPointFraction = value;
			m_targetPointFraction = value;
			// Momentum is cleared so the new position is not carried away by an earlier swipe.
			m_speed = 0f;
			m_positionSet = true;
			SetOnSpline(m_currentPointFraction);
		}
	}

	public void SetSwipableInput(bool allowInput)
	{
		m_allowSwiping = allowInput;
	}

	private void UpdateCameraPositionFixedPoints()
	{
		// Each frame closes m_lerpFraction of the remaining gap. For example, a gap of 0.5 with
		// 0.1 moves 0.05. The step is per frame, not per second.
		m_currentPointFraction += (m_targetPointFraction - m_currentPointFraction) * m_lerpFraction;
		SetOnSpline(m_currentPointFraction);
	}

	private void UpdateCameraPositionTargetLocking()
	{
		m_targetTimeElapsed += Time.deltaTime;

		float progress = m_targetTimeElapsed / m_targetSwitchTime;
		float easedProgress = m_targetSwitchCurve.Evaluate(progress);

		// Mathf.Lerp clamps the eased value, so curve values outside 0 to 1 cannot push the camera
		// past either end.
		m_currentPointFraction = Mathf.Lerp(m_startPointFraction, m_targetPointFraction, easedProgress);
		if (m_targetTimeElapsed >= m_targetSwitchTime)
		{
			m_speed = 0f;
			m_targetLocking = false;
		}
		SetOnSpline(m_currentPointFraction);
	}

	private void UpdateCameraPositionSmoothSwipe()
	{
		m_currentPointFraction += m_speed;
		m_currentPointFraction = Mathf.Clamp01(m_currentPointFraction);

		// The bounce zone is m_bounceDistance expressed as a fraction of the target spline's
		// length. For example, 0.5 on a 10-unit path gives 0.05.
		float bounceFraction = (!(m_targetSpline != null)) ? 0f : (m_bounceDistance / m_targetSpline.m_totalDistance);
		if (m_currentPointFraction < bounceFraction)
		{
			// Inside the lower zone the fraction is pulled toward the boundary by m_bounceSpring
			// of the gap. Outward speed is scaled by depth: at 0.025 inside a 0.05 zone it is
			// halved.
			m_currentPointFraction += (bounceFraction - m_currentPointFraction) * m_bounceSpring;
			if (m_speed < 0f)
			{
				m_speed *= m_currentPointFraction / bounceFraction;
			}
		}
		float upperBounce = 1f - bounceFraction;
		if (m_currentPointFraction > upperBounce)
		{
			m_currentPointFraction += (upperBounce - m_currentPointFraction) * m_bounceSpring;
			if (m_speed > 0f)
			{
				// This mirrors the lower zone at the top end, measuring depth from 1.
				m_speed *= (1f - m_currentPointFraction) / bounceFraction;
			}
		}
		SetOnSpline(m_currentPointFraction);
		if (!m_smoothSwiping)
		{
			// Damping applies only when no finger is dragging. With 0.95, speed falls by 5% per
			// frame.
			m_speed *= m_damping;
		}
	}

	private void SetOnSpline(float fraction)
	{
		if (m_spline != null && m_targetSpline != null)
		{
			// The same fraction is applied to both splines, so paths of different lengths stay
			// proportionally aligned.
			float dist = fraction * m_spline.m_totalDistance;
			float distT = fraction * m_targetSpline.m_totalDistance;
			Vector3 routePosition = m_spline.GetRoutePosition(dist);
			Vector3 routePosition2 = m_targetSpline.GetRoutePosition(distT);

			m_camera.transform.position = routePosition;
			m_camera.transform.LookAt(routePosition2);
			if (m_targetMarker != null)
			{
				m_targetMarker.transform.position = routePosition2;
			}
		}
	}
}
