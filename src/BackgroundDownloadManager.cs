/*
 * Downloads the given stages through the injected GameUpdater with AutoResumeOnFailure set. It
 * then loads each named bundle in order, waiting for each load to finish before starting the next.
 * The work runs as a coroutine on this component, so it stops if the object is deactivated or
 * destroyed.
 */
using UnityEngine;
using System.Collections;
using BRIBERO;
using BRIBERO.AssetBundles;
using System.Collections.Generic;
using Zenject;

/// <summary>
/// Manages downloads of optional AssetBundles (CBT, etc)
/// </summary>
public class BackgroundDownloadManager : MonoBehaviour
{
	[Inject]
	public GameUpdater GameUpdater {get;set;}
	

	public BackgroundDownloadManager()
	{
	}
	
	public void BeginBackgroundDownload(string[] stagesToDownload, string[] bundlesToOpen)
	{
		StartCoroutine(BackgroundDownload(stagesToDownload, bundlesToOpen));
	}
	
	private IEnumerator BackgroundDownload(string[] stagesToDownload, string[] bundlesToOpen)
	{
		yield return StartCoroutine(GameUpdater.DownloadStages(new DownloadStagesRequest()
		{
			Stages = stagesToDownload,
			AutoResumeOnFailure = true,
		}));
		
		foreach(string bundle in bundlesToOpen)
		{
			BundleLoadOperation loadOperation = Singleton<BundleManager>.Instance.LoadBundleAsync(bundle);
			if(loadOperation != null)
			{
				yield return StartCoroutine(loadOperation);
			}
		}
	}
}
