using System;
using UnityEngine;
using BRIBERO;

/// <summary>
/// Selects an random int local to an animator for randomising state transitions.
/// Make sure to match int number to the random animations available
/// </summary>
public class RandomAnimSelector : StateMachineBehaviour
{
	/// <summary>
	/// Static, so one shared value is used across every animator using this behaviour.
	/// </summary>
	private static int m_randomNumber;
	private static int m_counter = 1;

	private int RandomNumber
	{
		get
		{
			// A new value in 0..2 is rolled only on odd counts, so each roll is returned to two
			// consecutive entries.
			if (m_counter % 2 != 0)
			{
				m_randomNumber = UnityEngine.Random.Range(0, 3);
			}

			m_counter++;
			return m_randomNumber;
		}
	}

	override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
	{
		int number = RandomNumber;
		animator.SetInteger("RandomiseAnim", number);
	}
}
