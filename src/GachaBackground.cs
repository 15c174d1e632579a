/*
 * Shows one configured background image, chosen by gacha box type or by dress rarity, and hides
 * the others. Start caches each entry's Image and its inspector colour. SetBoxBackground and
 * SetDressBackground look up the matching entry, falling back to a configured default, and hand it
 * to SetBackground. SetBackground either swaps instantly or fades the new image in over m_swapTime
 * on top of the old one. m_currentBackground is the shared state: TurnOffExcept hides every entry
 * other than it and the incoming one, and FadeOut fades it out and clears it. Start must run
 * before any switch, because the switches use the cached Image.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using Object = UnityEngine.Object;

public class GachaBackground : MonoBehaviour
{
    /// <summary>
    /// Inspector pairing of a gacha type with its background; the lookup uses the first entry whose
    /// type matches.
    /// </summary>
    [Serializable]
    public class GachaBoxBackground
    {
        public GachaType m_type;
        public GachaBackground.Background m_background;
    }

    /// <summary>
    /// Inspector pairing of a dress rarity with its background; the lookup uses the first entry
    /// whose rarity matches.
    /// </summary>
    [Serializable]
    public class GachaDressBackground
    {
        public ItemRarity m_rarity;
        public GachaBackground.Background m_background;
    }

    /// <summary>
    /// m_image and m_originalColour are filled by GrabInitialState at Start rather than in the
    /// inspector, which is why they are hidden there.
    /// </summary>
    [Serializable]
    public class Background
    {
        public GameObject m_rootObject;

        [HideInInspector]
        public Image m_image;
        [HideInInspector]
        public Color m_originalColour;
    }

    [SerializeField]
    GachaBoxBackground[] m_boxBackgrounds;
    [SerializeField]
    GachaDressBackground[] m_dressBackgrounds;

    /// <summary>
    /// Fallback used when no entry matches the requested gacha type; if the fallback has no entry
    /// either, nothing changes.
    /// </summary>
    [SerializeField]
    GachaType m_defaultBox;

    [SerializeField]
    ItemRarity m_defaultDress;

    /// <summary>
    /// Duration in seconds passed to CrossFadeAlpha for both fade-in and fade-out.
    /// </summary>
    [SerializeField]
    float m_swapTime;

    /// <summary>
    /// Background last chosen, compared by root object. It is null before the first switch and
    /// after FadeOut.
    /// </summary>
    Background m_currentBackground;
    float m_elapsedTime;



    void Start()
    {
        if (null != m_boxBackgrounds)
        {
            for (int i = 0; i < m_boxBackgrounds.Length; ++i)
            {
                GrabInitialState(m_boxBackgrounds[i].m_background);
            }
        }

        for (int i = 0; i < m_dressBackgrounds.Length; ++i)
        {
            GrabInitialState(m_dressBackgrounds[i].m_background);
        }
    }

    void GrabInitialState(Background background)
    {
        background.m_image = background.m_rootObject.GetComponent<Image>();
        // The alpha of this colour is the target the fade-in later ramps up to, so it must be read
        // before any fade changes the image.
        background.m_originalColour = background.m_image.color;
    }

    public void SetBoxBackground(GachaType gachaType, bool instant = false)
    {
        if (null == m_boxBackgrounds || 0 == m_boxBackgrounds.Length)
        {
            return;
        }

        for (int i = 0; i < m_boxBackgrounds.Length; ++i)
        {
            if (gachaType == m_boxBackgrounds[i].m_type)
            {
                SetBackground(m_boxBackgrounds[i].m_background, instant);
                return;
            }
        }

        // The fallback is tried only once; the inequality check stops the recursion when the
        // default type itself has no entry.
        if (gachaType != m_defaultBox)
        {
            SetBoxBackground(m_defaultBox, instant);
        }
    }

    public void SetDressBackground(ItemRarity rarity, bool instant = false)
    {
        for (int i = 0; i < m_dressBackgrounds.Length; ++i)
        {
            if (rarity == m_dressBackgrounds[i].m_rarity)
            {
                SetBackground(m_dressBackgrounds[i].m_background, instant);
                return;
            }
        }

        if (rarity != m_defaultDress)
        {
            SetDressBackground(m_defaultDress, instant);
        }
    }

    public void TurnOff()
    {
        TurnOffExcept(null, null);
    }

    public void FadeOut()
    {
        // Hides every background except the current one, so that it alone fades out.
        TurnOffExcept(m_currentBackground, null);

        if (null != m_currentBackground)
        {
            // The faded image stays active but transparent; once m_currentBackground is cleared,
            // the next SetBackground call deactivates it through TurnOffExcept.
            m_currentBackground.m_image.CrossFadeAlpha(0.0f, m_swapTime, false);
        }

        m_currentBackground = null;
    }

    void SetBackground(Background newBackground, bool instant)
    {
        // Selecting the background already shown only re-activates it, so a fade already in
        // progress is not restarted.
        if ( (null != m_currentBackground) &&
            (newBackground.m_rootObject == m_currentBackground.m_rootObject) )
        {
            m_currentBackground.m_rootObject.SetActive(true);
            return;
        }

        // Leaves only the outgoing and incoming backgrounds active, so a fade always runs between
        // exactly these two.
        TurnOffExcept(m_currentBackground, newBackground);

        if (instant)
        {
            if (null != m_currentBackground)
            {
                m_currentBackground.m_rootObject.SetActive(false);
            }
            newBackground.m_rootObject.SetActive(true);

            m_currentBackground = newBackground;
        }
        else
        {
            if (null != m_currentBackground)
            {
                // Moving the old background to the first sibling draws it behind the new one, so
                // the new image fades in over it. Its colour is also reset to the cached original.
                m_currentBackground.m_rootObject.transform.SetAsFirstSibling();
                m_currentBackground.m_image.color = m_currentBackground.m_originalColour;
            }

            // Starts the new image at zero canvas alpha, so CrossFadeAlpha ramps it up to its
            // original alpha. For example, an original alpha of 0.8 goes from 0 to 0.8 over
            // m_swapTime.
            newBackground.m_image.canvasRenderer.SetAlpha(0.0f);
            newBackground.m_rootObject.SetActive(true);
            newBackground.m_image.CrossFadeAlpha(newBackground.m_originalColour.a, m_swapTime, false);
            m_currentBackground = newBackground;
        }
    }

    /// <summary>
    /// Deactivates every box and dress background whose root object matches neither argument; a
    /// null argument excludes nothing. Because the comparison is by root object, two entries
    /// sharing one GameObject count as the same background.
    /// </summary>
    void TurnOffExcept(Background currentBackground, Background newBackground)
    {
        if (null != m_boxBackgrounds)
        {
            for (int i = 0; i < m_boxBackgrounds.Length; ++i)
            {
                if ( (null == currentBackground) ||
                    (m_boxBackgrounds[i].m_background.m_rootObject != currentBackground.m_rootObject) )
                {
                    if ( (null == newBackground) ||
                        (m_boxBackgrounds[i].m_background.m_rootObject != newBackground.m_rootObject) )
                    {
                        m_boxBackgrounds[i].m_background.m_rootObject.SetActive(false);
                    }
                }
            }
        }

        for (int i = 0; i < m_dressBackgrounds.Length; ++i)
        {
            if ( (null == currentBackground) ||
                (m_dressBackgrounds[i].m_background.m_rootObject != currentBackground.m_rootObject) )
            {
                if ( (null == newBackground) ||
                    (m_dressBackgrounds[i].m_background.m_rootObject != newBackground.m_rootObject) )
                {
                    m_dressBackgrounds[i].m_background.m_rootObject.SetActive(false);
                }
            }
        }
    }
}
