/*
 * Holds an Inspector-set display name, tag, avatar sprite and verified flag for one user.
 */
using UnityEngine;

public class SocialGlitterUser : MonoBehaviour
{
    [SerializeField]
    public string m_name;
    [SerializeField]
    public string m_tag;
    [SerializeField]
    public Sprite m_avatar;
    [SerializeField]
    public bool m_verified;
}
