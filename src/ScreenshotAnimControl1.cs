/*
 * Cycles one Animator through every clip in its controller with the arrow keys, playing the state
 * of the same name from its start.
 */
using UnityEngine;

public class ScreenshotAnimControl1 : MonoBehaviour 
{
	Animator m_anim;

	public string m_currentClipName;

	public System.Collections.Generic.List<string> m_animClips;

	private int current_clip_id;
	public int m_initialStateId;

	void Awake () 
	{
		m_anim = GetComponent<Animator>();
	}

	void Start () 
	{
		current_clip_id = m_initialStateId;

		// Clip names are appended to m_animClips in controller order, and the arrow keys index
		// into this list.
		AnimationClip[] _animClips = m_anim.runtimeAnimatorController.animationClips;
		foreach (AnimationClip clip in _animClips) {
			Debug.Log(clip.name + "   " + clip.length);	
			m_animClips.Add(clip.name);
		}
	}

	void SetAnimState()
	{
		m_currentClipName = m_animClips[current_clip_id];
		m_anim.Play(m_animClips[current_clip_id], -1, 0);
	}

	void Update () 
	{
		if(Input.GetKeyDown(KeyCode.RightArrow))
		{
			current_clip_id++;
			
			// Both directions wrap, so Right on the last clip returns to index 0 and Left on index
			// 0 goes to Count - 1.
			if(current_clip_id == m_animClips.Count)
			{
				current_clip_id = 0;
			}

			SetAnimState();
		}
		if(Input.GetKeyDown(KeyCode.LeftArrow))
		{
			current_clip_id--;
			
			if(current_clip_id == -1)
			{
				current_clip_id = m_animClips.Count-1;
			}
			
			SetAnimState();
		}

	}
}
