/*
 * Moves this UI element every frame so that it sits over a target object, which can be assigned or
 * found by name once it exists. If the target has a Canvas above it, the target's position is
 * mapped proportionally from that canvas's corners into this canvas. Otherwise the target is
 * projected through m_camera to the screen and then into this canvas. EnsureTarget runs before
 * each positioning pass, so a target that appears later is picked up.
 */
using UnityEngine;

public class PositionOverObject : MonoBehaviour 
{
	[SerializeField]
	private GameObject m_targetObject;
	[SerializeField]
	private Vector3 m_positionOffset;
	[SerializeField]
	private Camera m_camera;
	[SerializeField]
	private string m_objectNameInOtherScene;
	
	private Canvas m_canvas;
	private Canvas m_targetCanvas;
	private RectTransform m_canvasRect;
	private RectTransform m_targetCanvasRect;
	private bool m_3d;

	private void OnEnable()
	{
		m_canvas = GetComponentInParent<Canvas>();
		m_canvasRect = m_canvas.gameObject.GetComponent<RectTransform>();
		EnsureTarget();
	}

	private void EnsureTarget()
	{
		// The name lookup only runs while no target is set, and GameObject.Find only returns
		// active objects.
		if(m_targetObject == null && !string.IsNullOrEmpty(m_objectNameInOtherScene))
		{
			m_targetObject = GameObject.Find(m_objectNameInOtherScene);
		}

		if (m_targetObject != null)
		{
			if(m_targetCanvas == null)
			{
				m_targetCanvas = m_targetObject.GetComponentInParent<Canvas>();
			}
			m_3d = (m_targetCanvas == null);
			if (m_targetCanvas != null)
		{
			m_targetCanvasRect = m_targetCanvas.gameObject.GetComponent<RectTransform>();
		}
		}
	}

	private void Update()
	{
		EnsureTarget();
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		if (m_targetObject != null)
		{
			if(m_3d)
			{
				UpdatePosition3D();
			}
			else
			{
				UpdatePosition2D();
			}
		}
	}

	private void UpdatePosition2D()
	{
		Vector3 targetPosition = m_targetObject.transform.position;
		Vector3[] corners = new Vector3[4];
		m_targetCanvasRect.GetWorldCorners(corners);
		Vector3 localPosition = new Vector3();
		// Corner 0 is bottom-left and corner 2 is top-right, so a target at the centre of its
		// canvas gives 0.5, 0.5 and lands at the centre of this rect.
		localPosition.x = (targetPosition.x - corners[0].x) / (corners[2].x - corners[0].x);
		localPosition.y = (targetPosition.y - corners[0].y) / (corners[2].y - corners[0].y);
		localPosition.x = (localPosition.x * (m_canvasRect.rect.xMax - m_canvasRect.rect.xMin)) + m_canvasRect.rect.xMin;
		localPosition.y = (localPosition.y * (m_canvasRect.rect.yMax - m_canvasRect.rect.yMin)) + m_canvasRect.rect.yMin;
		
		// The canvas rect is already in this canvas's local units, whatever its scale factor.
		transform.localPosition = localPosition;
	}

	private void UpdatePosition3D()
	{
		Vector3 targetPosition = m_targetObject.transform.position + m_positionOffset;
		Vector3 screenPos = m_camera.WorldToScreenPoint(targetPosition);
		Vector2 output;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_canvasRect, screenPos, m_canvas.worldCamera, out output);
		transform.localPosition = new Vector3(output.x, output.y, 0.0f);
	}


}
