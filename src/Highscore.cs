/*
 * Keeps a best score per level in PlayerPrefs and, when a higher one is saved, sends it to a score
 * server as a form-encoded HTTP POST through HttpWebRequest's asynchronous Begin/End calls.
 * SaveScore compares against the value GetLocalCurrentScore last loaded, stores the new score,
 * then starts a coroutine that fires the request and polls a static OnlineRequest once per frame.
 * Thread-pool callbacks carry the request through writing the body held in the static byteArray,
 * reading the response and classifying its status, and end by setting the state to finished. A
 * registered wait handle marks a timeout if either stage stalls, and Init sets process-wide
 * connection and certificate settings.
 */
using System.Net;
using System.Text;
using HutongGames.PlayMaker;
using UnityEngine;
using System.Collections;
using System.IO;
using System.Threading;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using System.Net.Security;

public class Highscore : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key prefix; the level number is appended to it, so level 3 reads and writes the
    /// key made of this prefix followed by "3".
    /// </summary>
    public const string LokalScorePrefix ="dskfjs4";
    public const string GlobalRankPrefix ="asdfg3e4";
    /// <summary>
    /// Holds whatever GetLocalCurrentScore last loaded, or -1 when the level has no stored score.
    /// It starts at 0, so a score of 0 is not saved until a load sets -1.
    /// </summary>
    private int currentHighscore;
    private int currentRank;
    #region web request
    public const string ServerAdress = "https://scores.example/";
    /// <summary>
    /// Only one request is tracked at a time, and each NewRequest replaces it. Thread-pool
    /// callbacks write it while the coroutine reads it on the main thread.
    /// </summary>
    static OnlineRequest request = null;
    /// <summary>
    /// NewRequest sets started; FinishWebRequest and AbortRequest set finished; TimeoutCallback
    /// sets timeout. The coroutine uses downloading only as the starting value of its local copy.
    /// </summary>
    public enum OnlineStateEnum { none, started, downloading, uploading, finished, timeout };
    public class OnlineRequest
    {
        public OnlineStateEnum state;
        public bool success;
        /// <summary>
        /// Unix seconds when NewRequest ran, then replaced by the elapsed seconds once the response
        /// body is read.
        /// </summary>
        public int time;
        /// <summary>
        /// Holds the response body once it is read, or the status-code name that
        /// CheckRequestResponse writes for failing codes when the body cannot be read.
        /// </summary>
        public string returnVal;   
        /// <summary>
        /// The constructor uses Accepted, but Init and NewRequest overwrite it with Unused, which
        /// marks that no response has arrived yet.
        /// </summary>
        public HttpStatusCode statusCode; 
        public OnlineRequest()
        {
            state = OnlineStateEnum.none;
            success = true;
            time = 0;
            returnVal = string.Empty;
            statusCode = HttpStatusCode.Accepted;
        }
    }

    /// <summary>
    /// State handed to RegisterWaitForSingleObject. Handle is assigned only after registration
    /// returns, so a callback that fires first sees it as null.
    /// </summary>
    public class TaskInfo
    {
        public string OtherInfo = "default";
        public RegisteredWaitHandle Handle = null;
    }
    #region Debug
    const string DebugTestColor = "<color=magenta>";
    const string DebugHttpColor = "<color=cyan>";
    const string DebugServicePointColor = "<color=yellow>";
    const string DebugSSLColor = "<color=orange>";
    const string DebugHighlightColor = "<color=green>";
    const string DebugIAPColor = "<color=brown>";
    const string DebugColorEnd = "</color>";
    #endregion
    /// <summary>
    /// Timeout in milliseconds of the most recently created web request.
    /// </summary>
    static int currentRequestTimeout;
    /// <summary>
    /// Hash of the service point that served the last completed response.
    /// </summary>
    static int previousHashCode;
    /// <summary>
    /// Request body bytes shared between AddFields, which fills them, and RequestStreamCallback,
    /// which writes them. AbortRequest and CleanResponse clear them.
    /// </summary>
    static byte[] byteArray;
    static X509Certificate localCertificate;
    #endregion

    /// <summary>
    /// Returns true only when the score is strictly greater than the loaded best. It then writes
    /// the score locally and starts the upload, and the local write stands even when the upload
    /// later finds no network.
    /// </summary>
    public bool SaveScore(int score, int level)
    {

        // The comparison uses the value from the last GetLocalCurrentScore call, because saving
        // here does not update currentHighscore.
        if (score > currentHighscore)
        {
            PlayerPrefs.SetInt(LokalScorePrefix+level, score);
            StartCoroutine(SaveScoreOnline(score, level));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Loads into currentHighscore the stored best for the level, or -1 when none exists, and
    /// returns it. SaveScore then compares against this value.
    /// </summary>
    public int GetLocalCurrentScore(int level) 
    {
        if (PlayerPrefs.HasKey(LokalScorePrefix+level)) 
        {
            currentHighscore = PlayerPrefs.GetInt(LokalScorePrefix+level);
        } 
        else 
        {
            currentHighscore = -1;
        }
        return currentHighscore;
    }

    /// <summary>
    /// Waits on the nested request coroutine, so it ends when that coroutine ends.
    /// </summary>
    IEnumerator SaveScoreOnline(int score,int level)
    {
        yield return StartCoroutine(OnlineRequestCoro(score, level));       
    }

    IEnumerator OnlineRequestCoro(int score, int level)
    {
        switch(Application.internetReachability)
        {
            #pragma warning disable 162
        case NetworkReachability.ReachableViaCarrierDataNetwork:
        case NetworkReachability.ReachableViaLocalAreaNetwork: break;
        default: yield break;
            #pragma warning restore 162
        }
        // 10 * 1000 = 10000 ms serves as the HttpWebRequest timeout and as the wait limit for each
        // of the two asynchronous stages. The pairs become the body score=120&level=3 for score
        // 120 on level 3.
        MakeRequest(ServerAdress, 10 * 1000, new string[] { "score", score.ToString(), "level", level.ToString() });
        // Seeded with a value other than finished so the loop body runs at least once.
        OnlineStateEnum currentState = OnlineStateEnum.downloading;
        // The loop ends on the finished state, or after logging a timeout, as no callback may set
        // finished then.
        while (currentState != OnlineStateEnum.finished)
        {
            // The state is read before yielding and checked after, so a timeout seen this frame
            // ends the coroutine on the next frame. A request already aborted during MakeRequest
            // reads finished and leaves the loop at once.
            currentState = ReturnOnlineRequestState();
            yield return null;
            if (currentState == OnlineStateEnum.timeout)
            {
                Debug.Log("No try again after timeout!");
                yield break;
            }
        }
    }

    /// <summary>
    /// Sets process-wide ServicePointManager options that apply to every HttpWebRequest: one
    /// service point, two connections, 20 s idle time, no Expect: 100-continue, revocation checks
    /// and TLS 1.2 only. The byte array is parsed into localCertificate, and the X509Certificate
    /// constructor throws if the bytes are not a certificate.
    /// </summary>
    public static void Init(byte[] certObj)
    {
        request = new OnlineRequest();
        request.statusCode = HttpStatusCode.Unused;
        ServicePointManager.MaxServicePoints = 1;
        ServicePointManager.MaxServicePointIdleTime = 20 * 1000;
        ServicePointManager.UseNagleAlgorithm = true;
        ServicePointManager.Expect100Continue = false;
        ServicePointManager.CheckCertificateRevocationList = true;
        ServicePointManager.DefaultConnectionLimit = 2;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        localCertificate = new X509Certificate(certObj);
        // The server certificate is accepted exactly when the platform reports no SSL policy
        // errors.
        ServicePointManager.ServerCertificateValidationCallback =
        new RemoteCertificateValidationCallback
        (delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        });
    }

    #region request/response methods
    /// <summary>
    /// Resets the shared request, builds the POST and hands it to AddFields, which starts the
    /// asynchronous chain, so this returns before any network work finishes. If creation fails,
    /// CreateWebRequest has already called AbortRequest.
    /// </summary>
    void MakeRequest(string url, int timeout, string[] fields)
    {
        NewRequest();
        HttpWebRequest ourWebRequest;
        CreateWebRequest(url, string.Empty, timeout, out ourWebRequest);
        if (ourWebRequest == null) return;
        AddFields(fields, ourWebRequest);
    }

    void NewRequest()
    {
        request = new OnlineRequest();
        request.statusCode = HttpStatusCode.Unused;
        request.state = OnlineStateEnum.started;
        // Whole seconds since the Unix epoch, truncated to int.
        request.time = (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
    }

    /// <summary>
    /// Marks the request finished and failed so the polling coroutine stops, and drops the pending
    /// body.
    /// </summary>
    void AbortRequest()
    {
        byteArray = null;
        request.success = false;
        request.state = OnlineStateEnum.finished;
    }

    /// <summary>
    /// The port string is appended straight to the URL, and callers pass an empty string. If
    /// creation throws, the connection group for the server address is closed and creation is tried
    /// once more. A second failure aborts and leaves the out value null.
    /// </summary>
    void CreateWebRequest(string url, string port, int timeout, out HttpWebRequest thisWebRequest)
    {
        try
        {
            thisWebRequest = System.Net.WebRequest.Create(url + port) as HttpWebRequest;
        }
        catch (Exception err)
        {
            System.Net.ServicePoint oldSP = System.Net.ServicePointManager.FindServicePoint(ServerAdress, null);
            if (oldSP != null) { oldSP.CloseConnectionGroup(ServerAdress); }
            try
            {
                thisWebRequest = System.Net.WebRequest.Create(url + port) as HttpWebRequest;
            }
            catch (Exception)
            {
                AbortRequest();
                thisWebRequest = null;
                return;
            }
        }
        // A null proxy sends the request directly. The Revalidate cache level makes any cached
        // entry be checked with the server.
        thisWebRequest.Proxy = null;
        thisWebRequest.Credentials = CredentialCache.DefaultCredentials;
        thisWebRequest.Method = "POST";
        thisWebRequest.Timeout = timeout;
        currentRequestTimeout = timeout;
        thisWebRequest.ContentType = "application/x-www-form-urlencoded";
        thisWebRequest.ProtocolVersion = HttpVersion.Version11;
        thisWebRequest.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.Revalidate);
        thisWebRequest.ServicePoint.Expect100Continue = false;
    }

    /// <summary>
    /// Fields are read as name/value pairs: {"score","120","level","3"} gives "score=120" (9 bytes)
    /// and "&amp;level=3" (8 bytes), 17 bytes in all. ContentLength must match the byte count
    /// written later in RequestStreamCallback.
    /// </summary>
    void AddFields(string[] fields, HttpWebRequest ourWebRequest)
    {
        if (fields != null && fields.Length > 0)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < fields.Length; i = i + 2)
            {
                if (i == 0)
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(fields[i]));
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes("&" + fields[i]));
                }
                bytes.AddRange(Encoding.UTF8.GetBytes("=" + fields[i + 1]));
            }
            byteArray = bytes.ToArray();
            ourWebRequest.ContentLength = byteArray.Length;
            bytes.Clear();
        }
        else
        {
            ourWebRequest.ContentLength = 0;
            byteArray = new byte[0];
        }

        TaskInfo t = new TaskInfo();
        t.OtherInfo = "AddFields::BeginGetRequestStream";
        try
        {
            IAsyncResult pendingAsyncBeginGetRequestStreamResult
                    = ourWebRequest.BeginGetRequestStream(new AsyncCallback(RequestStreamCallback), ourWebRequest);

            // Registers a one-shot wait on the pending stream operation with the request's own
            // timeout. If the stream is not granted in time, TimeoutCallback runs with timedOut
            // true; otherwise it runs once the operation completes and unregisters the wait.
            t.Handle =
            ThreadPool.RegisterWaitForSingleObject(
            pendingAsyncBeginGetRequestStreamResult.AsyncWaitHandle,
            new WaitOrTimerCallback(TimeoutCallback),
            t,
            ourWebRequest.Timeout,
            true);

        }
        catch (Exception err)
        {
            // A failure to start the stream request aborts at once, so the coroutine sees finished
            // on its next poll.
            AbortRequest();
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread when the request stream is ready. It writes the shared body,
    /// then starts the response stage under a second timed wait registration.
    /// </summary>
    void RequestStreamCallback(IAsyncResult result)
    {
        HttpWebRequest ourWebRequest;
        try
        {
            ourWebRequest = (HttpWebRequest)result.AsyncState;
        }
        catch (WebException e)
        {
            AbortRequest();            
            return;
        }
        catch (Exception)
        {
            AbortRequest();            
            return;
        }

        try
        {
            // The stream is disposed before BeginGetResponse so the body whose length
            // ContentLength declared is complete before the response is requested.
            using (Stream stream = ourWebRequest.EndGetRequestStream(result))
            {
                stream.Write(byteArray, 0, byteArray.Length);
                stream.Close();
            }
        }
        catch (WebException e)
        {
            Debug.Log("EndGetRequestStream WebException: "+ e.Message);
            AbortRequest();
            return;
        }

        TaskInfo t = new TaskInfo();
        t.OtherInfo = "PostDataCallback::BeginGetResponse";
        try
        {
            // FinishWebRequest receives the request through AsyncState, the same way this callback
            // received it.
            IAsyncResult pendingAsyncBeginGetResponseResult = ourWebRequest.BeginGetResponse(new AsyncCallback(FinishWebRequest), ourWebRequest);

            t.Handle = ThreadPool.RegisterWaitForSingleObject(pendingAsyncBeginGetResponseResult.AsyncWaitHandle,
            new WaitOrTimerCallback(TimeoutCallback),
            t,
            ourWebRequest.Timeout,
            true);
            return;
        }
        catch (WebException)
        {
            AbortRequest();
            return;
        }
        catch(Exception)
        {
            AbortRequest();
            return;
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread when the response arrives. It classifies the status, reads the
    /// body on both the success and failure paths, and only then sets the state to finished.
    /// </summary>
    void FinishWebRequest(IAsyncResult result)
    {
        Debug.Log("FinishWebRequest");
        HttpWebRequest webRequest2;
        try
        {
            webRequest2 = (HttpWebRequest)result.AsyncState;
        }
        catch (WebException e)
        {
            Debug.Log("webRequest 2 was timed out or aborted. " + e.Message);
            AbortRequest();
            return;
        }
        catch (Exception e)
        {
            Debug.Log("webRequest 2 was timed out or aborted. " + e.Message);
            AbortRequest();
            return;
        }
        HttpWebResponse webResponse;
        try
        {
            webResponse = (HttpWebResponse)webRequest2.EndGetResponse(result);
        }
        catch (WebException httpErr)
        {
            // A WebException from a non-success status still carries the server's HttpWebResponse,
            // so that response goes on to classification instead of aborting. Failures with no
            // response leave it null and abort below.
            webResponse = httpErr.Response as HttpWebResponse;
            Debug.Log(DebugHttpColor + "WebException at FinishWebRequest: " + httpErr.Message + DebugColorEnd);
        }
        catch (Exception e)
        {
            Debug.Log(DebugHttpColor + "Main Exception raised!, Message:" + e.Message + DebugColorEnd);
            AbortRequest();
            return;
        }
        if (webResponse == null)
        {
            AbortRequest();
            return;
        }
        // Sets statusCode and success, and for failing codes puts the code's name in returnVal. A
        // body read later overwrites that name.
        CheckRequestResponse(ref webResponse);
        CheckServicePoint(webRequest2.ServicePoint);



        if (request.success)
        {
            using (Stream stream = webResponse.GetResponseStream())
                using (StreamReader sr = new StreamReader(stream))
            {
                // Turns the start stamp into elapsed seconds: started at 1000, read at 1004, so
                // time becomes 4.
                request.time = (int)(System.DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - request.time;
                request.returnVal = sr.ReadToEnd();
                sr.Close();
            }
            webResponse.Close();
        }
        else
        {
            // On the failure path a body read error is only logged, so returnVal keeps the
            // status-code name set earlier, and the response is closed either way.
            try
            {
                using (Stream stream = webResponse.GetResponseStream())
                    using (StreamReader sr = new StreamReader(stream))
                {
                    request.time = (int)(System.DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - request.time;
                    request.returnVal = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (WebException httpErr)
            {
                Debug.Log(DebugHttpColor + "WebException. " + httpErr.Message + DebugColorEnd);
            }
            catch (Exception e)
            {
                Debug.Log(DebugHttpColor + "System.Exception. " + e.Message + DebugColorEnd);
            }
            finally
            {
                webResponse.Close();
            }           
        }
        // Set after returnVal and time are written so the polling side sees a complete result once
        // it reads finished.
        request.state = OnlineStateEnum.finished;
        Debug.Log("request state finished.");
        CleanResponse();
    }

    /// <summary>
    /// Sets request,statusCode, success flag and stores StatusCode return val to the request
    /// </summary>
    void CheckRequestResponse(ref HttpWebResponse r)
    {
        // Success is true only for 200, 201, 202, 204, 205 and 206. Every other code, including
        // 203 and codes not listed, gives false and puts the code's enum name in returnVal, for
        // example "NotFound".
        request.statusCode = r.StatusCode;
        switch (r.StatusCode)
        {
                #region Informational responses
            case HttpStatusCode.Continue:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.SwitchingProtocols:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
                #endregion
                #region Successful responses
            case HttpStatusCode.OK:
                request.success = true;
                break;
            case HttpStatusCode.Created:
                request.success = true;
                break;
            case HttpStatusCode.Accepted:
                request.success = true;
                break;
            case HttpStatusCode.NonAuthoritativeInformation:
                request.returnVal = r.StatusCode.ToString();
                request.success = false;
                break;
            case HttpStatusCode.NoContent:
                request.success = true;
                break;
            case HttpStatusCode.ResetContent:
                request.success = true;
                break;
            case HttpStatusCode.PartialContent:
                request.success = true;
                break;
                #endregion
                #region Redirection
            case HttpStatusCode.MultipleChoices:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.MovedPermanently:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.Found:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.SeeOther:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.NotModified:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.UseProxy:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.TemporaryRedirect:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
                #endregion
                #region Client errors
            case HttpStatusCode.BadRequest:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.Unauthorized:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.PaymentRequired:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.Forbidden:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.NotFound:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.MethodNotAllowed:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.NotAcceptable:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.ProxyAuthenticationRequired:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.RequestTimeout:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.Conflict:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.Gone:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.LengthRequired:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.PreconditionFailed:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.RequestEntityTooLarge:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.RequestUriTooLong:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.UnsupportedMediaType:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.RequestedRangeNotSatisfiable:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.ExpectationFailed:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
                #endregion
                #region Server errors
            case HttpStatusCode.InternalServerError:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.NotImplemented:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.BadGateway:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.ServiceUnavailable:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.GatewayTimeout:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            case HttpStatusCode.HttpVersionNotSupported:
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            #endregion
            #region fault
            default:                
                request.success = false;
                request.returnVal = r.StatusCode.ToString();
                break;
            #endregion
        }
        
    }

    /// <summary>
    /// Records only the hash of the service point that handled the request.
    /// </summary>
    void CheckServicePoint(ServicePoint s)
    {
        previousHashCode = s.GetHashCode();
    }
	/// <summary>
	/// Called by the thread pool either when a registered wait times out or when its operation
	/// completes. A timeout sets the state to timeout without changing success, and the polling
	/// coroutine stops on that state.
	/// </summary>
	void TimeoutCallback(object state, bool timedOut)
	{
		TaskInfo ti;
		try
		{
			ti = (TaskInfo)state;
		}
		catch (Exception e)
		{
			Debug.Log("Could not set state to TaskInfo");
				// Even when the state object cannot be read, a timeout still aborts so the
				// coroutine does not keep polling.
				if (timedOut)
					AbortRequest();
			return;
		}
		if (timedOut)
		{
			request.state = OnlineStateEnum.timeout;
		}
		else
		{
			// Handle is null when the operation completed before AddFields or
			// RequestStreamCallback stored it, and then nothing is unregistered.
			if ((ti != null) && (ti.Handle != null))
				ti.Handle.Unregister(null);
		}
	}

    /// <summary>
    /// Drops the body bytes once the response has been handled.
    /// </summary>
    void CleanResponse()
    {
         byteArray = null;
    }
    /// <summary>
    /// The coroutine calls this every frame, reading the state that the thread-pool callbacks set.
    /// </summary>
    OnlineStateEnum ReturnOnlineRequestState()
    {
        return request.state;
    }
#endregion
}
