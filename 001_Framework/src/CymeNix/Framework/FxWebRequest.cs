/*
 * Issues HTTP GET requests and returns the body as text or bytes, with its own timeout handling.
 * BeginRequest builds the URL from server, path and query payload, starts the response
 * asynchronously with an FxHttpZipRequestAsyncState as its state, and enrolls it in one static
 * queue that aborts pending requests past their timeout on every framework Tick. EndRequest runs
 * InternalEndRequest on a delegate thread and polls it, aborting the request if its own deadline
 * passes. InternalEndRequest leaves the queue, reads the response and copies out any awaited
 * headers, while FxAsyncState supplies the IAsyncResult plumbing and completes on the framework
 * thread.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Threading;

namespace CymeNix.Framework {
    public class FxHttpZipRequest {
        private const int ImageBufferSize = 8000;
        private string server;
        private string url;
        private string payload;
        private string accept;
        private string cookie;
        /// <summary>
        /// Static and shared by every instance: its constructor runs once, setting the process-wide
        /// connection limit and hooking the framework Tick.
        /// </summary>
        private static FxHttpRequestQueue requestQueue = new FxHttpRequestQueue();

        public string Accept {
            get {
                return accept;
            }
            set {
                accept = value;
            }
        }

        public string Cookie {
            get {
                return cookie;
            }
            set {
                cookie = value;
            }
        }

        public FxHttpZipRequest(string server, string url, string payload) {
            this.server = server;
            this.url = url;
            this.payload = payload;
        }

        /// <summary>
        /// Synchronous wrapper that begins the request and blocks in EndRequest with no user
        /// callback and no awaited headers; it returns a string or a byte array as stringResult
        /// picks, and may return null after a timeout.
        /// </summary>
        public object Request(
            int timeout,
            bool stringResult,
            Encoding encodingUsed) {
            IAsyncResult result = BeginRequest(timeout, stringResult, encodingUsed, null, null);
            object httpResult = EndRequest(result, null);
            return httpResult;
        }

        public IAsyncResult BeginRequest(
            int timeout,
            bool stringResult,
            Encoding encodingUsed,
            AsyncCallback userCallback,
            object userState) {
            FxHttpZipRequestAsyncState asyncState = new FxHttpZipRequestAsyncState();
            asyncState.StringResult = stringResult;
            asyncState.EncodingUsed = encodingUsed;
            asyncState.TimeOut = timeout;
            asyncState.userCallback = userCallback;
            asyncState.userState = userState;
            string requestUri = "http://" + server + url;
            if (!string.IsNullOrEmpty(payload)) {
                requestUri = requestUri + "?" + payload;
            }
            asyncState.Request = (HttpWebRequest)HttpWebRequest.Create(requestUri);
            asyncState.Request.KeepAlive = false;
            // With KeepAlive off and a fresh GUID as connection group, each request gets its own
            // connection and shares no pooled one with other requests.
            asyncState.Request.ConnectionGroupName = Guid.NewGuid().ToString();
            asyncState.Request.Method = "GET";
            asyncState.Request.Accept = accept;
            asyncState.Request.Proxy = WebRequest.DefaultWebProxy;
            asyncState.Request.Credentials = CredentialCache.DefaultCredentials; // Necessary for NTLM or NEGOTIATE Authentication
            asyncState.Request.Timeout = timeout;
            asyncState.Request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (!string.IsNullOrEmpty(cookie)) {
                // Headers.Add parses the "name: value" string, so this sends a Cookie header whose
                // session value is the stored cookie.
                asyncState.Request.Headers.Add("Cookie: session=" + cookie);
            }
            // The state's own callback, not the user's, is handed to BeginGetResponse; it
            // completes this state object, which then calls the user callback. The start time is
            // taken just after this call, and the queue measures timeouts from it.
            asyncState.AsyncResult = asyncState.Request.BeginGetResponse(asyncState.AsyncCallback, asyncState);
            asyncState.RequestStartTime = DateTime.UtcNow;
            System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceHTTP.TraceInfo, asyncState.RequestStartTime.ToLocalTime().ToString() + " - HTTP Request: " + asyncState.Request.RequestUri.ToString());

            requestQueue.AddRequest(asyncState);

            return asyncState;
        }

        public object EndRequest(IAsyncResult result, Dictionary<string, string> awaitedHeaders) {
            object httpResult = null;
            FxHttpZipRequestAsyncState asyncState = (FxHttpZipRequestAsyncState)result;

            InternalEndRequestDelegate del = new InternalEndRequestDelegate(this.InternalEndRequest);
            // InternalEndRequest blocks in EndGetResponse, so it runs on a delegate thread while
            // this thread polls and can give up.
            IAsyncResult ar = del.BeginInvoke(result, awaitedHeaders, null, null);
            DateTime start = DateTime.Now;
            while (!ar.IsCompleted) {
                FxFramework.SleepCurrentThread();
                if (ar.AsyncWaitHandle.WaitOne(50, false)) {
                    break;
                }
                FxFramework.SleepCurrentThread();
                TimeSpan timePassed = DateTime.Now - start;
                if (timePassed.TotalMilliseconds >= asyncState.TimeOut) {
                    break;
                }
                else {
                    // The pause grows with elapsed whole seconds: 0 ms during the first second,
                    // 100 ms at 2.3 s and 500 ms at 10 s, on top of the 50 ms wait above.
                    int waitTime = 50 * (int)timePassed.TotalSeconds;
                    Thread.Sleep(waitTime);
                }
            }
            TimeSpan totalTimePassed = DateTime.Now - start;

            if (ar.IsCompleted) {
                httpResult = del.EndInvoke(ar);
            } else {
                // Aborting makes the pending EndGetResponse throw; EndInvoke then waits for the
                // delegate to finish and its exception is only traced, so the result stays null
                // unless the response was read before the abort.
                try { asyncState.Request.Abort(); } catch (Exception exAbort) { System.Diagnostics.Trace.WriteLine("ERROR CALLING state.Request.Abort(): " + exAbort.Message); }
                try { httpResult = del.EndInvoke(ar); } catch (Exception ex1) { System.Diagnostics.Trace.WriteLine("ERROR CALLING asyncDelegate.EndInvoke: " + ex1.Message); }
                System.Diagnostics.Trace.WriteLine("Communications timeout: " + totalTimePassed.TotalMilliseconds);
            }

            return httpResult;
        }

        private delegate object InternalEndRequestDelegate(IAsyncResult result, Dictionary<string, string> awaitedHeaders);
        private object InternalEndRequest(IAsyncResult result, Dictionary<string, string> awaitedHeaders) {
            FxHttpZipRequestAsyncState asyncState = (FxHttpZipRequestAsyncState)result;

            // Leaving the queue first keeps the Tick handler from aborting a request whose
            // response is already being read.
            requestQueue.RemoveRequest(asyncState);

            string httpStringResult = null;
            Array httpByteResult = null;
            DateTime requestEndTime = DateTime.UtcNow;
            TimeSpan requestTime = requestEndTime - asyncState.RequestStartTime;
            string responseTraceMessage = null;
            using (HttpWebResponse response = (HttpWebResponse)asyncState.Request.EndGetResponse(asyncState.AsyncResult)) {

                // If awaited headers were passed in, check whether this response carries
                // any of them and, if so, store their values (e.g. the Location header,
                // to reach a portal without actually navigating to it).
                if (awaitedHeaders != null && response.Headers != null && response.Headers.Count > 0) {
                    try {
                        foreach (string hKey in response.Headers.Keys) {
                            foreach (string hToFind in awaitedHeaders.Keys) {
                                // Header names match ignoring case, and the value is stored under
                                // the caller's own key spelling; any exception in this search is
                                // swallowed.
                                if (hToFind.ToLower() == hKey.ToString().ToLower()) {
                                    awaitedHeaders[hToFind] = response.Headers[hKey];
                                    break;
                                }
                            }
                        }
                    } catch {
                    }
                }

                if (FxFramework.Traces.TraceHTTP.TraceInfo) {
                    responseTraceMessage = requestEndTime.ToLocalTime().ToString() + " - HTTP Response arrived in " + requestTime.TotalSeconds + "s";
                }
                using (Stream httpResultStream = response.GetResponseStream()) {
                    if (asyncState.StringResult) {
                        // Without an explicit encoding, StreamReader uses its default UTF-8
                        // decoding with byte-order-mark detection.
                        if (asyncState.EncodingUsed != null) {
                            using (StreamReader responseReader = new StreamReader(httpResultStream, asyncState.EncodingUsed)) {
                                httpStringResult = responseReader.ReadToEnd();
                            }
                        } else {
                            using (StreamReader responseReader = new StreamReader(httpResultStream)) {
                                httpStringResult = responseReader.ReadToEnd();
                            }
                        }
                    } else {
                        using (MemoryStream imageStream = new MemoryStream()) {
                            int numBytesRead = 0;
                            // Copies the body in 8000-byte chunks until Read returns 0, giving the
                            // whole body as one byte array.
                            do {
                                byte[] buffer = new byte[ImageBufferSize];
                                numBytesRead = httpResultStream.Read(buffer, 0, ImageBufferSize);
                                if (numBytesRead > 0) {
                                    imageStream.Write(buffer, 0, numBytesRead);
                                }
                            } while (numBytesRead > 0);
                            httpByteResult = imageStream.ToArray();
                        }
                    }
                }
            }
            if (FxFramework.Traces.TraceHTTP.TraceVerbose && asyncState.StringResult) {
                int pos = 0;
                char[] crlf = new char[2] { '\n', '\r' };
                // Finds up to five line-break characters after index 0, and with CRLF endings each
                // CR and LF counts. So "A\r\nB\r\nC\r\nD" stops at the third CR and logs
                // "A\r\nB\r\nC\r", while text with no break leaves pos at -1 and is logged whole.
                for (int i = 0; i < 5 && pos >= 0 && httpStringResult.Length > pos + 1; i++) {
                    pos = httpStringResult.IndexOfAny(crlf, pos + 1);
                }
                string firstLines = pos > 0 ? httpStringResult.Substring(0, pos + 1) : httpStringResult;
                responseTraceMessage = responseTraceMessage + "\n" + firstLines;
            }

            System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceHTTP.TraceInfo, responseTraceMessage);
            if (asyncState.StringResult) {
                return httpStringResult;
            } else {
                return httpByteResult;
            }
        }
    }

    /// <summary>
    /// IAsyncResult whose completion is signalled from outside through SetIsCompleted; userCallback
    /// and userState belong to the caller and are handed back through the interface.
    /// </summary>
    public class FxAsyncState : MarshalByRefObject, IAsyncResult {
        public AsyncCallback userCallback;
        public object userState;

        private bool completedSynchronously = false;
        private ManualResetEvent waitHandle = null;
        private bool isCompleted = false;
        private Exception exception = null;
        private AsyncCallback asyncCallback = null;

        #region IAsyncResult Members

        object IAsyncResult.AsyncState {
            get {
                return this.userState;
            }
        }

        bool IAsyncResult.CompletedSynchronously {
            get {
                return this.completedSynchronously;
            }
        }

        /// <summary>
        /// Marks the operation both synchronous and complete, running the same completion steps.
        /// </summary>
        public void SetCompletedSynchronously() {
            this.completedSynchronously = true;
            this.SetIsCompleted();
        }

        WaitHandle IAsyncResult.AsyncWaitHandle {
            get {
                if (this.waitHandle == null) {
                    // Created on first request and already signalled if the operation has
                    // finished, so a late waiter does not block.
                    this.waitHandle = new ManualResetEvent(this.isCompleted);
                }
                return this.waitHandle;
            }
        }

        bool IAsyncResult.IsCompleted {
            get {
                return this.isCompleted;
            }
        }

        public void SetIsCompleted() {
            // Completion happens once, and later calls do nothing. An exception thrown by the user
            // callback is kept in Exception rather than propagated.
            if (!this.isCompleted) {
                try {
                    this.isCompleted = true;
                    if (this.waitHandle != null) {
                        this.waitHandle.Set();
                    }
                    if (this.userCallback != null) {
                        this.userCallback(this);
                    }
                } catch (Exception ex) {
                    this.Exception = ex;
                }
            }
        }

        #endregion

        public Exception Exception {
            get {
                return this.exception;
            }
            set {
                this.exception = value;
            }
        }

        public AsyncCallback AsyncCallback {
            get {
                if (this.asyncCallback == null) {
                    this.asyncCallback = new AsyncCallback(Callback);
                }
                return this.asyncCallback;
            }
        }

        private void Callback(IAsyncResult result) {
            // Network callbacks arrive on other threads, so they are reposted to the framework
            // thread, where completion and the user callback then run. In BeginRequest,
            // result.AsyncState is the same object whose callback this is.
            if (!FxFramework.Framework.IsFxThread) {
                FxFramework.Framework.BeginInvoke(this.asyncCallback, new object[] { result });
                return;
            }
            FxAsyncState asyncState = (FxAsyncState)result.AsyncState;
            asyncState.SetIsCompleted();
        }
    }

    /// <summary>
    /// Estado de una llamada asincrona que se pasa por referencia a otro dominio o proceso:
    /// su patrocinador (Sponsor) mantiene vivo el objeto remoto mientras dura la llamada.
    /// </summary>
    public class FxAsyncStateMarshall : FxAsyncState {
        private ISponsor sponsor;

        public ISponsor Sponsor {
            get {
                return this.sponsor;
            }
            set {
                this.sponsor = value;
                // A lease that already exists gets the sponsor at once; InitializeLifetimeService
                // below covers a sponsor set before the lease is created.
                ILease lease = (ILease)this.GetLifetimeService();
                if (lease != null && value != null) {
                    lease.Register(value);
                }
            }
        }

        public override object InitializeLifetimeService() {
            ILease lease = (ILease)base.InitializeLifetimeService();
            if (lease != null && this.sponsor != null) {
                lease.Register(this.sponsor);
            }
            return lease;
        }
    }

    /// <summary>
    /// Per-request data for FxHttpZipRequest. AsyncResult is the HttpWebRequest's own result, used
    /// by EndGetResponse and by the queue's timeout check, while the base class tracks completion
    /// for callers.
    /// </summary>
    internal class FxHttpZipRequestAsyncState : FxAsyncState {
        private IAsyncResult asyncResult;
        private bool stringResult;
        private Encoding encodingUsed;
        private int timeOut;
        private DateTime requestStartTime;
        private HttpWebRequest request;

        public IAsyncResult AsyncResult {
            get {
                return this.asyncResult;
            }
            set {
                this.asyncResult = value;
            }
        }

        public bool StringResult {
            get {
                return this.stringResult;
            }
            set {
                this.stringResult = value;
            }
        }

        public Encoding EncodingUsed {
            get {
                return this.encodingUsed;
            }
            set {
                this.encodingUsed = value;
            }
        }

        /// <summary>
        /// Milliseconds, used for the HttpWebRequest timeout, EndRequest's polling deadline and the
        /// queue's Tick check.
        /// </summary>
        public int TimeOut {
            get {
                return this.timeOut;
            }
            set {
                this.timeOut = value;
            }
        }

        public DateTime RequestStartTime {
            get {
                return this.requestStartTime;
            }
            set {
                this.requestStartTime = value;
            }
        }

        public HttpWebRequest Request {
            get {
                return this.request;
            }
            set {
                this.request = value;
            }
        }
    }

    internal class FxHttpRequestQueue {

        private List<FxHttpZipRequestAsyncState> requestQueue;

        public FxHttpRequestQueue() {
            this.requestQueue = new List<FxHttpZipRequestAsyncState>();
            // Process-wide setting applied once, when the static queue is built: at most 8
            // simultaneous connections per service point.
            ServicePointManager.DefaultConnectionLimit = 8;
            FxFramework.Framework.Tick += new EventHandler(this.Framework_Tick);
        }

        private void Framework_Tick(object sender, EventArgs e) {
            DateTime requestTime = DateTime.UtcNow;
            List<FxHttpZipRequestAsyncState> requestToRemove = new List<FxHttpZipRequestAsyncState>();
            // Timed-out requests are collected under the lock and aborted outside it; they stay in
            // the list until InternalEndRequest removes them.
            lock (this.requestQueue) foreach (FxHttpZipRequestAsyncState request in this.requestQueue) {
                TimeSpan timePassed = requestTime - request.RequestStartTime;
                // Checks the network result, not the state object, and compares elapsed UTC
                // milliseconds with TimeOut.
                if (!request.AsyncResult.IsCompleted && timePassed.TotalMilliseconds > request.TimeOut) {
                    requestToRemove.Add(request);
                }
            }
            foreach (FxHttpZipRequestAsyncState requestTimedOut in requestToRemove) {
                requestTimedOut.Request.Abort();
                System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceHTTP.TraceWarning, requestTime.ToLocalTime().ToString() + " - HTTP Request Timed Out: " + requestTimedOut.Request.RequestUri.ToString());
            }
        }

        public void AddRequest(FxHttpZipRequestAsyncState request) {
            lock (this.requestQueue) this.requestQueue.Add(request);
            System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceHTTP.TraceInfo, DateTime.Now.ToString() + " - HTTP Request Added. Request Queue Length: " + this.requestQueue.Count.ToString() + " - " + request.Request.RequestUri.ToString());
        }

        public void RemoveRequest(FxHttpZipRequestAsyncState request) {
            lock (this.requestQueue) this.requestQueue.Remove(request);
            System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceHTTP.TraceInfo, DateTime.Now.ToString() + " - HTTP Request Removed. Request Queue Length: " + this.requestQueue.Count.ToString() + " - " + request.Request.RequestUri.ToString());
        }
    }
}
