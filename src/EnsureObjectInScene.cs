/// <summary>
/// Use this to keep an asset loaded
/// </summary>
using UnityEngine;
using UnityEngine.SceneManagement;

public class EnsureObjectInScene : MonoBehaviour
{
    /// <summary>
    /// Moves the object when its scene's position in the loaded-scene list differs from the
    /// target's. An unnamed or unloaded target counts as -1, so an object whose own scene isn't
    /// loaded is left where it is.
    /// </summary>
    public static void TouchPrefab(GameObject prefab, Scene scene)
    {
        int sceneIdx = -1;
        string targetSceneName = "(null)";

        if(!string.IsNullOrEmpty(scene.name))
        {
            sceneIdx = GetIndexOfScene(scene);
            targetSceneName = scene.name;
        }

        int prefabSceneIdx = GetIndexOfScene (prefab.scene);

        if(prefabSceneIdx != sceneIdx)
        {
            SceneManager.MoveGameObjectToScene(prefab, scene);
        }
    }

    private static int GetIndexOfScene(Scene scene)
    {
        for(int i=0; i<SceneManager.sceneCount; ++i)
        {
            if (SceneManager.GetSceneAt(i) == scene)
            {
                return(i);
            }
        }

        return(-1);
    }
}
