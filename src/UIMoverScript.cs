/*
 * Moves and scales a RectTransform from one transform's position to another's over m_movementTime,
 * shaped by optional curves.
 */
using UnityEngine;

public class UIMoverScript : MonoBehaviour 
{
	
	public RectTransform m_startTransform;
	public RectTransform m_endTransform;
	public RectTransform m_thingToMove;
	
	public AnimationCurve m_movementCurve;
	
	public float m_startScale;
	public float m_endScale;
	public AnimationCurve m_scaleCurve;
	
	public float m_movementTime;
	public bool m_startOnEnable;
	
	private bool m_running;
	private float m_currentTime;
	
	private void OnEnable() 
	{
		if( m_startOnEnable )
		{
			BeginTheMove();
		}
	}

	private void Update() 
	{
		if( m_running )
		{
			m_currentTime += Time.deltaTime;
			// Zero time jumps straight to t = 1; otherwise, for example, 0.25 s into a 0.5 s move
			// gives t = 0.5. Mathf.Lerp and Vector3.Lerp clamp their input, so curve values
			// outside 0 to 1 stop at the ends.
			float t = m_movementTime != 0.0f ? m_currentTime / m_movementTime : 1.0f;
			float scale_t = m_scaleCurve != null ? m_scaleCurve.Evaluate( t ) : t;
		
			float scale = Mathf.Lerp( m_startScale, m_endScale, scale_t );
		
			// Positions are read every frame, so moving endpoints are followed.
			Vector3 start = m_startTransform.position;
			Vector3 end = m_endTransform.position;
		
			float move_t = m_movementCurve != null ? m_movementCurve.Evaluate( t ) : t;
			Vector3 newPos = Vector3.Lerp( start, end, move_t );
			
			m_thingToMove.position = newPos;
			m_thingToMove.localScale = new Vector3( scale, scale, scale );
			
			if( m_currentTime >= m_movementTime )
			{
				m_running = false;
			}
		}
	}
	
	public void BeginTheMove() 
	{
		m_running = true;
		m_currentTime = 0.0f;
	}
}
