/*
 * Moves this object against the first touch's drag, offsetting it each frame by the touch movement
 * times speed.
 */
using UnityEngine;

public class Example : MonoBehaviour
{
	public float speed = 0.1F;

	void Update()
	{
		if (Input.touchCount > 0 )
		{
			Touch touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Moved)
			{
				Vector2 pos = Input.GetTouch(0).deltaPosition;
				transform.Translate(-pos.x * speed, -pos.y * speed, 0);
			}

		}
	}
}
