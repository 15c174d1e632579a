/*
 * On Awake, makes sure a CameraComposition exists on this object, adding one if missing, and sets
 * its preference to ForceRTT.
 */
using UnityEngine;

public class ForceUpsample : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        CameraComposition c = gameObject.GetComponent<CameraComposition>();
        if (!c)
        {
            c = gameObject.AddComponent<CameraComposition>();
        }
        c.CompositionPreference = CameraCompositionPreference.ForceRTT;
    }
}
