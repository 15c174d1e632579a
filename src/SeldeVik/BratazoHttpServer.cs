using System;
using UnityEngine;
using System.Collections.Generic;

namespace SeldeVik {
/**
 * Web server front-end for the Bratazo feature. It receives requests
 * from the Javascript API wrapper that implements the Bratazo API.
 * Those API calls are coverted to be processed by the Bratazo engine.
 */ 
public class BratazoHttpServer: MonoBehaviour {

	private Action<String> callback;
	private LocalServer owner;

	/// <summary>
	/// Set by the constructor, so it points to the most recently constructed instance.
	/// </summary>
	private static BratazoHttpServer self;
	
	public BratazoHttpServer() : base() {
        self = this;
    }
	
	/// <summary>
	/// Only stores owner and callback. Both native entry points dereference owner, so this must run
	/// first.
	/// </summary>
	public void startWebServer(LocalServer o, Action<string> cb = null) {
		Logger.debug ("BratazoHttpServer.startWebServer. InEditor = "+(Application.platform == RuntimePlatform.OSXEditor));
		this.owner = o;
		this.callback = cb;
	}

	public void rpcResponse(int requestId, string result) {
		Logger.debug ("Calling webView.rpcResult " + requestId + " " + result);
	}

	// Infra to interface with WebView.
	public void notifyFromNative1(string s) {
		Debug.Log ("BratazoWebView: notifyFromNative "+s);
		try {
			Dictionary<string, object> call = (Dictionary<string, object>) MiniJSON.Json.Deserialize (s);
			if (call.ContainsKey("kind") && call["kind"].Equals("nativeWebServerStarted")) {
				// MiniJSON yields a boxed long. Unboxing it straight to int throws, so it is
				// unboxed as long and then narrowed.
				int port = (int)((long) (call ["port"])); // Interesting conversion exception without long cast.
				// Augment Local Web Server with port that WebView is using
				owner.setNativePortNumber (port);
			} else {
				Debug.Log ("BratazoWebView.notifyFromNative: Cannot interpret dictionary");
			}
		} catch (Exception e) {
			Logger.debug ("BratazoWebView.notifyFromNative: Failed to parse string " + e);
		}
	}
	/// <summary>
	/// Has no try block, so parse or RPC exceptions reach the caller.
	/// </summary>
	public string rpcFromNative1(string s) {
		Debug.Log ("BratazoWebView: rpcFromNative " + s);
		var reply = (Dictionary< string, object >) MiniJSON.Json.Deserialize(s);
		Logger.debug ("BratazoWebView.rpcFromNative: Parsed call.");
	    var result = owner.performRpcToString(reply);
		Logger.debug ("BratazoWebView.rpcFromNative: Result: " + result);
		return result;
	}

}

}
