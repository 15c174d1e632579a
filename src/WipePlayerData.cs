/*
 * Resets the device to a fresh install state. It deletes all PlayerPrefs and the whole persistent
 * data folder, resets daily challenges, unloads asset bundles, resets scene packages and language,
 * and reloads BootstrapScene. Finally it destroys the GlobalObjectLoader object if one exists.
 */
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;
using Zenject;
using I2.Loc;

public class WipePlayerData : MonoBehaviour 
{
	[Inject]
	PlayerProfile m_playerProfile = null;

	public void WipeAll()
	{
		PlayerPrefs.DeleteAll();

		DirectoryInfo directory = new DirectoryInfo(Application.persistentDataPath);
		directory.Delete(true);

		DailyChallengeManager.Reset();

		BRIBERO.Singleton<BRIBERO.AssetBundles.BundleManager>.Instance.UnloadAllAssetBundles();
		BRIBERO.Singleton<ScenePackageManager>.Instance.Reset();
	    // Unity finishes loading the scene later, so the language reset and loader destruction
	    // below still run in the current scene.
	    SceneManager.LoadScene("BootstrapScene");
	    LocalizationManager.ResetLanguage();
	    
	    GameObject globalLoader = GameObject.Find( "GlobalObjectLoader" );
	    if( globalLoader != null )
	    {
	        Destroy(globalLoader);
	    }
	}
}
