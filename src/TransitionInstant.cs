/*
 * Shows or hides a set of objects at once: Start hides them, TransitionIn and TransitionOut set
 * them active or inactive, and the optional CanvasGroup's raycast blocking follows the same flag.
 */
using UnityEngine;

public class TransitionInstant : MonoBehaviour

{

	[Tooltip("Optional: A canvas (with a CanvasGroup component)")]

	[SerializeField] protected CanvasGroup m_canvasGroup;

	

	[Tooltip("Root gameobject that's disabled on load, then enabled/disabled at transition time")]

	[SerializeField] protected GameObject[] m_autoEnableObjects;



	private void Start()

	{

		this.EnableObjects(false);

	}



	public void TransitionIn()

	{

		this.EnableObjects(true);

	}

	

	public void TransitionOut()

	{

		this.EnableObjects(false);

	}

	

	private void EnableObjects(bool enable)

	{

		// Only blocksRaycasts changes; alpha and interactable keep their values, and a null array
		// or null entries are skipped.
		if (this.m_canvasGroup != null)

		{

			this.m_canvasGroup.blocksRaycasts = enable;

		}



		if (m_autoEnableObjects != null)

		{

			for (int i = 0; i < m_autoEnableObjects.Length; i++)

			{

				if (m_autoEnableObjects[i] != null)

				{

					m_autoEnableObjects[i].SetActive(enable);

				}

			}

		}

	}

}
