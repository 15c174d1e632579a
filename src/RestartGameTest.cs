/*
 * After ten seconds, unloads all asset bundles, resets the scene package manager and loads the
 * bootstrap scene, restarting the game from its boot flow.
 */
using UnityEngine;
using System.Collections;
using BRIBERO;
using BRIBERO.AssetBundles;
using UnityEngine.SceneManagement;
public class RestartGameTest : MonoBehaviour {

	// Use this for initialization
	IEnumerator Start () {
		yield return new WaitForSeconds(10.0f);

		Singleton<BundleManager>.Instance.UnloadAllAssetBundles();

		Singleton<ScenePackageManager>.Instance.Reset();

		SceneManager.LoadScene("BootstrapScene");
	}
}
