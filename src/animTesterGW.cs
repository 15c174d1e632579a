/*
 * Keyboard test rig that crossfades two Animators, m_anim_m and m_anim_f, into the same named
 * state at once using m_crossFadeTime. It also pins a camera root to an attach point. Each key
 * check is independent, so every key pressed in a frame issues its crossfade, in order.
 */
using UnityEngine;

public class animTesterGW : MonoBehaviour {

	public Animator m_anim_m;
	public Animator m_anim_f;
	public float m_crossFadeTime;

	public Transform m_camRoot;
	public Transform m_charCamAttachPoint;

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		// Number keys 1 to 5 select Q1 to Q5, and 6 and 7 select QF1 and QF2.
		if(Input.GetKeyDown("1")){
			m_anim_m.CrossFade("Q1",m_crossFadeTime);
			m_anim_f.CrossFade("Q1",m_crossFadeTime);
		}
		if(Input.GetKeyDown("2")){
			m_anim_m.CrossFade("Q2",m_crossFadeTime);
			m_anim_f.CrossFade("Q2",m_crossFadeTime);
		}
		if(Input.GetKeyDown("3")){
			m_anim_m.CrossFade("Q3",m_crossFadeTime);
			m_anim_f.CrossFade("Q3",m_crossFadeTime);
		}
		if(Input.GetKeyDown("4")){
			m_anim_m.CrossFade("Q4",m_crossFadeTime);
			m_anim_f.CrossFade("Q4",m_crossFadeTime);
		}
		if(Input.GetKeyDown("5")){
			m_anim_m.CrossFade("Q5",m_crossFadeTime);
			m_anim_f.CrossFade("Q5",m_crossFadeTime);
		}
		if(Input.GetKeyDown("6")){
			m_anim_m.CrossFade("QF1",m_crossFadeTime);
			m_anim_f.CrossFade("QF1",m_crossFadeTime);
		}
		if(Input.GetKeyDown("7")){
			m_anim_m.CrossFade("QF2",m_crossFadeTime);
			m_anim_f.CrossFade("QF2",m_crossFadeTime);
		}




		// The top letter row maps q to t onto W1 to W5, and y and u onto WF1 and WF2.
		if(Input.GetKeyDown("q")){
			m_anim_m.CrossFade("W1",m_crossFadeTime);
			m_anim_f.CrossFade("W1",m_crossFadeTime);
		}
		if(Input.GetKeyDown("w")){
			m_anim_m.CrossFade("W2",m_crossFadeTime);
			m_anim_f.CrossFade("W2",m_crossFadeTime);
		}
		if(Input.GetKeyDown("e")){
			m_anim_m.CrossFade("W3",m_crossFadeTime);
			m_anim_f.CrossFade("W3",m_crossFadeTime);
		}
		if(Input.GetKeyDown("r")){
			m_anim_m.CrossFade("W4",m_crossFadeTime);
			m_anim_f.CrossFade("W4",m_crossFadeTime);
		}
		if(Input.GetKeyDown("t")){
			m_anim_m.CrossFade("W5",m_crossFadeTime);
			m_anim_f.CrossFade("W5",m_crossFadeTime);
		}
		if(Input.GetKeyDown("y")){
			m_anim_m.CrossFade("WF1",m_crossFadeTime);
			m_anim_f.CrossFade("WF1",m_crossFadeTime);
		}
		if(Input.GetKeyDown("u")){
			m_anim_m.CrossFade("WF2",m_crossFadeTime);
			m_anim_f.CrossFade("WF2",m_crossFadeTime);
		}


		// The home row maps a to g onto S1 to S5.
		if(Input.GetKeyDown("a")){
			m_anim_m.CrossFade("S1",m_crossFadeTime);
			m_anim_f.CrossFade("S1",m_crossFadeTime);
		}
		if(Input.GetKeyDown("s")){
			m_anim_m.CrossFade("S2",m_crossFadeTime);
			m_anim_f.CrossFade("S2",m_crossFadeTime);
		}
		if(Input.GetKeyDown("d")){
			m_anim_m.CrossFade("S3",m_crossFadeTime);
			m_anim_f.CrossFade("S3",m_crossFadeTime);
		}
		if(Input.GetKeyDown("f")){
			m_anim_m.CrossFade("S4",m_crossFadeTime);
			m_anim_f.CrossFade("S4",m_crossFadeTime);
		}
		if(Input.GetKeyDown("g")){
			m_anim_m.CrossFade("S5",m_crossFadeTime);
			m_anim_f.CrossFade("S5",m_crossFadeTime);
		}
	}

	/// <summary>
	/// Runs after Update and the animation pass, so the camera root follows the attach point's pose
	/// for this frame rather than the previous one.
	/// </summary>
	void LateUpdate()
	{
		m_camRoot.position = m_charCamAttachPoint.position;
	}
}
