using UnityEngine;

/*
 * Shows the device camera feed on the attached UI RawImage
 */
public class ExternalCamera : MonoBehaviour
{
    public WebCamTexture m_Camera;
    // Use this for initialization
    void Start()
    {

        // Needs a RawImage on the same object, and it uses the device's default camera.
        var rawImage = this.GetComponent<UnityEngine.UI.RawImage>();

        m_Camera = new WebCamTexture();
        rawImage.texture = m_Camera;
        // Also sets the material's texture, so shaders reading mainTexture show the feed too.
        rawImage.material.mainTexture = m_Camera;

        m_Camera.Play();
    }
}
