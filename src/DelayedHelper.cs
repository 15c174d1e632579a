using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Activate the gameobject after delaytime. Assume the popupObject is disable unless 
/// this script will deactivate it.
/// </summary>
public class DelayedHelper : MonoBehaviour
{
    /// <summary>
    /// Each object here must be assigned; a null entry throws in both loops.
    /// </summary>
    [SerializeField]
    private List<GameObject> m_popupObject;
    [SerializeField]
    private float m_popupTime = 2f;

    /// <summary>
    /// During the FTUE nothing pops up, and the objects stay as they were.
    /// </summary>
    private void OnEnable()
    {
        if (FtueStoreState.IsInFTUE() == false)
        {
            StartCoroutine(Popup());
        }
    }

    /// <summary>
    /// Hides the objects so the next enable shows them again after the delay. The coroutine stops
    /// with the object, so a pending pop-up is cancelled.
    /// </summary>
    private void OnDisable()
    {
        foreach (var item in m_popupObject)
        {
            item.SetActive(false);
        }
    }

    private IEnumerator Popup()
    {
        yield return new WaitForSeconds(m_popupTime);
        foreach (var item in m_popupObject)
        {
            item.SetActive(true);
        }
    }
}
