/*
 * Creates and registers HTTP operations against a configurable base URI and supplies coroutines
 * that wait on those operations and run a retry prompt. Awake publishes the component as the
 * static instance, restores a base URI saved in PlayerPrefs or falls back to the default, and
 * installs a certificate-validation callback. Download and Upload build the URI, add signed
 * headers only when an id is given, and register the operation with the status collector. Retries
 * go through the OnNetworkOperationNeedsRetry event and the RetryOperation flag, and the
 * coroutines wait until that flag becomes true.
 */
using System.Collections;
using System.Net;
using System.Net.Security;

using System.Security.Cryptography.X509Certificates;

using UnityEngine;
using System;
using BRIBERO;

public class GalvodorApiAdapter : MonoBehaviour {

  public static readonly string BaseURILocal = "http://localhost:3000";
  public static readonly string BaseURIDev = "https://api-dev.example";
  public static readonly string BaseURIProd = "https://api-prod.example";

  public static readonly string SKU = "USA";
  static private GalvodorApiAdapter s_instance = null;

  /// <summary>
  /// Seconds allowed for all retries in WaitOnOperationRepeat, counted from the moment that
  /// coroutine starts.
  /// </summary>
  int m_timeoutTime = 200;

  int m_operationTimeoutTime = 6;

  public event System.Action OnNetworkOperationNeedsRetry;
  /// <summary>
  /// Cleared before each retry prompt; the waiting coroutines resume only after something sets it
  /// to true.
  /// </summary>
  public bool RetryOperation {
    get;
    set;
  }

  public string BaseURI {
    get; private set;
  }


  static System.Net.Security.RemoteCertificateValidationCallback cva = null;

  public static GalvodorApiAdapter Instance {
    get { return s_instance; }
  }

  /// <summary>
  /// With updatePrefs, the URI is stored under the same PlayerPrefs key that Awake reads, so it
  /// survives a restart.
  /// </summary>
  public void SetBaseURI(string newBaseURI, bool updatePrefs = false) {
    Log("Switching CDN to " + newBaseURI + ", sticky = " + updatePrefs);
    BaseURI = newBaseURI;
    if (updatePrefs)
      PlayerPrefs.SetString("NebulaURI", newBaseURI);
  }

  /// <summary>
  /// Only GAMESTORE yields a URL, built as {base}/redirect/game/{store}/{SKU} from DefaultBaseURI
  /// rather than the current BaseURI; any other resource returns null.
  /// </summary>
  public static string GetURL(URLResource urlResource) {

    string domain = DefaultBaseURI();

    switch( urlResource ) {
      case URLResource.GAMESTORE:
        string store = "google-play";
        return string.Format("{0}/redirect/game/{1}/{2}",domain,store,GalvodorApiAdapter.SKU);
      default:
        break;
    }
    return null;
  }

  public static string DefaultBaseURI() {
    return GalvodorApiAdapter.BaseURIProd;
  }

  void Awake () {
    s_instance = this;
    RetryOperation = false;
    string storedBaseURI = null;
    // An empty stored value, including a missing key, falls back to the default base URI.
    storedBaseURI = PlayerPrefs.GetString("NebulaURI");

    if (string.IsNullOrEmpty(storedBaseURI))
      SetBaseURI(DefaultBaseURI());
    else
      SetBaseURI(storedBaseURI);

    // Add validation callback only once
    if (cva == null) {
      // Accepts a server certificate only when the SSL policy reported no errors.
      cva = delegate(object sender,
                    X509Certificate cert,
                    X509Chain      chain,
                    SslPolicyErrors errors
                    ) {
        bool result = errors == SslPolicyErrors.None;
        return result;
      };

    }

    ServicePointManager.ServerCertificateValidationCallback += cva;


  }

  private string GenerateRequestId() {
    return Utilities.GenerateUniqueKey(32);
  }

  private System.Net.WebHeaderCollection GenerateHeaders(Pair<string, string>[] namesAndIds, string method, System.Uri uri, string data, string id, string secret) {
    System.Net.WebHeaderCollection headers = new System.Net.WebHeaderCollection();
    foreach(Pair<string, string > namesAndId in namesAndIds) {
      headers.Set(namesAndId.First,namesAndId.Second);
    }

    GalvodorHeaderSign.Sign (method, uri, headers, data, id, secret);

    return headers;
  }

  /// <summary>
  /// Registration is skipped when no status singleton exists, and AddJob ignores the operation
  /// unless collecting is on.
  /// </summary>
  private void Register(GalvodorApiOperation op) {
    if (GalvodorAPIStatus.Instance != null)
      GalvodorAPIStatus.Instance.AddJob(op);
  }


  /// <summary>
  /// Without an id the request carries no headers at all, not even X-Profile and X-RequestId. With
  /// an id, GenerateHeaders sets them and passes them to GalvodorHeaderSign.Sign with the GET
  /// method, the URI and an empty body.
  /// </summary>
  public GalvodorApiOperation Download(string uriExtension, string id = null, string secret = null, string profile = null) {
    Pair<string, string>[] headerData = 
      {
        new Pair<string, string>("X-Profile",profile),
        new Pair<string, string>("X-RequestId",GenerateRequestId())
      };

    // BaseURI and uriExtension are joined as plain strings; System.Uri throws UriFormatException
    // if the result is not a valid absolute URI.
    System.Uri uri = new System.Uri (BaseURI + uriExtension);

    System.Net.WebHeaderCollection headers =
        string.IsNullOrEmpty(id) ?
          null :
          GenerateHeaders(headerData,"GET", uri, string.Empty, id, secret);

    GalvodorApiOperationDownload op = new GalvodorApiOperationDownload( headers, uri);
    Register(op);

    return op;
  }

  public GalvodorApiOperation Upload(string method, string uriExtension, string data, string id = null, string secret = null, string profile = null) {
    Pair<string, string>[] headerData = 
      {
        new Pair<string, string>("X-Profile",profile),
        new Pair<string, string>("X-RequestId",GenerateRequestId())
      };

    System.Uri uri = new System.Uri (BaseURI + uriExtension);

    // A null body is signed as an empty string but handed to the operation as null.
    System.Net.WebHeaderCollection headers = string.IsNullOrEmpty(id) ?
      null : GenerateHeaders(headerData, method, uri, 
        data != null ? data : string.Empty, id, secret);

    GalvodorApiOperationUpload op = new GalvodorApiOperationUpload(method, headers, uri, data);
    Register(op);

    return op;
  }

  // Waits for op completion, calling OnNetworkOperationNeedsRetry
  // repeatedly if Operation.Response is not set.
  // Eventually times out - in callback mode, relies upon repeated user
  // button usage to keep retrying...
  public IEnumerator WaitOnOperationRepeat(GalvodorApiOperation operation) {

    Log("WaitOnOperationRepeat");
    DateTime startTime = DateTime.UtcNow;

    bool timedOut = false;


    while (true) {
      yield return operation;

      Log("Operation responded " + (operation.Response==null?"null":operation.Response));

      // Stops on a non-empty response, when no retry handler is subscribed, or on a 404, so a
      // missing resource is never retried.
      if (  !string.IsNullOrEmpty(operation.Response) ||
        OnNetworkOperationNeedsRetry == null ||
        operation.StatusCode == System.Net.HttpStatusCode.NotFound)
        yield break;

      Log("Needs Retry");
      // Reset before raising the event, so a handler can set it to true synchronously and skip the
      // wait.
      RetryOperation = false;

      OnNetworkOperationNeedsRetry();

      Log("Operation Called");

      if (!RetryOperation || operation.Busy) {
        Log("Waiting for retry button");
        while (!RetryOperation || operation.Busy) {
          yield return null;
        }
      }

      // The timeout is checked only after a retry is granted, and it includes time spent waiting
      // on the prompt; e.g. if 210 s have passed since the start, the loop ends without retrying.
      timedOut =  DateTime.UtcNow.Subtract(startTime).TotalSeconds >= m_timeoutTime;
      if (timedOut)
        yield break;

      operation.Retry();

    }
  }

  // Ask user if they want to retry or not
  public IEnumerator ShowNetworkRetryAndWait() {
    // With a handler subscribed, this waits until RetryOperation turns true; without one, it only
    // pauses for one second.
    if (OnNetworkOperationNeedsRetry != null) {
      RetryOperation = false;

      OnNetworkOperationNeedsRetry();

      if (!RetryOperation) {
        Log ("ShowNetworkRetryAndWait waiting for retry press");
        while (!RetryOperation) {
          Log ("ShowNetworkRetryAndWait: waiting...");
          yield return null;
        }
        Log ("ShowNetworkRetryAndWait retry pressed");
      }
    } else {
      Log ("ShowNetworkRetryAndWait: No popup - waiting for a second");
      yield return new WaitForSeconds (1);
    }
  }



  private IEnumerator DoOperation(GalvodorApiOperation operation) {
    yield return operation;
    Log("Operation response " + (operation.Response==null?"(null)":operation.Response));
  }  

  private void Log(string text) {
  }

}
