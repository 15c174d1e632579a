/*
 * Captures a PNG of a scene from a dedicated camera when the linked CharacterCustomisation reports
 * a swap, writes it to persistent storage and raises OnComplete. Instances register by m_sceneName
 * in a static dictionary on Awake and leave it on OnDestroy. Other code finds the one for a scene
 * through GetInstance, which returns null when none is registered. The last capture's textures
 * stay readable through the getters until the next capture or destruction.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class FinalWeekImage : MonoBehaviour
{
    static Dictionary<string, FinalWeekImage> s_instances = new Dictionary<string, FinalWeekImage>();
    public static FinalWeekImage GetInstance(string sceneName)
    {
        FinalWeekImage instance;
        if (s_instances.TryGetValue(sceneName, out instance))
            return instance;

        return null;
    }

    public event System.Action OnComplete;
    public int m_imageWidth;
    public int m_imageHeight;

    private byte[] m_tScreenshotBytes;

    public const string m_sPath = "/FinalWeekScreen.png";
    public GameObject m_week10Camera;
    private RenderTexture m_renderTexture;
    private Texture2D m_texture;

    public CharacterCustomisation m_charCustom;

    public string m_sceneName;


    private void Awake()
    {
        if (!string.IsNullOrEmpty(m_sceneName))
            s_instances[m_sceneName] = this;
    }

    private void OnDestroy()
    {
        DestroyTextures();

        if (!string.IsNullOrEmpty(m_sceneName))
            s_instances.Remove(m_sceneName);
    }

    void Start()
    {
        // Every swap completion from m_charCustom starts a new capture.
        m_charCustom.OnSwapComplete += CaptureImage;
    }

    public void CaptureImage()
    {
        StartCoroutine(TakeScreenshotCoroutine());
    }

    public IEnumerator TakeScreenshotCoroutine()
    {
        // Waiting for the end of the frame runs the capture after that frame's rendering.
        yield return new WaitForEndOfFrame();
        bool wasdisabled = false;
        if (m_week10Camera != null && !m_week10Camera.activeInHierarchy)
        {

            m_week10Camera.SetActive(true);
            wasdisabled = true;
        }
        // Each capture destroys the previous textures before making new ones; DestroyTextures
        // or OnDestroy free the last ones.
        DestroyTextures();
        m_renderTexture = new RenderTexture(m_imageWidth, m_imageHeight, 24);
        // ReadPixels copies from whichever RenderTexture is active, so this target must be active
        // before the read and is cleared afterwards.
        RenderTexture.active = m_renderTexture;
        m_texture = new Texture2D(m_renderTexture.width, m_renderTexture.height, TextureFormat.ARGB32, false);
        m_week10Camera.GetComponent<Camera>().targetTexture = m_renderTexture;
        m_week10Camera.GetComponent<Camera>().Render();
        m_texture.ReadPixels(new Rect(0, 0, m_imageWidth, m_imageHeight), 0, 0);
        m_texture.Apply();
        RenderTexture.active = null;
        // A camera that was already active keeps running but has its target texture cleared; a
        // camera switched on just for the capture is switched back off instead.
        if (!wasdisabled)
        {
            m_week10Camera.GetComponent<Camera>().targetTexture = null;
        }
        else
        {
            m_week10Camera.SetActive(false);
        }

        m_tScreenshotBytes = m_texture.EncodeToPNG();
        string sPath = GetPath();
        File.WriteAllBytes(sPath, m_tScreenshotBytes);

        if (OnComplete != null)
        {
            OnComplete();
        }
    }

    public string GetPath()
    {
        // Produces persistentDataPath followed by "/FinalWeekScreen.png"; m_sPath already carries
        // the slash.
        return string.Format("{0}{1}", Application.persistentDataPath, m_sPath);
    }

    public void DestroyTextures()
    {
        if (m_renderTexture != null)
        {
            DestroyImmediate(m_renderTexture);
            m_renderTexture = null;
        }

        if (m_texture != null)
        {
            DestroyImmediate(m_texture);
            m_texture = null;
        }
    }

    public Texture2D GetTexture()
    {
        return m_texture;
    }

    public RenderTexture GetRenderTexture()
    {
        return m_renderTexture;
    }

}
