/*
 * On Awake, passes the configured m_fromWhere string to each assigned SocialMediaToggler, skipping
 * null entries, so every toggler on this top bar gets the same value.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

public class TopBarHelper : BaseBehavior
{
    [SerializeField]
    private string m_fromWhere;
    [SerializeField]
    private ShopAccessor m_shopAccessor;
    [SerializeField]
    private List<SocialMediaToggler> m_socialMediaTogglers = new List<SocialMediaToggler>();

    protected override void Awake()
    {
        base.Awake();

        if (m_socialMediaTogglers != null)
        {
            foreach (SocialMediaToggler toggler in m_socialMediaTogglers)
            {
                if (toggler != null)
                {
                    toggler.SetFromWhere(m_fromWhere);
                }
            }
        }
    }
}
