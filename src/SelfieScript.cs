/*
 * Runs a timed selfie sequence. TakeSelfie counts daily challenge progress and starts a coroutine.
 * The coroutine hides and shows the configured objects, fires the start event, waits a second,
 * requests a share screenshot, fires the end event and then reverses the visibility changes.
 * RotatePhoto gives a photo object a small random tilt whose direction alternates on each call.
 */
using FullInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class SelfieScript : BaseBehavior
{

    //PRIVATE PROPERTIES
    [SerializeField]
    List<GameObject> m_objectsToDisable;

    [SerializeField]
    List<GameObject> m_objectsToEnable;

    [SerializeField]
    UnityEvent m_selfieActions;

    [SerializeField]
    UnityEvent m_selfieEndActions;

    float m_rotation;
    bool m_direction = true;

    //PUBLIC FUNCTIONS
    public void TakeSelfie()
    {
        DailyChallengeManager.Progress(DailyChallengeEntries.Challenge.TakeSelfieInWardrobe, 1);
        StartCoroutine(SelfieCoroutine());
    }

    public void RotatePhoto(GameObject go)
    {
        // Undoes the previous tilt first, so tilts do not build up over repeated calls.
        go.transform.Rotate(new Vector3(0, 0, -m_rotation));

        if (m_direction)
        {
            // These are integer Random.Range calls with an exclusive maximum, so tilts are -10 to
            // -1 or 0 to 9 whole degrees.
            m_rotation = UnityEngine.Random.Range(-10, 0);
            go.transform.Rotate(new Vector3(0,0,m_rotation));
        }
        else
        {
            m_rotation = UnityEngine.Random.Range(0, 10);
            go.transform.Rotate(new Vector3(0, 0, m_rotation));
        }

        m_direction = !m_direction;
    }

    IEnumerator SelfieCoroutine()
    {
        foreach (GameObject deactivateObject in m_objectsToDisable)
        {
            // Objects that are not active in the hierarchy are skipped here, but the restore loop
            // later activates every non-null entry in the list.
            if (deactivateObject != null && deactivateObject.activeInHierarchy)
            {
                deactivateObject.SetActive( false );
            }
        }   

        foreach (GameObject activateObject in m_objectsToEnable)
        {
            if (activateObject != null)
            {
                activateObject.SetActive(true);
            }
        }

        m_selfieActions.Invoke();

        yield return new WaitForSeconds(1.0f);

        // The one-second wait before this call lets the start event's changes take effect before
        // the screenshot is requested.
        ShareManager.Instance.TakeShareScreenshot();
        yield return new WaitForFixedUpdate();

        m_selfieEndActions.Invoke();

        // The end event fires before visibility is restored, so its listeners still see the selfie
        // layout.
        foreach (GameObject deactivateObject in m_objectsToDisable)
        {
            if (deactivateObject != null)
            {
                deactivateObject.SetActive(true);
            }
        }

        foreach (GameObject activateObject in m_objectsToEnable)
        {
            if (activateObject != null)
            {
                activateObject.SetActive(false);
            }
        }
    }
}
