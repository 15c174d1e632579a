/*
 * Loads a sound-engine file package when this handler's trigger fires, and unloads it on any
 * trigger listed in unloadTriggerList. HandleEvent stores the loaded package's ID, and
 * UnloadFilePackage does nothing while that ID is still 0. Awake registers the unload triggers and
 * OnDestroy removes them. The awake, start and destroy trigger IDs are checked directly in those
 * lifecycle methods.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Wwise/AkFilePackage")]
public class AkFilePackage : AkUnityEventHandler
{
	private uint filePackageID = 0;
	public string filePackageLocation = string.Empty;
	public List<int> unloadTriggerList = new List<int>() { -358577003 };
	
	protected override void Awake()
	{
		base.Awake();
		RegisterTriggers(unloadTriggerList, UnloadFilePackage);
			
		if(unloadTriggerList.Contains(AWAKE_TRIGGER_ID))
		{
			UnloadFilePackage(null);	
		}
	}

	protected override void Start()
	{
		base.Start();

		if(unloadTriggerList.Contains(START_TRIGGER_ID))
		{
			UnloadFilePackage(null);	
		}
	}

	public override void HandleEvent(GameObject in_gameObject)
	{
		AkSoundEngine.LoadFilePackage(filePackageLocation, out filePackageID, -1);
	}

	public void UnloadFilePackage(GameObject in_gameObject)
	{
		if(filePackageID != 0)
		{
			AkSoundEngine.UnloadFilePackage(filePackageID);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		UnregisterTriggers(unloadTriggerList, UnloadFilePackage);
		if(unloadTriggerList.Contains(DESTROY_TRIGGER_ID))
		{
			UnloadFilePackage(null);	
		}
	}
}
