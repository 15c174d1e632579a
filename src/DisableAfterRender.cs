/*
 * Deactivates its GameObject once the first frame has finished rendering.
 */
using UnityEngine;
using System.Collections;

public class DisableAfterRender : MonoBehaviour {

	IEnumerator Start ()
	{
		yield return new WaitForEndOfFrame();

		gameObject.SetActive(false);
	}
}
