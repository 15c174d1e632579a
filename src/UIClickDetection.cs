using UnityEngine;
using UnityEngine.EventSystems;
using BRIBERO;


/// <summary>
/// Turns a tap on a collider with an InteractableObject into a click, which fires only when press
/// and release land on the same object.
/// </summary>
public class UIClickDetection : MonoBehaviour
{
    static public Camera CameraToUse {get; set;}
    private GameObject m_clickedObject;

    private InteractableObject m_interact;

    private void Update()
    {
        Camera camera = CameraToUse;
        if (camera == null)
        {
            // Falls back to the compositor camera; CameraCompositor.Instance must exist here.
            camera = CameraCompositor.Instance.MainCamera;
        }
        if (camera == null)
        {
            return;
        }

        // Only touches with index 0 start or finish a click.
        int playerID = 0;

        TouchInfo[] touchInfo = BRIBERO.Input.ComputeTouchInfo();

        //Loop through all touches
        for (int touchIndex = 0; touchIndex < touchInfo.Length; touchIndex++)
        {
            Vector3 position = touchInfo[touchIndex].Position;
            //Adjust for other resolutions
            position = new Vector3((position.x / Screen.width)*camera.pixelWidth, (position.y / Screen.height)*camera.pixelHeight);
            
            // Undecided and NotSwipe both count as taps; only a decided swipe cancels the release.
            bool isSwipe = touchInfo[touchIndex].SwipePhase != TouchInfo.SwipePhaseEnum.NotSwipe
                            && touchInfo[touchIndex].SwipePhase != TouchInfo.SwipePhaseEnum.Undecided;
            
            //Check if we have a new touch...
            if (touchInfo[touchIndex].Phase == TouchPhase.Began && camera != null && touchInfo[touchIndex].Index == playerID)
            {
                //Depending on camera settings, you may only want to accept touches
                //on particular parts of the screen. In this case we'd have to handle
                //the UI click at a different point (eg in Update for UI objects)
                
                if (EventSystem.current != null && !EventSystem.current.IsPointerOverGameObject(playerID)
                    && CameraCompositor.Instance.GetBlockingDimmer() == null)
                {
                    //Tell the camera to match the position to its viewport space, and use that
                    //position to generate a "ray" pointing into the screen
                    Ray ray = camera.ScreenPointToRay(position);
                    
                    //Does the ray intersect any objects which have a coliider?
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit))
                    {
                        //Get the InteractableObject of whatever object that was clicked
                        InteractableObject interact = hit.transform.gameObject.GetComponent<InteractableObject>();
                        
                        //As long as it wasn't null, perform the click action
                        if (interact)
                        {
                            // m_clickedObject is written but never read here.
                            m_clickedObject = hit.transform.gameObject;
                            m_interact = interact;
                        }
                    }
                }
            }
            else if (touchInfo[touchIndex].Phase == TouchPhase.Ended && touchInfo[touchIndex].Index == playerID && !isSwipe)
            {
                if (m_interact != null && camera != null
                    && EventSystem.current != null && !EventSystem.current.IsPointerOverGameObject(playerID)
                    && CameraCompositor.Instance.GetBlockingDimmer() == null)
                {
                    //Tell the camera to match the position to its viewport space, and use that
                    //position to generate a "ray" pointing into the screen
                    Ray ray = camera.ScreenPointToRay(position);
                    
                    //Does the ray intersect any objects which have a coliider?
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit))
                    {
                        //Get the InteractableObject of whatever object that was clicked
                        InteractableObject interact = hit.transform.gameObject.GetComponent<InteractableObject>();
                        
                        //As long as it wasn't null, perform the click action
                        if (interact == m_interact)
                        {
                            // Requires the release ray to hit the same component that was pressed.
                            interact.WasClicked(playerID);
                        }
                    }
                }
                // Any release by this player clears the press, whether or not the click fired.
                m_interact = null;
            }
            else if (m_interact != null)
            {
                RaycastHit hit;
                Ray ray = camera.ScreenPointToRay(position);
                //Does the ray intersect any objects which have a coliider?
                if (Physics.Raycast(ray, out hit))
                {
                    InteractableObject interact = hit.transform.gameObject.GetComponent<InteractableObject>();
                    if (interact != m_interact)
                    {
                        m_interact = null;
                    }
                }
            }
        }
    }
}
