/*
 * Dresses and animates the present box shown during a gacha. SwapGachaPresentLevel picks the
 * sprite set whose type list contains the given GachaType, falling back to a default set, and
 * writes its back, front and lid sprites into three renderers. The remaining methods fire Animator
 * triggers by precomputed hashes and do nothing until Start has found the Animator.
 */
using UnityEngine;
using UnityEngine.UI;

public class GachaPresentSwapper : MonoBehaviour
{
    [System.Serializable]
    private class GachaSpriteList
    {
        public GachaType[] m_gachaTypes;

        public Sprite m_lid;
        public Sprite m_back;
        public Sprite m_front;
    }

    /// <summary>
    /// Needs at least three entries: index 0 takes the back, 1 the front and 2 the lid.
    /// </summary>
    [SerializeField] private SpriteRenderer[] m_spriteRenderers;

    [SerializeField] private GachaSpriteList m_default;
    [SerializeField] private GachaSpriteList[] m_boxList;

    private Animator m_presentAnimator;

    private int m_tapOnHash = Animator.StringToHash("TapOn");
    private int m_openBoxHash = Animator.StringToHash("OpenBox");
    private int m_disappearHash = Animator.StringToHash("Disappear");
    private int m_appearHash = Animator.StringToHash("Appear");

    void Start()
    {
        m_presentAnimator = GetComponent<Animator>();
    }

    public void SwapGachaPresentLevel(GachaType type)
    {
        GachaSpriteList boxlist = m_default;

        // The outer loop stops once boxlist is no longer the default, so the first list containing
        // the type wins.
        for(int j = 0; j < m_boxList.Length && boxlist == m_default; ++j)
        {
            for(int i = 0; i < m_boxList[j].m_gachaTypes.Length; ++i)
            {
                if(m_boxList[j].m_gachaTypes[i] == type)
                {
                    boxlist = m_boxList[j];
                    break;
                }
            }
        }

        GachaSpriteSwap(boxlist.m_back, boxlist.m_front, boxlist.m_lid);
    }

    void GachaSpriteSwap(Sprite i_back, Sprite i_front, Sprite i_lid)
    {
        m_spriteRenderers[0].sprite = i_back;
        m_spriteRenderers[1].sprite = i_front;
        m_spriteRenderers[2].sprite = i_lid;
    }

    public void OpenBox()
    {
        if (m_presentAnimator != null)
        {
            m_presentAnimator.SetTrigger(m_openBoxHash);
        }
    }

    public void TapBox()
    {
        if(m_presentAnimator != null)
        {
            m_presentAnimator.SetTrigger(m_tapOnHash);
        }
    }

    public void Disappear()
    {
        if(m_presentAnimator != null)
        {
            m_presentAnimator.SetTrigger(m_disappearHash);
        }
    }

    public void Appear()
    {
        if (m_presentAnimator != null)
        {
            m_presentAnimator.SetTrigger(m_appearHash);
            // Clears a pending Disappear trigger so it does not fire after the box has been told
            // to appear.
            m_presentAnimator.ResetTrigger(m_disappearHash);
        }
    }
}
