/*
 * Marks one step on the fame map, swapping between completed and locked sprites as SetBeenPassed
 * changes state. An unforced pass also plays a sound and, frame by frame, one effect per reward.
 * The step can also total its hard-currency rewards for the parent FameMap, turn transparent to
 * serve as a rank marker, or show a logo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FameMapStep : MonoBehaviour, IFameMapItem
{

    [SerializeField]
    private List<FamemapVFXReference> m_vfxList;

    [SerializeField]
    private Image m_logoImage;

    public Sprite m_stepCompleted;
    public Sprite m_stepLocked;

    /// <summary>
    /// Starts true, so an unforced SetBeenPassed(true, ...) on a fresh step changes nothing until
    /// it has been set to false or force is used.
    /// </summary>
    private bool m_passed = true;

    private int m_rankIndex;

    public List<RewardItem> Rewards = new List<RewardItem>();

    public bool IsPassed
    {
        get
        {
            return m_passed;
        }
    }
    private IEnumerator TriggerVFX()
    {
        FamemapVFXReference matchedVFX = null;
        int rewardIndex = 0;

        // Each pass waits one frame. A matched effect is played and then polled until it stops
        // before the next reward is looked at, so with rewards A and B, B's effect starts only
        // after A's ends. The loop does not wait for the last effect.
        while (rewardIndex < Rewards.Count)
        {
            if (matchedVFX == null)
            {
                RewardItem reward = Rewards[rewardIndex];

                matchedVFX = FamemapVFXReference.GetClosestOrDefault(m_vfxList, reward.type, reward.id);

                if (matchedVFX != null)
                {
                    matchedVFX.VFX.Play();
                }
                rewardIndex++;
            }
            else if (matchedVFX.VFX.isPlaying == false)
            {
                matchedVFX = null;
            }
            yield return null;
        }
    }

    public void PushHardCurrencyUpdate()
    {
        string currenyType = CurrencyType.HardCurrency.ToString();

        int count = 0;

        // Quantities of rewards whose id equals the HardCurrency name are summed, e.g. 5 and 10
        // give 15. The total, even 0, goes to the nearest FameMap among the parents.
        foreach (RewardItem reward in Rewards)
        {
            if (reward.id == currenyType)
            {
                count += reward.quantity;
            }
        }
        {
            FameMap map = GetComponentInParent<FameMap>();
            if (map != null)
            {
                map.PushHardCurrency(count);
            }
        }
    }

    public void SetPostionData(int rankIndex)
    {
        m_rankIndex = rankIndex;
    }
    public int GetRankIndex()
    {
        return m_rankIndex;
    }

    private void OnDisable()
    {
        // A disabled step abandons any effect sequence part-way, and re-enabling does not resume
        // it.
        StopAllCoroutines();
    }

    public void SetBeenPassed(bool passed, bool force)
    {
        if (passed)
        {
            // With force, the completed sprite is reapplied even when the step is already passed,
            // with no sound or effects.
            if (m_passed != passed || force)
            {
                GetComponent<Image>().sprite = m_stepCompleted;
                m_passed = passed;
                if (!force)
                {
                    AkSoundEngine.PostEvent("ui_ECL_fame_pipUp", WwiseAudioEvent.DefaultSoundObject);
                    StartCoroutine(TriggerVFX());
                }
            }
        }
        else
        {
            if (m_passed != passed || force)
            {
                GetComponent<Image>().sprite = m_stepLocked;
                m_passed = passed;
            }
        }
    }

    public void SetAsRankStepMarker()
    {
        GetComponent<Image>().sprite = null;
        // Clearing the sprite and using a fully transparent colour hides the step's graphic while
        // keeping the object.
        GetComponent<Image>().color = new Color(0, 0, 0, 0);
    }

    public void SetupLogo(Sprite logo)
    {
        if(logo!= null)
        {
            m_logoImage.gameObject.SetActive(true);
            m_logoImage.sprite = logo;
        }
    }
}
