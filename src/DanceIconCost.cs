/*
 * Looks up the energy cost of a training or rehearsal session once at start, then keeps the energy
 * and advert objects in step with whether the player can pay it. Until the cost is affordable,
 * Update polls the time left to earn it, and EnergyCheck settles the state.
 */
using UnityEngine;
using Zenject;

public class DanceIconCost : MonoBehaviour
{
    [Inject] PlayerProfile m_playerProfile;
    [Inject] GalvodorApiGeneral m_galvodorApiGeneral;

    [SerializeField] AdvertRenderer m_advertRenderer;
    [SerializeField] GameObject m_energy;
    [SerializeField] GameObject m_advert;

    public enum EnergyFor
    {
        Training,
        Rehearsal
    }
    public EnergyFor danceType;

    int m_energyCost;

    bool m_energyAvailable = false;

    void Start()
    {
        if (m_advertRenderer == null)
            m_advertRenderer = gameObject.GetComponent<AdvertRenderer>();

        // Any danceType other than these two leaves the cost at zero, so every energy check
        // succeeds.
        if (danceType == EnergyFor.Training)
        {
            m_energyCost = m_galvodorApiGeneral.ServerInfo.energyData.trainingEnergyCost;
            return;
        }
        if (danceType == EnergyFor.Rehearsal)
        {
            m_energyCost = m_galvodorApiGeneral.ServerInfo.energyData.rehearsalEnergyCost;
            return;
        }
    }

    public void EnergyCheck()
    {
        if (m_playerProfile.Energy < m_energyCost)
        {
            // When short, only the advert renderer is consulted; the energy and advert objects
            // keep whatever state they had.
            m_energyAvailable = false;

            if (m_advertRenderer != null)
                m_advertRenderer.CheckRenderer();
        }
        else
        {
            // Once this is true, Update stops polling and nothing here sets it back to false.
            m_energyAvailable = true;
            m_energy.SetActive(true);
            m_advert.SetActive(false);
        }
    }

    void Update()
    {
        if (!m_energyAvailable)
        {
            // Rechecks only when under a second remains before the cost is earned.
            if (m_playerProfile.GetTimeTillEnergy(m_energyCost).TotalSeconds < 1)
                EnergyCheck();
        }
    }
}
