/*
 * Every frame copies the two modified colours from the SceneLighting component on m_SceneLights
 * into this renderer's _colour01 and _colour02 shader properties.
 */
using UnityEngine;

public class ApplyLightColour : MonoBehaviour {

	public GameObject m_SceneLights;

	private Color m_colour01;
	private Color m_colour02;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
		m_colour01 = m_SceneLights.GetComponent<SceneLighting>().m_colour01mod;
		this.GetComponent<Renderer>().material.SetColor("_colour01",m_colour01);

		m_colour02 = m_SceneLights.GetComponent<SceneLighting>().m_colour02mod;
		this.GetComponent<Renderer>().material.SetColor("_colour02",m_colour02);
	}
}
