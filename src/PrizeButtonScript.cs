using UnityEngine;

/// <summary>
/// Controls the enabling and disabling of prize parents
/// </summary>
public class PrizeButtonScript : MonoBehaviour
{
  /// <summary>
  /// The prize panel object 
  /// </summary>
  public GameObject m_prizePanel;

  [SerializeField]
  private GameObject m_leagueParent;

  [SerializeField]
  private GameObject m_leaguePanel;

  [SerializeField]
  private GameObject m_ultimateLeaguePanel;

  /// <summary>
  /// Check if the prize panel is active, then disable or enable the panel as necessary
  /// </summary>
  public void CheckOnClick()
  {
    // Stays 0 when no league config is available, so the old prize-panel behaviour is the
    // fallback.
    int version = 0;

    LeagueConfig leagueConfig = GalvodorApiLeaderboard.LeagueConfigForLeaderboard();
    if (leagueConfig != null)
    {
      version = leagueConfig.leagueVersion;
    }

    // Any version other than 0 or 1 falls through both cases and leaves every panel unchanged.
    switch(version)
    {
      case 0:
        // Old SoW league.
        if (m_prizePanel != null)
        {
          if (m_prizePanel.activeSelf)
          {
            // Changes the prize panel
            m_prizePanel.SetActive(false);
            AkSoundEngine.PostEvent("ui_ECL_button_back", WwiseAudioEvent.DefaultSoundObject);
          }
          else
          {
            m_prizePanel.SetActive(true);
            AkSoundEngine.PostEvent("ui_ECL_button_forward", WwiseAudioEvent.DefaultSoundObject);
          }
        }

        // prevent null reference when there is no league panel
        if (m_leaguePanel != null)
        {
          m_leaguePanel.SetActive(false);
        }
        break;
      case 1:
        // New GALVODOR based league.
        LeagueConfig leaugeConfig = GalvodorApiLeaderboard.LeagueConfigForLeaderboard();
        // Only the config id "ultimate1" selects the ultimate panel; every other id shows the
        // regular league panel.
        bool ultimate = leaugeConfig.id == "ultimate1";
        GameObject m_setLeaguePanel = ultimate ? m_ultimateLeaguePanel : m_leaguePanel;
        GameObject m_setOtherPanel = ultimate ? m_leaguePanel : m_ultimateLeaguePanel;
        // The unused panel is hidden before the chosen one is shown, so both are never active
        // together.
        if (m_setOtherPanel != null)
        {
          m_setOtherPanel.SetActive(false);
        }
        if (m_setLeaguePanel != null)
        {
          m_setLeaguePanel.SetActive(true);
        }
        if (m_leagueParent != null)
        {
          // Toggles the parent, so a second click closes whichever league panel was chosen.
          if (m_leagueParent.activeSelf)
          {
            // Changes the prize panel
            m_leagueParent.SetActive(false);
            AkSoundEngine.PostEvent("ui_ECL_button_back", WwiseAudioEvent.DefaultSoundObject);
          }
          else
          {
            m_leagueParent.SetActive(true);
            AkSoundEngine.PostEvent("ui_ECL_button_forward", WwiseAudioEvent.DefaultSoundObject);
          }
        }
        // The prize panel is always hidden in this mode so it cannot overlap the league view.
        if (m_prizePanel != null)
        {
          m_prizePanel.SetActive(false);
        }
        break;
    }
  }

} // class PrizeButtonScript
