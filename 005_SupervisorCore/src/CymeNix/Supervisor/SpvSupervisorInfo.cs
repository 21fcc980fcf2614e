/*
 * Gathers a snapshot of this Supervisor installation into an Xml.SpvMyInfo object. The snapshot
 * covers execution mode, version, language, OS, license settings, unit health counts, temperature
 * anomalies, history sizes and patrols. It serializes the object to a local file and then
 * overwrites the file with its encrypted text. A second call reads that file and posts it on a
 * delegate worker as a multipart form, along with the NAT address, license data and
 * personalization. The isServer flag, fixed at construction, picks the data sources and the data
 * folder for both steps, so both use one path; RefreshSupervisorInfo must write the file before
 * the upload can read it.
 */
using System;
using System.Text;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.Licenses;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Patrol;

namespace CymeNix.Supervisor {
    /// <summary>
    /// Clase que recopila y env?a la informaci?n de Supervisor.
    /// </summary>
    public class SpvSupervisorInfo {
        /// <summary>
        /// Fixed at construction; selects between FxFramework.Server or the framework session and
        /// FxFramework.Client for counts, language, database sizes and the application data folder.
        /// </summary>
        bool isServer;
        /// <summary>
        /// Built once in the constructor and reused by every UploadSupervisorInfo call to run
        /// UploadSupervisorInfoFile asynchronously.
        /// </summary>
        UploadSupervisorInfoFileDelegate uploadSupervisorInfoFileDelegate;
        /// <summary>
        /// Passed to every BeginInvoke so that each asynchronous upload is ended through
        /// UploadSupervisorInfoFileCallback.
        /// </summary>
        AsyncCallback uploadSupervisorInfoFileCallback;

        /// <summary>
        /// Inicializa una nueva instancia de la clase SpvSupervisorInfo.
        /// </summary>
        public SpvSupervisorInfo(bool isServer) {
            // Both delegates must exist before UploadSupervisorInfo calls BeginInvoke; creating
            // them here means every later call reuses the same instances.
            this.uploadSupervisorInfoFileDelegate = new UploadSupervisorInfoFileDelegate(this.UploadSupervisorInfoFile);
            this.uploadSupervisorInfoFileCallback = new AsyncCallback(this.UploadSupervisorInfoFileCallback);

            this.isServer = isServer;
        }

        /// <summary>
        /// Counts objects matching the filter, either through the in-process framework session on
        /// the server or through the client connection, so the same filters work in both modes.
        /// </summary>
        int GetObjectsNumber(FxFilter filter) {
            if (this.isServer)
                return FxFramework.Framework.FrameworkSession.GetObjectsNumber(filter);
            else
                return FxFramework.Client.GetObjectsNumber(filter);
        }
        
        /// <summary>
        /// Collects every section into one SpvMyInfo, writes it as XML and then replaces the file
        /// content with its encrypted form. When the ShowSupervisorInfo setting is missing or
        /// differs from "1", nothing is collected and any existing file is left untouched.
        /// </summary>
        internal void RefreshSupervisorInfo() {
            //Recopila informaci?n
            //*****************************************************
            if (System.Configuration.ConfigurationManager.AppSettings["ShowSupervisorInfo"] == "1") {
                // Every field of this object is a string, so each count and size below is
                // converted with ToString before it is stored.
                Xml.SpvMyInfo info = new Xml.SpvMyInfo();

                //Datos de Supervisor 
                info.executionMode = FxFramework.Framework.ExecutionMode.ToString();
                // Uses the version of the assembly that contains this class.
                info.version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                if (this.isServer) {
                    // Falls back to the current thread's UI culture name only when AppLanguage
                    // equals string.Empty.
                    info.language = FxFramework.Server.AppLanguage != string.Empty ? FxFramework.Server.AppLanguage : System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                } else {
                    info.language = FxFramework.Client.AppLanguage != string.Empty ? FxFramework.Client.AppLanguage : System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
                }
                // An unconditioned filter on SpvMonitor, so this counts every monitor.
                info.numberMonitors = GetObjectsNumber(new FxFilter(typeof(SpvMonitor))).ToString();
                
                //Datos del SO
                info.osInfo = new Xml.SpvMyOSInfo();
                info.osInfo.system1 = System.Environment.OSVersion.ToString();
                // Stores the text that GetSystemInfo returns for the given WMI class and property
                // list as is, without parsing.
                info.osInfo.system2 = FxFramework.Framework.GetSystemInfo("Win32_OperatingSystem", "Caption,CSDVersion");
                info.osInfo.memory = FxFramework.Framework.GetSystemInfo("Win32_OperatingSystem", "TotalVisibleMemorySize");

                //Datos de Licencia
                FxStartupManager startupManager = new FxStartupManager();
                // Reads the license number, hardware key, activation code and owner from the
                // startup configuration each time this method runs.
                FxStartupSettings currentSettings = startupManager.ReadFromStartupConfig();
                info.licenseData = new Xml.SpvMyLicense();
                info.licenseData.license = currentSettings.LicenseNumber;
                info.licenseData.hwKey = currentSettings.HardwareKey;
                info.licenseData.activationCode = currentSettings.ActivationCode;
                info.licenseData.owner = currentSettings.LicenseOwner;

                //Datos de la base de datos
                FxCollection unitsCollection = new FxCollection(typeof(SpvSingleUnit));
                // Loads the units before the loop reads each unit's State and calls its failure
                // and anomaly checks.
                unitsCollection.GetFullObjects();
                info.dbData = new Xml.SpvMyDatabase();
                // Reports "0" when the collection holds no units.
                info.dbData.totalNodes = unitsCollection.HaveObjects() ? unitsCollection.Objects.Count.ToString() : "0";
                // Counters are independent, so one unit can add to several of them.
                int totalNodesFail = 0, totalNodesDiskFail = 0, totalNodesVideoFail = 0, totalNodesTimeDifAnomaly = 0,
                    totalNodesDiskAnomaly = 0, totalNodesNoEnoughRecDaysAnomaly = 0, totalNodesManyTimeNoRecAnomaly = 0;
                // For example, a unit whose State is Off and whose IsDiskFail returns true adds
                // one to totalNodesFail and one to totalNodesDiskFail.
                foreach (SpvSingleUnit singleUnit in unitsCollection.Objects) {
                    if (singleUnit.State == (int)SpvUnitStates.Off)
                        totalNodesFail++;
                    if (singleUnit.IsDiskFail())
                        totalNodesDiskFail++;
                    if (singleUnit.WarningRecCamera)
                        totalNodesVideoFail++;

                    if (singleUnit.IsDiskAnomaly())
                        totalNodesDiskAnomaly++;
                    if (singleUnit.IsTimeDifAnomaly())
                        totalNodesTimeDifAnomaly++;
                    if (singleUnit.IsNoEnoughRecDaysAnomaly())
                        totalNodesNoEnoughRecDaysAnomaly++;
                    if (singleUnit.IsManyTimeNoRecAnomaly())
                        totalNodesManyTimeNoRecAnomaly++;
                }
                // Connection failures are the units whose State equals SpvUnitStates.Off.
                info.dbData.totalNodesConnectionFail = totalNodesFail.ToString();
                info.dbData.totalNodesDiskFail = totalNodesDiskFail.ToString();
                info.dbData.totalNodesVideoFail = totalNodesVideoFail.ToString();
                info.dbData.totalNodesTimeDifAnomaly = totalNodesTimeDifAnomaly.ToString();
                info.dbData.totalNodesDiskAnomaly = totalNodesDiskAnomaly.ToString();
                info.dbData.totalNodesNoEnoughRecDaysAnomaly = totalNodesNoEnoughRecDaysAnomaly.ToString();
                info.dbData.totalNodesManyTimeNoRecAnomaly = totalNodesManyTimeNoRecAnomaly.ToString();

                // Temperature anomalies are counted with a filter rather than by loading
                // SpvTemperature objects.
                FxFilter temperatureFilter = new FxFilter(typeof(SpvTemperature));
                // Together with the next condition, this gives the filter one Different condition
                // on State against Normal and another against High.
                temperatureFilter.AddCondition("State", FxOperator.Different, (int)SpvTemperatureState.Normal);
                temperatureFilter.AddCondition("State", FxOperator.Different, (int)SpvTemperatureState.High);
                info.dbData.totalNodesTemperatureAnomaly = GetObjectsNumber(temperatureFilter).ToString();

                //Datos del hist?rico
                info.history = new Xml.SpvMyHistory();
                if (this.isServer) {
                    // On the server each size becomes "-" when no DatabaseInformation is
                    // available; otherwise it is the value in megabytes.
                    info.history.dbSize = FxFramework.Server.DatabaseInformation != null ? FxFramework.Server.DatabaseInformation.DataFileSizeInMb.ToString() : "-";
                    info.history.historySize = FxFramework.Server.DatabaseInformation != null ? FxFramework.Server.DatabaseInformation.ExternalFilesSizeInMb.ToString() : "-";
                    info.history.freeSize = FxFramework.Server.DatabaseInformation != null ? FxFramework.Server.DatabaseInformation.FreeDiskInMb.ToString() : "-";
                } else {
                    info.history.dbSize = FxFramework.Client.DatabaseInformation.DataFileSizeInMb.ToString();
                    info.history.historySize = FxFramework.Client.DatabaseInformation.ExternalFilesSizeInMb.ToString();
                    info.history.freeSize = FxFramework.Client.DatabaseInformation.FreeDiskInMb.ToString();
                }
                // Event and VAV counts use unconditioned filters, so they cover every stored
                // object of each type.
                info.history.numberEvents = GetObjectsNumber(new FxFilter(typeof(SpvUnitEvent))).ToString();
                info.history.numberVavs = GetObjectsNumber(new FxFilter(typeof(SpvVAVEvent))).ToString();

                //Datos de los Patrols
                FxCollection patrolsCollection = new FxCollection(typeof(SpvPatrol));
                // When there are no patrols, info.patrols stays null.
                patrolsCollection.GetObjects();
                if (patrolsCollection.HaveObjects()) {
                    info.patrols = new Xml.SpvMyPatrols();
                    // The array is sized to the collection count, and i fills it in iteration
                    // order.
                    info.patrols.patrol = new Xml.SpvPatrolsInfo[patrolsCollection.Objects.Count];
                    int i = 0;
                    foreach (SpvPatrol patrol in patrolsCollection.Objects) {
                        info.patrols.patrol[i] = new Xml.SpvPatrolsInfo();
                        info.patrols.patrol[i].name = patrol.Name;
                        // Uses "-" when a patrol has no schedule.
                        info.patrols.patrol[i].frequence = patrol.Schedule != null ? patrol.Schedule.Frequency.ToString() : "-";

                        //Las tareas del patrol
                        FxCollection tasksCollection = patrol.SelectedTasks;
                        // The tasks field starts empty and stays empty when the patrol has no
                        // selected tasks.
                        tasksCollection.GetObjects();
                        string tasks = "";
                        if (tasksCollection.HaveObjects()) {
                            foreach (SpvTask task in tasksCollection.Objects) {
                                // The separator goes only before the second and later items; tasks
                                // of types A and B give "A, B".
                                if (!String.IsNullOrEmpty(tasks))
                                    tasks += ", ";
                                tasks += task.TaskType;
                            }
                        }
                        info.patrols.patrol[i].tasks = tasks;

                        i++;
                    }
                }

                //Guarda la informaci?n en un fichero
                //***********************************************
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Xml.SpvMyInfo));
                // The file name comes from the SupervisorLocalInfoFileName setting under the
                // application data folder. UploadSupervisorInfo builds the same path, so the two
                // must stay in step.
                string fileName = "";
                if (this.isServer) {
                    fileName = System.IO.Path.Combine(FxFramework.Server.ApplicationDataPath, System.Configuration.ConfigurationManager.AppSettings["SupervisorLocalInfoFileName"]);
                } else {
                    fileName = System.IO.Path.Combine(FxFramework.Client.ApplicationDataPath, System.Configuration.ConfigurationManager.AppSettings["SupervisorLocalInfoFileName"]);
                }
                // Writes the XML with latin1 encoding, overwriting any earlier file.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileName, false, System.Text.Encoding.GetEncoding("latin1"))) {
                    serializer.Serialize(writer, info);
                }
                //Encriptamos la informacion de Supervisor
                string cryptedInfo = "";
                // Reads the file back with the same latin1 encoding and encrypts its whole text as
                // one string.
                using (System.IO.StreamReader reader = new System.IO.StreamReader(fileName, System.Text.Encoding.GetEncoding("latin1"))) {
                    string originalInfo = reader.ReadToEnd();
                    cryptedInfo = FxSymmetricEncrypter.Encrypt(originalInfo);
                }
                // Overwrites the plain XML with the encrypted text. Without an explicit encoding,
                // StreamWriter writes UTF-8, and this is the content that gets uploaded.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(fileName, false)) {
                    writer.Write(cryptedInfo);
                }
            }
        }

        /// <summary>
        /// Starts the upload of the file written by RefreshSupervisorInfo and returns without
        /// waiting for it. Errors raised while preparing the call are only traced.
        /// </summary>
        internal void UploadSupervisorInfo() {
            //Env?a el fichero con la informaci?n al servidor.
            //*****************************************
            if (System.Configuration.ConfigurationManager.AppSettings["ShowSupervisorInfo"] == "1") {
                try {
                    SpvNatAddress natInfo = new SpvNatAddress();
                    // The NAT address is looked up on the calling thread before the upload begins,
                    // so a failure here is traced and no upload is started.
                    string natAddr = natInfo.GetNATAddress();

                    //Env?a el fichero al servidor con la informaci?n, para procesarlo
                    string fileName = "";
                    if (this.isServer) {
                        fileName = System.IO.Path.Combine(FxFramework.Server.ApplicationDataPath, System.Configuration.ConfigurationManager.AppSettings["SupervisorLocalInfoFileName"]);
                    } else {
                        fileName = System.IO.Path.Combine(FxFramework.Client.ApplicationDataPath, System.Configuration.ConfigurationManager.AppSettings["SupervisorLocalInfoFileName"]);
                    }
                    // Runs UploadSupervisorInfoFile asynchronously. Errors inside it are traced by
                    // its own handlers, and the callback ends the call.
                    uploadSupervisorInfoFileDelegate.BeginInvoke(fileName, natAddr, uploadSupervisorInfoFileCallback, null);
                } catch (Exception exc) {
                    // Traced only when the TraceUpgrades switch is on.
                    System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadSupervisorInfo: ERROR uploading supervisor info file: " + exc.Message);
                }
            }
        }

        /// <summary>
        /// Posts the info file as multipart/form-data and returns the response body. It returns
        /// null when any step fails, because every exception is caught and traced.
        /// </summary>
        public string UploadSupervisorInfoFile(string fileName, string natAddr) {
            string message = null;

            System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadSupervisorInfoFile: Begin upload supervisor info file");
            try {
                // Ten dashes plus the current tick count in hex, so the separator changes on each
                // call.
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                string uploadURL = "http://upload.example/cgi-bin/import_information.py";
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(uploadURL);
                request.Method = "POST";
                request.Proxy = System.Net.WebRequest.DefaultWebProxy;
                // Uses the system default proxy and the credentials of the current process.
                request.Credentials = System.Net.CredentialCache.DefaultCredentials;
                request.AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate;
                request.KeepAlive = true;

                //Obtiene la informaci?n de la licencia (la clave)
                FxStartupManager startupManager = new FxStartupManager();
                FxStartupSettings currentSettings = startupManager.ReadFromStartupConfig();
                // Built from the configured number and owner only to read Personalization for the
                // cust field.
                FxLicense license = new FxLicense(currentSettings.LicenseNumber, currentSettings.LicenseOwner);

                //Abrir el fichero con la informaci?n de supervisor
                System.IO.FileStream fileInfo = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                try {
                    //Cuerpo del mensaje POST enviado al servidor
                    request.ContentType = "multipart/form-data; boundary=" + boundary;
                    // The timeout is in milliseconds, which is five minutes here.
                    request.Timeout = 300000;

                    // Writes the text fields filelen, nat, l_len, l_data and cust in that order,
                    // followed by the header of the file part. Each part starts with the boundary
                    // line and puts an empty line between its headers and its value.
                    StringBuilder sb = new StringBuilder();
                    sb.Append("--");
                    sb.Append(boundary);
                    sb.Append("\r\n");
                    sb.Append("Content-Disposition: form-data; name=\"filelen\"");
                    sb.Append("\r\n");
                    sb.Append("\r\n");
                    // The byte length of the stored file, which is the encrypted text.
                    sb.Append(fileInfo.Length);
                    sb.Append("\r\n");
                    sb.Append("--");
                    sb.Append(boundary);
                    sb.Append("\r\n");
                    sb.Append("Content-Disposition: form-data; name=\"nat\"");
                    sb.Append("\r\n");
                    sb.Append("\r\n");
                    sb.Append(natAddr);
                    sb.Append("\r\n");
                    //A?ado la clave del producto
                    sb.Append("--");
                    sb.Append(boundary);
                    sb.Append("\r\n");
                    sb.Append("Content-Disposition: form-data; name=\"l_len\"");
                    sb.Append("\r\n");
                    sb.Append("\r\n");
                    // The plain license number's character count, or 0 when it is null or empty.
                    sb.Append(!String.IsNullOrEmpty(currentSettings.LicenseNumber) ? currentSettings.LicenseNumber.Length : 0);
                    sb.Append("\r\n");
                    sb.Append("--");
                    sb.Append(boundary);
                    sb.Append("\r\n");
                    sb.Append("Content-Disposition: form-data; name=\"l_data\"");
                    sb.Append("\r\n");
                    sb.Append("\r\n");
                    // Sends the encrypted license number, or an empty value when none is
                    // configured.
                    sb.Append(!String.IsNullOrEmpty(currentSettings.LicenseNumber) ? FxSymmetricEncrypter.Encrypt(currentSettings.LicenseNumber) : "");
                    sb.Append("\r\n");
                    //A?ado el cliente al que pertenece la licencia (para la personalizaci?n de umbrales)
                    sb.Append("--");
                    sb.Append(boundary);
                    sb.Append("\r\n");
                    sb.Append("Content-Disposition: form-data; name=\"cust\"");
                    sb.Append("\r\n");
                    sb.Append("\r\n");
                    // The personalization of the license built from the configured number and
                    // owner.
                    sb.Append(license.Personalization);
                    sb.Append("\r\n");
                    //A?ado la informaci?n del Supervisor
                    sb.Append("--");
                    sb.Append(boundary);
                    sb.Append("\r\n");
                    // Header of the last part, which carries the file name without its folder; the
                    // raw file bytes follow it directly.
                    sb.Append("Content-Disposition: form-data; name=\"");
                    sb.Append("infofile");
                    sb.Append("\"; filename=\"");
                    sb.Append(System.IO.Path.GetFileName(fileName));
                    sb.Append("\"");
                    sb.Append("\r\n");
                    sb.Append("Content-Type: text/xml");
                    sb.Append("\r\n");
                    sb.Append("\r\n");

                    string postHeader = sb.ToString();
                    // Encoded once so that its byte count, not its character count, goes into
                    // ContentLength.
                    byte[] postHeaderBytes = Encoding.UTF8.GetBytes(postHeader);

                    // The closing delimiter: CRLF, two dashes, the boundary and two more dashes.
                    byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--");

                    // ContentLength must equal the bytes written. For example, a 1000-byte header,
                    // a 5000-byte file and a 30-byte trailer give 6030.
                    long length = postHeaderBytes.Length + fileInfo.Length + boundaryBytes.Length;
                    request.ContentLength = length;

                    // Must be requested after ContentLength is set.
                    System.IO.Stream requestStream = request.GetRequestStream();

                    // Write out our post header
                    requestStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);

                    // Write out the file contents
                    byte[] buffer = new Byte[checked((uint)Math.Min(4096, (int)fileInfo.Length))];
                    int bytesRead = 0;
                    // Starts after the header and adds each chunk read from the file.
                    long totalBytesRead = (long)postHeaderBytes.Length;
                    // The buffer holds at most 4096 bytes. A 10000-byte file is sent in chunks of
                    // 4096, 4096 and 1808 bytes, and an empty file yields a zero-length buffer, so
                    // the first Read returns 0.
                    while ((bytesRead = fileInfo.Read(buffer, 0, buffer.Length)) != 0) {
                        totalBytesRead += bytesRead;
                        requestStream.Write(buffer, 0, bytesRead);
                    }

                    // Write out the boundary
                    requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);

                    //Envia el mensaje POST al servidor
                    try {
                        // Sends the request and waits for the reply. Read failures are caught
                        // here, so message stays null while the file stream is still closed by the
                        // outer finally.
                        using (System.Net.WebResponse response = request.GetResponse()) {
                            using (System.IO.Stream responseStream = response.GetResponseStream()) {
                                using (System.IO.StreamReader responseReader = new System.IO.StreamReader(responseStream)) {
                                    message = responseReader.ReadToEnd();
                                }
                            }

                            /* Generate file with the response */
                            if (FxFramework.Traces.TraceUploadAnswer) {
                                // When TraceUploadAnswer is on, the reply is saved to a file named
                                // "answer" plus the current ticks under the framework's data
                                // folder.
                                string pathFichero = System.IO.Path.Combine(FxFramework.Framework.ApplicationDataPath, "answer" + DateTime.Now.Ticks + ".txt");
                                using (System.IO.StreamWriter responseWriter = new System.IO.StreamWriter(pathFichero)) {
                                    responseWriter.Write(message);
                                }
                            }
                        }
                    } catch (Exception ex) {
                        // Traced separately from the outer handler so that reply failures can be
                        // told apart from send failures.
                        System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadSupervisorInfoFile: Error reading response " + ex.Message);
                    }
                } finally {
                    // Closes the info file whether or not sending succeeded.
                    fileInfo.Close();
                }
            } catch (Exception exc) {
                // Catches failures in creating the request, reading settings, opening the file or
                // writing the body; message is then still null.
                System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadSupervisorInfoFile: Error Uploading supervisor info file: " + exc.Message);
            }
            System.Diagnostics.Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadSupervisorInfoFile: End upload supervisor info file");

            // Null unless a response body was fully read.
            return message;
        }

        #region "Archivos de codigo privados al componente SupervisorFactory"

        #region "UploadSupervisorInfoFile Delegate"
        /// <summary>
        /// Matches the signature of UploadSupervisorInfoFile so that the method can be called
        /// through BeginInvoke and EndInvoke.
        /// </summary>
        delegate string UploadSupervisorInfoFileDelegate(string fileName, string natAddr);
        /// <summary>
        /// Runs when the asynchronous upload finishes. It does nothing for a null result.
        /// </summary>
        private void UploadSupervisorInfoFileCallback(IAsyncResult result) {
            if (result != null) {
                try {
                    // EndInvoke completes the call, and any exception it rethrows is swallowed so
                    // that it does not escape on the worker thread; the returned message is not
                    // kept.
                    uploadSupervisorInfoFileDelegate.EndInvoke(result);
                } catch {
                }
            }
        }
        #endregion

        #endregion
    }
}
