/*
 * Shows a single entry of m_panels: Start hides every panel and back button, then shows the entry
 * at the stored index again. The index is static, so a value set by SetActivePanel is shared by
 * all instances, lasts across scene loads and takes effect at the next Start.
 */
using System;

using UnityEngine;

 

public class SuspendTVScreenScript : MonoBehaviour {
	

	static int m_activePanelIndex = 0;

	

	public Panel[] m_panels;

	

	[Serializable]

	public class Panel

	{

		public GameObject m_panel;

		public GameObject m_backButton;

		

		public void EnableButtons(bool enable, int panelIndex)

		{

			if (this.m_panel != null)

			{

				this.m_panel.SetActive(enable);

			}

			

			if (this.m_backButton != null)

			{

				this.m_backButton.SetActive(enable);

			}

		}

	}

	

	public void SetActivePanel(GameObject activePanel)

	{

		// If no entry's m_panel matches, the index keeps its earlier value.
		for (int i = 0; i < this.m_panels.Length; ++i)

		{

			Panel p = this.m_panels[i];

			if (p.m_panel == activePanel)

			{

				m_activePanelIndex = i;

				break;

			}

		}

	}

	
	void Start ()

	{

		Panel panelToSet = null;



		for (int i = 0; i < this.m_panels.Length; ++i)

		{

			Panel p = this.m_panels[i];

			p.EnableButtons(false, i);

			

			if (i == m_activePanelIndex)

			{

				panelToSet = p;

			}

		}

		

		// If the index is past the end of m_panels, every panel stays hidden.
		if (panelToSet != null)

		{

			panelToSet.EnableButtons(true, m_activePanelIndex);

		}

	}
}
