/*
 * Drives a face from two sources. m_audio_volume opens the jaw joint in each LateUpdate, and a
 * PickBlendPose call repeated every 0.5 s, starting after 1 s, picks a new facial pose. LateUpdate
 * crossfades to a pose only when m_current_pose has changed since the previous frame.
 */
using UnityEngine;

public class LipSyncTest : MonoBehaviour
{
	public float m_audio_volume;
	private float m_jaw_max;
	private Vector3 m_jaw_current;
	private Vector3 m_jaw_target;
	public GameObject m_jaw_joint;


	public Animator m_Animator;
	public int m_current_pose;
	private string m_facial_state;
	private int m_facial_pose = Animator.StringToHash("facialPose");
	private int m_previous_pose;
	public float m_crossfade_speed;

	private int m_random_pose;
	private int m_previous_random_pose;

	// Use this for initialization
	void Start () {
		m_jaw_max = 10.0f;
		m_current_pose = 1;
		m_Animator.SetInteger (m_facial_pose, 1);
		m_facial_state = "f_facial_Rest_1";
		m_crossfade_speed = 2.0f;
		m_random_pose = Random.Range(1, 4);
		m_previous_random_pose = m_random_pose;
		InvokeRepeating("PickBlendPose", 1f, 0.5f);
	}

	// Update is called once per frame
	void LateUpdate () {
		m_jaw_target.x = m_audio_volume * m_jaw_max;
		// The jaw targets volume times 10 degrees on x and eases toward it. At 60 fps the lerp
		// factor is about 0.13 per frame.
		m_jaw_current = Vector3.Lerp(m_jaw_current, m_jaw_target, Time.deltaTime * 8);
		m_jaw_joint.transform.localEulerAngles = m_jaw_current;

		Debug.Log(m_jaw_joint.transform.localEulerAngles.x);

		// m_previous_pose starts at 0 and Start sets pose 1, so the first LateUpdate already
		// blends.
		if(m_current_pose != m_previous_pose){
			BlendPoses();
		}
		m_previous_pose = m_current_pose;
	}

	void PickBlendPose(){
		//random pose to evaulate into the first if in BlendPoses()
		m_random_pose = Random.Range(1, 4);
		Debug.Log(m_random_pose);
		m_random_pose = checkSameRandomNumber(m_random_pose, m_previous_random_pose); //checks to see if previous number is the same. if it is it runs again
		m_current_pose = m_random_pose;
		m_previous_random_pose = m_random_pose;
	}

	/// <summary>
	/// Random.Range(1, 4) yields 1 to 3, so each retry differs from the previous pose two times in
	/// three and the recursion ends quickly.
	/// </summary>
	int checkSameRandomNumber(int cur_random, int previous_random)
	{
		if(cur_random == previous_random){
			cur_random = Random.Range(1, 4);
			//run this function again
			return checkSameRandomNumber(cur_random, previous_random);
		}
		return cur_random;
	}


	void BlendPoses(){
		// Picks only yield 1 to 3. Cases 0 and 4 are reached only if m_current_pose is set from
		// outside, and case 4 just logs.
		switch(m_current_pose){

		case 0:
			m_facial_state = "f_facial_Rest_1";
			m_Animator.CrossFade (m_facial_state, m_crossfade_speed,1,0);
			break;
		case 1:
			m_facial_state = "f_facial_Rest_1";
			m_Animator.CrossFade (m_facial_state, m_crossfade_speed,1,0);
			break;
		case 2:			
			m_facial_state = "f_facial_A";
			m_Animator.CrossFade (m_facial_state, m_crossfade_speed,1,0);
			break;
		case 3:
			m_facial_state = "f_facial_O";
			m_Animator.CrossFade (m_facial_state, m_crossfade_speed,1,0);
			break;
		case 4:
			Debug.Log("W Pose");
			break;
		}
	}




}
