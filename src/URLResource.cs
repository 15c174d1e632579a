/// <summary>
/// The links that GalvodorApiAdapter.GetURL builds.
/// </summary>
public enum URLResource {

	GAMESTORE

}
