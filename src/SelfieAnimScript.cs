/*
 * Drives a selfie pose viewer by freezing an Animator on one clip and stepping through it frame by
 * frame. SelfieModeEnabled must be called first, because it sets the state name and step size that
 * the pose methods use. It also turns the character, records the cloth quality, stores a cloth
 * quality preference and freezes the animator. The pose methods then jump to normalised times that
 * wrap at either end. SelfieModeDisabled restores normal playback speed.
 */
using UnityEngine;

public class SelfieAnimScript : MonoBehaviour
{
    //PRIVATE PROPERTIES
    [SerializeField]
    private Animator m_animator;

    private int m_currentFrame;
    private float m_frameCount;
    private float m_clipLength;
    private float m_step;
    private float m_currentStep;

    [SerializeField]
    private AnimationClip m_animClip;
    private string m_stateName;

    private QualityInspector m_qualityInspector;
    private int m_previousQuality;


    int m_selfieModeHash = Animator.StringToHash("SelfieMode");


    //PUBLIC FUNCTIONS


    public void SelfieModeEnabled()
    {
        if (m_animator == null)
        {
            m_animator = gameObject.GetComponent<Animator>();
        }

        // Frames are counted at 30 per second of clip length, and each step is one frame in
        // normalised time. For example, a 2 s clip gives 60 frames and a step of 1/60.
        m_frameCount = m_animClip.length * 30.0f;
        m_step = 1.0f / m_frameCount;

        m_stateName = "Selfie";


        m_frameCount = m_animClip.length * 30.0f;
        m_step = 1.0f / m_frameCount;
 
        gameObject.transform.eulerAngles = new Vector3(0, 190.0f, 0);


        // The recorded quality later decides whether SelfieModeDisabled writes a preference value
        // of 5.
        m_previousQuality = Obi.ObiCloth.GetQuality();

        PlayerPrefs.SetInt("WorkingClothSimQuality", 1);

        m_animator.SetBool(m_selfieModeHash, true);
        m_animator.speed = 0;
        // Speed 0 together with a zero-length crossfade shows the Selfie state at once and holds
        // it still, so only Play calls with an explicit time change the pose.
        m_animator.CrossFade(m_stateName, 0.0f);
        m_currentFrame = 0;
    }

    public void SelfieModeDisabled()
    {
        if (m_animator == null)
        {
            m_animator = gameObject.GetComponent<Animator>();
        }
        m_animator.SetBool(m_selfieModeHash, false);
        m_animator.speed = 1;

        if ( m_previousQuality != 1)
        {
            PlayerPrefs.SetInt("WorkingClothSimQuality", 5);
        }
        
    }

    void EnableCloth()
    {

    }


    public void NextSelfiePose()
    {
        m_currentFrame++;

        m_currentStep = m_step * m_currentFrame;

        // Going past the last frame wraps to frame 0. With 60 frames, frame 61 gives a step above
        // 1 and resets to 0.
        if (m_currentStep > 1)
        {
            m_currentStep = 0;
            m_currentFrame = 0;
        }
        gameObject.transform.eulerAngles = new Vector3(0, 190.0f, 0);

        m_animator.Play(m_stateName,-1, m_currentStep);
    }

    public void PreviousSelfiePose()
    {
        m_currentFrame--;

        m_currentStep = m_step * m_currentFrame;

        // Stepping back from frame 0 wraps to the final frame at normalised time 1.
        if (m_currentStep < 0)
        {
            m_currentStep = 1.0f;
            m_currentFrame = (int)m_frameCount;
        }

        m_animator.Play(m_stateName, -1, m_currentStep);
    }

    public void PlaySpecificSelfiePose(int selfieId)
    {

        m_currentFrame = selfieId;

        m_currentStep = m_step * m_currentFrame;

        // An out-of-range id wraps to the opposite end rather than clamping, so a negative id
        // shows the last frame.
        if (m_currentStep < 0)
        {
            m_currentStep = 1.0f;
            m_currentFrame = (int)m_frameCount;
        }
        else if (m_currentStep > 1)
        {
            m_currentStep = 0;
            m_currentFrame = 0;
        }

        m_animator.Play(m_stateName, -1, m_currentStep);
    }
}
