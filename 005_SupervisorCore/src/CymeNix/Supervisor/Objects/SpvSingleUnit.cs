namespace CymeNix.Supervisor.Objects {
    using System;
    using System.Web;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Collections;
    using System.Configuration;
    using System.Data;
    using System.Runtime.Serialization;
    using CymeNix.Framework;
    using CymeNix.Framework.Reflection;
    using CymeNix.Framework.UI;
    using CymeNix.Supervisor.UI;
    using CymeNix.Framework.Security;
    using CymeNix.Framework.WinUI;
    using CymeNix.Supervisor.Events;
    using CymeNix.Supervisor.Security;
    using CymeNix.Supervisor.Tour;
    using CymeNix.Supervisor.Patrol;
    
    
    /// <summary>
    /// Base class to define a generic supervised unit with only one connection address
    /// </summary>	
    [FxClass(TableName="SingleUnits", CanFilter=true, MatrixView=View.Details, Abstract=true, ColumnNumber=2)]
    [Serializable()]
    public class SpvSingleUnit : SpvVirtualUnit {

        #region Constructors ============================================================

        public static DateTime NoConfDate = new DateTime( 2000, 1, 1, 1, 1, 1);


        /// <summary>
        /// Writes every persisted scalar and reference after the base data; the collections
        /// (ConnectionAddresses, Cameras, BinaryInputs, BinaryOutputs) are not written here and are
        /// rebuilt by the serialization constructor instead. Each key and type must match the
        /// GetValue call of the same name in that constructor, so a property added here needs a
        /// matching read there.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {           
            base.GetObjectData (info, context);
            info.AddValue("PrimaryAddress", PrimaryAddress , typeof (FxReference));
            info.AddValue("Model", Model , typeof (string));
            info.AddValue("SerialNum", SerialNum , typeof (string));
            info.AddValue("UnitVersion", UnitVersion , typeof (Version));
            info.AddValue ("VideoTour", VideoTour, typeof (FxReference));
            info.AddValue("DomeProtocol", DomeProtocol , typeof (string));
            info.AddValue ("Patrol", Patrol, typeof (FxReference));
            info.AddValue("StateText", StateText , typeof (string));
            info.AddValue("UnitVersionStr", UnitVersionStr, typeof(string));
            info.AddValue("StateUnitVersion", StateUnitVersion, typeof(SpvStateUnitVersion));
            info.AddValue("LastTraceLogUpload", LastTraceLogUpload , typeof (DateTime));
            info.AddValue("DownloadVideo", DownloadVideo , typeof (SpvDownloadVideoState));
            info.AddValue("InitDownload", InitDownload , typeof (DateTime));
            info.AddValue("EndDownload", EndDownload , typeof (DateTime));
            info.AddValue("RecentConfiguration", RecentConfiguration , typeof (DateTime));
            info.AddValue("UploadRecentConfiguration", this.UploadRecentConfiguration, typeof(DateTime));
            info.AddValue("OldConfiguration", OldConfiguration, typeof (DateTime));
            info.AddValue("UploadOldConfiguration", this.UploadOldConfiguration, typeof(DateTime));
            info.AddValue("LocalTemperature", LocalTemperature , typeof (FxReference));
            info.AddValue("MaxLocalTemperature", MaxLocalTemperature , typeof (FxReference));
            info.AddValue("MaxLocalTemperatureDate", MaxLocalTemperatureDate , typeof (DateTime));
            info.AddValue("UpgradeState", UpgradeState , typeof (SpvUpgradeState));
            info.AddValue("WarningRecCamera", this.WarningRecCamera, typeof(bool));
            info.AddValue("SoundServerVersion", this.SoundServerVersion, typeof(string));
            info.AddValue("SoundSIPPort", this.SoundSIPPort, typeof(int));
        }
        
        /// <summary>
        /// Rebuilds a unit from serialized data in the same order GetObjectData wrote it,
        /// re-creating the four collections through InitCollectionFromObject rather than reading
        /// them. Reference and string values are read with "as", so a wrong type yields null, while
        /// enums, DateTime, bool and int are cast directly and fail on a wrong or null value.
        /// SerializationInfo.GetValue throws SerializationException for a missing key, so data
        /// lacking any of these keys cannot be read by this constructor.
        /// </summary>
        public SpvSingleUnit (SerializationInfo info, StreamingContext context): base(info, context) {
            
            // With a null info nothing is read and every field keeps its declared default, such as
            // stateText holding the Unknown name.
            if (info != null) {
                // Collections are re-created from the class metadata instead of being
                // deserialized, so their contents are loaded later through the usual collection
                // calls.
                this.InitCollectionFromObject (typeof (SpvSingleUnit), "ConnectionAddresses");
                PrimaryAddress= info.GetValue ("PrimaryAddress", typeof (FxReference)) as FxReference;
                Model = info.GetValue ("Model", typeof (string)) as string;
                SerialNum = info.GetValue ("SerialNum", typeof (string)) as string;
                UnitVersion= info.GetValue ("UnitVersion", typeof (Version)) as Version;
                this.InitCollectionFromObject (typeof (SpvSingleUnit), "Cameras");
                this.VideoTour = info.GetValue ("VideoTour", typeof (FxReference)) as  FxReference;
                this.InitCollectionFromObject (typeof (SpvSingleUnit), "BinaryInputs");
                this.InitCollectionFromObject (typeof (SpvSingleUnit), "BinaryOutputs");
                DomeProtocol = info.GetValue ("DomeProtocol", typeof (string)) as string;
                this.Patrol = info.GetValue ("Patrol", typeof (FxReference)) as FxReference;
                StateText = info.GetValue ("StateText", typeof (string)) as string;
                UnitVersionStr = info.GetValue("UnitVersionStr", typeof(string)) as string;
                // Value-type entries are unboxed with a direct cast, which throws if the stored
                // value is null or of another type.
                StateUnitVersion = (SpvStateUnitVersion) info.GetValue("StateUnitVersion", typeof(SpvStateUnitVersion));
                LastTraceLogUpload = (DateTime) info.GetValue("LastTraceLogUpload", typeof(DateTime));
                this.DownloadVideo = (SpvDownloadVideoState)info.GetValue("DownloadVideo", typeof (SpvDownloadVideoState));
                this.InitDownload = (DateTime) info.GetValue("InitDownload", typeof (DateTime));
                this.EndDownload = (DateTime) info.GetValue("EndDownload", typeof (DateTime));
                this.RecentConfiguration = (DateTime) info.GetValue("RecentConfiguration", typeof(DateTime));
                this.UploadRecentConfiguration = (DateTime)info.GetValue("UploadRecentConfiguration", typeof(DateTime));
                this.OldConfiguration = (DateTime) info.GetValue("OldConfiguration", typeof (DateTime));
                this.UploadOldConfiguration = (DateTime)info.GetValue("UploadOldConfiguration", typeof(DateTime));
                LocalTemperature = info.GetValue("LocalTemperature", typeof(FxReference)) as FxReference;
                MaxLocalTemperature = info.GetValue("MaxLocalTemperature", typeof(FxReference)) as FxReference;
                MaxLocalTemperatureDate = (DateTime) info.GetValue("MaxLocalTemperatureDate", typeof(DateTime));
                UpgradeState = (SpvUpgradeState)info.GetValue("UpgradeState", typeof(SpvUpgradeState));
                this.WarningRecCamera = (bool)info.GetValue("WarningRecCamera", typeof(bool));
                this.SoundServerVersion = info.GetValue("SoundServerVersion", typeof(string)) as string;
                this.SoundSIPPort = (int) info.GetValue("SoundSIPPort", typeof(int));
            }
            // Runs whether or not info was null, so any post-deserialization setup in the base
            // class happens on both paths.
            AfterSerializeConstructor (info, typeof (SpvSingleUnit));
        }        
        
        /// <summary>
        /// Parameterless constructor used for new units; fields keep their initializers, so
        /// StateText starts as the Unknown member name.
        /// </summary>
        public SpvSingleUnit() {}        
        #endregion ======================================================================
        #region Class properties and members ============================================
        /// <summary>
        /// Set by SetState when the state changes while the object is dirty; Save reads it to
        /// decide whether the groups containing this unit must have their state recomputed.
        /// </summary>
        private bool changeState = false;
        private FxCollection connectionAddresses;
        private FxReference primaryAddress;
        private string model;
        private string serialNum;
        private Version unitVersion;
        private string unitVersionStr;
        /// <summary>
        /// Display object combining UnitVersionStr and StateUnitVersion; it is not stored in the
        /// database and is built lazily in PrepareForView.
        /// </summary>
        private SpvTextWithImage stateVersion;
        private SpvStateUnitVersion stateUnitVersion;
        private SpvUpgradeState upgradeState;
        private FxCollection cameras;
        private FxReference videoTour;
        private FxCollection binaryInputs;
        private FxCollection binaryOutputs;
        private SpvAnomalyList anomalyList;
        private FxFile remoteTraces;
        private DateTime lastTraceLogUpload;
        private SpvLogTraceSection traceSection;
        private SpvDownloadVideoSection downloadVideoSection;
        private SpvDownloadVideoState downloadVideo;
        private DateTime initDownload;
        private DateTime endDownload;
        private string domeProtocol;
        private FxReference patrol;
        /// <summary>
        /// Starts as the raw enum name rather than a localized label; Save compares against this
        /// exact string to know that no label has been written yet.
        /// </summary>
        private string stateText = SpvUnitStates.Unknown.ToString();
        private DateTime recentConfiguration;
        private DateTime uploadRecentConfiguration;
        private FxFile recentConfigurationFile;
        private DateTime uploadOldConfiguration;
        private DateTime oldConfiguration;
        private FxFile oldConfigurationFile;
        private SpvUnitConfigurationList unitConfigurationList;
        private FxReference localTemperature;
        private FxReference maxLocalTemperature;
        private DateTime maxLocalTemperatureDate;
        /// <summary>
        /// List of delegates registered through the custom ChildAdded accessor; it stays null until
        /// the first subscription, and a null list is what stops VideoTour from raising child
        /// notifications.
        /// </summary>
        private ArrayList childAdded;
        /// <summary>
        /// Last list produced by GetChildren, returned by the Children property until GetChildren
        /// runs again.
        /// </summary>
        private ICollection children;
        private bool warningRecCamera;
        private string soundServerVersion;
        private int soundSIPPort;
        /// <summary>
        /// One collection of unit-group link records shared by all instances, created on first use
        /// by SingleUnitsIngroups.
        /// </summary>
        private static FxCollection singleUnitsIngroups = null;
        #endregion ======================================================================        
        #region External Interfase =======================================================
        #region Related Objects Properties ==============================================
        /// <summary>Main Collection of Addresses to access to the unit</summary>
        [
        FxProperty(Section = "", ReferencedClass = typeof(SpvConnectionAddress), ReferencedProperty="Unit", Sites = FxPropertySites.NewWizard | FxPropertySites.EditWizard | FxPropertySites.Matrix, Wrapper = FxPropertyWrapperStyle.Collection, Mesh = true, ShowSelection = true, MinHeight = true, MaxPerRow = 2)]
        public FxCollection ConnectionAddresses {
            get { return connectionAddresses; }
            // Swapping the collection moves the selection handlers: they are detached from the old
            // collection before the field changes and attached to the new one afterwards, so one
            // collection never holds handlers for a replaced one.
            set {
                if (connectionAddresses != value) {
                    if (connectionAddresses != null) {
                        // Reads through the property, which at this point still returns the old
                        // collection because the field has not been reassigned yet.
                        ConnectionAddresses.SelectedRowsChanged -= new EventHandler (ConnectionAddresses_SelectedRowsChanged);
                        ConnectionAddresses.SelectedRowsClicked -= new EventHandler (ConnectionAddresses_SelectedRowsChanged);
                    }
                    connectionAddresses = value;
                    // Subscribers are told about the new collection before the selection sync
                    // below runs, so they can observe ConnectionAddress changing right after this
                    // notification.
                    if (ConnectionAddressesChanged != null) ConnectionAddressesChanged (this, EventArgs.Empty);
                    if (connectionAddresses != null) {
                        // Synchronises ConnectionAddress with whatever row is already selected in
                        // the new collection, without waiting for a selection event.
                        ConnectionAddresses_SelectedRowsChanged(connectionAddresses, EventArgs.Empty);
                        // Both selection change and selection click are routed to the same
                        // handler, so clicking the already selected row also refreshes
                        // ConnectionAddress.
                        ConnectionAddresses.SelectedRowsChanged += new EventHandler (ConnectionAddresses_SelectedRowsChanged);
                        ConnectionAddresses.SelectedRowsClicked += new EventHandler (ConnectionAddresses_SelectedRowsChanged);
                    }
                }
            }
        }
        public event EventHandler ConnectionAddressesChanged;
        
        /// <summary>Principal address used for fast connection with the unit</summary>
        [
        FxProperty(ReferencedClass = typeof(SpvConnectionAddress), Sites = FxPropertySites.EditWizard, Cascade = FxReferenceCascadeType.None, MaxPerRow = 2)]
        public FxReference PrimaryAddress{
            get{
                return primaryAddress;
            }
            set{
                // In an edit clone the body runs even when the same reference is assigned again,
                // so the clone is marked dirty and its address list is reselected; outside a clone
                // an equal value is ignored.
                if(!Equals(primaryAddress, value) || IsEditClone) {
                    primaryAddress = value;
                    SetDirty();
                    if (PrimaryAddressChanged != null) PrimaryAddressChanged (this, EventArgs.Empty);
                    
                    // The row selection is only mirrored on a client and on the framework thread,
                    // and only when both the new primary and the collection exist; on a server or
                    // another thread just the value and the event change.
                    if (PrimaryAddress != null && ConnectionAddresses != null && FxFramework.Framework.IsFxThread &&  FxFramework.IsClient) {
                        
                        SpvConnectionAddress connectionAddress = (SpvConnectionAddress) primaryAddress.GetObject ();
                        
                        ArrayList arraySelectedPanels = new ArrayList();
                        arraySelectedPanels.Add (connectionAddress);
                        
                        // Rows are loaded before selecting so the selection can match a loaded
                        // object; the repeated IsClient test is already guaranteed by the outer
                        // condition.
                        if (FxFramework.IsClient && !ConnectionAddresses.HaveObjects ()) {
                            ConnectionAddresses.GetObjects ();
                        }
                        
                        // Replaces any previous selection with a single row holding the primary
                        // connection address.
                        ConnectionAddresses.SelectedRows = arraySelectedPanels;                        
                    }
                }
            }
        }
        /// <summary>Includes PrimaryAddress in the list always. The options must correspond to filter ConnectionAddresses events</summary>
        public FxPropertyOption[] GetPrimaryAddressOptions(){
            // Builds the choices for PrimaryAddress from both stored and pending edits. Entry 0 is
            // the "nothing" option, then the stored addresses not marked deleted in this edit,
            // then inserted addresses; deleted ones are removed and updated ones replaced by name.
            // For example stored A and B, pending insert C and pending delete A give [nothing, A,
            // B, C] and then [nothing, B, C].
            ArrayList options = new ArrayList();
            // The null option keeps index 0 reserved, which ValidatePrimaryAddress relies on: a
            // length of 1 means no real address, and index 1 is the first real address.
            options.Add (new FxPropertyOption(null, FxNothing.LocalizableLabel));
            // Reads through the field rather than the property, so connectionAddresses must be
            // non-null before this is called.
            connectionAddresses.GetDBObjects();
            if (ConnectionAddresses.Objects!=null){
                foreach(FxDBObject obj in connectionAddresses.Objects){
                    // Stored addresses already deleted in this edit are skipped here, and the
                    // removal pass below covers the pending delete list as well.
                    if (!IsChildDeleted(obj)){
                        FxReference reference = (FxReference)obj;
                        options.Add(new FxPropertyOption(reference, obj.Name, obj.GetIconIndex()));
                    }
                }
            }
            // Pending inserts, deletes and updates of connection addresses in the current edit are
            // merged into the option list, so the choices match what the unit will have after
            // saving.
            IList newConnections = GetInsertedObjectsOfType(typeof(SpvConnectionAddress));
            IList removedConnections = GetDeletedObjectsOfType(typeof(SpvConnectionAddress));
            IList updatedConnections = GetUpdatedObjectsOfType(typeof(SpvConnectionAddress));
            // Inserted addresses are appended after the stored ones, each with its name and icon.
            if (newConnections!=null && newConnections.Count>0) {
                    foreach (FxDBObject connection in newConnections) {
                        FxReference reference = (FxReference)connection;
                        options.Add(new FxPropertyOption(reference, connection.Name, connection.GetIconIndex()));
                    }
                }
            // Only the first option equal to each removed reference is dropped; the loop breaks
            // after one match.
            if (removedConnections!=null && removedConnections.Count>0) {
                    foreach (FxReference reference in removedConnections) {
                        for (int i = 0; i<options.Count; i++) {
                            FxPropertyOption option = (FxPropertyOption) options[i];
                            if (Equals(option.Value, reference)) {
                                options.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            // Updated addresses replace their matching option so a renamed address shows its new
            // name.
            if (updatedConnections!=null && updatedConnections.Count>0) {
                    foreach (FxDBObject connection in updatedConnections) {
                        FxReference reference = (FxReference) connection;
                        for (int i =0;i<options.Count; i++) {
                            FxPropertyOption option = (FxPropertyOption) options[i];
                            if (Equals(option.Value, reference)) {
                                option.Value = reference;
                                // The replacement option is built with the name only, without the
                                // icon index used for the other options.
                                options[i] = new FxPropertyOption(reference, connection.Name);
                                break;
                            }
                        }
                    }
                }
            return (FxPropertyOption[]) options.ToArray(typeof(FxPropertyOption));
        }

        public event EventHandler PrimaryAddressChanged;

        /// <summary>
        /// Checks addresses inserted or updated in the current edit for a leading-zero octet and
        /// for reuse by another unit, returning the first problem found or null. Nothing is checked
        /// when PrimaryAddress is null or no address was added or edited.
        /// </summary>
        private FxException ValidateUniqueAddress() {
            FxException exception = null;
            ArrayList list = new ArrayList();
            // Only inserted and updated addresses are examined; stored addresses left untouched
            // are assumed already checked.
            IList addNewConnections = GetInsertedObjectsOfType(typeof(SpvConnectionAddress));
            IList editConnections = GetUpdatedObjectsOfType(typeof(SpvConnectionAddress));
            
            if (addNewConnections != null && addNewConnections.Count > 0) {
                foreach (SpvConnectionAddress address in addNewConnections) {
                    list.Add (address);
                }
            }
            
            if (editConnections != null && editConnections.Count > 0) {
                foreach (SpvConnectionAddress address in editConnections) {
                    list.Add (address);
                }
            }
            
           
            // Loads every connection address of every unit to compare against, not just this
            // unit's addresses.
            FxCollection addCollection = new FxCollection(typeof(SpvConnectionAddress));
            if (addCollection!=null && PrimaryAddress!=null && list.Count>0) {
                addCollection.GetObjects();
                if (addCollection.HaveObjects()) {
                    foreach (SpvConnectionAddress newConnection in list) {
                        string newAddress = newConnection.UnitAddress;
                        // The address is split on dots and the octet test only applies to exactly
                        // four parts, so host names or other forms skip it and go straight to the
                        // duplicate test.
                        string[] addressValues = newAddress.Split(new Char[] { '.' });
                        if (addressValues.Length == 4) {
                            foreach (string addressValue in addressValues) {
                                if ((addressValue.StartsWith(("0"))) && addressValue != "0") {
                                    exception=new FxException("!strExceptionBadAddress", newAddress );
                                    break;
                                }
                            }
                        }
                        if (exception==null) {
                            foreach (SpvConnectionAddress address in addCollection.Objects) {
                                // A duplicate is an address with the same text belonging to a
                                // different unit; an address record owned by this unit matching
                                // itself is allowed.
                                if (address.Unit != null && address.UnitAddress == newAddress  && !address.Unit.Equals(this)) {
                                    FxDBObject unit = null;
                                    if (address.Unit!=null) unit = address.Unit.GetDBObject();
                                    // The message carries the other unit's name, or an empty
                                    // string when that unit cannot be fetched.
                                    exception = new FxException("!strExceptionAddressesAlreadyExist", unit!=null?unit.Name:"");
                                    break;
                                }
                            }
                        }
                        // Stops at the first failing address so only one exception is returned.
                        if (exception!=null) break;
                    }
                }
            }
            return exception;
        }

        /// <summary>
        /// Forces PrimaryAddress to a valid choice from GetPrimaryAddressOptions. With no real
        /// option it clears the primary and returns an error; otherwise it keeps the current
        /// primary when it is still offered and falls back to the first real option. Example:
        /// primary A is deleted in this edit, options become [nothing, B, C], so B becomes the
        /// primary.
        /// </summary>
        private FxException ValidatePrimaryAddress() {
            FxException exception = null;
            FxPropertyOption[] opciones = GetPrimaryAddressOptions();
            // Length 1 means only the "nothing" entry is present, so the unit has no address left
            // to use.
            if (opciones.Length<=1) {
                PrimaryAddress = null;
                exception = new FxException("!strExceptionNoAddresses");
            }else{
                bool slcto = false;
                foreach(FxPropertyOption opt in opciones) {
                    // The match is reassigned through the setter, which in an edit clone reruns
                    // its selection logic even for the same reference.
                    if (opt.Value!=null && opt.Value.Equals(primaryAddress)) {
                        slcto = true;
                        PrimaryAddress=(FxReference)opt.Value;
                        break;
                    }
                }
                // Index 1 is the first real address because index 0 is always the null option.
                if (!slcto) PrimaryAddress=(FxReference)(opciones[1].Value);
            }
            return exception;
        }

        //additional for ConnectionAddresses
        private string connectionAddress = string.Empty;
        /// <summary>IP of the Unit</summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public string ConnectionAddress {
            get { return connectionAddress; }
            // The text is stored and announced whenever it changes, but the root is only told when
            // the unit is saved (not dirty), runs on a client with a root object, and is not an
            // edit clone, so in-progress edits do not update the root.
            set {
                if (connectionAddress != value) {
                    connectionAddress = value;
                    if (ConnectionAddressChanged != null) ConnectionAddressChanged(this, EventArgs.Empty);

                    if (!Dirty && FxFramework.IsClient && FxFramework.Client.RootObject!=null && !IsEditClone){
                        ((SpvRoot) FxFramework.Client.RootObject).ActualizeconnectionAddressFromUnit (this, ConnectionAddress);
                    }
                }
            }
        }
        /// <summary>Unit Model</summary>
        [
        FxAccessPermissions(FxAccessLevel.OwnerWrite),
        FxProperty(SortNumber = 0, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3)]
        public string Model {
            get {
                return model;
            }
            set {
                // Same pattern as most persisted properties here: only a real change is stored,
                // marks the object dirty and raises the matching Changed event, so assigning an
                // equal value has no side effects.
                if (model!=value) {
                    model=value;
                    SetDirty();
                    if (ModelChanged != null) ModelChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler ModelChanged;

        /// <summary>Serial Number of the Unit read from Hardware</summary>
        [
        FxAccessPermissions(FxAccessLevel.OwnerWrite),
        FxProperty(SortNumber = 3, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3)]
        public string SerialNum {
            get {
                return serialNum;
            }
            set {
                if (serialNum!=value) {
                    serialNum=value;
                    SetDirty();
                    if (SerialNumChanged != null) SerialNumChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler SerialNumChanged;
        /// <summary>Firmware installed in the Unit</summary>
        [
            FxAccessPermissions(FxAccessLevel.OwnerWrite),
            FxProperty(NoUI = true)]
        public Version UnitVersion {
            get {
                return unitVersion;
            }
            set {
                if (unitVersion!=value) {
                    unitVersion=value;
                    SetDirty();
                    if (UnitVersionChanged != null) UnitVersionChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler UnitVersionChanged;
        /// <summary>Firmware of the unit in a readable way</summary>
        [FxProperty(NoUI = true)]
        public string UnitVersionStr {
            get {
                return unitVersionStr;
            }
            set {
                // Also pushes the new text into the StateVersion display object when it has been
                // built, keeping the view in step without rebuilding it.
                if (unitVersionStr != value) {
                    unitVersionStr = value;
                    if (StateVersion != null) {
                        StateVersion.Text = value;
                    }
                    SetDirty();
                    if (UnitVersionStrChanged != null) UnitVersionStrChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler UnitVersionStrChanged;
        /// <summary>Firmware state of the unit</summary>
        [
        FxAccessPermissions(FxAccessLevel.OwnerWrite)
        ,FxProperty(SortNumber = 6, Section = "!strSectionSpvUnitHardware", MaxPerRow = 3, NoDB=true)]
        public SpvTextWithImage StateVersion {
            get {
                return stateVersion;
            }
            set {
                // Display-only value: changing it raises its event but does not mark the unit
                // dirty.
                if (stateVersion != value) {
                    stateVersion = value;
                    if (StateVersionChanged != null) StateVersionChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler StateVersionChanged;
        /// <summary>Firmware state of the unit</summary>
        [
        FxAccessPermissions(FxAccessLevel.GroupRead, typeof(SpvUnitCommentPermission)),
        FxProperty(NoUI = true, DBNullValue=SpvStateUnitVersion.NoActualizable, ForceAccessLevel = true)]
        public SpvStateUnitVersion StateUnitVersion {
            get {
                return stateUnitVersion;
            }
            set {
                if (stateUnitVersion != value) {
                    stateUnitVersion = value;
                    // The display object stores the firmware state as an int, so the enum is cast
                    // on every change.
                    if (stateVersion != null) {
                        stateVersion.State = (int) stateUnitVersion;
                    }
                    SetDirty();
                    if (StateUnitVersionChanged != null) StateUnitVersionChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler StateUnitVersionChanged;

        /// <summary>State of upgrade</summary>
        [FxProperty(NoUI = true, DBNullValue = SpvUpgradeState.Unknown)]
        public SpvUpgradeState UpgradeState {
            get {
                return upgradeState;
            }
            set {
                // No Changed event is raised; the connection panel reads this value for the
                // Actualize button, and its ActualizeButtons call raises the button events.
                if (upgradeState!= value) {
                    upgradeState=value;
                    SetDirty();
                }
            }
        }
        /// <summary>
        /// Indicate if the unit is threshold unit.
        /// <remarks>
        /// This method is 'true' always. Must be overwritten in the type unit in case of the treshold version is different that null.
        /// </remarks>
        /// </summary>
        public  virtual bool IsThresHoldVersion(int version) {
            // Returns true for any version number in this class; subclasses override it to make
            // the answer depend on the version.
            return true;
        }
        
        /// <summary>Collection of cameras objects</summary>		
        [FxProperty (Section = "!strSectionSpvUnitDevices", ReferencedClass = typeof(SpvCamera), ReferencedProperty="Unit", Sites = FxPropertySites.Detail | FxPropertySites.View, MaxPerRow = 3)]
        public FxCollection Cameras {
            get {
                return cameras;
            }
            set {
                // Plain assignment: no dirty flag, no event and no unhooking of RecordInserted
                // handlers registered through ChildAdded.
                cameras = value;
            }
        }
        /// <summary>camera collection of camera objects</summary>
        public override FxCollection GetCameras() {
            // Builds a new collection filtered by Unit equal to this unit and fully loaded,
            // separate from the Cameras field; callers such as Delete get fresh data from the
            // database rather than the cached collection.
            FxCollection cameraCollection = new FxCollection (typeof (SpvCamera));
            cameraCollection.AddCondition ("Unit", FxOperator.Equal, this);
            cameraCollection.GetFullObjects ();
            return cameraCollection;
        }
        
        /// <summary>Type of unit cameras</summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public virtual Type CameraType {
            get {
                // Base value null; GetChildren passes it to GetExcerpts, and subclasses return
                // their concrete camera type.
                return null;
            }
        }
        /// <summary>A link to a video tour virtual tour which generates the video </summary>		
        [
        FxProperty(Cascade = FxReferenceCascadeType.Delete, ReferencedClass = typeof(SpvTour), Sites = FxPropertySites.View )]
        public FxReference VideoTour {
            get {
                return videoTour;
            }
            set {
                // Classifies the change before assigning: newValue for null to non-null, editValue
                // for non-null to non-null. Clearing the reference sets neither, so removing the
                // tour raises no child notification.
                if (!Equals(videoTour, value)) {
                    bool newValue = false;
                    bool editValue = false;
                    if (videoTour == null && value != null) {
                        newValue = true;
                    }
                    if ((videoTour != null) && (value != null)) {
                        editValue = true;
                    }
                    videoTour = value;
                    SetDirty();
                    if (VideoTourChanged != null) VideoTourChanged (this, EventArgs.Empty);
                    // Child notifications are only sent once something has subscribed to
                    // ChildAdded, because only then does the childAdded list exist.
                    if (childAdded != null) {
                        //Throw the ChildAdded event
                        if (newValue || editValue) {
                            // Reuses the same relay as the device collections, reporting Add or
                            // Edit with the referenced tour object as the record.
                            object_RecordInserted (this, new FxRecordUpdatedEventArgs (newValue? FxDBOperation.Add: FxDBOperation.Edit, videoTour.GetObject () as SpvTour));
                        }
                    }
                }
            }
        }
        public event EventHandler VideoTourChanged;
        /// <summary>Collection of input objects</summary>
        [FxProperty (Section = "!strSectionSpvUnitDevices", ReferencedClass = typeof(SpvBinaryInput), ReferencedProperty="Unit", Sites = FxPropertySites.Detail | FxPropertySites.View, MaxPerRow = 3)]
        public FxCollection BinaryInputs {
            get {
                return binaryInputs;
            }
            set {
                binaryInputs = value;
            }
        }
        /// <summary>Collection of input objects</summary>
        public override FxCollection GetBinaryInputs() {
            // Unlike GetCameras, this returns the cached collection field as is, without loading
            // or filtering.
            return binaryInputs;
        }
        /// <summary>Type of Binary Inputs</summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public virtual Type InputType {
            get {
                return null;
            }
        }
        /// <summary>Collection of output objects</summary>
        [FxProperty (Section = "!strSectionSpvUnitDevices", ReferencedClass = typeof(SpvBinaryOutput), ReferencedProperty="Unit", Sites = FxPropertySites.Detail | FxPropertySites.View, MaxPerRow = 3)]
        public FxCollection BinaryOutputs {
            get {
                return binaryOutputs;
            }
            set {
                binaryOutputs = value;
            }
        }
        /// <summary>Collection of output objects</summary>
        public override FxCollection GetBinaryOutputs() {
            return binaryOutputs;
        }
        /// <summary>Type of binary outputs</summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public virtual Type OutputType {
            get {
                return null;
            }
        }
        #endregion ======================================================================
        #region UI properties ============================================================
        ///<summary>List of anomalies structure which represent a not supported resource information</summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public SpvAnomalyList AnomalyList {
            get {
                // Created on first read, so the getter never returns null.
                if (this.anomalyList == null) anomalyList = new SpvAnomalyList();
                return anomalyList;
            }
            set {
                if (anomalyList != value) {
                    anomalyList = value;
                    if (AnomalyListChanged != null) AnomalyListChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler AnomalyListChanged;
        
        /// <summary>File with the traces uploaded</summary>
        [FxProperty(NoDB = true, NoUI=true, Cloned= true, FileType = FxFileType.UnitTraces, FileExtension = "txt")]
        public FxFile RemoteTraces {
            get {
                return remoteTraces;
            }
            set {
                // File value is held in memory only (NoDB), so a change neither marks the unit
                // dirty nor raises an event.
                if (remoteTraces != value) {
                    remoteTraces = value;
                }
            }
        }
        /// <summary>Indicate the last time the log was uploaded</summary>
        [FxProperty(NoUI = true)]
        public DateTime LastTraceLogUpload {
            get {
                return lastTraceLogUpload;
            }
            set {
                // Raises the event of the UI property LastTraceLogUploadUI, which reads the same
                // field, so the detail view refreshes the shown date.
                if (lastTraceLogUpload != value) {
                    lastTraceLogUpload = value;
                    SetDirty();
                    if (LastTraceLogUploadUIChanged != null) LastTraceLogUploadUIChanged (this, EventArgs.Empty); 
                }
            }
        }
        /// <summary>Indicate the last time the log was uploaded</summary>
        [FxAccessPermissions(FxAccessLevel.AllRead, typeof(SpvTracesLogSectionPermission))]
        [FxProperty(SortNumber = 5, Section = "!strSectionSpvUnitTraceLog", Transparent = true, Sites = FxPropertySites.Detail, NoDB = true)]
        public DateTime LastTraceLogUploadUI {
            // Read-only view of lastTraceLogUpload placed in the trace log section with its own
            // permission; it has no setter and is not stored separately.
            get {
                return lastTraceLogUpload;
            }
        }
        public event EventHandler LastTraceLogUploadUIChanged;
        /// <summary>Trace Log Section</summary>
        [FxAccessPermissions(FxAccessLevel.AllRead, typeof(SpvTracesLogSectionPermission))]
        [FxProperty(SortNumber = 5, Section = "!strSectionSpvUnitTraceLog", NoDB = true, Wrapper = FxPropertyWrapperStyle.IFxFragmentEditor, Sites = FxPropertySites.Detail)]
        public SpvLogTraceSection TraceSection {
            get {
                // Lazily created so PrepareForView can always set its Unit.
                if (this.traceSection == null) this.traceSection = new SpvLogTraceSection();
                return this.traceSection;
            }
            set {
                this.traceSection = value;
            }
        }
        /// <summary>Remote download Video</summary>
        [
        FxAccessPermissions(FxAccessLevel.AllRead, typeof(SpvDownloadVideoSectionPermission)),
        FxProperty(SortNumber = 3, Section = "!strSectionSpvDownloadVideoSection", NoDB = true, Wrapper = FxPropertyWrapperStyle.IFxFragmentEditor, Sites = FxPropertySites.Detail | FxPropertySites.View)]
        public SpvDownloadVideoSection DownloadVideoSection {
            get {
                // Lazily created so the getter never returns null, which PrepareForView relies on.
                if (this.downloadVideoSection == null) this.downloadVideoSection = new SpvDownloadVideoSection();
                return this.downloadVideoSection;
            }
            set {
                if (this.downloadVideoSection != value) {
                    this.downloadVideoSection = value;
                    if (DownloadVideoSectionChanged != null) DownloadVideoSectionChanged (this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler DownloadVideoSectionChanged;
        #endregion ======================================================================        
        #region DB properties ============================================================
        
        /// <summary>State of the download Video</summary>
        [FxProperty(NoUI = true, DBNullValue= SpvDownloadVideoState.NoDownload)]
        public SpvDownloadVideoState DownloadVideo {
            get {
                return downloadVideo;
            }
            set {
                // The stored value falls back to NoDownload when the database column is null, per
                // the DBNullValue in the attribute.
                if (downloadVideo!= value) {
                    downloadVideo= value;
                    SetDirty();
                    if (DownloadVideoChanged != null) DownloadVideoChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler DownloadVideoChanged;

        /// <summary>Date of Init download Video</summary>
        [FxProperty(NoUI = true)]
        public DateTime InitDownload {
            get {
                return initDownload ;
            }
            set {
                if (initDownload!=value) {
                    initDownload=value;
                    SetDirty();
                    if (InitDownloadChanged != null) InitDownloadChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler InitDownloadChanged;
        
        /// <summary>Date of End download Video</summary>
        [FxProperty(NoUI = true)]
        public DateTime EndDownload {
            get {
                return endDownload ;
            }
            set {
                if (endDownload !=value) {
                    endDownload =value;
                    SetDirty();
                    if (EndDownloadChanged != null) EndDownloadChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler EndDownloadChanged;

        #endregion ======================================================================
        #region non DB properties ========================================================
        /// <summary>Type of Connection Object used by this unit</summary>
        [FxProperty (NoDB = true, NoUI = true)]
        public virtual Type ConnectionType {
            get {
                // Base connection type; subclasses override it to return their own connection
                // class.
                return typeof (SpvConnection);
            }
        }
        private void ConnectionAddresses_SelectedRowsChanged(object sender, EventArgs e) {
            // Handlers can fire from other threads; the call is re-queued onto the framework
            // thread with the same arguments and this invocation returns without doing anything
            // else.
            if (!FxFramework.Framework.IsFxThread){
                FxFramework.Framework.BeginInvoke(new EventHandler(ConnectionAddresses_SelectedRowsChanged), new object[]{sender, e});
                return;
            }
            
            
            // In a wizard viewer the selection does not drive ConnectionAddress; PrepareForView
            // sets it directly instead.
            if (GetViewerStyle() != FxViewerStyle.Wizard){
                FxCollection coll = (FxCollection)sender;
                if (coll.SelectedRows!=null && coll.SelectedRows.Count>0) {
                    // Only the first selected row is used when several are selected.
                    SpvConnectionAddress con = (SpvConnectionAddress)coll.SelectedRows[0];
                    ConnectionAddress = con.UnitAddress;
                    // Raised again after the property assignment, so subscribers are told even
                    // when the address text did not change; when it did change they are notified
                    // twice.
                    if (ConnectionAddressChanged!=null) ConnectionAddressChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Event triggered by the addresses collection SelectedRowsChanged
        /// event, for acting on ConnectionAddresses from a Thin Client</summary>
        public event EventHandler ConnectionAddressChanged;
        
        /// <summary>Protocol supported by the unit to control its speed dome</summary>
        [
        FxAccessPermissions(FxAccessLevel.OwnerWrite),
        FxProperty(Length = 50, NoUI = true)]
        public string DomeProtocol {
            get {
                return domeProtocol;
            }
            set {
                if (domeProtocol!=value) {
                    domeProtocol=value;
                    SetDirty();
                    if (DomeProtocolChanged != null) DomeProtocolChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler DomeProtocolChanged;
        /// <summary>Patrol the unit is added to</summary>
        [FxProperty(ReferencedClass= typeof(CymeNix.Supervisor.Patrol.SpvPatrol), Cascade = FxReferenceCascadeType.None, Sites=FxPropertySites.NewWizard)]
        public FxReference Patrol {
            get {
                return patrol;
            }
            set {
                // Stored without a Changed event; Save reads the field for new units to add the
                // unit to this patrol.
                if (patrol!=value) {
                    patrol=value;
                    SetDirty();
                }
            }
        }
        public override void SetState(SpvUnitStates newState, bool forceSet) {
            // Keeps the requested state before priority resolution, because
            // CalculateUnitDetailState receives both the resolved and the requested value.
            SpvUnitStates prevState = newState;
            // Unless forced, the new state is resolved against the current State through
            // GetPriorityState, and that result replaces newState for the rest of the method.
            if (!forceSet) newState = GetPriorityState(newState, State);
            // State is written when forced, when the resolved value differs, or when State is
            // negative, so a negative State is always replaced even by an equal resolved value.
            if (forceSet || State!=(int)newState || State<0) {
                State = (int)newState;
                // Negative states are clamped to 0 before parsing, so StateText gets the label of
                // the enum member with value 0.
                SpvUnitStates parsedState = (SpvUnitStates)Enum.Parse(typeof(SpvUnitStates), Math.Max(0, State).ToString(), true);
                StateText = FxEnumInfo._GetValueLabel(parsedState);
                // Only a change made while the unit is dirty raises changeState, which later
                // triggers the group recomputation in Save.
                if (Dirty) changeState = true;
            }
            // Called on every SetState, even when State did not change, with the resolved state
            // first and the requested state second.
            CalculateUnitDetailState(newState, prevState);
            // A resolved ConnectionFail records the current local time as the last connection
            // attempt.
            if (newState == SpvUnitStates.ConnectionFail){
                LastConnectionDateTry = DateTime.Now;
            }
        }
        /// <summary>
        /// Empty hook in this class; subclasses use the resolved and requested states to compute
        /// detail state.
        /// </summary>
        public virtual void CalculateUnitDetailState(SpvUnitStates newState, SpvUnitStates stateToPut) { }
        /// <summary>State text to be saved in DB</summary>
        [FxProperty(NoUI = true)]
        public string StateText {
            get {
                return stateText;
            }
            set {
                if (stateText!=value) {
                    stateText=value;
                    SetDirty();
                    if (StateTextChanged != null) StateTextChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler StateTextChanged;
        /// <summary>
        /// Encapsulates Properties for Connection 
        /// </summary>
        internal SpvSingleUnitConnectionPanel ConnectionPanel {
            get {
                // Hides the base property with a typed view; the cast assumes the base holds the
                // panel created in CreateConnectionPanel.
                return (SpvSingleUnitConnectionPanel)base.ConnectionPanel;
            }
        }
        protected override void CreateConnectionPanel() {
            // Creates this class's panel type, then tells the root the unit's current
            // ConnectionAddress under the same conditions as the ConnectionAddress setter.
            base.ConnectionPanel = new SpvSingleUnitConnectionPanel(this);
            if (!Dirty && FxFramework.IsClient && FxFramework.Client.RootObject!=null && !IsEditClone){
                ((SpvRoot) FxFramework.Client.RootObject).ActualizeconnectionAddressFromUnit (this, ConnectionAddress);
            }
        }
        /// <summary>
        /// Gets the unit's port
        /// </summary>
        public virtual short GetHttpPort() {
            // Default of 0 for units without an HTTP port; subclasses override it.
            return 0;
        }
        /// <summary>
        /// Information about a anomaly disk full of the Unit
        /// </summary>
        public virtual bool IsDiskFull() {
            // The anomaly checks below all return false in this class, so a plain single unit
            // never reports these anomalies unless a subclass overrides them.
            return false;
        }
        /// <summary>
        /// Information about a anomaly disk fail of the Unit
        /// </summary>
        public virtual bool IsDiskFail() {
            return false;
        }
        /// <summary>
        /// Information about a anomaly disk full of the Unit
        /// </summary>
        public virtual bool IsDiskAnomaly() {
            return false;
        }
        /// <summary>
        /// Information about a anomaly time difference between the unit and the local time is more than three hours
        /// </summary>
        public virtual bool IsTimeDifAnomaly() {
            return false;
        }
        /// <summary>
        /// Information about a anomaly no enough recording days
        /// </summary>
        public virtual bool IsNoEnoughRecDaysAnomaly() {
            return false;
        }
        /// <summary>
        /// Information about a anomaly no image by many hours
        /// </summary>
        public virtual bool IsManyTimeNoRecAnomaly() {
            return false;
        }
        [FxProperty(NoUI = true)]
        public DateTime RecentConfiguration {
            get {
                return recentConfiguration;
            }
            set {
                // Persisted without a Changed event; the upload time and file of this
                // configuration are kept in separate properties.
                if (recentConfiguration != value) {
                    recentConfiguration = value;
                    SetDirty();
                }
            }
        }

        [FxProperty(NoUI = true)]
        public DateTime UploadRecentConfiguration
        {
            get { return this.uploadRecentConfiguration; }
            set
            {
                if (this.uploadRecentConfiguration != value)
                {
                    this.uploadRecentConfiguration = value;
                    SetDirty();
                }
            }
        }

        /// <summary>File with the configuration uploaded</summary>
        [FxProperty(NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.UnitConf, FileExtension = "xml")]
        public FxFile RecentConfigurationFile {
            get {
                return recentConfigurationFile;
            }
            set {
                // File kept in memory only (NoDB), so assigning it neither marks the unit dirty
                // nor raises an event.
                if (recentConfigurationFile != value) {
                    recentConfigurationFile = value;
                }
            }
        }

        [FxProperty(NoUI = true)]
        public DateTime UploadOldConfiguration
        {
            get { return this.uploadOldConfiguration; }
            set
            {
                if (this.uploadOldConfiguration != value)
                {
                    this.uploadOldConfiguration = value;
                    SetDirty();
                }
            }
        }

        [FxProperty(NoUI = true)]
        public DateTime OldConfiguration {
            get {
                return oldConfiguration;
            }
            set {
                if (oldConfiguration != value) {
                    oldConfiguration = value;
                    SetDirty();
                }
            }
        }

        /// <summary>File with the old configuration uploaded</summary>
        [FxProperty(NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.UnitConf, FileExtension = "xml")]
        public FxFile OldConfigurationFile {
            get {
                return oldConfigurationFile;
            }
            set {
                if (oldConfigurationFile != value) {
                    oldConfigurationFile = value;
                }
            }
        }

        /// <summary>Unit Configuration Section</summary>
        [FxAccessPermissions(FxAccessLevel.AllRead, typeof(SpvUnitConfigurationSectionPermission))]
        [FxProperty(SortNumber = 6, Section = "!strSectionSpvUnitConfiguration", NoDB = true, Wrapper = FxPropertyWrapperStyle.IFxFragmentEditor, Sites = FxPropertySites.Detail)]
        public SpvUnitConfigurationList UnitConfigurationList {
            get {
                // Created on first read and never replaced, since the property has no setter.
                if (unitConfigurationList == null) {
                    unitConfigurationList = new SpvUnitConfigurationList();
                }
                return unitConfigurationList;
            }
        }

        /// <summary>Local Temperature information of the Unit</summary>
        [FxAccessPermissions(FxAccessLevel.OwnerWrite)]
        [FxProperty(SortNumber = 7, ReferencedClass = typeof (SpvTemperature), Sites = FxPropertySites.View | FxPropertySites.NewWizard | FxPropertySites.Detail | FxPropertySites.EditWizard, Section = "!strSectionSpvUnitHardware", MaxPerRow = 3)]
        public FxReference LocalTemperature {
            get {
                return localTemperature;
            }
            set {
                // Compared by reference, so assigning an equal but distinct FxReference still
                // counts as a change, unlike PrimaryAddress and VideoTour, which use Equals.
                if (localTemperature != value) {
                    localTemperature = value;
                    SetDirty();
                    if (LocalTemperatureChanged != null) {
                        LocalTemperatureChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>Event Triggered</summary>
        public event EventHandler LocalTemperatureChanged;
        /// <summary>Maximum Temperature information of the Unit</summary>
        [
        FxAccessPermissions(FxAccessLevel.OwnerWrite)
        , FxProperty(SortNumber = 10, ReferencedClass = typeof (SpvTemperature), Sites = FxPropertySites.View | FxPropertySites.NewWizard | FxPropertySites.Detail | FxPropertySites.EditWizard, Section = "!strSectionSpvUnitHardware", MaxPerRow = 3)]
        public FxReference MaxLocalTemperature {
            get {
                return maxLocalTemperature;
            }
            set {
                if (maxLocalTemperature != value) {
                    maxLocalTemperature = value;
                    SetDirty();
                    if (MaxLocalTemperatureChanged != null) {
                        MaxLocalTemperatureChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>Event Triggered</summary>
        public event EventHandler MaxLocalTemperatureChanged;

        /// <summary>Date of the maximum local temperature</summary>
        [
        FxAccessPermissions(FxAccessLevel.OwnerWrite)
        ,FxProperty(SortNumber = 13, Section = "!strSectionSpvUnitHardware", MaxPerRow = 3)]
        public DateTime MaxLocalTemperatureDate {
            get {
                return maxLocalTemperatureDate;
            }
            set {
                if (maxLocalTemperatureDate != value) {
                    maxLocalTemperatureDate = value;
                    SetDirty();
                    if (MaxLocalTemperatureDateChanged != null) MaxLocalTemperatureDateChanged(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>Event Triggered</summary>
        public event EventHandler MaxLocalTemperatureDateChanged;
        #endregion ======================================================================
        #endregion ======================================================================
        #region FxObject events and Handlers =============================================
        /// <summary>
        /// Builds the tree children in a fixed order: cameras, binary inputs, binary outputs, then
        /// the video tour. Each collection is fully loaded and converted to excerpts of the
        /// subclass's CameraType, InputType or OutputType. The resulting list is cached for
        /// Children.
        /// </summary>
        public override ICollection GetChildren() {            
            ArrayList newChildren = new ArrayList ();
            if (cameras != null) {
                // ForceToReadObjects is set only around the load and then cleared, so the
                // collection rereads its objects here without keeping that mode afterwards.
                cameras.ForceToReadObjects = true;
                cameras.GetFullObjects ();
                cameras.ForceToReadObjects = false;

                // With the base null types, the exact result depends on how GetExcerpts treats a
                // null type.
                newChildren.AddRange(cameras.GetExcerpts(CameraType));
            }
            if (binaryInputs != null) {
                binaryInputs.ForceToReadObjects = true;
                binaryInputs.GetFullObjects ();
                binaryInputs.ForceToReadObjects = false;

                newChildren.AddRange(binaryInputs.GetExcerpts(InputType));
            }
            if (binaryOutputs != null) {
                binaryOutputs.ForceToReadObjects = true;
                binaryOutputs.GetFullObjects ();
                binaryOutputs.ForceToReadObjects = false;

                newChildren.AddRange(binaryOutputs.GetExcerpts(OutputType));
            }
            // The tour is added as the full object, not an excerpt, after all device entries.
            if (VideoTour != null) {
                newChildren.Add((SpvTour)VideoTour.GetObject());
            }
            if (newChildren.Count == 0) { //Para tener algo que leer en la matriz si no hay ninguno
                newChildren.Add(null);
            }
            // The cached list may contain a single null placeholder when the unit has no children.
            children = newChildren;
            return newChildren;
        }

        /// <summary>
        /// Returns the index at which a new child should go so groups stay in the order cameras,
        /// inputs, outputs, tour. It walks nodesList counting positions until it finds the first
        /// node that belongs after the child. Example: nodes [Cam, Cam, Input, Tour] give 2 for a
        /// new camera and 3 for a new input. A tour child, an empty list or no such node yields -1.
        /// </summary>
        public override int GetChildInsertIndex(IFxNode child, ICollection nodesList) {
            int result = 0;
            bool found = false;
            SpvCamera camera = child as SpvCamera;
            SpvBinaryInput binaryInput = child as SpvBinaryInput;
            SpvBinaryOutput binaryOutput = child as SpvBinaryOutput;
            SpvTour tour = child as SpvTour;
            foreach (IFxNode node in nodesList) {
                // A camera goes before the first node that is not a camera.
                if ((camera != null) && (node as SpvCamera == null)) {
                    found = true;
                }else{
                    // An input goes before the first node that is neither a camera nor an input,
                    // i.e. after the existing inputs.
                    if ((binaryInput != null) && (node as SpvCamera == null) && (node as SpvBinaryInput == null)) {
                        found = true;
                    }else{
                        // An output goes before the first node that is not a camera, input or
                        // output, i.e. just before any tour.
                        if ((binaryOutput != null) && (node as SpvCamera == null) && (node as SpvBinaryInput == null) && (node as SpvBinaryOutput == null)) {
                            found = true;
                        }else{
                            // A tour child stops at the first node with -1 instead of a position.
                            if (tour != null) {
                                result = -1;
                                found = true;
                            }
                        }
                    }
                }
                if (found) break;

                result++;
            }
            // When no node qualified, for example a camera added to a list of only cameras, the
            // result is -1 rather than the list length.
            if (!found) result = -1;
            return result;
        }
        
        public override event FxRecordUpdatedEventHandler ChildAdded {
            // Subscribers are kept in childAdded instead of a delegate field. The first
            // subscription hooks RecordInserted on the three device collections once, so those
            // collections must be non-null at that point.
            add {
                if (childAdded == null) childAdded = new ArrayList();
                childAdded.Add(value);
                // Hooking only on the first subscriber prevents each device insert from being
                // relayed several times.
                if (childAdded.Count == 1) {
                    cameras.RecordInserted += new FxRecordUpdatedEventHandler(object_RecordInserted);
                    binaryInputs.RecordInserted += new FxRecordUpdatedEventHandler(object_RecordInserted);
                    binaryOutputs.RecordInserted += new FxRecordUpdatedEventHandler(object_RecordInserted);
                }
            }remove {
                // The last removal unhooks the device collections again; removing a delegate that
                // was never added leaves the count unchanged.
                if (childAdded != null && childAdded.Count > 0) {
                    childAdded.Remove(value);
                    if (childAdded.Count == 0) {
                        cameras.RecordInserted -= new FxRecordUpdatedEventHandler(object_RecordInserted);
                        binaryInputs.RecordInserted -= new FxRecordUpdatedEventHandler(object_RecordInserted);
                        binaryOutputs.RecordInserted -= new FxRecordUpdatedEventHandler(object_RecordInserted);
                    }
                }
            }
        }
        private void object_RecordInserted(object sender, FxRecordUpdatedEventArgs e) {
            // Relays the event to each stored subscriber with the original sender and arguments;
            // the loop variable hides the childAdded field.
            foreach(FxRecordUpdatedEventHandler childAdded in this.childAdded) {
                if (childAdded != null) childAdded(sender, e);
            }
            
        }

        [FxProperty(NoDB = true, NoUI=true)]
        public override ICollection Children {
            get {
                // Returns the list cached by the last GetChildren call, or null before GetChildren
                // has run.
                return children;
            }
        }

        [FxProperty(NoDB = true, NoUI=true)]
        public override bool CanCollapse {
            get {
                // Units are never collapsible in the tree.
                return false;
            }
        }

        /// <summary>Is true when a warning camera reason of no recording alert has been sent.
        /// if true not send other alert and presence acitvate.
        /// if the presence is deactivate is send and warning if an alert or anomaly was active.</summary>
        [FxProperty(NoUI = true)]
        public bool WarningRecCamera
        {
            get { return this.warningRecCamera; }
            set
            {
                // Persisted flag without a Changed event; only a real change marks the unit dirty.
                if (this.warningRecCamera != value)
                {
                    this.warningRecCamera = value;
                    SetDirty();
                }
            }
        }
        /// <summary>the version of the sound server. blank no sound conected</summary>
        [FxProperty(NoUI = true)]
        public string SoundServerVersion
        {
            get { return this.soundServerVersion; }
            set
            {
                if (this.soundServerVersion != value)
                {
                    this.soundServerVersion = value;
                    SetDirty();
                }
            }
        }

        /// <summary>the SIP port of the sound server</summary>
        [FxProperty(NoUI = true, DBNullValue = 0)]
        public int SoundSIPPort
        {
            get { return this.soundSIPPort; }
            set
            {
                // Zero is also what a null database value maps to, per the DBNullValue in the
                // attribute.
                if (this.soundSIPPort != value)
                {
                    this.soundSIPPort = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure: base validation,
        /// primary address selection, unique and well-formed addresses, then the unit count.
        /// ValidatePrimaryAddress runs first because it may change PrimaryAddress, and
        /// ValidateUniqueAddress only runs while PrimaryAddress is set. With throwException the
        /// first failure is thrown, otherwise it is returned.
        /// </summary>
        public override FxException Validate (bool throwException) {
            
            FxException result = base.Validate (throwException);
            if (result == null) {
                
                result = ValidatePrimaryAddress();
                // Each check is followed by its own throw, so with throwException the caller gets
                // the first failing check's exception and later checks do not run.
                if (throwException && result != null) throw result;
                
                if (result == null) result = ValidateUniqueAddress();
                if (throwException && result != null) throw result;

                if (result == null) result = ValidateNumberOfUnits();
                if (throwException && result != null) throw result;
                
            }
            return result;
        }

        /// <summary>
        /// On a client, counts all stored single units and compares the count with the client's
        /// maximum, where 0 means no limit. Off the client it always returns null.
        /// </summary>
        public FxException ValidateNumberOfUnits() {
            FxException result = null;
            
            if (FxFramework.IsClient) {
                //Validación del número de unidades que se esta cubriendo
                FxCollection unitsCollection = new FxCollection(typeof (SpvSingleUnit));
                unitsCollection.GetDBObjects();
                if (unitsCollection.Objects != null) {
                    int countUnits = unitsCollection.Objects.Count;
                    // A unit with a negative Id is not yet stored, so it is counted as one more.
                    // Example: maximum 10 with 10 stored gives 11 for a new unit and an error,
                    // while editing a stored unit gives 10 and passes.
                    if (this.Id < 0) countUnits++;

                    // The check uses strictly greater, so reaching exactly the maximum is allowed.
                    if (FxFramework.Client.MaximumNumberOfUnits != 0 && countUnits > FxFramework.Client.MaximumNumberOfUnits) {
                        result = new FxException("!strExceptionDBSizeExceeded");
                    }
                }
            }
            return result;
        }
        [FxProperty(NoDB = true, NoUI = true)]
        private static FxCollection SingleUnitsIngroups {
            get {
                if (singleUnitsIngroups == null) {
                    singleUnitsIngroups = new FxCollection(typeof(SpvUnitGroupSingleUnit));
                    // KeepUpToDate is requested once at creation; later lookups in Save reuse the
                    // same collection instead of querying per save.
                    singleUnitsIngroups.KeepUpToDate();
                }
                return singleUnitsIngroups;
            }
        }
        /// <summary>
        /// Save fills in a localized StateText if none has been written, remembers whether the unit
        /// was new, and saves the base object. After that it recomputes the state of every group
        /// containing this unit when SetState flagged a change. For a new unit it then adds it to
        /// the chosen patrol and records a Create management event.
        /// </summary>
        public override void Save(bool checkVersion) {
            // The Unknown enum name is the initial value of stateText; when it is still present
            // the label is derived from State, clamping negative values to 0 as SetState does.
            if (this.stateText == SpvUnitStates.Unknown.ToString()) {
                SpvUnitStates parsedState = (SpvUnitStates)Enum.Parse(typeof(SpvUnitStates), Math.Max(0, State).ToString(), true);
                StateText = FxEnumInfo._GetValueLabel(parsedState);
            }
            bool isNew = false;
            // Read before base.Save so the new-unit steps below depend on the Id the unit had on
            // entry.
            if (Id < 0) {
                isNew = true;
            }
            // The base save runs before the group and patrol updates, so those updates refer to
            // the saved unit.
            base.Save (checkVersion);
            // Every group link record for this unit is looked up in the shared collection to find
            // the groups whose state must be recomputed.
            if (changeState) {
                IList units = SingleUnitsIngroups.SearchObjects("Unit", FxOperator.Equal, this);
                if (units!=null && units.Count>0) {
                    foreach(SpvUnitGroupSingleUnit groupSingleUnit in units) {
                        // The group is fetched as an excerpt of SpvUnitGroup; a null result or
                        // null SelectedUnits skips that group.
                        SpvUnitGroup unitGroup = groupSingleUnit.UnitGroup.GetExcerpt(typeof(SpvUnitGroup)) as SpvUnitGroup;
                        // Groups whose SelectedUnits is null are left unchanged.
                        if (unitGroup!=null && unitGroup.SelectedUnits != null) {
                            unitGroup.Units.GetObjects();
                            if (unitGroup.Units.HaveObjects()) {
                                // Folding starts from Ok and merges each member's state through
                                // GetPriorityState, so the result is the highest-priority state
                                // among the members.
                                SpvUnitStates unitGroupState = SpvUnitStates.Ok;
                                foreach(SpvUnitGroupSingleUnit groupUnit in unitGroup.Units.Objects) {
                                    // This unit contributes its in-memory State; other members are
                                    // read from their stored objects.
                                    if (groupUnit.Unit.Equals(this)) {
                                        unitGroupState = GetPriorityState(State, unitGroupState);
                                    }else{
                                        FxDBObject unit = groupUnit.Unit.GetDBObject();
                                        unitGroupState = GetPriorityState(unit.State, unitGroupState);
                                    }
                                }
                                // The group is written through an edit clone, and only when the
                                // folded state differs, so groups whose state is unchanged are not
                                // saved.
                                if (unitGroup.State!= (int)unitGroupState) {
                                    SpvUnitGroup unitGroupClone = unitGroup.GetEditClone() as SpvUnitGroup;
                                    unitGroupClone.State =(int)unitGroupState;
                                    unitGroupClone.Save();
                                }
                            }
                        }
                    }
                }
            }
            // Only for units that had no Id on entry: patrol membership and the Create event are
            // produced once, on the first save.
            if (isNew) {
                SpvPatrol patrol = null;
                if (this.patrol != null) {
                    // Any failure while adding the unit to the patrol is caught and ignored, so a
                    // failing patrol update does not stop the Create event below.
                    try {
                        patrol = ((SpvPatrol)this.patrol.GetObject()).GetEditClone() as SpvPatrol;
                        SpvPatrolUnit patrolUnit = new SpvPatrolUnit();
                        patrolUnit.Patrol = patrol;
                        patrolUnit.Unit = this;
                        patrol.InsertChildObject(patrolUnit);
                        patrol.Save();
                    } catch {
                        // for error when is inserted in a group but not will in other patrol
                    }
                }
                //Create Event
                SpvUnitManagementEvent managementEvent = new SpvUnitManagementEvent();
                // The event stores the unit name and, when resolvable, the primary address text,
                // so the record keeps readable details alongside the unit reference.
                managementEvent.UnitName = Name;
                if (this.primaryAddress != null) {
                    SpvConnectionAddress connectionAddress = this.primaryAddress.GetObject() as SpvConnectionAddress;
                    if (connectionAddress != null) managementEvent.PrimaryAddress = connectionAddress.UnitAddress;
                }
                managementEvent.Unit = this;
                managementEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralCreateUnitEventName");
                managementEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralCreateUnitEventDescription", Name, DateTime.Now);
                managementEvent.State = (int)SpvUnitManagementState.Create;
                managementEvent.Save();
            }
        }
        /// <summary>
        /// Records a Delete management event before anything is removed, gathers the camera image
        /// files, removes the unit from every patrol, deletes the base object, and only then
        /// removes the gathered files. The files are collected first because the cameras are read
        /// from the database before the unit and its children are gone.
        /// </summary>
        public override void Delete() {
            //Create Event
            SpvUnitManagementEvent managementEvent = new SpvUnitManagementEvent();
            managementEvent.SerialNumber = SerialNum;
            if (this.primaryAddress != null) {
                SpvConnectionAddress connectionAddress = this.primaryAddress.GetObject() as SpvConnectionAddress;
                if (connectionAddress != null) managementEvent.PrimaryAddress = connectionAddress.UnitAddress;
            }
            managementEvent.UnitName = this.Name;
            // The event keeps the unit's name, serial number and address text but no reference,
            // since the unit itself is about to be deleted.
            managementEvent.Unit = null;
            managementEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralDeleteUnitEventName");
            managementEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralDeleteUnitEventDescription", Name, DateTime.Now);
            managementEvent.State = (int)SpvUnitManagementState.Delete;
            managementEvent.Save();

            // File list filled before deletion and passed to the client in one call afterwards.
            ArrayList files = new ArrayList();
            
            FxCollection cameras = this.GetCameras();
            if (cameras.HaveObjects()) {
                foreach (SpvCamera camera in cameras.Objects) {
                    // The recorded images are only collected for cameras that have a reference
                    // image; a camera without one contributes no files at all.
                    if (camera.RefImageFile != null) {
                        files.Add(camera.RefImageFile);

                        if (camera.RecCameraImage != null) {
                            SpvRecCameraImage recCameraImage = camera.RecCameraImage.GetObject() as SpvRecCameraImage;
                            if (recCameraImage != null && recCameraImage.RecordedImage1 != null) files.Add(recCameraImage.RecordedImage1);
                            if (recCameraImage != null && recCameraImage.RecordedImage2 != null) files.Add(recCameraImage.RecordedImage2);
                        }
                    }
                }
            }
            
            //Remove from Patrol
            FxCollection patrols = new FxCollection(typeof(SpvPatrolUnit));
            // Patrol link records pointing at this unit are found directly rather than through the
            // Patrol field, so every patrol containing the unit is covered.
            patrols.AddCondition("Unit", FxOperator.Equal, this);
            patrols.GetObjects();
            if(patrols.HaveObjects()) {
                foreach (SpvPatrolUnit patrolUnit in patrols.Objects) {
                    // Each patrol is changed through an edit clone that drops the link and is
                    // saved immediately, once per link.
                    SpvPatrol patrol  = patrolUnit.Patrol.GetEditClone() as SpvPatrol;
                    patrol.DeleteChildObject(patrolUnit);
                    patrol.Save();
                }
            }
            
            // The base delete runs after the patrols are updated, so no patrol still links to the
            // unit when it is removed.
            base.Delete();

            // Files are removed only when at least one was collected.
            if (files.Count > 0) {
                FxFramework.Client.RemoveFiles(files);
            }
        }

        #endregion ======================================================================
        #region SpvUnit events and Handlers ==============================================
        /// <summary>
        /// Records a Modify management event carrying serial number, primary address text and name,
        /// then tells the root the current ConnectionAddress. Unlike the ConnectionAddress setter,
        /// the root update here does not check Dirty or IsEditClone.
        /// </summary>
        public override void ModifyObjectByUser() {
            //Create Event
            SpvUnitManagementEvent managementEvent = new SpvUnitManagementEvent();
            managementEvent.SerialNumber = SerialNum;
            if (this.primaryAddress != null) {
                SpvConnectionAddress connectionAddress = this.primaryAddress.GetObject() as SpvConnectionAddress;
                if (connectionAddress != null) managementEvent.PrimaryAddress = connectionAddress.UnitAddress;
            }
            managementEvent.UnitName = Name;
            managementEvent.Unit = this;
            managementEvent.Name = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralModifyUnitEventName");
            managementEvent.Description = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralModifyUnitEventDescription", Name, DateTime.Now);
            managementEvent.State = (int)SpvUnitManagementState.Modify;
            managementEvent.Save();
            // Requires only a client with a root object, so the root is updated after every user
            // modification.
            if (FxFramework.IsClient && FxFramework.Client.RootObject!=null){
                ((SpvRoot) FxFramework.Client.RootObject).ActualizeconnectionAddressFromUnit (this, ConnectionAddress);
            }
        }
        #endregion ======================================================================
        #region FxObject ViewModel =======================================================
        /// <summary> User interface view code </summary>
        protected override void PrepareForView() {
            // With a primary address the connection list is loaded, the primary row selected and
            // ConnectionAddress set from it; without one, ConnectionAddress keeps its current
            // value.
            if (primaryAddress!=null) {
                // Cleared first so that, if the list is missing, the field does not keep an
                // address from an earlier view.
                ConnectionAddress = string.Empty;
                if (ConnectionAddresses!=null) {
                    // Forced reread so the selection below matches freshly loaded rows.
                    ConnectionAddresses.ForceToReadObjects = true;
                    ConnectionAddresses.GetFullObjects();
                    ConnectionAddresses.ForceToReadObjects = false;

                    ConnectionAddresses.SelectedRows = new SpvConnectionAddress[]{ primaryAddress.GetObject() as SpvConnectionAddress };
                    // The handler is run directly instead of waiting for a selection event, so
                    // ConnectionAddress is set before the view is built.
                    ConnectionAddresses_SelectedRowsChanged (ConnectionAddresses, EventArgs.Empty);
                    SpvConnectionAddress adrr = primaryAddress.GetObject() as SpvConnectionAddress;
                    // Set again from the primary object because the handler skips wizard viewers;
                    // this line also covers that case.
                    ConnectionAddress = adrr.UnitAddress;
                }
            }            
            
            if (cameras != null) {
                cameras.ForceToReadObjects = true;
                cameras.GetFullObjects();
                cameras.ForceToReadObjects = false;
            }
            if (binaryInputs != null) {
                binaryInputs.ForceToReadObjects = true;
                binaryInputs.GetFullObjects();
                binaryInputs.ForceToReadObjects = false;
            }
            if (binaryOutputs!= null) {
                binaryOutputs.ForceToReadObjects = true;
                binaryOutputs.GetFullObjects();
                binaryOutputs.ForceToReadObjects = false;
            }
            // Built only once; later changes reach it through the UnitVersionStr and
            // StateUnitVersion setters.
            if (stateVersion == null) {
                this.stateVersion = new SpvTextWithImage();
                stateVersion.EnumType = typeof (SpvStateUnitVersion);
                stateVersion.Text = UnitVersionStr == null ? "" : UnitVersionStr;
                stateVersion.State = (int)StateUnitVersion;
            }
            // The sections are linked to this unit before base.PrepareForView so the view built
            // there can use them; their getters create them if needed.
            AnomalyList.Unit = this;
            DownloadVideoSection.Unit = this;
            UnitConfigurationList.Unit = this;
            TraceSection.Unit = this;

            // Base preparation runs last, after collections are loaded and the sections are wired.
            base.PrepareForView ();
        }

        
        /// <summary>
        /// When the viewer is closed by something other than the user while changes are pending,
        /// asks whether to save. Yes with an accept button present clicks it; any other case with
        /// an accept button present clicks the cancel button. User-initiated closes and clean
        /// objects are left alone.
        /// </summary>
        public override void QueryBeforeClose(DialogResult dialogResult, CancelEventArgs e, bool closeByUser) {
            if (!closeByUser && Dirty) {
                // Yes/No question with the localized text and title keys; the result decides which
                // button is clicked.
                DialogResult result = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextSpvSaveChanges", "!strMessageBoxTitleSpvSaveChanges", MessageBoxIcon.Question, MessageBoxButtons.YesNo, 5);
                // The Yes path checks that a first viewer exists before using it.
                if (result == DialogResult.Yes && Viewers.Count > 0 && Viewers[0] != null && ((FxObjectViewer) Viewers[0]).AcceptButton!=null) {
                    ((FxObjectViewer) Viewers[0]).AcceptButton.PerformClick();
                }else{
                    // This path tests the accept button but clicks the cancel button of the first
                    // viewer.
                    if(((FxObjectViewer) Viewers[0]).AcceptButton!=null){
                        ((FxObjectViewer) Viewers[0]).CancelButton.PerformClick();
                    }
                }
            }
        }
        
        [FxProperty(NoDB = true, NoUI = true)]
        public override bool IsEditClone {
            get {
                return base.IsEditClone;
            }
            // Becoming an edit clone hooks row delete, add and update on the connection address
            // list, so every change to the list re-runs ValidatePrimaryAddress;
            // connectionAddresses must be non-null at that moment.
            protected set {
                if (base.IsEditClone != value) {
                    base.IsEditClone = value;
                    if (value) {
                        // The field is used through its IFxMatrix interface to reach the row
                        // events.
                        IFxMatrix connectionAddressesCache = connectionAddresses;
                        connectionAddressesCache.RowDeleted += new FxRecordUpdatedEventHandler(ConnectionAddressesUpdated);
                        connectionAddressesCache.RowAdded += new FxRecordUpdatedEventHandler(ConnectionAddressesUpdated);
                        connectionAddressesCache.RowUpdated += new FxRecordUpdatedEventHandler(ConnectionAddressesUpdated);
                    }
                }
            }
        }
        
        private void ConnectionAddressesUpdated(object sender, FxRecordUpdatedEventArgs e) {
            // Keeps PrimaryAddress pointing at an existing address while rows are edited; the
            // returned exception is ignored here and surfaces again during Validate.
            ValidatePrimaryAddress();
        }
        
        public override void DefaultObjectAction() {
            // The default action on the unit is to connect through its panel, and does nothing
            // when no panel exists.
            if (ConnectionPanel != null) {
                ConnectionPanel.Connect();
            }
        }



        #endregion ======================================================================        
        #region FxObject External Interfase ==============================================
        #region Public Properties ========================================================
        


        /// <summary>
        /// Name-based getter used by the framework; find is set to false only in the default
        /// branch, and unknown names are passed on to the base class, which sets find itself.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find) {
            find = true;
            object result = null;
            switch(property) {
                case "Cameras":
                    result = Cameras;
                    break;
                case "BinaryInputs":
                    result = BinaryInputs;
                    break;
                case "BinaryOutputs":
                    result = BinaryOutputs;
                    break;
                case "ConnectionAddresses":
                    result = ConnectionAddresses;
                    break;
                case "PrimaryAddress":
                    result = PrimaryAddress;
                    break;
                case "Model":
                    result = Model;
                    break;
                case "UnitVersion":
                    result = UnitVersion;
                    break;
                case "VideoTour":
                    result = VideoTour;
                    break;
                case "DomeProtocol":
                    result = DomeProtocol;
                    break;
                case "SerialNum":
                    result = SerialNum;
                    break;
                case "Patrol":
                    result = Patrol;
                    break;
                case "StateText":
                    result = StateText;
                    break;
                case "UnitVersionStr":
                    result = UnitVersionStr;
                    break;
                case "StateUnitVersion":
                    result = StateUnitVersion;
                    break;
                case "LastTraceLogUpload":
                    result = LastTraceLogUpload;
                    break;
                case "DownloadVideo":
                    result = DownloadVideo;
                    break;
                case "InitDownload":
                    result = InitDownload;
                    break;
                case "EndDownload":
                    result = EndDownload;
                    break;
                case "RecentConfiguration":
                    result = RecentConfiguration;
                    break;
                case "OldConfiguration":
                    result = OldConfiguration;
                    break;
                case "LocalTemperature":
                    result = LocalTemperature;
                    break;
                case "MaxLocalTemperature":
                    result = MaxLocalTemperature;
                    break;
                case "MaxLocalTemperatureDate":
                    result = MaxLocalTemperatureDate;
                    break;
                case "UpgradeState":
                    result = UpgradeState;
                    break;
                case "StateVersion":
                    result = StateVersion;
                    break;
                case "DownloadVideoSection":
                    result = DownloadVideoSection;
                    break;
                case "LastTraceLogUploadUI":
                    result = LastTraceLogUploadUI;
                    break;
                case "TraceSection":
                    result = TraceSection;
                    break;
                case "UnitConfigurationList":
                    result = UnitConfigurationList;
                    break;
                case "WarningRecCamera":
                    result = this.WarningRecCamera;
                    break;
                case "RemoteTraces":
                    result = RemoteTraces;
                    break;
                case "RecentConfigurationFile":
                    result = RecentConfigurationFile;
                    break;
                case "OldConfigurationFile":
                    result = OldConfigurationFile;
                    break;
                case "UploadRecentConfiguration":
                    result = this.UploadRecentConfiguration;
                    break;
                case "UploadOldConfiguration":
                    result = this.UploadOldConfiguration;
                    break;
                case "SoundServerVersion":
                    result = this.SoundServerVersion;
                    break;
                case "SoundSIPPort":
                    result = this.SoundSIPPort;
                    break;
                default:
                    find = false;
                    break;
            }
            // Only names not handled above reach the base, so these cases take precedence over
            // base properties with the same name.
            if (!find) result = base.GetPropertyValue(property, ref find);
            return result;
        }

        /// <summary>
        /// Name-based setter going through the public setters, so their dirty marking, events and
        /// side effects (such as PrimaryAddress selecting its row) apply. Casts throw for a wrong
        /// type, and unboxing null for the value-type properties throws. Read-only names like
        /// StateVersion, TraceSection or LastTraceLogUploadUI are not handled here and fall through
        /// to the base.
        /// </summary>
        public override bool SetPropertyValue(string property, object value) {
            bool result = true;
            switch(property) {
                case "Cameras":
                    Cameras = (FxCollection) value;
                    break;
                case "BinaryInputs":
                    BinaryInputs = (FxCollection) value;
                    break;
                case "BinaryOutputs":
                    BinaryOutputs = (FxCollection) value;
                    break;
                case "ConnectionAddresses":
                    ConnectionAddresses = (FxCollection) value;
                    break;
                case "PrimaryAddress":
                    PrimaryAddress = (FxReference) value;
                    break;
                case "Model":
                    Model = (string) value;
                    break;
                case "UnitVersion":
                    UnitVersion = (Version) value;
                    break;
                case "VideoTour":
                    VideoTour = (FxReference) value;
                    break;
                case "DomeProtocol":
                    DomeProtocol = (string) value;
                    break;
                case "SerialNum":
                    SerialNum = (string) value;
                    break;
                case "UnitVersionStr":
                    UnitVersionStr = (string) value;
                    break;
                case "StateUnitVersion":
                    StateUnitVersion = (SpvStateUnitVersion) value;
                    break;
                case "LastTraceLogUpload":
                    LastTraceLogUpload = (DateTime) value;
                    break;
                case "DownloadVideo":
                    DownloadVideo = (SpvDownloadVideoState) value;
                    break;
                case "InitDownload":
                    InitDownload = (DateTime) value;
                    break;
                case "EndDownload":
                    EndDownload = (DateTime) value;
                    break;
                case "Patrol":
                    Patrol = (FxReference) value;
                    break;
                case "StateText":
                    StateText = (string) value;
                    break;
                case "RecentConfiguration":
                    RecentConfiguration = (DateTime) value;
                    break;
                case "OldConfiguration":
                    OldConfiguration = (DateTime) value;
                    break;
                case "LocalTemperature":
                    LocalTemperature = (FxReference) value;
                    break;
                case "MaxLocalTemperature":
                    MaxLocalTemperature = (FxReference) value;
                    break;
                case "MaxLocalTemperatureDate":
                    MaxLocalTemperatureDate = (DateTime) value;
                    break;
                case "UpgradeState":
                    UpgradeState = (SpvUpgradeState) value;
                    break;
                case "WarningRecCamera":
                    this.WarningRecCamera = (bool) value;
                    break;
                case "RemoteTraces":
                    RemoteTraces = (FxFile) value;
                    break;
                case "RecentConfigurationFile":
                    RecentConfigurationFile = (FxFile) value;
                    break;
                case "OldConfigurationFile":
                    OldConfigurationFile = (FxFile) value;
                    break;
                case "UploadRecentConfiguration":
                    this.UploadRecentConfiguration = (DateTime) value;
                    break;
                case "UploadOldConfiguration":
                    this.UploadOldConfiguration = (DateTime) value;
                    break;
                case "SoundServerVersion":
                    this.SoundServerVersion = (string) value;
                    break;
                case "SoundSIPPort":
                    this.SoundSIPPort = (int) value;
                    break;
                default:
                    result = false;
                    break;
            }
            // The base result is returned for unknown names, so false means no class in the chain
            // accepted the property.
            if (!result) result = base.SetPropertyValue(property, value);
            return result;
        }
        #endregion ======================================================================

        #endregion ======================================================================
        #region Encapsulations ===========================================================
        #region SpvSingleUnitConnectionPanel =============================================
        /// <summary>
        /// UI object grouping the connection commands of a unit: Configure, ExportVideo and
        /// Actualize, which all forward to the root object, plus an address panel. Their enabled
        /// state, visibility and captions are computed from the unit on each read, and the Changed
        /// events let the UI re-read them.
        /// </summary>
        [FxClass(UIClass = true)]
        public class SpvSingleUnitConnectionPanel : SpvVirtualUnit.SpvVirtualUnitConnectionPanel {
            private SpvSingleUnit parent;
            private SpvSingleUnitAddressPanel addressPanel;
            /// <summary>
            /// The address panel is created from the constructor argument before the parent field
            /// is set; both refer to the same unit.
            /// </summary>
            internal SpvSingleUnitConnectionPanel(SpvSingleUnit parent) : base(parent) {
                AddressPanel = new SpvSingleUnitAddressPanel(parent);
                this.parent = parent;
            }
            private SpvSingleUnit Parent {
                // Typed view of the base Parent; the methods here use the parent field instead.
                get { return (SpvSingleUnit) base.Parent; }
            }
            /// <summary>Address encapsulated list</summary>
            [FxProperty(NoDB = true, MaxPerRow=2, MinHeight = true)]
            public SpvSingleUnitAddressPanel AddressPanel {
                get { return addressPanel; }
                set { addressPanel = value; }
            }
            /// <summary>
            /// Starts enabled; only events raised from the setter report later changes.
            /// </summary>
            private bool addressPanelEnabled = true;
            /// <summary>Address encapsulated list enabled property</summary>
            [FxProperty(NoUI = true, NoDB = true)]
            public bool AddressPanelEnabled {
                get { return addressPanelEnabled; }
                set {
                    if (addressPanelEnabled != value) {
                        addressPanelEnabled = value;
                        if (AddressPanelEnabledChanged != null) AddressPanelEnabledChanged(this,EventArgs.Empty);
                    }
                }
            }
            public event EventHandler AddressPanelEnabledChanged;
            /// <summary>Root Configuration</summary>
            [FxAccessPermissions(FxAccessLevel.AllRead, typeof(SpvUnitsConfigurationPermission))]
            [FxCommand(LayoutAtEnd=true, Sites=FxCommandSites.Detail)]
            public void Configure () {
                ((SpvRoot)FxFramework.Framework.RootObject).Configure();
            }
            
            /// <summary>Root Configuration enabled property</summary>
            public bool ConfigureEnabled {
                // Enabled only for an administrator connection while no unit is connected
                // according to the root, so configuring is blocked during any live connection.
                get {
                    bool isActive = false;
                    if (parent.IsAdministratorConnection()) {
                        SpvRoot root = FxFramework.Framework.RootObject as SpvRoot;
                        isActive = !root.IsAnyUnitConnected();
                    }
                    return isActive;
                }
                // The assigned value is ignored; setting the property only raises
                // ConfigureEnabledChanged so the UI re-reads the getter.
                set {
                    if(ConfigureEnabledChanged!=null) ConfigureEnabledChanged(this,EventArgs.Empty);
                }
            }
            public event EventHandler ConfigureEnabledChanged;
            
            /// <summary>Root Configuration button caption</summary>
            [FxProperty(NoDB = true, NoUI = true)]
            public string ConfigureCaption {
                get {
                    return "!strMethodSpvRootConfigureCaption";
                }
            }
            /// <summary>Root Export Video</summary>
            [FxAccessPermissions(FxAccessLevel.AllRead, typeof(SpvExportRemoteVideoPermission))]
            [FxCommand(LayoutAtEnd=true, Sites=FxCommandSites.Detail)]
            public void ExportVideo () {
                ((SpvRoot)FxFramework.Framework.RootObject).ExportVideo();
            }
            
            #region Actualize
            /// <summary>Root Export Video enabled property</summary>
            public bool ExportVideoEnabled {
                get {
                    // Uses the same rule as ConfigureEnabled: administrator connection and no unit
                    // connected.
                    return this.ConfigureEnabled;
                }
                set {
                    if (ExportVideoEnabledChanged != null) ExportVideoEnabledChanged(this,EventArgs.Empty);
                }
            }
            public event EventHandler ExportVideoEnabledChanged;

            /// <summary>Root Actualize the Unit</summary>
            [FxAccessPermissions(FxAccessLevel.AllRead, typeof(SpvUpgradesPermission))]
            [FxCommand(LayoutAtEnd=true, Sites=FxCommandSites.Detail)]
            public void Actualize () {
                ((SpvRoot)FxFramework.Framework.RootObject).Actualize();
            }
            /// <summary>Root Actualize the button enabled property</summary>
            [FxProperty(NoUI = true, NoDB = true)]
            public bool ActualizeEnabled {
                get {
                    // Enabled only in DownloadUpgrade, HaveUpgrade, Waiting or Upgrading, on an
                    // administrator connection, and while no unit is connected. DownloadingUpgrade
                    // is not in the list, so the button shows its "downloading" caption but stays
                    // disabled.
                    bool result = (parent.UpgradeState == SpvUpgradeState.DownloadUpgrade
                                   || parent.UpgradeState == SpvUpgradeState.HaveUpgrade
                                   || parent.UpgradeState == SpvUpgradeState.Waiting
                                   || parent.UpgradeState == SpvUpgradeState.Upgrading)
                                   && parent.IsAdministratorConnection();
                    if (result) {
                        SpvRoot root = FxFramework.Framework.RootObject as SpvRoot;
                        result = !root.IsAnyUnitConnected();
                    }
                                
                    return result;
                }
            }
            public event EventHandler ActualizeEnabledChanged;
            /// <summary>Root Actualize the button visible property</summary>
            [FxProperty(NoUI = true, NoDB = true)]
            public bool ActualizeVisible {
                get {
                    // Hidden only when the firmware state is NoActualizable; every other value
                    // shows the button.
                    return !(parent.StateUnitVersion == SpvStateUnitVersion.NoActualizable);
                }
            }
            public event EventHandler ActualizeVisibleChanged;
            /// <summary>Root Actualize the button caption</summary>
            [FxProperty(NoDB = true, NoUI = true)]
            public string ActualizeCaption {
                get {
                    string result = "";
                    // Maps each upgrade state to a caption key; Unknown and any state not listed
                    // give an empty caption.
                    switch(parent.UpgradeState) {
                        case SpvUpgradeState.DownloadUpgrade:
                            result = "!strMethodSpvRootDownloadVersionCaption";
                            break;
                        case SpvUpgradeState.DownloadingUpgrade:
                            result = "!strMethodSpvRootDownloadingVersionCaption";
                            break;
                        case SpvUpgradeState.HaveUpgrade:
                            result = "!strMethodSpvRootActualizeCaption";
                            break;
                        case SpvUpgradeState.Upgrading:
                            result = "!strMethodSpvRootCancelUploadVersionCaption";
                            break;
                        case SpvUpgradeState.Waiting:
                            result = "!strMethodSpvRootWaitingNewVersionCaption";
                            break;
                        case SpvUpgradeState.Unknown:
                            break;
                    }     
                    return result;
                }
            }
            public event EventHandler ActualizeCaptionChanged;
            #endregion Actualize
            
            /// <summary>
            /// Raises the three Actualize events so the UI re-reads visibility, enabled state and
            /// caption, then assigns ConfigureEnabled, whose setter ignores the value and just
            /// raises ConfigureEnabledChanged.
            /// </summary>
            public void ActualizeButtons() {
                if(ActualizeVisibleChanged != null) ActualizeVisibleChanged(this, EventArgs.Empty);
                if (ActualizeEnabledChanged != null) ActualizeEnabledChanged(this, EventArgs.Empty);
                if (ActualizeCaptionChanged != null) ActualizeCaptionChanged(this, EventArgs.Empty);
                
                // The assigned value has no effect on the getter, which still also requires that
                // no unit is connected.
                this.ConfigureEnabled = parent.IsAdministratorConnection();
            }
            /// <summary>
            /// Buttons are refreshed before base preparation so the view starts with the current
            /// upgrade state.
            /// </summary>
            protected override void PrepareForView() {
                ActualizeButtons();
                base.PrepareForView();
            }
            /// <summary>Only used for not apear ValProv error wen use Rights inside of a FxFragmentCommand</summary>
            public override void Save(bool checkVersion) {}
        
        
            ///<summary>Just For Collect Commands</summary>
            public override void FirePropertiesEvent () {
                // Raises every Changed event of the panel, then the base ones, so all command
                // states are re-read in one pass.
                if(ActualizeVisibleChanged != null) ActualizeVisibleChanged(this, EventArgs.Empty);
                if (ActualizeEnabledChanged != null) ActualizeEnabledChanged(this, EventArgs.Empty);
                if (ActualizeCaptionChanged != null) ActualizeCaptionChanged(this, EventArgs.Empty);
                if (AddressPanelEnabledChanged != null) AddressPanelEnabledChanged(this, EventArgs.Empty);
                if (ConfigureEnabledChanged != null) ConfigureEnabledChanged(this, EventArgs.Empty);
                if (ExportVideoEnabledChanged != null) ExportVideoEnabledChanged(this, EventArgs.Empty);
                base.FirePropertiesEvent ();
            }
            
            
        }
        #endregion SpvSingleUnitConnectionPanel ==========================================
        #region SpvSingleUnitAddressPanel ================================================
        /// <summary>
        /// UI wrapper around the unit's address list: both properties read and write the unit
        /// directly, and the events forward subscriptions to the unit's own events, so the panel
        /// keeps no copy of its own.
        /// </summary>
        [FxClass (UIClass = true)]
        public class SpvSingleUnitAddressPanel : FxObject {
            private SpvSingleUnit unit;
            public SpvSingleUnitAddressPanel (SpvSingleUnit unit) {
                this.unit = unit;
            }
            [FxProperty (NoDB = true, Wrapper=FxPropertyWrapperStyle.IFxFragmentEditor, MinHeight = true)]
            public FxCollection ConnectionAddresses {
                get {
                    // Get and set go straight to the unit, so setting here moves the unit's
                    // selection handlers as the unit's setter does.
                    return unit.ConnectionAddresses;
                }
                set {
                    unit.ConnectionAddresses = value;
                }
            }

            public event EventHandler ConnectionAddressesChanged {
                // Subscribers are attached to the unit's event itself, so they are notified when
                // the unit replaces its collection.
                add {unit.ConnectionAddressesChanged += value;}
                remove {unit.ConnectionAddressesChanged -= value;}
            }

            [FxProperty (NoDB = true, EditInViewers=true)]
            public string ConnectionAddress {
                get {
                    return unit.ConnectionAddress;
                }
                set {
                    unit.ConnectionAddress = value;
                }
            }
            public event EventHandler ConnectionAddressChanged {
                add {unit.ConnectionAddressChanged += value;}
                remove {unit.ConnectionAddressChanged -= value;}
            }

            /// <summary>
            /// Does nothing, so saving the panel never writes the unit; the unit is saved through
            /// its own Save.
            /// </summary>
            public override void Save(bool checkVersion) {
                //do nothing
            }
        }
        #endregion SpvSingleUnitAddressPanel =============================================
        #endregion Encapsulations ========================================================
    }
}
