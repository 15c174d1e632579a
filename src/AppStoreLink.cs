using UnityEngine;

public class AppStoreLink : MonoBehaviour
{
    public void OpenAppStoreLink()
    {
        // Opens the game's store page that GalvodorApiAdapter builds.
        Application.OpenURL(GalvodorApiAdapter.GetURL(URLResource.GAMESTORE));        
    }
}
