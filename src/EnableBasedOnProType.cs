/*
 * Shows its GameObject only when the player's partner pro dancer has one of the listed types, and
 * hides it otherwise.
 */
using UnityEngine;
using Zenject;

public class EnableBasedOnProType : MonoBehaviour
{

  [SerializeField]
  private bool m_checkOnStart;

  [SerializeField]
  private ProDancers.ProDancerType[] m_types;

  [Inject]
  private PlayerProfile m_playerProfile;

  void Start()
  {
    if (m_checkOnStart)
    {
      CheckProDancerType();
    }
  }

  public void CheckProDancerType()
  {
    if(m_types != null)
    {
      ProDancers.ProDancer proDancer = m_playerProfile.PartnerProDancer;
      foreach(ProDancers.ProDancerType proType in m_types)
      {
        if(proType == proDancer.m_proType)
        {
          gameObject.SetActive(true);
          return;
        }
      }
    }
    // Reached when m_types is null or nothing matches, so a null or empty list hides the object.
    gameObject.SetActive(false);
    return;
  }
}
