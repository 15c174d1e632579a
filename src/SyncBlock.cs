/*
 * Cooperative lock for coroutines. Lock yields each frame while another owner holds the block,
 * then records the new owner; Unlock clears the owner whoever holds it. Outside code goes through
 * Locker, which releases its previous block before locking and releases again in its finaliser.
 */
using Zenject;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

public class SyncBlock
{
	public class Locker
	{
		SyncBlock m_target;

		~Locker()
		{
			Unlock();
		}

		public IEnumerator Lock(SyncBlock target, string owner)
		{
			Unlock();

			yield return target.Lock(owner);

			m_target = target;
		}

		public void Unlock()
		{
			if (m_target != null)
			{
				m_target.Unlock();
				m_target = null;
			}
		}
	}

	string m_owner;

	protected IEnumerator Lock(string owner)
	{
		while (m_owner != null)
			yield return null;

		m_owner = owner;
	}

	protected void Unlock()
	{
		m_owner = null;
	}

	public bool Locked()
	{
		return null != m_owner;
	}
};
