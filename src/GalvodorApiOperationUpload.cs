using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using BRIBERO;

/// <summary>
/// Sends a JSON body with the given method; the constructor starts the request at once.
/// </summary>
public class GalvodorApiOperationUpload : GalvodorApiOperation
{
    public GalvodorApiOperationUpload(string method, WebHeaderCollection headers, Uri uri, string data) :
        base(headers, uri)
    {
        this.m_method = method;
        this.m_data = data;
        this.Begin();
    }

    protected override void Begin()
    {
        base.Begin();
        this.Log("Upload Operation: " + this.m_uri.AbsoluteUri);

        this.m_httpRequest = (HttpWebRequest)WebRequest.Create(this.m_uri);
        // Timeout covers synchronous calls only, so the asynchronous path relies on the
        // thread-pool wait in BeginInternal.
        this.m_httpRequest.Timeout = DefaultTimeout;
        this.m_httpRequest.Method = this.m_method;
        this.SetupHeaders(ref this.m_httpRequest);
        this.m_httpRequest.ContentType = "application/json";
        // Disabling Expect: 100-continue sends the body at once instead of waiting for an interim
        // reply from the server.
        this.m_httpRequest.ServicePoint.Expect100Continue = false;
        this.Started = true;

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
        IAsyncResult requestStreamResult = this.m_httpRequest.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), this);
        // This timeout only covers obtaining the request stream; the response started later in
        // GetRequestStreamCallback registers its own wait.
        ThreadPool.RegisterWaitForSingleObject(requestStreamResult.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), this, DefaultTimeout, true);
    }

    /// <summary>  
    /// Callback method to start a web request using an 'beginGetRequestStream' async call  
    /// </summary>  
    protected static void GetRequestStreamCallback(IAsyncResult asynchronousResult)
    {
        GalvodorApiOperationUpload operation = (GalvodorApiOperationUpload)asynchronousResult.AsyncState;
        HttpWebRequest request = operation.m_httpRequest;

        try
        {
            // End the stream request operation   
            Stream postStream = request.EndGetRequestStream(asynchronousResult);
            // Encode the payload to write into the request
            byte[] byteArray = Encoding.UTF8.GetBytes(operation.m_data);
            // Add it to the HTTP request parameters, and close  
            postStream.Write(byteArray, 0, byteArray.Length);
            postStream.Close();

            // Start the web request and pass the operation to the response callback  
            IAsyncResult responseResult = request.BeginGetResponse((new AsyncCallback(GetResponseCallback)), operation);
            ThreadPool.RegisterWaitForSingleObject(responseResult.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), operation, DefaultTimeout, true);
        }
        catch (WebException ex)
        {
            operation.OperationCompleteCallback(null, null, ex);
            operation.Done = true;
            operation.Started = false;
        }
        catch (Exception ex)
        {
            operation.OperationCompleteCallback(null, null, new WebException(ex.Message, ex));
            operation.Done = true;
            operation.Started = false;
        }
    }

    private string m_method;
    private string m_data;
}
