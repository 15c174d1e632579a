/*
 * Switches the scene's lighting between flash, show, training and judges setups as the scene-swap
 * state changes. Awake marks the SceneLighting component as live only for the full dance show
 * loop. OnTransitionIn then activates the director and applies lighting for the current state, and
 * later state-change events reapply it. Show lighting can also place a floor image chosen by the
 * current music track, and copies the dress material's colours onto the jumbotron and the scene
 * lighting. The static event subscriptions follow OnEnable and OnDisable.
 */
using BRIBERO;
using BRIBERO.Sound;
using UnityEngine;

public class LightDirector : MonoBehaviour
{
	public AudioStartCore m_audioStartCore;

	// Private
	SceneLighting m_sceneLighting;

	// public
	public Color	m_trainingAmbientColour;
	public Color	m_showAmbientColour;
	public Color	m_judgesAmbientColour;
	public Color	m_flashAmbientColour;
	public GameObject  m_showLight;

	public float	m_musicBPM;
	
	/// <summary>
	/// Stays false until OnTransitionIn runs; until then SetupLighting ignores every state-change
	/// event.
	/// </summary>
	bool m_activated = false;
	
	public SkinnedMeshRenderer m_dress;//Patron track shaders gives me diffuse colours to use.
	public Material m_matDress;
	public Color m_dressColour1;
	public Color m_dressColour2;
	public Color m_dressColour1Alt;
	public Color m_dressColour2Alt;
	public MeshRenderer m_jumbtronMesh;
	
	// FloorImages...
	public Sprite m_floorImage_qs1;
	public Sprite m_floorImage_qs2;
	public Sprite m_floorImage_at1;
	public Sprite m_floorImage_at2;
	public Sprite m_floorImage_sa1;
	public Sprite m_floorImage_sa2;
	public Sprite m_floorImage_jv1;
	public Sprite m_floorImage_jv2;
	public Sprite m_floorImage_ch1;
	public Sprite m_floorImage_ch2;
	public Sprite m_floorImage_vw1;
	public Sprite m_floorImage_vw2;

	public SpriteRenderer m_floorImageRenderer;
	/// <summary>
	/// Chance, in the range 0 to 1, that show lighting places a track-specific floor image; 0 never
	/// places one.
	/// </summary>
	public float m_floorImageFromMusicProbability;
	public Vector3 m_charlestonFloorImagePos;
	
	// Use this for initialization
	void Awake ()
	{
		// Get this on awake
		m_sceneLighting = 	GetComponent<SceneLighting>();

		if ( GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow )
		{
			m_sceneLighting.m_isLiveShow = true;
			
		}
		else
		{
			m_sceneLighting.m_isLiveShow = false;
			
		}
	}
	
	// Use this for initialization
	void Start () 
	{
		// Replaces any inspector-assigned reference with the first AudioStartCore found in the
		// scene; SetFloorImage reads the music track name from it.
		m_audioStartCore = FindObjectOfType<AudioStartCore>();		
	}


	// Need info on BPM coloururshit.
	public void OnMusicSyncEntry(float BPM, object cookie, object callbackInfo)
	{
		m_musicBPM = BPM;				
	}

	public void OnTransitionIn()
	{
		m_activated = true;
	
		// Set lighting up from scene state...
		SceneSwapScript swapScript = GetComponent<SceneSwapScript>();	
		// Applies lighting for the state that is already current at transition time, because the
		// state-change event for it may have fired while the director was still inactive.
		SetupLighting(swapScript.GetState());
	}

	void SceneSwapStateCB(SceneSwapScript.SceneState eSceneState)
	{
		SetupLighting(eSceneState);
	}

	void SetupLighting(SceneSwapScript.SceneState eSceneState)
	{
		if(!m_activated)
		{
			return;
		}
		
		// The order of checks matters. Flash wins in any loop. In the FullDanceTraining loop every
		// other state gets show lighting, so a Training state there never reaches the training
		// branch. States that match no branch leave the lighting unchanged.
		if ( eSceneState == SceneSwapScript.SceneState.Flash )
		{
			SetupFlashLighting();
		}
		else if ((GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow&&(eSceneState == SceneSwapScript.SceneState.Show || eSceneState == SceneSwapScript.SceneState.FlashToShow))
			     || GameManager.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceTraining )
		{
			SetupShowLighting();
		}
		else if ( eSceneState == SceneSwapScript.SceneState.Training )
		{
			SetupTrainingLighting();
		}
		else if ( eSceneState == SceneSwapScript.SceneState.Judges )
		{
			SetupJudgesLighting();
		}
	}	

	void SetupFlashLighting()
	{
		m_sceneLighting.enabled = false;
		RenderSettings.fog = false;
		RenderSettings.ambientLight = m_flashAmbientColour;
		m_showLight.SetActive(false);
	}

	void SetupTrainingLighting()
	{
		m_sceneLighting.enabled = false;
		RenderSettings.fog = false;
		RenderSettings.ambientLight = m_trainingAmbientColour;
		m_showLight.SetActive(false);
	}

	void SetupShowLighting()
	{
		m_sceneLighting.enabled = true;
		RenderSettings.fog = true;
		RenderSettings.ambientLight = m_showAmbientColour;
		m_showLight.SetActive(true);
		// Accessing Renderer.material gives this renderer its own material instance. It must be
		// assigned before DelayedSetColours, which reads the dress colours from it.
		m_matDress = m_dress.material;

		SetFloorImage();

		DelayedSetColours();
	}

	void SetFloorImage()
	{
		// Sprite Renderer on floor to graphics to MUSIC track!

		if(m_floorImageRenderer != null)
		{
			// Random.Range with float bounds returns a value from 0 to 1, so with a probability of
			// 0.3 roughly three in ten show setups get a floor image.
			if(Random.Range(0f, 1.0f) < m_floorImageFromMusicProbability)
			{
				// Track Music track..
				string currentTrackString = m_audioStartCore.SundayMusicTrack;
				if(currentTrackString != null && currentTrackString.Length > 0)
				{
					Debug.Log("TRACK NAME " + currentTrackString);
					
					Sprite floorImg = new Sprite();
					
					if(currentTrackString == "Sunday_Quickstep1")
					{
						floorImg = m_floorImage_qs1;
					}
					else if(currentTrackString == "Sunday_Quickstep2")
					{
						floorImg = m_floorImage_qs2;					
					}
					else if(currentTrackString == "Sunday_ArgentineTango1")
					{
						floorImg = m_floorImage_at1;
					}
					else if(currentTrackString == "Sunday_ArgentineTango2")
					{
						floorImg = m_floorImage_at2;					
					}
					else if(currentTrackString == "Sunday_Charleston1")
					{
						floorImg = m_floorImage_ch1;
						// Charleston has zoomed logo need to move position?
						m_floorImageRenderer.transform.localPosition = m_charlestonFloorImagePos;
					}
					else if(currentTrackString == "Sunday_Charleston2")
					{
						floorImg = m_floorImage_ch2;			
						m_floorImageRenderer.transform.localPosition = m_charlestonFloorImagePos;
					}
					else if(currentTrackString == "Sunday_Jive1")
					{
						floorImg = m_floorImage_jv1;
					}
					else if(currentTrackString == "Sunday_Jive2")
					{
						floorImg = m_floorImage_jv2;					
					}
					else if(currentTrackString == "Sunday_Waltz1")
					{
						floorImg = m_floorImage_vw1;					
					}
					else if(currentTrackString == "Sunday_Waltz2")
					{
						floorImg = m_floorImage_vw2;
					}
					else if(currentTrackString == "Sunday_Salsa1")
					{
						floorImg = m_floorImage_sa1;
					}
					else if(currentTrackString == "Sunday_Salsa2")
					{
						floorImg = m_floorImage_sa2;	
					}
						
					// Check Image
					if(floorImg != null)
					{
						// Use image.. 
						m_floorImageRenderer.sprite = floorImg;
						m_floorImageRenderer.gameObject.SetActive(true);
					}			
				}
			}
		}
	}

	void DelayedSetColours()
	{
		// get dress main8 colour update main lighting..
		m_dressColour1 = m_matDress.GetColor("_Diffuse01");
		m_dressColour2 = m_matDress.GetColor("_Diffuse02");
		
		m_dressColour1Alt = m_matDress.GetColor("SpecColour01");
		m_dressColour2Alt = m_matDress.GetColor("SpecColour02");
		
		float H, S, V;
		// Pure black is treated as unset, and the specular colour is used instead for that slot.
		if ( m_dressColour1 == Color.black )
		{
			// try alt dress colours...
			m_dressColour1 = m_dressColour1Alt;
		}
		
		if ( m_dressColour2 == Color.black )
		{
			// try alt dress colours...
			m_dressColour2 = m_dressColour2Alt;
		}
		
		{
			Color.RGBToHSV(m_dressColour1, out H, out S, out V);
		}
		
		// Converting to HSV and straight back leaves the first colour as it was. The second colour
		// keeps only its hue and is forced to full saturation and value; for example, a dark red
		// (0.5, 0, 0) becomes pure red (1, 0, 0).
		Color pcol01 = Color.HSVToRGB(H, S, V);
		
		{
			Color.RGBToHSV(m_dressColour2, out H, out S, out V);
		}
		
		S = 1.0f;
		V = 1.0f;
		Color pcol02 = Color.HSVToRGB(H, S, V);
		
		
		// update jumbotron colours
		if ( m_dressColour1 != Color.black )
		{
			m_jumbtronMesh.material.SetColor("_Diffuse01", m_dressColour1);			
			
			// Client also wants Scene Lighting Changed for Rave Zone specifically..
			// This is done this way so we can ship without changes to SceneLighting.cs and associated shaders
			m_sceneLighting.m_colour01 = pcol01;
		}
		
		if ( m_dressColour2 != Color.black )
		{
			// Rave Zone Specific Lighting Colours -->
			m_sceneLighting.m_colour02 = pcol02;			
		}			
	}

	void SetupJudgesLighting()
	{
		m_sceneLighting.enabled = false;
		RenderSettings.fog = true;
		RenderSettings.ambientLight = m_judgesAmbientColour;
		m_showLight.SetActive(true);
	}

	void OnEnable()
	{
		// Static events keep a reference to this handler, so the matching removals in OnDisable
		// stop a disabled or destroyed director from receiving callbacks.
		MusicCallbackListener.OnMusicSyncEntry += OnMusicSyncEntry;
		
		// Listen when new scene is loaded..
		SceneSwapScript.OnStateChangedEvent += SceneSwapStateCB;
	}
	
	
	void OnDisable()
	{
		MusicCallbackListener.OnMusicSyncEntry -= OnMusicSyncEntry;
		
		SceneSwapScript.OnStateChangedEvent -= SceneSwapStateCB;
	}
	
	
}
