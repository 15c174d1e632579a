/*
 * Registers the application-wide Zenject bindings, each as a single shared instance. Most are
 * components created on their own game objects. AnalyticsHelper and SocialManager are bound with
 * ToSingle, and AnalyticsManager is created from a prefab. These instances fill the [Inject]
 * fields of classes such as AnalyticsManager and NotificationManager.
 */
using UnityEngine;
using Nebula;

public class GlobalInstaller : Zenject.MonoInstaller
{
	[SerializeField] private GameObject m_analyticsManagerPrefab;

	public override void InstallBindings()
	{
		Container.Bind<GalvodorApiAdapter>().ToSingleGameObject();
		Container.Bind<GalvodorApiGeneral>().ToSingleGameObject();
		Container.Bind<PlayerProfile>().ToSingleGameObject();
		Container.Bind<PlayerInventory>().ToSingleGameObject();
		Container.Bind<GalvodorApiLeaderboard>().ToSingleGameObject();
		Container.Bind<GalvodorApiMessenger>().ToSingleGameObject();		
		Container.Bind<AnalyticsHelper>().ToSingle();
		// Built from the serialized prefab, so m_analyticsManagerPrefab must be assigned in the
		// inspector. AnalyticsManager's API key fields come from that prefab.
		Container.Bind<AnalyticsManager>().ToSinglePrefab(m_analyticsManagerPrefab);
		Container.Bind<SocialManager>().ToSingle();
		Container.Bind<BRIBERO.GameUpdater>().ToSingleGameObject();
		Container.Bind<BackgroundDownloadManager>().ToSingleGameObject();
		Container.Bind<ObjectCacheManager>().ToSingleGameObject();
		Container.Bind<FacebookManager>().ToSingleGameObject();
		Container.Bind<AppsFlyerManager>().ToSingleGameObject();
		Container.Bind<AppsFlyerTrackerCallbacks>().ToSingleGameObject();
		Container.Bind<GameStateVariables>().ToSingleGameObject();
		Container.Bind<Match3Objectives>().ToSingleGameObject();
		Container.Bind<PurchasableItemData>().ToSingleGameObject();
		Container.Bind<DaysTrainedLog>().ToSingleGameObject();
		Container.Bind<DressForDanceLog>().ToSingleGameObject();
        // The analytics factory uses the API base URI, the stored one as GalvodorApiAdapter does,
        // with "/analytics" appended.
        Container.Bind<NebulaFactory>().ToSingleMethod(c => new NebulaFactory(PlayerPrefs.GetString("NebulaURI", GalvodorApiAdapter.DefaultBaseURI()) + "/analytics"));

	}
}
