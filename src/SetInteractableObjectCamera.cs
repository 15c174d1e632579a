/*
 * Sets the camera that UIClickDetection uses, through a static property shared by all callers.
 */
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class SetInteractableObjectCamera : MonoBehaviour
{
    public void SetCamera(Camera camera) 
    {
        UIClickDetection.CameraToUse = camera;
    }
}
