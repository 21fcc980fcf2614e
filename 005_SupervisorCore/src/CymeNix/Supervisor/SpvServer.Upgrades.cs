/*
 * Receives VAV alarm events and records them, with their images, as database events. It also keeps
 * the list of firmware upgrades and downloads their files, and uploads configuration files to
 * units. VAVListener_VAVReceived handles each event from the listener that CreateVAVListener sets
 * up and DisposeVAVListener tears down. The upgrade list comes from a local file
 * (DownloadUpgradeListFromDisk) or a web download (DownloadListFile) and is parsed by
 * ExtractDataFromVersionList into the shared UpdateVersionList. DownloadFile and the WebClient
 * callbacks update download flags on that list and push it to the client through
 * SendUpgradesListToClient.
 */
using System;
using System.Text;
using System.Net;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Configuration;
using System.IO.Compression;
using CymeNix.Framework;
using CymeNix.Framework.Events;
using CymeNix.Framework.Objects;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.WinUI.Forms;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Events;
using CymeNix.Supervisor.Monitors;
using CymeNix.Supervisor.Objects;
using Microsoft.Win32;


namespace CymeNix.Supervisor
{
    public partial class SpvServer : FxServer
    {
        #region VAV

        /// <summary>
        /// Handles a VAV event raised by the listener. While the database is being repaired the
        /// event is only traced. Otherwise one SpvVAVEventWithImages record is saved for it.
        /// </summary>
        private void VAVListener_VAVReceived(object sender, SpvVAVReceivedEventArgs args)
        {
            if (!IsRepairingDB)
            {
                FxDBObject camera = null;

                SpvSingleUnit unitRead = null;

                try
                {
                    // Stays -1 unless VAVData is present; GetVAVUnitAndCamera replaces it with the
                    // count of matching units.
                    int numUnits = -1;

                    // VAV Event
                    if (args.VAVData != null)
                    {
                        // Fills unitRead and camera through the ref arguments; either may be left
                        // null when nothing matches, and the record is still saved with the nulls.
                        numUnits = GetVAVUnitAndCamera
                            (
                                args.VAVData.SerialNumber,
                                args.VAVData.CameraId,
                                ref unitRead,
                                ref camera
                                );

                        // Add to BD
                        var newEvent = new SpvVAVEventWithImages();
                        newEvent.UserName = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralUserSystem");
                        // With automatic processing the record is stored as already processed,
                        // stamped with the current time and the current identity's user name.
                        // Otherwise it is left unprocessed, and VAVProcessPending is set further
                        // down.
                        if (this.processVAVAuto)
                        {
                            newEvent.ProcessingTime = DateTime.Now;
                            newEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strProcessVAVAutoDescription") + FxFramework.Framework.CurrentIdentity.UserName;
                            newEvent.Processed = true;
                        }
                        else
                        {
                            newEvent.Processed = false;
                        }
                        newEvent.ImagesRemoved = true;
                        newEvent.Unit = unitRead;
                        newEvent.Camera = camera;
                        newEvent.SerialNumber = args.VAVData.SerialNumber;
                        newEvent.UnitName = args.VAVData.UnitName;
                        newEvent.CameraName = args.VAVData.CameraName;
                        newEvent.VAVTime = args.VAVData.LocalDate;
                        newEvent.VAVInput = args.VAVData.EventType;

                        // Collects every problem into one localized text, with a space between the
                        // parts. Example: unit found, camera missing, two matching units and a
                        // read error gives "camera not found" + " " + "belongs to many units" + "
                        // " + "error reading data".
                        string messageErrors = String.Empty;

                        // Log
                        if (unitRead == null)
                            messageErrors = FxFramework.Framework.Translator.GetLocalizedString("!strMessageCancelVAVUnitNotFound", args.VAVData.UnitName, args.VAVData.SerialNumber);

                        else if (camera == null)
                            messageErrors = FxFramework.Framework.Translator.GetLocalizedString("!strMessageCancelVAVCameraNotFound", args.VAVData.CameraName, args.VAVData.CameraId);

                        if (numUnits > 1)
                        {
                            if (camera == null)
                            {
                                messageErrors += " ";
                            }

                            messageErrors += FxFramework.Framework.Translator.GetLocalizedString("!strMessageVAVBelongToManyUnits");
                        }

                        if (args.VAVData.Error != null)
                        {
                            if (unitRead == null || camera == null || numUnits > 1)
                                messageErrors += " ";

                            messageErrors += FxFramework.Framework.Translator.GetLocalizedString("!strMessageErrorReadingVAVData", args.VAVData.Error.Message);
                        }

                        // ErrorDescription is set only when at least one problem was found, so a
                        // clean event keeps the record's default value.
                        if (messageErrors != String.Empty)
                        {
                            newEvent.ErrorDescription = messageErrors;
                        }

                        // Save
                        newEvent.Save();

                        // Up to four images are kept: index 0 is the alarm image and indexes 1 to
                        // 3 are the post images. Any further images in ImageList are not stored.
                        if (args.VAVData.ImageList.Count > 0)
                        {
                            newEvent.VAVAlarmImage.SaveImageInDisk((Image)args.VAVData.ImageList[0]);
                        }

                        if (args.VAVData.ImageList.Count > 1)
                        {
                            newEvent.VAVPostImage1.SaveImageInDisk((Image)args.VAVData.ImageList[1]);
                        }

                        if (args.VAVData.ImageList.Count > 2)
                        {
                            newEvent.VAVPostImage2.SaveImageInDisk((Image)args.VAVData.ImageList[2]);
                        }

                        if (args.VAVData.ImageList.Count > 3)
                        {
                            newEvent.VAVPostImage3.SaveImageInDisk((Image)args.VAVData.ImageList[3]);
                        }

                        // Send pending events notification
                        if (!this.processVAVAuto)
                            VAVProcessPending = true;

                        // Send cameras to pending actions
                        try
                        {
                            if (camera != null)
                                SendVAVCameraToMonitors(camera);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("FAIL WHILE SENDING VAV CAMERA TO VSTV: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A programmer event is stored only when the trace settings ask for it.
                    if (FxFramework.Traces.SaveProgrammerEvent)
                    {
                        FxProgrammerEvent programmerEvent = new FxProgrammerEvent(ex);
                        programmerEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strExceptionErrorProcessingVAV", ex.Message);

                        programmerEvent.Save();
                    }

                    // Add to BD
                    var newEvent = new SpvVAVEventWithImages();
                    newEvent.UserName = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralUserSystem");
                    if (this.processVAVAuto)
                    {
                        newEvent.ProcessingTime = DateTime.Now;
                        newEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strProcessVAVAutoDescription") + FxFramework.Framework.CurrentIdentity.UserName;
                        newEvent.Processed = true;
                    }
                    else
                    {
                        newEvent.Processed = false;
                    }
                    newEvent.ImagesRemoved = true;

                    newEvent.ErrorDescription = FxFramework.Framework.Translator.GetLocalizedString("!strExceptionErrorProcessingVAV", ex.Message);

                    newEvent.Save();


                    // Send pending events notification
                    if (!this.processVAVAuto)
                        VAVProcessPending = true;
                }
            }
            else if (IsRepairingDB)
            {
                Trace.WriteLine("Ignore Vav, database is being repaired");
            }
        }

        /// <summary>
        /// Order matters here. The handler for added VAV events is hooked first and pending events
        /// are checked next; only then is the listener created, subscribed and started on VAVPort.
        /// </summary>
        private void CreateVAVListener()
        {
            StartListeningToVAVEventAddedEvents();

            CheckAllVAVProcessed(false);

            this.vavListener = new SpvVAVListener();
            this.VAVListener.VAVReceived += new SpvVAVReceivedEventHandle(this.VAVListener_VAVReceived);
            this.VAVListener.VAVErrorHappened += new SpvVAVReceivedEventHandle(this.VAVListener_VAVErrorHappened);
            try
            {
                // If the port cannot be opened, the error is traced and shown in a message box.
                // The listener object stays assigned, with its handlers attached, but it is not
                // started.
                this.VAVListener.Start(this.VAVPort);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error starting VAV in port: " + this.VAVPort + ". " + ex.GetType() + ": " + ex.Message);

                string message = FxFramework.Framework.Translator.GetLocalizedString("!strExceptionErrorOpeningVAVPort");
                string title = FxFramework.Framework.Translator.GetLocalizedString("!strMessageBoxTitleError");

                ApplicationMessages.ShowMessageBox(
                    message,
                    ex,
                    title,
                    MessageBoxIcon.Error,
                    MessageBoxButtons.OK,
                    MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Detaches both handlers and disposes the listener; a failure here is only traced.
        /// Removing freshly built delegates works because delegates compare equal when they share
        /// target and method.
        /// </summary>
        private void DisposeVAVListener()
        {
            try
            {
                if (this.VAVListener != null)
                {
                    this.VAVListener.VAVReceived -= new SpvVAVReceivedEventHandle(this.VAVListener_VAVReceived);
                    this.VAVListener.VAVErrorHappened -= new SpvVAVReceivedEventHandle(this.VAVListener_VAVErrorHappened);
                    this.VAVListener.Dispose();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceVAVListenerInfo.TraceError, "SPVSERVER: Error while dispose VAV listener: " + ex.Message);
            }
            finally
            {
                // Runs even when disposing throws, so the added-event subscription made in
                // CreateVAVListener is always undone here.
                StopListeningToVAVEventAddedEvents();
            }
        }

        #endregion

        /// <summary>
        /// Overrides the base hook with no action.
        /// </summary>
        public override void ActionIsRequired()
        {             
        }

        /// <summary>
        /// Creates the list lazily on first access, so callers never see null. The shared backing
        /// field is returned cast to SpvUpdateVersionList.
        /// </summary>
        private SpvUpdateVersionList UpdateVersionList
        {
            get
            {
                if (UpdateVersionListObj == null)
                {
                    UpdateVersionListObj = new SpvUpdateVersionList();
                }
                return UpdateVersionListObj as SpvUpdateVersionList;
            }
        }



        /// <summary>
        /// Loads an upgrade list file chosen from disk and refreshes the local copies of its
        /// upgrade files. An older list than the current one is rejected. A newer one replaces the
        /// stored list, and an equal version keeps the current entries. The client always receives
        /// the outcome.
        /// </summary>
        public void DownloadUpgradeListFromDisk(string filePath)
        {
            // A file whose version cannot be read yields -1, which counts as obsolete whenever the
            // current list version is zero or more.
            int version = GetUpgradesFileVersion(filePath);

            FxException exception = null;

            if (UpdateVersionList.Version > version)
            {
                exception = new FxException("!strExceptionUpgradeFileObsolete");
            }
            else if (UpdateVersionList.Version < version)
            {
                // The chosen file overwrites the stored list file, which is then parsed. Parsing
                // also sends the list to the client, so the client can receive it twice in this
                // call.
                string path = Path.Combine(FxFramework.Server.ApplicationDataPath, upgradeFolderName);
                path = Path.Combine(path, fileListName);
                File.Copy(filePath, path, true);

                // Read version list (file)
                ExtractDataFromVersionList(false);
            }

            if (exception == null)
            {
                // Tracks file names already handled, because several list rows can share one
                // upgrade file.
                ArrayList names = new ArrayList();

                foreach (SpvUpdateVersion upgrade in UpdateVersionList.UpdateVersionList)
                {
                    if (!names.Contains(upgrade.FileName))
                    {
                        string path = Path.Combine(FxFramework.Server.ApplicationDataPath, upgradeFolderName);
                        path = Path.Combine(path, upgrade.FileName);

                        bool copyUoprgadeFile = false;

                        // A local file is replaced only when it is missing or its byte length
                        // differs from the length in the list. Length is the only integrity check.
                        if (!File.Exists(path))
                        {
                            copyUoprgadeFile = true;
                        }
                        else
                        {
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(path);
                            if (fileInfo.Length != upgrade.FileLength)
                            {
                                copyUoprgadeFile = true;
                            }
                        }

                        if (copyUoprgadeFile)
                        {
                            // The source file is looked up next to the chosen list file. If it is
                            // absent there, nothing is copied, and CheckUpgradeFile then flags the
                            // entry as a download error.
                            string directoryPath = Path.GetDirectoryName(filePath);

                            directoryPath = Path.Combine(directoryPath, upgrade.FileName);
                            if (File.Exists(directoryPath))
                            {
                                File.Copy(directoryPath, path, true);
                            }
                        }
                        names.Add(upgrade.FileName);
                    }
                }

                // Re-evaluates the download flags of every entry for each handled file name.
                foreach (string n in names)
                {
                    CheckUpgradeFile(n);
                }
            }

            SendUpgradesListToClient(exception);
        }

        /// <summary>
        /// Reads the list version from the first comment line that carries the version key. The
        /// digits come from after the key up to the next ';'; for example, a key followed by "12;"
        /// yields 12.
        /// </summary>
        private int GetUpgradesFileVersion(string filePath)
        {
            int version = -1;
            string[] lines = File.ReadAllLines(filePath, Encoding.UTF8);

            foreach (string line in lines)
            {
                if (line.Contains(commentKey))
                {
                    int versionStart = line.IndexOf(versionKey, StringComparison.InvariantCultureIgnoreCase);
                    // A key found at position 0 of the line is not accepted.
                    if (versionStart > 0)
                    {
                        versionStart += versionKey.Length;
                        try
                        {
                            version = Convert.ToInt32(line.Substring(versionStart, line.IndexOf(";", versionStart) - versionStart));
                        }
                        catch
                        {
                            // An unparsable value, or a missing ';' after the key, skips that line
                            // and the search goes on with the next comment line. The first
                            // successful parse ends the loop.
                            continue;
                        }
                        break;
                    }
                }
            }

            return version;
        }

        /// <summary>
        /// Parses the stored list file (isBackUp false) or the downloaded backup file (true) into
        /// UpdateVersionList. It returns an exception only for an empty file or a comment line with
        /// no usable version key; other parse failures stop reading without an error.
        /// </summary>
        private FxException ExtractDataFromVersionList(bool isBackUp)
        {
            int ordinal = 0;

            string path = Path.Combine(FxFramework.Server.ApplicationDataPath, upgradeFolderName);
            if (isBackUp)
            {
                path = Path.Combine(path, fileListNameBackUp);
            }
            else
            {
                path = Path.Combine(path, fileListName);
            }

            FxException exception = null;
            // When the file does not exist, the list is left unchanged, no client update is sent
            // and null is returned.
            if (File.Exists(path))
            {
                bool creationDateRead = false;
                bool docVersionObtained = false;
                string dateKey = "creationdate=";

                char[] splitter = { ';' };
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                if (lines.Length <= 0)
                {
                    exception = new FxException("!strExceptionErrorReadingUpgradesFile");
                }

                if (exception == null)
                {
                    foreach (string line in lines)
                    {
                        // Only the first comment line is checked for the version. It decides
                        // whether the file replaces the current entries. Later comment lines fall
                        // through to the creation-date check.
                        if (line.Contains(commentKey) && !docVersionObtained)
                        {
                            int versionStart = line.IndexOf(versionKey, StringComparison.InvariantCultureIgnoreCase);
                            if (versionStart > 0)
                            {
                                try
                                {
                                    versionStart += versionKey.Length;
                                    int version = Convert.ToInt32(line.Substring(versionStart, line.IndexOf(";", versionStart) - versionStart));

                                    // A file that is not newer than the current list stops parsing
                                    // at once. Nothing is replaced, and docVersionObtained stays
                                    // false, so no client update and no backup promotion follow.
                                    if (UpdateVersionList.Version >= version)
                                    {
                                        break;
                                    }
                                    UpdateVersionList.Version = version;
                                    // The old entries are cleared only after a newer version has
                                    // been confirmed.
                                    UpdateVersionList.UpdateVersionList.Clear();

                                    docVersionObtained = true;
                                }
                                catch
                                {
                                    break;
                                }
                                continue;
                            }

                            // Reached when the first comment line has no version key past position
                            // 0; the error stops parsing.
                            exception = new FxException("!strExceptionErrorReadingUpgradesFile");

                            break;
                        }

                        // Once the version is known, each non-comment line is a data row of
                        // ';'-separated fields: model, version from, version to, file name,
                        // critical flag, creation date (dd/MM/yyyy) and file length in bytes.
                        if (!line.Contains(commentKey) && docVersionObtained != false)
                        {
                            string[] data = line.Split(splitter);

                            SpvUpdateVersion upgrade = new SpvUpdateVersion();
                            // The ordinal is advanced before the row is validated, so skipped rows
                            // leave gaps in the Ids that DownloadFile matches on.
                            upgrade.Id = ordinal;
                            ordinal++;
                            upgrade.Model = data[0];

                            try
                            {
                                // A row whose second field contains "version" is the header row
                                // and is skipped. A row whose version fields do not parse is
                                // skipped as well.
                                if (data[1].Contains("version")) // Fist line
                                {
                                    continue;
                                }
                                upgrade.VersionFrom = new Version(data[1]);
                                upgrade.VersionTo = new Version(data[2]);
                            }
                            catch
                            {
                                continue;
                            }
                            upgrade.FileName = data[3];
                            // Any critical-flag value other than "0" marks the upgrade as
                            // critical.
                            upgrade.IsCritical = data[4] != "0";
                            upgrade.CreationTime = FxStringOperation.ConvertStringdateFormatToDatetime(data[5], "dd/MM/yyyy", true);
                            // An unparsable length becomes 0.
                            upgrade.FileLength = FxStringOperation.ConvertStringToLong(data[6], 0);

                            string upgradePath = Path.Combine(FxFramework.Server.ApplicationDataPath, "upgrades");
                            upgradePath = Path.Combine(upgradePath, upgrade.FileName);
                            // An entry counts as downloaded only when the local file exists and
                            // has exactly the listed byte length.
                            if (File.Exists(upgradePath))
                            {
                                System.IO.FileInfo fileInfo = new System.IO.FileInfo(upgradePath);
                                upgrade.IsFileDownload = fileInfo.Length == upgrade.FileLength;
                            }
                            else
                            {
                                upgrade.IsFileDownload = false;
                            }
                            upgrade.DownloadProgress = 0;

                            UpdateVersionList.UpdateVersionList.Add(upgrade);

                            continue;
                        }

                        // The creation date can sit on any line not taken as a data row, and only
                        // its first occurrence is used. A date that fails to parse ends the whole
                        // loop, so rows after it are lost.
                        if (!creationDateRead)
                        {
                            int dateStart = line.IndexOf(dateKey, StringComparison.InvariantCultureIgnoreCase);
                            if (dateStart > 0)
                            {
                                creationDateRead = true;

                                try
                                {
                                    dateStart += dateKey.Length;
                                    UpdateVersionList.CreationDate = FxStringOperation.ConvertStringdateFormatToDatetime(line.Substring(dateStart, line.IndexOf(";", dateStart) - dateStart), "dd/MM/yyyy", true);
                                }
                                catch
                                {
                                    break;
                                }
                                continue;
                            }
                        }
                    }

                    // A backup that produced a newer list becomes the stored list file and is then
                    // deleted. A backup that was not newer is left in place.
                    if (isBackUp)
                    {
                        if (docVersionObtained)
                        {
                            string origPath = Path.Combine(FxFramework.Server.ApplicationDataPath, upgradeFolderName);
                            origPath = Path.Combine(origPath, fileListName);
                            File.Copy(path, origPath, true);
                            File.Delete(path);
                        }
                    }
                }

                // Only a freshly loaded stored list is pushed to the client here; for the backup,
                // the caller sends the result.
                if (docVersionObtained && !isBackUp)
                {
                    SendUpgradesListToClient(exception);
                }
            }

            return exception;
        }

        /// <summary>
        /// Starts an asynchronous download of the list file into the backup path. The URL is the
        /// configured base URL followed by the configured file name.
        /// </summary>
        private void DownloadListFile()
        {
            string path = Path.Combine(FxFramework.Server.ApplicationDataPath, upgradeFolderName);
            path = Path.Combine(path, fileListNameBackUp);

            WebClient client = new WebClient();
            string fileUrl = ConfigurationManager.AppSettings["UpdateVersionsURL"] + ConfigurationManager.AppSettings["UpdateVersionsFileName"];

            // Concatenating two strings never gives null, so this check catches only the case
            // where both settings are empty or missing.
            if (!string.IsNullOrEmpty(fileUrl))
            {
                client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadListFileCompleted);
                client.DownloadFileAsync(new Uri(fileUrl), path);
            }
            else
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// Called when the list download ends, whether or not it succeeded. It parses the backup
        /// file and sends the result to the client; any exception is swallowed.
        /// </summary>
        private void client_DownloadListFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WebClient client = sender as WebClient;
            if (client != null)
            {
                client.DownloadFileCompleted -= client_DownloadFileCompleted;
                client.Dispose();
            }

            try
            {
                SendUpgradesListToClient(ExtractDataFromVersionList(true));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts downloading the upgrade file of the list entry whose Id matches updateVersion.
        /// Nothing starts if the entry is missing, already downloaded or already downloading, but
        /// the client is always sent the current list.
        /// </summary>
        public void DownloadFile(SpvUpdateVersion updateVersion)
        {
            SpvUpdateVersion upgradeVersion = null;

            foreach (SpvUpdateVersion u in UpdateVersionList.UpdateVersionList)
            {
                if (updateVersion.Id == u.Id)
                {
                    upgradeVersion = u;
                    break;
                }
            }

            if (upgradeVersion != null && !upgradeVersion.IsFileDownload && !upgradeVersion.IsDownloadingFile)
            {
                string path = Path.Combine(FxFramework.Server.ApplicationDataPath, "upgrades");
                path = Path.Combine(path, upgradeVersion.FileName);


                // Every entry that shares the file name is marked as downloading, so a second
                // request for another row with the same file does not start a parallel download.
                foreach (SpvUpdateVersion uv in UpdateVersionList.UpdateVersionList)
                {
                    if (uv.FileName == upgradeVersion.FileName)
                    {
                        uv.IsDownloadingFile = true;
                    }
                }


                WebClient client = new WebClient();

                client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);

                string fileUrl = ConfigurationManager.AppSettings["UpdateVersionsURL"] + upgradeVersion.FileName;

                // The list entry is passed as user state; the progress and completion handlers
                // read it from there.
                client.DownloadFileAsync(new Uri(fileUrl), path, upgradeVersion);

                // Every cached unit whose version string equals the upgrade's "from" version is
                // moved to DownloadingUpgrade. Each change goes through an edit clone that is then
                // saved.
                IList units = UnitsCached.SearchObjects("UnitVersionStr", FxOperator.Equal, upgradeVersion.VersionFrom.ToString());

                if (units != null && units.Count > 0)
                {
                    foreach (SpvSingleUnit u in units)
                    {
                        SpvSingleUnit unit = u.GetEditClone() as SpvSingleUnit;
                        unit.UpgradeState = SpvUpgradeState.DownloadingUpgrade;
                        unit.StateUnitVersion = GetUnitVersionState(unit.Model, unit.UnitVersion, unit.UpgradeState);
                        unit.Save();
                    }
                }
            }

            SendUpgradesListToClient(null);
        }

        /// <summary>
        /// Sets the download flags of every entry with the given file name from the file on disk.
        /// An exact length match counts as downloaded with no error. A missing file or a different
        /// length counts as a download error. Either way, IsDownloadingFile is cleared.
        /// </summary>
        private void CheckUpgradeFile(string upgradeName)
        {
            // Check if file is downlad correctly
            foreach (SpvUpdateVersion upgradeVersion in UpdateVersionList.UpdateVersionList)
            {
                if (upgradeVersion.FileName == upgradeName)
                {
                    string upgradePath = Path.Combine(FxFramework.Server.ApplicationDataPath, "upgrades");
                    upgradePath = Path.Combine(upgradePath, upgradeVersion.FileName);
                    if (File.Exists(upgradePath))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(upgradePath);

                        if (fileInfo.Length == upgradeVersion.FileLength)
                        {
                            upgradeVersion.DownloadProgress = 0;
                            upgradeVersion.IsFileDownload = File.Exists(upgradePath);
                            upgradeVersion.IsDownloadingFile = false;
                            upgradeVersion.DownloadError = false;
                        }
                        else
                        {
                            upgradeVersion.IsFileDownload = false;
                            upgradeVersion.IsDownloadingFile = false;
                            upgradeVersion.DownloadError = true;
                        }
                    }
                    else
                    {
                        upgradeVersion.IsFileDownload = false;
                        upgradeVersion.IsDownloadingFile = false;
                        upgradeVersion.DownloadError = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a single upgrade file download ends. It detaches and disposes the client,
        /// re-checks the file against the listed length (which also decides the error flags),
        /// traces the result and sends the list to the client.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            WebClient client = sender as WebClient;
            if (client != null)
            {
                client.DownloadFileCompleted -= client_DownloadFileCompleted;
                client.DownloadProgressChanged -= client_DownloadProgressChanged;
                client.Dispose();
            }

            SpvUpdateVersion upgradeVersion = e.UserState as SpvUpdateVersion;
            if (upgradeVersion != null)
            {
                CheckUpgradeFile(upgradeVersion.FileName);
            }

            if (e.Error != null)
            {
                Trace.WriteLine("Download file NOT completed, error: " + e.Error.Message);
            }
            else
            {
                Trace.WriteLine("Download file completed, file name: " + upgradeVersion.FileName);
            }
            SendUpgradesListToClient(null);
        }

        /// <summary>
        /// Copies the reported percentage to every entry that shares the downloading file name.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            SpvUpdateVersion upgradeVersion = e.UserState as SpvUpdateVersion;
            if (upgradeVersion != null)
            {
                foreach (SpvUpdateVersion uv in UpdateVersionList.UpdateVersionList)
                {
                    if (uv.FileName == upgradeVersion.FileName)
                    {
                        uv.DownloadProgress = e.ProgressPercentage;
                    }
                }
            }

            // Sends the list to the client only when more than 20 seconds have passed since
            // lastTimeSendVersionList; that field is not updated in this method.
            TimeSpan diff = DateTime.Now - lastTimeSendVersionList;
            if (diff.TotalSeconds > 20)
            {
                SendUpgradesListToClient(null);
            }

        }

        /// <summary>
        /// Starts an asynchronous upload on the connection. A call made off the framework thread is
        /// re-posted to that thread with the same arguments. On that thread, uploadFileDelegate
        /// runs asynchronously and completes through uploadFileCallback.
        /// </summary>
        private void SendUploadFile(SpvConnection connection, string sessionId, FxReference unit, bool isUpgrade)
        {
            if (!FxFramework.Server.IsFxThread)
            {
                FxFramework.Server.BeginInvoke(
                    new SendUploadFileDelegate(SendUploadFile),
                    new object[]
                    {
                        connection, 
                        sessionId, 
                        unit, 
                        isUpgrade
                    });
            }
            else
            {
                this.uploadFileDelegate.BeginInvoke(
                    connection,
                    sessionId,
                    unit,
                    isUpgrade,
                    this.uploadFileCallback,
                    null);

                // For firmware upgrades the unit is marked as upgrading straight after the upload
                // starts, using a saved edit clone. Configuration uploads leave the unit state
                // untouched.
                if (isUpgrade && unit != null)
                {
                    SpvSingleUnit singleUnit = unit.GetEditClone() as SpvSingleUnit;

                    singleUnit.UpgradeState = SpvUpgradeState.Upgrading;
                    singleUnit.StateUnitVersion = SpvStateUnitVersion.Actualizing;
                    singleUnit.Save();

                }
            }
        }

        /// <summary>
        /// Uploads a configuration file to a unit. unitsWaitingToUploadConf allows one pending
        /// upload per unit. The entry is added before connecting and removed here on any connection
        /// or upload failure; each failure is reported as a finished progress with an exception.
        /// </summary>
        public void UploadConfigurationFile(FxReference unit, SpvSendConfOptions confType, FxReference template, string ipAddr, bool useDefaultPwd)
        {
            Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadConfigurationFile: Begin upload configuration file");

            SpvSingleUnit singleUnit = unit.GetFullObject() as SpvSingleUnit;
            // The call does nothing beyond tracing when the unit cannot be loaded or an upload is
            // already pending for it.
            if (singleUnit != null && !unitsWaitingToUploadConf.ContainsKey(unit))
            {
                string newConfigurationFileName = "";
                try
                {
                    // An option outside these three cases leaves the file name empty. Any
                    // exception while reading the file, such as a missing configuration or
                    // template, is rethrown as a file-not-found FxException.
                    switch (confType)
                    {
                        case SpvSendConfOptions.SendLastConfiguration:
                            newConfigurationFileName = singleUnit.RecentConfigurationFile.FileName;
                            break;
                        case SpvSendConfOptions.SendBeforeLastConfiguration:
                            newConfigurationFileName = singleUnit.OldConfigurationFile.FileName;
                            break;
                        case SpvSendConfOptions.SendTemplate:
                            SpvTemplate originalTemplate = template.GetObject() as SpvTemplate;
                            newConfigurationFileName = originalTemplate.TemplateFile.FileName;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    throw new FxException
                        ("!strExceptionFileNoExist", ex);
                }

                string unitAdd = String.Empty;


                string unitAddress = String.Empty;
                if (String.IsNullOrEmpty(ipAddr))       // Use ip address and port from singleUnit
                {
                    unitAddress = ((SpvConnectionAddress)singleUnit.PrimaryAddress.GetObject()).UnitAddress;
                    short uplPort = singleUnit.GetHttpPort();
                    int index = unitAddress.IndexOf(':');
                    if (index == -1 && uplPort != 0)
                    {
                        unitAdd = unitAddress + ":" + uplPort.ToString();
                    }
                    else
                    {
                        unitAdd = unitAddress;
                    }
                }
                else                                    // Use ip port added as parameter
                {
                    unitAddress = ipAddr;
                    unitAdd = ipAddr;
                }

                string remoteServerUrl = "http://" + unitAdd + "/cgi-bin/conf/import_configuration.spy";

                Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadConfigurationFile: Upload configuration URL: " + remoteServerUrl + "?" + newConfigurationFileName);
                // The pending entry holds the file name and the target URL for the upload that
                // follows.
                unitsWaitingToUploadConf.Add(unit, new SpvUpgradeInfo(newConfigurationFileName, new Uri(remoteServerUrl)));


                // Connects with the address as given, without the port appended above; the port is
                // used only in the upload URL.
                SpvConnection connection = ConnectToRemoteUnit(unit, unitAddress, false, useDefaultPwd);
                if (connection != null)
                {
                    connection.SendConfOptions = confType;
                    connection.SendTemplate = template;

                    // The upload starts here only if the connection is already open. Otherwise the
                    // pending entry stays in place and no upload is started by this method.
                    if (connection.State == SpvConnectionStates.Connected)
                    {
                        try
                        {
                            Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadConfigurationFile: Start to upgrade file");
                            SendUploadFile(connection, connection.GetSessionID(), unit, false);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadConfigurationFile: ERROR uploading upgrade file: " + ex.Message);
                            unitsWaitingToUploadConf.Remove(unit);
                            try
                            {
                                Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadConfigurationFile: Must dispose connection");
                                // Failures while disposing the connection are ignored, so the
                                // failure report below is still sent.
                                connection.Dispose();
                            }
                            catch
                            {
                            }
                            CallSendUploadProgressUnit(unit, 100, new FxException("!strExceptionConnectingToUnit", ex), true, false, confType, template);
                        }


                    }
                    else
                    {
                        Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadConfigurationFile: Wait for connected state");
                    }
                }
                else
                {
                    Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadConfigurationFile: ERROR connecting to unit");
                    unitsWaitingToUploadConf.Remove(unit);
                    CallSendUploadProgressUnit(unit, 100, new FxException("!strExceptionConnectingToUnit"), true, false, confType, template);
                }
            }
            else
            {
                Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadConfigurationFile: ERROR uploading configuration file, is already uploading");
            }

            Trace.WriteLineIf(FxFramework.Traces.TraceUpgrades, "UploadConfigurationFile: End upload configuration file");
        }


    }
}
