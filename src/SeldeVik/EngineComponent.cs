/*
 * Base for named engine parts that report readiness. componentReady marks the instance ready and
 * records its name in a static table shared by all components. When the name is "Database", it
 * also calls databaseUpdated on BratazoEngine.instance.
 */
using UnityEngine;
using System.Collections.Generic;

using SeldeVik;

namespace SeldeVik
{
	public class EngineComponent
	{
		public bool ready = false;
		public string name;
		public static bool readySent = false;
		/// <summary>
		/// A name missing from this table still sets its own ready flag but is not recorded here.
		/// </summary>
		private static Dictionary<string,bool> componentNames = new Dictionary<string,bool> () {
			{"LocalServer", false},
			{"JsRunner", false},
			{"Database", false},
			{"UserManager", false}
		};


		public EngineComponent(string name)
		{
			Debug.Log ("BratazoEngine.EngineComponent() " + name);
			this.name = name;
		}

		protected void componentReady() {
			Debug.Log("******************************** COMPONENT READY " + name);
			ready = true;
			if (componentNames.ContainsKey(name)) {
				componentNames[name] = true;
			}
			bool allReady = true;
			foreach (string k in componentNames.Keys) {
				allReady &= componentNames[k];
			}
			if (name == "Database") {
				BratazoEngine.instance.databaseUpdated();
			}
			if (allReady) {
			}
		}

	}
}
