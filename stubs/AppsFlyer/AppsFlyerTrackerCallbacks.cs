// Stand-in for the AppsFlyer SDK's AppsFlyerTrackerCallbacks component, which receives the SDK's callbacks; none come here.
using UnityEngine;

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
}
