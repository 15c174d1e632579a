/*
 * Runs a sign-in toggle button. The label is refreshed from the social user's authenticated state,
 * and a click signs out of Play Games or starts the social manager's sign-in.
 */
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using BRIBERO;


//Script attached to the 'Log Off' button on the Options Menu 
public class GooglePlayOptionsMenu : MonoBehaviour 
{

	[Zenject.Inject]
	private SocialManager m_socialManager;

	[Tooltip("Text box to display login/log out")]
	[SerializeField]
	private UnityEngine.UI.Text m_text;

	private void OnEnable()
	{

		SetText();
	}

	private void SetText()
	{

		m_text.text = DynamicLocalize.Translate(Social.localUser.authenticated ? "BUTTON_LOG_OUT" : "BUTTON_LOG_IN");

	}

	/// <summary>
	/// This refresh runs every frame, so the label catches up with sign-in changes that finish
	/// after the click.
	/// </summary>
	private void Update()
	{

		SetText();
	}

	public void OnClick()
	{
		if (Social.localUser.authenticated)
		{

			var playGames = Social.Active as PlayGamesPlatform;
			playGames.SignOut();
			SetText();
		} else
		{

			m_socialManager.Initialise();
			SetText();


		}
	}

}
