/*
 * Holds the widget references for one message row, which SocialMediaUI fills in and whose heights
 * it reads.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageUIAdapter : MonoBehaviour 
{
	public Image m_avatar;
	public Text m_username;
	public Text m_tag;
	public Text m_date;
	public UI.Sources.TextWithIcon m_contents;
	public GameObject m_verifiedUserObj;
	public GameObject m_newMessageIconObj;

	public GameObject m_panel;
}
