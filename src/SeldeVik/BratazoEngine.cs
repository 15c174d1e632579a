/*
 * Runs a Unity-side event engine that routes events between the game, a JavaScript rules runner, a
 * local server and a remote server, and shows the resulting messages as popups. Start sets the
 * first bootstrap state. Update, called every frame, then advances a bootstrap state machine that
 * builds the components and loads rules, drains queued main-thread actions, handles queued events
 * once rules are loaded, and shows one eligible pending message when no popup is open. Events go
 * from sendEvent into eventQueue, then through handleEvent to built-in handlers, the JS rules or
 * the server, and come back through handleCallbackFromJs or server replies. Results that carry a
 * message land in pendingEvents or, when awaited, are shown at once, while messageStack tracks the
 * popups of the current sequence.
 */
using System;
using System.Threading;
using System.Text;
using System.IO;
using System.Collections.Generic;
using SeldeVik.MiniJSON;
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

// The BratazoEngine, calling the JsRunner and LocalServer.

namespace SeldeVik
{
/// <summary>
/// Acts as a process-wide singleton reached through instance; the main delegate and the test
/// delegate both receive ready, event, message and popup notifications, but only the main
/// delegate's MessageReceived result can keep a popup from being shown.
/// </summary>
public class BratazoEngine : EngineComponent, UserManagerDelegate
{
	public string BratazoAppId;
	public string BratazoServer;

	/// <summary>
	/// Set by the constructor as well as by the instance getter, so the most recently constructed
	/// engine is the one instance returns.
	/// </summary>
	private static BratazoEngine __instance=null;
	/// <summary>
	/// Drawn as a full-screen label on every GUI pass by OnGUI.
	/// </summary>
	public static string errorMessage = String.Empty;

	/// <summary>
	/// The MonoBehaviour passed to Start, handed to LocalServer and JsRunner when they start.
	/// </summary>
	public MonoBehaviour embeddingScript = null;
	/// <summary>
	/// These components are created by bootstrap states, not by the constructor, so they stay null
	/// until Update has run the Initial, LocalServer and JsRunner states.
	/// </summary>
	public UserManager userManager=null;
	public Database database=null;
	public LocalServer localServer=null;
	public JsRunner jsRunner=null;
	public Server server=null;
	public DataManager dm=null;

	private BratazoPopupManager popupManager = null;

	/// <summary>
	/// True while a popup window is up; maybeNotifyPendingEvents shows nothing while it is set.
	/// </summary>
	public bool isShowingPopup;
	/// <summary>
	/// Stays true across consecutive popups until closePopup ends the sequence, so popupOpened can
	/// tell the first popup from later ones.
	/// </summary>
	public bool inDialogueSequence=false;
	public bool isMuted = false;

	/// <summary>
	/// Outgoing events from sendEvent, handled in arrival order by Update once webViewReady is
	/// true.
	/// </summary>
	private List<BratazoEvent> eventQueue;

	/// <summary>
	/// Set in the LoadRules state; until then Update leaves eventQueue untouched.
	/// </summary>
	private bool webViewReady = false;
	/// <summary>
	/// Set by notifyReady once the database and user manager report ready; setDelegate,
	/// setTestDelegate and setDatabase check it.
	/// </summary>
	public bool ready = false;

	// Supported device orientations.
	public bool LandscapeLeft=true;
    public bool LandscapeRight=true;
    public bool Portrait=false;
    public bool PortraitUpsideDown=false;

	/// <summary>
	/// Legacy stylesheet taken from setStylesheet events without version "2"; it is applied to the
	/// popup manager before each message is shown.
	/// </summary>
	private Dictionary<String,object> stylesheet;
	private SeldeVikDelegate sdkDelegate = null;
	private SeldeVikDelegate testDelegate = null;

	/// <summary>
	/// Result events that carry a message but are not the awaited response;
	/// maybeNotifyPendingEvents takes them out one at a time.
	/// </summary>
	private List<BratazoEvent> pendingEvents = null;
	/// <summary>
	/// Named callbacks that a popup action of kind function can call, one per name.
	/// </summary>
	private Dictionary<string, Action<Dictionary<string,object>>> functions = null;
	/// <summary>
	/// Handlers keyed by event kind that handleEvent runs before the rules; a true result ends
	/// handling of that event.
	/// </summary>
	private Dictionary<string, Func<BratazoEvent,bool>> builtInHandlers = null;
	/// <summary>
	/// One subscriber per event kind, called by pushResultEvent for every result event of that
	/// kind, whether or not it carries a message.
	/// </summary>
	private Dictionary<string, Action<BratazoEvent>> eventSubscribers = null;
	/// <summary>
	/// Read once in init and added to every event sent to the server.
	/// </summary>
	private string preferredLanguage = null;

	/// <summary>
	/// Id of the thread that ran init.
	/// </summary>
	public int mainThreadId = 0;

	Func<BratazoMessage, bool> messageCallback = null;

	private int nextRequestId;
	/// <summary>
	/// requestId of the response a popup action waits for; while it is set, only a matching event
	/// can be shown, and closePopup runs the waiting animation instead of ending the sequence.
	/// </summary>
	private string expectedResponse = null;

	private static object _lock = new object(); // for locking the instance refernce
	/// <summary>
	/// Set by showMessage and cleared by closePopup.
	/// </summary>
	public BratazoEvent currentPopupEvent = null;

	private bool databaseLoaded = false;
	/// <summary>
	/// Script chunks run in the JS runner by loadDatabase; databaseLoaded becomes true after they
	/// have run.
	/// </summary>
	private List<string> databaseCode = null;

	/// <summary>
	/// Pending messages are shown only when this equals "visible"; the value comes from the stored
	/// experiment group at bootstrap and from databaseUpdated.
	/// </summary>
	public string bratazoMode = String.Empty;
	/// <summary>
	/// Messages below this priority stay in pendingEvents. Example: with 50, a message of priority
	/// 30 waits and one of priority 70 is shown.
	/// </summary>
	private int allowedPriority = MIN_PRIORITY;

	public static int MAX_PRIORITY = 100;
	public static int MIN_PRIORITY = 0;

	/// <summary>
	/// Static, so userManager.init is called only by the first Initial bootstrap state in the
	/// process.
	/// </summary>
	private static bool userManagerInitialised = false;
	/// <summary>
	/// Events whose popups were opened in the current sequence; showMessage pushes them, closePopup
	/// pops them, and an entry still left is shown again when the current popup closes.
	/// </summary>
	private Stack<BratazoEvent> messageStack = new Stack<BratazoEvent>();

	private List<Dictionary<String,object>> unsentEvents = new List<Dictionary<String,object>>();


	//============================================================================
	// Bootstrapping

	private string bootstrapNextState = null;
	/// <summary>
	/// bootstrapNextState names the state to run and stays null while a state waits on an
	/// asynchronous callback. Example for the wait: 30 set during frame N means Update only counts
	/// down in the next 30 frames and runs bootstrap in the 31st.
	/// </summary>
	private int bootstrapWait = 0; // frames to wait until next state executed

	public static void DebugFromNative(String s)
	{
		Logger.debug("*** FROM NATIVE: "+s);
	}

	void OnGUI()
	{
		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), errorMessage);
    }

	/// <summary>
	/// Lazily creates the engine under _lock if none exists; because the constructor also stores
	/// __instance, the getter returns whichever engine was constructed last.
	/// </summary>
	public static BratazoEngine instance
	{ 
		get
		{
			// lock with "_lock" to be thread safe
			lock(_lock)
			{
				// instance doesn't exist
				if (__instance==null)
				{
					Debug.Log("SeldeVik.instance creating");
					// make itself first.
					__instance=new BratazoEngine();
					Debug.Log("SeldeVik.get: Created instance ");
				}
			}
			return __instance;
		}
	}

	/// <summary>
	/// Registers itself as the singleton before init, so init and anything it calls already see
	/// instance pointing at this object.
	/// </summary>
	public BratazoEngine() : base("BratazoEngine")
	{
		Debug.Log("SeldeVik constructor");
		__instance=this;
		init();
		Debug.Log("SeldeVik constructor - __instance = " + __instance);
	}


	// initialize - is not constructor, because SeldeVik's constructor will be called
	//  upon referencing its name (before Start() gets evoked).
	public void init()
	{
		Debug.Log("SeldeVik.init(). Version "+BratazoVersion.version);
		// Records the id of the constructing thread.
		mainThreadId = Thread.CurrentThread.ManagedThreadId;

		// handleEvent looks up the event's kind here, as an exact string match, before the JS
		// rules run.
		builtInHandlers=new Dictionary<string,Func<BratazoEvent,bool>>();
		builtInHandlers["kpEarned"] = this.handleKpEarned;
		builtInHandlers["supportOrg"] = this.handleSupportOrg;
		builtInHandlers["login"] = this.handleLogin;
		builtInHandlers["logout"] = this.handleLogout;
		builtInHandlers["addAccount"] = this.handleAddAccount;
		builtInHandlers["register"] = this.handleRegister;
		builtInHandlers["setStylesheet"] = this.handleSetStylesheet;
		builtInHandlers["setVar"] = this.handleSetVar;
		builtInHandlers["log"] = this.handleLog;
		builtInHandlers["jsException"] = this.handleJsException;
		builtInHandlers["openUrl"] = this.openUrl;

		// Fetched again in showMessage before each message.
		popupManager = BratazoPopupManager.instance;

		eventQueue = new List<BratazoEvent>();

		pendingEvents = new List<BratazoEvent>();

		functions = new Dictionary<String,Action<Dictionary<String,object>>>();

		eventSubscribers = new Dictionary<string, Action<BratazoEvent>>();

		preferredLanguage = BratazoNative.getPreferredLanguage();
		Debug.Log ("BratazoEngine.init(): preferredLanguage = "+preferredLanguage);
	}


	public void Mute()
	{
		isMuted = true;
	}

	public void Unmute()
	{
		isMuted = false;
	}

	/// <summary>
	/// Returns null when no delegate is set or when the delegate throws; the exception is only
	/// logged.
	/// </summary>
	public Dictionary<string,object> getUserSettings()
	{
		Debug.Log("BratazoEngine.getUserSettings. Delegate = "+sdkDelegate);
		Dictionary<string,object> res = null;
		if (sdkDelegate!=null) {
			try {
				res=sdkDelegate.GetUserSettings();
			} catch (Exception e) {
				Logger.debug("BratazoEngine.getUserSettings: Delegate threw "+e);
			}
		}
		return res;
	}

	/// <summary>
	/// Scans the current user's experiment groups for one belonging to this app with expName
	/// bratazoMode; each match overwrites bratazoMode, so the last one wins, and with no match or
	/// no user the mode is left unchanged.
	/// </summary>
	public void databaseUpdated()
	{
		Debug.Log("BratazoEngine.databaseUpdated");
		Dictionary<String,object> user = instance.database.userEng.getCurrentUser();
		if (user!=null) {
			List<Dictionary<string,object>> groups = instance.database.userEng.getUserExpGroups((String) user["userId"]);
			foreach(Dictionary<string,object> d in groups) {
				if (d["gameId"].Equals(instance.BratazoAppId) && d["expName"].Equals("bratazoMode")) {
					this.bratazoMode=(String) d["egName"];
					Debug.Log("BratazoEngine.databaseUpdated. bratazoMode="+bratazoMode);
				}
			}
		} else {
			Debug.Log("BratazoEngine.databaseUpdated: No current user");
		}
	}

	/// <summary>
	/// ready is set before the delegates are told, so a delegate that calls setDatabase from
	/// BratazoReady gets its code loaded at once.
	/// </summary>
	public void notifyReady()
	{
		this.ready=true;

		if (sdkDelegate!=null) {
			sdkDelegate.BratazoReady();
		}
		if (testDelegate!=null) {
			testDelegate.BratazoReady();
		}
	}

	/// <summary>
	/// A delegate set after ready is told at once, so it never misses BratazoReady.
	/// </summary>
	public void setDelegate(SeldeVikDelegate d)
	{
		sdkDelegate = d;
		if (this.ready) {
			sdkDelegate.BratazoReady();
		}
	}

	/// <summary>
	/// Same contract as setDelegate, for the secondary test delegate.
	/// </summary>
	public void setTestDelegate(SeldeVikDelegate d)
	{
		testDelegate = d;
		if (this.ready) {
			testDelegate.BratazoReady();
		}
	}

	/// <summary>
	/// Keeps one subscriber per kind: a second call replaces the first, and passing null removes
	/// it.
	/// </summary>
	public void setSubscriber(String eventKind, Action<BratazoEvent> fun)
	{
		if (fun==null) {
			this.eventSubscribers.Remove(eventKind);
		} else {
			this.eventSubscribers[eventKind]=fun;
		}
	}

	public void removeAllSubscribers()
	{
		this.eventSubscribers.Clear();
	}

	/// <summary>
	/// Registering a name again replaces the earlier function.
	/// </summary>
	public void registerFunction(String name, Action<Dictionary<String,object>> fun)
	{
		this.functions[name]=fun;
	}
		

	public void deregisterFunction(String name)
	{
		this.functions.Remove(name);
	}

	/// <summary>
	/// Exact, case-sensitive key names whose values are masked as *** in logs.
	/// </summary>
	private static bool isSecretKey(string key)
	{
		return key=="password" || key=="password1" || key=="password2";
	}

	/// <summary>
	/// Masks values in a shallow copy, so the event's own dict keeps the real values. Example:
	/// {email, password: x} is logged with password as ***. A null dict is passed straight to
	/// Json.Serialize.
	/// </summary>
	private static string serializeForLog(Dictionary<String,object> d)
	{
		if (d==null) {
			return Json.Serialize(d);
		}
		Dictionary<String,object> copy = new Dictionary<String,object>(d);
		foreach(String k in d.Keys) {
			if (isSecretKey(k)) {
				copy[k]="***";
			}
		}
		return Json.Serialize(copy);
	}

	/**
     Send an event to the SeldeVik. The SDK does things depending on the event kind.

     :param ke: The event
     :param cb: The callback function. Function(BratazoMessage)
     */
	public String sendEvent(BratazoEvent ke, Func<BratazoMessage, bool> cb)
	{
		// A requestId already in the dict wins over the event's field; otherwise a new GUID is
		// made as 32 hex digits and written back, so the dict and the field agree.
		if (ke.dict.ContainsKey("requestId") && ke.dict["requestId"]!=null) {
			ke.requestId = (String) ke.dict ["requestId"];
		}
		if (ke.requestId==null) {
			ke.requestId = Guid.NewGuid().ToString("N");
			ke.dict ["requestId"] = ke.requestId;
		}
		Logger.debug("SeldeVik.sendEvent: Sending "+ke.kind+" ID="+ke.requestId+" "+serializeForLog(ke.dict)+" mode="+bratazoMode, Logger.Priority.INFO);
		// Only the latest callback is kept; each call overwrites it.
		messageCallback = cb;

		if (ke.dict==null) {
			ke.dict = new Dictionary<string, object> ();
		}

		// Add meta data to event
		DateTime now = System.DateTime.UtcNow;
		// Both stamps are set on every call, so an event that goes through sendEvent again gets
		// fresh values.
		ke.dict ["timeCreated"] = unixTimestampNow ();
		ke.dict ["timeUtcOffset"] = Device.getTzDict () ["offset"];

		// Add meta data, if not present
		if (ke.kind!=null) {
			// The kind field wins over dict[kind]; a kind found only in the dict is copied to the
			// field, which handleEvent reads later.
			ke.dict ["kind"] = ke.kind;
		} else if (ke.dict.ContainsKey("kind") && ke.dict["kind"]!=null) {
			ke.kind = (String) ke.dict ["kind"];
		}
		// game and user are added only when absent, and user only when a user status exists.
		if (!ke.dict.ContainsKey ("game")) {
			ke.dict ["game"] = instance.BratazoAppId;
		}

		if (!ke.dict.ContainsKey ("user") && instance.userManager != null) {
			UserStatus us = instance.userManager.getUserStatus ();
			if (us != null) {
				ke.dict ["user"] = us.userId;
			}
		}

		// Not handled here: Update processes the queue after rules load, so the returned requestId
		// can be passed to expectResponse before any reply exists.
		eventQueue.Add(ke);
		return ke.requestId;
	}



	//=========================================================================
	// BUILT-IN HANDLERS
	//=========================================================================
	bool handleKpEarned(BratazoEvent ke)
	{
		Logger.debug("SeldeVik.handleEvent: kpEarned "+ke.dict["kp"]);
		// The kp value must be boxed as a long for this double cast; a boxed int or double throws
		// InvalidCastException.
		int kp = (int) (long) ke.dict["kp"];
		instance.userManager.addKp(kp);
		// Kp also counts toward the in-game total when the event names no gameId or names this
		// app's id.
		if (!ke.dict.ContainsKey("gameId") || (ke.dict.ContainsKey("gameId") && object.Equals(ke.dict["gameId"], BratazoAppId))) {
			instance.userManager.addKpInGame(kp);
		}
		// Returning false lets the event go on to the JS rules.
		return false;
	}

	bool handleSupportOrg(BratazoEvent ke)
	{
		Logger.debug("SeldeVik.handleEvent: supportOrg ");
		// Also returns false, so the event still reaches the rules after the support update.
		instance.userManager.updateUserSupport(null);
		return false;
	}

	bool handleLogin(BratazoEvent ke)
	{
		String email = (String) ke.dict["email"];
		String pwd = (String) ke.dict["password"];
		instance.userManager.loginUserWithEmailAndPassword(email,pwd,ke.requestId,null);
		// If logging in succeeds, handleUserManagerUpdateFromServer will
		// send the new user info to the server. We do not want to also send login to the server
		return true;
	}

	bool handleLogout(BratazoEvent ke)
	{
		// True ends handling, so handleEvent neither runs rules for this event nor forwards it to
		// the server.
		instance.userManager.logout(ke.requestId);
		return true;
	}

	bool handleAddAccount(BratazoEvent ke)
	{
		String email = (String) ke.dict["email"];
		String pwd = (String) ke.dict["password"];
		// The final true argument is passed to the user manager, and returning true stops further
		// handling, as with login.
		instance.userManager.addEmailAndPassword(email, pwd, true, ke.requestId, null);
		return true;
	}

	bool handleRegister(BratazoEvent ke)
	{
		String userName = (String) ke.dict["userName"];
		String email = (String) ke.dict["email"];
		String pw1 = (String) ke.dict["password1"];
		String pw2 = (String) ke.dict["password2"];
		// On a mismatch, a registrationMismatchingPasswords event with the same requestId is
		// queued through sendEvent instead of registering. It carries no passwords, and sendEvent
		// copies its kind from the dict into the field.
		if (pw1!=pw2) {
			BratazoEvent e = new BratazoEvent();
			e.dict = new Dictionary<string, object>();
			e.dict["kind"]="registrationMismatchingPasswords";
			e.dict["userName"]=userName;
			e.dict["email"]=email;
			e.requestId = ke.requestId;
			sendEvent(e, null);
		} else {
			instance.userManager.registerUser(userName, email, pw1, ke.requestId, null);			
		}
		return true;
	}

	bool handleSetStylesheet(BratazoEvent ke)
	{
		Logger.debug("SeldeVik.handleSetStylesheet");
		// Only the string "2" selects version 2; a numeric 2 fails Equals against the string and
		// takes the legacy branch.
		if (ke.dict.ContainsKey("version") && ke.dict["version"].Equals("2")) {
			// stylesheet 2
			BratazoPopupManager.setStylesheet2( ke.dict["stylesheet"] );			
		} else {
			// legacy stylesheet
			this.stylesheet=(Dictionary<String,object>) ke.dict["stylesheet"];
		}
		return true;
	}

	bool handleJsException(BratazoEvent ke)
	{
		Logger.debug("BratazoEngine.handleJsException "+ke.dict["where"]+" "+ke.dict["errorMessage"]);
		return true;
	}

	bool handleSetVar(BratazoEvent ke)
	{
		instance.userManager.setUserSetting((String) ke.dict["key"], (String) ke.dict["value"], null);
		return true;
	}

	bool handleLog(BratazoEvent ke)
	{
		String msg = (String) ke.dict ["text"];
		Logger.debug ("JS: "+msg);
		// Logged twice, once at the default priority and once at EXTERNAL.
		Logger.debug ("JS: "+msg, Logger.Priority.EXTERNAL);
		return true;
	}

	bool openUrl(BratazoEvent ke)
	{
		String url = (String) ke.dict ["url"];
		// Application.OpenURL hands the URL to the platform's default handler.
		Application.OpenURL (url);
		return true;
	}

	public int pendingEventCount()
	{
		return pendingEvents==null ? 0 : pendingEvents.Count;
	}

	/// <summary>
	/// Order of work: drop client-origin events, resolve the kind, tell the delegates, run a
	/// built-in handler (a true result stops here), deliver info events locally, route
	/// ruleNotFound, and otherwise hand the event to the JS rules. Delegates see every event that
	/// has a kind, even one a built-in handler then stops.
	/// </summary>
	void handleEvent(BratazoEvent ke)
	{
		Logger.debug("SeldeVik.handleEvent kind "+ke.kind+" "+serializeForLog(ke.dict)+" mode="+bratazoMode, Logger.Priority.INFO);

		// Ignore events from client
		if (ke.dict.ContainsKey("origin") && ke.dict["origin"].Equals("client")) {
			Logger.debug("SeldeVik.handleEvent. Ignoring message from client.");
			return;
		}

		if (ke.kind==null) {
			if (ke.dict.ContainsKey("kind")) {
				ke.kind = (String) ke.dict["kind"];
			} else {
				Logger.debug("SeldeVik.handleEvent. Ignoring event with no kind.");
				return;
			}
		}

		// Pass event to delegate
		if (sdkDelegate!=null) {
			Logger.debug("BratazoEngine.handleEvent: Sending to delegate "+sdkDelegate);
			sdkDelegate.EventReceived(ke);
		} else {
			Logger.debug("BratazoEngine.handleEvent: No sdkDelegate");
		}
		if (testDelegate!=null) {
			testDelegate.EventReceived(ke);
		}

		// Call built-in event handlers
		if (builtInHandlers.ContainsKey(ke.kind)) {
			bool stop = builtInHandlers[ke.kind] (ke);
			if (stop) {
				return;
			}
		}

		if (ke.kind=="info") {
			// Just return if event stays in local device and does not need to go the server.			
			pushResultEvent(ke, ke.requestId);
			return;
		}

		// Handle ruleNotFound events (pass to server)
		if (ke.kind=="ruleNotFound") {
			// ruleNotFound wraps the unmatched event in dict[evt]. One that came from the server
			// becomes a local result event so it is not posted back, and any other is sent to the
			// server.
			Dictionary<string, object> evt = (Dictionary<string, object>) ke.dict["evt"];
			Logger.debug("Unhandled event "+Json.Serialize(evt));
			if (evt.ContainsKey("origin") && evt["origin"].Equals("server")) {
				Logger.debug("SeldeVik.handleEvent. Not posting server response back to server.");
				BratazoEvent mev = (BratazoEvent) Deserializer.instantiateFromData(typeof(BratazoEvent), evt);
				mev.dict = evt;
				mev.processed = true;
				pushResultEvent(mev, mev.requestId);
				return;
			} else {
				sendEventToServer(evt);
				return;
			}
		}

		// Execute the rules in the JS engine
		if (true) {
			// currentUser and environment are reset as JS globals before every event, so the rules
			// always see the latest user status.
			String code = "var currentUser = "+instance.userManager.getUserStatusAsJson()+";";
			code = code + "var environment = { 'sdkVersion': '" + BratazoVersion.shortVersion + "'};";
			jsRunner.executeJs(code);

			String eventJson = Json.Serialize(ke.dict);
			// The event dict is inlined as JSON, and the requestId is passed beside it in single
			// quotes.
			String jsexpr = "handleEventWithIdLocal("+eventJson+", '"+ke.requestId+"')";
			jsRunner.executeJs(jsexpr);
		}


	}



	/// <summary>
	/// Posts an event dict through dm.sendEvent and feeds each returned event back through
	/// handleEvent. networkError, ruleNotFound and info are never sent, and nothing is sent while
	/// the user status is not authenticated; those events are dropped, not saved.
	/// </summary>
	private void sendEventToServer(Dictionary<string,object> evt)
	{
		// Do not send certain event kinds
		UserStatus us = instance.userManager.getUserStatus();
		if (!evt.ContainsKey("kind")) {
			Logger.debug("BratazoEngine.sendEventToServer: No event kind.");
			return;
		}
		String kind = (String) evt["kind"];
		if (kind=="networkError" || kind=="ruleNotFound" || kind=="info")
		{
			Logger.debug("BratazoEngine.sendEventToServer: Not sending to server: "+kind);
			return;
		}
		// Do not send events if user is not logged in
		if (us.status!="authenticated") {
			Logger.debug("BratazoEngine.sendEventToServer: No user logged in. Not sending to server.", Logger.Priority.INFO);
			return;
		}

		// Add local meta data to event, if not present
		evt["game"] = BratazoAppId;
		evt["user"] = us.userId;

		// Override event origin to mark this event as coming from the client
		evt["origin"]="client";

		// Add user's preferred language to data
		if (preferredLanguage!=null) {
			evt["preferredLanguage"] = preferredLanguage;
		}

		// Captured here so every reply event is tagged with the id of the original request.
		String requestId = String.Empty;
		if (evt.ContainsKey("requestId")) {
			requestId = (String) evt["requestId"];
		}
		dm.sendEvent(evt, delegate (KarmaDataResult<EventResult> arg)
			{
				// Stop processing if there was an error
				if (arg.status=="fail" || arg.status=="error") {
					string kindstring="?";
					if (evt.ContainsKey("kind")) {
						kindstring = (String) evt["kind"];
					}
					Logger.debug("BratazoEngine.sendEventToServer: Processing of "+kindstring+" failed: "+arg.reason);

					// onError ignore drops the event, report queues a networkError event (onError
					// ignore, same requestId) through sendEvent, and retry writes it to disk for
					// sendUnsentEvents. Without onError, only a fail whose reason is networkError
					// is saved, and other failures are only logged.
					if (evt.ContainsKey("onError")) {
						switch ((string) evt["onError"])
						{
						case "ignore":
							// do nothing
							break;
						case "report": {
								Dictionary<String,object> ned = new Dictionary<string, object>();
								ned["kind"]="networkError";
								ned["onError"]="ignore";
								ned["requestId"]=requestId;
								BratazoEvent ke = (BratazoEvent) Deserializer.instantiateFromData(typeof(BratazoEvent), ned);
								ke.dict=ned;
								sendEvent(ke, null);
							}
							break;
						case "retry":
							saveUnsentEvent(evt);
							break;
						default:
							Logger.debug("BratazoEngine.sendEventToServer: Unknown onError value "+evt["onError"]);
							break;
						}
					} else {
						// No handling specified. Assume protocol error or network error case
						if (arg.status=="fail" && arg.reason=="networkError") {
							saveUnsentEvent(evt);
						}
					}

					return null;
 				} else {
					Logger.debug("Got server response"+arg.status+" "+arg.data);
					if (arg.data.events!=null) {
						// Reply events are walked last to first and handled at once, ahead of
						// events still queued. Each is marked origin server with the original
						// requestId, so a ruleNotFound for it is not posted back.
						for (int i=arg.data.events.Count-1; i>=0; --i) {
							Dictionary<String,object> e = arg.data.events[i];
							BratazoEvent ke = (BratazoEvent) Deserializer.instantiateFromData (typeof (BratazoEvent), e);
							ke.dict = e;
							ke.requestId = requestId;
							ke.dict ["origin"] = "server";
							ke.dict ["requestId"] = requestId;
							
							Logger.debug ("    event " + ke.kind);

							// Add originalRequestTime
							if (evt.ContainsKey("timeCreated")) {
								// Example: a request created at 1000 whose reply is handled at
								// 1003 gets processingTime 3.
								int now = unixTimestampNow();
								int processingTime = now - (int) (long) evt["timeCreated"];
								ke.dict["processingTime"] = processingTime;
								ke.dict["originalRequestTime"] = evt["timeCreated"];
							}
							handleEvent(ke);
						}
					}
					return null;
			}});
	}

	/**
	 * This function is internal. It is to be called by the SDK user if it wants 
	 * to set the allowed priority (see BratazoEvent priority).
	 */
	public void setAllowedPriority (int p)
	{
		Logger.debug("BratazoEngine.setAllowedPriority "+p);
		this.allowedPriority = p;
	}

	/**
	 * This function is internal. It is to be called by the SDK user to get
	 * the currently set allowed message priority.
	 */
	public int getAllowedPriority ()
	{
		return this.allowedPriority;
	}

	/// <summary>
	/// An explicit requestId argument wins; otherwise the field and dict[requestId] fill each other
	/// in. The kind's subscriber is called for every event, but only events with a message are
	/// kept.
	/// </summary>
	private void pushResultEvent(BratazoEvent evt, string requestId)
	{
		if (evt==null) {
			throw new Exception ();
		}
		if (requestId != null) {
			evt.requestId = requestId;
			evt.dict["requestId"] = requestId;
		}
		if (evt.requestId == null) {
			if (evt.dict.ContainsKey ("requestId") && evt.dict ["requestId"] != null) {
				evt.requestId = (String) evt.dict["requestId"];
			}
		}
		if (!evt.dict.ContainsKey ("requestId") || evt.dict["requestId"] == null) {
			evt.dict ["requestId"] = evt.requestId;
		}
		Logger.debug("pushResultEvent reqId "+requestId+" evt.reqId "+evt.requestId+" "+Json.Serialize(evt.dict));
		Logger.debug ("pushResultEvent msg=" + evt.msg + " ");
		// msg and dict[msg] must both be set or both be absent; either mismatch throws a bare
		// Exception after logging.
		if (evt.dict.ContainsKey ("msg") && evt.msg == null) {
			Logger.debug ("pushResultEvent. Event has dict[msg], but msg=null");
			throw new Exception ();
		}
		if (evt.msg!=null) {
			if (!evt.dict.ContainsKey("msg") || evt.dict["msg"]==null) {
				Logger.debug ("pushResultEvent. Event has msg!=null, but no dict[msg]");
				throw new Exception ();
			}
		}

		if (eventSubscribers.ContainsKey(evt.kind)) {
			Action<BratazoEvent> subscriber = eventSubscribers[evt.kind];
			subscriber(evt);
		} else {
			Logger.debug ("pushResultEvent: No subscriber for "+evt.kind);
			foreach(string k in eventSubscribers.Keys) {
					Logger.debug("pushResultEvent: Subscriber exists for "+k);
			}
		}
		
		if (evt.msg == null) {
			Logger.debug ("pushResultEvent. No message. Ignoring.");
			// If there is no message, do not add to pending events, as only messages need to be in pending events
			return;
		}

		// An event whose requestId equals expectedResponse skips pendingEvents and is shown right
		// away, even while another popup is up.
		if (evt.dict.ContainsKey("requestId") && evt.dict["requestId"]!=null && this.expectedResponse!=null
			&& evt.dict ["requestId"] == expectedResponse) {
			expectedResponseArrived (evt);
		} else if (this.expectedResponse != null && evt.requestId!=null && evt.requestId == this.expectedResponse) {
			expectedResponseArrived (evt);
		} else {
			Logger.debug ("pushResultEvent. Adding to pending events. kind "+evt.kind);
			pendingEvents.Add (evt);
			Logger.debug ("pushResultEvent. Pending events now "+pendingEvents.Count);
		}
	}

	/// <summary>
	/// expectedResponse is cleared before showMessage, so the closePopup that follows does not keep
	/// waiting for it.
	/// </summary>
	private void expectedResponseArrived(BratazoEvent ke)
	{
		Logger.debug ("SeldeVik.expectedResponseArrived");
		this.expectedResponse = null;
		showMessage (ke);
	}

	/// <summary>
	/// Only one response can be awaited; a new call replaces the previous id.
	/// </summary>
	private void expectResponse(string requestId)
	{
		Logger.debug ("SeldeVik.expectResponse: Expecting "+requestId);
		this.expectedResponse = requestId;
	}

	/// <summary>
	/// Tells closePopup whether another message is ready, without removing it. While a response is
	/// awaited only an event with that id counts, and finding one clears expectedResponse;
	/// otherwise any event with a message whose priority is at least allowedPriority counts.
	/// </summary>
	private bool peekPendingEvents()
	{
		if (expectedResponse!=null) {
			for(int j=0; j<this.pendingEvents.Count; ++j) {
				BratazoEvent thisEvent = pendingEvents[j];
				if ( (thisEvent.requestId!=null && thisEvent.requestId==expectedResponse)
					|| (thisEvent.dict.ContainsKey("requestId") 
						&& thisEvent.dict["requestId"]!=null 
						&& thisEvent.dict["requestId"]==expectedResponse) ) {
					this.expectedResponse = null;
					Logger.debug("BratazoEngine.peekPendingEvents: Found another event (1)");
					return true;
				}
			}
		} else {
			for(int j=0; j<this.pendingEvents.Count; ++j) {
				BratazoEvent thisEvent = pendingEvents[j];
				int priority = MAX_PRIORITY;
				if (thisEvent.msg==null) {
					continue;
				}

				BratazoMessage msg = thisEvent.msg;
				if (msg!=null) {
					priority = msg.priority;
				}
				if (priority >= allowedPriority) {
					Logger.debug("BratazoEngine.peekPendingEvents: Found another event (2)");
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// BratazoPopupOpened and enterPopupSequence fire only on the first popup of a sequence; later
	/// popups shown before closePopup ends the sequence do not fire them again.
	/// </summary>
	public void popupOpened()
	{
		bool isNextMessageLess = false;

		isNextMessageLess = !inDialogueSequence;
		this.isShowingPopup = true;
		inDialogueSequence = true;

		if (isNextMessageLess) {
			if (this.sdkDelegate != null) {
				this.sdkDelegate.BratazoPopupOpened();
			}
			if (this.testDelegate != null) {
				this.testDelegate.BratazoPopupOpened();
			}
		}
		if (isNextMessageLess) {
			this.popupManager.enterPopupSequence ();
		}
	}

	/// <summary>
	/// With dontDestroyPopup true, the current message stays on messageStack and is shown again
	/// below once nothing is awaited.
	/// </summary>
	private void closePopup(Boolean dontDestroyPopup)
	{
		Logger.debug ("SeldeVik.closePopup: current: "+popupManager+", stack size " + messageStack.Count);
		if (!dontDestroyPopup) {
			messageStack.Pop ();
		}

		// When another message is ready, only the window is destroyed and isShowingPopup cleared,
		// so the next Update's maybeNotifyPendingEvents shows it within the same sequence, with no
		// new BratazoPopupOpened.
		if (peekPendingEvents ()) {
			this.popupManager.destroyWindow ();
			this.isShowingPopup = false;					
		} else {
			// The sequence ends, and BratazoPopupClosed is sent, only when no response is awaited
			// and no stacked message remains.
			if (this.expectedResponse == null && messageStack.Count == 0) {
				this.isShowingPopup = false;
				inDialogueSequence = false;
				this.popupManager.exitPopupSequence ();
				if (this.sdkDelegate != null) {
					this.sdkDelegate.BratazoPopupClosed ();
				}
				if (this.testDelegate != null) {
					this.testDelegate.BratazoPopupClosed ();
				}
			} else {
				this.popupManager.destroyWindow ();		
			}
		}
		currentPopupEvent = null;
		// While a response is awaited, the waiting animation runs until showMessage stops it;
		// otherwise the top stacked message is popped and shown again, and showMessage pushes it
		// back.
		if (this.expectedResponse != null) {
			this.popupManager.startWaitingAnimation ();
		} else if (messageStack.Count > 0) {
			Logger.debug ("SeldeVik.closePopup. Resurrecting stacked popup");
			BratazoEvent evt = messageStack.Pop ();
			this.popupManager.startWaitingAnimation ();
			this.showMessage (evt);
		}
		Logger.debug ("SeldeVik.closePopup. Finished. isShowingPopup=" + this.isShowingPopup);
	}

	/// <summary>
	/// Shows at most one pending message per call. While a response is awaited only the matching
	/// event qualifies; otherwise the first event in list order whose priority reaches
	/// allowedPriority is taken, so list order, not the highest priority, decides among eligible
	/// ones.
	/// </summary>
	private void maybeNotifyPendingEvents()
	{
		if (isShowingPopup) {
			// Only notify pending things after current messages and/or application closure
			return;
		}

		BratazoEvent evt = null;
		if (this.expectedResponse!=null) {
			for (int j=0; j<pendingEvents.Count; ++j) {
				BratazoEvent thisEvent = pendingEvents [j];

				if ( (thisEvent.requestId!=null && thisEvent.requestId == this.expectedResponse)
					|| (thisEvent.dict.ContainsKey("requestId") && thisEvent.dict["requestId"]!=null
						&& thisEvent.dict ["requestId"] == this.expectedResponse) ) {
					
					// Found pending message corresponding to expected response. Showing message
					if (Debug.isDebugBuild) {
						Logger.debug("SeldeVik.maybeNotifyPendingEvents. Clearing expectedResponse");
					}
					this.expectedResponse = null;
					evt = thisEvent;
					pendingEvents.RemoveAt (j);
					break;
				}
			}
		} else {
			for (int j=0; j<pendingEvents.Count; ++j) {
				BratazoEvent thisEvent = pendingEvents [j];
				int priority = MAX_PRIORITY;
				if (thisEvent.msg == null) {
					Logger.debug ("BratazoEngine.maybeNotifyPendingEvents. msg == null, ignoring, kind = " + thisEvent.kind);
					continue;
				}
				if (thisEvent.msg != null) {
					priority = thisEvent.msg.priority;
				}

				if (priority >= allowedPriority) {
					if (Debug.isDebugBuild) {
						Logger.debug("SeldeVik.maybeNotifyPendingEvents. Found first msg with allowed priority. kind= "+thisEvent.kind);
					}
					// Consume the first pending event
					evt = thisEvent;
					Logger.debug ("SeldeVik.maybeNotifyPendingEvents. Removing index " + j + " from " + pendingEvents.Count);
					pendingEvents.RemoveAt (j);
					Logger.debug ("SeldeVik.maybeNotifyPendingEvents. Remaining " + pendingEvents.Count);
						
					break;
				}
			}
		}
		
		// The chosen event has already been removed from pendingEvents, so outside visible mode it
		// is dropped rather than kept for later.
		if (evt != null) {
			if (bratazoMode==null || !bratazoMode.Equals("visible")) {
				Logger.debug ("BratazoEngine.maybeNotifyPendingEvents: Not sending. bratazoMode = " + bratazoMode, Logger.Priority.INFO);
			} else {
				showMessage (evt);
			}
		}
	}

	/// <summary>
	/// Opens or continues the popup sequence, stops the waiting animation, applies the legacy
	/// stylesheet, pushes the event and then lets the delegates see it. If the main delegate
	/// returns true, the popup manager is not asked to show the message, though the event stays
	/// pushed and the sequence stays open.
	/// </summary>
	private void showMessage(BratazoEvent evt)
	{
		Logger.debug ("BratazoEngine.showMessage");
		this.popupManager = BratazoPopupManager.instance;
		this.currentPopupEvent = evt;
		this.popupOpened ();

		if (evt.dict.ContainsKey("originalRequestTime")) {
			// Example: originalRequestTime 1000 shown at 1012 logs an age of 12; the value must be
			// boxed as a long.
			int origTime = (int) (long) evt.dict["originalRequestTime"];
			int age = unixTimestampNow()-origTime;
			Logger.debug ("BratazoEngine.showMessage. Message age = "+age);
		}

		this.popupManager.stopWaitingAnimation ();
		
		if (this.stylesheet!=null) {
			this.popupManager.setStylesheet (this.stylesheet);
		}

		messageStack.Push (evt);

		bool stop = false;
		if (sdkDelegate!=null) {
			stop = sdkDelegate.MessageReceived(evt);
		}
		if (testDelegate!=null) {
			testDelegate.MessageReceived(evt);
		}

		if (stop) {
			return;
		}

		// performPopupAction receives the popup's action dict.
		this.popupManager.ShowMessage (evt.msg, performPopupAction);
	}

	/// <summary>
	/// Handles one popup action dict and then always closes the popup. The option dontDestroyPopup
	/// sets destroy, which closePopup takes as dontDestroyPopup, keeping the message on the stack.
	/// Action sendEvent queues an event and waits for its response, function calls a registered
	/// function, and closePopup or a missing action just close.
	/// </summary>
	public object performPopupAction(Dictionary<String,object> arg) {
		bool destroy = false;
		if (arg.ContainsKey ("action")) {
			if (arg.ContainsKey ("options")) {
				List<System.Object> opts = (List<System.Object>) arg["options"];
				foreach(System.Object o in opts) {
					if (o.Equals("dontDestroyPopup")) {
						Logger.debug("performPopupAction: Setting 'dontDestroyPopup'");
						destroy = true;
					}
				}
			}
			String action = (String) arg["action"];
			if (action.Equals("closePopup")) {
				Logger.debug ("Closing popup");
			} else if (action.Equals("sendEvent")) {
				Logger.debug ("window delegate: getting params from action");
				BratazoEvent ke = new BratazoEvent ();
				ke.dict = (Dictionary<String,object>) arg["evt"];
				// The popup's evt dict is used as is, so the copied keys also end up in the
				// popup's own dict.
				foreach(var k in arg.Keys) {
					if (k!="label" && k!="action" && k!="evt") {
						Logger.debug("window delegate: "+k+" -> "+(isSecretKey(k) ? "***" : arg[k]));
						ke.dict[k] = arg[k];
					}
				}
				String requestId = this.sendEvent (ke, null);
				this.expectResponse (requestId);
			} else if (action.Equals("function")) {
				Dictionary<String,object> param = (Dictionary<String,object>) arg["param"];
				foreach(var k in param.Keys) {
					Logger.debug("    "+k+" -> "+(isSecretKey(k) ? "***" : param[k]));
				}
				String funname = (String) param["function"];
				// A function that is not registered is skipped, and the popup still closes.
				Action<Dictionary<String,object>> fun;
				this.functions.TryGetValue(funname, out fun);
				if (fun!=null) {
					// Exceptions from the function are logged and swallowed, so the popup still
					// closes.
					try {
						fun(param);
					} catch (Exception e) {
						Logger.debug("registered function "+funname+" threw exception "+e);
					}
				}
			}
		}
		closePopup (destroy);
		return null;
	}

	/// <summary>
	/// Refreshes only the currentUser global; if the runner does not exist yet, nothing is run, and
	/// handleEvent sets the global again before every event anyway.
	/// </summary>
	public void currentUserChanged() {
		Logger.debug ("#################### CURRENT USER CHANGED");
		String code = "var currentUser = "+instance.userManager.getUserStatusAsJson()+";";
		if (jsRunner!=null) {
			jsRunner.executeJs(code);			
		}

	}

	/// <summary>
	/// Accepts Base64-encoded UTF-8 JSON or raw JSON. null, the text "null" and JSON that
	/// deserializes to null are ignored. A single object, or each object of a list in order,
	/// becomes a BratazoEvent passed to handleEvent.
	/// </summary>
	public void handleCallbackFromJs(string msg)
	{
		Logger.debug ("BratazoEngine.handleCallbackFromJs: ");

		if (msg == null) {
			Logger.debug ("BratazoEngine.handleCallbackFromJs: Ignoring null message (1).");
			return;
		}
		if (msg == "null") {
			Logger.debug ("BratazoEngine.handleCallbackFromJs: Ignoring null message (2).");
			return;
		}
		string val = string.Empty;
		// Plain JSON such as {"kind":"log"} fails Base64 decoding because of its braces and
		// quotes, and is then used unchanged.
		try {
			byte[] b = Convert.FromBase64String (msg);
			val = Encoding.UTF8.GetString (b);
		} catch (Exception) {
			val = msg;
		}

		Logger.debug ("BratazoEngine.handleCallbackFromJs: Value: " + val);

		object o = Json.Deserialize (val);
		if (o == null) {
			Logger.debug ("BratazoEngine.handleCallbackFromJs: Ignoring null message (3).");
			return;
		}

		Logger.debug ("BratazoEngine.handleCallbackFromJs: Type " + o.GetType());
		// Exceptions are caught only for a single object; in the list branches an element that is
		// not a dictionary throws out of this method after the earlier elements were handled.
		if (o.GetType() == typeof(Dictionary<string,object>)) {
			try {
				BratazoEvent ke = (BratazoEvent) Deserializer.instantiateFromData (typeof (BratazoEvent), o);
				ke.dict = (Dictionary<string,object>) o;
				this.handleEvent (ke);
			} catch (Exception) {
				Logger.debug ("BratazoEngine.handleCallbackFromJs: Cannot read or handle data");
			}
		} else if (o.GetType() == typeof(List<Dictionary<string,object>>)) {
			List<Dictionary<string,object>> events = (List<Dictionary<string,object>>) o;
			foreach(Dictionary<string,object> evt in events) {
				BratazoEvent ke = (BratazoEvent) Deserializer.instantiateFromData (typeof (BratazoEvent), evt);
				ke.dict = evt;
				this.handleEvent (ke);		
			}
		} else if (o.GetType() == typeof(List<object>)) {
			List<object> events = (List<object>) o;
			foreach(object oevt in events) {
				Dictionary<string,object> evt = (Dictionary<string,object>) oevt;
				BratazoEvent ke = (BratazoEvent) Deserializer.instantiateFromData (typeof (BratazoEvent), evt);
				ke.dict = evt;
				this.handleEvent (ke);		
			}
		} else {
			Logger.debug ("BratazoEngine.handleCallbackFromJs: Cannot interpret object "+o.GetType());
		}
	}

	/// <summary>
	/// Runs every stored chunk in list order; with no stored code it does nothing, and
	/// databaseLoaded stays false.
	/// </summary>
	public void loadDatabase()
	{
		if (databaseCode!=null) {
			foreach(String c in databaseCode) {
				jsRunner.executeJs(c);
			}
			databaseLoaded = true;
		}
	}

	/// <summary>
	/// Replaces the stored code; before ready it is only stored, and the LoadRules state runs it if
	/// it has not been loaded yet.
	/// </summary>
	public void setDatabase(List<string> code)
	{
		this.databaseCode = code;
		if (this.ready) {
			Logger.debug ("BratazoEngine.setDatabase: Ready, loading");
			this.loadDatabase();
		} else {
			Logger.debug ("BratazoEngine.setDatabase: Nor ready");
		}
	}

	/// <summary>
	/// Runs at once, so jsRunner must already exist.
	/// </summary>
	public void updateDatabase(string code)
	{
		this.jsRunner.executeJs(code);
	}


	/// <summary>
	/// Static, so an engine created later in the same process skips downloading the rules.
	/// </summary>
	private static string rulesText = null;


	/**
	 * Bootstrap the engine. Called once in every Update cycle of the Unity game loop.
	 * Works as a finite state machine. Several variables in the class SeldeVik can 
	 * be configured to set bootstrapping options.
	 */
	public void bootstrap()
	{
		// The state is cleared first, so a state that waits on a callback leaves it null and
		// Update stops calling bootstrap until the callback names the next state.
		String here = this.bootstrapNextState;
		bootstrapNextState = null;
		Logger.debug ("BratazoEngine.bootstrap: "+here+" ########################################## ready = "+ready);
		if (here!=null) {
			switch (here) {
			case "Initial":
				database = new Database ();
				userManager = new UserManager ();
				// A stored bratazoMode from the experiment groups is applied at once, before any
				// server data arrives.
				String bratazoMode = userManager.getExpGroupByName("bratazoMode");
				if (bratazoMode!=null) {
					this.bratazoMode = bratazoMode;
					Logger.debug("BratazoEngine.bootstrap: stored bratazoMode "+this.bratazoMode);
				}

				server = new Server ();
				dm = new DataManager();
				if (!userManagerInitialised) {
					userManager.init(this);
					userManagerInitialised = true;
				}

				bootstrapNextState = "LocalServer";
				break;
			case "LocalServer":
				localServer = new LocalServer();
				localServer.start(this.embeddingScript, delegate () 
					{
						Debug.Log("BratazoEngine.Start: LocalServer started. Port = "+this.localServer.port);
						bootstrapNextState = "JsRunner";
					});
				break;
			case "JsRunner":
				jsRunner=new JsRunner();
				// JsRunner needs the local server's port, which is why LocalServer is started in
				// the earlier state.
				jsRunner.setLocalServerPort(localServer.port);
				jsRunner.start(this.embeddingScript, delegate () {
						Debug.Log ("BratazoEngine.Start: JsRunner started.");
						bootstrapNextState = "GetRulesFromServer";
					});
				break;
			// Rules are fetched once per process; on failure the same state is tried again after
			// 900 frames.
			case "GetRulesFromServer":
				if (rulesText==null) {
					// If rules have not been retrieved from Server or loaded from disk, get them from Server
					this.getRulesFromServer( delegate(bool success)
						{
							if (success) {
								bootstrapNextState = "LoadRules";
							} else {
								bootstrapNextState = "GetRulesFromServer";
								bootstrapWait=900;
							}
						});
				} else {
					bootstrapNextState = "LoadRules";
				}
				break;
			case "LoadRules":
				// Rules are loaded before the queued database code, and webViewReady then lets
				// Update start processing eventQueue.
				jsRunner.loadRules(rulesText);
				Logger.debug("WEB VIEW READY");
				webViewReady = true;
				if (!databaseLoaded && databaseCode!=null) {
					this.loadDatabase();
				}
				bootstrapNextState = "WaitForCompletion";
				break;
			case "WaitForCompletion":
				// Polls every 30 frames until both the database and the user manager report ready.
				if (database.ready && userManager.ready) {
					Debug.Log ("****************************************************************** ALL COMPONENTS READY");
					notifyReady();
				} else {
					Debug.Log ("BratazoEngine.waitForCompletion. db "+database.ready 
						+" um "+userManager.ready);
					bootstrapNextState="WaitForCompletion";
					bootstrapWait=30;
				}
				break;
			default:
				Logger.debug ("bootstrap: Unknown state " + here);
				break;
			}
		}
	}


	/// <summary>
	/// Only sets the first state; the work happens in later Update calls, so Update must be called
	/// every frame for the engine to come up.
	/// </summary>
	public void Start(UnityEngine.MonoBehaviour es)
	{
		UnityEngine.Debug.Log ("SELDEVIK START "+es.GetInstanceID());
		this.embeddingScript = es;
		bootstrapNextState = "Initial";
	}

	/// <summary>
	/// Requests the schedule, takes the first package listed under bratazoAssets and loads its
	/// assets/rules asset into rulesText. The callback gets false on a failed schedule, a missing
	/// or empty bratazoAssets list or a failed asset load, and true only after rulesText has been
	/// set.
	/// </summary>
	private void getRulesFromServer(Action<bool> cb)
	{
		dm.getSchedule (delegate (KarmaDataResult<Schedule> schres)
			{
				if (schres.status=="fail") {
					Logger.debug("SeldeVik.Start: Get schedule failed: "+schres.reason);
					cb.Invoke(false);
					return null;
				}
				Logger.debug ("GOT SCHEDULE "+schres.data.content);
				if (schres.data.content.ContainsKey("bratazoAssets")) {
					List<Package> pss = schres.data.content["bratazoAssets"];
					foreach(Package p in pss) {
						Logger.debug("    PACKAGE "+p.packageId);
					}
					if (pss.Count>0) {
						Package ap = pss[0];
						// The URL is only logged; the asset is fetched by package and path.
						string url = "package://"+ap.packageId+"/assets/rules";
						Logger.debug("After getting schedule: Getting "+url);
						AssetCache.getAssetFromPackage(ap, "assets/rules", 
							delegate (KarmaDataResult<object> arg) 
							{ 
								if (arg.status.Equals("success")) {
									rulesText = (string) arg.data;
									string md5str = Asset.Md5Sum(rulesText);
									Logger.debug("Rules text md5: "+md5str);
									cb.Invoke(true);
								} else {
									cb.Invoke(false);
								}
								return null;
							});
						return null;
					}
				}
				cb.Invoke(false);
				return null;
			});
	}

	private void saveUnsentEvent(Dictionary<String,object> evt)
	{
		String persDir = Application.persistentDataPath;
		// The file name starts with the "EVT" prefix that sendUnsentEvents looks for, followed by
		// a UTC timestamp to the 100-nanosecond tick, with no colons, which some file systems refuse.
		String filename = "EVT"+System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH-mm-ss.fffffffZ");
		String filepath = persDir + "/" + filename;
		Logger.debug("Writing "+filepath);
		string json = Json.Serialize(evt);
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json);
		FileStream f = File.OpenWrite(filepath);
		f.Write(bytes, 0, bytes.Length);
		f.Close();
	}

	/// <summary>
	/// Resends every file in the persistent data directory whose name starts with EVT. Each file is
	/// deleted after it is read and before it is sent, so an event that fails again is saved as a
	/// new file only if its onError value or failure reason leads to saveUnsentEvent.
	/// </summary>
	private void sendUnsentEvents()
	{
		String persDir = Application.persistentDataPath;
		String[] files = Directory.GetFiles (persDir);
		foreach (String file in files) {
			String basename = Path.GetFileName(file);
			String filepath = persDir + "/" + basename;
			if (!basename.StartsWith("EVT")) {
				continue;
			}
			Logger.debug("Reading "+filepath);
			MemoryStream ms = new MemoryStream();
			FileStream f = File.OpenRead(filepath);
			byte[] buf = new byte[16384];
			int nr;
			while((nr=f.Read(buf,0,buf.Length)) > 0) {
				ms.Write(buf,0,nr);
			}
			f.Close();
			File.Delete(filepath);
			byte[] bytes = ms.ToArray();
			string json = System.Text.Encoding.UTF8.GetString(bytes);
			Dictionary<String,object> evt = (Dictionary<String,object>) Json.Deserialize(json);
			sendEventToServer(evt);
		}
	}

	/// <summary>
	/// Returns whole seconds since the Unix epoch, truncated toward zero, so 12.9 seconds becomes
	/// 12; only dt2 and epoch1970b feed the result, and the other values are built for the debug
	/// log.
	/// </summary>
	private int unixTimestampNow()
	{
		DateTime dt1 = System.DateTime.UtcNow;
		DateTimeOffset dt2 = DateTimeOffset.UtcNow;
		DateTimeOffset dt3=dt2.ToUniversalTime();
		DateTimeOffset epoch1970=new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		DateTimeOffset epoch1970b=new System.DateTimeOffset(1970,1,1,0,0,0,new TimeSpan(0,0,0));
		Logger.debug ("u1 "+dt1.ToString()+" u2 "+dt2.ToString()+"/"+dt2.ToUniversalTime().ToString()
			+" b1 "+epoch1970+" b2 "+epoch1970b);

		int secondsSinceEpoch = (int) (dt2.Subtract(epoch1970b).TotalSeconds);
		Logger.debug("timestamp "+secondsSinceEpoch);
		return secondsSinceEpoch;
	}

	/// <summary>
	/// Static, so the queue is shared by every engine instance.
	/// </summary>
	public static readonly Queue<Action> executeOnMainThreadQueue = new Queue<Action>();
	/// <summary>
	/// May be called from any thread; the action runs during a later Update, on the thread that
	/// calls Update.
	/// </summary>
	public void executeOnMainThread(Action act)
	{
		lock (executeOnMainThreadQueue) {
			executeOnMainThreadQueue.Enqueue (act);
		}
	}

	/// <summary>
	/// Counts Update calls for the 900-frame cycle that resends saved events.
	/// </summary>
	int frameCount = 0;

	public void Update()
    {
		// While bootstrapWait counts down, bootstrap is not run in that frame.
		if (bootstrapWait > 0) {
			bootstrapWait--;
		} else if (bootstrapNextState != null) {
			this.bootstrap ();
		}
		// Actions queued from other threads run here on the main thread. The queue is drained
		// fully each frame, including actions enqueued while draining; each is taken out under
		// the lock that other threads enqueue under, and run outside it.
		while (executeOnMainThreadQueue.Count > 0) {
			Action act;
			lock (executeOnMainThreadQueue) {
				act = executeOnMainThreadQueue.Dequeue ();
			}
			act.Invoke ();
		}
		// Events are held in eventQueue until the rules are loaded (webViewReady); before that,
		// sendEvent only queues. Each event is removed before it is handled, so one whose handling
		// throws is not handled again; a handler that calls sendEvent appends behind it, and that
		// event is processed in this same frame.
		while (eventQueue.Count > 0 && webViewReady) {
			BratazoEvent evt = eventQueue [0];
			eventQueue.RemoveAt (0);
			this.handleEvent (evt);
		}
		// At most one pending message is shown per frame, after this frame's events have been
		// handled.
		maybeNotifyPendingEvents();

		this.frameCount++;
		// Every 900th Update call scans the disk for saved events and resends them.
		if (this.frameCount>=900) {
			this.frameCount=0;
			this.sendUnsentEvents();			
		}
	}


}
}
