/*
 * Collects per-request statistics in a static list and uploads them in batches. Add records only
 * while enabled, under Lock, because operations report from their finalizers. Enable starts the
 * Sender coroutine once on GalvodorApiAdapter.Instance. Disabling later stops collection but
 * leaves the sender running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GalvodorApiStats
{
#pragma warning disable 0649

    [Serializable]
    public class Statistic
    {
        public string m;
        public string u;
        public string id;
        public int d;
        public int t;
        public int r;
    }

    [Serializable]
    public class Statistics
    {
        public List<Statistic> requests;
    }
#pragma warning restore 0649

    static private List<Statistic> statistics = new List<Statistic>();
    static private bool Enabled = false;
    static private readonly object Lock = new object();
    static private bool SenderEnabled = false;

    static public void Add(Statistic stats)
    {
        if (!GalvodorApiStats.Enabled)
        {
            return;
        }

        lock (Lock)
        {
            GalvodorApiStats.statistics.Add(stats);
        }
    }

    static public void Enable(bool enable)
    {
        GalvodorApiStats.Enabled = enable;
        if (GalvodorApiStats.SenderEnabled || !GalvodorApiStats.Enabled)
        {
            return;
        }
        GalvodorApiStats.SenderEnabled = true;

        GalvodorApiAdapter.Instance.StartCoroutine(GalvodorApiStats.Sender());
    }

    static private IEnumerator Sender()
    {
        for (;;)
        {
            yield return new WaitForSeconds(60);

            lock (Lock)
            {
                // Every 60 seconds, sends only if the oldest entry is more than 120 server seconds
                // old.
                if (statistics.Count > 0 &&
                    GalvodorApiGeneral.GetServerTimestampNow() - statistics[0].t > 120)
                {
                    Statistics stats = new Statistics();
                    stats.requests = statistics;
                    // Serializing before Clear is needed because requests refers to the same list;
                    // clearing first would send an empty batch.
                    string json = JsonUtility.ToJson(stats);
                    statistics.Clear();

                    GalvodorApiOperation operation = GalvodorApiAdapter.Instance.Upload("PUT", "/analytics/client", json);
                    // DisableStats keeps this upload from adding its own statistic to the next
                    // batch.
                    operation.DisableStats = true;

                    GalvodorApiAdapter.Instance.StartCoroutine(operation);
                }
            }
        }
    }
}
