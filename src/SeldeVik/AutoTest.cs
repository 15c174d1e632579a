/*
 * Drives the app remotely for automated tests. A command dictionary passed to executeServerCommand
 * is moved onto the engine's main thread, and executeServerCommand1 routes it by its "action" key
 * to helpers that send events, press popup actions or buttons, fill inputs, take screenshots or
 * query user state. Results and engine callbacks are never sent directly: they are appended to the
 * shared outgoingMessages queue, which Update drains one message per frame through sendStatus and
 * a POST made by DoCall. Start must run first because it creates that queue. DoCall sends nothing
 * until the findServer callback in BratazoReady has set the static server address.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SeldeVik;
using System.Net.Sockets;
using System.Text;
using System.Net;
using SeldeVik.Internal;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Linq;
using UnityEngine.UI;

using System;
using SeldeVik.HTTP;
using UnityEngine;


namespace SeldeVik {

  public class AutoTest : MonoBehaviour, SeldeVikDelegate {
    /// <summary>
    /// Base address of the test server. It stays null until the discovery callback in BratazoReady
    /// sets it, and while it is null every DoCall ends at once without sending.
    /// </summary>
    public static string server = null;
    public static AutoTest instance;

    /// <summary>
    /// Built in Start from the device identifier and autoStartLabel, and stamped onto every
    /// outgoing status message by sendStatus.
    /// </summary>
    string clientId;
    /// <summary>
    /// Counted only while running; Update uses it to send an alive heartbeat every 3600 frames.
    /// </summary>
    int frameCount = 0;

    List<Dictionary<string, object>> incomingMessages;
    /// <summary>
    /// FIFO queue of status messages. Producers append at the end and Update removes index 0, so
    /// messages leave in the order they were added, at most one per frame.
    /// </summary>
    List<Dictionary<string, object>> outgoingMessages;


    public AutoTest() {
    }

    public void Get(string url, Func<Dictionary<string,object>,object> cb) {
      StartCoroutine(DoCall("GET", url, null, cb));
    }

    public void Post(string url, Dictionary<string,object> data, Func<Dictionary<string,object>,object> cb) {
      StartCoroutine(DoCall("POST", url, data, cb));
    }

    /// <summary>
    /// Coroutine that sends one request to server + "/" + url and retries up to three times until
    /// it gets status 200. The parsed JSON response reaches cb only on a 200; timeouts, exceptions
    /// and other statuses are recorded locally and never reach cb.
    /// </summary>
    public IEnumerator DoCall(string method, string url, Dictionary<string, object> data, Func<Dictionary<string, object>, object> cb) {
      if (server == null) yield break;

      String debugStr = "AutoTest.DoCall " + method + " " + url + ": ";

			string URI = server + "/" + url;


			string responseText = null;
			string error = null;

			int status = -1;
			string clientId = BratazoEngine.instance.BratazoAppId;

			byte[] dataPayload = null;

			// Only POST and PUT carry a body, and a null data leaves the payload null.
			if(method == "POST" || method=="PUT") {
				if(data!=null) {
					string reqdata = MiniJSON.Json.Serialize(data);
					dataPayload = System.Text.Encoding.UTF8.GetBytes(reqdata);
				}
			}
      bool timedOut = false;

			// Each attempt polls every 0.1 s, so 10 * timeOut = 100 polls gives about ten seconds
			// per attempt.
			int timeOut = 10;
			int retries = 3;
			while(retries>0) {
				retries--;
        HTTP.Request req;
        // PUT is sent with the POST verb, and every other method is sent as GET.
        if(method == "POST" || method=="PUT") {
          req = new HTTP.Request("POST", URI, dataPayload);
        } else {
          req = new HTTP.Request("GET", URI);
        }

				req.Send();
				{
					int waitCycles = 0;
					while(!req.isDone){
						waitCycles ++;
						// After 100 polls the wait stops. The timeout then ends all remaining
						// retries, not just this attempt.
						if(waitCycles > 10*timeOut) {
							timedOut = true;
							break;
						}
						yield return new WaitForSeconds(0.1f);
					}
				}
			  if(timedOut) {
          error = "Timed out";
          break;
				}
				// A response with any status is kept. The loop repeats until status is 200 or all
				// three attempts are spent.
				if(req.response != null) {
					responseText = req.response.Text;
					status = req.response.status;
				}
				if(req.exception != null) {
					error = req.exception.ToString();
				}
				if(status==200) break;
			}
			if(status != 200) {
			} else {
				// The body must be a JSON object, because the cast expects the Dictionary that
				// MiniJSON returns for an object.
				Dictionary<string, object> res = (Dictionary<string, object>)MiniJSON.Json.Deserialize(responseText);
				if(cb != null) {
					cb(res);
				}
			}
		}

    public void findServer(Action<Dictionary<string,object>> cb) {
			var Client = new UdpClient();
			IPAddress multicastaddress = IPAddress.Parse("224.3.29.71");
			Client.JoinMulticastGroup(multicastaddress);
			IPEndPoint remoteep = new IPEndPoint(multicastaddress, 10000);

			// These timeouts bound the synchronous Receive below, which would otherwise wait until
			// a datagram arrives.
			Client.Client.SendTimeout = 5000; //5 seconds
			Client.Client.ReceiveTimeout = 5000; //5 seconds
			if(BratazoEngine.instance.server==null || BratazoEngine.instance.localServer == null) {
				Debug.Log("AutoTest.findServer: Engine not ready. Aborting.");
				return;
			}
			var dict = new Dictionary<string, object> {{"kind", "appStarted"},
				{"deviceId", BratazoEngine.instance.server.deviceId},
				{"port", BratazoEngine.instance.localServer.port},
				{"sdkVersion", BratazoVersion.version},
				{"deviceType", SystemInfo.deviceType},
				{"deviceName", SystemInfo.deviceName},
				{"deviceOs", SystemInfo.operatingSystem},
				{"gameId", BratazoEngine.instance.BratazoAppId}};
			string s = MiniJSON.Json.Serialize(dict);
			// The announcement is sent as UTF-16 little-endian bytes of the JSON text.
			var sendData = UnicodeEncoding.Unicode.GetBytes(s);
			Client.Send(sendData, sendData.Length, remoteep);
			byte[] receiveData;

			// Receive overwrites remoteep with the sender's endpoint. Any exception, including the
			// five-second timeout, ends the search.
			try{
				receiveData = Client.Receive(ref remoteep);
			}
			catch (Exception ){
				Debug.Log("McTest.start: Timed out");
				return;
			}

			string received = Encoding.ASCII.GetString(receiveData);
			Debug.Log("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%% Received "+received);
			// The reply must be a JSON object; BratazoReady's callback reads its "server" key.
			Dictionary<string, object> serverData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(received);
			foreach(string key in serverData.Keys) {
				Debug.Log("Server response " + key + " " + serverData[key]);
			}
			if(cb != null) {
				cb(serverData);
			}
    }


    /// <summary>
    /// Builds a BratazoEvent from the raw dictionary through Deserializer and keeps the raw
    /// dictionary on it as dict. It then hands the event to the engine's sendEvent with a null
    /// second argument.
    /// </summary>
    void sendEvent(Dictionary<string,object> karmaEvent) {
      BratazoEvent ke = (BratazoEvent) Deserializer.instantiateFromData(typeof(BratazoEvent), karmaEvent);
      ke.dict = karmaEvent;
      // Logs when the dictionary has a msg entry but deserialization left msg null.
      if(ke.dict.ContainsKey("msg") && ke.msg==null) {
        Logger.debug("AutoTest.sendEvent: pushResultEvent. Event has dict[msg], but msg=null");
      }
      BratazoEngine.instance.sendEvent(ke, null);
    }

    
    /// <summary>
    /// Depth-first search of a raw element tree for the first ButtonElement whose label starts with
    /// the given prefix. Children are searched in order and the first hit wins. Every visited
    /// element must have a string "type" entry, and buttons also need a string "label", or the cast
    /// or lookup throws.
    /// </summary>
    Dictionary<string,object> findButton(string label, Dictionary<string,object> elt) {
      if((string)elt["type"] == "ButtonElement" && ((string)elt["label"]).StartsWith(label)) {
        return elt;
      }
      if(elt.ContainsKey("children")) {
        List<Dictionary<string, object>> children = (List<Dictionary<string, object>>) elt["children"];
        foreach(var child in children) {
          Dictionary<string, object> res = findButton(label, child);
          if(res!=null) return res;
        }
      }
      return null;
    }


    /// <summary>
    /// Same prefix search over deserialized DocElements. It returns the onClick dictionary of the
    /// first matching button and descends into Hbox, Vbox and Scrollbox containers and their
    /// subclasses. Buttons are matched by exact type, so subclasses of ButtonElement are not
    /// matched.
    /// </summary>
    Dictionary<string, object> findButton1 (string label, List<DocElement> elts) {
      Dictionary<string,object> res = null;
      foreach(DocElement elt in elts) {
        Debug.Log("AutoTest.findButton1 " + elt.GetType());
        if(elt.GetType() == typeof(ButtonElement)) {
          Debug.Log("AutoTest.findButton1 - label "+((ButtonElement)elt).label);
          if(((ButtonElement)elt).label.StartsWith(label)) {
            res = ((ButtonElement)elt).onClick;
          }
        }
        else if(elt.GetType() == typeof(HboxElement) || elt.GetType().IsSubclassOf(typeof(HboxElement))) {
          res = findButton1(label, ((HboxElement)elt).children);
        } else if(elt.GetType() == typeof(VboxElement) || elt.GetType().IsSubclassOf(typeof(VboxElement))) {
          res = findButton1(label, ((VboxElement)elt).children);
        } else if(elt.GetType() == typeof(ScrollboxElement) || elt.GetType().IsSubclassOf(typeof(ScrollboxElement))) {
          res = findButton1(label,((ScrollboxElement)elt).children);
        }
        
        // Returning at the first non-null result keeps the first match in document order. A
        // container with no match leaves res null, so the scan moves on to the next sibling.
        if(res != null) return res;
      }
      return null;
    }

    /// <summary>
    /// Presses something on the current popup by label prefix. Entries in msg.actions are tried
    /// first, in order, and button elements in msg.content are searched only if no action matches.
    /// The matched dictionary goes to the current popup window's performAction. Nothing happens
    /// when there is no popup event or its msg is null.
    /// </summary>
    void performAction(string label) {
      Debug.Log("AutoTest.performAction: label " + label);
      var currentPopupEvent = BratazoEngine.instance.currentPopupEvent;
      if(currentPopupEvent != null) {
        var msg = currentPopupEvent.msg;
        if(currentPopupEvent.msg!=null) {
          Debug.Log("Now showing "+currentPopupEvent.msg.title);
          List<Dictionary<string,object>> actions = currentPopupEvent.msg.actions;
          foreach(var action in actions) {
            Debug.Log("Act: "+action["label"]+" "+action["action"]);
            BratazoWindow2 karmaWin = BratazoPopupManager.instance.getCurrentPopup();
            if(((string)action["label"]).StartsWith(label)) {
              Debug.Log("AutoTest.performAction - found action with label " + label);
              karmaWin.performAction(action);
              return;
            }
          }
          // If we get to here we were unable to find an action with the given label.
          // Try to find a buttonelement with that label.
          Dictionary<string,object> button = findButton1(label, currentPopupEvent.msg.content);
          if(button != null) {
            Debug.Log("AutoTest.performAction - found button with label " + label);
            BratazoWindow2 karmaWin = BratazoPopupManager.instance.getCurrentPopup();
            karmaWin.performAction(button);
          }
        }
      } else {
        Debug.Log("AutoTest.performAction: label "+label+": currentPopupEvent==null");
      }
      return;

    }

    /// <summary>
    /// Ignored when no popup window is open.
    /// </summary>
    void setInputValue(string inputId, string value) {
      BratazoWindow2 win = BratazoPopupManager.instance.getCurrentPopup();
      if(win != null) {
        win.setInputValue(inputId, value);
      }
    }

    /// <summary>
    /// Fires the action of the item at zero-based index no in every top-level ItemList of the
    /// current popup. For example, with three items, no = 2 fires the last one and no = 3 does
    /// nothing. Lists nested inside containers are not searched.
    /// </summary>
    void selectListItem(int no) {
      var currentPopupEvent = BratazoEngine.instance.currentPopupEvent;
      if(currentPopupEvent != null) {
        var msg = currentPopupEvent.msg;
        if(currentPopupEvent.msg!=null) {
          Debug.Log("Now showing "+currentPopupEvent.msg.title);
          List<DocElement> content  = currentPopupEvent.msg.content;
          foreach(DocElement elt in content) {
            if(elt.GetType() == typeof(ItemList)) {
              ItemList il = (ItemList)elt;
              if(no < il.items.Count) {
                ListItem item = il.items[no];
                BratazoEngine.instance.performPopupAction(item.action);
              }
            }
          }
        }
      }
    }

    public void getUser() {
      UserStatus userStatus = BratazoEngine.instance.userManager.getUserStatus();
      // The reply is queued rather than returned, so the server receives it through Update.
      outgoingMessages.Add(new Dictionary<string, object>{{"status", "userStatus"}, {"userStatus", userStatus.toDict()}});
    }

    public void getSummary() {
      Dictionary<string, object> o = new Dictionary<string, object>();
      BratazoEngine eng = BratazoEngine.instance;
      o["currentUser"] = eng.database.userEng.getCurrentUser();
      o["sdkVersion"] = BratazoVersion.version;
      o["deviceType"] = SystemInfo.deviceType;
      o["deviceName"] = SystemInfo.deviceName;

      outgoingMessages.Add(new Dictionary<string, object>{ {"status", "summary"}, {"summary", o} });
    }

    public void executeJs(string code){
      BratazoEngine.instance.jsRunner.executeJs(code);
    }

    public void clearUser() {
      BratazoEngine.instance.userManager.resetStored();
    }

    /// <summary>
    /// Polls every five seconds until the capture file exists, then queues its bytes as base64
    /// under status "screenshot". It has no limit, so the coroutine keeps polling while the file
    /// never appears.
    /// </summary>
    public IEnumerator waitForScreenshot(string path, string name) {
      // Wait for file to exist. Then send it to the server

      while(true) {
        if(File.Exists(path)) {
          Debug.Log("AutoTest.waitForScreenshot: file exists " + path);
          byte[] bytes = File.ReadAllBytes(path);
          string b64 = Convert.ToBase64String(bytes);
          outgoingMessages.Add(new Dictionary<string, object>{{"status", "screenshot"}, {"fileName", name}, {"b64", b64}});

          yield break;
        } else {
          yield return new WaitForSeconds(5);
        }
      }
    }

    public void screenshot(string name) {
      Debug.Log("AutoTest.screenshot " + name);
      // The polled path joins persistentDataPath with the same name that is passed to
      // CaptureScreenshot.
      string path = Application.persistentDataPath + "/" + name;
      Application.CaptureScreenshot(name);
      StartCoroutine(waitForScreenshot(path, name));
    }

    public void exit() {
      Debug.Log("##############################################################################");
      Debug.Log("EXIT");
      Debug.Log("##############################################################################");
      Application.Quit();
    }

    /// <summary>
    /// Routes a command by its "action" value; missing or unknown actions are ignored. Each branch
    /// casts the other keys it reads (event, label, inputId and value, name, code), so they must be
    /// present with the right types. "stop" clears running, which halts Update and every later
    /// status message.
    /// </summary>
    public void executeServerCommand1(Dictionary<string,object> msg) {
      if(msg.ContainsKey("action") && msg["action"].Equals("sendEvent")) {
        sendEvent((Dictionary<string,object>)msg["event"]);
      } else if(msg.ContainsKey("action") && msg["action"].Equals("stop")) {
        running = false;
      } else if(msg.ContainsKey("action") && msg["action"].Equals("performAction")) {
        performAction((string) msg["label"]);
      } else if(msg.ContainsKey("action") && msg["action"].Equals("setInputValue")) {
        setInputValue((string)msg["inputId"], (string) msg["value"]);
      } else if(msg.ContainsKey("action") && msg["action"].Equals("screenshot")) {
        screenshot((string) msg["name"]);
      } else if(msg.ContainsKey("action") && msg["action"].Equals("getUser")) {
        getUser();
      } else if(msg.ContainsKey("action") && msg["action"].Equals("getSummary")) {
        getSummary();
      } else if(msg.ContainsKey("action") && msg["action"].Equals("clearUser")) {
        clearUser();
      } else if(msg.ContainsKey("action") && msg["action"].Equals("executeJs")) {
        string code = (string)msg["code"];
        executeJs(code);
      } else if(msg.ContainsKey("action") && msg["action"].Equals("exit")) {
        exit();
      }
    }
    /// <summary>
    /// Hands the command to the engine's main-thread queue, because the handlers call Unity APIs
    /// that must run on the main thread.
    /// </summary>
    public void executeServerCommand(Dictionary<string, object> msg) {
      BratazoEngine.instance.executeOnMainThread(()=> {executeServerCommand1(msg);});
    }


    /// <summary>
    /// Static, so the discovery callback is created once and reused by later BratazoReady calls.
    /// </summary>
    private static Action<Dictionary<string, object>> onServerFound;
/// <summary>
/// Engine callback that starts server discovery and queues a bratazoReady message carrying the
/// engine mode. The server address changes only if the discovery reply contains a "server" key.
/// </summary>
public void BratazoReady() {
      Debug.Log("TestClient.BratazoReady");
      if(onServerFound == null) onServerFound = (serverData) => {
        Debug.Log("AutoTest.Start.findServer cb: serverData "+serverData);
        if(serverData.ContainsKey("server")) {
          AutoTest.server = (string)serverData["server"];
        }
        Debug.Log("Setting server = "+AutoTest.server);
      };
      findServer(onServerFound);
      outgoingMessages.Add(new Dictionary<string, object>{{"status", "bratazoReady"}, {"mode", BratazoEngine.instance.bratazoMode}});
    }

    public void BratazoPopupOpened() {
      Debug.Log("TestClient.BratazoPopupOpened");
      outgoingMessages.Add(new Dictionary<string, object>{{"status", "popupOpened"}});
    }

    public void BratazoPopupClosed() {
      Debug.Log("TestClient.BratazoPopupClosed");
      outgoingMessages.Add(new Dictionary<string, object>{{"status", "popupClosed"}});
    }

    public void EventReceived (BratazoEvent ke) {
      Debug.Log("TestClient.EventReceived "+ke);
      outgoingMessages.Add(new Dictionary<string, object> {{"status", "eventReceived"}, { "event", ke.dict}});
    }

    public bool MessageReceived (BratazoEvent ke) {
      Debug.Log("TestClient.MessageReceived "+ke);
      outgoingMessages.Add(new Dictionary<string, object> {{"status", "messageReceived"}, { "event", ke.dict}});
      // Always returns false after queueing the event.
      return false;
    }
    public Dictionary<string, object> GetUserSettings() {
      return null;
    }



    public void sendLogMessage(string msg) {
      Debug.Log("AutoTest.sendLogMessage " + msg);
      Dictionary<string, object> o = new Dictionary<string, object>();
				o["status"] = "rlog";
				o["msg"] = msg;
        outgoingMessages.Add(o);
      // POST the following data to the status url (/status)
      // {"status": "rlog", "msg": str }
    }

    public void addOutgoingMessage(Dictionary<string, object> msg) {
      outgoingMessages.Add(msg);
    }


    /// <summary>
    /// Adds clientId to the caller's dictionary itself, then POSTs it to /status with a callback
    /// that ignores the reply.
    /// </summary>
    void sendStatus(Dictionary<string,object> msg) {
				msg["clientId"] = clientId;
				string URI = "/status";
				Post(URI, msg, (Dictionary<string, object> d) => {return null;});
    }

    /// <summary>
    /// Cleared only by the "stop" command. Once it is false, Update sends nothing more, heartbeat
    /// included.
    /// </summary>
    bool running = true;

    /// <summary>
    /// Appended to the device identifier to form clientId, and sent as runId in the starting
    /// message.
    /// </summary>
    string autoStartLabel = string.Empty;

    /// <summary>
    /// Creates both queues before registering as the engine's test delegate, so engine callbacks
    /// can queue messages as soon as registration happens. The starting message is the first one
    /// queued.
    /// </summary>
    void Start() {
      Debug.Log("TestClient.Start. Server="+AutoTest.server);
      AutoTest.instance = this;
      incomingMessages = new List<Dictionary<string, object>>();
      outgoingMessages = new List<Dictionary<string, object>>();

      BratazoEngine.instance.setTestDelegate(this);

			string arg1 = String.Empty;
			string arg2 = "x";

			clientId = SystemInfo.deviceUniqueIdentifier + "-" + autoStartLabel;
			outgoingMessages.Add(new Dictionary<string, object> {{"status", "starting"}, {"args", arg1}, {"runId", autoStartLabel}, {"sdkVersion", BratazoVersion.version}, {"deviceType", SystemInfo.deviceType}, {"deviceName", SystemInfo.deviceName}});
    }

    /// <summary>
    /// Sends at most one queued message per frame, oldest first. It also sends an alive heartbeat
    /// every 3600 frames, which is one minute at 60 frames per second.
    /// </summary>
    void Update() {
      if(!running) return;
      frameCount ++;
			if(outgoingMessages.Count>0) {
				Dictionary<string, object> msg = outgoingMessages[0];
				outgoingMessages.RemoveAt(0);
				sendStatus(msg);
			}
      if(frameCount%(60*60)==0) {
        sendStatus(new Dictionary<string, object>{{"status", "alive"}});
      }
    }
  }
}
