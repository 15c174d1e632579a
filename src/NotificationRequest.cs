using UnityEngine;

public class NotificationRequest : MonoBehaviour {

	public void Request () {

        #if UNITY_IOS
            iOSTrackingIntegration.RequestTrackingPermission();
        #endif
    }
}
