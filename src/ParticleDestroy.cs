using UnityEngine;
using System.Collections.Generic;

public class ParticleDestroy : MonoBehaviour {

    private List<ParticleSystem> m_systems = new List<ParticleSystem>();


    public void Start()
    {
        // The root call stops at this object if it has its own ParticleSystem. Otherwise every
        // child branch is searched.
        GatherSystems(gameObject, true);
    }

    private void GatherSystems(GameObject toGatherFrom, bool root)
    {
        //: Gather the particle system on this object into the tracked list.
        ParticleSystem tTarget = toGatherFrom.GetComponent<ParticleSystem>();
        if (tTarget != null)
        {
            m_systems.Add(tTarget);
            //: If this is a gathered root item, do not go any deeper.

            if (root)
                return;
        }

        //: If there are children gather for processing, go deeper.
        Transform tTransform = toGatherFrom.GetComponent<Transform>();
        int iChildCount = tTransform.childCount;
        for (int i = 0; i < iChildCount; ++i)
        {
            //: Get the child game object and gather the properties from it.
            GameObject tTransformChild = tTransform.GetChild(i).gameObject;
            GatherSystems(tTransformChild, false);
        }
    }

    public void Update()
    {
        bool systemsAreDone = true;
        if (m_systems != null)
        {
            for (int i = 0; i < m_systems.Count; i++)
            {
                ParticleSystem sys = m_systems[i];
                // A destroyed system counts as done, and IsAlive(true) checks each tracked system
                // together with its children.
                if (sys && sys.IsAlive(true))
                {
                    systemsAreDone = false;
                    break;
                }
            }
        }
        // An empty list also counts as done, so an object with no systems is destroyed on its
        // first Update.
        if (systemsAreDone)
        {
            Destroy(gameObject);
        }
    }
}
