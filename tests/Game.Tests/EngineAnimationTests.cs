/*
 * Checks two animation timings without scripted steps: DanceControl keeps both dancers out of idle
 * while a half step move's clip plays, and a fame map step plays its reward effects in turn. The
 * first test builds its own controller and animators on a reset engine loop. The second runs
 * inside a GameEnvironment with effects made by hand.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EngineAnimationTests
{
	[Fact]
	public void A_dance_move_keeps_the_couple_out_of_idle_until_its_clip_has_played_out()
	{
		// No GameEnvironment is made here, so the loop is reset by hand before the objects are
		// built.
		EngineLoop.Reset();
		var controller = new RuntimeAnimatorController();
		AnimatorState idle = controller.AddState("Idle", 1f);
		idle.AddStateMachineBehaviour<DanceEnterIdle>();
		controller.AddState("SpecialRed_Half", 0.5f).AddTransition(idle, true);
		GameObject holder = new GameObject("DanceControl");
		holder.SetActive(false);
		DanceControl dance = holder.AddComponent<DanceControl>();
		dance.m_femaleAnim = new GameObject("Female").AddComponent<Animator>();
		dance.m_maleAnim = new GameObject("Male").AddComponent<Animator>();
		dance.m_femaleAnim.runtimeAnimatorController = dance.m_maleAnim.runtimeAnimatorController = controller;
		// The special's name plus the suffix gives the state checked below: "SpecialRed" + "_Half"
		// = "SpecialRed_Half".
		dance.m_animListSpecials = new[] { "SpecialRed" };
		dance.m_animListHalfStepSuffixes = new[] { "_Half" };

		EngineLoop.Step();
		Assert.True(dance.IsInIdle());
		dance.TrainingMatch(0);
		EngineLoop.Run(15);
		Assert.False(dance.IsInIdle());
		Assert.True(dance.m_femaleAnim.GetCurrentAnimatorStateInfo(0).IsName("SpecialRed_Half"));
		// The 0.5 s clip ends within two more frames, and its transition takes both dancers back
		// to idle.
		EngineLoop.Run(2);
		Assert.True(dance.IsInIdle());
	}

	[Fact]
	public void A_passed_fame_step_plays_its_reward_effects_one_after_the_other()
	{
		using var env = new GameEnvironment();
		env.Play("scene Match3SceneLive");
		GameObject go = new GameObject("Step", typeof(RectTransform), typeof(Image));
		FameMapStep step = go.AddComponent<FameMapStep>();
		var effects = new List<FamemapVFXReference>();
		foreach (string type in new[] { "SoftCurrency", "HardCurrency" })
		{
			ParticleSystem vfx = new GameObject(type).AddComponent<ParticleSystem>();
			// Each effect plays once for 1 s with no loop, so the first one can be seen stopped
			// while the second plays.
			vfx.playOnAwake = vfx.loop = false;
			vfx.duration = 1f;
			effects.Add(new FamemapVFXReference { Type = type, Id = "", VFX = vfx });
		}
		Placeholders.Set(step, "m_vfxList", effects);
		step.Rewards.Add(new RewardItem { type = "SoftCurrency", id = "SoftCurrency", quantity = 5 });
		step.Rewards.Add(new RewardItem { type = "HardCurrency", id = "HardCurrency", quantity = 1 });

		// Going from not passed to passed starts the reward effects.
		step.SetBeenPassed(false, false);
		step.SetBeenPassed(true, false);
		EngineLoop.Run(20);
		// After 20 frames only the first effect plays; after 15 more it has stopped and the second
		// is playing.
		Assert.True(effects[0].VFX.isPlaying);
		Assert.False(effects[1].VFX.isPlaying);
		EngineLoop.Run(15);
		Assert.True(effects[0].VFX.isStopped);
		Assert.True(effects[1].VFX.isPlaying);
	}
}
