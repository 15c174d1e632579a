/*
 * Suspends play to open an external site and brings the player back afterwards: Suspend records
 * the current scene and URL in static fields and switches to SuspendScene, whose transition-in
 * hands the URL to the loading screen manager.
 */
using System.Collections;
using UnityEngine;
using BRIBERO;

public class SuspendSceneScript : MonoBehaviour
{
    private static string m_suspendURL;
    private static string m_sceneToReturnTo;

    public static void Suspend(string suspendURL)
    {
        m_sceneToReturnTo = Singleton<ScenePackageManager>.Instance.GetCurrentSceneName();
        m_suspendURL = suspendURL;
        Singleton<ScenePackageManager>.Instance.SwitchTo("SuspendScene");
    }

    public void OnSceneTransitionIn()
    {
        Singleton<GameManager>.Instance.m_loadingScreenManager.UnloadToSite(m_suspendURL);
    }

    /// <summary>
    /// On regaining focus after a suspend, waits for the bundles to reload and then switches back
    /// to the recorded scene. The name is checked again after waiting because ButtonOverride may
    /// already have returned and cleared it.
    /// </summary>
    private IEnumerator OnApplicationFocus(bool focus)
    {
        // Check we're returning from the website
        if(focus && m_sceneToReturnTo != null)
        {
            // Wait until the bundles are loaded back into the game
             while(!Singleton<GameManager>.Instance.m_loadingScreenManager.AreBundlesLoaded())
             {
                 yield return null;
             }

            if (m_sceneToReturnTo != null)
            {
                string switchToScene = string.Copy(m_sceneToReturnTo);
                m_sceneToReturnTo = null;
                Singleton<ScenePackageManager>.Instance.SwitchTo(switchToScene);

            }
        }
    }

    /// <summary>
    /// Returns to the recorded scene at once, without waiting for focus.
    /// </summary>
    public void ButtonOverride()
    {
        string switchToScene = string.Copy(m_sceneToReturnTo);
        m_sceneToReturnTo = null;
        Singleton<ScenePackageManager>.Instance.SwitchTo(switchToScene);
        
    }
}
