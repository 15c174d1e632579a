/*
 * Holds shadow settings for a Light and turns the configured extra shadow caster objects into a
 * flat list of their renderers and their children's renderers. The list is rebuilt on each enable
 * or UpdateExtraShadowCasters call, in edit mode as well as play mode.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Light))][ExecuteInEditMode]
public class GalvodorRealtimeLight : MonoBehaviour
{
	[SerializeField] private bool m_castShadows = false;
	[SerializeField] private GameObject[] m_extraShadowCasters;
	List<Renderer> m_extraShadowCastersList = new List<Renderer>();
    [Range(0, 1)]
    [SerializeField] private float m_cutShadows = 1f;

    private Light m_light;

	public bool CastShadows
	{
		get {return m_castShadows;}
		set {m_castShadows = value;}
	}

	public Light Light
	{
		// Null until OnEnable has run.
		get {return m_light;}
	}

	public List<Renderer> ExtraShadowCasters
	{
		get { return m_extraShadowCastersList; }
	}

    public float CutShadows {
        get { return m_cutShadows; }
    }

	void OnEnable()
	{
		m_light = GetComponent<Light>();
		UpdateExtraShadowCasters();
	}

	public void UpdateExtraShadowCasters()
	{
		// Clearing first keeps repeated calls from duplicating renderers; a null array or
		// destroyed entries are skipped.
		m_extraShadowCastersList.Clear();
		if (m_extraShadowCasters != null)
		{
			for(int i = 0; i<m_extraShadowCasters.Length; i++)
			{
				GameObject extraShadowCaster = m_extraShadowCasters[i];
				if (extraShadowCaster)
				{
					// Renderers of every non-null caster are appended to the list.
					m_extraShadowCastersList.AddRange(extraShadowCaster.GetComponentsInChildren<Renderer>());
				}
			}
		}
	}
}
