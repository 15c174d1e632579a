using UnityEngine;
using System;

public class TVScreenButtons : MonoBehaviour 
{
	//Email info and SKU info may change so, these options are here so they may be easily changed
	public string m_emailAddress;
	public string m_emailSubject;

	//Allows the user to disable the "Never Again" option in TvScreenButtons based on the amount of times a user has seen the screen. By default, the User needs to see the screen more than four times.
	public void EnableNeverButton(GameObject NeverButton)
	{
		// The Never button appears only from the fifth time the counter reaches more than four;
		// the counter is written elsewhere.
		int gameScreenCounter = PlayerPrefs.GetInt("RATE_GAME_COUNTER", 0);
		
		if(gameScreenCounter > 4)
		{
			NeverButton.SetActive(true);
		}
		else
		{
			NeverButton.SetActive(false);
		}

	}

	public void SendEmail() 
	{
		// The subject is not URL-escaped, so spaces and symbols go into the mailto link as they
		// are.
		string URL = "mailto:" + m_emailAddress + "?subject=" +  m_emailSubject;
		
		SuspendSceneScript.Suspend(URL);

	}

	public void OpenURL(string URL)
	{
		SuspendSceneScript.Suspend(URL);
	}


	/// <summary>
	/// Storing the version marks this build as rated before the store page opens.
	/// </summary>
	public void OpenSKUAppStore()
	{
		PlayerPrefs.SetString("RATED_VERSION", BRIBERO.Singleton<GameManager>.Instance.Version);
		Application.OpenURL(GalvodorApiAdapter.GetURL(URLResource.GAMESTORE));
	}

	public void NeverAskAgain()
	{
		// 99 is an arbitrary number, this is so we never view the screen again.
		PlayerPrefs.SetInt("NEVER_ASK_AGAIN", 99);
	}

	public void OpenFacebook ()
	{
		string URL = "https://www.facebook.com/examplegame/";

		SuspendSceneScript.Suspend(URL);

	}

	public void OpenTwitter ()
	{
		string URL = "https://twitter.com/examplegame";

		SuspendSceneScript.Suspend(URL);

	}

	public void OpenInstagram ()
	{
		string URL = "https://www.instagram.com/examplegame/";

		SuspendSceneScript.Suspend(URL);

	}
}
