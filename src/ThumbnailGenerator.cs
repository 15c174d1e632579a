/*
 * Renders item thumbnails by lending out one of a fixed set of cloned scene setups, dressing its
 * character customisation with the requested part, and rendering its camera into one shared render
 * texture that is handed to the item. Awake picks a supported texture format, then builds the
 * setups from a static pool keyed by pool id, or from new instances. Each request runs as a
 * coroutine that waits for a free setup, swaps and renders, returns the setup, and notifies the
 * item. A separate cache recycles render textures keyed by exact size, depth and format.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class ThumbnailGenerator : MonoBehaviour
{
    [SerializeField]
    private GameObject m_thumbnailSetup;

    [SerializeField]
    private string m_poolId;

    /// <summary>
    /// 512 by 512 colour with a 16-bit depth buffer.
    /// </summary>
    private const int m_textureWidth = 512;
    private const int m_textureHeight = 512;
    private const int m_textureDepth = 16;

    [SerializeField]
    Vector3 m_thumbnailsOffset = new Vector3(-100.0f, 0.0f, 0.0f);

    // Added into m_thumbnailsOffset for each subsequent thumbnail
    [SerializeField]
    Vector3 m_distanceBetweenThumbnails = Vector3.zero;

    /// <summary>
    /// Tried in order, and the first supported format is used.
    /// </summary>
    List<RenderTextureFormat> m_textureFormats = new List<RenderTextureFormat>()
    {
        RenderTextureFormat.ARGB32,
        RenderTextureFormat.ARGBHalf
    };

    /// <summary>
    /// Every setup instance this generator owns, whether instantiated or taken from the pool;
    /// DestroyClones destroys or re-pools them.
    /// </summary>
    List<GameObject> m_clones = new List<GameObject>();
    private List<GameObject> m_clonesPool;
    
    [SerializeField]
    int m_setupsCount = 12;
    List<RenderTextureCache> m_renderTextureCache = new List<RenderTextureCache>();

    [System.Serializable] private class ThumbnailSetup
    {
        [HideInInspector] public ThumbnailSetupAdapter thumbnailAdapter;
    }

    /// <summary>
    /// A setup sits in the unavailable list while a request is using it and goes back to the end of
    /// this list afterwards.
    /// </summary>
    List<ThumbnailSetup> m_availableSetups = new List<ThumbnailSetup>();
    List<ThumbnailSetup> m_unavailableSetups = new List<ThumbnailSetup>();
    List<ThumbnailItem> m_activeRequests = new List<ThumbnailItem>();

    /// <summary>
    /// Every setup camera targets this one texture, so each render overwrites the last.
    /// </summary>
    RenderTexture ms_renderTexture = null;
    CharacterCustomisation m_characterCustomisation = null;
    /// <summary>
    /// Static, so clones parked under a pool id outlive this component and can be reused by any
    /// generator with the same id.
    /// </summary>
    static Dictionary<string, List<GameObject>> ms_clonesPools = new Dictionary<string, List<GameObject>>();
    static int ms_cloneIndex = 0;
    int m_renderTexturesAllocated = 0;

#region Debug Info
    /// <summary>
    /// Counters that are only written here; each pair tracks a current value and its peak.
    /// </summary>
    static int ms_activeRequests = 0;
    static int ms_mostActiveRequests = 0;
    static int ms_activeSwaps = 0;
    static int ms_mostActiveSwaps = 0;
#endregion

    /// <summary>
    /// Static flag shared by all generators, set while a request renders and assigns the shared
    /// texture.
    /// </summary>
    static bool ms_renderBlock = false;

#region MonoBehaviour methods
    void Awake()
    {
        // Resetting these statics also affects any other generator that is still running.
        ms_activeSwaps = 0;
        ms_renderBlock = false;
        if (ms_renderTexture == null)
        {
            // Set only when ARGBHalf was tried and found unsupported, so the fallback below runs
            // only if the format list lacks ARGBHalf. If no format is supported, the texture stays
            // null and ThumbnailRequest finishes items at once.
            bool checkedForHalf = false;
            foreach (RenderTextureFormat format in m_textureFormats)
            {
                if (SystemInfo.SupportsRenderTextureFormat(format))
                {
                    ms_renderTexture = new RenderTexture(m_textureWidth, m_textureHeight, m_textureDepth, format);
                    break;
                }

                if (format == RenderTextureFormat.ARGBHalf)
                {
                    checkedForHalf = true;
                }
            }

            if (ms_renderTexture == null && !checkedForHalf)
            {
                ms_renderTexture = new RenderTexture(m_textureWidth, m_textureHeight, m_textureDepth, RenderTextureFormat.ARGBHalf);
            }
        }

        // Parks or destroys any clones this component already held before it builds new ones.
        DestroyClones();

        m_clonesPool = null;
        string poolRefId = string.Empty;
        if (string.IsNullOrEmpty(m_poolId) == false)
        {
            if (ms_clonesPools.ContainsKey(m_poolId) == false)
            {
                ms_clonesPools[m_poolId] = new List<GameObject>();
            }

            m_clonesPool = ms_clonesPools[m_poolId];
            poolRefId = "_" + m_poolId;
        }

        m_thumbnailSetup.SetActive(false);

        m_availableSetups = new List<ThumbnailSetup>();

        for (int i = 0; i < m_setupsCount; ++i)
        {
            ThumbnailSetup thumbnailSetup = new ThumbnailSetup();

            GameObject thumbnailInstance = null;

            if (m_clonesPool != null)
            {
                // Destroyed pool entries compare equal to null in Unity and are discarded until a
                // live one is found or the pool is empty.
                while (m_clonesPool.Count > 0)
                {
                    thumbnailInstance = m_clonesPool[0];
                    m_clonesPool.RemoveAt(0);

                    if (thumbnailInstance != null)
                    {
                        break;
                    }
                }
            }

            if (thumbnailInstance == null)
            {
                thumbnailInstance = Instantiate(m_thumbnailSetup) as GameObject;

                // The static index keeps names unique across generators, in the form template
                // name, then underscore and pool id when a pool is set, then underscore and index.
                ++ms_cloneIndex;
                string thumbnailSetupName = string.Format("{0}{1}_{2}", m_thumbnailSetup.name, poolRefId, ms_cloneIndex);
                thumbnailInstance.name = thumbnailSetupName;
            }

            // Injection runs for pooled and new instances alike.
            GlobalCompositionRoot.Instance.Container.InjectGameObject(thumbnailInstance, true, true);
            thumbnailInstance.transform.SetParent(m_thumbnailSetup.transform.parent);

            ThumbnailSetupAdapter thumbnailAdapter = thumbnailInstance.GetComponent<ThumbnailSetupAdapter>();
            // Setup i sits at the template position plus the offset plus i times the spacing; for
            // example, i = 2 with spacing (0,0,10) gives the template position + (-100,0,20).
            thumbnailInstance.transform.position = m_thumbnailSetup.transform.position + (m_thumbnailsOffset + ((float)i * m_distanceBetweenThumbnails));
            
            thumbnailSetup.thumbnailAdapter = thumbnailAdapter;
            thumbnailSetup.thumbnailAdapter.m_camera.targetTexture = ms_renderTexture;

            if (m_clonesPool != null)
            {
                // Only pooled clones get this flag.
                thumbnailSetup.thumbnailAdapter.SetAssertOnDestroy();
            }

            m_availableSetups.Add(thumbnailSetup);

            // The template stays inactive, while each clone is switched on.
            thumbnailInstance.SetActive(true);

            m_clones.Add(thumbnailInstance);
        }
    }
    
    void OnDestroy()
    {
        // Active requests are aborted first so that their items return textures before the clones
        // go away.
        AbortCurrentRequests();
        
        if (m_clones.Count > 0)
        {
            DestroyClones();
        }
    }

    void DestroyClones()
    {
        foreach (GameObject clone in m_clones)
        {
            if (clone == null)
			{
				continue;
			}

            // Without a pool, clones are destroyed; with one, they are detached and deactivated so
            // that a later Awake under the same id can take them.
            if (m_clonesPool == null)
            {
                Destroy(clone);
            }
            else
            {
                clone.transform.SetParent(null);
                clone.SetActive(false);
                m_clonesPool.Add(clone);
            }
        }

        m_clones.Clear();

        m_availableSetups.Clear();
        m_unavailableSetups.Clear();
    }
#endregion

    private bool IsItemValidAndVisible(ThumbnailItem item)
    {
        return item != null && item.IsValid() && item.IsVisible();
    }

    public void ThumbnailRequest(ThumbnailItem item)
    {
        // Without a texture or template no coroutine starts, and the item is told it has finished
        // right away.
        if (ms_renderTexture == null || m_thumbnailSetup == null)
        {
            if (item != null)
            {
                item.ThumbnailRequestFinished();
            }

            return;
        }

        StartCoroutine(BeginThumbnailRequest(item));
    }

    private IEnumerator BeginThumbnailRequest(ThumbnailItem item)
    {
        // Tracked so that AbortCurrentRequests can reach every item that has not finished.
        m_activeRequests.Add(item);

        ++ms_activeRequests;
        if (ms_activeRequests > ms_mostActiveRequests)
        {
            ms_mostActiveRequests = ms_activeRequests;
        }

        // Polls once per frame, and gives up when the item becomes invalid or invisible, but still
        // falls through to the cleanup below.
        while(m_availableSetups.Count == 0)
        {
            if (IsItemValidAndVisible(item) == false)
            {
                break;
            }

            yield return null;
        }

        if (IsItemValidAndVisible(item) == true)
        {
            // Setups are taken from the front and returned to the back once the render coroutine
            // ends.
            ThumbnailSetup setup = m_availableSetups[0];
            m_availableSetups.RemoveAt(0);
            m_unavailableSetups.Add(setup);

            yield return StartCoroutine(ThumbnailRequest_Internal(item, setup));

            m_unavailableSetups.Remove(setup);
            m_availableSetups.Add(setup);
        }

        // AbortCurrentRequests may already have cleared the list while this coroutine waited.
        if (m_activeRequests.Contains(item))
        {
            m_activeRequests.Remove(item);
        }

        --ms_activeRequests;

        // Every request notifies its item exactly once at the end, whether a render happened or
        // not.
        if (item != null)
        {
            item.ThumbnailRequestFinished();
        }
    }

    private IEnumerator ThumbnailRequest_Internal(ThumbnailItem item, ThumbnailSetup setup)
    {
        // The node depends on part, accessory placement and camera index; a null node means
        // nothing is rendered, but the request still completes.
        GameObject cameraNode = setup.thumbnailAdapter.GetCameraNode(item.m_part, item.m_accessoryPlacement, item.m_cameraIndex);
        if (cameraNode != null)
        {
            if (IsItemValidAndVisible(item) == false)
            {
                yield break;
            }

            ++ms_activeSwaps;
            if (ms_activeSwaps > ms_mostActiveSwaps)
            {
                ms_mostActiveSwaps = ms_activeSwaps;
            }

            CharacterCustomisation characterCustomisation = setup.thumbnailAdapter.m_charCustomisation;
            if (characterCustomisation != null)
            {
                // Copies hair, head and body meshes, materials and colour ids from the character
                // given to SetCustom; it does nothing if none was given.
                ApplyCustom(m_characterCustomisation, characterCustomisation);
                setup.thumbnailAdapter.DisableAllMannequins();

                if (item.m_part == CharacterCustomisation.Part.Clothing)
                {
                    // A missing recipe falls back to the default mannequin.
                    var clothingItem = characterCustomisation.GetClothingRecipe(item.m_itemId);

                    var mannequin = (clothingItem != null) ? clothingItem.m_mannequinToUse : ClothingRecipe.MannequinToUse.Default;

                    setup.thumbnailAdapter.SelectMannequinToUse(mannequin);
                }

                // Only the requested part stays enabled, and thumbnail mode is on only around the
                // asynchronous swap.
                characterCustomisation.EnableOnly(item.m_part);
                characterCustomisation.SetIsThumbnail(true);

                if (item.m_part == CharacterCustomisation.Part.Accessory && item.m_accessoryPlacement == AccessoryPlacement.Head)
                {
                    // A head accessory is swapped in through a fresh CharacterData holding just
                    // that accessory and a fixed hair id.
                    CharacterData characterData = new CharacterData();

                    if (characterData.accessoryIds == null)
                    {
                        characterData.accessoryIds = new List<string>();
                    }

                    characterData.accessoryIds.Add(item.m_itemId);

                    // We want to always use the short hair for thumbnails so the accessory positioning looks correct
                    characterData.hairId = "HAIR5";

                    yield return StartCoroutine(characterCustomisation.SwapPartAndCompleteAsync(characterData));
                }
                else
                {
                    yield return StartCoroutine(characterCustomisation.SwapPartAndCompleteAsync(item.m_part, item.m_itemId));
                }

                characterCustomisation.SetIsThumbnail(false);
            }

            --ms_activeSwaps;

            // If the item goes invalid while waiting, the coroutine exits without claiming the
            // flag.
            while (ms_renderBlock == true)
            {
                if (IsItemValidAndVisible(item) == false)
                {
                    yield break;
                }

                yield return null;
            }

            ms_renderBlock = true;

            if (IsItemValidAndVisible(item) == true)
            {
                if(setup.thumbnailAdapter.m_lightingRig)
                {
                    setup.thumbnailAdapter.m_lightingRig.EnableThisFrame();
                }
                // The camera node is what has been set up per part, so the camera is attached to it.
                setup.thumbnailAdapter.m_camera.transform.SetParent(cameraNode.transform, false);
                setup.thumbnailAdapter.m_camera.transform.localPosition = Vector3.zero; //// reset local offset
                // Reassigned in case the camera's target was changed since Awake.
                setup.thumbnailAdapter.m_camera.targetTexture = ms_renderTexture;

                setup.thumbnailAdapter.m_camera.Render();

                // Runs after the render, once this setup's lighting rig has been enabled for this
                // frame.
                LightingRig.ReapplyCurrent();
            }

            if (IsItemValidAndVisible(item) == true)
            {
                item.AssignThumbnail(ms_renderTexture, GetThumbnailSize(item));
            }

            ms_renderBlock = false;            
        }
    }

    private ThumbnailItem.ThumbnailSize GetThumbnailSize(ThumbnailItem item)
    {
        // Clothing keeps the render texture size, and every other part, including a null item,
        // uses NextPower2_Cache.
        if (item != null && item.m_part == CharacterCustomisation.Part.Clothing)
        {
            return ThumbnailItem.ThumbnailSize.RenderTextureSize;
        }
        else
        {
            return ThumbnailItem.ThumbnailSize.NextPower2_Cache;
        }
    }

    /// <summary>
    /// Coroutines that are already running are not stopped here; their items are aborted and their
    /// textures returned, then every cached texture is released and destroyed and the allocation
    /// counter is reset.
    /// </summary>
    public void AbortCurrentRequests()
    {
        foreach (ThumbnailItem item in m_activeRequests)
        {
            item.Abort();
            item.ReturnTexture();
        }

        m_activeRequests.Clear();

		foreach (RenderTextureCache entry in m_renderTextureCache)
		{
			entry.ReleaseAll();
		}

        m_renderTextureCache.Clear();
        m_renderTexturesAllocated = 0;
    }

    /// <summary>
    /// Reuses a cached texture only on an exact match of all four parameters, or else allocates a
    /// new one and counts it. A 256x256 ARGB32 request with depth 0 will not reuse a returned
    /// texture with depth 16.
    /// </summary>
    public RenderTexture RequestRenderTexture(int width, int height, int depth, RenderTextureFormat format)
    {
        RenderTextureCache parameters = new RenderTextureCache(width, height, depth, format);

        RenderTextureCache entry = FindRenderTextureCache(parameters);
        RenderTexture result = entry == null ? null : entry.Take();
        if (result == null)
        {
            result = new RenderTexture(width, height, depth, format);
            ++m_renderTexturesAllocated;
        }

        return result;
    }

    public void ReturnRenderTexture(RenderTexture renderTexture)
    {
        // The key is read from the texture itself, and when no bucket matches, this key object
        // becomes the new bucket.
        RenderTextureCache parameters = new RenderTextureCache(renderTexture);

        RenderTextureCache entry = FindRenderTextureCache(parameters);
        if (entry == null)
        {
            entry = parameters;
            m_renderTextureCache.Add(entry);
        }

        entry.Add(renderTexture);
    }

    private RenderTextureCache FindRenderTextureCache(RenderTextureCache parameters)
    {
        // Linear search; the first matching bucket wins, and Return adds a bucket only when none
        // matches, so each key has at most one.
        foreach (RenderTextureCache entry in m_renderTextureCache)
        {
            if (entry.Matches(parameters) == true)
            {
                return entry;
            }
        }

        return null;
    }

    private class RenderTextureCache
    {
        public int m_width;
        public int m_height;
        public int m_depth;
        public RenderTextureFormat m_format;

        private List<RenderTexture> m_renderTextures = new List<RenderTexture>();

        public RenderTextureCache(RenderTexture renderTexture)
        {
            m_width = renderTexture.width;
            m_height = renderTexture.height;
            m_depth = renderTexture.depth;
            m_format = renderTexture.format;
        }

        public RenderTextureCache(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width;
            m_height = height;
            m_depth = depth;
            m_format = format;
        }

        public bool Matches(RenderTextureCache other)
        {
            return m_width == other.m_width &&
                    m_height == other.m_height &&
                    m_depth == other.m_depth &&
                    m_format == other.m_format;
        }

        public void Add(RenderTexture renderTexture)
        {
            m_renderTextures.Add(renderTexture);
        }

        public RenderTexture Take()
        {
            if (m_renderTextures.Count == 0)
            {
                return null;
            }

            // Hands out the oldest texture first.
            RenderTexture result = m_renderTextures[0];
            m_renderTextures.RemoveAt(0);

            return result;
        }

		public void ReleaseAll()
		{
			foreach (RenderTexture renderTexture in m_renderTextures)
			{
				// Release frees the texture's GPU memory, and DestroyImmediate then destroys the
				// object at once instead of at the end of the frame.
				renderTexture.Release();
				DestroyImmediate(renderTexture);
			}
			
			m_renderTextures.Clear();
		}
    }

    public void SetCustom(CharacterCustomisation characterCustomisation)
    {
        // Takes effect for swaps that run after this call; null turns the copying in ApplyCustom
        // off.
        m_characterCustomisation = characterCustomisation;
    }

    void ApplyCustom(CharacterCustomisation source, CharacterCustomisation destination)
    {
        if (source != null)
        {
            ApplyCustomRenderer(source.m_hairRenderer, destination.m_hairRenderer);
            ApplyCustomRenderer(source.m_headRenderer, destination.m_headRenderer);
            ApplyCustomRenderer(source.m_bodyRenderer, destination.m_bodyRenderer);

            destination.m_currentCharacterInfo.hairClrId = source.m_currentCharacterInfo.hairClrId;
            destination.m_currentCharacterInfo.skinClrId = source.m_currentCharacterInfo.skinClrId;
        }
    }

    void ApplyCustomRenderer(SkinnedMeshRenderer source, SkinnedMeshRenderer destination)
    {
        // The destination gets the source's shared mesh and shared material set rather than
        // per-renderer instances.
        destination.sharedMesh = source.sharedMesh;
        destination.sharedMaterials = source.sharedMaterials;
    }
}
