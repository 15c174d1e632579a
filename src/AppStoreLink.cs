using UnityEngine;

public class AppStoreLink : MonoBehaviour
{
    public void OpenAppStoreLink()
    {
        // Opens whatever URL GalvodorApiAdapter returns for URLResource.Game.
        Application.OpenURL(GalvodorApiAdapter.GetURL(URLResource.Game));        
    }
}
