using UnityEngine.EventSystems;
using UnityEngine.Scripting;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// This script is to be attached to each emoji object visible to player.
/// </summary>

public class EmojiObject : MonoBehaviour
{
	/// <summary>
	/// A clickable emoji that counts down its own lifetime and reports its index when clicked.
	/// </summary>
	public GameObject m_EmojiIcon;
	public MidWeekScreenScript MWScreen;

	[HideInInspector]
	public int m_EmojiIndex;
	[HideInInspector]
	public float m_lifetime;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Lifetime keeps decreasing below zero. Nothing here removes the object.
		m_lifetime -= Time.deltaTime;
	}

	/// <summary>
	/// Called OnClick.
	/// Set emoji button clickable to false.
	/// Register a click with midweekscreenscript.
	/// </summary>
	public void RegisterClick()
	{
		// The button is disabled before reporting, so each emoji counts once.
		GetComponent<Button>().interactable = false;
		MWScreen.RegisterEmojiClick( m_EmojiIndex );
	}
}
