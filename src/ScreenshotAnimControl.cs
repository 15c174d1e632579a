/*
 * Exports an animation frame by frame as PNG files, or steps through it by hand, for every
 * Animator found at Awake. Start derives a 30 fps frame count and step from the first animator's
 * state. Update then advances a capture, applies arrow-key frame changes, or reads the playing
 * frame back. Capturing starts a Screenshot coroutine each frame, which saves the image at end of
 * frame and advances m_current_frame.
 */
using UnityEngine;
using System.Collections;

public class ScreenshotAnimControl : MonoBehaviour 
{
	public int m_current_frame;
	public bool m_frame_by_frame;
	
	private float m_frame_count;
	public float m_clip_length;
	private float m_step;
	private float m_normalised_time;

	private AnimationState m_anim_state;
	public int m_anim_state_name_hash;
	public string m_state_name;

	[SerializeField]
	private bool m_capture = false;
	private bool m_captureInitialize = false;

	//put all the anims here
	public Animator[] m_dancer_anims;

	private void Awake() 
	{
		m_dancer_anims = FindObjectsOfType(typeof(Animator)) as  Animator[];
	}

	public void GetAnimInfo(Animator anim)
	{
		AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
		Debug.Log("ANIM LENGTH " + stateInfo.length);
		Debug.Log("ANIM STATE HASH: " + stateInfo.shortNameHash);

		m_clip_length = stateInfo.length;
		m_anim_state_name_hash = stateInfo.shortNameHash;

		// At 30 frames per second, a 3 s state gives 90 frames and a step of 1/90.
		m_frame_count = m_clip_length * 30;
		m_step = 1f / m_frame_count;
	}

	/// <summary>
	/// Returns the first clip in the controller with the given name, or null when none matches or
	/// the animator is missing.
	/// </summary>
	public AnimationClip GetAnimationClip(string name, Animator anim)
	{
		if (!anim) return null; 

		foreach (AnimationClip clip in anim.runtimeAnimatorController.animationClips) {
			if (clip.name == name) {
				return clip;
			}
		}

		return null;
	}

	void Start () 
	{
		GetAnimInfo(m_dancer_anims[0]);
		TogglePlaybackMethod();

		m_captureInitialize = true; 

		// An empty state name falls back to the default prefix used for file names.
		if(m_state_name == string.Empty)
		{
			m_state_name = "ScreenshotAnim";
		}
	}
	
	void Update () 
	{
		if (m_capture) 
		{
			m_normalised_time += m_step;
			// After one full pass the capture turns itself off. The coroutine started just below
			// then sees m_capture as false and saves nothing.
			if(m_normalised_time > 1)
			{
				m_normalised_time = 0f;
				m_current_frame = 0;

				StopCoroutine("Screenshot");
				m_capture = false;
			}
			StartCoroutine("Screenshot");
		}

		if(m_frame_by_frame)
		{
			bool isInput = false;
		
			if(Input.GetKeyDown(KeyCode.RightArrow))
			{
				m_current_frame++;
				m_normalised_time = m_step * m_current_frame;
				isInput = true;

				if(m_normalised_time > 1)
				{
					m_normalised_time = 0f;
					m_current_frame = 0;
				}
			}	
			else if(Input.GetKeyDown(KeyCode.LeftArrow))
			{
				m_current_frame--;
				m_normalised_time = m_step * m_current_frame;
				isInput = true;

				if(m_normalised_time < 0)
				{
					m_normalised_time = 1f;
					m_current_frame = (int)m_frame_count;
				}
			}

			// Animators are repositioned only on a key press, so the frozen pose stays put between
			// presses.
			if(isInput)
			{
				foreach (Animator anim in m_dancer_anims) {
					m_normalised_time = m_step * m_current_frame; 
					Debug.Log("SETING FRAME TIME : " + m_normalised_time);
					anim.Play(m_anim_state_name_hash, -1, m_normalised_time);		
				}
			}
		}
		else
		{	
			foreach (Animator anim in m_dancer_anims) {
				AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);

				float time = stateInfo.normalizedTime;
				float i = Mathf.Floor(time);
				time = time - i;

				m_current_frame = (int)(time * m_frame_count);
			 }
		}
	}

	IEnumerator Screenshot()
	{	
		if(m_capture)
		{	
			yield return new WaitForEndOfFrame();

			// Frame 7 of state ScreenshotAnim is saved as ScreenshotAnim007.png.
			string m_filename = m_state_name + m_current_frame.ToString("D3") + ".png";

			zzTransparencyCapture.captureScreenshot(m_filename);

			m_current_frame++;
		}
	}

	private void TogglePlaybackMethod()
	{
		foreach (Animator anim in m_dancer_anims) {
			if(m_frame_by_frame)
			{
				anim.speed = 0;			
			}
			else
			{
				anim.speed = 1;			
			}
		}	
	}
}
