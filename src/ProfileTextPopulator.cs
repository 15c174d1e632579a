/*
 * On start, builds a string from the profile, three PlayerPrefs numbers and a server label, and
 * writes it into any Text or InputField on the same GameObject.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ProfileTextPopulator : MonoBehaviour
{
  [Inject]
  private PlayerProfile m_playerProfile;
  [Inject]
  private GalvodorApiLeaderboard m_galvodorApiLeaderboard;

  private void Start()
  {
    StringBuilder builder = new StringBuilder();
    builder.Append(m_playerProfile.Profile);
    builder.Append("\n");
    builder.Append(PlayerPrefs.GetInt("HarvestTestValidity").ToString());
    // The numbers are appended with no separators, so their digits run together.
    builder.Append(PlayerPrefs.GetInt("HarvestTestShown") + 3);
    builder.Append(PlayerPrefs.GetInt("HarvestTestHarvest") + 5);
    builder.Append("  Production Server\n");

    builder.Append("\n");
    string inputString = builder.ToString();
    Text ourText = gameObject.GetComponent<Text>();
    if(ourText != null)
    {
      ourText.text = inputString;
    }

    InputField input = gameObject.GetComponent<InputField>();
    if(input != null)
    {
      input.text = inputString;
    }
  }
}
