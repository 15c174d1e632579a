using UnityEngine;
using UnityEngine.UI;

//this class routes the device back key to the highest priority back button and provides a method to quit the game
public class HardwareBackButton : MonoBehaviour 
{

	//used OnUpdate method check if the hardButton of the device is pressed or not
	void Update()
	{
		
		// Every instance runs Update, and the static frame check lets only the first one each
		// frame handle the key.
		int FrameCount = Time.frameCount;
		
		if( FrameCount!= m_frameCount )
		{
			m_frameCount = FrameCount;

			if( Input.GetKeyDown( KeyCode.Escape ) )
			{
				int bestPriority = 0;
				Button button = null;
				HardwareBackButton[] buttons = GameObject.FindObjectsOfType<HardwareBackButton>();

				foreach( HardwareBackButton hb in buttons )
				{
					// enabled and active
					if( hb.isActiveAndEnabled ) {
						GameObject go = hb.gameObject;
						if( go.activeInHierarchy ) {
							// check if no candidate, or higher priority
							if( button == null || hb.priority >= bestPriority ) {
								button = go.GetComponent<Button>();
								bestPriority = hb.priority;
							}
						}
					}
				}

				// During FTUE the back key is ignored completely.
				if (button != null && FtueStoreState.IsInFTUE() == false) {
					button.onClick.Invoke();
				}
			}
		}
	}
	



	//Method to quite the game and close the App
	public void QuitGame()
	{
		Application.Quit();
	}


	/// <summary>
	/// Higher numbers win, and the range is -10 to 10.
	/// </summary>
	[Range(-10,10)]
	public int priority = 0;


	/// <summary>
	/// Static, so it is shared by all instances.
	/// </summary>
	private static int m_frameCount = -1;

}
