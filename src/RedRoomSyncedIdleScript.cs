using UnityEngine;

public class RedRoomSyncedIdleScript : MonoBehaviour 
{
	public Animator[] m_idleCharacterArray;

	private int m_syncedIdleHash = Animator.StringToHash("SyncedIdle");

	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
        // The 'i' key triggers the synced idle, which is intended for testing.
        if (Input.GetKeyDown("i"))
		{
			StartIdle();
		}
	}

	void StartIdle()
	{
		foreach (var anim in m_idleCharacterArray)
		{
			anim.SetTrigger(m_syncedIdleHash);
		}
	}
}
