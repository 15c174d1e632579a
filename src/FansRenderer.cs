/*
 * Displays the player's fan total and rank progress on optional texts and a meter bar. Values come
 * from the injected PlayerProfile and the FansManager singleton. Start renders once, and Update
 * renders again only when the rank index or fan count differs from the pair saved by the last
 * render. While FansManager.Instance is null nothing renders, and the saved pair stays at its
 * starting value of -1.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class FansRenderer : MonoBehaviour
{
    public Text m_fansTotalCountText = null;
    public Text m_fansCountText = null;
    public Text m_fansRankText = null;
    public Text m_fansNextRankText = null;
    public Text m_fansFractionText = null;
    public Text m_fansInRankText = null;
    public Image m_fansRankMeter = null;

    [Inject] private PlayerProfile m_playerProfile = null;

    /// <summary>
    /// Overwritten only by a completed render, so Update keeps comparing against these until a
    /// manager exists.
    /// </summary>
    private int m_lastRank = -1;
    private long m_lastFans = -1;

    // Use this for initialization
    void Start()
    {
        RenderToObjects();
    }
	
	// Update is called once per frame
	void Update ()
    {
		// Skips the frame while the manager is missing, since the comparison below reads from it.
		if (FansManager.Instance == null)
		{
			return;
		}
		if (m_lastRank != FansManager.Instance.GetCurrentRank().m_index 
            || m_lastFans != m_playerProfile.Fans)
        {
            RenderToObjects();
        }	
	}

    void RenderToObjects()
    {
        if (FansManager.Instance == null)
        {
            return;
        }

        long totalFans = m_playerProfile.Fans;
        long fansTillNextRank = FansManager.Instance.GetFansTillNextRank();
        FansManager.Rank currentRank = FansManager.Instance.GetCurrentRank();
        float fansFraction = FansManager.Instance.GetFansFraction();
        // Fans earned since entering the current rank, capped at the rank's span. For example,
        // starting fans 1,000, span 500 and a total of 1,700 give 700, which is capped to 500.
        long fansInRank = totalFans - currentRank.m_startingFans;

        if(fansInRank > currentRank.m_fansTillNextRank)
        {
            fansInRank = currentRank.m_fansTillNextRank;
        }
        
        if(m_fansRankMeter != null)
        {
            // The meter fills by scaling the x axis by the manager's fraction, so the image's
            // pivot decides which side it grows from.
            m_fansRankMeter.transform.localScale = new Vector3(fansFraction, 1, 1);
        }

        if(m_fansRankText != null)
        {
            // Ranks are shown one-based, so index 0 displays as "1".
            m_fansRankText.text = (currentRank.m_index + 1).ToString();
        }

        if (m_fansNextRankText != null)
        {
            // Shows next index, could exceed current ranks.
            m_fansNextRankText.text = (currentRank.m_index + 2).ToString();
        }

        if (m_fansTotalCountText != null)
        {
            // "N0" prints group separators and no decimals in the current culture; 12345 becomes
            // "12,345" in English cultures.
            m_fansTotalCountText.text = totalFans.ToString("N0");
        }

        if(m_fansCountText != null)
        {
            m_fansCountText.text = fansInRank.ToString("N0");
        }

        if(m_fansInRankText != null)
        {
            // This text shows the manager's remaining-fans figure, not the clamped in-rank count.
            m_fansInRankText.text = fansTillNextRank.ToString("N0");
        }

        // keep track of rendering values to prevent unnecessary rendering calls
        m_lastRank = currentRank.m_index;
        m_lastFans = totalFans;
    }

}
