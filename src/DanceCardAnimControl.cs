/*
 * Scrubs every Animator in the scene through the CardAnim state one frame at a time with the arrow
 * keys, or lets them play and tracks the current frame. Each Update first freezes or resumes all
 * animators from m_frame_by_frame. It then either sets their normalized time from m_current_frame
 * or reads the frame back from them.
 */
using UnityEngine;

public class DanceCardAnimControl : MonoBehaviour
{
	Animator m_dancer_animator;
	public int m_current_frame;
	public bool m_frame_by_frame;
	private float m_frame_count;
	private float m_clip_length;
	private float m_step;
	private float m_current_step;

	private AnimationState m_anim_state;

	public AnimationClip m_anim_clip;

	// Use this for initialization
	void Start ()
	{
		// Frames are counted at 30 per second, so a 2 s clip gives 60 frames and a step of 1/60 in
		// normalized time.
		m_frame_count = m_anim_clip.length * 30;
		m_current_frame = 0;
		m_step = 1f / m_frame_count;
		TogglePlaybackMethod ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		TogglePlaybackMethod ();
		
		if (m_frame_by_frame) {
			if (Input.GetKeyDown (KeyCode.RightArrow)) {
				m_current_frame++;
				m_current_step = m_step * m_current_frame;
				
				// Stepping past the end wraps to frame 0. From frame 60 of 60, frame 61 gives
				// 61/60, which is greater than 1.
				if (m_current_step > 1) {
					m_current_step = 0;
					m_current_frame = 0;
				}
				
				var anims = FindObjectsOfType (typeof(Animator)) as  Animator[];
				foreach (Animator anim in anims) {
					m_current_step = m_step * m_current_frame; 
					anim.Play ("CardAnim", -1, m_current_step);		
				}
				
			} else if (Input.GetKeyDown (KeyCode.LeftArrow)) {
				m_current_frame--;
				m_current_step = m_step * m_current_frame;
				
				// Stepping back from frame 0 wraps to the last frame, at normalized time 1.
				if (m_current_step < 0) {
					m_current_step = 1f;
					m_current_frame = (int)m_frame_count;
				}	
				
				var anims = FindObjectsOfType (typeof(Animator)) as  Animator[];
				foreach (Animator anim in anims) {
					m_current_step = m_step * m_current_frame; 
					anim.Play ("CardAnim", -1, m_current_step);		
				}
			} else { 
			
				var anims = FindObjectsOfType (typeof(Animator)) as  Animator[];
				foreach (Animator anim in anims) {
					m_current_step = m_step * m_current_frame; 
					anim.Play ("CardAnim", -1, m_current_step);		
				}
			}

		} else {	
			var anims = FindObjectsOfType (typeof(Animator)) as  Animator[];
			foreach (Animator anim in anims) {
				AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo (0);
				// Only the fractional part is kept, so 2.25 after two loops becomes 0.25, which is
				// frame 15 of 60. With several animators, the last one found sets m_current_frame.
				float time = stateInfo.normalizedTime;
				float i = Mathf.Floor (time);
				time = time - i;
				
				Debug.LogError (time);
				
				m_current_frame = (int)(time * m_frame_count);
			}
		}
	}
	
	private void TogglePlaybackMethod ()
	{
		var anims = FindObjectsOfType (typeof(Animator)) as  Animator[];
		foreach (Animator anim in anims) {
			if (m_frame_by_frame) {
				anim.speed = 0;			
			} else {
				anim.speed = 1;			
			}
		}	
	}
}
