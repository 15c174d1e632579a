using UnityEngine;
    
/// <summary>
/// Both cameras are found by name or tag at Start, so they must exist by then.
/// </summary>
public class HideMainCameraEnvironment : MonoBehaviour {
        private GameObject m_mainCamera; // Reference the player's main camera object
        private GameObject m_UICamera; // Reference the UI camera object

        		// Use this for initialization
		void  Start ()
		{
            m_mainCamera = GameObject.Find("Main Camera Environment");
            m_UICamera = GameObject.FindGameObjectWithTag("UI_Camera");
        }
		
		public void HideCamera()
		{
              // Hide and Show always toggle both cameras together.
              m_mainCamera.SetActive(false);
            m_UICamera.SetActive(false);
        }

		public void ShowCamera()
		{
            m_mainCamera.SetActive(true);
            m_UICamera.SetActive(true);
        }
}
