using UnityEngine;

public class AlertButton : MonoBehaviour {
	public string Title;    
	public string Message;       
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Marks the game as booted and fills the popup text from the POPUP_APPLE key, leaving the
	/// title empty.
	/// </summary>
	public void AlertMessage(){
		GameManager.Instance.GameBooted = true;
		this.Message = DynamicLocalize.Translate("POPUP_APPLE", null);
		this.Title = string.Empty;
	}
}
