/*
 * Marks one rank on the fame map. Its Image shows the locked sprite until the rank is passed, then
 * the rank's sprite from FansManager; it hides entirely for ranks whose info says not to show in
 * the map. SetForRank binds the rank index and SetBeenPassed switches the state. The I2 methods
 * append the rank name or the fans still needed into a StringBuilder supplied by the caller. A
 * click on a locked rank toggles its child info popup.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class FameMapRank : MonoBehaviour, IFameMapItem
{
    [Inject]
    private PlayerProfile m_playerProfile;
    public PlayerProfile PlayerProfile
    {
        get
        {
            return m_playerProfile;
        }
        set
        {
            m_playerProfile = value;
        }
    }

    public Sprite m_rankLocked;

    private bool m_passed;

    /// <summary>
    /// Stays -1 until SetForRank binds a rank; SetForRank ignores repeats of the current index.
    /// </summary>
    private int m_rankIndex = -1;
    public FameMapStep StepMarker { get; set; }

    public readonly List<RewardItem> Rewards = new List<RewardItem>();

    public void I2GetRankName(string m_placeholder, StringBuilder m_stringBuilder)
    {
        m_stringBuilder.Append(FansManager.Instance.GetRankInfo(m_rankIndex).m_name);
    }

    private void Awake()
    {
        if (m_rankLocked != null)
            GetComponent<Image>().sprite = m_rankLocked;
    }

    private string FormatFans(long fans)
    {
        if (fans < 100000)
            return fans.ToString();
        if (fans < 1000000)
        {
            long fixedPoint = fans / 1000;
            return string.Format("{0}k", fixedPoint);
        }
        else if (fans < 1000000000)
            return string.Format("{0:#,,.00}m", fans);

        return string.Format("{0:#,,,.00}b", fans);
    }
    public void I2GetMissingFans(string m_placeholder, StringBuilder m_stringBuilder)
    {
        FansManager.Rank fansTarget = FansManager.Instance.GetRankInfo(m_rankIndex);
        // Fans still needed are the rank's starting fans minus the player's, floored at 0. For
        // example, 500000 - 420000 = 80000, printed in full as "80000"; a player already past the
        // rank gets "0".
        long fansMissing = fansTarget.m_startingFans - m_playerProfile.Fans;
        string fansMissingString = FormatFans(fansMissing >= 0 ? fansMissing : 0);
        m_stringBuilder.Append(fansMissingString);
    }
    public int GetRankIndex()
    {
        return m_rankIndex;
    }

    public void SetForRank(int rankIndex)
    {
        if (rankIndex != m_rankIndex)
        {
            m_rankIndex = rankIndex;
            if (FansManager.Instance.GetRankInfo(m_rankIndex).m_ShowSpriteInMap)
            {
                // A rank bound before it is passed keeps the locked sprite from Awake until
                // SetBeenPassed(true, ...) swaps it.
                if (m_passed)
                {
                    Sprite sprite = FansManager.Instance.GetRankInfo(rankIndex).m_sprite;
                    GetComponent<Image>().sprite = sprite;
                }
            }
            else
            {
                GetComponent<Image>().enabled = false;
            }
        }
    }

    public void SetBeenPassed(bool passed, bool force)
    {
        // Runs only on a real change of state, so a repeated call neither resets the sprite nor
        // replays the sound.
        if (passed != m_passed)
        {
            if (FansManager.Instance.GetRankInfo(m_rankIndex).m_ShowSpriteInMap)
            {
                if (passed)
                {
                    if (m_rankIndex >= 0)
                    {
                        Sprite sprite = FansManager.Instance.GetRankInfo(m_rankIndex).m_sprite;
                        GetComponent<Image>().sprite = sprite;

                        //trigger sound here instead of webservice callback to time sound to animation
                        if (!force)
                        {
                            // With force the sprite changes silently; otherwise the rank-up sound
                            // plays as the sprite swaps.
                            AkSoundEngine.PostEvent("ui_ECL_fame_rankUp", WwiseAudioEvent.DefaultSoundObject);
                        }
                    }
                }
                else
                {
                    GetComponent<Image>().sprite = m_rankLocked;
                }
            }
            else
            {
                GetComponent<Image>().enabled = false;
            }
            m_passed = passed;
        }
    }

    public void ToggleInfoDisplay()
    {
        if (!m_passed)
        {
            // Passing true includes inactive children, since the popup deactivates itself after
            // closing and would not be found otherwise.
            FameMapRankLockedInfo lockedInfo = GetComponentInChildren<FameMapRankLockedInfo>(true);
            if (lockedInfo != null)
                lockedInfo.Toggle();
        }
    }
}
