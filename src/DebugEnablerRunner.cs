using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Touch unresponsive monobehaviours and renderers in the current active scene.
/// </summary>
public class DebugEnablerRunner : MonoBehaviour
{
    private string m_activeScene;
    private List<Behaviour> m_sceneComponents = new List<Behaviour>();
    private List<Renderer> m_sceneRenderers = new List<Renderer>();
    private Vector2 m_scrollPosition = Vector2.zero;
    private int m_scrollFinger = -1;

    /// <summary>
    /// Immediate-mode GUI: the button, scroll view and toggles are rebuilt every frame, and all
    /// sizes are fractions of the screen.
    /// </summary>
    private void OnGUI()
    {
        if (GUI.Button(new Rect(Screen.width * 0.1f, Screen.height * 0.1f, Screen.width * 0.2f, Screen.height * 0.1f), "Load debug enablers"))
        {
            FillLists();
            m_scrollPosition = Vector2.zero;
        }

        // The lists stay hidden until loaded, and they are dropped when the active scene changes
        // because their objects may be gone.
        if (string.IsNullOrEmpty(m_activeScene) || (m_activeScene != SceneManager.GetActiveScene().name))
        {
            // The active scene has changed since we made the lists, hide the lists
            m_activeScene = null;
            return;
        }

        // The content height is 5% of the screen for each row, matching the toggle step below.
        m_scrollPosition = TouchScrollView(new Rect(Screen.width * 0.1f, Screen.height * 0.2f, Screen.width * 0.3f, Screen.height * 0.5f), m_scrollPosition,
            new Rect(0, 0, Screen.width * 0.27f, Screen.height * 0.05f * (m_sceneComponents.Count + m_sceneRenderers.Count)));

        var toggleRect = new Rect(0, 0, Screen.width * 0.25f, Screen.height * 0.05f);
        int row = 0;
        for (int ii = 0; ii < m_sceneRenderers.Count; ++ii)
        {
            var rend = m_sceneRenderers[ii];
            toggleRect.y = Screen.height * 0.05f * row;
            // Each toggle writes back to enabled every frame, so changes take effect at once.
            rend.enabled = GUI.Toggle(toggleRect, rend.enabled, rend.gameObject.name);

            ++row;
        }

        for (int ii = 0; ii < m_sceneComponents.Count; ++ii)
        {
            Behaviour comp = m_sceneComponents[ii];
            toggleRect.y = Screen.height * 0.05f * row;
            comp.enabled = GUI.Toggle(toggleRect, comp.enabled, comp.gameObject.name);

            ++row;
        }

        GUI.EndScrollView();
    }

    private void FillLists()
    {
        m_sceneComponents.Clear();
        m_sceneRenderers.Clear();

        m_activeScene = SceneManager.GetActiveScene().name;
        // Looks through every loaded scene, not only the active one, but the lists are linked to
        // the active scene's name.
        for (int ii = 0; ii < SceneManager.sceneCount; ++ii)
        {
            var scene = SceneManager.GetSceneAt(ii);
            var rootObjs = scene.GetRootGameObjects();
            foreach (var rootObj in rootObjs)
            {
                GatherAllReferencesOfType<Camera>(rootObj);
                GatherAllReferencesOfType<Canvas>(rootObj);
                GatherAllReferencesOfType<Light>(rootObj);

                // The true flag includes inactive objects, so their renderers can be toggled too.
                var renderers = rootObj.GetComponentsInChildren<Renderer>(true);
                foreach (var renderer in renderers)
                {
                    m_sceneRenderers.Add(renderer);
                }
            }
        }
    }

    /// <summary>
    /// Finds components of T in the root and all children, inactive ones included.
    /// </summary>
    private void GatherAllReferencesOfType<T>(GameObject root) where T : Behaviour
    {
        var components = root.GetComponentsInChildren<T>(true);
        foreach (var c in components)
        {
            Behaviour b = c as Behaviour;
            m_sceneComponents.Add(b);
        }
    }

    /// <summary>
    /// GUI.ScrollView only scrolls when dragging with mouse, regardless of input for mobile.
    /// So instead we display out content within a scroll view and then do our own input
    /// within it for finger touches
    /// </summary>
    private Vector2 TouchScrollView(Rect screenRect, Vector2 scrollPos, Rect contentRect)
    {
        // The caller must close this with GUI.EndScrollView.
        scrollPos = GUI.BeginScrollView(screenRect, scrollPos, contentRect);

        // Go through all the fingers being used
        foreach (Touch touch in Input.touches)
        {
            if (touch.phase == TouchPhase.Began)
            {
                // Convert coordinates (position refers to lower left corner)
                Vector2 fingerPosition = new Vector2(touch.position.x, Screen.height - touch.position.y);

                // If the finger is in the correct area, choose that one to respond
                if (screenRect.Contains(fingerPosition))
                {
                    // Only a finger that begins inside the view drives the scroll, and later
                    // fingers take over.
                    m_scrollFinger = touch.fingerId;
                }
            }
            else if (m_scrollFinger == touch.fingerId)
            {
                // Change the scroll vector
                Vector2 deltaPosition = touch.deltaPosition;

                // Dragging up gives a positive delta y, which moves the scroll position down the
                // content.
                scrollPos.y = scrollPos.y + deltaPosition.y;
                scrollPos.x = scrollPos.x - deltaPosition.x;

                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    m_scrollFinger = -1;
                }
            }
        }

        return scrollPos;
    }
}
