using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SeldeVik {
	/// <summary>
	/// Log is removed at compile time unless BRATAZO_DEBUG is defined.
	/// </summary>
	public class BratazoLogger : MonoBehaviour {
		public static BratazoLogger Instance { get; private set; }
		
		// Use this for initialization
		void Start () {
			// Setting Instance in both Awake and Start means the last component to run wins.
			Instance = this;
		}
		
		void Awake() {
			Instance = this;
		}

		[System.Diagnostics.Conditional("BRATAZO_DEBUG")]
		public static void Log(string target, string message) {
			// Unity's bool conversion treats a destroyed instance as missing.
			if (Instance) {
				Instance.StartCoroutine (Instance.RemoteDebug (target, message));
			} else {
				Debug.LogError("No BratazoLogger Instance found");
			}
		}

		public IEnumerator RemoteDebug(string target, string debug) {
			yield break;
		}
	}
}
