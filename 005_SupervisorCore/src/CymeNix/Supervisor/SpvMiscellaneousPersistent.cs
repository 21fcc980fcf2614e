/*
 * Holds a supervisor-wide settings object whose editable properties are shown by the framework's
 * object viewers, and exposes commands that open modal dialogs for watermark checking, license
 * activation, upgrades, users, groups and SMTP settings. The constructor seeds the fields from the
 * session common data and fixed defaults. Each editable setter marks the object dirty and raises
 * its matching Changed event only when the value actually differs. License activation may run from
 * any thread but always redoes its work on the framework thread. Any later freeware-mode change is
 * reported back through a handler that can delete units and close the viewers.
 */
using System;
using System.ServiceProcess;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;
using CymeNix.Framework.Security;
using CymeNix.Framework.Database;
using CymeNix.Framework.Licenses;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.WaterMarking;

namespace CymeNix.Supervisor 
{	
    /// <summary>
	/// Summary description for SpvMiscellaneousPersistent.
	/// </summary>
    [FxClass(Viewers=FxClassViewers.ForAllViewers|FxClassViewers.ForPreviewViewer)]
    public class SpvMiscellaneousPersistent : FxObject
    {
        /// <summary>
        /// Starts false and is set to true only by the freeware-mode handler, so callers can read
        /// it after the license dialog to know whether the client must stop.
        /// </summary>
        public bool clientHaltRequired;

        /// <summary>
        /// The two visibility flags start true; unlike the editable settings, their setters raise
        /// events on every assignment and never mark the object dirty.
        /// </summary>
        bool maximumDatabaseSizeVisible = true;
        bool vavPortVisible = true;

        /// <summary>
        /// Reads the session common data through a cast to SpvSessionCommonData, so the constructor
        /// throws if the client's session data is of another type.
        /// </summary>
        public SpvMiscellaneousPersistent()
        {
            // Disconnection timeout and maximum database size come from the session, while the
            // remaining settings get fixed defaults below.
            SpvSessionCommonData cd=(SpvSessionCommonData)FxFramework.Client.SessionCommonData;
            this.disconnectionTimeOut=cd.DisconnectionTimeOut;
            this.maximumDatabaseSize=cd.MaximumDatabaseSize;
            vavWorkOption=SpvVAVWork.Default;
            processVAVAuto=false;
            monitorsAreRequired=false;
            // The default of 5 is the first entry produced by GetTimeDifferenceOptions, and 55
            // below falls inside the 45 to 65 temperature range.
            timeDifference=5;
            temperatureThreshold=55;
            recAlwaysLiveVideo=false;
            leftUnitTime=30;
            saveDiskFullAnomalyEvent=false;
            vavPort=6968;

            audioRTPPort=7078;
            audioSIPPort=5060;
            // Every value above was written straight to its field, so no setter ran, SetDirty was
            // not called and no Changed event fired before DiscardChanges.
            this.DiscardChanges();
            // This goes through the property setter, so ActivateLicenseVisibleChanged fires here
            // even though nothing can be subscribed yet.
            this.ActivateLicenseVisible=true;

            clientHaltRequired=false;
        }
 
        int disconnectionTimeOut;
        [FxProperty(MaxPerRow=2, NoDB=true)]
        public int DisconnectionTimeOut
        {
            get{ return disconnectionTimeOut; }
            // Comparing first means that assigning the current value again neither dirties the
            // object nor raises DisconnectionTimeOutChanged; the same pattern is used by every
            // editable setting below.
            set
            {
                if(disconnectionTimeOut!=value)
                {
                    disconnectionTimeOut=value;
                    this.SetDirty();
                    if(DisconnectionTimeOutChanged != null)
                        DisconnectionTimeOutChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler DisconnectionTimeOutChanged;

        int maximumDatabaseSize;
        [FxProperty(MaxPerRow=2, NoDB=true, Length=8)]
        public int MaximumDatabaseSize
        {
            get{ return maximumDatabaseSize; }
            set
            {
                if(maximumDatabaseSize!=value)
                {
                    maximumDatabaseSize=value;
                    this.SetDirty();
                    if(MaximumDatabaseSizeChanged != null)
                        MaximumDatabaseSizeChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler MaximumDatabaseSizeChanged;

        [FxProperty(NoDB = true, NoUI = true)]
        public bool MaximumDatabaseSizeVisible
        {
            get { return maximumDatabaseSizeVisible; }
            // Has no equality check, so assigning the same value still raises
            // MaximumDatabaseSizeVisibleChanged, and the object is never marked dirty.
            set
            {
                maximumDatabaseSizeVisible = value;
                if (MaximumDatabaseSizeVisibleChanged != null)
                    MaximumDatabaseSizeVisibleChanged(this, new EventArgs());
            }
        }
        public event EventHandler MaximumDatabaseSizeVisibleChanged;
 
        int vavPort;
        [FxProperty(MaxPerRow=2, NoDB=true)]
        public int VAVPort
        {
            get{ return vavPort; }
            set
            {
                if(vavPort!=value)
                {
                    vavPort=value;
                    this.SetDirty();
                    if(VAVPortChanged != null)
                        VAVPortChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler VAVPortChanged;

        [FxProperty(NoDB = true, NoUI = true)]
        public bool VAVPortVisible
        {
            get { return vavPortVisible; }
            set
            {
                vavPortVisible = value;
                if (VAVPortVisibleChanged != null)
                    VAVPortVisibleChanged(this, new EventArgs());
            }
        }
        public event EventHandler VAVPortVisibleChanged;

        int leftUnitTime;
        [FxProperty(MaxPerRow=2, NoDB=true)]
        public int LeftUnitTime
        {
            get{ return leftUnitTime; }
            set
            {
                if(leftUnitTime!=value)
                {
                    leftUnitTime=value;
                    this.SetDirty();
                    if(LeftUnitTimeChanged != null)
                        LeftUnitTimeChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler LeftUnitTimeChanged;

        int timeDifference;
        [FxProperty(MaxPerRow=2, NoDB=true, ComboMustBeSorted=false)]
        public int TimeDifference
        {
            get{ return timeDifference; }
            set
            {
                if(timeDifference!=value)
                {
                    timeDifference=value;
                    this.SetDirty();
                    if(TimeDifferenceChanged != null)
                        TimeDifferenceChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler TimeDifferenceChanged;

        /// <summary>
        /// Builds the combo entries 5, 10, 15 and so on up to 300, which is 60 options;
        /// ComboMustBeSorted=false on the property keeps them in this order.
        /// </summary>
        public FxPropertyOption[] GetTimeDifferenceOptions()
        {
            ArrayList options = new ArrayList();
            for (int i = 5; i <= 300; i += 5)
            {
                options.Add(new FxPropertyOption(i, i.ToString()));
            }
            return (FxPropertyOption[])options.ToArray(typeof (FxPropertyOption));
        }

        int temperatureThreshold;
        [FxProperty(MaxPerRow=2, NoDB=true, ComboMustBeSorted=false)]
        public int TemperatureThreshold
        {
            get{ return temperatureThreshold; }
            set
            {
                if(temperatureThreshold!=value)
                {
                    temperatureThreshold=value;
                    this.SetDirty();
                    if(TemperatureThresholdChanged != null)
                        TemperatureThresholdChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler TemperatureThresholdChanged;

        /// <summary>
        /// Yields every whole number from 45 to 65 inclusive, 21 options, each shown as its plain
        /// number.
        /// </summary>
        public FxPropertyOption[] GetTemperatureThresholdOptions()
        {
            ArrayList options = new ArrayList();
            for (int i = 45; i <= 65; i++)
            {
                options.Add(new FxPropertyOption(i, i.ToString()));
            }
            return (FxPropertyOption[])options.ToArray(typeof (FxPropertyOption));
        }

        SpvVAVWork vavWorkOption;
        [FxProperty(NoDB=true, ComboMustBeSorted=false)]
        public SpvVAVWork VAVWorkOption
        {
            get{ return vavWorkOption; }
            set
            {
                if(vavWorkOption!=value)
                {
                    vavWorkOption=value;
                    this.SetDirty();
                    if(VAVWorkOptionChanged != null)
                        VAVWorkOptionChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler VAVWorkOptionChanged;

        bool processVAVAuto;
        [FxProperty(NoDB=true)]
        public bool ProcessVAVAuto
        {
            get{ return processVAVAuto; }
            set
            {
                if(processVAVAuto!=value)
                {
                    processVAVAuto=value;
                    this.SetDirty();
                    if(ProcessVAVAutoChanged != null)
                        ProcessVAVAutoChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler ProcessVAVAutoChanged;

        bool saveDiskFullAnomalyEvent;
        [FxProperty(NoDB=true)]
        public bool SaveDiskFullAnomalyEvent
        {
            get{ return saveDiskFullAnomalyEvent; }
            set
            {
                if(saveDiskFullAnomalyEvent!=value)
                {
                    saveDiskFullAnomalyEvent=value;
                    this.SetDirty();
                    if(SaveDiskFullAnomalyEventChanged != null)
                        SaveDiskFullAnomalyEventChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler SaveDiskFullAnomalyEventChanged;
 
        bool monitorsAreRequired;
        [FxProperty(NoDB=true)]
        public bool MonitorsAreRequired
        {
            get{ return monitorsAreRequired; }
            set
            {
                if(monitorsAreRequired!=value)
                {
                    monitorsAreRequired=value;
                    this.SetDirty();
                    if(MonitorsAreRequiredChanged != null)
                        MonitorsAreRequiredChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler MonitorsAreRequiredChanged;

        bool recAlwaysLiveVideo;
        [FxProperty(NoDB=true)]
        public bool RecAlwaysLiveVideo
        {
            get{ return recAlwaysLiveVideo; }
            set
            {
                if(recAlwaysLiveVideo!=value)
                {
                    recAlwaysLiveVideo=value;
                    this.SetDirty();
                    if(RecAlwaysLiveVideoChanged != null)
                        RecAlwaysLiveVideoChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler RecAlwaysLiveVideoChanged;

        int audioRTPPort;
        [FxProperty(MaxPerRow = 2, NoDB = true)]
        public int AudioRTPPort
        {
            get { return audioRTPPort; }
            set
            {
                if (audioRTPPort != value)
                {
                    audioRTPPort = value;
                    this.SetDirty();
                    if (AudioRTPPortChanged != null)
                        AudioRTPPortChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler AudioRTPPortChanged;

        int audioSIPPort;
        [FxProperty(MaxPerRow = 2, NoDB = true)]
        public int AudioSIPPort
        {
            get { return audioSIPPort; }
            set
            {
                if (audioSIPPort != value)
                {
                    audioSIPPort = value;
                    this.SetDirty();
                    if (AudioSIPPortChanged != null)
                        AudioSIPPortChanged(this, new EventArgs());
                }
            }
        }
        public event EventHandler AudioSIPPortChanged;

       #region Watermarking
        /// <summary>
        /// Returns the result of CheckWaterMarkInFile, which writes its output next to the input as
        /// fileName plus "_checked.bmp". A true result only shows the no-modification message,
        /// while a false result opens the watermark dialog on that output bitmap. Any exception is
        /// caught and shown in a message box, and the method then returns the value reached so far,
        /// which is false when the check itself threw.
        /// </summary>
        public bool ChechWaterMarking(string fileName)
        {
            bool result = false;
            SpvWaterMarking wMFileLibrary = new SpvWaterMarking();
            // These three values are passed by ref, so they are only defaults that the check may
            // replace with the time, camera id and unit name it reads from the file.
            DateTime waterMarkPhotoTime = FxFramework.Framework.GetServerDateTime();
            byte waterMarkCameraId = 0;
            string waterMarkUnitName = "";
            try
            {
                //Garantizar que la imagen no ha sido modificada
                result = wMFileLibrary.CheckWaterMarkInFile(fileName, fileName + "_checked.bmp", SpvSaveWaterMarking.Password, ref waterMarkPhotoTime, ref waterMarkCameraId, ref waterMarkUnitName);
                // When the RunTestScript switch is on, both message boxes and the dialog are
                // skipped and the output bitmap is deleted, which lets scripted runs finish
                // without user input.
                BooleanSwitch bS = new BooleanSwitch("RunTestScript", null);
                if (bS.Enabled)
                {
                    try
                    {
                        // Deletion errors are swallowed so that a missing or locked output file
                        // cannot turn a finished check into the error message box.
                        File.Delete(fileName + "_checked.bmp");
                    }
                    catch
                    {
                    }
                    return result;
                }
                if (result)
                {
                    try
                    {
                        File.Delete(fileName + "_checked.bmp");
                    }
                    catch
                    {
                    }
                    FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxNoModifyImage", "!strMessageBoxNoModifyImage",
                        MessageBoxIcon.Warning, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                    return result;
                }
                //Mostrar resultados de la Firma Digital leída.
                using (Bitmap image = new Bitmap(fileName + "_checked.bmp"))
                {
                    SpvWaterMarkingDialog wMDialog = new SpvWaterMarkingDialog();
                    wMDialog.UnitName = waterMarkUnitName;
                    wMDialog.PhotoDate = waterMarkPhotoTime.ToString();
                    wMDialog.CameraId = waterMarkCameraId;
                    wMDialog.WMImage = image;
                    // Only the false result reaches this point, so the dialog is always flagged as
                    // showing a modified image.
                    wMDialog.ImageIsModify = true;
                    wMDialog.FileName = fileName;
                    object[] list = new object[] { wMDialog };
                    using (IFxForm vueWMDialog = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Create, list, null, false))
                    {
                        vueWMDialog.ShowDialog();
                    }
                }
            }
            catch (Exception e)
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox(e.Message, "!strMessageBoxModifyImage",
                    MessageBoxIcon.Error, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
            }
            return result;
        }

        [FxCommand]
        public void ChechWaterMarkingImage()
        {
            // Only .bmp files can be picked, and cancelling the dialog skips the check entirely.
            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                fileDialog.DefaultExt = "bmp";
                fileDialog.Filter = "*.bmp|*.bmp";
                fileDialog.ReadOnlyChecked = true;
                fileDialog.SupportMultiDottedExtensions = true;
                fileDialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strTitleOpenFileToCheckWaterMarking");
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    ChechWaterMarking(fileDialog.FileName);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs ActivateLicense asynchronously through a delegate, so the caller returns at once.
        /// ActivateLicense then sees it is off the framework thread and posts itself back there.
        /// </summary>
        public void BeginActivateLicense()
        {
            CommandsDelegate cd=new CommandsDelegate(ActivateLicense);
            cd.BeginInvoke(null, null);
        }

        /// <summary>
        /// Stays null until ActivateLicense first runs, and each later call replaces it with a new
        /// instance.
        /// </summary>
        FxLicenseManagement licenseManagement;
        [FxProperty(NoDB = true, NoUI = true)]
        public FxLicenseManagement LicenseManagement
        {
            get { return this.licenseManagement; }
        }

        private delegate void ActivateLicenseDelegate();
        private delegate void CommandsDelegate();

        [FxCommand]
        public void ActivateLicense()
        {
            // Re-posts the same method to the framework thread and returns, so everything below,
            // including the modal dialog, only ever runs on that thread.
            if (!FxFramework.Client.IsFxThread)
            {
                FxFramework.Client.BeginInvoke(new ActivateLicenseDelegate(ActivateLicense), null);
                return;
            }
            // Loads a fresh copy of the framework's current license data so that edits made in the
            // dialog leave the framework values untouched unless they are copied back below.
            this.licenseManagement = new FxLicenseManagement();
            this.licenseManagement.LicenseString = FxFramework.Framework.LicenseString;
            this.licenseManagement.HardwareKey = FxFramework.Framework.HardwareKey;
            this.licenseManagement.LicenseOwner = FxFramework.Framework.LicenseOwner;
            this.licenseManagement.ActivationCode = FxFramework.Framework.ActivationCode;
            this.licenseManagement.License = new FxLicense(licenseManagement.LicenseString, licenseManagement.LicenseOwner);
            // The distributor name replaces any existing instructions text, and the application
            // description plus a blank line is appended after it.
            if (FxFramework.Framework.DistributorName != null)
                this.licenseManagement.ActivationInstructions = FxFramework.Framework.DistributorName;
            if (FxFramework.Framework.ApplicationDescription != null)
                this.licenseManagement.ActivationInstructions += FxFramework.Framework.ApplicationDescription + "\n\n";
            licenseManagement.UpdateExpirationTime(DateTime.Today);
            // An activated license hides the remaining-days field and gets the activated text,
            // while an evaluation license shows the field and gets the evaluation text.
            if (FxFramework.Client.ApplicationLicenseActivated)
            {
                licenseManagement.ActivationInstructions += FxFramework.Framework.Translator.GetLocalizedString("!strLicenseManagementActivatedInstructions");
                licenseManagement.RemainingDaysForActivationVisible = false;
            }
            else
            {
                licenseManagement.ActivationInstructions += FxFramework.Framework.Translator.GetLocalizedString("!strLicenseManagementEvaluationInstructions");
                licenseManagement.RemainingDaysForActivationVisible = true;
            }
            licenseManagement.LimitedType = typeof(SpvSingleUnit);
            // This handler is attached to each new instance, so a freeware-mode change made in the
            // dialog reaches this object while the dialog is still open.
            this.licenseManagement.UpdateFreewareModeChanged += new FxFreewareEventHandler(licenseManagement_UpdateFreewareModeChanged);
            ArrayList list = new ArrayList();
            list.Add(licenseManagement);
            using (FxForm viewer = (FxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.List, list, null, false))
            {
                DialogResult dialogResult = viewer.ShowDialog();
                // con Aceptar/Cancelar, como al arrancar; como FxLicenseManagement.Save, nada se fija en modo freeware
                if ((dialogResult == DialogResult.OK || dialogResult == DialogResult.Yes) && !FxFramework.Client.FreewareModeActivated)
                {
                    // The edited values are copied back only after the dialog accepts;
                    // MaximumNumberOfUnits comes from the UnitsNumber of the FxLicense built
                    // earlier.
                    FxFramework.Client.LicenseString=licenseManagement.LicenseString;
                    FxFramework.Client.HardwareKey=licenseManagement.HardwareKey;
                    FxFramework.Client.LicenseOwner=licenseManagement.LicenseOwner;
                    FxFramework.Client.ActivationCode=licenseManagement.ActivationCode;
                    FxFramework.Client.MaximumNumberOfUnits = licenseManagement.License.UnitsNumber;
                }
            }
        }

        /// <summary>
        /// Always flags that the client must halt. It then deletes units if the event asks for it,
        /// raises FreewareModeChanged and closes the viewers, in that order, so listeners are
        /// notified before the viewers go away.
        /// </summary>
        private void licenseManagement_UpdateFreewareModeChanged(object sender, FxFreewareEventArgs e)
        {
            clientHaltRequired=true;
            if (e.MustRemoveUnits)
            {
                // Loads all SpvSingleUnit objects and deletes every one except the first in
                // collection order, so with 4 units, indexes 1 to 3 are deleted and one unit
                // remains.
                FxCollection units = new FxCollection(typeof(SpvSingleUnit));
                if (units != null)
                {
                    units.GetObjects();
                    if (units.HaveObjects())
                    {
                        SpvSingleUnit[] unitsArray = new SpvSingleUnit[units.Objects.Count];
                        units.Objects.CopyTo(unitsArray, 0);
                        for (int i = 1; i < units.Objects.Count; i++)
                            unitsArray[i].Delete();
                    }
                }
            }
            if (FreewareModeChanged != null)
                FreewareModeChanged(this, new EventArgs());
            CloseViewers();
        }

        public event EventHandler FreewareModeChanged;
        bool activateLicenseVisible;
        /// <summary>
        /// Has no FxProperty attribute and no equality check, so every assignment raises
        /// ActivateLicenseVisibleChanged.
        /// </summary>
        public bool ActivateLicenseVisible
        {
            get { return activateLicenseVisible; }
            set
            {
                activateLicenseVisible = value;
                if (ActivateLicenseVisibleChanged != null)
                    ActivateLicenseVisibleChanged(this, new EventArgs());
            }
        }
        public event EventHandler ActivateLicenseVisibleChanged;

        [FxCommand(Caption="!strCaptionShowUpgrades")]
        public void Upgrade()
        {
            // The wrapper receives the update version list held by the framework object, and the
            // cast throws if that object is not an SpvClient.
            SpvUpgradesWrapper wrapper = new SpvUpgradesWrapper();
            wrapper.Upgrades = new SpvUpgrades();
            wrapper.Upgrades.UpdateVersionList = ((SpvClient)FxFramework.Framework).UpdateVersionList;
            // Passing default(FxViewerStyle) leaves the choice of layout to the enum's zero value
            // rather than to a named style.
            using (IFxForm viewer = (IFxForm)FxFramework.Client.GetObjectViewerForm(default(FxViewerStyle), new object[] { wrapper  }, null, false))
                viewer.ShowDialog();
        }

        private void UpgradeEnded(IAsyncResult result)
        {
            if (!FxFramework.Client.IsFxThread)
            {
                FxFramework.Client.BeginInvoke(new AsyncCallback(UpgradeEnded), new object[] { result });
                return;
            }
            try
            {
                ((SpvClient)FxFramework.Client).EndDownloadUpgradeListFromDisk(result);
            }
            catch (Exception e)
            {
                FxFramework.Client.ApplicationMessages.ShowMessageBox(e.Message, "!strMessageBoxErrorGettingUpgrades",
                    MessageBoxIcon.Error, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
            }
        }

        bool upgradeVisible;
        /// <summary>
        /// Like the other visibility flags, it raises UpgradeVisibleChanged on every assignment
        /// without dirtying the object.
        /// </summary>
        public bool UpgradeVisible
        {
            get{ return upgradeVisible; }
            set
            {
                upgradeVisible=value;
                if(UpgradeVisibleChanged != null)
                    UpgradeVisibleChanged(this, new EventArgs());
            }
        }
        public event EventHandler UpgradeVisibleChanged;

        [FxCommand]
        public void ManageUsers()
        {
            // Each call builds a new SpvUsersManagement, so the user collection and its column
            // setup are created afresh for every dialog.
            using (IFxForm viewer = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Create, new object[] { new SpvUsersManagement() }, null, false))
            {
                viewer.ShowDialog();
            }
        }

        [FxCommand]
        public void ManageGroups()
        {
            using (IFxForm viewer = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Create, new object[] { new SpvGroupsManagement() }, null, false))
            {
                viewer.ShowDialog();
            }
        }

        [FxCommand]
        public void SMTPConfiguration()
        {
            // Reuses the first stored SMTP configuration, or creates and saves a default one so
            // that the Edit viewer always works on a stored object; later calls then find it and
            // reuse it.
            SpvSMTPConfiguration config = null;
            FxCollection collection = new FxCollection(typeof(SpvSMTPConfiguration));
            collection.GetObjects();
            if (collection.HaveObjects())
            {
                config = collection.Objects[0] as SpvSMTPConfiguration;
            }
            else
            {
                config = new SpvSMTPConfiguration();
                config.Name = "SMTP client";
                config.Description = "SMTP client configuration";
                config.Save();
            }
            using (IFxForm viewer = (IFxForm)FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Edit, new object[] { config }, null, false))
            {
                viewer.ShowDialog();
            }
        }

        #region Users management
        /// <summary>
        /// Acts as a dialog wrapper for an 800 by 514 form with 10-pixel borders and commands
        /// docked at the bottom, whose only data is the security-user collection that the viewer
        /// edits in place.
        /// </summary>
        [FxClass(UIClass = true, CommandDock = DockStyle.Bottom, FormWidth = 800, FormHeight = 514,
            RightBorder = 10, LeftBorder = 10, TopBorder = 10, BottomBorder = 10)]
        internal class SpvUsersManagement : FxObject
        {
            FxCollection users;

            public SpvUsersManagement()
            {
                users = new FxCollection(typeof(FxSecurityUser));
                // The columns are shown in the order 0, 2, 1 and sorted ascending on column 2,
                // which is then the second visible column.
                if (users != null)
                {
                    ((IFxMatrix)users).ColumnOrder.Clear();
                    ((IFxMatrix)users).ColumnOrder.Add(0);
                    ((IFxMatrix)users).ColumnOrder.Add(2);
                    ((IFxMatrix)users).ColumnOrder.Add(1);
                    users.SortColumnIndex=2;
                    users.SortIsAscending=true;
                }
            }

            [FxCommand(LayoutAtEnd = true, Caption = "!strMethodSpvMonitorsManagementCloseCaption")]
            public void Close()
            {
                // Setting DialogResult to OK on the form behind each viewer closes the modal
                // dialog that ManageUsers opened with ShowDialog.
                foreach (Control vue in this.Viewers)
                    vue.FindForm().DialogResult = DialogResult.OK;
            }

            [FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection, ReferencedClass = typeof(FxSecurityUser), EditInViewers = true)]
            public FxCollection Users
            {
                get
                {
                    return users;
                }
                set
                {
                    users = value;
                }
            }

            /// <summary>
            /// Left empty, so saving this wrapper stores nothing of its own, and any changes reach
            /// storage only through the collection editing in the viewer.
            /// </summary>
            public override void Save(bool checkVersion)
            {
            }
        }

        /// <summary>
        /// Mirrors the users wrapper for security groups, with the same form layout, but keeps the
        /// collection's default columns and sort.
        /// </summary>
        [FxClass(UIClass = true, CommandDock = DockStyle.Bottom, FormWidth = 800, FormHeight = 514,
            RightBorder = 10, LeftBorder = 10, TopBorder = 10, BottomBorder = 10)]
        internal class SpvGroupsManagement : FxObject
        {
            FxCollection groups;

            public SpvGroupsManagement()
            {
                groups = new FxCollection(typeof(FxSecurityGroup));
            }

            [FxCommand(LayoutAtEnd = true, Caption = "!strMethodSpvMonitorsManagementCloseCaption")]
            public void Close()
            {
                // Closes the modal dialog that ManageGroups opened by returning OK from every form
                // that shows this object.
                foreach (Control vue in this.Viewers)
                    vue.FindForm().DialogResult = DialogResult.OK;
            }

            [FxProperty(NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection, ReferencedClass = typeof(FxSecurityGroup), EditInViewers = true)]
            public FxCollection Groups
            {
                get
                {
                    return groups;
                }
                set
                {
                    groups = value;
                }
            }

            /// <summary>
            /// Empty for the same reason as the users wrapper: the group collection is edited
            /// directly in the viewer, so this object has nothing to save itself.
            /// </summary>
            public override void Save(bool checkVersion)
            {
            }
        }
        #endregion
	}
}
