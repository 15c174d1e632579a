/*
 * Caps player energy at m_endOfFtueEnergy when the map scene starts during the tutorial. It also
 * offers hooks to show a fixed energy value or to add energy.
 */
using UnityEngine;
using Zenject;

public class FtueSupportMapScene : MonoBehaviour {
    [Inject]
    private PlayerProfile m_playerProfile;

    public float m_endOfFtueEnergy;

    void Start() {
        if (FtueStoreState.IsInFTUE()) {
            EndOfFtueEnergyDrain();
        }
    }

    public void EndOfFtueEnergyDrain() {
        var playerEnergy = m_playerProfile.Energy;
        // Only energy above the cap is drained, truncated to whole units. For example, 12.7 with a
        // cap of 5 drains 7 and leaves 5.7; a surplus below 1 truncates to 0 and is skipped.
        if (playerEnergy > m_endOfFtueEnergy) {
            int drainAmount = (int)(playerEnergy - m_endOfFtueEnergy);
            if (drainAmount > 0) {
                m_playerProfile.DrainEnergy(drainAmount);
            }
        }
    }

    public void FakeEnergy(float value) {
        EnergyRenderer.FakeEnergy = true;
        EnergyRenderer.FakeEnergyValue = value;
    }

    public void StopFakingEnergy() {
        EnergyRenderer.FakeEnergy = false;
    }

    public void MaxEnergy() {
        StopFakingEnergy();
        m_playerProfile.AddEnergyBegin(50f);
    }
}
