/*
 * Forwards a click on a scene object to its touch event, unless the pointer is over a UI element,
 * a blocking dimmer is present or a swipe is in progress. The swipe flag is static, so it is
 * shared by every instance, and each instance's Start resets it to false.
 */
using UnityEngine;
using UnityEngine.Events;
using BRIBERO;
using UnityEngine.EventSystems;

public class InteractableObject : MonoBehaviour
{

    public UnityEvent m_onTouchEvent;

    public static bool SwipeInProgress 
    {
        get;
        set; 
    }

    void Start()
    {
        SwipeInProgress = false;
    }

    public void WasClicked(int pointerIndex)
    {
        // are we already over a UI button for this event?
        if (EventSystem.current.IsPointerOverGameObject(pointerIndex)) // if over UI button
        {
            return;
        }
        if (CameraCompositor.Instance.GetBlockingDimmer() != null)
        {
            return;
        }
        if (!SwipeInProgress)
        {
            InvokeTouchEvent();
        }
    }

    public void InvokeTouchEvent()
    {
        if (m_onTouchEvent != null)
        {
            m_onTouchEvent.Invoke();
        }
    }

    public void SetSwipeInProgress(bool inputValue)
    {
        SwipeInProgress = inputValue;
    }
}
