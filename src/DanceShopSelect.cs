/*
 * Drives one entry in a dance shop list. It shows a dance's logo, dress sprite and colour, shows
 * the dance as locked or unlocked, and routes clicks back to whoever owns the entry. A caller
 * first configures it with SetupUpDefault for a normal dance, or with SetupAsFameMapUnlockable for
 * a locked dance whose text reports how many more fans are needed. Both go through the private
 * Setup, which stores the setting in CachedSetting. Clicks on the panel or the unlock button run
 * OnClick, and UnlockDance later swaps the callback and shows the dance level once the dance is
 * owned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BRIBERO;
public class DanceShopSelect : MonoBehaviour
    {
        [SerializeField]
        private float m_maxBackroundOffsetX;
        [SerializeField]
        private float m_maxBackroundOffsetY;
        [SerializeField]
        private Image m_outerGlow;
        [SerializeField]
        private Image m_logo;
        [SerializeField]
        private Image m_dress;
        [SerializeField]
        private Image m_levelBackground;
        [SerializeField]
        private Image m_panelBackground;
        [SerializeField]
        private Image[] m_animatingBackground;
        [SerializeField]
        private Button m_unlockButton;
        [SerializeField]
        private Button m_unlockPanel;
        [SerializeField]
        private GameObject m_lockedPanel;
        [SerializeField]
        private GameObject m_particles;
        [SerializeField]
        private GameObject m_newDanceSticker;
        [SerializeField]
        private GameObject m_exclamation;
        [SerializeField]
        private GameObject m_unlockOnFameMapPanel;
        [SerializeField]
        private Text m_leveltext;
        [SerializeField]
        private I2Tags m_unlockI2Tags;
        [SerializeField]
        private Text m_unlockText;
        [SerializeField]
        private Animation m_animation;
        [SerializeField]
        private Animator m_backgroundAnimator;
        [SerializeField]
        private Material m_grayScaleMaterial;
        /// <summary>
        /// Looked up in Awake on the same GameObject; OnClick checks it for null, so the component
        /// is optional.
        /// </summary>
        private WwiseAudioEvent m_wwiseAudioEvent;

        private const string REQUIRED_FANS_TAG = "FANS_COUNT";
        private const string GAIN_MORE_FANS_TERM = "GAIN_MORE_FANS_FOR_DANCE";

        /// <summary>
        /// Set by SetupUpDefault and replaced by UnlockDance; SetupAsFameMapUnlockable leaves it as
        /// it was, and OnClick skips it when null.
        /// </summary>
        private Action<DanceShopSelect> m_onClickCallback;

        /// <summary>
        /// The setting from the latest Setup call; UnlockDance reads its DanceType, so an entry
        /// must be set up before it is unlocked.
        /// </summary>
        public DanceShopSettings.DanceSetting CachedSetting
        {
            get;
            private set;
        }

        private void Awake()
        {
            m_wwiseAudioEvent = GetComponent<WwiseAudioEvent>();
            m_unlockPanel.onClick.AddListener(OnClick);
            // Assigning the event object itself makes both buttons share one onClick, so OnClick
            // and any listener added later fire from either button; AddActionToButtons compares
            // these references to avoid adding a listener twice.
            m_unlockButton.onClick = m_unlockPanel.onClick;
        }

        private void OnDisable()
        {
            // Clears the new-dance glow, unlock animation and particles, so a reused entry does
            // not keep effects from an earlier setup.
            m_outerGlow.gameObject.SetActive(false);
            m_animation.Stop();
            m_particles.SetActive(false);
        }

        public void SetupUpDefault(DanceShopSettings.DanceSetting setting, Sprite logo, bool unlocked, bool isNewDance,
            bool showNotification, Color colour, Action<DanceShopSelect> clickCallback)
        {
            Setup(setting, logo, unlocked, isNewDance, colour);

            m_onClickCallback = clickCallback;
            m_exclamation.gameObject.SetActive(showNotification);

            // Reset unlock button
            m_unlockPanel.interactable = true;

            // Setup has already shown the locked panel; this branch also hides the fame-map
            // message and shows the unlock button, which undoes an earlier fame-map setup of the
            // same entry.
            if (!unlocked)
            {
                m_lockedPanel.SetActive(true);
                m_levelBackground.gameObject.SetActive(false);
                m_unlockOnFameMapPanel.gameObject.SetActive(false);
                m_unlockButton.gameObject.SetActive(true);
            }
        }

        public void SetupAsFameMapUnlockable(DanceShopSettings.DanceSetting setting, Sprite logo, bool isNewDance, Color colour)
        {
            // Passing false for unlocked means Setup always shows the locked panel here.
            Setup(setting, logo, false, isNewDance, colour);

            // Unlock button hides the details about required fame amount
            m_unlockPanel.interactable = false;
            // The panel stays visible but cannot be clicked, and the unlock button is hidden so
            // the fame message shows instead.
            m_unlockButton.gameObject.SetActive(false);

            RewardItem requiredFameToUnlock = FansManager.Instance.FindFirstFameReward(setting.RewardCardId);
            long currentPlayerFans = PlayerProfile.Instance.Fans;
            // The shortfall is the reward's required fame minus the player's fans; for example,
            // 5000 required with 3200 fans gives 1800, which is formatted into the tag.
            long fansNeeded = requiredFameToUnlock.requiredFame - currentPlayerFans;

            m_unlockI2Tags.SetVariable(REQUIRED_FANS_TAG, TotalScoreToTextScript.FormatFans(fansNeeded), false);
            m_unlockText.text = DynamicLocalize.Translate(GAIN_MORE_FANS_TERM, m_unlockI2Tags);
            m_unlockOnFameMapPanel.gameObject.SetActive(true);
        }

        public void OnClick()
        {
            if (m_wwiseAudioEvent != null)
            {
                m_wwiseAudioEvent.Play("ui_ECL_button_generic");
            }
            
            if (m_onClickCallback != null)
            {
                m_onClickCallback(this);
            }

            // The notification mark is cleared on the first click and stays hidden until a later
            // setup shows it again.
            if (m_exclamation.gameObject.activeInHierarchy)
            {
                m_exclamation.gameObject.SetActive(false);
            }
        }

        public void UnlockDance(Action<DanceShopSelect> newClickCallback)
        {
            m_onClickCallback = newClickCallback;
            // Only the Button component is disabled, not its GameObject, so the unlock button
            // stays visible but no longer responds.
            m_unlockButton.enabled = false;
            m_leveltext.text = FanLevelManager.Instance.GetDanceLevel(CachedSetting.DanceType).ToString();
            m_animation.Play();
        }

        public void AddActionToButtons(UnityEngine.Events.UnityAction action)
        {
            // Because of Awake the two references are normally the same event, so the action is
            // added once; only if they differ is it added to each.
            if (m_unlockButton.onClick != m_unlockPanel.onClick)
            {
                m_unlockButton.onClick.AddListener(action);
            }
            m_unlockPanel.onClick.AddListener(action);
        }

        public void RemoveActionFromButtons(UnityEngine.Events.UnityAction action)
        {
            m_unlockButton.onClick.RemoveListener(action);
            m_unlockPanel.onClick.RemoveListener(action);
        }

        public void EnableButtons(bool enable)
        {
            m_unlockButton.interactable = enable;
            m_unlockPanel.interactable = enable;
        }

        /// <summary>
        /// Applies the visuals shared by both public setups: sprites, colours, new-dance sticker, a
        /// random background offset, and the locked or unlocked layout.
        /// </summary>
        private void Setup(DanceShopSettings.DanceSetting setting, Sprite logo, bool unlocked, bool isNewDance, Color colour)
        {
            m_logo.sprite = logo;
            m_dress.sprite = setting.RewardDressSprite;
            CachedSetting = setting;
            m_levelBackground.color = colour;

            m_newDanceSticker.gameObject.SetActive(isNewDance);
            m_panelBackground.color = colour;

            // Apply Random background offset
            var imageRect = m_panelBackground.GetComponent<RectTransform>();
            if (imageRect != null)
            {
                // Random.Range with floats can return either bound; with a maximum of 20, x lands
                // anywhere from -20 to 20 and replaces the anchored position rather than adding to
                // it.
                var randomX = UnityEngine.Random.Range(-m_maxBackroundOffsetX, m_maxBackroundOffsetX);
                var randomY = UnityEngine.Random.Range(-m_maxBackroundOffsetY, m_maxBackroundOffsetY);
                var anchoredPos = imageRect.anchoredPosition;
                anchoredPos.x = randomX;
                anchoredPos.y = randomY;
                imageRect.anchoredPosition = anchoredPos;
            }

            if (!unlocked)
            {
                m_lockedPanel.SetActive(true);
                m_levelBackground.gameObject.SetActive(false);

                // Only locked dances that are new get the background animation, tint and outer
                // glow; nothing here turns the glow off, and OnDisable does that instead.
                if (isNewDance)
                {
                    m_backgroundAnimator.SetTrigger("Animate");
                    for (var i = 0; i < m_animatingBackground.Length; i++)
                    {
                        m_animatingBackground[i].color = colour;
                    }

                    m_outerGlow.gameObject.SetActive(true);
                }
            }
            else
            {
                // Unlocked entries show the current dance level from FanLevelManager in place of
                // the locked panel.
                m_leveltext.text = FanLevelManager.Instance.GetDanceLevel(setting.DanceType).ToString();
                m_lockedPanel.SetActive(false);
                m_levelBackground.gameObject.SetActive(true);
            }
        }
    }
