/*
 * Builds a path through this object's child transforms and answers queries by distance along it.
 * CacheWaypoints gathers the children in hierarchy order, and CachePositionsAndDistances stores
 * each point's position and its cumulative distance from the first point. Every public query
 * rebuilds that cache when m_pointDistances is null, and ClearCache sets it to null to force a
 * rebuild. GetRoutePosition finds the segment that holds a distance and blends along it with
 * Catmull-Rom or linear interpolation; GetRoutePoint and GetNearestDistance are built on it. The
 * m_p*n, m_p* and m_inverse fields are scratch values that each GetRoutePosition call overwrites.
 */
using UnityEngine;

public class SplinePath : MonoBehaviour
{
	public Transform[] Waypoints;
	public bool m_useLocalPositions = false;

	[HideInInspector]
	public int m_noofPoints;

	/// <summary>
	/// Positions and cumulative distances share indices; m_pointDistances is also the "cache built"
	/// flag that the getters test.
	/// </summary>
	private Vector3[] m_pointPositions;
	private float[] m_pointDistances;
	[HideInInspector]
	public float m_totalDistance;

	private int m_p0n;
	private int m_p1n;
	private int m_p2n;
	private int m_p3n;
	private float m_inverse;
	private Vector3 m_p0;
	private Vector3 m_p1;
	private Vector3 m_p2;
	private Vector3 m_p3;

	[SerializeField] private bool m_smoothRoute = true;
	[SerializeField] private bool m_drawSpheres = true;
	[SerializeField] private float m_sphereRadius = 0.05f;
	public float m_editorVisualisationSubsteps = 100f;

	public struct RoutePoint
	{
		public Vector3 m_position;
		public Vector3 m_direction;

		public RoutePoint(Vector3 position, Vector3 direction)
		{
			this.m_position = position;
			this.m_direction = direction;
		}
	}

	public RoutePoint GetRoutePoint(float dist)
	{
		Vector3 a = GetRoutePosition(dist);
		// The direction comes from a second sample 0.1 units further on. At or past the end both
		// samples clamp to the last point, so the difference is zero and normalized gives a zero
		// vector.
		Vector3 b = GetRoutePosition(dist + 0.1f);
		Vector3 c = b - a;
		return new RoutePoint(a, c.normalized);
	}

	public Vector3 GetPointPosition(int pointIndex)
	{
		if (m_pointDistances == null)
		{
			CacheWaypoints();
		}
		return m_pointPositions[pointIndex];
	}

	public float GetPointDistance(int pointIndex)
	{
		if (m_pointDistances == null)
		{
			CacheWaypoints();
		}
		return m_pointDistances[pointIndex];
	}

	public void ClearCache()
	{
		// Only the distance array is cleared, because that is the array every getter tests before
		// rebuilding.
		m_pointDistances = null;
	}

	public Vector3 GetRoutePosition(float dist)
	{
		if (m_pointDistances == null)
		{
			CacheWaypoints();
		}

		// Distances outside the route snap to its ends. For example, -3 returns the first point
		// and anything at or above m_totalDistance returns the last point.
		dist = Mathf.Clamp(dist, 0f, m_totalDistance);
		if (dist <= 0f)
		{
			return m_pointPositions[0];
		}
		if (dist >= m_totalDistance)
		{
			return m_pointPositions[m_noofPoints-1];
		}
		int segmentEnd = 0;
		// The scan stops at the first point whose cumulative distance is at least dist. With
		// distances [0, 2, 5] and dist 3 it stops at index 2, giving points 1 and 2 and m_inverse
		// (3-2)/(5-2) = 1/3.
		while (segmentEnd < m_noofPoints && m_pointDistances[segmentEnd] < dist)
		{
			segmentEnd++;
		}
		if (segmentEnd == 0)
		{
			return m_pointPositions[0];
		}
		m_p1n = segmentEnd - 1;
		m_p2n = segmentEnd;
		m_inverse = Mathf.InverseLerp(m_pointDistances[m_p1n], m_pointDistances[m_p2n], dist);
		if (m_smoothRoute)
		{
			// The outer control points are clamped to the ends, so the first and last segments
			// reuse their end point as the missing neighbour.
			m_p0n = segmentEnd - 2;
			m_p3n = segmentEnd + 1;
			if (m_p0n < 0)
			{
				m_p0n = 0;
			}
			if (m_p3n >= m_noofPoints)
			{
				m_p3n = m_noofPoints - 1;
			}
			m_p0 = m_pointPositions[m_p0n];
			m_p1 = m_pointPositions[m_p1n];
			m_p2 = m_pointPositions[m_p2n];
			m_p3 = m_pointPositions[m_p3n];
			return CatmullRom(m_p0, m_p1, m_p2, m_p3, m_inverse);
		}
		return Vector3.Lerp(m_pointPositions[m_p1n], m_pointPositions[m_p2n], m_inverse);
	}

	public float GetNearestDistance(Vector3 position)
	{
		if (m_pointDistances == null)
		{
			CacheWaypoints();
		}

		// First the waypoint nearest to position is found by straight-line distance. The search is
		// then limited to the route span on either side of that waypoint.
		float nearestDistance = Vector3.Distance(m_pointPositions[0], position);
		int nearestIndex = 0;
		for (int i = 1; i < m_noofPoints; i++)
		{
			float distance = Vector3.Distance(m_pointPositions[i], position);
			if (distance < nearestDistance)
			{
				nearestIndex = i;
				nearestDistance = distance;
			}
		}
		float rangeStart = 0f;
		float rangeEnd = 0f;
		// An end waypoint has only one adjoining segment, so the search range is that one segment.
		// This reads index 1, so at least two points are required.
		if (nearestIndex == 0)
		{
			rangeStart = m_pointDistances[0];
			rangeEnd = m_pointDistances[1];
		}
		else if (nearestIndex == m_noofPoints - 1)
		{
			rangeStart = m_pointDistances[m_noofPoints - 2];
			rangeEnd = m_pointDistances[m_noofPoints - 1];
		}
		else
		{
			rangeStart = m_pointDistances[nearestIndex - 1];
			rangeEnd = m_pointDistances[nearestIndex + 1];
		}
		float tolerance = 0.001f;
		// Each pass keeps the end that is closer to position and moves the other end a quarter of
		// the way in, so the range shrinks by 25%. It stops once the range is 0.001 or less and
		// returns the midpoint.
		while (rangeEnd - rangeStart > tolerance)
		{
			Vector3 startPosition = GetRoutePosition(rangeStart);
			Vector3 endPosition = GetRoutePosition(rangeEnd);
			float startDistance = Vector3.Distance(startPosition, position);
			float endDistance = Vector3.Distance(endPosition, position);
			if (startDistance < endDistance)
			{
				rangeEnd = Mathf.Lerp(rangeStart, rangeEnd, 0.75f);
			}
			else
			{
				rangeStart = Mathf.Lerp(rangeStart, rangeEnd, 0.25f);
			}
		}
		return (rangeStart+rangeEnd)*0.5f;
	}

	private Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float i)
	{
		// This is the uniform Catmull-Rom polynomial. At i = 0 it gives p1 and at i = 1 it gives
		// p2, so the curve passes through every waypoint.
		return 0.5f * (2f * p1 + (-p0 + p2) * i + (2f * p0 - 5f * p1 + 4f * p2 - p3) * i * i + (-p0 + 3f * p1 - 3f * p2 + p3) * i * i * i);
	}

	private void CachePositionsAndDistances()
	{
		// The arrays are reallocated only when the point count changes; otherwise they are
		// overwritten in place.
		if (m_pointPositions == null || m_pointPositions.Length != m_noofPoints)
		{
			m_pointPositions = new Vector3[m_noofPoints];
		}
		if (m_pointDistances == null || m_pointDistances.Length != m_noofPoints)
		{
			m_pointDistances = new float[m_noofPoints];
		}
		float distance = 0f;
		// The loop fills every point except the last, because each step needs the next waypoint.
		// The last point is written after the loop.
		for (int i = 0; i < m_noofPoints - 1; i++)
		{
			Transform waypoint = Waypoints[i];
			Transform nextWaypoint = Waypoints[i + 1];
			if (waypoint != null && nextWaypoint != null)
			{
				Vector3 localPosition = waypoint.localPosition;
				Vector3 nextLocalPosition = nextWaypoint.localPosition;
				if (m_useLocalPositions)
				{
					m_pointPositions[i] = Waypoints[i].localPosition;
				}
				else
				{
					m_pointPositions[i] = Waypoints[i].position;
				}
				m_pointDistances[i] = distance;
				// Segment lengths are measured between localPosition values in both modes.
				distance += (localPosition - nextLocalPosition).magnitude;
			}
		}
		if (m_useLocalPositions)
		{
			m_pointPositions[m_noofPoints-1] = Waypoints[m_noofPoints-1].localPosition;
		}
		else
		{
			m_pointPositions[m_noofPoints-1] = Waypoints[m_noofPoints-1].position;
		}
		m_pointDistances[m_noofPoints-1] = distance;
		m_totalDistance = distance;
	}

	private void CacheWaypoints()
	{
		// The array is rebuilt from the children on every call, which replaces anything assigned
		// in the Inspector. Each child is also renamed "point i".
		if (Waypoints == null || Waypoints.Length != transform.childCount)
		{
			Waypoints = new Transform[transform.childCount];
		}
		for (int i = 0; i < transform.childCount; i++)
		{
			Waypoints[i] = transform.GetChild(i);
			Waypoints[i].gameObject.name = "point " + i;
		}
		m_noofPoints = Waypoints.Length;
		// With fewer than two children the position and distance arrays are left as they were.
		if (m_noofPoints > 1)
		{
			CachePositionsAndDistances();
		}
	}

	private void OnDrawGizmos()
	{
		DrawGizmos(false);
	}

	private void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}

	private void DrawGizmos(bool selected)
	{
		// The cache is rebuilt on every gizmo repaint, so edits to the children show up at once.
		CacheWaypoints();

		if (m_noofPoints <= 1)
		{
			return;
		}
		Gizmos.color = (!selected) ? new Color(1f, 1f, 0f, 0.5f) : Color.yellow;
		Vector3 lineStart = Waypoints[0].position;

		if (m_smoothRoute)
		{
			float distance = 0f;
			// The route is sampled m_editorVisualisationSubsteps times. Each line ends at the
			// position one unit ahead of the current step. In local mode the points are converted
			// to world space before drawing.
			while (distance < m_totalDistance)
			{
				if (m_useLocalPositions)
				{
					Vector3 lineEnd = transform.TransformPoint(GetRoutePosition(distance + 1f));
					Gizmos.DrawLine(lineStart, lineEnd);
					lineStart = lineEnd;
				}
				else
				{
					Vector3 lineEnd = GetRoutePosition(distance + 1f);
					Gizmos.DrawLine(lineStart, lineEnd);
					lineStart = lineEnd;
				}
				distance += m_totalDistance / m_editorVisualisationSubsteps;
			}
		}
		else
		{
			// Without smoothing, straight lines join consecutive waypoints.
			for (int i = 0; i < m_noofPoints - 1; i++)
			{
				Vector3 lineEnd = Waypoints[i + 1].position;
				Gizmos.DrawLine(lineStart, lineEnd);
				lineStart = lineEnd;
			}
		}
		if (m_drawSpheres)
		{
			Gizmos.color = ((!selected) ? new Color(1f, 1f, 1f, 0.5f) : Color.white);
			for (int j = 0; j < m_noofPoints; j++)
			{
				Gizmos.DrawSphere(Waypoints[j].position, m_sphereRadius);
			}
		}
	}
}
