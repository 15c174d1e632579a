using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using BRIBERO.AssetBundles;
using UnityEngine.UI;
using SeldeVik;

/***
 * Managing module handling sharing support for the game.
 * Supports image and text sharing through the Android native share functionality.
 */
public class ShareManager : FullInspector.BaseBehavior
{
    //: Path constants to store the captured screenshot for sharing.
    public const string m_sSharePath = "/ScreenToShare.png";
    public const string m_sAvatarPath = "/Avatar.png";

    //: Cached shared image capture settings.
    public bool m_cropToSquare;

    //:   Local cache for screenshot management. Tracking if the screenshot has been taken,
    //:   is ready to share, and the screenshot contents in byte form.
    private bool m_bTakingScreenshot;
    private bool m_bScreenshotReady;
    private byte[] m_tScreenshotBytes;
    public int m_frameOverlayWidth;
    public int m_frameOverlayHeight;

    [SerializeField]
    private Image m_resultImage;

    [SerializeField]
    private Sprite[] m_leaderboardBadgeSprites;

    [SerializeField]
    private GameObject m_supportObjectsRoot;

    [SerializeField]
    private Camera m_mainCamera;

    [SerializeField]
    private Camera m_frameUICamera;

    [SerializeField]
    private LightingRig m_lightingRig;

    [SerializeField]
    private Image m_evmeraImage;

    [SerializeField]
    private Image m_scdImage;

    [SerializeField]
    private Image m_jdjImage;

    [SerializeField]
    private Image m_badgeImage;

    [SerializeField]
    private Image m_bratazoCauseImage;

    private const string packageName = "com.valdaro.Custom"; //: Defines the Android package used for sharing images across the Android platform
    private const string className = "Custom"; //: Defines the primary class name used for sharing images across the Android platform

    private RenderTexture m_renderTexture;
    private bool isRenderingSelfie = false;
    private string m_ShareMessage = string.Empty;
    private Sprite m_resultSprite;
    
    /// <summary>
    /// ShareManager Instance singleton.
    /// </summary>
    public static ShareManager Instance { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        Instance = this;

        // The stored message starts as the hashtag; each share message is put after the hashtag.
        m_ShareMessage = GetSKUHashTag();
    }

    /// <summary>
    /// Handles capturing the screenshot and sending it for Native sharing.
    /// This begins by capturing the screenshot and caching it in local memory,
    /// then after that has completed it will show the native share image menu.
    /// This will handle any saving for providing the image path to native share functionality.
    /// </summary>
    public void ShareImageAndText(string i_sShareMessage)
    {
        //: Take a screenshot if it is possible to do so.
        if (!m_bTakingScreenshot && !m_bScreenshotReady)
        {
            // Starts the capture coroutine, which waits for end of frame, so the file is not
            // written yet when the share coroutine below starts.
            TakeShareScreenshot();
        }

        // The stored message is rebuilt from the hashtag and the new message on each call.
        m_ShareMessage = GetSKUHashTag() + i_sShareMessage;

        //: Attempt to post the resulting screenshot.
        StartCoroutine(ShareImageAndTextCoroutine(m_ShareMessage));
    }

    public void ReshareImage()
    {
        StartCoroutine(ShareImageAndTextCoroutine(m_ShareMessage));
    }

    /// <summary>
    /// Handles taking the screenshot for sending to social networking sites.
    /// This manages the screenshot through encoding it to a local file within
    /// our memory. This can afterwards be used to handle taking the screenshot
    /// and sending it off for sharing.
    /// </summary>
    public void TakeShareScreenshot()
    {
        //: Capture the screenshot.
        StartCoroutine(TakeShareScreenshotCoroutine());
        // Set after StartCoroutine, which runs the coroutine only up to its first yield, so no
        // capture step can clear these flags before they are set.
        m_bTakingScreenshot = true;
        m_bScreenshotReady = false;
    }

    /// <summary>
    /// Manages sharing a native string.
    /// </summary>
    public void ShareText(string i_sShareMessage)
    {
        NativeShareText(i_sShareMessage);
    }

    /// <summary>
    /// Called after the main camera has finished rendering. Logs while a selfie is being rendered.
    /// </summary>
    private void OnPostRender()
    {
        if (isRenderingSelfie)
        {
            Debug.Log("Rendering Selfie");
        }
    }

    /// <summary>
    /// Coroutine utility to take the screenshot at the end of the frame.
    /// This will manage the capture to the local device storage.
    /// </summary>
    public IEnumerator TakeShareScreenshotCoroutine()
    {
        //: Wait for all rendering work to finish.
        yield return new WaitForEndOfFrame();
        
        //: set overlay images
        Texture2D tAvatarTexture = null;


        bool wasdisabled = false;
        if (m_mainCamera != null)
        {
            if (!m_mainCamera.gameObject.activeInHierarchy)
            {
                m_mainCamera.gameObject.SetActive(true);
                wasdisabled = true;
            }
        }
        if (m_supportObjectsRoot != null)
        {
            m_supportObjectsRoot.SetActive(true);
        }
        
        //: Setup watermarks.
        SetupSelfieWatermarks();

        // The current override is cached so it can be restored after the capture, forcing the
        // shadow lighting level only for the selfie.
        LightingRig.LightingLevel lightingRigOverrideCache = LightingRig.OverrideLightingLevel;
        LightingRig.OverrideLightingLevel = LightingRig.LightingLevel.Shadows;
        LightingRig.ResetCurrent();

        m_lightingRig.PrepareRig();

        isRenderingSelfie = true;
        Texture2D tTexture;

        //: if not cropping to square then just grab the screen
        if (!m_cropToSquare)
        {
            tTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tTexture.Apply();
        }
        else
        {
            tTexture = new Texture2D(m_frameOverlayWidth, m_frameOverlayHeight, TextureFormat.RGB24, false);

            // Render to renderTexture
            if (m_renderTexture != null)
            {
                m_frameUICamera.targetTexture = null;
                m_renderTexture.Release();
                Destroy(m_renderTexture);
            }
            m_renderTexture = new RenderTexture(m_frameOverlayWidth, m_frameOverlayHeight, 24);
            tAvatarTexture = new Texture2D(m_frameOverlayWidth, m_frameOverlayHeight, TextureFormat.RGB24, false);
            var render = new RenderTexture(m_frameOverlayWidth, m_frameOverlayHeight, 24);
            m_mainCamera.targetTexture = render;
            var cullOriginal = m_mainCamera.cullingMask;
            // Renders only the CharacterMirror layer so the avatar image holds the character
            // alone, without scenery or UI.
            m_mainCamera.cullingMask = 1 << LayerMask.NameToLayer("CharacterMirror");
            m_mainCamera.Render();
            RenderTexture.active = render;
            tAvatarTexture.ReadPixels(new Rect(0, 0, m_frameOverlayWidth, m_frameOverlayHeight), 0, 0);
            RenderTexture.active = null;
            m_mainCamera.targetTexture = null;
            render.Release();
            Destroy(render);

            // The culling mask is restored before the second render so the framed image includes
            // the full scene.
            m_mainCamera.cullingMask = cullOriginal;

            RenderTexture.active = m_renderTexture;
            m_mainCamera.targetTexture = m_renderTexture;
            
            // The scene is rendered first and the frame UI camera second into the same texture, so
            // the overlay lands on top of it.
            m_mainCamera.Render();

            m_frameUICamera.targetTexture = m_renderTexture; // Renders only the UI/overlay portion
            m_frameUICamera.Render();
            var track = new Dictionary<string, object> {
                {"kind", "selfieTaken"}
            };
            BratazoHelper.SendBratazoEvent(track);
            
            // Reads from the render texture made active above, with the size set by the frame
            // overlay fields.
            tTexture.ReadPixels(new Rect(0, 0, m_frameOverlayWidth, m_frameOverlayHeight), 0, 0);
            tTexture.Apply();

            RenderTexture.active = null;

            // The camera was switched on for this capture only if it had been inactive, so only
            // then is it switched off again.
            if (!wasdisabled) m_mainCamera.targetTexture = null;
            else
            {
                m_mainCamera.targetTexture = null;
                m_mainCamera.gameObject.SetActive(false);
            }
            m_frameUICamera.targetTexture = m_renderTexture;
        }



        //: Acquire the screenshot into bytes and save to file.
        m_tScreenshotBytes = tTexture.EncodeToPNG();

        //: Write the screenshot to a local file for posting later.
        string sPath = string.Format("{0}{1}", Application.persistentDataPath, m_sSharePath);
        File.WriteAllBytes(sPath, m_tScreenshotBytes);
        // The avatar texture exists only on the square crop path, so Avatar.png is written only
        // there.
        if (tAvatarTexture)
        {
            //: Write the screenshot to a local file for posting later.
            m_tScreenshotBytes = tAvatarTexture.EncodeToPNG();
            sPath = string.Format("{0}{1}", Application.persistentDataPath, m_sAvatarPath);
            File.WriteAllBytes(sPath, m_tScreenshotBytes);
            Destroy(tAvatarTexture);
        }


        //: Toggle the local screenshot states.
        m_bTakingScreenshot = false;
        m_bScreenshotReady = true;

        if (m_supportObjectsRoot != null)
        {
            m_supportObjectsRoot.SetActive(false);
        }

        //: restore lighting settings
        LightingRig.OverrideLightingLevel = lightingRigOverrideCache;
        LightingRig.ResetCurrent();


        //: update result image to display the selfie after processing it through the ShareManager,
        //:     so the displayed version matches the saved/shared version.
        Rect rect = new Rect(0.0f, 0.0f, tTexture.width, tTexture.height);
        // The sprite rect uses the texture's own size, which differs between the two paths.
        Sprite sprite = Sprite.Create(tTexture, rect, new Vector2(0, 0), 100);
        if (m_resultSprite != null)
        {
            Destroy(m_resultSprite.texture);
            Destroy(m_resultSprite);
        }
        m_resultSprite = sprite;
        m_resultImage.sprite = sprite;

        isRenderingSelfie = false;
    }

    void SetupSelfieWatermarks()
    {
        // All watermarks are hidden first, and only the EVMERA one is then shown again.
        m_evmeraImage.gameObject.SetActive(false);
        m_scdImage.gameObject.SetActive(false);
        m_jdjImage.gameObject.SetActive(false);
		if (m_bratazoCauseImage && m_bratazoCauseImage.gameObject) m_bratazoCauseImage.gameObject.SetActive(false);

        m_evmeraImage.gameObject.SetActive(true);

        int level = LeaderboardsBadge.GetBadgeLevel();
        if (level > 0)
        {
            // Badge levels start at 1, so level 1 maps to sprite 0, and higher levels are clamped
            // to the last sprite. For example, with 3 sprites, level 5 uses index 2.
            int idx = level - 1;

            if (idx >= m_leaderboardBadgeSprites.Length)
            {
                idx = m_leaderboardBadgeSprites.Length - 1;
            }

            Sprite badgeSprite = m_leaderboardBadgeSprites[idx];
            m_badgeImage.sprite = badgeSprite;
            m_badgeImage.gameObject.SetActive(true);
        }
        else
        {
            m_badgeImage.gameObject.SetActive(false);
        }

        // Setup the BratazoDance cause watermark.
        if (BratazoEngine.instance.bratazoMode == "visible")
        {
            Texture2D causeLogo = BratazoHelper.GetCurrentCauseLogo();
            if (causeLogo != null &&
                m_bratazoCauseImage && m_bratazoCauseImage.gameObject)
            {
                m_bratazoCauseImage.gameObject.SetActive(true);
                m_bratazoCauseImage.sprite = Sprite.Create(causeLogo, new Rect(0, 0, causeLogo.width, causeLogo.height), new Vector2(0, 0));
            }
        }
    }

    /// <summary>
    /// SKU tracker tag functionality for use with the Share Manager.
    /// Handles returning the static hash tag for social media shares.
    /// </summary>
    public static string GetSKUHashTag()
    {
                return "#dwtsgame";
    }

    /// <summary>
    /// Coroutine management for sharing the image and text with the local device.
    /// This will manage generating the native social media share image window.
    /// </summary>
    /// <param name="i_sShareMessage">Share text message on the native device's native social network platform.</param>
    public IEnumerator ShareImageAndTextCoroutine(string i_sShareMessage)
    {
        //: Wait a frame if the screenshot is not ready yet.
        if (!m_bScreenshotReady)
        {
            // Waits only one frame, and the capture itself waits for end of frame, so the share
            // may pick up the file left by an earlier capture.
            yield return null;
        }

        BratazoHelper.ShareClicked("sharedSelfie");

        string sPath = string.Format("{0}{1}", Application.persistentDataPath, m_sSharePath);
        NativeShareImageAndText(sPath, i_sShareMessage);

        //: Mark the screenshot system as not ready for the next sharing event.
        m_bScreenshotReady = false;
    }

    public void SaveTextureForSharing(Texture2D i_tTexture)
    {
        //: Acquire the screenshot into bytes and save to file.
        m_tScreenshotBytes = i_tTexture.EncodeToPNG();

        //: Write the screenshot to a local file for posting later.
        string sPath = string.Format("{0}{1}", Application.persistentDataPath, m_sSharePath);
        File.WriteAllBytes(sPath, m_tScreenshotBytes);

        //: Mark the screenshot system as ready to share.
        m_bScreenshotReady = true;
    }

    public void ShareImage(Texture2D i_tTexture)
    {
        SaveTextureForSharing(i_tTexture);

        // This is always true right after SaveTextureForSharing, which sets it.
        if (!m_bScreenshotReady)
        {
            return;
        }

        string path = string.Format("{0}{1}", Application.persistentDataPath, m_sSharePath);

        BratazoHelper.ShareClicked("sharedSelfie");

        NativeShareImageAndText(path, string.Empty);

        //: Mark the screenshot system as not ready for the next sharing event.
        m_bScreenshotReady = false;
    }

	public static void ShareImageAndTextHelper(string imagePath, string message, string extraSubject) {
		BratazoHelper.ShareClicked("sharedSelfie");
		NativeShareImageAndText(imagePath, message, extraSubject);
	}

    /// <summary>
    /// Triggers the Android share functionality to share the given image and text.
    /// </summary>
    /// <param name="i_sImagePath">Path on the device relative to the image for sharing.</param>
    /// <param name="i_sShareMessage">Share text message on the native device's native social network platform.</param>
    private static void NativeShareImageAndText(string i_sImagePath, string i_sShareMessage, string i_extraSubject = "They don't want you to win!")
    {
        AndroidJavaObject activity = Utility.GetAndroidCurrentActivity();

        if (activity != null) 
		{
			// The argument order must match what the Java ShareImage method expects: activity,
			// image path, subject, message.
			object[] parameter = new object[4] { activity, i_sImagePath, i_extraSubject, i_sShareMessage };
			Utility.CallAndroidStaticVoidFunction( packageName, className, "ShareImage", parameter );
		}
    }

    /// <summary>
    /// Native text sharing; currently does nothing.
    /// </summary>
    private static void NativeShareText(string i_sShareMessage)
    {
    }
}
