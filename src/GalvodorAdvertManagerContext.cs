/*
 * Per-show data passed through AdvertManager to GalvodorAdvertManager: the analytics dictionary
 * filled in across states, and the caller's start, finish and cancel events.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GalvodorAdvertManagerContext
{
    public Dictionary<string, object> AnalyticsData;
    public UnityEvent OnStart;
    public UnityEvent OnFinished;
    public UnityEvent OnCanceled;
}
