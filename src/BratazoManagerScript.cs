using SeldeVik;
using SeldeVik.MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Globalization;
using DeltaDNA;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;
using Zenject;


/// <summary>
/// Bridges the embedded Bratazo engine and the game: it registers the share, showShop and notify
/// callbacks, mirrors engine state onto the menu button and badge each frame, and forwards profile
/// identity and analytics. Start sets the static Instance, and the static share callback depends on
/// it.
/// </summary>
public class BratazoManagerScript : MonoBehaviour,  SeldeVikDelegate{
	public Camera bratazoCamera;
	public GameObject bratazoGO;
	public Text bratazoPointsText;
	public Image bratazoMenuButtonRoot;
	public GameObject bratazoButtonContainer;
    public GameObject m_BringToAttention;
    public GameObject m_BringToAttentionNumber;
    public Text m_BringToAttentionNumberText;
	public static BratazoManagerScript Instance;

	public PriorityMap[] TransitionInPriorityPreferences;
	public PriorityMap[] TransitionOutPriorityPreferences;

	public Dictionary<string, int> transitionInPriorities = new Dictionary<string, int>();
	public Dictionary<string, int> transitionOutPriorities = new Dictionary<string, int>();

    [System.Serializable]
    public struct PriorityMap
    {
        public string PriorityName;
        public int Priority;
    }

    [Inject] private PlayerProfile m_playerProfile;

    #region EVMERA Vars
    private EVMERASettings curEVMERASettings;
    private EVMERASettings cachedEVMERASettings;
    private EVMERAIdentityState curIdentityState;
    private EVMERAIdentityState cachedIdentityState;
    /// <summary>
    /// LENGTH is a count marker after the real states. It is not a state that SetEVMERAIdentityState
    /// or LateUpdate acts on.
    /// </summary>
    public enum EVMERAIdentityState
    {
        NONE,
        SavedProfile,
        NewProfile,
        ExistingProfile,
        MergeProfile,
        LENGTH
    }

    public class EVMERASettings
    {
        public string Secret;
        public string Id;
        public string Profile;
        public int LastLogin;
        public int CreationTime;

        public EVMERASettings(string secret, string id, string profile, int lastLogon, int creationTime = 0)
        {
            this.Secret = secret;
            this.Id = id;
            this.Profile = profile;
            this.LastLogin = lastLogon;
            this.CreationTime = creationTime;
        }
    }

    /// <summary>
    /// MergeProfile is sticky. Once curIdentityState is MergeProfile, later calls never change it
    /// for the rest of this object's life.
    /// </summary>
    public void SetEVMERAIdentityState(EVMERAIdentityState state)
    {
        if (curIdentityState != EVMERAIdentityState.MergeProfile)
        {
            curIdentityState = state;
        }
    }

    /// <summary>
    /// This takes a snapshot of the settings together with the current state, and LateUpdate sends
    /// the pair once. With the state still NONE, Debug.Break pauses the editor, but the cache is
    /// still written with NONE, so LateUpdate will send nothing for it.
    /// </summary>
    public void CacheEVMERAPlayerSettings(string secret, string id, string profile, int lastLogin, int creationTime)
    {
        if(curIdentityState == EVMERAIdentityState.NONE)
        {
            Debug.Break();
        }
        cachedEVMERASettings = new EVMERASettings(secret, id, profile, lastLogin, creationTime);
	    cachedIdentityState = curIdentityState;
    }

    #endregion

    private bool _lock;

    // Package named defined here is used to define package name for native android library used for sharing image
    const string packageName = "com.valdaro.Custom";
	const string className = "Custom";

	public static bool BratazoStarted = false;
	float lastTimeOnBringToFront;
	float reportCooldown = 5f;
	private float bratazoMenuButtonBaseAlpha = 1f;

	// Use this for initialization
	void Start () {

		Instance = this;

		if (BratazoEngine.instance != null) {
			BratazoEngine.instance.registerFunction ("share", this.shareFun);
			BratazoEngine.instance.registerFunction ("showShop", this.showShopFun);
			BratazoEngine.instance.registerFunction ("notify", this.notifyFun);
			BratazoEngine.instance.setDelegate (this);

			BratazoHelper.BlockBratazo();
            bratazoGO = BratazoEngine.instance.embeddingScript.gameObject;
		}

        // SavedProfile matches no case in LateUpdate. The first ready frame therefore sends
        // nothing and only clears the state to NONE.
        cachedIdentityState = EVMERAIdentityState.SavedProfile;

        // Fill in the default EVMERA Settings
        string id = PlayerPrefs.GetString("Id", null);
        string secret = PlayerPrefs.GetString("Secret", null);
        string profile = PlayerPrefs.GetString("Profile", null);
        int lastLogon = PlayerPrefs.GetInt("LastLogin", -1);
        this.curEVMERASettings = new EVMERASettings(secret, id, profile, lastLogon);

    }

    /// <summary>
    /// Nothing runs until both the engine is ready and DDNA has started. A cached identity change
    /// waits for both, and UpdateDDNAIdentity waits too.
    /// </summary>
    public void LateUpdate() 
	{
        // this is important, never remove this code as flags wait for the bratazo to be ready
        if (!BratazoEngine.instance.ready)
            return;

        if (!Singleton<DDNA>.Instance.HasStarted)
            return;


        // Check for changes to EVMERA
        switch (cachedIdentityState)
        {
            case EVMERAIdentityState.NONE:
                break;

            case EVMERAIdentityState.NewProfile:
                BratazoHelper.SetEVMERAPlayerSettings(this.cachedEVMERASettings.Secret, this.cachedEVMERASettings.Id, this.cachedEVMERASettings.Profile, this.cachedEVMERASettings.LastLogin, this.cachedEVMERASettings.CreationTime);
                break;
                
            case EVMERAIdentityState.ExistingProfile:
                BratazoHelper.SetEVMERAPlayerSettings(this.cachedEVMERASettings.Secret, this.cachedEVMERASettings.Id, this.cachedEVMERASettings.Profile, this.cachedEVMERASettings.LastLogin, this.cachedEVMERASettings.CreationTime);
                break;

            case EVMERAIdentityState.MergeProfile:
                // Only a merge also passes the current Id loaded from PlayerPrefs, so the engine
                // can link the old id to the new settings.
                BratazoHelper.SetEVMERAPlayerSettings(this.cachedEVMERASettings.Secret, this.cachedEVMERASettings.Id, this.cachedEVMERASettings.Profile, this.cachedEVMERASettings.LastLogin, this.cachedEVMERASettings.CreationTime, this.curEVMERASettings.Id, true);
                break;

        }
        // Clearing the state after the switch means each cached change is sent exactly once, even
        // though LateUpdate runs every frame.
        cachedIdentityState = EVMERAIdentityState.NONE;

        UpdateDDNAIdentity();
    }


    //sends a Bratazo Mode analytics event when the mode changes
    private void UpdateDDNAIdentity()
    {
        string lastMode = string.Empty;

        lastMode = PlayerPrefs.GetString("LastBratazoMode_", string.Empty);

        if (lastMode == string.Empty || lastMode != BratazoEngine.instance.bratazoMode)
        {
            if (BratazoEngine.instance.bratazoMode == "disabled" || BratazoEngine.instance.bratazoMode == "visible" || BratazoEngine.instance.bratazoMode == "invisible")
            {

                Dictionary<string, object> dict;

                Dictionary<string, object> payloadDict = new Dictionary<string, object>();
                payloadDict.Add("bratazo_group", BratazoEngine.instance.bratazoMode);

                dict = payloadDict;

                AnalyticsManager.Instance.SendAnalytics("bratazoGroup", dict);

                PlayerPrefs.SetString("LastBratazoMode_", BratazoEngine.instance.bratazoMode);
                PlayerPrefs.Save();
            }
        }



    }

	public void BratazoReady(){

	// The engine's own camera stays off until a popup opens; see BratazoPopupOpened.
	BratazoEngine.instance.embeddingScript.gameObject.GetComponent<Camera> ().enabled = false;


	if (bratazoPointsText) {
			bratazoPointsText.text = "42";
		}

		

		// BratazoStarted is static, so the FirstGame counter goes up and the priority is raised at
		// most once per process, even if the ready callback fires again after a scene reload.
		if (BratazoStarted == false) {

			Debug.Log ("Bratazo Ready - sending AppActivated");

			bool firstGame = true;
			int count = PlayerPrefs.GetInt("FirstGame");
			if (count > 0) {
				firstGame = false;
			}
			PlayerPrefs.SetInt("FirstGame", count + 1);
			PlayerPrefs.Save();

			Debug.Log("BratazoReady = mode: " + BratazoEngine.instance.bratazoMode);

			BratazoStarted = true;

			//turn up the priority now that we're done loading
			BratazoEngine.instance.setAllowedPriority (BratazoEngine.MAX_PRIORITY);

			Debug.Log ("BratazoReady Done...returning");
		}


	}

	void OnDestroy(){
		Debug.Log ("BratazoManagerScript Destroyed");
	}


	void OnApplicationFocus(bool shown){
		if (shown) {

			// This limits BringToFront to once per 5 seconds. For example, focus gained at 10s
			// reports; focus at 13s is ignored; focus at 16s reports. lastTimeOnBringToFront
			// starts at 0, so a focus event in the first 5 seconds is skipped.
			if (Time.time - lastTimeOnBringToFront > reportCooldown) {
				lastTimeOnBringToFront = Time.time;
				BratazoHelper.BringToFront();
			}

		}
	}

	public Dictionary<string,object> GetUserSettings(){

		string name = PlayerPrefs.GetString ("PlayerName", string.Empty);
		int genderSet = PlayerPrefs.GetInt ("GenderSet");
		string gender = string.Empty;
		if (genderSet > 0 && ProDancers.Instance != null) {
            // The gender sent is the opposite of the partner pro dancer's: a partner that is not
            // male yields "male". It stays empty until GenderSet is above 0 and ProDancers exists.
            gender = !ProDancers.Instance.IsMale(m_playerProfile.PartnerProDancer) ? "male" : "female";
		}

		Dictionary<string,object> dict = new Dictionary<string, object>{
			{"PlayerName", name},
			{"Gender", gender},
			{"DDNA_ID", Singleton<DDNA>.Instance.UserID},
			{"language", "en"},
			{"platform", "google"},
		};

        if (this.curEVMERASettings.Id != null)
        {
            dict.Add("playerId", this.curEVMERASettings.Id);
        }

		string AppsFlyerId = PlayerPrefs.GetString ("APPSFLYER_ID", string.Empty);
		string AppsFlyerAttribution = PlayerPrefs.GetString ("APPSFLYER_ATTRIBUTION", string.Empty);

		// "unset" is treated the same as an absent AppsFlyer id and is left out of the dictionary.
		if (AppsFlyerId != string.Empty && AppsFlyerId != "unset") {
			dict.Add ("appsFlyerId", AppsFlyerId);
		}

		if(AppsFlyerAttribution != string.Empty){
			dict.Add ("appsFlyerAttribution", AppsFlyerAttribution);
		}

		string userData = Json.Serialize(dict);

		return dict;
	}



	public void BratazoPopupOpened(){

		Debug.Log ("BratazoPopupOpened = mode: " + BratazoEngine.instance.bratazoMode);

		bShowingPopup = true;

		bratazoGO.GetComponent<Camera> ().enabled = true;
		bratazoGO.GetComponent<Canvas> ().enabled = true;
	}


	private static bool bShowingPopup = false;
	public static bool IsShowingPopup(){
		return bShowingPopup;
	}






	public void BratazoPopupClosed(){
		bShowingPopup = false;
		bratazoGO.GetComponent<Camera> ().enabled = false;
		bratazoGO.GetComponent<Canvas> ().enabled = false;
	}

	public void EventReceived(BratazoEvent ke){
		//Notification message has been sent from the user manager
		if (ke.kind == "setNotificationMessage") {
		//Bratazo has sent a third party analytics event that we need to report
		} else if (ke.kind == "sendThirdPartyAnalytics") {
			StartCoroutine (reportToDDNA (ke));
		}
	}
	
	/// <summary>
	/// Events can arrive before DDNA starts, so each report waits for it. Missing "ddnakey" or
	/// "payload" keys, or a payload that is not a dictionary, throw inside the coroutine.
	/// </summary>
	IEnumerator reportToDDNA(BratazoEvent ke){

		//Wait for DDNA to get started
		yield return new WaitUntil(() => (bool)(Singleton<DDNA>.Instance.HasStarted == true));

		AnalyticsManager.Instance.SendAnalytics (ke.dict ["ddnakey"].ToString (), (Dictionary<string, object>)ke.dict ["payload"]);
	}

	public bool MessageReceived(BratazoEvent ke){
		return false;
	}


	IEnumerator downloadAndShare(string URL, string shareText, string extText){
		
		Texture2D shareImage = new Texture2D (2, 2);
		WWW www = new WWW (URL);
		yield return www;
		Debug.Log (www);

		www.LoadImageIntoTexture (shareImage);

		byte[] m_tScreenshotBytes = shareImage.EncodeToPNG();
		string sPath = string.Format("{0}{1}",Application.persistentDataPath,"/ScreenToShare.png");
		System.IO.File.WriteAllBytes(sPath,m_tScreenshotBytes);		

		//Attempt a native image share before we default to the normal method.
		ShareImageAndTextHelper(sPath, shareText, extText);

	}



	/// <summary>
	/// Copies aToCopyTexture onto a new RGBA32 copy of aBaseTexture, with the overlay's bottom-left
	/// corner at (x, y). Overlay pixels with alpha above 0.5 replace the base pixel; all other
	/// pixels keep the base. The overlay is clipped at the base's width and height.
	/// </summary>
	private UnityEngine.Texture2D CombineTextures (UnityEngine.Texture2D aBaseTexture, UnityEngine.Texture2D aToCopyTexture, int x, int y) {
		int w = aBaseTexture.width;
		int h = aBaseTexture.height;
		int w2 = aToCopyTexture.width;
		int h2 = aToCopyTexture.height;
		UnityEngine.Texture2D aNewTexture = new UnityEngine.Texture2D (w, h, UnityEngine.TextureFormat.RGBA32, false);
		Color[] basePixels = aBaseTexture.GetPixels ();
		Color[] copyPixels = aToCopyTexture.GetPixels ();
		int sumArraySize = basePixels.Length; 
		//In this loop i use two array iterator to iterate over both textures ( i ) and ( i2 )
		for (int y2 = y, i = y2, i2 = 0; y2 < h && i2 < h2; y2++, i++, i2++) {
			//found out that this skips the bottom of the texture.

			if (i < 0) {
				// With a negative y, the overlay row counter still advances, so the overlay's
				// lower rows are dropped rather than shifted. For example, with y = -3, overlay
				// rows 0 to 2 are skipped and overlay row 3 lands on base row 0.
				continue;
			}
			for (int x2 = x, j = x2, j2 = 0; x2 < w && j2 < w2; x2++, j++, j2++) {
				//continue if the texture is outside of the bounds
				if (j < 0) {
					continue;
				}
				// do not copye zero alpha pixels
				if (copyPixels [j2 + i2 * w2].a > 0.5) {
					basePixels [j + i * w] = copyPixels [j2 + i2 * w2];
				} else {
					basePixels [j + i * w] = basePixels [j + i * w];
				}

			}
		}
		aNewTexture.SetPixels (basePixels);
		aNewTexture.Apply (false);
		return aNewTexture;
	}

	private IEnumerator downloadAndShareWithOverlay(string URL, string shareText, string extText, string overlayPath, int overlayX, int overlayY, float scale, string submitURL="", string shareJson = "{}")
    {

        Texture2D shareImage = new Texture2D(2, 2);
        WWW www = new WWW(URL);
        yield return www;
        Debug.Log(www);

        www.LoadImageIntoTexture(shareImage);
        byte[] fileData;

        // overlayPath is appended directly to persistentDataPath, so it must begin with a
        // directory separator, such as "/overlay.png".
        fileData = File.ReadAllBytes(Application.persistentDataPath + overlayPath);
        Texture2D overlayTex = new Texture2D(2, 2); // fit mode will automatically resize this before it loads the image 
        overlayTex.LoadImage(fileData);

        if (scale != 1) {
            // The overlay is resized in place before compositing. For example, 200x100 at a scale
            // of 0.5 becomes 100x50. Fractional results are truncated by the int casts.
            TextureScale.Bilinear(overlayTex, (int)(overlayTex.width * scale), (int)(overlayTex.height * scale));
        }

        shareImage = CombineTextures(shareImage, overlayTex, overlayX, overlayY);

        // The composite is JPG, although the upload below labels it compositeSelfie.png.
        byte[] m_tScreenshotBytes = shareImage.EncodeToJPG();

        string sPath = string.Format("{0}{1}", Application.persistentDataPath, "/ScreenToShareOverlay.jpg");
        System.IO.File.WriteAllBytes(sPath, m_tScreenshotBytes);

        //If there is a submitURL, we want to Async upload the selfie picture to that URL.  
        //Note: This is such a fire and forget event we don't even use a web caching system as if it fails we don't care :D
        if (submitURL != null && submitURL.Length > 0)
        {
            StartCoroutine(UploadSelfieToBratazo(submitURL, shareJson, m_tScreenshotBytes));
        }

        //internally we check if sharing an image is possible, if not we share text
        ShareImageAndTextHelper(sPath, shareText, extText);

    }

    /// <summary>
    /// Uploads the selfie to bratazo. 
    //  Note: This is such a fire and forget event we don't even use a web caching system as if it fails we don't care :D
    /// </summary>
    /// <returns>The selfie to bratazo.</returns>
    /// <param name="submitURL">Submit UR.</param>
    /// <param name="shareJson">Share json.</param>
    /// <param name="m_tScreenshotBytes">M t screenshot bytes.</param>
    private IEnumerator UploadSelfieToBratazo(string submitURL, string shareJson, byte[] m_tScreenshotBytes)
    {

        WWWForm form = new WWWForm();

        //Add the share json data to a form field -- nice to record what shareConfig was actually used for troubleshooting, attribution, A/B testing.
        form.AddField("shareJson", shareJson);

        //Add the users ID.  This links this image to this user should anything go wrong.
        form.AddField("userId", BratazoEngine.instance.userManager.getUserStatus().userId);

        //Add the selfie image as binary form data
        form.AddBinaryData("image", m_tScreenshotBytes, "compositeSelfie.png", "image/jpg");

        using (UnityWebRequest wrequest = UnityWebRequest.Post(submitURL, form))
        {
            yield return wrequest.Send();

            if(wrequest.isError)
            {
                Debug.Log("Selfie Submit: Error");
            }
            else
            {
                Debug.Log("Selfie Submit: Completed");
            }
        }
    }

	public void showShopFun(Dictionary<string, object> dso){

		ShopScreenManager.ShowShop("bratazo");

		var me = BratazoEngine.instance;
		me.performPopupAction(new Dictionary<string,object>{{"action","closePopup"}});
	}

	/// <summary>
	/// This is a static lambda field, so it cannot use "this". It reaches the manager through
	/// Instance, which must already be set by Start. The casts throw if shareMsg, imageURL,
	/// description, title or reference are missing or of another type.
	/// </summary>
	public System.Action<Dictionary<string, object>> shareFun = (parameters) => {
		Debug.Log ("Bratazo Share Function");

		Dictionary<string,object> sd = (Dictionary<string,object>) parameters ["shareMsg"];

		string url = (string) sd ["imageURL"];
		string desc = (string) sd ["description"];
		string title = (string) sd ["title"];
		int overlayX = 0;
		int overlayY = 0;
		string overlayPath = null;
		string overlayUrl = null;
		string submitURL = null;
		float scale = 1;

		if (sd.ContainsKey ("overlayPath")) {
			overlayPath = (string)sd ["overlayPath"];
		}

		if (sd.ContainsKey ("overlayImageUrl")) {
			overlayUrl = (string)sd ["overlayImageUrl"];
		}

		if (sd.ContainsKey ("overlayX")) {
			// A failed TryParse sets the output to 0, not to the default. An unparsable
			// overlayScale therefore gives a scale of 0 rather than 1.
			int.TryParse(sd["overlayX"].ToString(), out overlayX);
		}
		if (sd.ContainsKey ("overlayY")) {
			int.TryParse (sd ["overlayY"].ToString(), out overlayY);
		}

		if (sd.ContainsKey ("overlayScale")) {
			float.TryParse (System.Convert.ToString (sd ["overlayScale"], CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out scale);
		}

		if (sd.ContainsKey ("submitSelfieURL")) {
			submitURL = (string)sd ["submitSelfieURL"];
		}

		if (sd.ContainsKey ("overlayImageUrl")) {
			overlayUrl = (string)sd ["overlayImageUrl"];
		}

		BratazoHelper.ShareClicked((string) sd ["reference"]);

		//if there is an overlay in there, we need to download it and combine it, prior to sharing
		if (overlayPath != null && overlayPath != string.Empty && IsOverlayPathInDataPath(overlayPath) && File.Exists(Application.persistentDataPath + overlayPath)) {
			
            // also send the same info to the bratazo back end for further processing / tracking
            Instance.StartCoroutine (Instance.downloadAndShareWithOverlay (url, desc, title, overlayPath, overlayX, overlayY, scale, submitURL, MiniJSON.Json.Serialize(sd)));

		} else {
			//share it
			Instance.StartCoroutine (Instance.downloadAndShare (url, desc, title));
		}
	};

	private static bool IsOverlayPathInDataPath(string overlayPath) {
		try {
			// The trailing separator stops a sibling directory whose name merely starts with the
			// same text from passing the prefix test. Any path exception counts as outside.
			string basePath = Path.GetFullPath(Application.persistentDataPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(Application.persistentDataPath + overlayPath);
			return fullPath.StartsWith(basePath, System.StringComparison.Ordinal);
		} catch (System.Exception) {
			return false;
		}
	}

	public System.Action<Dictionary<string, object>> notifyFun = (parameters) => {
		
		Debug.Log ("Bratazo Notification Function");
		// info has been passed in the function call
		Dictionary<string,object> nd = (Dictionary<string,object>)parameters["notifyMsg"];

	};


	public IEnumerator CacheCurrentCauseLogo(string logoURL){
		WWW www = new WWW (logoURL);
		yield return www;
		causeLogo =  www.texture;
	}

	public Texture2D causeLogo;

	/// <summary>
	/// Dictionary.Add throws on a duplicate PriorityName, so names must be unique within each
	/// array. Entries with empty names are skipped.
	/// </summary>
	void Awake(){

		transitionInPriorities.Clear ();
		for (int i = 0; i < TransitionInPriorityPreferences.Length; i++) {
			if (TransitionInPriorityPreferences [i].PriorityName != string.Empty) {
				transitionInPriorities.Add (TransitionInPriorityPreferences[i].PriorityName, TransitionInPriorityPreferences[i].Priority);
			}
		}

		transitionOutPriorities.Clear ();
		for (int i = 0; i < TransitionOutPriorityPreferences.Length; i++) {
			if (TransitionOutPriorityPreferences [i].PriorityName != string.Empty) {
				transitionOutPriorities.Add (TransitionOutPriorityPreferences[i].PriorityName, TransitionOutPriorityPreferences[i].Priority);
			}
		}


		BratazoHelper.kms = this;

		if (bratazoMenuButtonRoot) {
			bratazoMenuButtonBaseAlpha = bratazoMenuButtonRoot.color.a;
		}
	}
		

	public int GetPlayerHardCurrency(){

        if (m_playerProfile != null)
        {
            return m_playerProfile.HardCurrency;
        }

        // -9999 marks that no PlayerProfile was injected. It is not a real balance.
        return -9999;

	}

	public int GetIAPCount(){

        if (m_playerProfile != null)
        {
            return m_playerProfile.AnalyticsInfo.APIsPurchasedCount;
        }

        return 0;
	}

	public float GetPlayerLTV(){

        if (m_playerProfile != null)
        {
            return m_playerProfile.AnalyticsInfo.liftTimeSpendInDollor;
        }
        return -9999f;
	}

	/// <summary>
	/// The engine receives the raw result string first, then the same result parsed from JSON as
	/// its own event.
	/// </summary>
	public void ShareCallback(string result){

		Dictionary<string,object> shareResult = new Dictionary<string, object>
		{{"kind","shareResult"},{"result",result}};

		BratazoHelper.SendBratazoEvent (shareResult);

        Dictionary<string, object> message = (Dictionary<string, object>)Json.Deserialize(result);

		BratazoHelper.SendBratazoEvent (message);
	}

	/* Update() uses the current state of Bratazo and sets up the visual state of those features accordingly */
	void Update(){


		if (BratazoEngine.instance.bratazoMode == "visible") {
			

			if (bratazoButtonContainer) {
				bratazoButtonContainer.gameObject.SetActive (true);

				// The count text and the Notification trigger are set only when the badge turns
				// on. While it stays visible the number is not refreshed, and the animation plays
				// once per activation.
				if (BratazoEngine.instance.pendingEventCount () > 0) {

                    if (!m_BringToAttentionNumber.activeSelf)
                    {
                        m_BringToAttentionNumber.SetActive(true);
                        m_BringToAttentionNumberText.text = (BratazoEngine.instance.pendingEventCount()).ToString();

                        Animator bta = m_BringToAttentionNumber.gameObject.GetComponentInChildren<Animator>();
                        if (bta != null)
                        {
                            bta.SetTrigger("Notification");
                        }
                    }

				} else {
					m_BringToAttentionNumber.SetActive (false);
				}
			}



			if (bratazoMenuButtonRoot) {
				Color current = bratazoMenuButtonRoot.color;

				//we could dial down the opacity of the menu button so they can notice that Bratazo isnt ready yet
				bratazoMenuButtonRoot.color = new Color (current.r, current.g, current.b,! BratazoEngine.instance.ready?bratazoMenuButtonBaseAlpha/2:bratazoMenuButtonBaseAlpha);
			}

			if (bratazoPointsText) {
				bratazoPointsText.text = "Offline";

				if (BratazoEngine.instance.ready) {
					bratazoPointsText.text = BratazoEngine.instance.userManager.getUserStatus ().kps.ToString ();
				}
			}

			//re-acquire the objects, this is relevant when transitioning across scenes
			if (!bratazoGO) {
				BratazoEngine.instance.setDelegate (this);

				Instance = this;



				bratazoGO = BratazoEngine.instance.embeddingScript.gameObject;


			}

			if (bratazoGO == null) {
				if (bratazoPointsText) {
					bratazoPointsText.text = "NullGO";
				}
				return;
			}


			// The popup's camera and canvas are forced every frame to match bShowingPopup, so
			// enabling them elsewhere does not last.
			if (bShowingPopup) {
				bratazoGO.GetComponent<Camera> ().enabled = true;
				bratazoGO.GetComponent<Canvas> ().enabled = true;
			} else {
				bratazoGO.GetComponent<Camera> ().enabled = false;
				bratazoGO.GetComponent<Canvas> ().enabled = false;
			}

		} else {

			if (bratazoButtonContainer) {
				bratazoButtonContainer.gameObject.SetActive (false);
			}
		}
	}



	/* These are the **ANDROID**  native calls required to share with the native share sheet as opposed to the default */
	//duplicates are needed if you want to use this separate from the manager
	public static void ShareImageAndTextHelper(string imagePath, string message, string extraSubject){
		NativeShareImageAndText (imagePath, message, extraSubject);
	}

	public void ExtNativeShareImageAndText(string i_sImagePath, string i_sShareMessage){
		NativeShareImageAndText (i_sImagePath, i_sShareMessage);
	}

	//The native code to replace the default share behaviour
	static void NativeShareImageAndText(string i_sImagePath, string i_sShareMessage, string i_extraSubject = "They don't want you to win!"){

		//NOTE: "ShareImage" came from the Custom.java class!
		AndroidJavaObject currentActivity = BRIBERO.AssetBundles.Utility.GetAndroidCurrentActivity();
		if (currentActivity != null)
		{
			// The argument order must match the static Java ShareImage method: activity, image
			// path, subject, message.
			object[] arg = new object[] { currentActivity, i_sImagePath, i_extraSubject, i_sShareMessage };
			BRIBERO.AssetBundles.Utility.CallAndroidStaticVoidFunction(packageName, className, "ShareImage", arg);
		}


	}

	//native code to replace the default text behaviour, not currently used but will be if there is a way to share a video through this native API implementation
	static void NativeShareText(string i_sShareMessage){
	}
    
}
