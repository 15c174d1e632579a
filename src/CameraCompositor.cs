/*
 * Renders a set of cameras into one shared render texture, at reduced resolution on mobile, and
 * draws that texture as a full-screen quad on a single composite camera through a command buffer.
 * Each Update drops vanished cameras and picks up new ones. A new camera, a changed MaxDPI or
 * Scale, or a disabled composite camera triggers RescaleResolution, which sizes the texture,
 * chooses the composite camera and installs the buffer. Other frames only refresh the quad's dim
 * colour and blur. Cameras taken into the composition are disabled and drawn only through Render
 * or ForceRender.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
 using UnityEngine.Rendering;
 using UnityEngine.UI;
public class CameraCompositor: MonoBehaviour {
	private static int m_blurName = -1;
	private const float m_screenResolutionScalerMin = 0.5f;
	private const float m_screenResolutionScalerMax = 0.75f;
	private const float m_largestSideMax = 1280.0f;
	/// <summary>
	/// Screen size is captured only while these are zero. Later rescales therefore start from the
	/// first measured size, not from a resolution that Screen.SetResolution has already lowered.
	/// </summary>
	private static float m_screenWidth = 0;
	private static float m_screenHeight = 0;
	private static CameraCompositor m_instance;
	private bool m_dirty = false;
	private float m_maxDPI = float.PositiveInfinity;
	private float m_scale = 1f;
	[SerializeField] private Material m_rttMaterial = null;
	[SerializeField] private Material m_blurMaterial;
	private CameraComposition m_compositeCamera;
	private Mesh m_rttMesh = null;
	private CommandBuffer m_rttCommandBuffer = null;
	private CameraClearFlags m_oldClearFlags;
	private RenderTexture m_rtt;
	private int m_pauseCount = 0;
    private List<CameraComposition> m_compositionCameras = new List<CameraComposition>();
    CameraEvent m_drawEvent = CameraEvent.BeforeForwardOpaque;

    private Camera[] m_activeCameras = new Camera[32];
    /// <summary>
    /// Cameras already examined by GatherAndSortCameras. Update removes destroyed or inactive ones,
    /// so when they come back they are examined again and mark the state dirty.
    /// </summary>
    private List<Camera> m_knownCameras = new List<Camera>();

    private float		m_dimmedAt = 0.0f;
    private int			m_dimCount = 0;
    private Canvas		m_currentlyDimmed = null;
    private Dimmer		m_currentDimmer = null;
 	[SerializeField] Color			m_dimColour;
 	[SerializeField] float			m_dimDuration;
 	[SerializeField] float			m_dimBlur;
    public static CameraCompositor Instance
    {
        get { return m_instance; }
    }
    /// <summary>
    /// Returns the first active composition camera tagged MainCamera, in sorted order. If there is
    /// none, it falls back to Camera.main.
    /// </summary>
    public Camera MainCamera
    {
        get
        {
            for (int i = 0; i < m_compositionCameras.Count; i++)
            {
                CameraComposition cameraComposition = m_compositionCameras[i];
                if (cameraComposition != null && cameraComposition.gameObject.activeInHierarchy && cameraComposition.CompareTag("MainCamera"))
                    return cameraComposition.Camera;
            }
            return Camera.main;
        }
    }
    public GameObject MainCameraGameObject
    {
        get
        {
            Camera mainCamera = MainCamera;
            if (mainCamera)
                return mainCamera.gameObject;
            return gameObject;
        }
    }

    /// <summary>
    /// Setting MaxDPI or Scale only marks the state dirty. The next Update applies the change
    /// through RescaleResolution.
    /// </summary>
    public float MaxDPI { get { return m_maxDPI; } set { m_maxDPI = value; m_dirty = true; } }
    public bool AllowResolutionChange { get; set; }
    public void SetDirty(bool value) { m_dirty = value; }

    public float Scale { get { return m_scale; } set { m_scale = value; m_dirty = true; } }

    static bool m_blurNameSet = false;

	/// <summary>
	/// Undoes what RenderRTTToTarget set on the composite camera: it clears the tag, turns off
	/// RenderComposite, restores the saved clear flags and removes the upscale buffer.
	/// RescaleResolution calls it first, so the previous camera is restored before another is
	/// chosen.
	/// </summary>
	public void Cleanup()
	{
        CameraComposition compositeCamera = m_compositeCamera;
        if (compositeCamera)
		{
		    compositeCamera.gameObject.tag = "Untagged";
		    compositeCamera.RenderComposite = false;
		    compositeCamera.Camera.clearFlags = m_oldClearFlags;
		    compositeCamera.Camera.RemoveCommandBuffer(m_drawEvent, m_rttCommandBuffer);
        }

		m_compositeCamera = null;
	}

    /// <summary>
    /// Rebuilds everything that depends on resolution. It sets the screen resolution on mobile,
    /// recreates the render texture when its size changes, picks a composite camera and re-attaches
    /// the buffer. On desktop the scaler is forced to 1, so only Scale shrinks the texture.
    /// </summary>
    public void RescaleResolution()
        {
            Cleanup();
            m_dirty = false;
            bool isMobilePlatform = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;


            StringBuilder printScaleDecisions = new StringBuilder("");

            if (m_screenWidth == 0 || m_screenHeight == 0)
            {
                m_screenWidth = Screen.width;
                m_screenHeight = Screen.height;
            }

            List<Camera> allCameras = new List<Camera>(Camera.allCameras);
            allCameras.Sort( delegate(Camera x, Camera y) { return x.GetInstanceID().CompareTo(y.GetInstanceID()); });
        	// Example on mobile with 2560x1440 at 0.75: the largest side is 1920, above 1280, so
        	// the scaler becomes 0.75 * 1280/1920 = 0.5 and the output is 1280x720.
        	float scaler = m_screenResolutionScalerMax;
        	const float scaleMin = m_screenResolutionScalerMin;


            bool reducedDPI = false;
            float currentDPI = Screen.dpi * scaler;
            bool needsToReduceDPI = isMobilePlatform;
            if (needsToReduceDPI && currentDPI > m_maxDPI)
            {
                reducedDPI = true;
                // The clamp keeps the DPI-limited scaler within 0.5 to 0.75. For example, 400 dpi
                // * 0.75 = 300 against a max of 200 gives 0.75 * 200/300 = 0.5.
                scaler = Mathf.Clamp(scaler * m_maxDPI / currentDPI, scaleMin, scaler);
                currentDPI = Screen.dpi * scaler;
            }

            if (reducedDPI)
            {
                printScaleDecisions.AppendFormat(" (reduced DPI from={0} to={0})", Screen.dpi, currentDPI);
            }


            float largest = Mathf.Max(m_screenWidth * scaler, m_screenHeight * scaler);

            if (isMobilePlatform && largest > m_largestSideMax)
            {
                printScaleDecisions.AppendFormat(" (largest side={0} max={1}, scaler reduced from {2} to {3})", largest, m_largestSideMax, scaler, scaler * m_largestSideMax / largest);
                scaler = scaler * m_largestSideMax / largest;
            }

            if(!isMobilePlatform)
            {
                scaler = 1.0f;
            }


            float currentScale = m_scale;
            int width = (int)(m_screenWidth * scaler);
            int height = (int)(m_screenHeight * scaler);
            
            

            if (isMobilePlatform)
            {
                Screen.SetResolution(width, height, true);
            }

            // Scale affects only the render texture, not the screen. For example, a 1280x720
            // output with Scale 0.5 gives a 640x360 texture.
            int rttWidth = (int)(width * currentScale);
            int rttHeight = (int)(height * currentScale);
            
			if (m_rtt != null)
			{
				if (m_rtt.width != rttWidth || m_rtt.height != rttHeight)
				{
					m_rtt.Release();
					m_rtt = null;
				}
			}

			if (m_rtt == null)
			{
				m_rtt = new RenderTexture(rttWidth, rttHeight, 24, RenderTextureFormat.Default);

				// On failure it returns while m_compositeCamera is still null from Cleanup, so no
				// upscale is drawn until the next rescale.
				if (!m_rtt.Create())
				{
					Debug.LogError("Failed to create upscaling RTT");
					return;
				}

                // Executed immediately so the new texture is cleared to black before any camera
                // renders into it.
                var commandBuffer = new CommandBuffer();
                commandBuffer.SetRenderTarget(m_rtt);
                commandBuffer.ClearRenderTarget(true, true, Color.black);

                Graphics.ExecuteCommandBuffer(commandBuffer);

                for (int i = 0; i < m_compositionCameras.Count; i++)
                {
                    if (m_compositionCameras[i])
                        m_compositionCameras[i].Camera.targetTexture = m_rtt;
                }
            }

            
                // Chooses the valid composition target with the lowest depth, adding a
                // CameraComposition to any camera that lacks one.
                Camera.GetAllCameras(m_activeCameras);
                for (int index = 0; index < Camera.allCamerasCount; index++)
                {
                    Camera camera = m_activeCameras[index];
                    var cameraComposition = camera.GetComponent<CameraComposition>();
                    if (!cameraComposition)
                        cameraComposition = camera.gameObject.AddComponent<CameraComposition>();

                    if (cameraComposition.ValidCompositionTarget)
                    {
                        if (!m_compositeCamera || camera.depth < m_compositeCamera.Camera.depth)
                            m_compositeCamera = cameraComposition;
                    }
                }

			if (m_rttCommandBuffer == null)
			{
				m_rttCommandBuffer = new CommandBuffer();
				m_rttCommandBuffer.name = "Upscale";
				m_rttMesh = new Mesh();
			}


			// The cameras fill the texture first, then the quad is built from it, and only then is
			// the buffer attached to the composite camera.
			ForceRender();
			PopulateMesh();
			RenderRTTToTarget();
        }

    /// <summary>
    /// Tags the composite camera MainCamera. It records a buffer that draws the quad with
    /// m_rttMaterial into that camera's own target before forward opaques, and switches the camera
    /// to a solid-colour clear, saving the old flags for Cleanup.
    /// </summary>
    void RenderRTTToTarget()
		{
	    if (m_compositeCamera)
	    {
	        m_compositeCamera.RenderComposite = true;
	        m_compositeCamera.gameObject.tag = "MainCamera";
	        m_rttCommandBuffer.Clear();
	        m_rttCommandBuffer.SetRenderTarget(BuiltinRenderTextureType.CameraTarget);
	        m_rttCommandBuffer.DrawMesh(m_rttMesh, Matrix4x4.identity, m_rttMaterial, 0);
	        m_compositeCamera.Camera.AddCommandBuffer(m_drawEvent, m_rttCommandBuffer);
	        m_oldClearFlags = m_compositeCamera.Camera.clearFlags;
	        m_compositeCamera.Camera.clearFlags = CameraClearFlags.SolidColor;
	    }
	}
   
    /// <summary>
    /// Only the first enabled instance claims Instance and survives scene loads. m_dimmedAt is set
    /// one duration in the past, so the fade counts as finished and no dimming shows at start.
    /// </summary>
    void OnEnable()
    {
        if (!m_instance)
        {
            m_instance = this;
            DontDestroyOnLoad(gameObject);
        }

	    	var blurShader = Shader.Find("Hidden/FastBlur");
			m_blurMaterial = new Material(blurShader);
            m_dimmedAt = Time.realtimeSinceStartup - m_dimDuration;

    }

	void OnDisable()
	{
		Cleanup();
	}

		void PopulateMesh()
			{
	    // Comparing with false uses Unity's object test, so a missing or destroyed material or
	    // mesh skips the update.
	    if (m_rttMaterial == false || m_rttMesh == false)
	        return;
            if (m_blurNameSet == false)
            {
                m_blurName = Shader.PropertyToID("_Blur");
                m_blurNameSet = true;
            }

            // tsince runs from 0 to 1 over m_dimDuration after the last Dim or Undim change. While
            // dimmed, alpha and blur rise with it; otherwise alpha falls and blur is 0. With a
            // duration of 0.5, 0.25 s after Dim gives half the dim alpha and half of m_dimBlur.
            float timeNow = Time.realtimeSinceStartup;
            float tsince = Mathf.Clamp01((timeNow - m_dimmedAt) / m_dimDuration);
            Color guiColour = new Color(m_dimColour.r, m_dimColour.g, m_dimColour.b, m_dimColour.a * (m_dimCount > 0 ? tsince : 1.0f - tsince));
	    m_rttMaterial.mainTexture = m_rtt;
            m_rttMaterial.SetFloat(m_blurName, m_dimCount > 0 ? tsince * m_dimBlur : 0.0f);
	    
	    VertexHelper vh = new VertexHelper();
        AddQuad(vh, 0.0f, 0.0f, 1.0f, 1.0f, guiColour);
	    vh.FillMesh(m_rttMesh);
	}

    void Update()
        {
            // A composite camera that has been disabled forces a rescale so that another camera
            // can be chosen.
            bool dirty = m_dirty || (m_compositeCamera && !m_compositeCamera.isActiveAndEnabled);
            m_knownCameras.RemoveAll(x => { return !x || !x.isActiveAndEnabled; });

            dirty = GatherAndSortCameras(dirty);

            if (dirty)
            {
                RescaleResolution();
            }
            else
                PopulateMesh();
 		}

    /// <summary>
    /// Registers cameras not seen before and reports dirty if it finds any. Cameras whose
    /// CameraComposition wants compositing are disabled, so they render only through ForceRender.
    /// The list is sorted by depth, with ties broken by instance ID.
    /// </summary>
    bool GatherAndSortCameras(bool dirty)
        {
            m_compositionCameras.RemoveAll(x => { return !x; });

            Camera.GetAllCameras(m_activeCameras);
            for (int index = 0; index < Camera.allCamerasCount; index++)
            {
                Camera camera = m_activeCameras[index];
                if (m_knownCameras.Contains(camera))
                    continue;
                dirty = true;
                m_knownCameras.Add(camera);
                var cameraComposition = camera.GetComponent<CameraComposition>();
                if (!cameraComposition)
                    cameraComposition = camera.gameObject.AddComponent<CameraComposition>();

                if (cameraComposition.ShouldComposite)
                {
                    cameraComposition.Camera.enabled = false;
                    // Binds the current texture. A texture created later by RescaleResolution is
                    // rebound to the cameras already known.
                    cameraComposition.Camera.targetTexture = m_rtt;
                    m_compositionCameras.Add(cameraComposition);
                }
            }


            m_compositionCameras.Sort(delegate (CameraComposition a, CameraComposition b)
                {
                    if (a.Camera.depth != b.Camera.depth)
                        return a.Camera.depth.CompareTo(b.Camera.depth);
                    return a.GetInstanceID().CompareTo(b.GetInstanceID());
                });
            return dirty;
        }

    /// <summary>
    /// Maps UVs from 0..1 to positions from -1..1, so u0 0 gives x -1 and u1 1 gives x 1. The two
    /// triangles share the edge between offset+1 and offset+2.
    /// </summary>
    static void AddQuad(VertexHelper vh, float u0, float v0, float u1, float v1, Color colour)
        {
            float x0 = u0 * 2.0f - 1.0f, y0 = v0 * 2.0f - 1.0f, x1 = u1 * 2.0f - 1.0f, y1 = v1 * 2.0f - 1.0f;

            int offset = vh.currentVertCount;
            vh.AddVert(new Vector3(x0, y0, 0.0f), colour, new Vector2(u0, v0));
            vh.AddVert(new Vector3(x1, y0, 0.0f), colour, new Vector2(u1, v0));
            vh.AddVert(new Vector3(x0, y1, 0.0f), colour, new Vector2(u0, v1));
            vh.AddVert(new Vector3(x1, y1, 0.0f), colour, new Vector2(u1, v1));
            vh.AddTriangle(offset, offset + 1, offset + 2);
            vh.AddTriangle(offset + 2, offset + 1, offset + 3);
        }

    /// <summary>
    /// Skipped while any Pause is still unmatched by a Resume; ForceRender ignores the pause count.
    /// </summary>
    public void Render()
	{
	    if (m_pauseCount <= 0)
		ForceRender();
	}

	public void ForceRender()
	{
        m_compositionCameras.RemoveAll(x => { return !x; });

        for(int index = 0; index < m_compositionCameras.Count; index++)
        {
            CameraComposition compositionCamera = m_compositionCameras[index];
            if (compositionCamera.isActiveAndEnabled)
                compositionCamera.Camera.Render();
        }
	}

	/// <summary>
	/// Returns a blurred copy of the render texture, or null when there is no texture, no active
	/// valid composition camera, or the copy cannot be created.
	/// </summary>
	public Texture RenderLoadingImage()
	{
	    if (!m_rtt || m_compositionCameras.Count == 0)
			return null;
	    bool foundOne = false;
	    int index;
	    for (index = 0; index < m_compositionCameras.Count; index++)
	    {
	        if (m_compositionCameras[index] && m_compositionCameras[index].isActiveAndEnabled && m_compositionCameras[index].ValidCompositionTarget)
	        {
	            foundOne = true;
	            break;
	        }
	    }

	    if (!foundOne)
	        return null;
		// Shifting by 3 divides each side by 8, so 1280x720 becomes 160x90, and blurScale is
		// 0.01/8 = 0.00125.
		const int downscale = 3;
		const float blurScale = 0.01f / (1 << downscale);
		const int sampleCount = 2;

		int smallWidth = m_rtt.width >> downscale;
		int smallHeight = m_rtt.height >> downscale;

		m_blurMaterial.SetVector("_Parameter", new Vector4(blurScale, -blurScale, 0, 0));
		var temporary = new RenderTexture(smallWidth, smallHeight, 0, m_rtt.format);
        if (!temporary.Create())
            return null;
        temporary.filterMode = FilterMode.Bilinear;
		// Pass 0 downsamples into the small texture. Each of the two iterations then runs passes 1
		// and 2 through a pooled temporary, widening the offset by 1 per iteration.
		Graphics.Blit(m_rtt, temporary, m_blurMaterial, 0);

		RenderTexture.active = temporary;
		for (int i = 0; i < sampleCount; i++)
		{
			float iteration = (float) i * 1.0f;
			m_blurMaterial.SetVector("_Parameter", new Vector4(blurScale + iteration, -blurScale - iteration, 0, 0));
            RenderTexture temporary2 = RenderTexture.GetTemporary(smallWidth, smallHeight, 0, temporary.format);
            temporary2.filterMode = FilterMode.Bilinear;
            Graphics.Blit(temporary, temporary2, m_blurMaterial, 1);
            Graphics.Blit(temporary2, temporary, m_blurMaterial, 2);
            RenderTexture.ReleaseTemporary(temporary2);
        }

        // The texture was created with new and is not released here. RenderTexture.active is also
        // left pointing at it.
        return temporary;
    }

    public void Pause() { m_pauseCount++; }

    public void Resume() { m_pauseCount--; }

    /// <summary>
    /// Only the first Dim and the last Undim restart the fade timer, so nested calls leave a
    /// running fade alone.
    /// </summary>
    public void Dim() { if (++m_dimCount == 1) m_dimmedAt = Time.realtimeSinceStartup; }
    public void Undim() { if (--m_dimCount == 0) m_dimmedAt = Time.realtimeSinceStartup; }

    public void SetCurrentlyDimmed(Canvas thisCanvas, Dimmer dimmer) { m_currentDimmer = dimmer; m_currentlyDimmed = thisCanvas; }
    public Canvas GetCurrentlyDimmed() { return m_currentlyDimmed; }

    public Dimmer GetCurrentDimmer() { return m_currentDimmer; }
    /// <summary>
    /// Returns the current dimmer only when it is a raycast target; otherwise returns null.
    /// </summary>
    public Dimmer GetBlockingDimmer() { if (m_currentDimmer == null) return null; if (m_currentDimmer.raycastTarget == false) return null; return m_currentDimmer; }
}

/// <summary>
/// Once, in Start, moves its object to the canvas's x and y at z -100.
/// </summary>
public class CameraPositioning : MonoBehaviour
{
    public GameObject m_uiCanvas = null;
	// Use this for initialization
	void Start ()
    {
        this.gameObject.transform.position = new Vector3(m_uiCanvas.transform.position.x, m_uiCanvas.transform.position.y, -100);

    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
