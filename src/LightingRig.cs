/*
 * Picks an effective lighting level (Unlit, Lit or Shadows), turns the matching
 * GALVODOR_LIGHTING_* shader keywords on or off, and publishes up to two lights as global _EC_*
 * vector arrays. When shadows are active, a hidden camera renders each shadow-casting light's
 * depth into one cell of a shared 2048x1024 depth atlas. Enabled rigs form a stack through the
 * static ms_currentRig and each rig's m_previousRig: enabling pushes, disabling pops and reapplies
 * the rig below. Each frame Update on the current rig runs PrepareRig, which refills the arrays
 * and then calls Reapply to push them to shaders. Camera-override rigs skip the stack and are
 * driven through EnableThisFrame instead.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightingRig : MonoBehaviour
{
    /// <summary>
    /// The level checks below use ordered comparisons (&lt;, &lt;=, &gt;=), so the values must stay
    /// in the order Unlit &lt; Lit &lt; Shadows, with Invalid below all of them.
    /// </summary>
    [System.Serializable]
    public enum LightingLevel
    {
        Invalid = -1,
        Unlit = 0,
        Lit,
        Shadows
    }

    /// <summary>
    /// Per-rig cap. Unless an override is set, the effective level is the lower of this value and
    /// the static MaxLightingLevel.
    /// </summary>
    [SerializeField] private LightingLevel m_maxLighting = LightingLevel.Shadows;

    [SerializeField] private Color m_unlitExtraCharacterAmbient = new Color(0.4f, 0.4f, 0.4f, 1.0f);
    /// <summary>
    /// Only the first two entries that are enabled and have a Light fill the slots, in array order.
    /// </summary>
    [SerializeField] private GalvodorRealtimeLight[] m_realtimeLights;

    [HideInInspector]
    [SerializeField] private Camera m_camera;
    [HideInInspector]
    [SerializeField] private RenderTexture m_shadowTexture;

    [SerializeField] private Material m_shadowPassMaterial;
    [SerializeField] private UnityEngine.Rendering.CommandBuffer m_extraCommandBuffer;

    /// <summary>
    /// When set, OnEnable neither runs Setup nor pushes this rig onto the current-rig stack.
    /// </summary>
    [SerializeField] private bool m_isCameraOverride;
    [SerializeField] private Light m_projection;

    /// <summary>
    /// Frame number of the last PrepareRig. Starting at -1 means the first call always renders
    /// shadows.
    /// </summary>
    private int m_lastUpdateTime = -1;

    private LightingLevel m_activeLighting;

    /// <summary>
    /// Each per-light array is indexed by slot 0..1 and must keep the length m_maxLights, because
    /// Reapply uploads these arrays as they are.
    /// </summary>
    private Vector4[] m_lightColour = new Vector4[2];
    private const int m_maxLights = 2;

    private Vector4[] m_lightParams = new Vector4[2];

    private Vector4[] m_lightPos = new Vector4[2];
    private Vector4[] m_lightRot = new Vector4[2];
    private Vector4[] m_lightDir = new Vector4[2];

    private Vector4[] m_lightShadowMap = new Vector4[2];

    /// <summary>
    /// Top of the stack of enabled rigs. Each rig's m_previousRig points to the rig that was
    /// current when it was enabled.
    /// </summary>
    private static LightingRig ms_currentRig;
    private LightingRig m_previousRig;

    private static LightingLevel ms_maxLighting = LightingLevel.Shadows;
    private static bool ms_doProjection = true;
    /// <summary>
    /// Invalid means no override, so Setup falls back to the per-rig and static caps.
    /// </summary>
    private static LightingLevel ms_lightingOverride = LightingLevel.Invalid;

    public static LightingLevel MaxLightingLevel { get { return ms_maxLighting; } set { ms_maxLighting = value; } }
    public static LightingLevel OverrideLightingLevel { get { return ms_lightingOverride; } set { ms_lightingOverride = value; } }

    void OnEnable()
    {
        // Enabling with the current rig at A leaves this rig on top with m_previousRig = A.
        if (!m_isCameraOverride)
        {
            Setup();

            m_previousRig = ms_currentRig;
            ms_currentRig = this;
        }
    }

    void OnDisable()
    {
        Shader.DisableKeyword("GALVODOR_LIGHTING_SHADOWS");
        Shader.DisableKeyword("GALVODOR_LIGHTING_LIT");
        Shader.DisableKeyword("GALVODOR_LIGHTING_PROJECTION");

        // A new array is all zeros, so every light slot reads as black with zero range.
        Vector4[] disabledVec4 = new Vector4[m_maxLights];
        Shader.SetGlobalVectorArray("_EC_LightColour", disabledVec4);
        Shader.SetGlobalVectorArray("_EC_LightParams", disabledVec4);
        Shader.SetGlobalVectorArray("_EC_LightPos", disabledVec4);
        Shader.SetGlobalVectorArray("_EC_LightRot", disabledVec4);
        Shader.SetGlobalVectorArray("_EC_LightDir", disabledVec4);
        Shader.SetGlobalVectorArray("_EC_LightShadowMapping", disabledVec4);

        if (m_shadowTexture)
        {
            // Destroy may not be used outside play mode, so edit mode uses DestroyImmediate. The
            // camera is only destroyed when a shadow texture exists.
            if (Application.isPlaying)
            {
                if (m_camera != null)
                {
                    Destroy(m_camera.gameObject);
                }
                if (m_shadowTexture != null)
                {
                    Destroy(m_shadowTexture);
                }
            }
            else
            {
                if (m_camera != null)
                {
                    DestroyImmediate(m_camera.gameObject);
                }
                if (m_shadowTexture != null)
                {
                    DestroyImmediate(m_shadowTexture);
                }
            }
        }

        if (m_extraCommandBuffer != null)
        {
            m_extraCommandBuffer.Release();
        }

        m_camera = null;
        m_shadowTexture = null;
        m_extraCommandBuffer = null;

        // Only the top rig pops. Restore then walks down past any rigs that were disabled while
        // they were buried.
        if (ms_currentRig == this)
        {
            ms_currentRig = m_previousRig;
            if (ms_currentRig != null)
            {
                ms_currentRig.Restore();
            }
        }
    }

    void Setup()
    {
        // Example: no override, static max Lit and m_maxLighting Shadows gives Lit. If both are
        // Shadows, the result is Shadows.
        if (OverrideLightingLevel != LightingLevel.Invalid)
        {
            m_activeLighting = OverrideLightingLevel;
        }
        else
        {
            if (ms_maxLighting < m_maxLighting)
            {
                m_activeLighting = ms_maxLighting;
            }
            else
            {
                m_activeLighting = m_maxLighting;
            }
        }

        // Static and shared by all rigs, so the last rig to run Setup or Reapply decides
        // projection for Update.
        ms_doProjection = (m_activeLighting >= LightingLevel.Shadows);

        // The camera, atlas and keyword are only created while no camera exists. Later calls rely
        // on Reapply, via PrepareRig, to set the keywords again.
        if (!m_camera && m_activeLighting >= LightingLevel.Shadows)
        {
            m_shadowTexture = new RenderTexture(2048, 1024, 24, RenderTextureFormat.Depth, RenderTextureReadWrite.Linear);
            m_shadowTexture.name = "Shadowmap";
            m_shadowTexture.autoGenerateMips = false;
            m_shadowTexture.filterMode = FilterMode.Point;

            var cameraObject = new GameObject("LightingCam");
            // HideAndDontSave keeps the helper camera out of the hierarchy and out of saved
            // scenes.
            cameraObject.hideFlags = HideFlags.HideAndDontSave;
            cameraObject.transform.SetParent(transform, false);
            m_camera = cameraObject.AddComponent<Camera>();

            // Disabled so it draws only when PrepareRig calls Render explicitly.
            m_camera.enabled = false;
            m_camera.clearFlags = CameraClearFlags.Depth;
            m_camera.aspect = 1.0f;
            m_camera.orthographic = false;
            m_camera.useOcclusionCulling = true;

            // Needs m_shadowPassMaterial to be assigned. Objects are drawn with the subshader
            // whose RenderType tag matches.
            m_camera.SetReplacementShader(m_shadowPassMaterial.shader, "RenderType");

            m_extraCommandBuffer = new UnityEngine.Rendering.CommandBuffer();
            m_extraCommandBuffer.name = "Shadow Command Buffer";
            // Clears the new atlas once, so cells that no light renders into hold a defined depth.
            using (var cmdBuffer = new UnityEngine.Rendering.CommandBuffer())
            {
                cmdBuffer.SetRenderTarget(m_shadowTexture);
                cmdBuffer.ClearRenderTarget(true, true, Color.black);
                Graphics.ExecuteCommandBuffer(cmdBuffer);
            }

            Shader.EnableKeyword("GALVODOR_LIGHTING_SHADOWS");
        }
        else if (!m_camera && m_activeLighting >= LightingLevel.Lit)
        {
            Shader.EnableKeyword("GALVODOR_LIGHTING_LIT");
        }
        if (m_projection != null && m_projection.gameObject.activeInHierarchy && ms_doProjection)
        {
            Shader.EnableKeyword("GALVODOR_LIGHTING_PROJECTION");
        }
    }

    void Update()
    {
        // Non-current rigs keep their data but do not touch global shader state.
        if (ms_currentRig != this)
        {
            return;
        }

        if (m_projection != null)
        {
            if (m_projection.gameObject.activeInHierarchy && ms_doProjection)
            {
                Shader.EnableKeyword("GALVODOR_LIGHTING_PROJECTION");
            }
            else
            {
                Shader.DisableKeyword("GALVODOR_LIGHTING_PROJECTION");
            }
        }

        PrepareRig();
    }

    void Restore()
    {
        // A rig that was disabled while it was buried drops out, and the search carries on down
        // its own chain until it finds an active rig or reaches the bottom.
        if (!isActiveAndEnabled)
        {
            ms_currentRig = m_previousRig;
            m_previousRig = null;
            if (ms_currentRig != null)
            {
                ms_currentRig.Restore();
            }
        }
        else
        {
            Reapply();
        }
    }

    void Reapply()
    {
        // Reapply only uploads values already cached by PrepareRig, so it can restore this rig's
        // globals after another rig has overwritten them.
        Shader.DisableKeyword("GALVODOR_LIGHTING_SHADOWS");
        Shader.DisableKeyword("GALVODOR_LIGHTING_LIT");

        if (m_camera && m_activeLighting >= LightingLevel.Shadows)
        {
            Shader.EnableKeyword("GALVODOR_LIGHTING_SHADOWS");
        }
        else if (m_activeLighting >= LightingLevel.Lit)
        {
            Shader.EnableKeyword("GALVODOR_LIGHTING_LIT");
        }

        Shader.SetGlobalVectorArray("_EC_LightColour", m_lightColour);
        Shader.SetGlobalVectorArray("_EC_LightParams", m_lightParams);
        Shader.SetGlobalVectorArray("_EC_LightPos", m_lightPos);
        Shader.SetGlobalVectorArray("_EC_LightRot", m_lightRot);
        Shader.SetGlobalVectorArray("_EC_LightDir", m_lightDir);
        Shader.SetGlobalVectorArray("_EC_LightShadowMapping", m_lightShadowMap);

        if (m_shadowTexture)
        {
            // Binds the atlas to the global _EC_ShadowMap.
            m_shadowTexture.SetGlobalShaderProperty("_EC_ShadowMap");
        }

        if (m_projection != null)
        {
            // Shaders get the projector's world-to-local matrix and its cookie as the projected
            // texture.
            var worldToLocal = m_projection.transform.worldToLocalMatrix;
            Shader.SetGlobalMatrix("_EC_ProjectionMatrix", worldToLocal);
            Shader.SetGlobalTexture("_EC_ProjectionTexture", m_projection.cookie);
            ms_doProjection = (m_activeLighting >= LightingLevel.Shadows);

            if (m_projection.gameObject.activeInHierarchy && ms_doProjection)
            {
                Shader.EnableKeyword("GALVODOR_LIGHTING_PROJECTION");
            }
        }
    }

    public void SetUnlitExtraCharacterAmbient(Color colour)
    {
        m_unlitExtraCharacterAmbient = colour;
    }

    public void EnableThisFrame()
    {
        // Setup does not push this rig, so its globals last until someone calls ReapplyCurrent.
        Setup();
        PrepareRig();
    }

    /// <summary>
    /// Restores the stack top's cached globals, for example after an override rig has drawn one
    /// camera.
    /// </summary>
    public static void ReapplyCurrent()
    {
        if (ms_currentRig != null)
        {
            ms_currentRig.Reapply();
        }
    }

    public static void ResetCurrent()
    {
        // OnDisable pops this rig and reapplies the one below. OnEnable then pushes it again on
        // top of that same rig, so the stack order survives while the camera and atlas are
        // rebuilt.
        var current = ms_currentRig;
        if (current)
        {
            current.OnDisable();
            current.OnEnable();
        }
    }

    public void PrepareRig()
    {
        // Also catches Invalid. Only slot 0's colour is written, as the extra character ambient,
        // and the other slots keep whatever they held before.
        if (m_activeLighting <= LightingLevel.Unlit)
        {
            m_lightColour[0] = new Vector4(m_unlitExtraCharacterAmbient.r, m_unlitExtraCharacterAmbient.g, m_unlitExtraCharacterAmbient.b, m_unlitExtraCharacterAmbient.a);
            Shader.SetGlobalVectorArray("_EC_LightColour", m_lightColour);
            return;
        }

        const int celldim = 2;
        const float normcelldim = 1.0f / celldim;

        int totalLights = 0;
        int currentLight = -1;

        if (m_realtimeLights != null)
        {
            for (int i = 0; i < m_realtimeLights.Length; ++i)
            {
                var realtimeLight = m_realtimeLights[i];
                if (!realtimeLight || !realtimeLight.isActiveAndEnabled)
                {
                    continue;
                }

                var light = realtimeLight.Light;
                if (!light)
                {
                    continue;
                }

                // Counts usable lights; the third one stops the loop.
                ++currentLight;

                if (currentLight >= m_maxLights)
                {
                    break;
                }
                // SetupLight zeroes the cell rect. On a second call in the same frame no shadow
                // pass runs, so the cell assigned earlier in that frame is put back.
                var previousShadowMap = m_lightShadowMap[currentLight];
                SetupLight(currentLight, light, realtimeLight.CutShadows);
                if (m_lastUpdateTime == Time.frameCount)
                {
                    m_lightShadowMap[currentLight] = previousShadowMap;
                }

                // Shadows are rendered at most once per frame per rig and need the atlas, the
                // camera and a caster flag on the light.
                if (m_shadowTexture && realtimeLight.CastShadows && m_camera
                    && m_lastUpdateTime != Time.frameCount)
                {
                    if (totalLights >= celldim * celldim)
                    {
                        Debug.LogWarning("Not enough shadowmap for all cameras!");
                        continue;
                    }

                    // The cells sit side by side: the first shadow light gets offset 0, the second
                    // gets offset 0.5. On the 2048x1024 atlas the second gets pixelRect (1024, 0,
                    // 1024, 1024).
                    float offsetx = (totalLights % celldim) * normcelldim;
                    float offsety = 0.0f;
                    ++totalLights;

                    const float scalex = normcelldim;
                    const float scaley = 1.0f;
                    m_camera.pixelRect = new Rect(offsetx * m_shadowTexture.width, offsety * m_shadowTexture.height,
                        scalex * m_shadowTexture.width, scaley * m_shadowTexture.height);
                    m_lightShadowMap[currentLight] = new Vector4(offsetx, offsety, scalex, scaley);

                    m_camera.targetTexture = m_shadowTexture;
                    m_camera.nearClipPlane = light.shadowNearPlane;
                    // The camera copies the spot light's frustum: near plane, range as far plane,
                    // and spot angle as field of view.
                    m_camera.farClipPlane = light.range;
                    m_camera.fieldOfView = light.spotAngle;
                    m_camera.cullingMask = light.cullingMask;
                    m_camera.transform.position = light.transform.position;
                    m_camera.transform.rotation = light.transform.rotation;
                    m_camera.Render();
                    m_extraCommandBuffer.Clear();
                    m_extraCommandBuffer.SetRenderTarget(m_shadowTexture);
                    m_extraCommandBuffer.SetViewport(m_camera.pixelRect);
                    m_extraCommandBuffer.SetViewProjectionMatrices(m_camera.worldToCameraMatrix, m_camera.projectionMatrix);

                    foreach (var caster in realtimeLight.ExtraShadowCasters)
                    {
                        m_extraCommandBuffer.DrawRenderer(caster, m_shadowPassMaterial);
                    }
                    // Extra casters are drawn into the same atlas after the camera render, within
                    // this light's cell viewport and view.
                    Graphics.ExecuteCommandBuffer(m_extraCommandBuffer);
                }
            }
        }

        // Slots with no usable light are zeroed, so shaders skip them.
        for (int i = currentLight + 1; i < m_maxLights; ++i)
        {
            ClearLight(i);
        }

        if (m_projection != null)
        {
            if (m_projection.gameObject.activeInHierarchy)
            {
                // The projector always takes slot 1, replacing any second realtime light, with cut
                // value 1.
                SetupLight(1, m_projection, 1.0f);
            }
            else
            {
                ClearLight(1);
            }
        }
        // Must follow the shadow pass, since the check above compares against this frame number.
        m_lastUpdateTime = Time.frameCount;

        Reapply();
    }

    void SetupLight(int lightIndex, Light light, float cutShadows)
    {
        // The inverse rotation is stored so shaders can turn world vectors into light space.
        Quaternion inverse = Quaternion.Inverse(light.transform.rotation);
        m_lightColour[lightIndex] = light.color;
        // The w component carries intensity times alpha. Example: intensity 2 with alpha 1 gives w
        // = 2.
        m_lightColour[lightIndex].w = light.intensity * light.color.a;
        // Layout is near plane, range, half the spot angle in radians (60 degrees gives about
        // 0.524) and the cut-shadows value.
        m_lightParams[lightIndex] = new Vector4(light.shadowNearPlane, light.range, light.spotAngle * Mathf.Deg2Rad * 0.5f, cutShadows);
        m_lightPos[lightIndex] = light.transform.position;
        m_lightPos[lightIndex].w = light.range;
        m_lightRot[lightIndex] = new Vector4(inverse.x, inverse.y, inverse.z, inverse.w);
        m_lightDir[lightIndex] = light.transform.forward;
        // Clears the atlas cell; PrepareRig fills it in only for lights that render shadows.
        m_lightShadowMap[lightIndex] = Vector4.zero;
    }

    void ClearLight(int lightIndex)
    {
        var identity = Quaternion.identity;
        m_lightColour[lightIndex] = Color.black;
        // Color.black has alpha 1, so w is reset to 0 explicitly.
        m_lightColour[lightIndex].w = 0;
        m_lightParams[lightIndex] = Vector4.zero;
        m_lightPos[lightIndex] = Vector4.zero;
        m_lightRot[lightIndex] = Vector4.zero;
        m_lightDir[lightIndex] = Vector4.zero;
        m_lightShadowMap[lightIndex] = Vector4.zero;
    }
}
