/*
 * Holds per-camera settings that decide whether a camera is rendered through the compositor or
 * natively. The camera is cached in Awake, so ShouldComposite returns false before then. While
 * RenderComposite is set, Update asks the CameraCompositor singleton to render every frame.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraComposition : MonoBehaviour
{
    [SerializeField]
    private CameraCompositionPreference m_compositionPreference;
    [SerializeField]
    private bool m_invalidCompositionTarget;

    private Camera m_camera;

    public Camera Camera { get {return m_camera; } }

    public CameraCompositionPreference CompositionPreference
    {
        get
        {
            return m_compositionPreference;
        }
        set
        {
            m_compositionPreference = value;
        }
    }

    /// <summary>
    /// Set this to tell it to render the composite
    /// </summary>
    public bool RenderComposite { get; set; }

    public bool ShouldComposite
    { 
        get
        {
            // Covers calls made before Awake has cached the camera, or after the camera is
            // destroyed.
            if ( !m_camera )
            {
                return false;
            }

            switch ( m_compositionPreference )
            {
                case CameraCompositionPreference.ForceNative:
                {
                    return false;
                }
                case CameraCompositionPreference.ForceRTT:
                {
                    return true;
                }
                default:
                {
                    break;
                }
            }

            // With no forcing preference, only a perspective camera that is not already rendering
            // into a texture composites, so an orthographic camera returns false.
            return !m_camera.orthographic && m_camera.targetTexture == null;
        }
    }

    public bool ValidCompositionTarget
    {
        get
        {
            // A camera counts as a target only if it is not flagged invalid and does not composite
            // itself.
            return !m_invalidCompositionTarget && !ShouldComposite;
        }
    }
    
    private void Awake()
    {
        m_camera = GetComponent<Camera>();
    }

    void Update()
    {
        if (RenderComposite)
        {
            CameraCompositor.Instance.Render();
        }
    }
}
