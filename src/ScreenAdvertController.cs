/*
 * If an FtueStoreState and an Animator were found in Awake, the first Update turns the Animator on
 * only outside the FTUE and then removes this component; if not, Update keeps running and does
 * nothing.
 */
using UnityEngine;

public class ScreenAdvertController : MonoBehaviour

{

	Animator m_animator;

	FtueStoreState m_ftueScene;



	private void Awake()

	{

		this.m_animator = GetComponent<Animator>();

		this.m_ftueScene = FindObjectOfType<FtueStoreState>();

	}

	

	void Update ()

	{

		if (this.m_ftueScene != null && this.m_animator)

		{

			if (this.m_animator)

			{

				if (FtueStoreState.IsInFTUE() == false)

				{

					this.m_animator.enabled = true;

				}

				else

				{

					this.m_animator.enabled = false;

				}

			}



			Destroy(this);

		}

	}



}
