using UnityEngine;

public class TurnLightOn : MonoBehaviour
{
    [SerializeField]
    GameObject m_sceneSwitcher;

    SceneSwapScript m_swapScript;
    Light m_light;

    void Start ()
    {
        m_light = GetComponent<Light>();
        // m_swapScript is cached once here. The null check in Update guards only the switcher
        // field.
        m_swapScript = m_sceneSwitcher.GetComponent<SceneSwapScript>();
    }

    void Update ()
    {
        //check here OR on start since scenes might load and then update with transition scene
        if (m_sceneSwitcher != null)
        {
            // The light is on from the Flash stage, where the old scene goes down, onward, as
            // defined by the SceneState order.
            if (m_swapScript.GetState() >= SceneSwapScript.SceneState.Flash)
            {
                m_light.enabled = true;
            }
            else
            {
                m_light.enabled = false;
            }
        }
    }
}
