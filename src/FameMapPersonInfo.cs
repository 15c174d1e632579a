/*
 * Runs a timed info popup showing a name, a fan total and a rank star. For the local player, the
 * values are read live each frame from the parent FameMap; for a friend, they are fixed values
 * passed to SetupFriend. Update counts a timer down from m_displayDuration, restarting it whenever
 * the player's fan total changes. At zero it fires the Close trigger and deactivates the object
 * once the Close state has played; if Toggle pushes the timer above zero while closing, it fires
 * Open instead. Player mode needs PlayerProfile assigned and a FameMap parent before the object is
 * enabled.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class FameMapPersonInfo : MonoBehaviour
{
    [Inject] private FacebookManager m_facebookManager;
    [SerializeField] private Text m_nameText;
    [SerializeField] private Text m_fansText;
    [SerializeField] private Image m_starImage;

    [SerializeField]
    private string m_fansDisplayFormat;

    [SerializeField]
    private float m_displayDuration;

    [SerializeField]
    private float m_FansDisplayMultiplyer;

    private long m_lastFanCount;
    private bool m_fansChanged;
    private int m_lastRank;
    private bool m_rankChanged;

    private bool m_closing;
    /// <summary>
    /// Starts true. SetupFriend clears it and nothing sets it back, so from then on OnEnable's
    /// player setup and the per-frame fan polling are skipped.
    /// </summary>
    private bool m_isPlayer = true;

    public PlayerProfile PlayerProfile { get; set; }

    private float m_displayTimer;
    private Animator m_anim;
    private FameMap m_fameMap;

    public static readonly string AnimatorCloseString = "Close";
    public static readonly string AnimatorOpenString = "Open";
    private readonly int m_animatorOpenHash = Animator.StringToHash(AnimatorOpenString);
    private readonly int m_animatorCloseHash = Animator.StringToHash(AnimatorCloseString);

    private void Awake()
    {
        m_anim = GetComponent<Animator>();
        // Only player mode reads this FameMap, through GetFans.
        m_fameMap = GetComponentInParent<FameMap>();
    }

    public void SetupFriend(string name, long fans, int rank)
    {
        m_isPlayer = false;

        m_nameText.text = name;
        m_fansText.text = FormatFans(fans);
        // The friend's star comes from FansManager for the given rank and is assigned only when it
        // differs from the current sprite.
        Sprite sprite = FansManager.Instance.GetRankInfo(rank).m_sprite;
        if (sprite != m_starImage.sprite)
        {
            m_starImage.sprite = sprite;
        }
    }

    /// <summary>
    /// A timer at or below zero means the popup is hidden or closing, so the call restarts it and
    /// activates the object if needed, which runs OnEnable. Otherwise, zeroing the timer makes the
    /// next Update begin closing.
    /// </summary>
    public void Toggle()
    {
        if (m_displayTimer <= 0.0f)
        {
            m_displayTimer = m_displayDuration;
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }
        }
        else
        {
            m_displayTimer = 0.0f;
        }
    }

    private long GetFans(out FansManager.Rank rankInfo)
    {
        rankInfo = m_fameMap.CurrentRank;
        long fans = m_fameMap.GetDisplayFans();
        return fans;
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

    private void UpdateFansText()
    {
        FansManager.Rank fansRankInfo;
        long currentFans = GetFans(out fansRankInfo);
        m_fansText.text = FormatFans(currentFans);
        // Recomputed on every call, so it is true only on frames where the total moved; Update
        // uses it to hold the timer at full duration while fans keep changing.
        m_fansChanged = m_lastFanCount != currentFans;
        if (m_fansChanged)
        {
            m_lastFanCount = currentFans;
            m_fansChanged = true;
        }
        // The rank index is compared with the last one seen, so Update swaps the star sprite only
        // after a rank change.
        m_rankChanged = m_lastRank != fansRankInfo.m_index;
        if (m_rankChanged)
        {
            m_lastRank = fansRankInfo.m_index;
        }
    }

    private void UpdateRankImage()
    {
        FansManager.Rank fansRankInfo;
        GetFans(out fansRankInfo);
        Sprite sprite = FansManager.Instance.GetRankInfo(fansRankInfo.m_index).m_sprite;
        if (sprite != m_starImage.sprite)
        {
            m_starImage.sprite = sprite;
        }
    }



    private void Reopen()
    {
        m_closing = false;
        if (m_anim != null)
        {
            m_anim.SetTrigger(m_animatorOpenHash);
        }
        else
        {
            // Without an Animator there is no Close animation to reverse, so reopening just
            // reactivates the object.
            gameObject.SetActive(true);
        }
    }

    private void StartClosing()
    {
        m_closing = true;
        if (m_anim != null)
        {
            m_anim.SetTrigger(m_animatorCloseHash);
        }
        else
        {
            // Without an Animator the object turns off at once, and Update stops running before
            // TryClose is reached.
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// While the animator moves into the Close state and while that state plays the object stays
    /// active, so the close animation can finish first.
    /// </summary>
    private void TryClose()
    {
        if (m_anim != null)
        {
            AnimatorStateInfo stateInfo = m_anim.GetCurrentAnimatorStateInfo(0);
            if (m_anim.IsInTransition(0) || (stateInfo.IsName(AnimatorCloseString) && stateInfo.normalizedTime < 1.0f))
                return;
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        if (m_isPlayer)
        {
            // Zeroing the last values makes the first UpdateFansText after enabling report a
            // change for any non-zero fan count or rank.
            m_lastFanCount = 0L;
            m_lastRank = 0;
            m_nameText.text = PlayerProfile.PlayerName;
            UpdateFansText();
            UpdateRankImage();
            m_displayTimer = m_displayDuration;
            m_closing = false;
        }
    }

    private void OnDisable()
    {
        // A zero timer makes the next Toggle reopen the popup rather than close it.
        m_displayTimer = 0.0f;
    }

    private void Update()
    {
        if (m_isPlayer)
        {
            UpdateFansText();
            if (m_rankChanged)
            {
                UpdateRankImage();
            }
        }
        // Only player mode recomputes this flag each frame; in friend mode the timer simply counts
        // down.
        if (m_fansChanged)
        {
            m_displayTimer = m_displayDuration;
        }
        else
        {
            m_displayTimer -= Time.deltaTime;
        }
        if (m_displayTimer <= 0.0f)
        {
            if (!m_closing)
                StartClosing();
            else
                TryClose();
        }
        else if (m_closing)
            Reopen();
    }
}
