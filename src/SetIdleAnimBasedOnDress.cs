/*
 * Adjusts the character's animation and leg colliders to the dance of the current costume. After
 * each costume swap, the recipe's dance type sets an arm-corrective flag and the leg collider
 * radius. Every frame, Update eases the weight of animator layer 1 toward 1 when the flag is on
 * and the base layer's current or next state is tagged idle, and toward 0 otherwise. Awake caches
 * components before OnEnable subscribes to the swap event.
 */
using UnityEngine;

public class SetIdleAnimBasedOnDress : MonoBehaviour
{
    private CharacterCustomisation m_charCustom;
    private Animator m_animator;

    /// <summary>
    /// True only for Quickstep costumes; it gates the idle-time blend of layer 1.
    /// </summary>
    private bool m_armCorrective;

    [SerializeField]
    private CapsuleCollider m_leftLeg;
    [SerializeField]
    private CapsuleCollider m_rightLeg;
    [SerializeField]
    private float m_defaultColliderRadius;
    [SerializeField]
    private float m_SalsaColliderRadius;

    private AnimatorStateInfo m_currentState;
    private AnimatorStateInfo m_nextState;

    private int m_idleHash = Animator.StringToHash("idle");

    private float m_qsLayerWeight;

    void Update()
    {
        m_nextState = m_animator.GetNextAnimatorStateInfo(0);
        m_currentState = m_animator.GetCurrentAnimatorStateInfo(0);

        // Compares state tags, not state names, against the idle hash.
        if ((m_armCorrective && m_nextState.tagHash == m_idleHash) || (m_armCorrective && m_currentState.tagHash == m_idleHash))
        {
            m_qsLayerWeight = m_animator.GetLayerWeight(1);
            // The blend factor is deltaTime * 10, so at 60 fps the weight moves about 17% of the
            // remaining distance each frame; Lerp clamps the factor at 1 on frames longer than 0.1
            // s.
            m_qsLayerWeight = Mathf.Lerp(m_qsLayerWeight, 1, Time.deltaTime * 10.0f);
            m_animator.SetLayerWeight(1, m_qsLayerWeight);
        }
        else
        {
            m_qsLayerWeight = m_animator.GetLayerWeight(1);
            m_qsLayerWeight = Mathf.Lerp(m_qsLayerWeight, 0, Time.deltaTime * 10.0f);
            m_animator.SetLayerWeight(1, m_qsLayerWeight);
        }
    }


    void OnEnable()
    {
        m_charCustom.OnSwapComplete += SetIdleAnimation;
    }

    void OnDisable()
    {
        m_charCustom.OnSwapComplete -= SetIdleAnimation;
    }

    void Awake()
    {
        m_charCustom = GetComponent<CharacterCustomisation>();
        m_animator = GetComponent<Animator>();
    }

    void Start()
    {
        // A zero from the inspector counts as unset and is replaced with a fixed default.
        if (m_defaultColliderRadius == 0)
        {
            m_defaultColliderRadius = 0.03850355f;
        }

        if (m_SalsaColliderRadius == 0)
        {
            m_SalsaColliderRadius = 0.04f;
        }
    }

    void SetIdleAnimation()
    {
        ClothingRecipe m_recipe = m_charCustom.GetRecipeForClothes(m_charCustom.m_currentCharacterInfo.clothingId);

        // A missing recipe leaves the previous flag and radii in place.
        if (m_recipe != null)
        {
            switch (m_recipe.m_dance)
            {
                case DanceScript.DanceType.Quickstep:
                    m_armCorrective = true;
                    m_leftLeg.radius = m_defaultColliderRadius;
                    m_rightLeg.radius = m_defaultColliderRadius;
                    break;

                // Salsa turns m_armCorrective off and widens the leg radius.
                case DanceScript.DanceType.Salsa:
                    m_armCorrective = false;
                    m_leftLeg.radius = m_SalsaColliderRadius;
                    m_rightLeg.radius = m_SalsaColliderRadius;
                    break;

                default:
                    m_armCorrective = false;
                    m_leftLeg.radius = m_defaultColliderRadius;
                    m_rightLeg.radius = m_defaultColliderRadius;
                    break;
            }
        }
    }
}
