/*
 * Places this scene's lightmaps into a shared table of eight lightmap slots and points every
 * renderer in the scene at the slots it was given. Start builds, for known scene names, a list of
 * enforcers that pin chosen meshes to fixed lightmap indices. AssignLightmaps runs only in play
 * mode. It first applies those enforcers, then claims one free slot per setup, publishes the table
 * to LightmapSettings, and shifts each renderer's index from the scene's lowest index onto its
 * claimed slot. Destroy or OnDestroy returns the claimed slots and publishes the table again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using BRIBERO;

[ExecuteInEditMode]
public class AssignLightmap : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance: slot i holds the lightmap published at global index i, and free
	/// slots hold an empty LightmapData. Its length of eight caps how many setups all instances
	/// together can place.
	/// </summary>
	static LightmapData [] lightmaps = new LightmapData[] { new LightmapData(), new LightmapData(), new LightmapData(), new LightmapData(), new LightmapData(), new LightmapData(), new LightmapData(), new LightmapData()};
	/// <summary>
	/// Bit i set means slot i of lightmaps is claimed; AllocateLightmap sets bits and OnDestroy
	/// clears them.
	/// </summary>
	static int  lightmapsInUse = 0x0;
	
	/// <summary>
	/// One entry per lightmap of this scene, in the scene's own index order from its lowest index;
	/// rebuilt by WriteEnforcersToSetups when m_alwaysEnforce is set.
	/// </summary>
	[HideInInspector] public LightmapSetup [] setups;
	
	/// <summary>
	/// Slot claimed for each setup, in the same order as setups, or -1 where none was free; null
	/// before AssignLightmaps and after OnDestroy.
	/// </summary>
	private int [] lightmapIndices;

    public LightmapEnforcer[] m_enforcers;

    /// <summary>
    /// When true, enforcer indices are written to their renderers on every assignment and setups is
    /// rebuilt from the enforcer textures.
    /// </summary>
    public bool m_alwaysEnforce;

    /// <summary>
    /// Returns the lowest free slot and marks it used, or -1 when all eight are taken. Example:
    /// with bits 0 and 2 set (mask 5), i=1 is the first clear bit, so the mask becomes 7 and 1 is
    /// returned.
    /// </summary>
    public static int AllocateLightmap()
	{
		for(int i = 0; i < lightmaps.Length; ++i)
		{
			if((lightmapsInUse & (1<<i)) == 0)
			{
				lightmapsInUse |= 1<<i;
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// ExecuteInEditMode makes this run in edit mode too, so the enforcer list is also built
	/// outside play mode.
	/// </summary>
	void  Start()
	{
        CreateLightmapEnforcement();
	}

    public void AssignLightmaps()
    {
        // Slot allocation and remapping happen only in play mode; with no setups nothing is
        // claimed or remapped.
        if (!Application.isPlaying || setups == null)
        {
            return;
        }

        // Must run before setups is read below: with m_alwaysEnforce it replaces setups, and it
        // writes enforcer indices onto renderers that the remap pass then shifts.
        EnforceLightmaps();

        lightmapIndices = new int[setups.Length];

        for (int i = 0; i < lightmapIndices.Length; ++i)
        {
            LightmapSetup setup = setups[i];
            // Pairs with OnDestroy, which frees the slots recorded here; a second call before that
            // claims fresh slots.
            int lightmapIndex = AssignLightmap.AllocateLightmap();
            lightmapIndices[i] = lightmapIndex;

            LightmapData data = new LightmapData();
            data.lightmapDir = setup.nearTexture;
            data.lightmapColor = setup.farTexture;
            // A -1 from a full table is still recorded, so renderers mapped to this setup get
            // index -1 below and lose their lightmap.
            if (lightmapIndex >= 0 && lightmapIndex < lightmaps.Length)
            {
                lightmaps[lightmapIndex] = data;
            }
        }

        // The whole eight-slot table is assigned, so lightmaps placed by other instances stay
        // where they are.
        LightmapSettings.lightmaps = lightmaps;

        // minIndex is the scene-local index that maps to setups[0]; it stays -1 when no renderer
        // is lightmapped, and then every renderer is cleared below.
        int minIndex = -1;
        if (m_alwaysEnforce)
        {
            // Taken from the lowest enforcer index because with m_alwaysEnforce the setups come
            // from WriteEnforcersToSetups, which offsets them by that same value.
            minIndex = 0xffff;
            foreach (LightmapEnforcer enforcer in m_enforcers)
            {
                if (enforcer.lightmapIndex < minIndex)
                {
                    minIndex = enforcer.lightmapIndex;
                }
            }
        }
        else
        {
            Scene scene = gameObject.scene;
            GameObject[] rootObjects = scene.GetRootGameObjects();
            foreach (GameObject rootObject in rootObjects)
            {
                // Loop through all the renderers recursively, find the lowest assigned lightmap index
                foreach (Renderer r in rootObject.GetComponentsInChildren<Renderer>(true))
                {
                    if (r.lightmapIndex >= 0)
                    {
                        if (minIndex < 0 || r.lightmapIndex < minIndex)
                        {
                            minIndex = r.lightmapIndex;
                        }
                    }
                }
            }
        }

        // Assign new lightmap on all the objects
        Scene sceneCheck = gameObject.scene;
        GameObject[] rootObjectsCheck = sceneCheck.GetRootGameObjects();
        foreach (GameObject rootObject in rootObjectsCheck)
        {
            // Loop through all the renderers recursively, remap or clear the lightmaps
            foreach (Renderer r in rootObject.GetComponentsInChildren<Renderer>(true))
            {
                // Example: with minIndex 25 and two setups on slots 3 and 4, a renderer at 25
                // moves to 3 and one at 26 to 4, while one at 24 or 27 is set to -1.
                if (r.lightmapIndex >= 0 && r.lightmapIndex >= minIndex && (r.lightmapIndex - minIndex) < lightmapIndices.Length)
                {
                    r.lightmapIndex = lightmapIndices[(r.lightmapIndex - minIndex)];
                }
                else
                {
                    r.lightmapIndex = -1; // Clear any lightmaps assigned by the asset
                }
            }
        }
    }

    /// <summary>
    /// Public route to the same release as OnDestroy, for freeing slots while the object still
    /// exists.
    /// </summary>
    public void Destroy()
    {
        OnDestroy();
    }

    void OnDestroy()
	{
        if (!Application.isPlaying || setups == null)
        {
            return;
        }

		if(lightmapIndices != null)
		{
			for(int i = 0; i < lightmapIndices.Length; ++i)
			{
				int lightmapIndex = lightmapIndices[i];
				if(lightmapIndex >= 0 && lightmapIndex < lightmaps.Length)
				{
					lightmaps[lightmapIndex] = new LightmapData();
					lightmapsInUse &= ~(1<<lightmapIndex);
				}
			}
		}

        LightmapSettings.lightmaps = lightmaps;

		// Cleared so a later Destroy or OnDestroy frees nothing twice; otherwise slots that
		// another instance has since claimed would be emptied and released.
		lightmapIndices = null;
	}
    
    public void CreateLightmapEnforcement()
    {
        // An enforcer list that is already set, for example in the Inspector or by an earlier
        // call, is kept as it is.
        if (m_enforcers != null && m_enforcers.Length > 0)
        {
            return;
        }

        // Names starting with Match3Scene choose which groups to fill. The exact name fills both
        // groups into four entries, Match3SceneTraining fills only the training room pair, and any
        // other such name fills only the studio pair. Names matching no branch leave m_enforcers
        // unchanged.
        if (gameObject.scene.name.StartsWith("Match3Scene"))
        {
            bool match3scene = false;

            bool tvscene = false;

            if (gameObject.scene.name == "Match3Scene")
            {
                m_enforcers = new LightmapEnforcer[4];
                match3scene = true;
                tvscene = true;
            }
            else
            {
                m_enforcers = new LightmapEnforcer[2];

                match3scene = (gameObject.scene.name == "Match3SceneTraining");
                tvscene = !match3scene;
            }

            int curEnforcer = 0;

            if (match3scene)
            {
                Transform trans = transform.Find("PracticeStudio/trainingRoom/Seasonal_UPDATE/EC_trainingRoom_Main_opti");
                // A missing node leaves that entry's node null, so EnforceLightmaps skips it, but
                // its index is still set and still counts in WriteEnforcersToSetups.
                if (trans != null)
                {
                    m_enforcers[curEnforcer].node = trans.gameObject;
                }
                // Both groups use indices 25 and 26, so the four-entry case yields only two
                // setups, and a later group with textures overwrites the earlier group's entry.
                m_enforcers[curEnforcer].lightmapIndex = 0x19; ++curEnforcer;

                trans = transform.Find("PracticeStudio/trainingRoom/Seasonal_UPDATE/EC_trainingRoom_Main_floor_opti");
                if (trans != null)
                {
                    m_enforcers[curEnforcer].node = trans.gameObject;
                }
                m_enforcers[curEnforcer].lightmapIndex = 0x1A; ++curEnforcer;
            }

            if (tvscene)
            {
                Transform trans = transform.Find("TelevisionStudio/Lightmap/MESH_TV_Stage_Main_opti");
                if (trans != null) 
                {
                    m_enforcers[curEnforcer].node = trans.gameObject;
                }
                m_enforcers[curEnforcer].lightmapIndex = 0x19; ++curEnforcer;
            
                trans = transform.Find("TelevisionStudio/Lightmap/MESH_TV_Stage_Main_floor_opti");
                if (trans != null)
                {
                    m_enforcers[curEnforcer].node = trans.gameObject;
                }
                m_enforcers[curEnforcer].lightmapIndex = 0x1A; ++curEnforcer;
            }
        }
        else if (gameObject.scene.name == "MapScene")
        {	
            // These scenes pin their meshes to indices 0 and 1, or to 0 alone in the leaderboard
            // scene.
            m_enforcers = new LightmapEnforcer[2];

            Transform trans = transform.Find("RedRoom_previs/Seasonal_UPDATE/ShadowCasting/MESH_REDROOM_Floor_Right");
            if (trans != null) 
            {
                m_enforcers[0].node = trans.gameObject;
            }
            m_enforcers[0].lightmapIndex = 0x0;
            trans = transform.Find("RedRoom_previs/Seasonal_UPDATE/ShadowCasting/MESH_REDROOM_main_opti");
            if (trans != null)
            {
                m_enforcers[1].node = trans.gameObject;
            }
            m_enforcers[1].lightmapIndex = 0x1;
        }
        else if (gameObject.scene.name == "DilemmaScene") 
        {	
            m_enforcers = new LightmapEnforcer[2];

            Transform trans = transform.Find("Background/mesh/MESH_DILEMMA_Main_opti");
            if (trans != null) 
            {
                m_enforcers[0].node = trans.gameObject;
            }
            m_enforcers[0].lightmapIndex = 0x0;
            trans = transform.Find("Background/mesh/MESH_DILEMMA_Floor_opti");
            if (trans != null)
            {
                m_enforcers[1].node = trans.gameObject;
            }
            m_enforcers[1].lightmapIndex = 0x1;
        }
        else if (gameObject.scene.name == "WardrobeScene")
        {
            m_enforcers = new LightmapEnforcer[2];

            Transform trans = transform.Find("wardrobeEnvironment/DressingRoom_test/MESH_WARDROBE_main_opti");
            if (trans != null) 
            {
                m_enforcers[0].node = trans.gameObject;
            }
            m_enforcers[0].lightmapIndex = 0x0;
            trans = transform.Find("wardrobeEnvironment/DressingRoom_test/MESH_WARDROBE_main_floor_opti");
            if (trans != null)
            {
                m_enforcers[1].node = trans.gameObject;
            }
            m_enforcers[1].lightmapIndex = 0x1;
        }
        else if (gameObject.scene.name == "LeaderboardsScene") 
        {	
            m_enforcers = new LightmapEnforcer[1];

            Transform trans = transform.Find("Camera/Mesh_Leaderboard_Mesh");
            if (trans != null) 
            {
                m_enforcers[0].node = trans.gameObject;
            }
            m_enforcers[0].lightmapIndex = 0x0;
        }
    }

    // This function checks if any of the lightmaps haven't been assigned, and if so over-rides all
    // lightmaps assigned in the node with the setting found on node (which are hard-coded into the scene).
    private void EnforceLightmaps()
    {
        // With no enforcer list nothing is written to renderers, but m_alwaysEnforce still
        // rebuilds setups below.
        if (m_enforcers != null)
        {
            bool foundAtLeastOneUnassigned = false;
            foreach (LightmapEnforcer enforcer in m_enforcers)
            {
                if (enforcer.node != null)
                {
                    Renderer rend = enforcer.node.GetComponent<Renderer>();
                    // Only a renderer found at -1 counts; a node whose renderer holds any other
                    // index, even one different from its enforcer's, does not start enforcement.
                    if (rend.lightmapIndex == -1)
                    {
                        foundAtLeastOneUnassigned = true;
                    }
                }
            }

            if (foundAtLeastOneUnassigned || m_alwaysEnforce)
            {
                if (foundAtLeastOneUnassigned ) { BRIBERO.Debug.LogError("AssignLightmaps - foundAtLeastOneUnassigned"); }
                foreach (LightmapEnforcer enforcer in m_enforcers)
                {
                    if (enforcer.node != null)
                    {
                        Renderer rend = enforcer.node.GetComponent<Renderer>();
                        rend.lightmapIndex = enforcer.lightmapIndex;
                    }
                }
            }
        }

        // If enforcement is always on
        if (m_alwaysEnforce)
        {
            WriteEnforcersToSetups();
        }
    }

    // Writes the enforcement values to the setup values
    private void WriteEnforcersToSetups()
    {
        // These start values let the first enforcer replace minIndex, and any non-negative index
        // raise maxIndex.
        int minIndex = 0xffff;
        int maxIndex = 0;

        // Find minimum and maximum index used by any of the enforcers
        foreach (LightmapEnforcer enforcer in m_enforcers)
        {
            if (enforcer.lightmapIndex < minIndex)
            {
                minIndex = enforcer.lightmapIndex;
            }
            if (enforcer.lightmapIndex > maxIndex)
            {
                maxIndex = enforcer.lightmapIndex;
            }
        }

        // Allocate space in setup for all lights
        int setupSize = (maxIndex + 1) - minIndex;
        // Example: Match3Scene's indices 25 and 26 give 26+1-25 = 2 entries, with 25 landing in
        // setups[0]. The array is replaced, so setups from the Inspector are dropped, and entries
        // with no textured enforcer stay default.
        setups = new LightmapSetup[setupSize];
        foreach (LightmapEnforcer enforcer in m_enforcers)
        {
            // An enforcer without textures widens the range but writes nothing into it.
            if (enforcer.nearTexture != null || enforcer.farTexture != null)
            { 
                int targetIndex = enforcer.lightmapIndex - minIndex;
                setups[targetIndex].farTexture = enforcer.farTexture;
                setups[targetIndex].nearTexture = enforcer.nearTexture;
            }
        }
    }
}
