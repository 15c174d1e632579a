/*
 * Hosts a Jurassic JavaScript engine and bridges it to native code in both directions. start
 * registers the globals print, bratazoCallback and Bratazo, then runs loadInitialJs, which defines
 * sendMessage, log, handleEventWithIdLocal and script-side wrappers for each native component.
 * loadRules must come after that: it runs the rules text fragment by fragment, then calls
 * initFuncs and marks the component ready. Scripts reach native code through Bratazo.call, which
 * turns a JS object into dictionaries and lists, dispatches on "c" and "f" in callNativeFunction,
 * and turns the result dictionary back into a JS object. Scripts send messages back through
 * sendMessage, which posts a JSON string through engineDispatcher to BratazoEngine.instance.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Jurassic;

namespace SeldeVik {
    public class JsRunner : EngineComponent {
        /// <summary>
        /// One engine per JsRunner, so helpers, rules and globals from every executeJs call share
        /// one global scope.
        /// </summary>
        private ScriptEngine engine = new ScriptEngine();
        private int localServerPort;
        
        #region constructor
        public JsRunner() : base("JsRunner") {}
        #endregion

        /// <summary>
        /// Object exposed to scripts as the global Bratazo, holding a reference back to the owning
        /// JsRunner so that calls can reach callNativeFunction.
        /// </summary>
        private class BratazoJsSupport : Jurassic.Library.ObjectInstance {
            private JsRunner jsRunner;

            public BratazoJsSupport(ScriptEngine engine, JsRunner jsr) : base(engine) {
                // PopulateFunctions registers the methods marked with JSFunctionAttribute, which
                // makes call visible to scripts as Bratazo.call.
                PopulateFunctions();
                this.jsRunner = jsr;
            }

            /// <summary>
            /// Recursively turns Jurassic values into C# values. Objects whose exact type is
            /// ObjectInstance become Dictionary&lt;string, object&gt;, and arrays become
            /// List&lt;object&gt;. Everything else, including subclasses such as function objects,
            /// is returned as it is. Example: {c:'user_eng', f:'getUser', userId:'u1'} becomes a
            /// dictionary with the three keys "c", "f" and "userId".
            /// </summary>
            private object jurassicToCs(object obj) {
                object result = null;
                if (obj.GetType() == typeof(Jurassic.Library.ObjectInstance)) {
                    result = new Dictionary<string, object>();
                    foreach (var prop in (obj as Jurassic.Library.ObjectInstance).Properties) {
                        (result as Dictionary<string, object>) [prop.Key.ToString()] = jurassicToCs(prop.Value);
                    }
                } else if (obj.GetType() == typeof(Jurassic.Library.ArrayInstance)) {
                    result = new List<object>();
                    foreach (object elem in (obj as Jurassic.Library.ArrayInstance).ElementValues) {
                        (result as List<object>).Add(jurassicToCs(elem));
                    }
                } else {
                    result = obj;
                }
                return result;
            }

            /// <summary>
            /// Reverse of jurassicToCs. A Dictionary&lt;string, object&gt; becomes a JS object and
            /// any List&lt;T&gt; becomes a JS array, both converted recursively. long and uint
            /// values are narrowed so that scripts receive int or double. Null stays null, and
            /// other values pass through unchanged.
            /// </summary>
            private object csToJurassic(object obj) {
                if (obj == null) return null;
                object result = null;
                if (obj.GetType() == typeof(Dictionary<string, object>)) {
                    result = this.Engine.Object.Construct();
                    foreach (object k in (obj as Dictionary<string, object>).Keys) {
                        (result as Jurassic.Library.ObjectInstance) [(k as string)] = csToJurassic((obj as Dictionary<string, object>) [k as string]);
                    }
                } else if (obj.GetType().IsGenericType && (obj.GetType().GetGenericTypeDefinition() == typeof(List<>))) {
                    result = this.Engine.Array.Construct();
                    foreach (var elemValue in (System.Collections.IEnumerable)obj) {
                        (result as Jurassic.Library.ArrayInstance).Push(csToJurassic(elemValue));
                    }
                } else if (obj.GetType() == typeof(long)) {
                    long l = (long)(obj);
                    // Fits-in-int values become int and others become double. For example, 5L
                    // gives int 5, while 3000000000L gives the double 3E+09.
                    result = (l >= int.MinValue && l <= int.MaxValue) ? (object)((int)l) : (object)((double)l);
                } else if (obj.GetType() == typeof(uint)) {
                    uint u = (uint)(obj);
                    result = (u <= int.MaxValue) ? (object)((int)u) : (object)((double)u);
                } else {
                    result = obj;
                }
                return result;
            }

            /// <summary>
            /// Exposed to scripts as Bratazo.call. The argument must be an object with string
            /// properties "c" (component) and "f" (function), plus whatever arguments that function
            /// reads.
            /// </summary>
            [Jurassic.Library.JSFunctionAttribute(Name = "call")]
            public Jurassic.Library.ObjectInstance call(Jurassic.Library.ObjectInstance obj) {
                // A missing argument yields null in the script, so wrapper code must not read
                // res.status without an object.
                if (obj == null) return null;
                object input = jurassicToCs(obj);
                
                object output = null;
                // Only a plain object argument reaches native code. Since jurassicToCs maps an
                // exact ObjectInstance to a dictionary, this test passes for the object literals
                // the helpers build.
                if (input.GetType() == typeof(Dictionary<string, object>)) {
                    output = jsRunner.callNativeFunction (input as Dictionary<string, object>);
                }
                
                // The result dictionary becomes a JS object with status and either data or reason.
                // The helper wrappers test res.status == 'success' on it.
                object jsOutput = csToJurassic (output);
                if (jsOutput.GetType () == typeof(Jurassic.Library.ObjectInstance)) {
                    Jurassic.Library.ObjectInstance o = (Jurassic.Library.ObjectInstance)jsOutput;
                    return o;
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Bound to the script global bratazoCallback. Each message arrives as one JSON string
        /// built by sendMessage and is passed on to the engine instance.
        /// </summary>
        public static void engineDispatcher(string s) {
            // Runs on the script's call stack, so handleCallbackFromJs executes before sendMessage
            // returns to the script.
            Logger.debug("SeldeVik.engineDispatcher " + s);
            BratazoEngine.instance.handleCallbackFromJs(s);
        }

        /// <summary>
        /// Bound to the script global print, so script output goes to the debug log with a prefix.
        /// </summary>
        public static void enginePrint(string s) {
            Logger.debug("  HELLO " + s);
        }

        /// <summary>
        /// Stores the port and logs it; nothing else in this class reads it.
        /// </summary>
        public void setLocalServerPort(int p) {
            this.localServerPort = p;
            Debug.Log("JsRunner.setLocalServerPort " + this.localServerPort);
        }

        public static void helloJs() {
            Debug.Log("JsRunner.helloJs()");
        }

        /// <summary>
        /// Globals must be registered before loadInitialJs runs, because the helper script calls
        /// bratazoCallback and Bratazo while it is being defined. readyCallback runs only after
        /// the helpers are loaded.
        /// </summary>
        public void start(MonoBehaviour embeddingScript, System.Action readyCallback) {
            Logger.debug("SeldeVik.JsRunner: Using Jurassic");
            // Both globals are wrapped in DispatchMessage, matching the one-string, no-result
            // signature of enginePrint and engineDispatcher.
            engine.SetGlobalFunction("print", new DispatchMessage(enginePrint));
            engine.SetGlobalFunction("bratazoCallback", new DispatchMessage(engineDispatcher));
            engine.SetGlobalValue("Bratazo", new BratazoJsSupport(engine, this));

            this.loadInitialJs();

            // The callback is optional and runs synchronously once the helpers have been executed.
            if (readyCallback != null) {
                readyCallback();
            }
        }

        /// <summary>
        /// Every exception from the script, whether a syntax or a runtime error, is caught and
        /// logged together with the script text, so the failure goes no further. The return value
        /// is always null and tells the caller nothing about success.
        /// </summary>
        public object executeJs(string c) {
            try {
                engine.Execute(c);
            } catch (Exception exc) {
                Logger.debug("JsRunner.executeJs: Got exception " + exc);
                Logger.debug ("JsRunner.executeJs: " + exc.GetType ().ToString () + ": " + exc.ToString (), Logger.Priority.INFO);
                Logger.debug("JsRunner.executeJs: Was executing " + c);
            }
            return null;
        }

        public void loadInitialJs() {
            Logger.debug("Loading initial JS script.");

            // Wraps bratazoCallback so that scripts can pass objects; the native side always
            // receives a JSON string.
            engine.Execute(@"function sendMessage(d) {   var m = JSON.stringify(d);   bratazoCallback(m);}");

			// Defines the script-side layer. log forwards any value to system_eng.log.
			// handleEventWithIdLocal looks up rules[evt.kind], where rules must be defined by the
			// loaded rules. It sends ruleNotFound when the kind has no rule; otherwise it runs the
			// rule, stamps requestId on the result (or on each element of an array result) and
			// sends it. An exception is sent as jsException with the requestId. Each *_eng wrapper
			// calls Bratazo.call and returns res.data on success and null otherwise, and the
			// global database and *_eng variables expose them to rules.
			var helperScripts = @"


		function log(obj) { 
	try {
	Bratazo.call({'c': 'system_eng', 'f': 'log', data:obj});  
	}
	catch (exc) {
	return 'log: ' + exc;
	}
	return 'Log OK';
        }

		function handleEventWithIdLocal(evt, requestId) {
			try {
                log('handleEventWithIdLocal: Processing ' + JSON.stringify(evt));
				var rule = rules[evt.kind];
				if (typeof(rule) == 'undefined') {
				    sendMessage({kind: 'ruleNotFound', evt: evt, requestId: requestId });
					return;
				}
				var res = rule(evt);

				if (res != null && Array.isArray(res)) {
				    for (rix in res) { res[rix].requestId = requestId }
				}
				else {
				    res.requestId = requestId;
                }
				sendMessage(res);
			}
			catch (exc) {
			    sendMessage({kind: 'jsException', where: 'ruleExecution', errorMessage: exc.message, stack:exc.stack, requestId: requestId, evt: evt });
	            return 'jsException ' + exc.message;
			}
	        return 'OK';
        }


        function UserEng() {
            this.getCurrentUser = function() {
                //log('UserEng.getCurrentUser Bratazo=' + Bratazo);
                var res = Bratazo.call({'c': 'user_eng', 'f': 'getCurrentUser'});
                //log('UserEng.getCurrentUser returning ' + JSON.stringify(res));
				if (res.status == 'success') return res.data; else return null;
            }

			this.getCurrentUserStatus = function() {
				//log('UserEng.getCurrentUserStatus Bratazo=' + Bratazo);
				var res = Bratazo.call({'c': 'user_eng', 'f': 'getCurrentUserStatus'});
				//log('UserEng.getCurrentUser returning ' + JSON.stringify(res));
				if (res.status == 'success') return res.data; else return null;
			}

			this.getUser = function(userId) {
                //log('UserEng.getUser ' + userId);
                var res = Bratazo.call({'c': 'user_eng', 'f': 'getUser', 'userId': userId});
				if (res.status == 'success') return res.data; else return null;
            }

            this.getUserCollection = function(userId, collId) {
                var res = Bratazo.call({'c': 'user_eng', 'f': 'getUserCollection', 'userId': userId, 'collId': collId});
				if (res.status == 'success') return res.data; else return null;
            }

            this.getUserAchievement = function(userId) {
                //log('UserEng.getUserAchievement ' + userId);
                var res = Bratazo.call({'c': 'user_eng', 'f': 'getUserAchievement', 'userId': userId});
				if (res.status == 'success') return res.data; else return null;
            }

            this.getUserFriends = function(userId) {
                //log('UserEng.getUserFriends ' + userId);
                var res = Bratazo.call({'c': 'user_eng', 'f': 'getUserFriends', 'userId': userId});
				if (res.status == 'success') return res.data; else return null;
            }

            this.getSupports = function(query) {
                //log('UserEng.getSupports ' + query);
                var res = Bratazo.call({'c': 'user_eng', 'f': 'getSupports', 'query': query});
				if (res.status == 'success') return res.data; else return null;
            }

            this.getUserSettings = function(userId, query) {
                //log('UserEng.getUserSettings ' + query);
                var res = Bratazo.call({'c': 'user_eng', 'f': 'getUserSettings', 'userId': userId, 'query': query});
				if (res.status == 'success') return res.data; else return null;
            }

			this.getUserSetting = function(userId, gameId, name) {
				//log('UserEng.getUserSetting ' + userId + ' ' + name);
				var res = Bratazo.call({'c': 'user_eng', 'f': 'getUserSetting', 'userId': userId, 'gameId': gameId, 'name': name});
				if (res.status == 'success') return res.data; else return null;
			}

			this.setUserSetting = function(userId, gameId, name, value) {
			    //log('UserEng.getUserSetting ' + userId + ' ' + name);
				var res = Bratazo.call({'c': 'user_eng', 'f': 'setUserSetting', 'userId': userId, 'gameId': gameId, 'name': name, 'value': value});
				if (res.status == 'success') return res.data; else return null;
			}

		    this.getUserExpGroups = function(userId) {
		        //log('UserEng.getUserExpGroups ' + userId);
		        var res = Bratazo.call({'c': 'user_eng', 'f': 'getUserExpGroups', 'userId': userId});
		        if (res.status == 'success') return res.data; else return null;
		    }

		    this.getUserCredentials = function(userId) {
		        //log('UserEng.getUserCredentials ' + userId);
		        var res = Bratazo.call({'c': 'user_eng', 'f': 'getUserCredentials', 'userId': userId});
		        if (res.status == 'success') return res.data; else return null;
		    }

            return this;
        }

		function ExpEng() {
  		    this.getUserExpGroups = function(userId) {
		        //log('UserEng.getUserExpGroups ' + userId);
		        var res = Bratazo.call({'c': 'exp_eng', 'f': 'getUserExpGroups', 'userId': userId});
		        if (res.status == 'success') return res.data; else return null;
		    }
			this.getUserExpGroup = function(userId, expId) {
				//log('UserEng.getUserExpGroups ' + userId);
				var res = Bratazo.call({'c': 'exp_eng', 'f': 'getUserExpGroup', 'userId': userId, 'expId': expId });
				if (res.status == 'success') return res.data; else return null;
			}
		    this.searchUserExpGroup = function(query) {
		        var res = Bratazo.call({'c': 'exp_eng', 'f': 'searchUserExpGroup', 'query': query });
		        if (res.status == 'success') return res.data; else return null;
		    }

		}

        function CauseEng() {
            this.getCause = function(causeId) {
                //log('CauseEng.getCause ' + causeId);
                var res = Bratazo.call({'c': 'cause_eng', 'f': 'getCause', 'causeId': causeId});
				if (res.status == 'success') return res.data; else return null;
            }
			this.searchCause = function(query) {
				//log('CauseEng.searchCause ' + query);
				var res = Bratazo.call({'c': 'cause_eng', 'f': 'searchCause', 'query': query});
				if (res.status == 'success') return res.data; else return null;
			}
            this.getCauses = function() {
                //log('CauseEng.getCauses ');
                var res = Bratazo.call({'c': 'cause_eng', 'f': 'getCauses'});
				if (res.status == 'success') return res.data; else return null;
            }
			return this;
		}	

        function GameEng() {
            this.getGame = function(gameId) {
                //log('GameEng.getGame ' + gameId);
                var res = Bratazo.call({'c': 'game_eng', 'f': 'getGame', 'gameId': gameId});
				if (res.status == 'success') return res.data; else return null;
            }
			return this;
		}	

	    function SystemEng() {
	        this.getSdkVersion = function() {
	            var res = Bratazo.call({'c': 'system_eng', 'f': 'getSdkVersion'});
	            if (res.status == 'success') return res.data; else return null;
	        }
	        this.getUnityVersion = function() {
	            var res = Bratazo.call({'c': 'system_eng', 'f': 'getUnityVersion'});
	            if (res.status == 'success') return res.data; else return null;
	        }
	        this.getApplicationVersion = function() {
	            var res = Bratazo.call({'c': 'system_eng', 'f': 'getApplicationVersion'});
	            if (res.status == 'success') return res.data; else return null;
	        }
	        this.getApplicationPlatform = function() {
	            var res = Bratazo.call({'c': 'system_eng', 'f': 'getApplicationPlatform'});
	            if (res.status == 'success') return res.data; else return null;
	        }
			this.sendEvent = function(evt) {
				var res = Bratazo.call({'c': 'system_eng', 'f': 'sendEvent', 'evt':evt});
				if (res.status == 'success') return res.data; else return null;
			}

   		    this.rlog = function(msg) {
		        var res = Bratazo.call({'c': 'system_eng', 'f': 'rlog', 'msg':msg});
		        if (res.status == 'success') return res.data; else return null;
		    }
	        return this;
	    }

		function Database() {
            this.user_eng = new UserEng();
            this.cause_eng = new CauseEng();
            this.game_eng = new GameEng();
			this.exp_eng = new ExpEng();
			this.system_eng = new SystemEng();

            this.getObject = function(key) {
                var res = Bratazo.call({'c': 'database', 'f': 'getObject', 'key': key});
				if (res.status == 'success') return res.data; else return null;
            }

			return this;
        }
	    var database = new Database();

        var user_eng = database.user_eng;
        var cause_eng = database.cause_eng;
        var game_eng = database.game_eng;
		var exp_eng = database.exp_eng;
	    var system_eng = database.system_eng;
        //log('Created native-based engines.');
	    //log({ 'location': 'preamble1', 'what': 'Database and *_eng ready' });
		//log('SDK Version ' + system_eng.getSdkVersion());
		//log('Unity Version ' + system_eng.getUnityVersion());
		//log('App Version ' + system_eng.getApplicationVersion());
		//log('App Platform ' + system_eng.getApplicationPlatform());
	";
			// Goes through executeJs, so an error in the helper script is logged rather than
			// thrown, and start still calls readyCallback.
			this.executeJs(helperScripts);
        }

        public void loadRules(string rulesText) {
			int fragmentStart = 0;
            Debug.Log("JsRunner.loadRules: Rules size " + rulesText.Length);
			
			while (fragmentStart < rulesText.Length) {
				int ix = rulesText.IndexOf("/*CUT*/", fragmentStart);
				int fragmentEnd;
				if (ix >= 0) {
					fragmentEnd = ix + 7;
				} else {
					fragmentEnd = rulesText.Length;
				}
				Debug.Log("JsRunner.loadRules: Fragment " + fragmentStart + " - " + fragmentEnd);
            
				string fragment = rulesText.Substring(fragmentStart, fragmentEnd - fragmentStart);
			    // A runtime error inside a fragment is reported to native code as a jsException
			    // with where 'loadRules', and the next fragment still runs. A syntax error cannot
			    // be caught by the JS try and is instead logged by executeJs.
			    string fragmentScript = "try {" + fragment + "} catch (exc) {    sendMessage({kind: 'jsException', where: 'loadRules', errorMessage: exc.message });    log('Exception when loading rules: ' + exc.message);}";

				Debug.Log("Executing JS Fragment Code");
				Debug.Log(fragmentScript);
				try {
				   this.executeJs(fragmentScript);
				} catch (Exception) {
					Debug.Break();
				}
				Debug.Log("Done Executing Fragment Code");
				// Moving the start to the previous end consumes every character once, so the loop
				// ends after the last fragment.
				fragmentStart = fragmentEnd;
			}

            // initFuncs must be defined by the rules. If it is missing or throws, the
            // ReferenceError or other exception is sent as a jsException with where 'initFuncs',
            // and loading still finishes.
            string s1 = "log('Calling initFuncs');try {    initFuncs();} catch (exc) {    sendMessage({kind: 'jsException', where: 'initFuncs', errorMessage: exc.message });    log('Exception when loading rules: ' + exc.message);}";
            this.executeJs(s1);
            // Readiness is signalled only after every fragment and initFuncs have run, whether or
            // not they succeeded.
            this.componentReady();
        }

        /// <summary>
        /// Dispatches a script request on "c" (component) and then "f" (function), and always
        /// returns a dictionary. Statuses are "success" with data, "fail" with a reason for an
        /// unknown class or function or a missing "c" or "f", and "error" for null input or any
        /// exception. Example: {c:'user_eng', f:'nope'} returns status "fail" with reason "Method
        /// not found: nope".
        /// </summary>
        public object callNativeFunction(Dictionary<string,object> inputDict) {
            Dictionary<string,object> resultDict = new Dictionary<string, object>();
            
            try {
                if (inputDict != null) {
                    if (inputDict.ContainsKey("c") && inputDict.ContainsKey("f")) {
                        string className = (string)inputDict["c"];
                        string func = (string)inputDict["f"];
                        if (className.Equals("user_eng")) {
                            if (func.Equals("getCurrentUser")) {
                                object data = BratazoEngine.instance.database.userEng.getCurrentUser();
                                Logger.debug("LocalServer: getCurrentUser() returned " + data);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getCurrentUserStatus")) {
                                object data = BratazoEngine.instance.database.userEng.getCurrentUserStatus();
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getUser")) {
                                // Arguments are cast straight from the converted script values. A
                                // JS number passed as userId arrives as a number and throws
                                // InvalidCastException, and a missing key throws
                                // KeyNotFoundException; both end up as status "error".
                                string userId = (string)inputDict["userId"];
                                object data = BratazoEngine.instance.database.userEng.getUser(userId);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getUserCollection")) {
                                string userId = (string)inputDict["userId"];
                                string collId = (string)inputDict["collId"];
                                object data = BratazoEngine.instance.database.userEng.getUserCollection(userId, collId);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getUserAchievement")) {
                                string userId = (string)inputDict["userId"];
                                object data = BratazoEngine.instance.database.userEng.getUserAchievement(userId);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getUserFriends")) {
                                string userId = (string)inputDict["userId"];
                                object data = BratazoEngine.instance.database.userEng.getUserFriends(userId);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getSupports")) {
                                // query must be a plain JS object, since only that converts to
                                // Dictionary<string, object> in jurassicToCs.
                                Dictionary<string,object> query = (Dictionary<string,object>)inputDict["query"];
                                object data = BratazoEngine.instance.database.userEng.getSupports(query);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getUserSettings")) {
                                string userId = (string)inputDict["userId"];
                                Dictionary<string,object> query = (Dictionary<string,object>)inputDict["query"];
                                object data = BratazoEngine.instance.database.userEng.getUserSettings(userId, query);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getUserSetting")) {
                                string userId = (string)inputDict["userId"];
                                string gameId = (string)inputDict["gameId"];
                                string name = (string)inputDict["name"];
                                object data = BratazoEngine.instance.database.userEng.getUserSetting(userId, gameId, name);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("setUserSetting")) {
                                string userId = (string)inputDict["userId"];
                                string gameId = (string)inputDict["gameId"];
                                string name = (string)inputDict["name"];
                                // value is passed on uncast, so it may be a string, number, bool,
                                // dictionary or list, as converted from the script.
                                object value = inputDict["value"];
                                object data = BratazoEngine.instance.database.userEng.setUserSetting(userId, gameId, name, value);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getUserExpGroups")) {
								string userId = (string)inputDict["userId"];
								object data = BratazoEngine.instance.database.userEng.getUserExpGroups(userId);
								resultDict["status"] = "success";
								resultDict["data"] = data;
							} else {
                                resultDict["status"] = "fail";
                                resultDict["reason"] = "Method not found: " + func;
                            }
                        } else if (className.Equals("exp_eng")) {
							if (func.Equals("getUserExpGroups")) {
								string userId = (string)inputDict["userId"];
								object data = BratazoEngine.instance.database.expEng.getUserExpGroups(userId);
								resultDict["status"] = "success";
								resultDict["data"] = data;
							} else if (func.Equals("getUserExpGroup")) {
                                string userId = (string)inputDict["userId"];
                                string expId = (string)inputDict["expId"];
                                object data = BratazoEngine.instance.database.expEng.getUserExpGroup(userId, expId);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("searchUserExpGroup")) {
                                var query = (Dictionary<string,object>)inputDict["query"];
                                object data = BratazoEngine.instance.database.expEng.searchUserExpGroup(query);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            }
                        } else if (className.Equals("cause_eng")) {
                            if (func.Equals("getCause")) {
                                string causeId = (string)inputDict["causeId"];
                                object data = BratazoEngine.instance.database.causeEng.getCause(causeId);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("searchCause")) {
                                var query = (Dictionary<string,object>)inputDict["query"];
                                object data = BratazoEngine.instance.database.causeEng.searchCause(query);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getCauses")) {
                                object data = BratazoEngine.instance.database.causeEng.getCauses();
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else {
                                resultDict["status"] = "fail";
                                resultDict["reason"] = "Method not found: " + func;
                            }
                        } else if (className.Equals("game_eng")) {
                            if (func.Equals("getGame")) {
                                string gameId = (string)inputDict["gameId"];
                                object data = BratazoEngine.instance.database.gameEng.getGame(gameId);
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else if (func.Equals("getGames")) {
                                object data = BratazoEngine.instance.database.gameEng.getGames();
                                resultDict["status"] = "success";
                                resultDict["data"] = data;
                            } else {
                                resultDict["status"] = "fail";
                                resultDict["reason"] = "Method not found: " + func;
                            }
                        } else if (className.Equals("database")) {
                            // This component ignores "f": any function name with c "database"
                            // calls getObject with "key".
                            object key = inputDict["key"];
                            object data = BratazoEngine.instance.database.getObject(key);
                            resultDict["status"] = "success";
                            resultDict["data"] = data;
                        } else if (className.Equals("system_eng")) {
                            if (func.Equals("log")) {
                                object data = inputDict["data"];
                                // data may be any converted value and is serialized to JSON for
                                // the Unity log before going to Logger at INFO priority.
                                Debug.Log("JsRunner.callNativeFunction: log " + SeldeVik.MiniJSON.Json.Serialize(data));
                                Logger.debug (data, Logger.Priority.INFO);
                                resultDict["status"] = "success";
                                resultDict["data"] = null;
                            } else if (func.Equals("sendEvent")) {
                                Debug.Log("JsRunner.sendEvent");
                                object evt = inputDict["evt"];
                                try {
                                    // Failures here are caught locally, so a bad event returns
                                    // "fail" with the exception text instead of "error".
                                    Dictionary<string,object> evtDict = (Dictionary<string,object>)evt;
                                    Debug.Log("JsRunner.sendEvent");
                                    BratazoEvent e = (BratazoEvent)Deserializer.instantiateFromData(typeof(BratazoEvent), evtDict);
                                    // The event keeps the dictionary received from the script
                                    // alongside the fields the deserializer filled in.
                                    e.dict = evtDict;
                                    BratazoEngine.instance.sendEvent(e, null);                                    
                                    resultDict["status"] = "success";
                                    resultDict["data"] = null;
                                } catch (Exception  ex) {
                                    Debug.Log("JsRunner.sendEvent failed " + ex.ToString());
                                    resultDict["status"] = "fail";
                                    resultDict["reason"] = "Exception " + ex.ToString();
                                }
                            } else if (func.Equals("getSdkVersion")) {
                                string sdkVersion = (string)BratazoVersion.version;
                                resultDict["status"] = "success";
                                resultDict["data"] = sdkVersion;
                            } else if (func.Equals("getUnityVersion")) {
                                string unityVersion = (string)Application.unityVersion;
                                resultDict["status"] = "success";
                                resultDict["data"] = unityVersion;
                            } else if (func.Equals("getApplicationVersion")) {
                                string appVersion = Application.version;
                                resultDict["status"] = "success";
                                resultDict["data"] = appVersion;
                            } else if (func.Equals("getApplicationPlatform")) {
                                string platform = Application.platform.ToString();
                                resultDict["status"] = "success";
                                resultDict["data"] = platform;
                            } else if (func.Equals("rlog")) {
								// Succeeds only when an AutoTest instance exists. No "data" key is
								// set, so the script wrapper returns undefined on success.
								string rlogRes;
                                string msg = (string)inputDict["msg"];
                                if (AutoTest.instance != null) {
                                    AutoTest.instance.sendLogMessage(msg);
									rlogRes = "success";
								} else {
									rlogRes = "fail";
								}
                                resultDict["status"] = rlogRes;
                            } else if (func.Equals("executeAutotestCommand")) {
                                // The command is forwarded only when an AutoTest instance exists,
                                // and "command" must be a plain JS object.
                                if (AutoTest.instance != null) {
                                    AutoTest.instance.executeServerCommand((Dictionary<string,object>)inputDict["command"]);
                                }
							} else {
                                resultDict["status"] = "fail";
                                resultDict["reason"] = "Method not found: " + func;
                            }
                        } else {
                            resultDict["status"] = "fail";
                            resultDict["reason"] = "Class not found: " + className;
                            // The unknown class is reported in the reason, and the full request is
                            // logged as JSON.
                            Logger.debug("JsRunner.callNativeFunction " + SeldeVik.MiniJSON.Json.Serialize(inputDict));
                        }
                    } else {
                        // Both "c" and "f" are required even for the database component, which
                        // then ignores "f".
                        resultDict["status"] = "fail";
                        resultDict["reason"] = "Method not found";
                    }
                } else {
                    resultDict["status"] = "error";
                    resultDict["reason"] = "No input";
                }
            } catch (Exception ex) {
                resultDict["status"] = "error";
                resultDict["reason"] = ex.ToString();
            }
            
            return resultDict;
        }
    }
}
