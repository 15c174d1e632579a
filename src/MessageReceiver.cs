/*
 * On enable, shows any non-empty stored profile message in the popup, then clears the stored
 * message.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using Zenject;
using BRIBERO;

public class MessageReceiver : MonoBehaviour
{
	[Inject]
	private PlayerProfile m_playerProfile;
	
	[SerializeField]
	private GameObject m_popup;
	
	[SerializeField]
	private Text m_text;
	
	private void OnEnable()
	{
		if( !string.IsNullOrEmpty( m_playerProfile.KV.Message ) )
		{
			m_text.text = m_playerProfile.KV.Message;
			m_popup.SetActive( true );
			Dictionary<string, object> messageClear = new Dictionary<string, object>() { { "Message", string.Empty } };
			// The clearing coroutine runs on the OffNodeCoroutine singleton, so disabling this
			// object does not stop it.
			Singleton<OffNodeCoroutine>.Instance.StartCoroutine( m_playerProfile.UpdateKVs( null, null, messageClear ) );
		}
	}
}
