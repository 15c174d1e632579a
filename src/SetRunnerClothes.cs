/*
 * Gives a runner character a random outfit of at least m_minRarity for the listed dance types,
 * starting from OnEnable. Outside the first-time flow, a new outfit is chosen at most once per
 * scene. A forced runner is dressed in each new scene, while others are dressed only when the day
 * type has just changed to a full dance show. ChangeOnEnable and AllowOneChange let callers
 * enable, disable or one-time arm this behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

public class SetRunnerClothes : MonoBehaviour
{
    private CharacterCustomisation m_characterCustomisation;
    private GameManager.CoreLoopTypeEnum m_lastDayType;

    [SerializeField]
    private ItemRarity m_minRarity = ItemRarity.Legendary;

    [SerializeField]
    private bool m_forceDress;

    private string m_currentScene;

    private bool m_allowOneChange;

    [SerializeField]
    private List < DanceScript.DanceType > m_danceTypes = new List<DanceScript.DanceType>();

    private bool m_changeOnEnable = true;

    public void ChangeOnEnable(bool change)
    {
        m_changeOnEnable = change;
    }

    public void AllowOneChange(bool allowOne)
    {
        m_allowOneChange = allowOne;
    }

    private void Awake()
    {
        m_characterCustomisation = gameObject.GetComponent<CharacterCustomisation>();
        m_currentScene = string.Empty;
    }

    private void OnEnable()
    {
        // Arming one change overrides a disabled m_changeOnEnable for this enable only. Afterwards
        // both flags are cleared, so later enables change nothing until re-armed.
        if (m_allowOneChange)
        {
            m_changeOnEnable = true;
        }

        if (m_changeOnEnable)
        {
            Change();
        }

        if (m_allowOneChange)
        {
            m_allowOneChange = false;
            m_changeOnEnable = false;
        }
    }

    private void Change()
    {
        if (!FtueStoreState.IsInFTUE())
        {
            // m_currentScene is updated only when an outfit is applied, so without a change of
            // scene the runner keeps its outfit across enables.
            if (BRIBERO.Singleton<ScenePackageManager>.Instance.GetCurrentSceneName() != m_currentScene)
            {
                if (m_forceDress)
                {
                    StartCoroutine(m_characterCustomisation.InitialiseCharacterOutfitRandomly(m_minRarity, m_danceTypes));
                    m_currentScene = BRIBERO.Singleton<ScenePackageManager>.Instance.GetCurrentSceneName();
                }
                else
                {
                    // Compares with the day type seen on the last check in a different scene. This
                    // dresses the runner only on the first new scene after the day turns into a
                    // full dance show.
                    if (m_lastDayType != BRIBERO.Singleton<GameManager>.Instance.DayType)
                    {
                        if (BRIBERO.Singleton<GameManager>.Instance.DayType == GameManager.CoreLoopTypeEnum.FullDanceShow)
                        {
                            StartCoroutine(m_characterCustomisation.InitialiseCharacterOutfitRandomly(m_minRarity, m_danceTypes));
                            m_currentScene = BRIBERO.Singleton<ScenePackageManager>.Instance.GetCurrentSceneName();
                        }
                    }
                }

                // Recorded even when no outfit was applied, so a scene revisited on the same day
                // type does not trigger dressing.
                m_lastDayType = BRIBERO.Singleton<GameManager>.Instance.DayType;
            }
        }
    }
}
