/*
 * Copies lighting settings from one of two colour coordinator objects onto the materials of this
 * object's Renderer whenever SceneSwapScript reports a scene state change. The handler is attached
 * in OnEnable and removed in OnDisable, so only enabled instances react. The new state picks the
 * coordinator, and that coordinator's LightColour component supplies every colour, power and light
 * direction value written into the shader properties.
 */
using UnityEngine;

/// <summary>
/// Because of ExecuteInEditMode, OnEnable and OnDisable also run in the editor, so the subscription
/// exists outside play mode too.
/// </summary>
[ExecuteInEditMode]
public class MaterialModifier : MonoBehaviour {

	public GameObject m_colourCoordinatorTrain;
	public GameObject m_colourCoordinatorShow;
	public GameObject m_sceneSwitcher;

	private Color m_fillChange;
	private Color m_ambChange;
	private Color m_keyChange;
	private float m_powerChange;
	private float m_lightChangeX;
	private float m_lightChangeY;
	private float m_lightChangeZ;
	private Vector4 m_lightVectorChangeX;
	private Vector4 m_lightVectorChangeY;
	private Vector4 m_lightVectorChangeZ;

	private float m_rimPowerChange;
	private Color m_topRimColourChange;
	private Color m_botRimColourChange;

	private GameObject m_environmentColours;
	private Vector4 m_topRimChangeR;
	private Vector4 m_topRimChangeG;
	private Vector4 m_topRimChangeB;
	private Vector4 m_botRimChangeR;
	private Vector4 m_botRimChangeG;
	private Vector4 m_botRimChangeB;

	void OnEnable()
	{			
		SceneSwapScript.OnStateChangedEvent += ModifyMaterial;
	}
	
	void OnDisable()
	{			
		SceneSwapScript.OnStateChangedEvent -= ModifyMaterial;
	}
	
	/// <summary>
	/// Only FlashToShow and TrainingToFlash change anything; every other state returns before any
	/// material is touched.
	/// </summary>
	void ModifyMaterial( SceneSwapScript.SceneState newState )
	{
		if(newState == SceneSwapScript.SceneState.FlashToShow) 
		{
			m_environmentColours = m_colourCoordinatorShow;
		}

		else if(newState == SceneSwapScript.SceneState.TrainingToFlash)
		{
			m_environmentColours = m_colourCoordinatorTrain;
		}

		else
		{
			return;
		}

		Renderer rend = GetComponent<Renderer>();
		// sharedMaterials are the materials themselves, not per-renderer copies, so each change
		// here reaches every renderer that uses them.
		Material[] materials = rend.sharedMaterials;

		foreach ( Material mat in materials ) 
		{
			// Empty material slots are skipped.
			if (mat != null) 
			{
				m_fillChange = m_environmentColours.GetComponent<LightColour>().m_fill;
				mat.SetColor("_LightColour", m_fillChange);

				m_ambChange = m_environmentColours.GetComponent<LightColour>().m_ambient;
				mat.SetColor("_AmbientColour", m_ambChange);

				m_keyChange = m_environmentColours.GetComponent<LightColour>().m_key;
				mat.SetColor("_KeyLight", m_keyChange);

				m_powerChange = m_environmentColours.GetComponent<LightColour>().m_lightPower;
				mat.SetFloat("_LightPower", m_powerChange);

				// _LightVector is updated one component at a time: each step reads the current
				// value, replaces x, then y, then z, and writes it back, so w and the components
				// not being set are kept.
				m_lightVectorChangeX = (Vector4)mat.GetColor("_LightVector");
				m_lightVectorChangeX[0] = m_environmentColours.GetComponent<LightColour>().m_lightX;
				mat.SetVector("_LightVector", m_lightVectorChangeX);

				m_lightVectorChangeY = (Vector4)mat.GetColor("_LightVector");
				m_lightVectorChangeY[1] = m_environmentColours.GetComponent<LightColour>().m_lightY;
				mat.SetVector("_LightVector", m_lightVectorChangeY);

				m_lightVectorChangeZ = (Vector4)mat.GetColor("_LightVector");
				m_lightVectorChangeZ[2] = m_environmentColours.GetComponent<LightColour>().m_lightZ;
				mat.SetVector("_LightVector", m_lightVectorChangeZ);

				m_rimPowerChange = m_environmentColours.GetComponent<LightColour>().m_rimPower;
				mat.SetFloat("_RimPower", m_rimPowerChange);

				m_topRimColourChange = m_environmentColours.GetComponent<LightColour>().m_topRim;
				mat.SetColor("_TopRim", m_topRimColourChange);

				m_botRimColourChange = m_environmentColours.GetComponent<LightColour>().m_botRim;
				mat.SetColor("_BottomRim", m_botRimColourChange);
			}
		}
	}
}
