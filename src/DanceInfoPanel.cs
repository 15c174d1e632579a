/*
 * Fills a dance-info panel with a dance's title and its move cards. The fuller Setup also greys
 * out each card whose unlock level is above the player's level for that dance, writes a localised
 * line naming the next move and the level it needs, and sets up the progress bar. Initialise
 * stores each card's original colours, and unlocked cards get their colours back from that store.
 * So Initialise must run before the fuller Setup if unlocked cards are to show their original
 * colours.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;

// Script that sets up the panel that is displayed when a dance is bought/not bought
[System.Serializable]
public class DanceInfoPanel : MonoBehaviour
{
    /// <summary>
    /// One move card's UI parts, plus the colours cached by Initialise so an unlocked card can be
    /// repainted after it was shown locked.
    /// </summary>
    [System.Serializable]
    private class DanceCardPanel
    {
        public Image DanceIcon;
        public Image NameBackground;
        public Image OuterGlow;
        public Image LockIcon;
        public Text Name;
        public bool WasLocked;
        public Color CachedNameBackgroundColour;
        public Color CachedOuterGlowColour;
    }

    [SerializeField, Header("Dance move Purchase Panel")]
    private Text m_titleText;
    [SerializeField]
    private DanceCardPanel[] m_danceMoves;
    [SerializeField]
    private Text m_unlockLevelText;
    [SerializeField]
    private I2Tags m_unlockTag;
    [SerializeField]
    private DanceLevelProgressBar m_danceProgressBar;

    private const string DANCE_TYPE_TAG = "DANCETYPE";
    private const string DANCE_UPGRADE_LEVEL_TAG = "DANCEUPGRADELEVEL";
    private const string NEXT_DANCE_MOVE_TAG = "NEXTDANCEMOVE";
    private const string UNLOCK_DANCE_MOVE_BY_DANCE_TERM = "UNLOCK_DANCE_MOVE_BY_DANCE";
    private const string DANCE_SHOP_ALL_STEPS_LEARNED_TERM = "You’ve learned all the dance steps. Congratulations!";

    public void Initialise()
    {
        // Cards without a name background or glow image are skipped here, and both Setup overloads
        // also leave those two images alone.
        for (int index = 0; index < m_danceMoves.Length; index++)
        {
            DanceCardPanel card = m_danceMoves[index];
            if (card.NameBackground != null && card.OuterGlow != null)
            {
                card.CachedNameBackgroundColour = card.NameBackground.color;
                card.CachedOuterGlowColour = card.OuterGlow.color;
            }
        }
    }

    public void Setup(DanceShopSettings.DanceSetting setting, DanceMoveImages danceMoveImages)
    {
        // The move pool is indexed in step with m_danceMoves, so it must hold at least as many
        // moves as there are cards.
        List<DanceScript.MoveType> unlockTiers = DanceScript.GetMovesPoolForDance(setting.DanceType);

        //Title
        m_titleText.text = DanceScript.DanceToDanceName(setting.DanceType);

        for (int index = 0; index < m_danceMoves.Length; index++)
        {
            // Card index N shows move N of the pool. With three cards, moves 0, 1 and 2 are shown
            // and any later moves are ignored.
            DanceScript.MoveType move = unlockTiers[index];
            DanceCardPanel card = m_danceMoves[index];
            card.DanceIcon.sprite = danceMoveImages.SafeGetImage(move);
            card.Name.text = DanceScript.DanceMoveToDanceMoveName(move);
        }
    }

    public void Setup(DanceShopSettings.DanceSetting setting, DanceCardImages cardImages, DanceMoveImages danceMoveImages, DanceColourData danceColourData)
    {
        // Icons and names are set first, then only the lock state and colours are changed below.
        Setup(setting, danceMoveImages);

        //Locked status
        int danceLevel = FanLevelManager.Instance.GetDanceLevel(setting.DanceType);

        // Zero doubles as "not found yet", so this records the first locked card after index 0.
        // For example, if cards 1 and 2 are locked, it stays at 1.
        int indexOfRequiredUpgrade = 0;
        var unlockParameters = FanLevelManager.Instance.GetUnlockParameters();
        for (int index = 0; index < m_danceMoves.Length; index++)
        {
            // The unlock parameters are indexed like the cards. A card is locked when the dance
            // level is below its level, so a level of exactly 3 unlocks a card that needs 3.
            int levelToUnlock = unlockParameters[index].m_level;
            DanceCardPanel card = m_danceMoves[index];
            if (danceLevel < levelToUnlock && card.NameBackground != null && card.OuterGlow != null)
            {
                // The test only succeeds while the index is still 0, so later locked cards cannot
                // replace the first one recorded.
                if(indexOfRequiredUpgrade == 0)
                {
                    indexOfRequiredUpgrade = index;
                }

                //Make locked
                card.NameBackground.color = Color.grey;
                // A locked card also needs both images, otherwise it falls through to the unlocked
                // branch and shows as unlocked.
                card.OuterGlow.color = Color.white;
                card.DanceIcon.color = Color.black;
                card.LockIcon.gameObject.SetActive(true);
            }
            else
            {
                //Make unlocked
                if (card.NameBackground != null && card.OuterGlow != null)
                {
                    card.NameBackground.color = card.CachedNameBackgroundColour;
                    card.OuterGlow.color = card.CachedOuterGlowColour;
                }
                // The icon is reset to white even when the colour cache was skipped, which undoes
                // the black tint from a locked state.
                card.DanceIcon.color = Color.white;
                card.WasLocked = false;
                card.LockIcon.gameObject.SetActive(false);
            }
        }

        // The all-learned branch below writes to the text only when it is assigned, as here.
        if(indexOfRequiredUpgrade != 0 && m_unlockLevelText != null)
        {
            //set level needed to unlock next move
            List<DanceScript.MoveType> unlockTiers = DanceScript.GetMovesPoolForDance(setting.DanceType);

            // The three tag variables fill the placeholders of the unlock term before Translate
            // resolves it.
            m_unlockTag.SetVariable(DANCE_TYPE_TAG, DanceScript.DanceToDanceName(setting.DanceType), false);
            // For example, if card 2 needs level 5, the text shows 5 and the name of pool move 2.
            m_unlockTag.SetVariable(DANCE_UPGRADE_LEVEL_TAG, unlockParameters[indexOfRequiredUpgrade].m_level.ToString(), false);
            m_unlockTag.SetVariable(NEXT_DANCE_MOVE_TAG, DanceScript.DanceMoveToDanceMoveName(unlockTiers[indexOfRequiredUpgrade]), false);

            m_unlockLevelText.text = DynamicLocalize.Translate(UNLOCK_DANCE_MOVE_BY_DANCE_TERM, m_unlockTag);
        }
        else if(m_unlockLevelText != null)
        {
            //No more dance moves to unlock
            m_unlockLevelText.text = DynamicLocalize.Translate(DANCE_SHOP_ALL_STEPS_LEARNED_TERM, null);
        }

        // The progress bar is optional. When it is present, it is given the current progress, the
        // dance's colour and the dance's logo.
        if(m_danceProgressBar != null)
        {
            DanceProgression danceProgress = FanLevelManager.Instance.GetDanceProgress(setting.DanceType);
            Color danceColour = danceColourData.GetDanceColour(setting.DanceType);
            // The last argument is passed as 0.
            m_danceProgressBar.Initialise(danceProgress, setting.DanceType, 0);
            m_danceProgressBar.SetBackgroundColour(danceColour);
            m_danceProgressBar.SetLogoImage(cardImages.SafeGetLogoImage(setting.DanceType));
        }
    }
}
