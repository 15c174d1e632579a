/*
 * Picks a localized line for the pro dancer's text from the first message pool whose condition
 * holds, then stores the current time as the last meeting time. Pools are tried in a fixed
 * priority order, and null or empty pools are skipped. Start and ChangeText both run the same
 * selection.
 */
using FullInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using BRIBERO;

public class ProdancerFeedBackScript : BaseBehavior
{
  public Text m_text;
  public I2Tags m_I2Tags;
  public string[] m_randomList;
  public string[] m_longAbsence;
  public string[] m_secondSessionToday;
  public string[] m_dressRehearsal;
  public string[] m_NoDressRehearsal;
  public string[] m_liveShowAvailable;

  [Inject]
  private PlayerProfile m_playerProfile;

  private void Start()
  {
    Populate(m_text, m_I2Tags);
  }

  public void ChangeText()
  {
    Populate(m_text, m_I2Tags);
  }

  public virtual void Populate(Text m_text, I2Tags tags)
  {
    // Live show lines come first whenever a show is available on a full dance show day.
    if(m_liveShowAvailable != null && m_liveShowAvailable.Length != 0 &&
      m_playerProfile.ShowAvailable && GameManager.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceShow)
    {
      m_text.text = DynamicLocalize.Translate(m_liveShowAvailable[Random.Range(0, m_liveShowAvailable.Length)], tags);
    }
    else if (m_longAbsence != null && 
      m_longAbsence.Length != 0 && 
      System.DateTime.UtcNow.GetUnixTimestamp() - m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer > 604800 &&
      m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer != 0)
    {
      // Long absence means more than 604800 seconds (seven days) since the last meeting; a stored
      // zero is excluded.
      m_text.text = DynamicLocalize.Translate(m_longAbsence[Random.Range(0, m_longAbsence.Length)], tags);
    }
    else if (m_secondSessionToday != null && 
      m_secondSessionToday.Length != 0 && 
      m_playerProfile.AnalyticsInfo.sessionEndTime - BootstrapScript.SessionStartTime.Subtract(BRIBERO.Utilities.UnixTimestampZeroDateTime).TotalSeconds < 86400d &&
      m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer != 0 &&
      System.DateTime.UtcNow.GetUnixTimestamp() - m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer > 21600)
    {
      // The previous session ended less than 86400 seconds (one day) before this session started,
      // and more than 21600 seconds have passed since the last meeting.
      m_text.text = DynamicLocalize.Translate(m_secondSessionToday[Random.Range(0, m_secondSessionToday.Length)], tags);
    }
    else if (m_dressRehearsal != null && m_dressRehearsal.Length != 0 && GameManager.Instance.DressRehearsalAvailable)
    {
      m_text.text = DynamicLocalize.Translate(m_dressRehearsal[Random.Range(0, m_dressRehearsal.Length)], tags);
    }
    else if (m_NoDressRehearsal != null && m_NoDressRehearsal.Length != 0 && !GameManager.Instance.DressRehearsalAvailable)
    {
      m_text.text = DynamicLocalize.Translate(m_NoDressRehearsal[Random.Range(0, m_NoDressRehearsal.Length)], tags);
    }
    else if (m_randomList != null && m_randomList.Length != 0)
    {
      m_text.text = DynamicLocalize.Translate(m_randomList[Random.Range(0, m_randomList.Length)], tags);
    }
    else
    {
      // With every pool empty or skipped, the label's current text is used as the term and
      // translated in place.
      m_text.text = DynamicLocalize.Translate(m_text.text, tags);
    }
    // This is stamped after the choice, so the time checks above measure the gap before this call;
    // an immediate ChangeText then fails both time gap checks.
    m_playerProfile.AnalyticsInfo.lastTimeMeetProdancer = System.DateTime.UtcNow.GetUnixTimestamp();
  }
}
