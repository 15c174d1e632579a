using UnityEngine;

public class DancerAnimEventListener : MonoBehaviour
{
    public DanceControl dc;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Forwards an animation event to DanceControl; dc must be assigned in the inspector.
    /// </summary>
    public void LiveShowCameraCut(int camId)
    {
        dc.LiveShowCameraCut(camId);
    }
}
