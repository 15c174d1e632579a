/*
 * Raises OpenIngameHUD through the shared event manager when the scene transitions in, and
 * CloseIngameHUD when it transitions out, doing nothing if no ScenePackageManager instance exists.
 */
using UnityEngine;

public class Solrenia_DilemmaScene : MonoBehaviour
{
    private void OnSceneTransitionIn()
    {
        if(ScenePackageManager.Instance != null)
        {
            ScenePackageManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.OpenIngameHUD);
        }
    }

    private void OnSceneTransitionOut()
    {
        if(ScenePackageManager.Instance != null)
        {
            ScenePackageManager.Instance.m_eventManager.RaiseEvent(this, EventManager.EventType.CloseIngameHUD);
        }
    }
}
