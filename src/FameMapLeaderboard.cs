/*
 * Displays one leaderboard entry: a fan total, a position number with a gold, silver or bronze
 * outline and tint for the top three, a profile sprite, and a stored count that is handed to the
 * FameMap when the entry is clicked. The fan and position setters write to the UI only when the
 * value differs from the cached one. Because of that, a first call with 0 matches the field
 * default and leaves the scene's text as it was.
 */
using UnityEngine;
using UnityEngine.UI;

public class FameMapLeaderboard : MonoBehaviour
{
    public Color32 goldOut = new Color32(255, 230, 0, 255);
    public Color32 goldIn = new Color32(211, 192, 0, 255);
    public Color32 silverOut = new Color32(155, 155, 155, 255);
    public Color32 silverIn = new Color32(155, 155, 155, 255);
    public Color32 bronzeOut = new Color32(255, 147, 104, 255);
    public Color32 bronzeIn = new Color32(189, 110, 79, 255);

    private long fans;
    private int leaderboardPosition;
    /// <summary>
    /// Stays -1 until SetCount is called, and MoveToClicked passes whatever is stored here to
    /// SnapToClicked.
    /// </summary>
    private int fbFriendCount = -1;

    [SerializeField] private Text fansText;
    [SerializeField] private Text leaderboardPositionText;
    [SerializeField] private Image leaderboardPositionImage;
    [SerializeField] private Image friendImage;
    private FameMap m_fameMap;

    public void SetFans(long currentFans)
    {
        if (fans != currentFans)
        {
            fans = currentFans;
            fansText.text = FormatFans(currentFans);
        }
    }

    public void SetPosition(int currentPosition)
    {
        if (leaderboardPosition != currentPosition)
        {
            leaderboardPosition = currentPosition;

            leaderboardPositionText.text = leaderboardPosition.ToString();

            // Only positions 1 to 3 touch the Outline and the position image; any other position
            // changes only the number text.
            if (leaderboardPosition == 1)
            {
                GetComponent<Outline>().enabled = true;

                GetComponent<Outline>().effectColor = goldOut;
                leaderboardPositionImage.color = goldIn;
            }
            else if (leaderboardPosition == 2)
            {
                GetComponent<Outline>().enabled = true;
                GetComponent<Outline>().effectColor = silverOut;
                leaderboardPositionImage.color = silverIn;
            }
            else if (leaderboardPosition == 3)
            {
                GetComponent<Outline>().enabled = true;
                GetComponent<Outline>().effectColor = bronzeOut;
                leaderboardPositionImage.color = bronzeIn;
            }
        }
    }

    public void SetImage(Sprite profilePicture)
    {
        if (profilePicture != null)
        {
            friendImage.sprite = profilePicture;
        }
    }
   
    public void SetCount(int count)
    {
        fbFriendCount = count;
    }

    public void MoveToClicked()
    {
        // The FameMap is found by scene search once and then cached; if none exists, the click
        // does nothing.
        if (m_fameMap == null)
        {
            m_fameMap = FindObjectOfType<FameMap>();
        }

        if (m_fameMap != null)
        {
            m_fameMap.SnapToClicked(fbFriendCount);
        }
    }

    /// <summary>
    /// Values under 100000 print in full. From 100000 to 999999 they are cut to whole thousands,
    /// e.g. 254999 / 1000 = 254 gives "254k". In the custom formats, each comma before the point
    /// scales by 1000, so 1234567 gives "1.23m" and 2500000000 gives "2.50b".
    /// </summary>
    private string FormatFans(long fans)
    {
        if (fans < 100000)
            return fans.ToString();
        if (fans < 1000000)
        {
            long fixedPoint = fans / 1000;
            return string.Format("{0}k", fixedPoint);
        }
        if (fans < 1000000000)
            return string.Format("{0:#,,.00}m", fans);
        return string.Format("{0:#,,,.00}b", fans);
    }
}
