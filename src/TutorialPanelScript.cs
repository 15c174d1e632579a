using UnityEngine;

public class TutorialPanelScript : MonoBehaviour
{
    Animator m_animator;

    void Awake()
    {
        m_animator = GetComponent<Animator>();
    }

    void Start()
    {
        // In the live show loop the panel is never shown. Elsewhere it animates in, and an
        // animation event then pauses the game.
        if (BRIBERO.Singleton<GameManager>.Instance.CoreLoopType == GameManager.CoreLoopTypeEnum.FullDanceShow)
        {
            gameObject.SetActive(false);
        }
        else
        {
            m_animator.SetBool("isHidden", false);
        }
    }

    void OnDestroy()
    {
        // Restores time even if the panel is destroyed while paused, so the game does not stay
        // frozen.
        Time.timeScale = 1.0f;
    }

    void OnPanelAnimatedIn()
    {
        //here is where you pause
        Time.timeScale = 0.0f;
    }

    void OnPanelAnimatedOut()
    {
        //disable so can pick up special characters
        gameObject.SetActive(false);
    }

    //called when you press ok
    public void OnConfirmButtomPressed()
    {
        // Time is restored before hiding, because the hide animation would not progress if time
        // stayed at zero.
        Time.timeScale = 1.0f;
        m_animator.SetBool("isHidden", true);
    }
}
