/*
 * Forces the FtueScene on the same object to a given sub-state when the player's partner character
 * ID is anything other than one hard-coded value.
 */
using UnityEngine;
using Zenject;

public class WardrobeMaleHandler : MonoBehaviour {
    [Inject]
    private PlayerProfile m_playerProfile;

    private bool CheckIfMale() {
        if (m_playerProfile.PartnerCharacterID != "ALONZO") {
            return true;
        }

        return false;
    }

    public void SkipToSubStateIfMale(int subState) {
        if (CheckIfMale()) {
            var currentFtueSceneManager = this.GetComponent<FtueScene>();
            // Nothing happens when this object has no FtueScene.
            if (currentFtueSceneManager != null)
                currentFtueSceneManager.ForceToSubState(subState);
        }
    }
}
