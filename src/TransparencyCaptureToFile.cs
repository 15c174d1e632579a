/*
 * Pressing C waits until the frame has rendered, then saves a transparency-preserving screenshot
 * of the main camera to capture.png.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class TransparencyCaptureToFile : MonoBehaviour {
	
	public IEnumerator capture() {
		yield return new WaitForEndOfFrame();
		zzTransparencyCapture.captureScreenshot("capture.png");
	}
	
	public void Update() {
		if (Input.GetKeyDown(KeyCode.C)) {
			StartCoroutine(capture());
		}
	}
	
}
