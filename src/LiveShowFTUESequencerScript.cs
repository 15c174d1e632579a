/*
 * Plays a looping four-stage animation. Stage 1 starts at once and stages 2 to 4 start after their
 * own delays; at m_repeat_time all stages are hidden and the sequence restarts half a second
 * later.
 */
using UnityEngine;

public class LiveShowFTUESequencerScript : MonoBehaviour
{
	public Animator m_stage1_animator;
	public Animator m_stage2_animator;
	public Animator m_stage3_animator;
	public Animator m_stage4_animator;

	public float m_s2_trigger_time;
	public float m_s3_trigger_time;
	public float m_s4_trigger_time;

	public float m_repeat_time;

	/// <summary>
	/// Trigger names are hashed once per instance, so SetTrigger does no string lookup on each
	/// call.
	/// </summary>
	int m_start_trigger = Animator.StringToHash("start");
	int m_hide_trigger = Animator.StringToHash("hide");

	private void Start()
	{
		StartSequence();
	}

	private void StartSequence()
	{
		// Every delay is measured from this call, not from the previous stage. Delays of 1, 2 and
		// 3 seconds therefore start the stages one second apart.
		Invoke("TriggerStage2", m_s2_trigger_time);
		Invoke("TriggerStage3", m_s3_trigger_time);
		Invoke("TriggerStage4", m_s4_trigger_time);

		Invoke("Repeat", m_repeat_time);

		m_stage1_animator.SetTrigger(m_start_trigger);
	}

	private void TriggerStage2()
	{
		m_stage2_animator.SetTrigger(m_start_trigger);
	}

	private void TriggerStage3()
	{
		m_stage3_animator.SetTrigger(m_start_trigger);
	}

	private void TriggerStage4()
	{
		m_stage4_animator.SetTrigger(m_start_trigger);
	}

	private void Repeat()
	{
		m_stage2_animator.SetTrigger(m_hide_trigger);
		m_stage3_animator.SetTrigger(m_hide_trigger);
		m_stage4_animator.SetTrigger(m_hide_trigger);
		m_stage1_animator.SetTrigger(m_hide_trigger);
		// One cycle lasts m_repeat_time plus 0.5 seconds, so with m_repeat_time 6 the stages
		// restart every 6.5 seconds.
		Invoke("StartSequence", 0.5f); //We need to wait till the stages has been hidden before restarting it
	}
}
