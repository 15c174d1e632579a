/*
 * Deactivates everything in this object's scene except a chosen set of objects and their
 * ancestors, then later reactivates exactly what it deactivated. Deactivation can follow this
 * component's own enable and disable, or the active state of another object checked each frame,
 * and it can be delayed. Candidates are the scene roots and the direct children of every kept
 * object's ancestors. The path down to each kept object therefore stays active while its siblings
 * are switched off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

public class ExclusiveObjects : BaseBehavior 
{
    [SerializeField]
    GameObject[] m_leaveJustThese;

    [SerializeField]
    bool m_automaticallyWithThis;

    [SerializeField]
    GameObject m_automaticallyWithObject;

    [SerializeField]
    float m_disableDelay;

    bool m_exclusive;
    bool m_parentsCollected;
    List<Transform> m_parents = new List<Transform>();
    List<Transform> m_disabledGameObjects = new List<Transform>();

    void Start()
    {
        // The ancestor list is built once. GatherObjectsToDisable also calls Start, because
        // OnEnable can trigger deactivation before Unity runs Start.
        if(m_parentsCollected)
        {
            return;
        }
        m_parentsCollected = true;

        foreach(GameObject keepActive in m_leaveJustThese)
        {
            for(Transform parent=keepActive.transform.parent; parent != null; parent = parent.transform.parent)
            {
                if(!m_parents.Contains(parent))
                {
                    m_parents.Add(parent);
                }
            }
        }
    }

    void OnEnable()
    {
        if(m_automaticallyWithThis)
        {
            BeginDisableOtherObjects();
        }
    }

    void OnDisable()
    {
        if(m_automaticallyWithThis)
        {
            BeginRestoreObjects();
        }
    }

    void LateUpdate()
    {
        if(m_automaticallyWithObject != null)
        {
            // Acts only when the watched object's state changes. m_exclusive starts false, so a
            // watched object that is already active triggers deactivation on the first frame.
            if(m_exclusive != m_automaticallyWithObject.activeInHierarchy)
            {
                m_exclusive = m_automaticallyWithObject.activeInHierarchy;

                if(m_exclusive)
                {
                    BeginDisableOtherObjects();
                }
                else
                {
                    BeginRestoreObjects();
                }
            }
        }
    }

    public void BeginDisableOtherObjects()
    {
        if(m_disableDelay > 0f)
        {
            StartCoroutine(DelayedDisableOtherObjects());
        }
        else
        {
            DisableOtherObjects();
        }
    }

    public void BeginRestoreObjects()
    {
        // Cancels a pending delayed deactivation so it cannot fire after the restore.
        StopAllCoroutines();
        RestoreOtherObjects();
    }

    IEnumerator DelayedDisableOtherObjects()
    {
        yield return new WaitForSeconds(m_disableDelay);
        DisableOtherObjects();
    }

    void DisableOtherObjects()
    {
        GatherObjectsToDisable();
        DisableGatheredObjects();
    }

    void GatherObjectsToDisable()
    {
        m_disabledGameObjects.Clear();
        Start();
        GameObject[] rootObjects = gameObject.scene.GetRootGameObjects();

        foreach(GameObject root in rootObjects)
        {
            CheckObject(root.transform);
        }

        foreach(Transform parent in m_parents)
        {
            int childrenCount = parent.childCount;

            for(int i=0; i<childrenCount; ++i)
            {
                Transform child = parent.GetChild(i);
                CheckObject(child);
            }
        }
    }

    void CheckObject(Transform toTest)
    {
        foreach(GameObject keepActive in m_leaveJustThese)
        {
            if(toTest.gameObject == keepActive)
            {
                return;
            }
        }

        if(m_parents.Contains(toTest))
        {
            return;
        }

        // Only objects active on their own are recorded, so restoring turns on just what this
        // component switched off.
        if(toTest.gameObject.activeSelf)
        {
            m_disabledGameObjects.Add(toTest);
        }
    }

    void DisableGatheredObjects()
    {
        foreach(Transform disableableObject in m_disabledGameObjects)
        {
            disableableObject.gameObject.SetActive(false);
        }
    }

    void RestoreOtherObjects()
    {
        foreach(Transform restoreableObject in m_disabledGameObjects)
        {
            // Destroyed objects compare equal to null in Unity, so objects removed since
            // deactivation are skipped.
            if(restoreableObject != null)
            {
                if(restoreableObject.gameObject != null)
                {
                    restoreableObject.gameObject.SetActive(true);
                }
            }
        }
    }
}
