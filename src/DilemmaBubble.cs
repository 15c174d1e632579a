/*
 * Chat bubble for a dilemma exchange: it shows a message and portrait for the other speaker, or a
 * teletyped message for the player, and keeps its layout height matched to the message each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DilemmaBubble : MonoBehaviour 
{
	[SerializeField]
	private	Text		m_message;
	[SerializeField]
	private	Image		m_picture;
	
	public void SetupPro(string message, Sprite proPic)
	{
		m_message.text = message;
		m_picture.sprite = proPic;
	}
	
	public void SetupPlayer(string message)
	{
		m_message.text = message;
		TeleTypeText tTTText = m_message.gameObject.GetComponent<TeleTypeText>();
		tTTText.SetTextAlign(false);
		tTTText.Prepare();
	}
	
	public void SetupLoading(Sprite proPic)
	{
		m_picture.sprite = proPic;	
	}

	void Update () 
	{
		if (m_message != null)
		{
			Vector2 rectSize = m_message.gameObject.GetComponent<RectTransform>().sizeDelta;
			// Writes minHeight only when it differs, so the bubble follows the text height as it
			// changes.
			if (rectSize.y != gameObject.GetComponent<LayoutElement>().minHeight)
			{
				gameObject.GetComponent<LayoutElement>().minHeight = m_message.gameObject.GetComponent<RectTransform>().sizeDelta.y;
			}

		}
	}
}
