/*
 * Maps user ids to SocialGlitterUser entries set in the Inspector, and asserts at Start that the
 * array exists.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;
using UnityEngine.Assertions;

public class SocialUsers : BaseBehavior
{
    [SerializeField]
    public KeyValuePair<SocialMedia.UserId, SocialGlitterUser>[] m_users;

    // Use this for initialization
    void Start ()
    {
        Assert.IsNotNull(m_users);
    }
}
