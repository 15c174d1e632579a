/*
 * Lets the player rotate a target object by dragging with the left mouse button after this UI
 * element is selected, and sets the alpha of this object's Image. OnSelect starts a drag, and
 * FixedUpdate turns each mouse movement into a clamped rotation until the button is released, then
 * clears the selection. Holding A raises the image alpha, and ResetRotation restores the rotation
 * captured in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RotationHelper : MonoBehaviour, ISelectHandler
{
	[SerializeField] GameObject m_objectToRotate = null;
	[SerializeField] float m_horizontalSpeed;
	[SerializeField] float m_verticalSpeed;
	[SerializeField] float m_horizontalMax;
	[SerializeField] float m_verticalMax;
	[SerializeField] float m_hideImageAlphaValue;

	[SerializeField] bool m_displayRotations = false;

	bool m_active = false;
	Vector3 m_lastMousePosition;
	float m_currentHideImageAlphaValue;
	Quaternion? m_initialRotation = null;

	void Awake()
	{
		SetImageAlpha(m_hideImageAlphaValue);
	}
	void Start()
	{
		if (m_objectToRotate != null)
		{
			m_initialRotation = m_objectToRotate.transform.rotation;
		}
	}
	void FixedUpdate()
	{
		float a = m_hideImageAlphaValue;
		if (Input.GetKey(KeyCode.A))
		{
			// For example, a hide alpha of 0.7 plus 0.5 gives 1.2, which is clamped to 1.
			a += 0.5f;
		}
		if (a > 1.0f)
		{
			a = 1.0f;
		}
		if (a < 0.0f)
		{
			a = 0.0f;
		}
		// The Image is only rewritten when the wanted alpha differs from the last one applied.
		if (m_currentHideImageAlphaValue != a)
		{
			SetImageAlpha(a);
		}

		if (m_active)
		{
			if (Input.GetMouseButton(0))
			{
				Vector3 mouseNow = Input.mousePosition;
				Vector3 mouseDelta = Input.mousePosition - m_lastMousePosition;
				m_lastMousePosition = mouseNow;

				// Vertical mouse movement turns the object about the X axis and horizontal
				// movement about the Y axis, both with the sign flipped.
				float rotationX = GetRotationValue(-mouseDelta.y, m_verticalSpeed, m_verticalMax);
				float rotationY = GetRotationValue(-mouseDelta.x, m_horizontalSpeed, m_horizontalMax);
				m_objectToRotate.transform.Rotate(rotationX, rotationY, 0);

				if (m_displayRotations)
				{
					Debug.LogFormat("RotationHelper rotationX={0}, rotationY={1}", rotationX, rotationY);
				}
			}
			else
			{
				UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
				m_active = false;
			}
		}
	}
	float GetRotationValue(float delta, float speed, float max)
	{
		float value = delta * speed;
		// A max of zero or less leaves the value unlimited; with delta 10, speed 0.5 and max 3,
		// the product 5 is clamped to 3.
		if (max > 0)
		{
			if (value > max) value = max;
			if (value < -max) value = -max;
		}
		return value;
	}
	public void OnSelect(BaseEventData eventData)
	{
		if (m_active == false)
		{
			m_lastMousePosition = Input.mousePosition;
			m_active = true;
		}
	}
	void SetImageAlpha(float alpha)
	{
		Image image = gameObject.GetComponent<Image>();
		if (image != null)
		{
			image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
		}
		m_currentHideImageAlphaValue = alpha;
	}
	public void ResetRotation()
	{
		if (m_objectToRotate != null)
		{
			if (m_initialRotation.HasValue)
			{
				m_objectToRotate.transform.rotation = m_initialRotation.Value;
			}
		}
	}
}
