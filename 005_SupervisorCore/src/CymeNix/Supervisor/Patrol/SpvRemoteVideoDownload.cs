/*
 * Queues recorded video files for each remote unit and downloads them one at a time over HTTP from
 * the unit's web service. An external tool joins each camera's pieces into one output file, and
 * the result is stored as local recording events. AddDownload fills the per-unit queue, and
 * repeated calls to ExecutePendingDownload drive the rest: when nothing is in flight it connects
 * to a unit and starts the next file on a thread-pool delegate. Otherwise it checks the in-flight
 * file for a timeout, and every pass ends by closing out units whose files are all settled. The
 * in-flight list is shared with the WebClient progress and completion handlers, so it is read and
 * changed under a lock, and its first entry is taken as the file being downloaded. DownloadsDirty
 * is raised whenever the queue or the in-flight list changes, so callers can tell when state has
 * moved.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;
using System.ComponentModel;
using System.Collections;
using System.Net;
using CymeNix.Framework;
using CymeNix.Framework.Objects;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Events;
using CymeNix.Framework.UIRenderer;
using System.IO;
using System.ServiceProcess;
using System.Linq;

namespace CymeNix.Supervisor.Patrol
{
    /// <summary>
    /// Owns the download connection, the per-unit queue and the in-flight list, so Dispose must be
    /// called to release the connection.
    /// </summary>
    public class SpvRemoteVideoDownload : IDisposable
    {
        /// <summary>
        /// Receives the localized progress and error lines written for each patrol during a
        /// download.
        /// </summary>
        private SpvPatrolDaemon patrolDaemon;
        private bool isDisposed = false;

        /// <summary>
        /// Size threshold in bytes: 104857600 is 100 × 1024 × 1024. When a joined output file grows
        /// past it, an event is saved at once instead of waiting for the unit to finish.
        /// </summary>
        private long TopVideoEventFileSize = 104857600;

        /// <summary>
        /// Built once in the constructor and started with BeginInvoke, so DownloadFile runs off the
        /// caller's thread; downloadFileCallback ends each call.
        /// </summary>
        private DownloadFileDelegate downloadFileDelegate;
        private AsyncCallback downloadFileCallback;
        private Control wrapper;
        /// <summary>
        /// Pending work keyed by unit; each value carries the file list, the patrol (null for a
        /// user request), the cancel flag and the user name. Entries are removed only in
        /// CheckUnitsIfFinish.
        /// </summary>
        private Dictionary<FxReference, SpvDownloadVideoParams> downloads = new Dictionary<FxReference, SpvDownloadVideoParams>();
        /// <summary>
        /// Set to true on every change to the queue or the in-flight list; it is never cleared
        /// here, only through the public setter.
        /// </summary>
        private bool downloadsDirty = false;
        /// <summary>
        /// Connection to the unit currently being downloaded from; it is replaced or set to null
        /// before each new file and after a unit finishes.
        /// </summary>
        private SpvConnection downloadConnection = null;
        /// <summary>
        /// Files in flight. ExecutePendingDownload starts a file only when this list is empty, and
        /// ExecutePendingDownloadFromUnit stops after one start, so the handlers treat entry 0 as
        /// the active download.
        /// </summary>
        private List<SpvRecordedFilesInfo> currentVideoDownload = new List<SpvRecordedFilesInfo>();
        /// <summary>
        /// Time of the last progress trace, used to limit progress handling to about once per
        /// second.
        /// </summary>
        private DateTime lastProgressTrace = DateTime.MinValue;
        /// <summary>
        /// Units whose patrol has already been given the start-of-download trace; a unit is removed
        /// when its patrol download ends, so the start trace is written once per run.
        /// </summary>
        private List<FxReference> traceUnits = new List<FxReference>();

        #region Constructor
        public SpvRemoteVideoDownload(SpvPatrolDaemon patrolDaemon)
        {
            // Reads the threshold from the "TopVideoEventFileSize" app setting, falling back to
            // 100 MiB when the setting is missing or not a number.
            TopVideoEventFileSize = FxStringOperation.ConvertStringToInt(ConfigurationManager.AppSettings["TopVideoEventFileSize"], 1024 * 1024 * 100);
            this.patrolDaemon = patrolDaemon;
            downloadFileDelegate = new DownloadFileDelegate(DownloadFile);
            downloadFileCallback = new AsyncCallback(DownloadFileCallback);
            // Resets units left in the DownloadNow state, because the queue starts empty and holds
            // no work for them.
            CheckUnitsWhenStartServer();
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Determines if already disposed
        /// </summary>
        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        /// <summary>
        /// Dispose this class; call it from the user program
        /// </summary>
        public void Dispose()
        {
            if (!isDisposed)
            {
                Dispose(true);
            }
        }

        /// <summary>
        /// Dispose pattern. Called from the above Dispose method
        /// </summary>
        /// <param name="disposing">True if this is the first time the object is disposed of</param>
        public void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (downloadConnection != null)
                    {
                        DisconnectfromRemoteUnit();
                    }
                    if (wrapper != null)
                    {
                        wrapper.Dispose();
                        wrapper = null;
                    }
                    // The connection and wrapper are already released here, so the finalizer has
                    // nothing left to do and is suppressed.
                    GC.SuppressFinalize(this);
                }
                isDisposed = true;
            }
        }

        /// <summary>
        /// Make sure all resources are freed
        /// </summary>
        ~SpvRemoteVideoDownload()
        {
            // Runs only if Dispose was never called; with false it releases nothing managed.
            Dispose(false);
        }

        /// <summary>
        /// Exposes the live dictionary, not a copy, so callers see and can change the queue
        /// directly.
        /// </summary>
        public Dictionary<FxReference, SpvDownloadVideoParams> Downloads
        {
            get
            {
                return downloads;
            }
        }

        /// <summary>
        /// Callers read this flag to learn that the queue changed, and reset it themselves after
        /// handling the change.
        /// </summary>
        public bool DownloadsDirty
        {
            get
            {
                return downloadsDirty;
            }
            set
            {
                downloadsDirty = value;
            }
        }

        public SpvConnection DownloadConnection
        {
            get
            {
                return downloadConnection;
            }
        }
        /// <summary>
        /// Live in-flight list; anyone changing it must lock on the list itself, as the code in
        /// this class does.
        /// </summary>
        public List<SpvRecordedFilesInfo> CurrentVideoDownload
        {
            get
            {
                return currentVideoDownload;
            }
        }

        #endregion
        /// <summary>
        /// Walks the unit's files and starts the first one that is neither downloaded nor
        /// cancelled. Returns true once a download is begun or a connection is still pending, and
        /// false when every file was skipped or failed to start, so the caller moves on to the next
        /// unit.
        /// </summary>
        private bool ExecutePendingDownloadFromUnit(FxReference unit)
        {
            bool downloadStarted = false;
            foreach (SpvRecordedFilesInfo file in downloads[unit].Files)
            {
                // Once a unit is cancelled, every file still in the loop is marked downloaded so
                // that CheckUnitsIfFinish treats the unit as finished.
                if (downloads[unit].CancelDownload)
                {
                    file.IsDownload = true;
                }
                else if (!file.IsDownload)
                {
                    // A connection left over from another unit is closed only when the server no
                    // longer lists that unit as connected. The reference is dropped just below in
                    // any case.
                    if (downloadConnection != null)
                    {
                        if (!unit.Equals(downloadConnection.Unit))
                        {
                            if (!FxFramework.Server.IsUnitConnected(downloadConnection.Unit))
                            {
                                DisconnectfromRemoteUnit();
                            }
                        }
                    }
                    downloadConnection = null;

                    SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
                    // The unit's stored state is checked on each file, so a user who switches the
                    // unit to NoDownload cancels the rest of its queue.
                    if (singleUnit.DownloadVideo == SpvDownloadVideoState.NoDownload)
                    {
                        patrolDaemon.AddDataToPatrol(downloads[unit].Patrol, TraceLevel.Info,
                            FxFramework.Framework.Translator.GetLocalizedString("!strMessageCancelDownloadByUser"),
                            SpvTaskType.VideoDownloading, unit);
                        Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ExecutePendingDownloadFromUnit: Cancel download video from unit " + singleUnit.Name);
                        file.IsDownload = true;
                        // Setting CancelDownload makes the remaining files take the branch at the
                        // top of the loop. CheckUnitsIfFinish later reports the cancel to clients
                        // when there is no patrol.
                        downloads[unit].CancelDownload = true;
                        downloadsDirty = true;
                        continue;
                    }

                    // Builds host:port for the unit. For example, an address of "camhost" with
                    // port 8080 becomes "camhost:8080". An address that already has a ':' or a
                    // port of 0 is used as it is.
                    short httpPort = singleUnit.GetHttpPort();
                    string unitAddress = ((SpvConnectionAddress)singleUnit.PrimaryAddress.GetObject()).UnitAddress;
                    int pos = unitAddress.IndexOf(':');
                    string internalAddress = string.Empty;
                    if (pos == -1 && httpPort != 0)
                    {
                        internalAddress = unitAddress + ":" + httpPort.ToString();
                    }
                    else
                    {
                        internalAddress = unitAddress;
                    }
                    // fileInfo refers to the same object as file. The fields set here feed the
                    // timeout checks and the messages written by ConnectionFail and the completion
                    // handler.
                    SpvRecordedFilesInfo fileInfo = file;
                    fileInfo.LastException = null;
                    fileInfo.LastTimeDataReceived = DateTime.Now;
                    fileInfo.Unit = singleUnit;
                    fileInfo.Patrol = downloads[unit].Patrol;
                    fileInfo.BeginConnection = DateTime.Now;
                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "Before add download");
                    // The entry must be in the list before the download starts, because
                    // DownloadFile and the WebClient handlers look it up there as entry 0.
                    lock (currentVideoDownload)
                    {
                        currentVideoDownload.Add(fileInfo);
                    }
                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "After add download");
                    downloadsDirty = true;
                    // Connects with a call that blocks, while the file is already in flight, so a
                    // concurrent ExecutePendingDownload will not start a second file.
                    downloadConnection = ConnectToRemoteUnit(unit, internalAddress);
                    if (downloadConnection != null)
                    {
                        // Only a connected session has the session ID that DownloadFile sends as a
                        // cookie.
                        if (downloadConnection.State == SpvConnectionStates.Connected)
                        {
                            try
                            {
                                Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ExecutePendingDownloadFromUnit: Start to download file: " + file.FileName);
                                // Queues DownloadFile on the thread pool and returns at once; the
                                // HTTP transfer and joining then go on in the background.
                                BeginDownloadFile(downloadConnection, downloadConnection.GetSessionID(), unit);
                                downloadStarted = true;
                                fileInfo.IsConnected = true;
                                // Stops after one started file; the remaining files wait for later
                                // passes.
                                break;
                            }
                            catch (Exception ex)
                            {
                                // A failure to queue the download counts as a try, is reported to
                                // the patrol, and the loop moves on to the unit's next file.
                                file.LastException = ex;
                                file.DownloadTries++;

                                SpvCamera camera = singleUnit.Cameras.SearchObject("IdInUnit", FxOperator.Equal,
                                    fileInfo.Camera) as SpvCamera;
                                string message = FxFramework.Framework.Translator.GetLocalizedString(
                                    "!strMessageErrorDownloadVideoFile",
                                    (camera == null) ? fileInfo.Camera.ToString() : camera.Name,
                                    fileInfo.StartTime.ToString(),
                                    fileInfo.EndTime.ToString());

                                patrolDaemon.AddDataToPatrol(downloads[unit].Patrol, TraceLevel.Error, message,
                                    SpvTaskType.VideoDownloading, singleUnit);

                                Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ExecutePendingDownloadFromUnit: ERROR downloading video file: " + file.FileName +
                                        ". Error: " + ex.Message);
                                try
                                {
                                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ExecutePendingDownloadFromUnit: Must dispose connection");
                                    // Disposal errors are ignored so that removing the entry below
                                    // still happens.
                                    downloadConnection.Dispose();
                                }
                                catch
                                {
                                }
                                lock (currentVideoDownload)
                                {
                                    currentVideoDownload.Remove(fileInfo);
                                }
                                downloadsDirty = true;
                                continue;
                            }
                        }
                        else
                        {
                            // No download is begun in this branch. The entry stays in the
                            // in-flight list with IsConnected false, so ExecutePendingDownload's
                            // timeout check can later pass it to ConnectionFail.
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ExecutePendingDownloadFromUnit: Wait for connected state");
                        }
                        // Reports the unit as busy, so the caller does not start another unit
                        // while this connection is pending.
                        downloadStarted = true;
                        break;
                    }
                    else
                    {
                        // A failed connect leaves the try count unchanged. The entry is removed
                        // and the loop tries the unit's next file.
                        Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ExecutePendingDownloadFromUnit: ERROR connecting to unit");
                    }
                    lock (currentVideoDownload)
                    {
                        currentVideoDownload.Remove(fileInfo);
                    }
                    downloadsDirty = true;
                }
            }
            return downloadStarted;
        }

        /// <summary>
        /// Aborts the in-flight download for a file: it disposes the connection and the web client,
        /// then records a connection error and removes the entry. The last steps run only if the
        /// completion handler has not already claimed or finished the file.
        /// </summary>
        public void ConnectionFail(SpvRecordedFilesInfo recordedFilesInfo)
        {
            string message = "";
            try
            {
                if (recordedFilesInfo != null)
                {
                    // Unit and camera may be missing, so the message falls back to the numeric
                    // camera ID when no camera matches.
                    SpvSingleUnit singleUnit = recordedFilesInfo.Unit != null ? recordedFilesInfo.Unit.GetFullObject() as SpvSingleUnit : null;
                    SpvCamera camera = null;
                    if (singleUnit != null)
                    {
                        if (singleUnit.Cameras != null)
                        {
                            camera = singleUnit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, recordedFilesInfo.Camera) as SpvCamera;
                        }
                    }
                    message = FxFramework.Framework.Translator.GetLocalizedString("!strMessageErrorDownloadVideoFile",
                                (camera == null) ? recordedFilesInfo.Camera.ToString() : camera.Name,
                                recordedFilesInfo.StartTime.ToString(),
                                recordedFilesInfo.EndTime.ToString());
                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "ConnectionFail, ERROR downloading video file: " +
                            recordedFilesInfo.FileName);
                    // The connection is disposed but the field keeps its reference; the next call
                    // to ExecutePendingDownloadFromUnit replaces it.
                    if (downloadConnection != null)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads, "ConnectionFail: Must dispose connection");
                        downloadConnection.Dispose();
                    }
                    try
                    {
                        if (recordedFilesInfo.Client != null)
                        {
                            // The handlers are removed before CancelAsync, so a cancellation does
                            // not also go through client_DownloadVideoFileCompleted and count the
                            // try twice.
                            recordedFilesInfo.Client.DownloadFileCompleted -= new AsyncCompletedEventHandler(client_DownloadVideoFileCompleted);
                            recordedFilesInfo.Client.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                            try
                            {
                                // CancelAsync errors are traced but do not stop the client from
                                // being disposed next.
                                recordedFilesInfo.Client.CancelAsync();
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine("ERROR CancelAsync in WEB CLIENT: " + ex.Message);
                            }
                            recordedFilesInfo.Client.Dispose();
                            recordedFilesInfo.Client = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("ERROR DISPOSING WEB CLIENT: " + ex.Message);
                    }
                }
            }
            catch
            {
            }

            // Both outer try blocks ignore their errors, so the bookkeeping below runs even when
            // the cleanup above failed.
            lock (currentVideoDownload)
            {
                if (recordedFilesInfo != null)
                {
                    // A file being joined is left alone; the completion handler owns it until
                    // processing ends.
                    if (!recordedFilesInfo.IsProcessing)
                    {
                        // A file already marked downloaded is not counted as failed and stays in
                        // the list for the completion handler to remove.
                        if (!recordedFilesInfo.IsDownload)
                        {
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ConnectionFail Set LastException");
                            recordedFilesInfo.LastException = new FxException("!strExceptionConnectingToUnit");
                            recordedFilesInfo.DownloadTries++;
                            if (!string.IsNullOrEmpty(message))
                            {
                                patrolDaemon.AddDataToPatrol(recordedFilesInfo.Patrol, TraceLevel.Error, message,
                                    SpvTaskType.VideoDownloading, recordedFilesInfo.Unit);
                            }
                            currentVideoDownload.Remove(recordedFilesInfo);
                        }
                    }
                }
            }
            downloadsDirty = true;
        }
        /// <summary>
        /// Runs on a thread-pool thread through BeginInvoke and starts an asynchronous HTTP
        /// download of entry 0 into a new temp file. The connection parameter is not used here;
        /// sessionId becomes the request cookie.
        /// </summary>
        private void DownloadFile(SpvConnection connection, string sessionId, FxReference unit)
        {
            // The count is read without the lock as a quick exit, then read again inside the lock,
            // because ConnectionFail may empty the list in between.
            if (currentVideoDownload.Count > 0)
            {
                SpvRecordedFilesInfo recordedFilesInfo = null;
                lock (currentVideoDownload)
                {
                    recordedFilesInfo = currentVideoDownload.Count > 0 ? currentVideoDownload[0] : null;
                }

                if (recordedFilesInfo != null)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"DownloadFile: " + recordedFilesInfo.FileName);
                    string eventsPath = Path.Combine(FxFramework.Framework.ApplicationDataPath, "Events");
                    if (!Directory.Exists(eventsPath))
                    {
                        Directory.CreateDirectory(eventsPath);
                    }

                    string eventsTempPath = Path.Combine(eventsPath, "Temp");
                    if (!Directory.Exists(eventsTempPath))
                    {
                        Directory.CreateDirectory(eventsTempPath);
                    }

                    // The temp name is "temp" followed by the current tick count, with no
                    // extension, so each attempt writes a separate file.
                    string nameFile = "temp" + DateTime.Now.Ticks.ToString();
                    string fullFileName = Path.Combine(eventsTempPath, nameFile);
                    recordedFilesInfo.LocalDiskFileName = fullFileName;

                    SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
                    short httpPort = singleUnit.GetHttpPort();
                    string unitAddress = ((SpvConnectionAddress)singleUnit.PrimaryAddress.GetObject()).UnitAddress;
                    int pos = unitAddress.IndexOf(':');
                    string internalAddress = string.Empty;
                    if (pos == -1 && httpPort != 0)
                    {
                        internalAddress = unitAddress + ":" + httpPort.ToString();
                    }
                    else
                    {
                        internalAddress = unitAddress;
                    }
                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"DownloadFile, SAVE TEMP FILE: " + recordedFilesInfo.LocalDiskFileName);
                    WebClient myWebClient = new WebClient();
                    // The unit's web service takes the session from the connected SpvConnection as
                    // a cookie.
                    myWebClient.Headers.Add("Cookie: session=" + sessionId);
                    // The remote file name is percent-escaped for the query string; for example,
                    // "a b.avi" becomes "a%20b.avi".
                    string downloadFileURL = "http://" + internalAddress + "/webservices/command/get_sequence?name=" +
                                           Uri.EscapeDataString(recordedFilesInfo.FileName);
                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"downloadFileURL = " + downloadFileURL);
                    myWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadVideoFileCompleted);
                    myWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                    Uri urlDownload = new Uri(downloadFileURL);
                    recordedFilesInfo.Client = myWebClient;
                    recordedFilesInfo.LastTimeDataReceived = DateTime.Now;
                    // Returns at once; progress and completion arrive on the WebClient handlers,
                    // which find the file again through entry 0 of the in-flight list.
                    myWebClient.DownloadFileAsync(urlDownload, recordedFilesInfo.LocalDiskFileName);
                }
            }
        }

        /// <summary>
        /// Keeps LastTimeDataReceived fresh for the no-data timeout, while limiting the work and
        /// tracing to about once per second.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Yields the thread on every progress event before the timing check.
                FxFramework.SleepCurrentThread();
                if (currentVideoDownload.Count > 0)
                {
                    // Example: events at 0.3 s and 0.8 s after the last trace are ignored, and the
                    // next one after 1 s updates the time and traces the byte count.
                    if ((DateTime.Now - lastProgressTrace).TotalMilliseconds > 1000)
                    {
                        SpvRecordedFilesInfo fileInfo = null;
                        lock (currentVideoDownload)
                        {
                            fileInfo = currentVideoDownload.Count > 0 ? currentVideoDownload[0] : null;
                        }
                        if (fileInfo != null)
                        {
                            fileInfo.LastTimeDataReceived = DateTime.Now;
                        }
                        Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"Download progress change, Bytes received: " + e.BytesReceived);
                        lastProgressTrace = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error client_DownloadProgressChanged: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs when the HTTP transfer ends. On error or cancel it records a failed try. On success
        /// it joins the temp file into the camera's output file with ActiveXWrapper.exe, saves an
        /// event early if the output is over the size threshold, and then removes the entry from
        /// the in-flight list.
        /// </summary>
        private void client_DownloadVideoFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (currentVideoDownload.Count > 0)
            {
                string message = "";
                Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"client_DownloadVideoFileCompleted, " + (e.Error == null ? "NO ERROR" : "ERROR: " + e.Error.Message));
                SpvRecordedFilesInfo recordedFilesInfo = null;
                // IsProcessing is set under the lock so that ConnectionFail and
                // ExecutePendingDownload leave this file alone while the slow joining step runs.
                lock (currentVideoDownload)
                {
                    recordedFilesInfo = currentVideoDownload.Count > 0 ? currentVideoDownload[0] : null;
                    if (recordedFilesInfo != null)
                    {
                        recordedFilesInfo.IsProcessing = true;
                        recordedFilesInfo.Client = null;
                    }
                }
                // The client that raised the event is unhooked and disposed here, since the
                // entry's Client field was just cleared.
                WebClient webClient = sender as WebClient;
                if (webClient != null)
                {
                    webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(client_DownloadVideoFileCompleted);
                    webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                    webClient.Dispose();
                }

                // A cancelled download without an Error object is recorded as a connection error.
                // The partial temp file is queued for deletion, and the file stays not downloaded,
                // so a later pass retries it.
                if (recordedFilesInfo != null && (e.Error != null || e.Cancelled))
                {
                    recordedFilesInfo.LastException = e.Error != null ? e.Error : new FxException("!strExceptionConnectingToUnit");
                    recordedFilesInfo.DownloadTries++;
                    recordedFilesInfo.IsProcessing = false;
                    FxFramework.Server.FrameworkSession.AddFileNameToDel(recordedFilesInfo.LocalDiskFileName);
                }
                else if (recordedFilesInfo != null)
                {
                    try
                    {
                        // The file is marked downloaded before joining, so a joining failure still
                        // counts it as fetched and it is not downloaded again.
                        recordedFilesInfo.IsDownload = true;
                        string remoteFileName = Path.GetFileName(recordedFilesInfo.LocalDiskFileName);
                        string path = Path.GetDirectoryName(recordedFilesInfo.LocalDiskFileName);
                        string originalFileName = Path.GetFileNameWithoutExtension(recordedFilesInfo.FileName);
                        int period = 0;
                        try
                        {
                            // The frame period is the third underscore-separated part of the
                            // remote name without extension; for example, "x_y_80.ext" gives 80.
                            // Any name with fewer parts, or a non-numeric third part, falls back
                            // to 40.
                            period = Convert.ToInt32(originalFileName.Split('_')[2]);
                        }
                        catch (Exception ex)
                        {
                            period = 40; //25 ips
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"client_DownloadVideoFileCompleted: ERROR formatting period. Setting default period = 40, 25ips (" +
                                    ex.Message + ")");
                        }
                        try
                        {
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,
                                "Concatenate in " + recordedFilesInfo.OutVideoFileName + " from " + recordedFilesInfo.StartTime +
                                " to " + recordedFilesInfo.EndTime);
                            // The tool gets the temp directory, the temp file name, the camera's
                            // shared output name and the period. The output lands in the same
                            // directory, which is where SaveEvent and CheckUnitsIfFinish look for
                            // it.
                            ProcessStartInfo processInfo = new ProcessStartInfo();
                            processInfo.Arguments = "-path \"" + path + "\" ";
                            processInfo.Arguments += "-filename \"" + remoteFileName + "\" ";
                            processInfo.Arguments += "-outfilename \"" + recordedFilesInfo.OutVideoFileName + "\" ";
                            processInfo.Arguments += "-frequence \"" + period + "\" ";
                            processInfo.ErrorDialog = false;
                            processInfo.FileName = "ActiveXWrapper.exe";
                            processInfo.UseShellExecute = false;
                            processInfo.RedirectStandardError = true;
                            DateTime st = DateTime.Now;
                            // Blocks this callback thread until the tool exits, so the next
                            // download cannot start before this file leaves the in-flight list.
                            using (Process process = Process.Start(processInfo))
                            {
                                process.WaitForExit();
                            }
                            TimeSpan timeProc = (DateTime.Now - st);
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"client_DownloadVideoFileCompleted: File " + remoteFileName + " processed, in " + timeProc.TotalMilliseconds +
                                    "milliseconds");

                        }
                        catch (Exception ex)
                        {
                            message = ". " + ex.Message;
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"client_DownloadVideoFileCompleted: ERROR processing received file (" + ex.Message + ")");
                            if (ex.InnerException != null)
                            {
                                Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"client_DownloadVideoFileCompleted: INNER ERROR processing received file (" +
                                        ex.InnerException.Message + ")");
                                message += ". ";
                                message += ex.InnerException.Message;
                            }
                        }
                        // The raw temp file is only queued for deletion through the framework
                        // session, not deleted here.
                        FxFramework.Server.FrameworkSession.AddFileNameToDel(Path.Combine(path, remoteFileName));

                        string fileNameTmpVideo = Path.Combine(path, recordedFilesInfo.OutVideoFileName);
                        DateTime startTime = DateTime.Now;
                        bool success = false;
                        // Waits up to 10 seconds for the output file to appear. Any exception
                        // while checking or saving retries at once, without the sleep, until the
                        // window ends.
                        while ((DateTime.Now - startTime).TotalSeconds < 10)
                        {
                            FileInfo finfoTmp = new FileInfo(fileNameTmpVideo);
                            if (finfoTmp.Exists)
                            {
                                try
                                {
                                    // Below the threshold nothing is saved yet; the output keeps
                                    // growing as more files of the camera are joined, and
                                    // CheckUnitsIfFinish saves it when the unit finishes.
                                    if (finfoTmp.Length > TopVideoEventFileSize)
                                    {
                                        SaveEvent(GetStartTimeForEventFile(recordedFilesInfo.Unit, recordedFilesInfo.Camera),
                                                  GetEndTimeForEventFile(recordedFilesInfo.Unit, recordedFilesInfo.Camera),
                                                  recordedFilesInfo.Camera,
                                                  recordedFilesInfo.Unit,
                                                  recordedFilesInfo.OutVideoFileName,
                                                  GetExceptionForEventFile(recordedFilesInfo.Unit, recordedFilesInfo.Camera));
                                    }
                                    success = true;
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"client_DownloadVideoFileCompleted: Exception saving event: " + ex.Message);
                                    continue;
                                }
                                break;
                            }
                            FxFramework.SleepCurrentThread();
                        }
                        if (!success)
                        {
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"client_DownloadVideoFileCompleted: Fail saving event");
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"client_DownloadVideoFileCompleted. ERROR : " + ex.Message);
                    }
                    // Clearing IsProcessing lets CheckUnitsIfFinish count this file as settled.
                    recordedFilesInfo.IsProcessing = false;
                }
                else
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"client_DownloadVideoFileCompleted: recordedFilesInfo == null");
                }
                // Removing the entry, including a null one, empties the list so the next
                // ExecutePendingDownload can start the next file.
                lock (currentVideoDownload)
                {
                    currentVideoDownload.Remove(recordedFilesInfo);
                }
                downloadsDirty = true;
            }
        }


        /// <summary>
        /// Completes the BeginInvoke call started in BeginDownloadFile; any exception thrown by
        /// DownloadFile comes out of EndInvoke here and is dropped.
        /// </summary>
        private void DownloadFileCallback(IAsyncResult result)
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"DownloadFileCallback");
            if (result != null)
            {
                try
                {
                    downloadFileDelegate.EndInvoke(result);
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// Closes out every unit whose files are all settled. For each one it saves the pending
        /// output of each camera as an event and notifies clients or the patrol, with the first
        /// failure if there was one. It then resets the unit's stored state, removes it from the
        /// queue and releases the connection.
        /// </summary>
        private void CheckUnitsIfFinish()
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"CheckUnitsIfFinish. Num downloads: " + downloads.Count);
            if (downloads.Count > 0)
            {
                List<FxReference> finishDownloadUnits = new List<FxReference>();
                foreach (FxReference unit in downloads.Keys)
                {
                    bool isFinish = true;
                    foreach (SpvRecordedFilesInfo fileInfo in downloads[unit].Files)
                    {
                        // && binds tighter than ||, so a file holds the unit open when it has not
                        // failed and is either not downloaded or still being joined. A failed file
                        // never holds the unit open.
                        if (!fileInfo.IsDownload && !fileInfo.DownloadFail || fileInfo.IsProcessing && !fileInfo.DownloadFail)
                        {
                            isFinish = false;
                            break;
                        }
                    }
                    if (isFinish)
                    {
                        finishDownloadUnits.Add(unit);
                    }
                }
                Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"CheckUnitsIfFinish end units: " + finishDownloadUnits.Count);
                if (finishDownloadUnits.Count > 0)
                {
                    foreach (FxReference unit in finishDownloadUnits)
                    {
                        // Only the first failed file sets finishError. Its own exception message
                        // is used, or "Unknow error" when none was recorded.
                        FxException finishError = null;
                        // check if download has fail
                        foreach (SpvRecordedFilesInfo fileInfo in downloads[unit].Files)
                        {
                            if (fileInfo.DownloadFail)
                            {
                                FxDBObject unitDBObject = unit.GetDBObject();
                                string unitName = unitDBObject != null ? unitDBObject.Name : "";
                                if (fileInfo.LastException != null)
                                {
                                    finishError = new FxException("!strExceptionErrorGettingVideo",
                                                        unitName,
                                                        fileInfo.LastException.Message);
                                }
                                else
                                {
                                    finishError = new FxException("!strExceptionErrorGettingVideo",
                                                        unitName,
                                                        "Unknow error");
                                }
                                Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"CheckUnitsIfFinish. One Download Fail: " + finishError.Message);
                                break;
                            }
                        }
                        // Takes one output name per camera from the first file not yet saved;
                        // files of one camera share a name until an early save gives the rest a
                        // new one.
                        Dictionary<int, string> filesToFuse = new Dictionary<int, string>();
                        foreach (SpvRecordedFilesInfo file in downloads[unit].Files)
                        {
                            if (!file.EventSaved && !filesToFuse.ContainsKey(file.Camera))
                            {
                                filesToFuse.Add(file.Camera, file.OutVideoFileName);
                            }
                        }
                        if (filesToFuse.Count > 0)
                        {
                            foreach (int camera in filesToFuse.Keys)
                            {
                                string eventsPath = Path.Combine(FxFramework.Framework.ApplicationDataPath, "Events");
                                string eventsTempPath = Path.Combine(eventsPath, "Temp");
                                string fileNameTmpVideo = Path.Combine(eventsTempPath, filesToFuse[camera]);
                                bool success = false;
                                DateTime startTime = DateTime.Now;
                                // Like the completion handler, this waits up to 10 seconds for the
                                // joined file before saving, because the external tool may still
                                // be writing it.
                                while ((DateTime.Now - startTime).TotalSeconds < 10)
                                {
                                    FileInfo finfoTmp = new FileInfo(fileNameTmpVideo);
                                    if (finfoTmp.Exists)
                                    {
                                        try
                                        {
                                            SaveEvent(GetStartTimeForEventFile(unit, camera),
                                                      GetEndTimeForEventFile(unit, camera),
                                                      camera,
                                                      unit,
                                                      filesToFuse[camera],
                                                      GetExceptionForEventFile(unit, camera));
                                        }
                                        catch (Exception ex)
                                        {
                                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"CheckUnitsIfFinish: Exception saving event: " + ex.Message);
                                        }
                                        success = true;
                                        break;
                                    }
                                    FxFramework.SleepCurrentThread();
                                }
                                if (!success)
                                {
                                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"CheckUnitsIfFinish: Fail saving event");
                                }
                            }
                        }
                        if(downloads[unit].Patrol == null)
                        {
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"Download finish, notify clients");
                        }
                        // Without a patrol, clients get the cancel exception when the user
                        // cancelled, or else finishError. A patrol download always sends
                        // finishError together with the patrol and the framework session.
                        if (downloads[unit].Patrol == null)
                        {
                             (FxFramework.Server as SpvServer).SendRequestMessageToFramework(null, 
                                                                                           downloads[unit].CancelDownload ? 
                                                                                           new FxException("!strExceptionCancelDownload") : finishError, 
                                                                                           (int)SpvTaskType.VideoDownloading, 
                                                                                           unit, null, null);
                        }
                        else
                        {
                            // Drops the unit from traceUnits so that a later patrol download for
                            // it gets a fresh start trace.
                            if (traceUnits.Contains(unit))
                            {
                                traceUnits.Remove(unit);
                            }
                            FxDBObject unitDBObject = unit.GetDBObject();
                            string unitName = unitDBObject != null ? unitDBObject.Name : "";
                            patrolDaemon.WritePatrolTrace(downloads[unit].Patrol, "!strEndGettingVideo",
                                                new object[] { unitName }, 
                                                TraceLevel.Verbose, SpvTaskType.VideoDownloading, unit);
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"Download finish, notify patrol");
                            (FxFramework.Server as SpvServer).SendRequestMessageToFramework(FxFramework.Server.FrameworkSession,
                                                                                          finishError,
                                                                                          (int)SpvTaskType.VideoDownloading,
                                                                                          unit, downloads[unit].Patrol, null);
                        }
                        // Saving NoDownload on an edit clone persists the end of the download, so
                        // the unit is not picked up again.
                        SpvSingleUnit editUnit = unit.GetEditClone() as SpvSingleUnit;
                        editUnit.DownloadVideo = SpvDownloadVideoState.NoDownload;
                        editUnit.Save();
                        downloads.Remove(unit);
                        downloadsDirty = true;
                        // The connection is closed only when it belongs to this unit and the
                        // server no longer lists the unit as connected; either way the field is
                        // cleared below.
                        if (downloadConnection != null)
                        {
                            if (downloadConnection.Unit != null)
                            {
                                if (unit.Equals(downloadConnection.Unit))
                                {
                                    if (!FxFramework.Server.IsUnitConnected(downloadConnection.Unit))
                                    {
                                        Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"CheckUnitsIfFinish. Disconnect from remoteUnit");
                                        DisconnectfromRemoteUnit();
                                    }
                                }
                            }
                        }
                        // Cleared even when the connection was not disposed, so the next file
                        // always opens its own connection.
                        downloadConnection = null;
                        if (downloads.Count == 0)
                        {
                            if (wrapper != null)
                            {
                                wrapper.Dispose();
                                wrapper = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates and saves a local recording event for one camera's joined output, writes a
        /// message to the patrol, and moves the output file to the event's video file. It does
        /// nothing for a unit no longer queued, and always ends with DoTaskAfterEventSaved, even
        /// when saving failed.
        /// </summary>
        private void SaveEvent(DateTime startTime, DateTime endTime, int camera, FxReference unit, string outVideoFileName, FxException ex)
        {
            // CheckUnitsIfFinish calls this before removing the unit, so the queue entry is still
            // there to supply patrol, identity and user name.
            if (downloads.ContainsKey(unit))
            {
                try
                {
                    string eventsPath = Path.Combine(FxFramework.Framework.ApplicationDataPath, "Events");
                    string eventsTempPath = Path.Combine(eventsPath, "Temp");
                    string fileNameTmpVideo = Path.Combine(eventsTempPath, outVideoFileName);
                    SpvLocalRecordingEvent videoEvent = new SpvLocalRecordingEvent();
                    SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
                    videoEvent.Unit = singleUnit;
                    SpvCamera cameraObj = singleUnit.Cameras.SearchObject("IdInUnit", FxOperator.Equal, camera) as SpvCamera;
                    videoEvent.Camera = cameraObj;
                    videoEvent.DownloadRemoteFile = true;
                    videoEvent.StartTime = startTime;
                    videoEvent.EndTime = endTime;
                    videoEvent.Patrol = downloads[unit].Patrol;
                    videoEvent.EventIdentify = downloads[unit].EventIdentify;
                    videoEvent.UserName = downloads[unit].UserName;
                    // An error takes priority in the description. Without one, a patrol download
                    // names the patrol, and a user request gets the user-action text.
                    if (ex != null)
                    {
                        videoEvent.Description = FxFramework.Framework.Translator.GetLocalizedString(
                                                "!strMessageErrorDownloadVideoFile",
                                                cameraObj != null ? cameraObj.Name : "_",
                                                startTime.ToString(), endTime.ToString());
                    }
                    else if (downloads[unit].Patrol != null)
                    {
                        FxDBObject patrolObj = downloads[unit].Patrol.GetDBObject();
                        videoEvent.Description = FxFramework.Framework.Translator.GetLocalizedString(
                                                "!strDownloadVideoFromPatrol",
                                                cameraObj != null ? cameraObj.Name : "_",
                                                startTime.ToString(), endTime.ToString(),
                                                patrolObj.Name);
                    }
                    else
                    {
                        videoEvent.Description = FxFramework.Framework.Translator.GetLocalizedString(
                                                "!strDownloadVideoFromUserAction",
                                                cameraObj != null ? cameraObj.Name : "_",
                                                startTime.ToString(), endTime.ToString());
                    }
                    // The event is saved first so that its VideoFile name exists for the message
                    // and the move below.
                    videoEvent.Save();

                    string message = FxFramework.Framework.Translator.GetLocalizedString(
                                                "!strMessageDownloadVideoFile",
                                                cameraObj != null ? cameraObj.Name : "_",
                                                startTime.ToString(), endTime.ToString(),
                                                videoEvent.VideoFile.FileName);
                    patrolDaemon.AddDataToPatrol(downloads[unit].Patrol, TraceLevel.Info, message, SpvTaskType.VideoDownloading, unit);

                    // Move is tried first; if it throws, the file is copied over any existing
                    // target and the temp copy is queued for deletion.
                    try
                    {
                        File.Move(fileNameTmpVideo, videoEvent.VideoFile.FileName);
                    }
                    catch
                    {
                        File.Copy(fileNameTmpVideo, videoEvent.VideoFile.FileName, true);
                        FxFramework.Server.FrameworkSession.AddFileNameToDel(fileNameTmpVideo);
                    }
                }
                catch (Exception exSave)
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"SaveEvent: ERROR creating video event (" + exSave.Message + ")");
                }
                // Runs even when the save above threw, so the covered files are still marked saved
                // and are not saved a second time.
                DoTaskAfterEventSaved(unit, camera);
            }
        }

        /// <summary>
        /// Returns the error to attach to a camera's next event, taken from its settled files that
        /// are not yet saved. The first file with a LastException decides it at once; otherwise a
        /// failed file gives "Unknow error"; with no failure the result is null.
        /// </summary>
        private FxException GetExceptionForEventFile(FxReference unit, int camera)
        {
            FxException finishError = null;
            if (downloads.ContainsKey(unit))
            {
                // check if download has fail
                foreach (SpvRecordedFilesInfo fileInfo in downloads[unit].Files)
                {
                    if (fileInfo.Camera == camera)
                    {
                        if (fileInfo.IsDownload || fileInfo.DownloadFail)
                        {
                            if (!fileInfo.EventSaved)
                            {
                                if (fileInfo.LastException != null)
                                {
                                    FxDBObject unitDBObject = unit.GetDBObject();
                                    string unitName = unitDBObject != null ? unitDBObject.Name : "";
                                    finishError = new FxException("!strExceptionErrorGettingVideo",
                                                        unitName,
                                                        fileInfo.LastException.Message);
                                    // Stops at the first recorded exception, which also replaces
                                    // an "Unknow error" set by an earlier failed file.
                                    break;
                                }
                                else if (fileInfo.DownloadFail)
                                {
                                    if (finishError == null)
                                    {
                                        FxDBObject unitDBObject = unit.GetDBObject();
                                        string unitName = unitDBObject != null ? unitDBObject.Name : "";
                                        finishError = new FxException("!strExceptionErrorGettingVideo",
                                                            unitName,
                                                            "Unknow error");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return finishError;
        }

        /// <summary>
        /// Returns the earliest start time among the camera's settled, unsaved files. With none,
        /// DateTime.MaxValue comes back unchanged.
        /// </summary>
        private DateTime GetStartTimeForEventFile(FxReference unit, int camera)
        {
            DateTime startTime = DateTime.MaxValue;
            if (downloads.ContainsKey(unit))
            {
                foreach (SpvRecordedFilesInfo fileInfo in downloads[unit].Files)
                {
                    if (fileInfo.Camera == camera)
                    {
                        if (fileInfo.IsDownload || fileInfo.DownloadFail)
                        {
                            if (!fileInfo.EventSaved)
                            {
                                if (fileInfo.StartTime < startTime)
                                {
                                    startTime = fileInfo.StartTime;
                                }
                            }
                        }
                    }
                }
            }
            return startTime;
        }

        /// <summary>
        /// Returns the latest end time among the same files chosen by GetStartTimeForEventFile.
        /// With none, DateTime.MinValue comes back. Example: files covering 10:00 to 10:05 and
        /// 10:05 to 10:10 give 10:10.
        /// </summary>
        private DateTime GetEndTimeForEventFile(FxReference unit, int camera)
        {
            DateTime endTime = DateTime.MinValue;
            if (downloads.ContainsKey(unit))
            {
                foreach (SpvRecordedFilesInfo fileInfo in downloads[unit].Files)
                {
                    if (fileInfo.Camera == camera)
                    {
                        if (fileInfo.IsDownload || fileInfo.DownloadFail)
                        {
                            if (!fileInfo.EventSaved)
                            {
                                if (fileInfo.EndTime > endTime)
                                {
                                    endTime = fileInfo.EndTime;
                                }
                            }
                        }
                    }
                }
            }
            return endTime;
        }

        /// <summary>
        /// Marks the camera's settled, unsaved files as saved, and gives every not-downloaded file
        /// of that camera a new shared output name, so later pieces are joined into a new file. The
        /// return value is always DateTime.MinValue.
        /// </summary>
        private DateTime DoTaskAfterEventSaved(FxReference unit, int camera)
        {
            DateTime endTime = DateTime.MinValue;
            if (downloads.ContainsKey(unit))
            {
                // The new name has the same camera_ticks_out form as in AddDownload; for example,
                // camera 3 gets "3_" followed by the current ticks and "_out".
                string fileOutVideo = camera + "_" + DateTime.Now.Ticks + "_out";
                foreach (SpvRecordedFilesInfo fileInfo in downloads[unit].Files)
                {
                    if (fileInfo.Camera == camera)
                    {
                        if (fileInfo.IsDownload || fileInfo.DownloadFail)
                        {
                            // continue skips the rename, so files already covered by the saved
                            // event keep their old output name.
                            if (!fileInfo.EventSaved)
                            {
                                fileInfo.EventSaved = true;
                                continue;
                            }
                        }
                        // Only files still to be downloaded get the new name. Downloaded files
                        // that were saved before stay as they are.
                        if (!fileInfo.IsDownload)
                        {
                            fileInfo.OutVideoFileName = fileOutVideo;
                        }
                    }
                }
            }
            return endTime;
        }

        /// <summary>
        /// The queue is empty at construction, so any cached unit still marked DownloadNow has no
        /// work behind it and is reset to NoDownload.
        /// </summary>
        private void CheckUnitsWhenStartServer()
        {
            IList unitsWithDownloadNow = (FxFramework.Server as SpvServer).UnitsCached.SearchObjects("DownloadVideo", FxOperator.Equal, SpvDownloadVideoState.DownloadNow);
            if (unitsWithDownloadNow != null)
            {
                if (unitsWithDownloadNow.Count > 0)
                {
                    foreach (SpvSingleUnit unitWithDownloadNow in unitsWithDownloadNow)
                    {
                        SpvSingleUnit editUnit = unitWithDownloadNow.GetEditClone() as SpvSingleUnit;
                        editUnit.DownloadVideo = SpvDownloadVideoState.NoDownload;
                        editUnit.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Queues a unit's files unless the unit is already queued. Each camera gets one output
        /// name shared by all its files, so they are joined into a single video. A second request
        /// with a different non-null patrol throws; any other repeat request is ignored.
        /// </summary>
        public void AddDownload(FxReference unit, List<SpvRecordedFilesInfo> filesInfo, FxReference patrol, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                userName = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralUserSystem");
            }
            // A repeat request for a queued unit does not add its files; only the patrol check
            // below runs.
            if (!downloads.ContainsKey(unit))
            {
                Dictionary<int, string> videoFiles = new Dictionary<int, string>();
                foreach (SpvRecordedFilesInfo file in filesInfo)
                {
                    if (!videoFiles.ContainsKey(file.Camera))
                    {
                        // Example: files for cameras 1, 1 and 2 get two names, "1_<ticks>_out" for
                        // both camera-1 files and "2_<ticks>_out" for camera 2.
                        videoFiles.Add(file.Camera, file.Camera + "_" + DateTime.Now.Ticks + "_out");
                    }
                    file.OutVideoFileName = videoFiles[file.Camera];
                }
                downloads.Add(unit, new SpvDownloadVideoParams(patrol, filesInfo, userName));
                downloadsDirty = true;
            }
            else
            {
                // object.Equals here also handles a null patrol already stored for the unit, which
                // counts as different and throws.
                if (patrol != null)
                {
                    if (!object.Equals(downloads[unit].Patrol, patrol))
                    {
                        throw new FxException("!strExceptionIsDownloadingVideoFromPatrol");
                    }
                }
            }
        }

        /// <summary>
        /// The periodic entry point. It either starts the next file or checks the in-flight file
        /// for a timeout, and then always runs CheckUnitsIfFinish.
        /// </summary>
        public void ExecutePendingDownload()
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ExecutePendingDownload");
            // A new file is started only when nothing is in flight. This keeps at most one
            // download active, which the handlers rely on when they use entry 0.
            if (downloads.Count > 0 && this.currentVideoDownload.Count <= 0)
            {
                foreach (FxReference unit in downloads.Keys)
                {
                    // The start trace is written once per unit for a patrol download;
                    // user-requested downloads get no patrol trace.
                    if (!traceUnits.Contains(unit))
                    {
                        if (downloads[unit].Patrol != null)
                        {
                            traceUnits.Add(unit);
                            FxDBObject unitDBObject = unit.GetDBObject();
                            string unitName = unitDBObject != null ? unitDBObject.Name : "";
                            patrolDaemon.WritePatrolTrace(downloads[unit].Patrol, "!strStartGettingVideo",
                                                new object[] { unitName },
                                                TraceLevel.Verbose, SpvTaskType.VideoDownloading, unit);
                        }
                    }
                    // Stops at the first unit that started or is still connecting; a unit with
                    // nothing startable lets the loop try the next unit.
                    if (ExecutePendingDownloadFromUnit(unit))
                    {
                        break;
                    }
                }
            }
            else if (this.currentVideoDownload.Count > 0)
            {
                // The timeout flags are properties of the file info; an entry is failed only while
                // it is not being joined.
                SpvRecordedFilesInfo fileInfo = null;
                lock (currentVideoDownload)
                {
                    fileInfo = currentVideoDownload.Count > 0 ? currentVideoDownload[0] : null;
                }
                if (fileInfo != null)
                {
                    if (!fileInfo.IsProcessing)
                    {
                        // A connection that timed out before IsConnected was set, or a stall in
                        // received data, sends the file to ConnectionFail, which counts the try
                        // and frees the slot for a retry.
                        if ((fileInfo.TimeOutConnection && !fileInfo.IsConnected) || fileInfo.NoDataReceived)
                        {
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"Call ConnectionFail from SpvRemoteVideoDownload. recordedFilesInfo.IsProcessing = " + fileInfo.IsProcessing);
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"Call ConnectionFail from SpvRemoteVideoDownload. recordedFilesInfo.TimeOutConnection = " + fileInfo.TimeOutConnection);
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"Call ConnectionFail from SpvRemoteVideoDownload. recordedFilesInfo.IsConnected = " + fileInfo.IsConnected);
                            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"Call ConnectionFail from SpvRemoteVideoDownload. recordedFilesInfo.NoDataReceived = " + fileInfo.NoDataReceived);
                            ConnectionFail(fileInfo);
                        }
                    }
                }
            }
            // Runs on every pass, including passes that just started or timed out a file.
            CheckUnitsIfFinish();
        }

        /// <summary>
        /// Public so callers can queue DownloadFile directly; it returns before the download
        /// begins.
        /// </summary>
        public void BeginDownloadFile(SpvConnection senderConnection, string sessionId, FxReference unit)
        {
            downloadFileDelegate.BeginInvoke(senderConnection, sessionId, unit, downloadFileCallback, null);
        }

        /// <summary>
        /// Asks the server for a connection to the unit. A result already being disposed is
        /// disposed and replaced by null, so callers only check for null.
        /// </summary>
        private SpvConnection ConnectToRemoteUnit(FxReference unit, string internalAddress)
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ConnectToRemoteUnit: Begin connection");
            // Blocks for the length of the connect; ExecutePendingDownloadFromUnit adds the file
            // to the in-flight list before calling this.
            SpvConnection conn = (FxFramework.Server as SpvServer).Connect(unit, internalAddress, 30000, false, false, false);
            if (conn != null)
            {
                if (conn.DisposeRequested || conn.IsDisposed)
                {
                    try
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ConnectToRemoteUnit: Must dispose connection");
                        conn.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ConnectToRemoteUnit: ERROR disposing connection: " + ex.Message);
                    }
                    conn = null;
                }
            }
            Trace.WriteLineIf(FxFramework.Traces.TraceVideoDownloads,"ConnectToRemoteUnit: End connection: " + (conn != null));
            return conn;
        }

        /// <summary>
        /// Disposes and clears the shared connection. If disposal throws, the error is traced and
        /// the field keeps its reference.
        /// </summary>
        private void DisconnectfromRemoteUnit()
        {
            if (downloadConnection != null)
            {
                try
                {
                    downloadConnection.Dispose();
                    downloadConnection = null;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("ERROR disposing download video connection: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Signature of DownloadFile, used for its asynchronous BeginInvoke and EndInvoke calls.
        /// </summary>
        private delegate void DownloadFileDelegate(SpvConnection connection, string sessionId, FxReference unit);

        public delegate void client_DownloadVideoFileCompletedDelegate(object sender, AsyncCompletedEventArgs e);
    }
}
