/*
 * Each time the application regains focus, calls ForceActivation on every non-null entry of the
 * configured list.
 */
using UnityEngine;
using FullInspector;
using System.Collections.Generic;

public class SKUScript : BaseBehavior 
{
    public List<DisableObjectBasedOnQuality> m_gameObjects;

    void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            foreach (var go in m_gameObjects)
            {
                if (go != null)
                {
                    go.ForceActivation();
                }
            }
        }
    }
}
