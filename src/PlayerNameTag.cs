/*
 * Supplies the player name to text-variable callbacks. playerNameCallBack falls back to the saved
 * name and then "You" when the profile name is empty, while I2ProfileUserName appends the profile
 * name unchanged.
 */
using UnityEngine;
using Zenject;

public class PlayerNameTag: MonoBehaviour
{
	[Inject]
    private PlayerProfile m_playerProfile;
    
	public void playerNameCallBack(string variable, System.Text.StringBuilder builder)
	{
		if (string.IsNullOrEmpty(m_playerProfile.PlayerName))
		{
			builder.Append(PlayerPrefs.GetString("PlayerName", "You"));
		}
		else
		{
			builder.Append(m_playerProfile.PlayerName);
		}
	}

	public void I2ProfileUserName(string variable, System.Text.StringBuilder builder) 
    {
		builder.Append(m_playerProfile.PlayerName);
	}
}
