/*
 * In live-show mode, each frame fades two ambient colours from their base colour times
 * m_ambientContribution down to black over m_fadeTime seconds, then snaps them back and repeats,
 * so they pulse; outside live show both are held at 70% of their base colour.
 */
using UnityEngine;



public class SceneLighting : MonoBehaviour {



	private Color m_colourBlack = Color.black;

	public Color m_colour01;

	public Color m_colour02;

	public Color m_colour01mod;

	public Color m_colour02mod;



	private float m_timer01;

	private float m_timer02;

	public float m_fadeTime;

	[SerializeField] private Light m_pulseLight;

	

	[SerializeField]

	private float m_ambientContribution = 0.5f;

	
	public bool m_isLiveShow;
	void Update()

	{

		if (m_isLiveShow)

		{

			//Dim Ambient Colour 01

			if (m_colour01mod != m_colourBlack) 

			{

				// Color.Lerp clamps phase, so once the timer passes m_fadeTime the result is black
				// and the next frame restarts the fade; with m_fadeTime 2, one second in gives
				// half the starting colour.
				float phase = this.m_timer01 / this.m_fadeTime;

				this.m_colour01mod = Color.Lerp(m_colour01 * m_ambientContribution, m_colourBlack, phase);



				this.m_timer01 += Time.deltaTime;

			}

			else

			{

				this.m_timer01 = 0;

				this.m_colour01mod = m_colour01 * m_ambientContribution;

			}



			//Dim Ambient Colour 02

			if (m_colour02mod != m_colourBlack)

			{

				float phase2 = this.m_timer02 / this.m_fadeTime;

				

				this.m_colour02mod = Color.Lerp(m_colour02 * m_ambientContribution, m_colourBlack, phase2);



				this.m_timer02 += Time.deltaTime;

			}

			else

			{

				this.m_timer02 = 0;

				this.m_colour02mod = m_colour02 * m_ambientContribution;

			}

		}

		else

		{

			this.m_colour01mod = m_colour01 * 0.7f;

			this.m_colour02mod = m_colour02 * 0.7f;

		}

	}

}
