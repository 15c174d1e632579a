/*
 * Unity component that copies its inspector settings (app id, production server, allowed
 * orientations) into the shared BratazoEngine singleton, starts it, and forwards each frame to it.
 * Awake keeps one instance alive across scene loads. Focus callbacks restart the engine's local
 * server when focus returns after a loss.
 */
using UnityEngine;
using SeldeVik;

/**
 * MonoBehaviour component for BratazoEngine.
 * Deals with setup and device interaction. 
 * Contains external APIs and calls engine APIs.
 */

public class BratazoUIScript : MonoBehaviour {

	public string BratazoAppId;
	public string BratazoDevServer;
	public string BratazoProdServer;

	public bool LandscapeLeft;
	public bool LandscapeRight;
	public bool Portrait;
	public bool PortraitUpsideDown;

	public bool EnableAutoTest;

	public bool isPersistent = true;

	public static BratazoUIScript instance;
	private BratazoEngine ksdk;
	private bool isScreenLocked;
	private bool isPaused;

	void Start () {
        // Share debug level in DLL
        SeldeVik.Logger.isDebugBuild = Debug.isDebugBuild;

        Debug.Log("KarmaUIScript.Start " + GetInstanceID() + " isDebugBuild " + Debug.isDebugBuild);
		// Settings must be copied before ksdk.Start, which receives this component; a duplicate
		// destroyed in Awake never reaches Start.
		ksdk = BratazoEngine.instance;
		ksdk.BratazoAppId = BratazoAppId;
		ksdk.BratazoServer = BratazoProdServer;

		ksdk.LandscapeLeft = LandscapeLeft;
		ksdk.LandscapeRight = LandscapeRight;
		ksdk.Portrait = Portrait;
		ksdk.PortraitUpsideDown = PortraitUpsideDown;

		AutoTest autoTest = null;
		if (EnableAutoTest) {
			autoTest = gameObject.AddComponent<AutoTest>();
		}

		ksdk.Start(this);
    }

    public virtual void Awake() {
        if (Debug.isDebugBuild) {
            Debug.Log("KarmaUIScript.Awake " + GetInstanceID());
        }
        // The first component to wake becomes the static instance and survives scene changes; any
        // later copy destroys its whole GameObject immediately.
        if (!instance) {
            if (Debug.isDebugBuild)
            {
                Debug.Log("KarmaUIScript.Awake " + GetInstanceID() + " Creating new instance");
            }
            instance = this;
			DontDestroyOnLoad (gameObject);
		}
        else {
            if (Debug.isDebugBuild)
            {
                Debug.Log("KarmaUIScript.Awake " + GetInstanceID() + " An instance exists: " + instance.GetInstanceID());
            }
            DestroyImmediate (gameObject);
		}
    }

    void Update () {
		ksdk.Update ();
	}

	void OnApplicationFocus(bool focusStatus) {
		// Until the engine has a local server, focus changes are ignored and isScreenLocked keeps
		// its value.
		if (BratazoEngine.instance.localServer == null) {
			return;
		}
		string status = BratazoEngine.instance.localServer.status();
		string msg = "OnApplicationFocus. focusStatus=" + focusStatus + " isScreenLocked=" + isScreenLocked;
		msg += " "+status;
		SeldeVik.Logger.debug(msg, SeldeVik.Logger.Priority.INFO);
		// Losing focus sets the flag; regaining it restarts the server only after a loss, so false
		// then true restarts, but true alone does not.
		if (focusStatus) {
			// When screen is unlocked:
			// - If screen was locked then restart web server
			if (isScreenLocked) {
				BratazoEngine.instance.localServer.restart();
			}
			isScreenLocked = false;
		} else {
			isScreenLocked = true;
		}
	}

    void OnApplicationPause(bool pauseStatus) {
		if (BratazoEngine.instance.localServer == null) {
			return;
		}
        string status = BratazoEngine.instance.localServer.status();
		string msg = "OnApplicationPause. pauseStatus=" + pauseStatus;
    }
}
