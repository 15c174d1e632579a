using UnityEngine;

/// <summary>
/// Used for making the interaction label for tapping on anything in the scene.
/// It will position the label where targetObject is with some offset,
/// then keep clampTo objects on screen by clamping to the passed camera's viewport
/// </summary>
public class InteractionLabel : MonoBehaviour {
	public GameObject m_targetObject; // The target object that the label should be moving towards.
	public Vector3 m_positionOffset; // The offset from the target object that the label should be moved to. (So that the label isn't covering the targetObject)
	public bool m_keepOnScreen;
	public bool m_rotateWhenKeptOnScreen;
	public Camera m_camera; // The camera used by the scene
	public GameObject m_gameObjectToRotate;
	public float m_distanceForMaxRotation = 150; // The screen distance from the edge that the object is moved before reaching peak rotation.
	public bool OnScreen { get; set; }

	//3d-only data
	bool m_3d = false;
	SphereCollider m_sphereCollider;
	float m_cameraDistance = 0;

	void Start() {
		if (m_camera == null) {
			m_camera = Camera.main;
		}
		if (m_gameObjectToRotate == null) {
			m_gameObjectToRotate = gameObject;
		}

		var rt = gameObject.GetComponent<RectTransform>();
		// A label with no RectTransform is treated as a world-space 3D label. Its offset comes
		// from where it was placed in the scene relative to the target, and any inspector value is
		// replaced.
		if (rt == null) {
			m_3d = true;
			if (m_targetObject != null) {
				m_positionOffset = transform.position - m_targetObject.transform.position;
			}
			m_sphereCollider = gameObject.GetComponent<SphereCollider>();
		}
		// Labels that are not kept on screen always report OnScreen as true, because it is never
		// updated later.
		if (!m_keepOnScreen) {
			OnScreen = true;
		}
	}
	void LateUpdate() {
		if (m_3d) {
			UpdatePosition3d();
		} else {
			UpdatePosition2d();
		}
	}

	void UpdatePosition3d() {
		float angle = 0.0f;

		if (m_keepOnScreen && m_targetObject != null && m_camera != null) {
			Vector3 worldPositionWithOffset = m_targetObject.transform.position + m_positionOffset;
			Vector3 picturePosition = m_camera.WorldToScreenPoint(worldPositionWithOffset);

			//compute the clamping plane along the camera forward direction at the distance to the position
			if (m_cameraDistance == 0) {
				//work out the distance only once, because the camera is fixed
				Vector3 cameraToPositionDirection = m_camera.transform.forward;
				Vector3 cameraToPosition = transform.position - m_camera.transform.position;
				m_cameraDistance = Vector3.Dot(cameraToPositionDirection, cameraToPosition);
			}

			//the radius used for clamping taking x - due to aspect ratio
			float worldDistance = m_sphereCollider.radius*transform.localScale.x;
			float pixelDistance = HorizontalWorldToPixels(worldDistance, picturePosition.z);

			//we can clamp the image position now to the screen passed in
			float clampedX = Mathf.Clamp(picturePosition.x, pixelDistance, m_camera.pixelWidth - pixelDistance);
			Vector3 targetPicturePosition = picturePosition;
			targetPicturePosition.x = clampedX;

			Vector3 clampedWorldPosition = m_camera.ScreenToWorldPoint(targetPicturePosition);

			//re-clamp the position on the camera forward direction
			Vector3 cameraToClampedPositionDirection = m_camera.transform.forward;
			Vector3 cameraToClampedPosition = clampedWorldPosition - m_camera.transform.position;

			float clampedPositionDistance = Vector3.Dot(cameraToClampedPositionDirection, cameraToClampedPosition);
			float scaleFactor = m_cameraDistance / clampedPositionDistance;
			clampedWorldPosition = m_camera.transform.position + cameraToClampedPosition * scaleFactor;
			// Pushes the clamped point back along its ray so it sits at the same depth as the
			// first frame, since ScreenToWorldPoint uses the projected z. For example, with
			// m_cameraDistance 10 and a clamped depth of 8, the offset is scaled by 1.25.
			transform.position = clampedWorldPosition;

			if (m_rotateWhenKeptOnScreen) {
				//store clamped rotation direction
				float discentanceFromEdge = Mathf.Clamp(picturePosition.x - clampedX, -m_distanceForMaxRotation, m_distanceForMaxRotation);
				// Maps how far past the edge the label would be to a tilt of at most ±90 degrees.
				// For example, 75 pixels past with the default 150 gives 45 degrees.
				angle = 90 * discentanceFromEdge / m_distanceForMaxRotation;
			}

			// Exact float equality is used here: the label counts as on screen only when clamping
			// left x unchanged.
			OnScreen = (picturePosition.x == clampedX);
		}
		if (m_camera != null) {
			//always turn to face the camera
			Vector3 cameraEuler = Quaternion.LookRotation(m_camera.transform.forward).eulerAngles;
			// When a separate object is rotated, the yaw goes on the label and the tilt goes only
			// on that child.
			if (m_gameObjectToRotate == gameObject) {
				transform.rotation = Quaternion.Euler(0, cameraEuler.y, angle);
			} else {
				transform.rotation = Quaternion.Euler(0, cameraEuler.y, 0);
				m_gameObjectToRotate.transform.rotation = Quaternion.Euler(0, 0, angle);
			}
			
		}
	}

	float HorizontalWorldToPixels(float worldDistance, float zPos) {
		//field of view, works for vertical, so we have to compute the horizontal
		float verticalFov = m_camera.fieldOfView * Mathf.Deg2Rad;
		//half the vertical distance away from centre
		float halfVerticalFov = Mathf.Tan(verticalFov * 0.5f);
		//half the horizontal distance away from centre, by using the natural aspect ratio
		float halfHorizontalFov = halfVerticalFov * m_camera.aspect;
		// Converts a world width at depth zPos into pixels across the full screen width, so the
		// sphere edge stays inside the screen when clamped.
		return (worldDistance * m_camera.pixelWidth) / (zPos * halfHorizontalFov);
	}

	void UpdatePosition2d () {

		// The 2D path has no null checks, so m_targetObject and a parent Canvas must exist.
		Vector3 worldPositionWithOffset = m_targetObject.transform.position + m_positionOffset;
		Vector3 picturePosition = m_camera.WorldToScreenPoint(worldPositionWithOffset);

		//compute the canvas in which we are placed
		Canvas myCanvas = GetComponentInParent<Canvas>();
		Vector2 localPoint;
		var myRectTransf = myCanvas.gameObject.GetComponent<RectTransform>();
		RectTransformUtility.ScreenPointToLocalPointInRectangle(myRectTransf, picturePosition, myCanvas.worldCamera, out localPoint);
		var thisRect = this.gameObject.GetComponent<RectTransform>();

		//we can clamp the local Point now to the bounds of the canvas
		if (m_keepOnScreen) {
			// Half the label width is kept inside the canvas rect on each side, so the whole label
			// stays visible horizontally.
			var clampedX = Mathf.Clamp(localPoint.x, myRectTransf.rect.min.x + thisRect.rect.width * 0.5f, myRectTransf.rect.max.x - thisRect.rect.width * 0.5f);
			//store clamped rotation direction

			if (m_rotateWhenKeptOnScreen) {
				var discentanceFromEdge = Mathf.Clamp(localPoint.x - clampedX, -m_distanceForMaxRotation, m_distanceForMaxRotation);
				float angle = 90 * discentanceFromEdge / m_distanceForMaxRotation;
				//point at the overall position we are clamped
				m_gameObjectToRotate.transform.eulerAngles = new Vector3(0, 0, angle);
			}

			OnScreen = (localPoint.x == clampedX);
			localPoint.x = clampedX;

		}
		//clamp position seems to be off by thisRect.localPosition
		thisRect.localPosition = new Vector3(localPoint.x, localPoint.y, 0);
	}
}
