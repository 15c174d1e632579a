/*
 * Issues a GET that starts itself from the constructor. A cache hit completes synchronously, with
 * StatusCode OK and Done set and no request created. A miss builds an HttpWebRequest and starts
 * it, and the base class's static callbacks handle the response.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using UnityEngine;
using BRIBERO;

/// <summary>
/// A GET that is served from GalvodorApiCache when a cached body exists, and otherwise sent over the
/// network.
/// </summary>
public class GalvodorApiOperationDownload : GalvodorApiOperation
{
    public GalvodorApiOperationDownload(WebHeaderCollection headers, Uri uri) :
        base(headers, uri)
    {
        this.Begin();
    }

    protected override void Begin()
    {
        base.Begin();
        this.Log("Download Operation: " + this.m_uri.AbsoluteUri);

        int seconds;
        string cached = GalvodorApiCache.Get(this.m_uri.AbsoluteUri, out seconds);
        if (!string.IsNullOrEmpty(cached))
        {
            this.StatusCode = System.Net.HttpStatusCode.OK;
            this.OperationCompleteCallback(cached, null, null);
            this.Done = true;
            return;
        }

        this.m_httpRequest = (HttpWebRequest)WebRequest.Create(this.m_uri);

        this.m_httpRequest.Method = "GET";
        this.SetupHeaders(ref this.m_httpRequest);
        // Only a non-negative seconds value from the cache lookup adds a max-age request header.
        if (seconds >= 0)
        {
            this.m_httpRequest.Headers.Add(HttpRequestHeader.CacheControl, "max-age=" + seconds);
        }

        this.Started = true;

        // With the NetworkDelay developer option, the request starts 5000 ms later from a one-shot
        // timer thread.
        if (Singleton<DevOptions>.Instance.GetBoolOption(DevOptions.DevBoolOption.NetworkDelay))
        {
            this.timer = new System.Timers.Timer(5000);
            this.timer.Elapsed += (sender, e) =>
                {
                    this.BeginInternal();
                };

            this.timer.AutoReset = false;
            this.timer.Enabled = true;
        }
        else
        {
            this.BeginInternal();
        }
    }

    void BeginInternal()
    {
        IAsyncResult result = this.m_httpRequest.BeginGetResponse(GetResponseCallback, this);
        // Registers TimeoutCallback to abort the request if no response arrives within
        // DefaultTimeout milliseconds.
        ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, TimeoutCallback, this, DefaultTimeout, true);
    }
}
