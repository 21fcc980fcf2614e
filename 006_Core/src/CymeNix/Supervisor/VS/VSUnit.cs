/*
 * Defines the supervisor's record for one video-surveillance unit. It holds the unit's recording
 * hardware state (disk, video quality, ports, custody key, clock offset) and its remote access
 * password, and it describes how those values are stored, shown and validated through framework
 * attributes and overrides of SpvSingleUnit. Stored values persist through the serialization
 * constructor and GetObjectData, and reach the framework by name through GetPropertyValue and
 * SetPropertyValue. PrepareForView must run before the unit is shown: it decrypts the password and
 * creates the FreeDisk and Desfase display objects, which the DiskFull, DiskFreePercent and
 * TimeDifference setters then keep current. The nested SpvExportUnitAndPrint classes turn one unit
 * into a flat list of labelled lines that can be written to a text file or printed across pages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CymeNix.Framework;
using CymeNix.Framework.Objects;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.VS.Xml;
using System.Drawing.Printing;
using CymeNix.Framework.WinUI;
using System.Windows.Forms;
using System.IO;
using CymeNix.Framework.UI;
using System.Drawing;
using System.Runtime.Serialization;
using System.Reflection;
using CymeNix.Framework.Reflection;
using CymeNix.Supervisor.Security;
using CymeNix.Framework.Security;
using System.Configuration;

namespace CymeNix.Supervisor.VS
{
    /// <summary>
    /// Unit type stored in the VSUnits table. It also provides an info object through
    /// IInfoProvider. Most hardware properties follow the same pattern: a backing field, a Changed
    /// event, and a setter that acts only when the value really differs, marks the object dirty and
    /// then raises the event.
    /// </summary>
    [Serializable]
    [FxClass(FormWidth=800, TableName="VSUnits", CanFilter=true, ConfirmDeletion=true, EscToCancel=true, ColumnNumber=2)]
    public class VSUnit : SpvSingleUnit, IInfoProvider
    {
        /// <summary>
        /// Parameterless constructor. Every field keeps its initializer default, so both video
        /// qualities start at medium, the password type is Administrator and the disk and custody
        /// states are No.
        /// </summary>
        public VSUnit()
        {
        }

        /// <summary>
        /// Deserialization constructor. The base class restores the inherited state first, then
        /// each field this class adds is read back under the same key that GetObjectData writes.
        /// GetValue throws SerializationException if a key is absent, so keys must not be renamed
        /// on only one side.
        /// </summary>
        public VSUnit(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // A null info skips every read below, but AfterSerializeConstructor is still called,
            // so the object ends up with its field defaults.
            if (info != null)
            {
                // These assignments go through the public setters. Any value that differs from its
                // default therefore calls SetDirty and raises the matching Changed event while the
                // object is still being rebuilt.
                DiskCapacity = (int)info.GetValue("DiskCapacity", typeof(int));
                DiskFreePercent = (float)info.GetValue("DiskFreePercent", typeof(float));
                Customization = info.GetValue("Customization", typeof(string)) as string;
                LiveVideoQuality = (VSVideoQualityRange)info.GetValue("LiveVideoQuality", typeof(VSVideoQualityRange));
                HttpPort = (short)info.GetValue("HttpPort", typeof(short));
                TimeOffset = (int)info.GetValue("TimeOffset", typeof(int));
                RtspPort = (short)info.GetValue("RtspPort", typeof(short));
                RemotePassword = info.GetValue("RemotePassword", typeof(string)) as string;
                PasswordType = (VSPasswordType)info.GetValue("PasswordType", typeof(VSPasswordType));
                CustodyKeyState = (VSCustodyKeyStateValues)info.GetValue("CustodyKeyState", typeof(VSCustodyKeyStateValues));
                DiskFail = (VSDiskFailValues)info.GetValue("DiskFail", typeof(VSDiskFailValues));
                DiskFull = (VSDiskFullValues)info.GetValue("DiskFull", typeof(VSDiskFullValues));
                RecordedVideoQuality = (VSVideoQualityRange)info.GetValue("RecordedVideoQuality", typeof(VSVideoQualityRange));
                // The temperature references are read with "as", so a stored value of another type
                // becomes null rather than throwing.
                LocalTemperature = info.GetValue("LocalTemperature", typeof(FxReference)) as FxReference;
                MaxLocalTemperature = info.GetValue("MaxLocalTemperature", typeof(FxReference)) as FxReference;
                MaxLocalTemperatureDate = (DateTime)info.GetValue("MaxLocalTemperatureDate", typeof(DateTime));
                TimeDifference = (int)info.GetValue("TimeDifference", typeof(int));
                LastCamerasInfoUpload = (DateTime)info.GetValue("LastCamerasInfoUpload", typeof(DateTime));
                WarningTimeDifference = (bool)info.GetValue("WarningTimeDifference", typeof(bool));
                ManyTimeNoRec = (bool)info.GetValue("ManyTimeNoRec", typeof(bool));
                NoEnoughRecDays = (bool)info.GetValue("NoEnoughRecDays", typeof(bool));
                // The encrypted password is applied only when present. An absent or null blob
                // leaves remotePasswordEncrypted at null, and GetRemotePassword then has nothing
                // to decrypt.
                byte[] encrypted = info.GetValue("RemotePasswordEncrypted", typeof(byte[])) as byte[];
                if (encrypted != null)
                    RemotePasswordEncrypted = encrypted;
            }
            // Runs after every field has been restored, with this concrete type, so the
            // framework's post-deserialization hook sees a fully populated unit.
            AfterSerializeConstructor(info, typeof(VSUnit));
        }

        /// <summary>
        /// Counterpart of the serialization constructor. The base data is written first, then each
        /// added field under the key name that the constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DiskCapacity", DiskCapacity, typeof(int));
            info.AddValue("DiskFreePercent", DiskFreePercent, typeof(float));
            info.AddValue("Customization", Customization, typeof(string));
            info.AddValue("LiveVideoQuality", LiveVideoQuality, typeof(VSVideoQualityRange));
            info.AddValue("HttpPort", HttpPort, typeof(short));
            info.AddValue("TimeOffset", TimeOffset, typeof(int));
            info.AddValue("RtspPort", RtspPort, typeof(short));
            info.AddValue("RemotePassword", RemotePassword, typeof(string));
            info.AddValue("PasswordType", PasswordType, typeof(VSPasswordType));
            info.AddValue("CustodyKeyState", CustodyKeyState, typeof(VSCustodyKeyStateValues));
            info.AddValue("DiskFail", DiskFail, typeof(VSDiskFailValues));
            info.AddValue("DiskFull", DiskFull, typeof(VSDiskFullValues));
            info.AddValue("RecordedVideoQuality", RecordedVideoQuality, typeof(VSVideoQualityRange));
            info.AddValue("TimeDifference", TimeDifference, typeof(int));
            info.AddValue("LastCamerasInfoUpload", LastCamerasInfoUpload, typeof(DateTime));
            info.AddValue("WarningTimeDifference", WarningTimeDifference, typeof(bool));
            info.AddValue("ManyTimeNoRec", ManyTimeNoRec, typeof(bool));
            info.AddValue("NoEnoughRecDays", NoEnoughRecDays, typeof(bool));
            // Both the plain and the encrypted password are written, so a deserialized unit keeps
            // the ciphertext and can still decrypt it later through GetRemotePassword.
            info.AddValue("RemotePasswordEncrypted", RemotePasswordEncrypted, typeof(byte[]));
        }

        /// <summary>
        /// Overrides Name only to change its framework attributes (sorted, length 100, edit site
        /// only, no validation required). Reading and writing go straight to the base property.
        /// </summary>
        [FxProperty(Sort = true, Length = 100, Label = "!strPropertyFxDBObjectNameLabel", Sites = FxPropertySites.Edit)]
        [ SpvFieldInfo(ValidationRequired=false, DescriptionName="!strPropertyFxDBObjectNameLabel") ]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
            }
        }

        /// <summary>
        /// Disk capacity as reported for the unit. It is shown in the hardware section and is
        /// written into the export and print text.
        /// </summary>
        private int diskCapacity = 0;
        public event EventHandler DiskCapacityChanged;
        [FxProperty(SortNumber = 5, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3)]
        [SpvFieldInfo(ValidationRequired=false, DescriptionName="!strPropertyVSUnitDiskCapacityLabel") ]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        public int DiskCapacity
        {
            get { return diskCapacity; }
            set
            {
                // Equal values return early, so assigning the same capacity neither marks the unit
                // dirty nor raises DiskCapacityChanged.
                if (diskCapacity != value)
                {
                    diskCapacity = value;
                    SetDirty();
                    if (this.DiskCapacityChanged != null)
                        this.DiskCapacityChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Free disk space as a percentage. It is hidden from the UI (NoUI) and surfaces instead as
        /// the text of the FreeDisk display object.
        /// </summary>
        private float diskFreePercent = 0;
        public event EventHandler DiskFreePercentChanged;
        [FxProperty(NoUI=true)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        public float DiskFreePercent
        {
            get { return diskFreePercent; }
            set
            {
                if (diskFreePercent != value)
                {
                    diskFreePercent = value;
                    SetDirty();
                    // Refreshes the FreeDisk text before DiskFreePercentChanged fires, so
                    // listeners already see the new figure. Before PrepareForView has created
                    // FreeDisk, this call does nothing.
                    RecalculateFreeDiskProperty();
                    if (this.DiskFreePercentChanged != null)
                        this.DiskFreePercentChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Free-text customization value of the unit, shown in the hardware section and included in
        /// the export lines.
        /// </summary>
        private string customization;
        public event EventHandler CustomizationChanged;
        [FxProperty(SortNumber = 9, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3)]
        [SpvFieldInfo(ValidationRequired=false, DescriptionName="!strPropertyVSUnitCustomizationLabel") ]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        public string Customization
        {
            get { return customization; }
            set
            {
                if (customization != value)
                {
                    customization = value;
                    SetDirty();
                    if (this.CustomizationChanged != null)
                        this.CustomizationChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Live video quality, medium by default. The export text shows it through the enum's
        /// localized value label.
        /// </summary>
        private VSVideoQualityRange liveVideoQuality = VSVideoQualityRange.medium;
        public event EventHandler LiveVideoQualityChanged;
        [FxProperty(SortNumber = 1, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        public VSVideoQualityRange LiveVideoQuality
        {
            get { return liveVideoQuality; }
            set
            {
                if (liveVideoQuality != value)
                {
                    liveVideoQuality = value;
                    SetDirty();
                    if (this.LiveVideoQualityChanged != null)
                        this.LiveVideoQualityChanged(this, EventArgs.Empty);
                }
            }
        }

        private VSVideoQualityRange recordedVideoQuality = VSVideoQualityRange.medium;
        public event EventHandler RecordedVideoQualityChanged;
        /// <summary>
        /// Recorded video quality. DBNullValue = medium tells the framework how to treat a database
        /// null for this column, matching the field default.
        /// </summary>
        [FxProperty(SortNumber = 4, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3, DBNullValue = VSVideoQualityRange.medium)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        public VSVideoQualityRange RecordedVideoQuality
        {
            get { return recordedVideoQuality; }
            set
            {
                if (recordedVideoQuality != value)
                {
                    recordedVideoQuality = value;
                    SetDirty();
                    if (this.RecordedVideoQualityChanged != null)
                        this.RecordedVideoQualityChanged(this, EventArgs.Empty);
                }
            }
        }
        
        /// <summary>
        /// HTTP port of the unit. GetHttpPort returns it for the base class. As a short it holds
        /// values from -32768 to 32767.
        /// </summary>
        private short httpPort;
        public event EventHandler HttpPortChanged;
        [FxProperty(SortNumber = 15, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3, Width=203)]
        [SpvFieldInfo(DescriptionName="!strPropertyVSUnitHttpPortLabel") ]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        public short HttpPort
        {
            get { return httpPort; }
            set
            {
                if (httpPort != value)
                {
                    httpPort = value;
                    SetDirty();
                    if (this.HttpPortChanged != null)
                        this.HttpPortChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Clock offset in seconds. RemoteDateTime reads it through TimeSpan.FromSeconds and stores
        /// it in multiples of three. It is hidden from the UI.
        /// </summary>
        private int timeOffset = 0;
        public event EventHandler TimeOffsetChanged;
        [FxProperty(NoUI = true)]
        [SpvFieldInfo(ValidationRequired = false, DescriptionName = "!strPropertyVSUnitDesfaseLabel")]
        public int TimeOffset
        {
            get { return timeOffset; }
            set
            {
                if (timeOffset != value)
                {
                    timeOffset = value;
                    SetDirty();
                    if (this.TimeOffsetChanged != null)
                        this.TimeOffsetChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Not stored (NoDB) and not shown. It is the unit's clock, computed as the local clock
		/// plus TimeOffset.
		/// </summary>
		[FxProperty(NoUI = true, NoDB=true)]
		public DateTime RemoteDateTime
		{
			get
			{
				// Example: a TimeOffset of -90 gives the local time minus 1 minute 30 seconds.
				TimeSpan ts = TimeSpan.FromSeconds(this.timeOffset);
				return DateTime.Now + ts;
			}
			set
			{
				TimeSpan ts = value - DateTime.Now;
				// The offset is rounded to the nearest multiple of 3 seconds. Example: a remote
				// clock 10 s ahead gives 10/3 = 3.33, rounded to 3, stored as 9. Math.Round uses
				// round-half-to-even, so 7.5 s gives 2.5, which rounds to 2, stored as 6.
				TimeOffset = 3 * (int) (Math.Round(ts.TotalSeconds / 3, 0));
			}
		}

		/// <summary>
		/// RTSP port of the unit, shown in the hardware section and included in the export lines.
		/// </summary>
		private short rtspPort = 0;
		public event EventHandler RtspPortChanged;
		[FxProperty(SortNumber = 12, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3)]
		[SpvFieldInfo(DescriptionName="!strPropertyVSUnitRtspPortLabel") ]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
		public short RtspPort
		{
			get { return rtspPort; }
			set
			{
				if (rtspPort != value)
				{
					rtspPort = value;
					SetDirty();
					if (this.RtspPortChanged != null)
						this.RtspPortChanged(this, EventArgs.Empty);
				}
			}
		}

        /// <summary>
        /// Edit-only object wrapper for password editing. It is not stored and is created fresh in
        /// PrepareForView. The setter does not mark the unit dirty.
        /// </summary>
        private VSPassword vSPassword = null;
        [FxProperty(NoDB = true, Section = "", Sites = FxPropertySites.Edit, HideAcceptCancelButtons = true, Wrapper = FxPropertyWrapperStyle.Object)]
        public VSPassword VSPassword
        {
            get { return vSPassword; }
            set { vSPassword = value; }
        }

		/// <summary>
		/// Plain-text remote password. Its Encrypted attribute tells the framework to handle the
		/// stored value encrypted. It is hidden from the UI and compared with ConfirmRemotePassword
		/// in Validate.
		/// </summary>
		string remotePassword = null;
		public event EventHandler RemotePasswordChanged;
		[FxProperty(NoUI = true, Encrypted=true)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
		[SpvFieldInfo(ValidationRequired = false, DescriptionName = "!strPropertyVSPasswordPasswordLabel")]
		public string RemotePassword
		{
			get
			{
				// Only on an edit clone, an empty plain password is filled on first read by
				// decrypting RemotePasswordEncrypted. Outside edit clones the getter returns the
				// field as it is, possibly null.
				if (IsEditClone)
					if (remotePassword == null || remotePassword.Equals(""))
						remotePassword = GetRemotePassword();
				return remotePassword;
			}
			set
			{ 
				// A changed value marks the unit dirty and raises RemotePasswordChanged.
				// ConfirmRemotePassword is not updated here, so a new password fails Validate
				// until the confirmation matches it.
				if (remotePassword != value)
				{
					remotePassword = value;
					SetDirty();
					if (this.RemotePasswordChanged != null)
						this.RemotePasswordChanged(this, EventArgs.Empty);
				}
			}
        }

        /// <summary>
        /// Returns the plain password, decrypting the encrypted bytes only when the plain field is
        /// null or empty and the byte array is non-empty. The result is cached in remotePassword,
        /// so decryption happens at most once until the field is cleared.
        /// </summary>
        public override string GetRemotePassword()
        {
            if ((remotePassword == null || remotePassword.Equals("")) &&
                remotePasswordEncrypted != null && remotePasswordEncrypted.Length > 0)
            {
                // The decrypted object is taken with "as string", so a non-string result leaves
                // remotePassword null.
                remotePassword = FxFramework.Framework.Encrypter.Decrypt(remotePasswordEncrypted) as string;
            }
            return remotePassword;
        }

        /// <summary>
        /// Encrypted form of the remote password. It is not a database column (NoDB) but is carried
        /// into clones (Cloned) and through serialization. The setter neither marks the unit dirty
        /// nor raises an event.
        /// </summary>
        private byte[] remotePasswordEncrypted = null;
		[FxProperty(NoUI = true, NoDB=true, Cloned=true)]
		[SpvFieldInfo(ValidationRequired=false, DescriptionName="!strPropertyVSPasswordPasswordLabel") ]
		public byte[] RemotePasswordEncrypted
		{
			get { return remotePasswordEncrypted; }
			set { remotePasswordEncrypted = value; }
        }

        /// <summary>
        /// Confirmation copy of the password. It is not stored, and Validate compares it with
        /// RemotePassword. AfterRead and PrepareForView seed it with the current password so an
        /// unedited unit validates.
        /// </summary>
        string confirmRemotePassword = null;
        [FxProperty(NoUI = true, NoDB = true, Cloned = true, Encrypted=true)]
        [SpvFieldInfo(ValidationRequired = false, DescriptionName = "!strPropertyVSPasswordConfirmRemotePasswordLabel")]
        public string ConfirmRemotePassword
        {
            get { return confirmRemotePassword; }
            set
            {
                // The comparison guards the assignment only. There is no dirty flag or event,
                // because the value is never persisted.
                if ( confirmRemotePassword != value )
                {
                    confirmRemotePassword = value;
                }
            }
        }

        /// <summary>
        /// Account type used to connect to the unit, Administrator by default. It drives
        /// GetConnectionLevel, GetConnectionUser and the Is…Connection checks.
        /// </summary>
        private VSPasswordType passwordType = VSPasswordType.Administrator;
        public event EventHandler PasswordTypeChanged;
        [FxProperty(NoUI = true)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
		[SpvFieldInfo(ValidationRequired=false, DescriptionName="!strPropertyVSPasswordPasswordTypeLabel") ]
        public VSPasswordType PasswordType
        {
            get { return passwordType; }
            set
            {
                if (passwordType != value)
                {
                    passwordType = value;
                    SetDirty();
                    if (this.PasswordTypeChanged != null)
                        this.PasswordTypeChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// After loading, the confirmation is set to the loaded plain password so that Validate
        /// does not report a mismatch on a unit that was never edited. The base AfterRead runs
        /// afterwards.
        /// </summary>
        public override void AfterRead()
        {
            ConfirmRemotePassword = remotePassword;
            base.AfterRead();
        }

        /// <summary>
        /// Password checks run only when base validation passes, so a base error is returned
        /// unchanged. A mismatch is reported before emptiness. Example: "abc" against null is
        /// reported as different, while two nulls count as equal and are reported as empty.
        /// </summary>
        public override FxException Validate(bool throwException)
        {
            FxException fxe = base.Validate( throwException );

            if (fxe == null)
            {
                if (remotePassword != confirmRemotePassword)
                {
                    fxe = new FxException("!strExceptionDifferentPassword");
                }
                else if ( (string.IsNullOrEmpty(remotePassword)) || (string.IsNullOrEmpty(confirmRemotePassword)) )
                {
                    // Reached only when both values are equal, so this catches the case where both
                    // are null or both are empty.
                    fxe = new FxException("!strExceptionEmptyPassword");
                }

                // The exception is thrown only when the caller asked for it. Otherwise it is
                // returned and the caller decides.
                if (throwException && fxe != null)
                    throw fxe;
            }
            return fxe;
        }
        

        /// <summary>
        /// Custody key state of the unit. Yes adds a custody-key entry to the warning/fail detail
        /// text in CalculateUnitDetailState.
        /// </summary>
        private VSCustodyKeyStateValues custodyKeyState = VSCustodyKeyStateValues.No;
        public event EventHandler CustodyKeyStateChanged;
		[FxProperty(SortNumber = 11, Section = "!strSectionSpvUnitHardware", MaxPerRow = 3)]
		[SpvFieldInfo(DescriptionName="!strPropertyVSUnitCustodyKeyStateLabel") ]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        public VSCustodyKeyStateValues CustodyKeyState
        {
            get { return custodyKeyState; }
            set
            {
                if (custodyKeyState != value)
                {
                    custodyKeyState = value;
                    SetDirty();
                    if (this.CustodyKeyStateChanged != null)
                        this.CustodyKeyStateChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Disk failure state. Fail feeds IsDiskFail and the fail detail text, Anomaly feeds
        /// IsDiskAnomaly and the warning detail text.
        /// </summary>
        private VSDiskFailValues diskFail = VSDiskFailValues.No;
        public event EventHandler DiskFailChanged;
        [FxProperty(SortNumber = 2, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3)]
        [SpvFieldInfo(ValidationRequired=false, DescriptionName="!strPropertyVSUnitDiskFailLabel") ]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        public VSDiskFailValues DiskFail
        {
            get { return diskFail; }
            set
            {
                if (diskFail != value)
                {
                    diskFail = value;
                    SetDirty();
                    if (this.DiskFailChanged != null)
                        this.DiskFailChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Disk-full state. It is hidden in the UI and surfaces through the state image of
        /// FreeDisk. IsDiskFull is true only for Yes.
        /// </summary>
        private VSDiskFullValues diskFull = VSDiskFullValues.No;
        public event EventHandler DiskFullChanged;
        [FxProperty(NoUI=true)]
        [SpvFieldInfo(ValidationRequired=false, DescriptionName="") ]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        public VSDiskFullValues DiskFull
        {
            get { return diskFull; }
            set
            {
                if (diskFull != value)
                {
                    diskFull = value;
                    // Refreshes the FreeDisk image state from the new value before SetDirty and
                    // the DiskFullChanged event.
                    RecalculateFreeDiskProperty();
                    SetDirty();
                    if (this.DiskFullChanged != null)
                        this.DiskFullChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Display-only composite of text and image for the disk. It is not stored and is created
        /// in PrepareForView. The setter compares by reference and never marks the unit dirty.
        /// </summary>
        SpvTextWithImage freeDisk = null;
        public event EventHandler FreeDiskChanged;
        [FxProperty(SortNumber = 8, Section = "!strSectionSpvUnitHardware", MaxPerRow = 3, NoDB = true)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        [SpvFieldInfo(ValidationRequired = false, DescriptionName = "!strPropertyVSUnitDiskFullLabel")]
        public SpvTextWithImage FreeDisk
        {
            get { return freeDisk; }
            set
            {
                if (!ReferenceEquals(freeDisk, value))
                {
                    freeDisk = value;
                    if (this.FreeDiskChanged != null)
                        this.FreeDiskChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Copies the disk state into the FreeDisk display. It does nothing until PrepareForView
        /// has created that object.
        /// </summary>
        private void RecalculateFreeDiskProperty()
        {
            if (freeDisk != null)
            {
                // The image state is the numeric value of the VSDiskFullValues member. FreeDisk's
                // EnumType, set in PrepareForView, links that number back to the enum.
                freeDisk.State = (int)diskFull;
                // The percentage is truncated toward zero, not rounded. Example: 37.8 becomes
                // "37".
                freeDisk.Text = ((int)this.diskFreePercent).ToString();
            }
        }
        
        /// <summary>
        /// Clock difference of the unit. Desfase shows it with a minutes label, and it is marked
        /// Bad when its absolute value exceeds the session or server threshold. A database null
        /// maps to 0.
        /// </summary>
        private int timeDifference = 0;
        public event EventHandler TimeDifferenceChanged;
        [FxProperty(NoUI = true, DBNullValue = 0)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        [SpvFieldInfo(DescriptionName="!strPropertyVSUnitDesfaseLabel") ]
        public int TimeDifference
        {
            get { return timeDifference; }
            set
            {
                if (timeDifference != value)
                {
                    timeDifference = value;
                    // Recomputes Desfase from the new value before the unit is marked dirty and
                    // TimeDifferenceChanged is raised.
                    RecalculateTimeDifference();
                    SetDirty();
                    if (this.TimeDifferenceChanged != null)
                        this.TimeDifferenceChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Display-only text and image for the clock difference. It is not stored, is created in
        /// PrepareForView, and is compared by reference with no dirty flag.
        /// </summary>
        SpvTextWithImage desfase = null;
        public event EventHandler DesfaseChanged;
        [FxProperty(SortNumber = 14, Section = "!strSectionSpvUnitHardware", Length = 50, MaxPerRow = 3, NoDB=true)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write, new Type[] { })]
        [SpvFieldInfo(DescriptionName="!strPropertyVSUnitDesfaseLabel") ]
        public CymeNix.Supervisor.UI.SpvTextWithImage Desfase
        {
            get { return desfase; }
            set
            {
                if (!ReferenceEquals(desfase, value))
                {
                    desfase = value;
                    if (this.DesfaseChanged != null)
                        this.DesfaseChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Sets the Desfase image to Ok or Bad and its text to the difference followed by the
        /// localized minutes word. It does nothing until Desfase exists.
        /// </summary>
        private void RecalculateTimeDifference()
        {
            if (desfase != null)
            {
                // Threshold used when the client has no SpvSessionCommonData. On the server the
                // value always comes from SpvServer instead.
                int minDiff = 5;
                if (FxFramework.IsClient)
				{
					SpvSessionCommonData data = FxFramework.Client.SessionCommonData as SpvSessionCommonData;
                    if (data != null)
                    minDiff = data.TimeDifference;
				}
				else
					minDiff = ((SpvServer)FxFramework.Server).TimeDifference;

                VSTimeDifferenceValues state = VSTimeDifferenceValues.Ok;
                // The comparison is strict and uses the absolute value. Example: with a threshold
                // of 5, differences of 5 and -5 stay Ok, while -7 is Bad.
                if (Math.Abs(TimeDifference) > minDiff)
                    state = VSTimeDifferenceValues.Bad;

                desfase.State = (int)state;
                // Example: a TimeDifference of -7 displays "-7" followed by a space and the
                // localized minutes string.
                this.desfase.Text = TimeDifference.ToString() + " " + FxFramework.Framework.Translator.GetLocalizedString("!strMessageMinutes");
            }
        }

        /// <summary>
        /// Each call returns a new VSUnitInfoObject wrapping this unit. This is the IInfoProvider
        /// contract.
        /// </summary>
        public FxObject GetInfoObject()
		{
			return new VSUnitInfoObject(this);
        }

        #region Propiedades legacy

        /// <summary>
        /// The legacy location properties are overridden only to re-attribute them: they appear in
        /// grid, filter, view and print sites with length 50, and reading and writing pass straight
        /// to the base class.
        /// </summary>
        [FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, Sites = FxPropertySites.Grid | FxPropertySites.Filter | FxPropertySites.View | FxPropertySites.Print, MaxPerRow = 3)]
        [SpvFieldInfo(DescriptionName = "!strPropertySpvVirtualUnitAddressLabel")]
        public override string Address
        {
            get
            {
                return base.Address;
            }
            set
            {
                base.Address = value;
            }
        }
        /// <summary>
        /// Same attribute-only override as Address, for City.
        /// </summary>
        [FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, Sites = FxPropertySites.Grid | FxPropertySites.Filter | FxPropertySites.View | FxPropertySites.Print, MaxPerRow = 3)]
        [SpvFieldInfo(DescriptionName = "!strPropertySpvVirtualUnitCityLabel")]
        public override string City
        {
            get { return base.City; }
            set { base.City = value; }
        }
        /// <summary>
        /// Same attribute-only override as Address, for Region.
        /// </summary>
        [FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, Sites = FxPropertySites.Grid | FxPropertySites.Filter | FxPropertySites.View | FxPropertySites.Print, MaxPerRow = 3)]
        [SpvFieldInfo(DescriptionName = "!strPropertySpvVirtualUnitRegionLabel")]
        public override string Region
        {
            get { return base.Region; }
            set { base.Region = value; }
        }
        /// <summary>
        /// Same attribute-only override as Address, for Country.
        /// </summary>
        [FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, Sites = FxPropertySites.Grid | FxPropertySites.Filter | FxPropertySites.View | FxPropertySites.Print, MaxPerRow = 3)]
        [SpvFieldInfo(DescriptionName = "!strPropertySpvVirtualUnitCountryLabel")]
        public override string Country
        {
            get { return base.Country; }
            set { base.Country = value; }
        }
        /// <summary>
        /// Same attribute-only override as Address, for ZipCode.
        /// </summary>
        [FxProperty(Section = "!strSectionSpvUnitLocation", Length = 50, Sites = FxPropertySites.Grid | FxPropertySites.Filter | FxPropertySites.View | FxPropertySites.Print, MaxPerRow = 3)]
        [SpvFieldInfo(DescriptionName = "!strPropertySpvVirtualUnitZipCodeLabel")]
        public override string ZipCode
        {
            get { return base.ZipCode; }
            set { base.ZipCode = value; }
        }

        #endregion //Propiedades legacy

        #region Panel de generador y eventos

        /// <summary>
        /// The four Type overrides tell the base unit which concrete connection, camera, input and
        /// output classes belong to this kind of unit. None of them is stored or shown.
        /// </summary>
        [FxProperty(NoDB = true, NoUI = true)]
        public override Type ConnectionType
        {
            get
            {
                return typeof(VSConnection);
            }
        }

        [FxProperty(NoDB = true, NoUI = true)]
        public override Type CameraType
        {
            get
            {
                return typeof(VSCamera);
            }
        }

        [FxProperty(NoDB = true, NoUI = true)]
        public override Type InputType
        {
            get
            {
                return typeof(VSInput);
            }
        }

        [FxProperty(NoDB = true, NoUI = true)]
        public override Type OutputType
        {
            get
            {
                return typeof(VSOutput);
            }
        }

        #endregion //Panel de generador y eventos

        /// <summary>
        /// Builds the text in UnitDetailState from newState. Three states map to a single localized
        /// message. Warning and fail states build a comma-joined list of causes. Any other newState
        /// leaves UnitDetailState as it was.
        /// </summary>
        public override void CalculateUnitDetailState(SpvUnitStates newState, SpvUnitStates stateToPut)
        {
            string stateText = "";
            switch (newState)
            {
                case SpvUnitStates.live:
                    base.UnitDetailState = FxFramework.Framework.Translator.GetLocalizedString("!strUnitDetailStateOk");
                    break;
                case SpvUnitStates.unknow:
                    base.UnitDetailState = FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvCustomWarningItemUnknowState");
                    break;
                case SpvUnitStates.lastConnectionFail:
                    base.UnitDetailState = FxFramework.Framework.Translator.GetLocalizedString("!strEnumSpvCustomWarningItemLastConnectionFail");
                    break;
                // The fail state shares the warning branch and adds two fail-only causes first.
                // Example: fail with DiskFail = Fail and CustodyKeyState = Yes yields the
                // disk-fail key and the custody-key key joined by AddStrWithComas.
                case SpvUnitStates.warning:
                case SpvUnitStates.fail:
                    stateText = "";
                    // The fail-only checks are disk failure and WarningRecCamera. A plain warning
                    // never lists them.
                    if (newState == SpvUnitStates.fail)
                    {
                        if (this.DiskFail == VSDiskFailValues.Fail)
                            stateText = FxStringOperation.AddStrWithComas(stateText, "!strUnitDetailStateFailDisk");

                        if (this.WarningRecCamera)
                            stateText = FxStringOperation.AddStrWithComas(stateText, "!strUnitDetailStateFailSignalLost");
                    }

                    // From here on the checks apply to both warning and fail, appending resource
                    // keys in a fixed order: custody key, disk anomaly, disk full, temperatures,
                    // time difference, long periods without recording, too few recording days.
                    if (this.CustodyKeyState == VSCustodyKeyStateValues.Yes)
                        stateText = FxStringOperation.AddStrWithComas(stateText, "!strUnitDetailStateWarningCustodyKey");

                    if (this.DiskFail == VSDiskFailValues.Anomaly)
                        stateText = FxStringOperation.AddStrWithComas(stateText, "!strUnitDetailStateWarningDisks");

                    // Session data comes from the client session on a client and from the
                    // framework session on the server. In either case it may be null if it is not
                    // SpvSessionCommonData.
                    SpvSessionCommonData data = null;
                    if (FxFramework.IsClient)
                    {
                        data = FxFramework.Client.SessionCommonData as SpvSessionCommonData;
                    }
                    else
                    {
                        data = ((FxFramework)FxFramework.Server).FrameworkSession.GetSessionCommonData() as SpvSessionCommonData;
                    }
                
                    // Disk full is listed only when the session setting SaveDiskFullAnomalyEvent
                    // is on. Without session data it is never listed.
                    if (data != null)
                    {
                        if (data.SaveDiskFullAnomalyEvent && this.DiskFull == VSDiskFullValues.Yes)
                            stateText = FxStringOperation.AddStrWithComas(stateText, "!strUnitDetailStateWarningFullDisk");
                    }
                    // The current temperature is listed when its SpvTemperature has State 1. A
                    // reference that does not resolve to an SpvTemperature is skipped.
                    if (this.LocalTemperature != null)
                    {
                        SpvTemperature temperature = this.LocalTemperature.GetObject() as SpvTemperature;
                        if (temperature != null && temperature.State == 1)
                            stateText = FxStringOperation.AddStrWithComas(stateText, "!strUnitDetailStateWarningTemperature1");
                    }
                    // The maximum temperature uses its own state test, State 3, and adds a
                    // different key from the current-temperature check.
                    if (this.MaxLocalTemperature != null)
                    {
                        SpvTemperature temperature = this.MaxLocalTemperature.GetObject() as SpvTemperature;
                        if (temperature != null && temperature.State == 3)
                            stateText = FxStringOperation.AddStrWithComas(stateText, "!strUnitDetailStateWarningTemperature2");
                    }

                    if (this.WarningTimeDifference)
                        stateText = FxStringOperation.AddStrWithComas(stateText, "!strUnitDetailStateWarningTimeDif");

                    if (this.ManyTimeNoRec)
                        stateText = FxStringOperation.AddStrWithComas(stateText, "!strEnumSpvWarningEventManyTimeNoRec");

                    if (this.NoEnoughRecDays)
                        stateText = FxStringOperation.AddStrWithComas(stateText, "!strEnumSpvWarningEventNoEnoughRecDays");

                    // The joined text replaces the previous detail state even when empty, which
                    // clears stale causes.
                    base.UnitDetailState = stateText;

                    // When no cause was found and the caller wants the unit live, State is set to
                    // 1. Otherwise State is left unchanged.
                    if (String.IsNullOrEmpty(stateText) && stateToPut == SpvUnitStates.live)
                        State = 1;

                    break;
            }
        }

        /// <summary>
        /// Exposes HttpPort to the base class through the overridable accessor.
        /// </summary>
        public override short GetHttpPort()
        {
            return this.HttpPort;
        }

        /// <summary>
        /// Disk checks used by the base class: full means DiskFull is Yes, fail means DiskFail is
        /// Fail, anomaly means DiskFail is Anomaly.
        /// </summary>
        public override bool IsDiskFull()
        {
            return this.DiskFull == VSDiskFullValues.Yes;
        }

        public override bool IsDiskFail()
        {
            return this.DiskFail == VSDiskFailValues.Fail;
        }

        public override bool IsDiskAnomaly()
        {
            return this.DiskFail == VSDiskFailValues.Anomaly;
        }

        /// <summary>
        /// The three anomaly checks return the stored flags (time difference, too few recording
        /// days, long periods without recording) directly from their fields.
        /// </summary>
        public override bool IsTimeDifAnomaly()
        {
            return this.warningTimeDifference;
        }

        public override bool IsNoEnoughRecDaysAnomaly()
        {
            return this.noEnoughRecDays;
        }

        public override bool IsManyTimeNoRecAnomaly()
        {
            return this.manyTimeNoRec;
        }

        /// <summary>
        /// Maps the password type to the base user level. Any value not listed in the switch falls
        /// back to Administrator.
        /// </summary>
        public override SpvUserLevel GetConnectionLevel()
        {
            SpvUserLevel res = SpvUserLevel.Administrator;
            switch (this.passwordType)
            {
                case VSPasswordType.Administrator:
                    res = SpvUserLevel.Administrator;
                    break;
                case VSPasswordType.Supervisor:
                    res = SpvUserLevel.Supervisor;
                    break;
                case VSPasswordType.Operator:
                    res = SpvUserLevel.Operator;
                    break;
            }
            return res;
        }

        /// <summary>
        /// Both branches of the conditional give the same result: the password type's enum name in
        /// lower case. Example: Supervisor becomes "supervisor".
        /// </summary>
        public override string GetConnectionUser()
        {
            return this.PasswordType.ToString().ToLower() == VSPasswordType.Administrator.ToString().ToLower() ? 
                VSPasswordType.Administrator.ToString().ToLower() : this.PasswordType.ToString().ToLower();
        }

        /// <summary>
        /// Connection-role checks compare the stored password type directly, so exactly one of the
        /// three is true for each of the three listed values.
        /// </summary>
        public override bool IsOperatorConnection()
        {
            return this.passwordType == VSPasswordType.Operator;
        }

        public override bool IsSupervisorConnection()
        {
            return this.passwordType == VSPasswordType.Supervisor;
        }

        public override bool IsAdministratorConnection()
        {
            return this.passwordType == VSPasswordType.Administrator;
        }

        /// <summary>
        /// Cache for IsThresHoldVersion: thresHoldVersion holds the threshold built for the version
        /// number in thresHoldVersionKey.
        /// </summary>
        private Version thresHoldVersion = null;
        private int thresHoldVersionKey = 0;
        /// <summary>
        /// True when the unit's firmware version reaches the threshold configured for this version
        /// number, or when the unit version is unknown (null).
        /// </summary>
        public override bool IsThresHoldVersion(int version)
        {
            // Only one threshold is cached. Calling with a different number rebuilds it from
            // configuration, and alternating numbers re-read the settings on every call.
            if (thresHoldVersion == null || thresHoldVersionKey != version)
            {
                thresHoldVersionKey = version;
                // Setting names end with the version number. Example: version 3 reads
                // ThresHoldVSMajorVersion3, ThresHoldVSMinorVersion3 and ThresHoldVSBuildVersion3.
                // The second argument (2, 0, 0) goes to ConvertStringToInt with each value.
                int major = FxStringOperation.ConvertStringToInt(ConfigurationManager.AppSettings["ThresHoldVSMajorVersion" + version.ToString()], 2);
                int minor = FxStringOperation.ConvertStringToInt(ConfigurationManager.AppSettings["ThresHoldVSMinorVersion" + version.ToString()], 0);
                int revision = FxStringOperation.ConvertStringToInt(ConfigurationManager.AppSettings["ThresHoldVSBuildVersion" + version.ToString()], 0);
                // The threshold's fourth component is always 0, so UnitVersion is compared against
                // major.minor.build.0.
                thresHoldVersion = new Version(
                    major,
                    minor,
                    revision,
                    0);
            }

            return (UnitVersion == null || UnitVersion > thresHoldVersion || FxObject.EqualsVersions(UnitVersion, thresHoldVersion));
        }

        /// <summary>
        /// Readies the unit for display. It must run before the FreeDisk and Desfase displays
        /// exist; the setters that refresh them do nothing until then.
        /// </summary>
        protected override void PrepareForView()
        {
            // The plain password is decrypted first so that the VSPassword wrapper and the
            // confirmation field below both see it.
            remotePassword = GetRemotePassword();
            vSPassword = new VSPassword(this);
            // The confirmation is seeded with the current password so that an unchanged unit
            // passes Validate after editing.
            ConfirmRemotePassword = RemotePassword;
            // Each display object is created only once. Later calls reuse it, and the state
            // setters keep it current afterwards.
            if (freeDisk == null)
            {
                freeDisk = new SpvTextWithImage();
                freeDisk.EnumType = typeof(VSDiskFullValues);
                RecalculateFreeDiskProperty();
            }
            if (desfase == null)
            {
                desfase = new SpvTextWithImage();
                desfase.EnumType = typeof(VSTimeDifferenceValues);
                RecalculateTimeDifference();
            }
            // Links the camera info collection back to this unit. The getter creates the
            // collection if it is missing, so this never sees null.
            UnitCamerasInfo.Unit = this;
            // Base preparation runs last, after this unit's display state is complete.
            base.PrepareForView();
        }

        /// <summary>
        /// Before saving, the plain password is filled from the encrypted bytes if it is empty, so
        /// the base save does not persist an empty password for a unit that has only the encrypted
        /// form in memory.
        /// </summary>
        public override void Save(bool checkVersion)
        {
            if (string.IsNullOrEmpty(remotePassword))
                remotePassword = GetRemotePassword();

            base.Save(checkVersion);
        }

        /// <summary>
        /// Time of the last camera info upload. DateTime.MinValue means never.
        /// </summary>
        private DateTime lastCamerasInfoUpload = DateTime.MinValue;
        [FxProperty(NoUI = true)]
        public DateTime LastCamerasInfoUpload
        {
            get { return lastCamerasInfoUpload; }
            set
            {
                if (lastCamerasInfoUpload != value)
                {
                    lastCamerasInfoUpload = value;
                    SetDirty();
                    // Raises the UI-side event, because LastCamerasInfoUploadUI shows this same
                    // field and needs a refresh notice.
                    if (this.LastCamerasInfoUploadUIChanged != null)
                        this.LastCamerasInfoUploadUIChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Read-only view of LastCamerasInfoUpload for the camera info section. It is not stored,
        /// and access requires SpvCheckCamerasSectionPermission.
        /// </summary>
        public event EventHandler LastCamerasInfoUploadUIChanged;
        [FxProperty(SortNumber = 4, Section = "!strSectionSpvUnitCamerasInfo", Transparent = true, Sites = FxPropertySites.View, NoDB=true)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write | FxAccessLevel.Create | FxAccessLevel.Delete | FxAccessLevel.Execute, new Type[] { typeof(SpvCheckCamerasSectionPermission) })]
        [SpvFieldInfo(ValidationRequired = false, DescriptionName = "!strPropertySpvUnitLastCamerasInfoUploadLabel")]
        public DateTime LastCamerasInfoUploadUI
        {
            // It shares the backing field, so it always matches LastCamerasInfoUpload.
            get { return lastCamerasInfoUpload; }
        }
        
        /// <summary>
        /// Camera info collection shown in the camera info section. It is not stored and is created
        /// on first read.
        /// </summary>
        private VSUnitCamerasInfo unitCamerasInfo = null;

        [FxProperty(SortNumber = 4, Section = "!strSectionSpvUnitCamerasInfo", NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection, Sites = FxPropertySites.Grid | FxPropertySites.View)]
        [FxAccessPermissions(FxAccessLevel.Read | FxAccessLevel.Write | FxAccessLevel.Create | FxAccessLevel.Delete | FxAccessLevel.Execute, new Type[] { typeof(SpvCheckCamerasSectionPermission) })]
        [SpvFieldInfo(ValidationRequired = false, DescriptionName = "!strPropertySpvUnitLastCamerasInfoUploadLabel")]
        public VSUnitCamerasInfo UnitCamerasInfo
        {
            get
            {
                // Lazy creation means the getter never returns null unless null has been assigned
                // explicitly through the setter.
                if (unitCamerasInfo == null)
                    unitCamerasInfo = new VSUnitCamerasInfo();
                return unitCamerasInfo;
            }
            set
            {
                unitCamerasInfo = value;
            }
        }

        /// <summary>
        /// Time-difference warning flag, read by CalculateUnitDetailState and IsTimeDifAnomaly. A
        /// change marks the unit dirty but raises no event.
        /// </summary>
        private bool warningTimeDifference;
        [FxProperty(NoUI = true)]
        [SpvFieldInfo(DescriptionName="!strUnitDetailStateWarningTimeDif") ]
        public bool WarningTimeDifference
        {
            get
            {
                return warningTimeDifference;
            }
            set
            {
                if (warningTimeDifference != value)
                {
                    this.warningTimeDifference = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Flag for long periods without recording. It adds a warning cause and backs
        /// IsManyTimeNoRecAnomaly. It raises no change event.
        /// </summary>
        private bool manyTimeNoRec;
        [FxProperty(NoUI = true)]
        [SpvFieldInfo(DescriptionName="!strEnumSpvWarningEventManyTimeNoRec") ]
        public bool ManyTimeNoRec
        {
            get
            {
                return manyTimeNoRec;
            }
            set
            {
                if (manyTimeNoRec != value)
                {
                    this.manyTimeNoRec = value;
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Flag for too few recording days. It adds a warning cause and backs
        /// IsNoEnoughRecDaysAnomaly. It raises no change event.
        /// </summary>
        private bool noEnoughRecDays;
        [FxProperty(NoUI = true)]
        [SpvFieldInfo(DescriptionName="!strEnumSpvWarningEventNoEnoughRecDays") ]
        public bool NoEnoughRecDays
        {
            get
            {
                return noEnoughRecDays;
            }
            set
            {
                if (noEnoughRecDays != value)
                {
                    this.noEnoughRecDays = value;
                    SetDirty();
                }
            }
        }
        
        /// <summary>
        /// On a client, shows the export chooser modally and returns true only when ExportAll was
        /// chosen (0). Exporting this unit or closing returns false. Away from a client it returns
        /// true without any UI.
        /// </summary>
        public bool ExportObject()
        {
            bool result = true;
            if (FxFramework.IsClient)
            {
                SpvExportUnit spvExportUnit = new SpvExportUnit(this);

                using (IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Window, new object[] { spvExportUnit }))
                {
                    form.ShowDialog();
                }
                // ExportThis has already written the file before the form closed, so the false
                // result here follows from its selection value of 1.
                result = spvExportUnit.ExportSelected == 0;
            }
            return result;
        }

        /// <summary>
        /// Print counterpart of ExportObject: true only when PrintAll was chosen, and true without
        /// UI when not running as a client.
        /// </summary>
        public bool PrintObject()
        {
            bool result = true;
            if (FxFramework.IsClient)
            {
                SpvPrintUnit spvPrintUnit = new SpvPrintUnit(this);

                using (IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Window, new object[] { spvPrintUnit }))
                {
                    form.ShowDialog();
                }
                // A value of 1 (PrintThis, which has already printed) or -1 (closed) both return
                // false.
                result = spvPrintUnit.PrintSelected == 0;
            }
            return result;
        }

        /// <summary>
        /// Name-based getter used by the framework. It covers this class's properties and sets find
        /// to false for any other name so the base class can try.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {
            // find is assumed true and cleared only by the default branch, so any listed name
            // reports as found even when its value is null.
            find = true;
            object result = null;
            switch (property)
            {
                case "DiskCapacity":
                    result = this.DiskCapacity;
                    break;
                case "DiskFreePercent":
                    result = this.DiskFreePercent;
                    break;
                case "Customization":
                    result = this.Customization;
                    break;
                case "LiveVideoQuality":
                    result = this.LiveVideoQuality;
                    break;
                case "HttpPort":
                    result = this.HttpPort;
                    break;
                case "RtspPort":
                    result = this.RtspPort;
                    break;
                case "RemotePassword":
                    result = this.RemotePassword;
                    break;
                case "ConfirmRemotePassword":
                    result = this.ConfirmRemotePassword;
                    break;
                case "PasswordType":
                    result = this.PasswordType;
                    break;
                case "CustodyKeyState":
                    result = this.CustodyKeyState;
                    break;
                case "DiskFail":
                    result = this.DiskFail;
                    break;
                case "DiskFull":
                    result = this.DiskFull;
                    break;
                case "TimeOffset":
                    result = this.TimeOffset;
                    break;
                case "FreeDisk":
                    result = this.FreeDisk;
                    break;
                case "RecordedVideoQuality":
                    result = this.RecordedVideoQuality;
                    break;
                case "LocalTemperature":
                    result = this.LocalTemperature;
                    break;
                case "MaxLocalTemperature":
                    result = this.MaxLocalTemperature;
                    break;
                case "MaxLocalTemperatureDate":
                    result = this.MaxLocalTemperatureDate;
                    break;
                case "TimeDifference":
                    result = this.TimeDifference;
                    break;
                case "LastCamerasInfoUpload":
                    result = this.LastCamerasInfoUpload;
                    break;
                case "RemotePasswordEncrypted":
                    result = this.RemotePasswordEncrypted;
                    break;
                case "Desfase":
                    result = this.Desfase;
                    break;
                case "LastCamerasInfoUploadUI":
                    result = this.LastCamerasInfoUploadUI;
                    break;
                case "UnitCamerasInfo":
                    result = this.UnitCamerasInfo;
                    break;
                case "VSPassword":
                    result = this.VSPassword;
                    break;
				case "WarningTimeDifference":
					result = this.WarningTimeDifference;
					break;
				case "ManyTimeNoRec":
					result = this.ManyTimeNoRec;
					break;
				case "NoEnoughRecDays":
					result = this.NoEnoughRecDays;
                    break;
                default:
                    find = false;
                    break;
            }

            // Unknown names are passed up the class chain, which sets find again and supplies the
            // result.
            if (!find)
            {
                // no sé encontrado la propiedad en esta clase, llamo a mis ancestros
                result = base.GetPropertyValue(property, ref find);
            }

            return result;
        }

        /// <summary>
        /// Name-based setter. Values are unboxed with direct casts, so a boxed value of another
        /// type (for example an int given for HttpPort) throws InvalidCastException. Read-only and
        /// display properties such as FreeDisk, Desfase and UnitCamerasInfo are not listed and go
        /// to the base class.
        /// </summary>
        public override bool SetPropertyValue(string property, object value)
        {
            bool find = true;
            switch (property)
            {
                // Each case goes through the public setter, so dirty marking, events and display
                // refreshes happen just as for a direct assignment.
                case "DiskCapacity":
                    this.DiskCapacity = (int)value;
                    break;
                case "DiskFreePercent":
                    this.DiskFreePercent = (float)value;
                    break;
                case "Customization":
                    this.Customization = (string)value;
                    break;
                case "LiveVideoQuality":
                    this.LiveVideoQuality = (VSVideoQualityRange)value;
                    break;
                case "HttpPort":
                    this.HttpPort = (short)value;
                    break;
                case "TimeOffset":
                    this.TimeOffset = (int)value;
                    break;
                case "RtspPort":
                    this.RtspPort = (short)value;
                    break;
                case "RemotePassword":
                    this.RemotePassword = (string)value;
                    break;
                case "RemotePasswordEncrypted":
                    this.RemotePasswordEncrypted = (byte[])value;
                    break;
                case "ConfirmRemotePassword":
                    this.ConfirmRemotePassword = (string)value;
                    break;
                case "PasswordType":
                    this.PasswordType = (VSPasswordType)value;
                    break;
                case "CustodyKeyState":
                    this.CustodyKeyState = (VSCustodyKeyStateValues)value;
                    break;
                case "DiskFail":
                    this.DiskFail = (VSDiskFailValues)value;
                    break;
                case "DiskFull":
                    this.DiskFull = (VSDiskFullValues)value;
                    break;
                case "RecordedVideoQuality":
                    this.RecordedVideoQuality = (VSVideoQualityRange)value;
                    break;
                case "LocalTemperature":
                    this.LocalTemperature = (FxReference)value;
                    break;
                case "MaxLocalTemperature":
                    this.MaxLocalTemperature = (FxReference)value;
                    break;
                case "MaxLocalTemperatureDate":
                    this.MaxLocalTemperatureDate = (DateTime)value;
                    break;
                case "TimeDifference":
                    this.TimeDifference = (int)value;
                    break;
                case "LastCamerasInfoUpload":
                    this.LastCamerasInfoUpload = (DateTime)value;
                    break;
				case "WarningTimeDifference":
					this.WarningTimeDifference = (bool)value;
					break;
				case "ManyTimeNoRec":
					this.ManyTimeNoRec = (bool)value;
					break;
				case "NoEnoughRecDays":
					this.NoEnoughRecDays = (bool)value;
					break;
                default:
                    find = false;
                    break;
            }

            // Returns the base result for unlisted names, so false means no class in the chain
            // knew the property.
            if (!find)
                find = base.SetPropertyValue(property, value);

            return find;
        }

        /// <summary>
        /// Shared logic for exporting or printing one unit. It builds an ordered set of text lines
        /// and writes them either to a file or to printed pages.
        /// </summary>
        [FxClass(UIClass=true, Translate=false)]
        internal class SpvExportUnitAndPrint : FxObject
        {
            internal VSUnit _parent;
            /// <summary>
            /// Maps each output line to a flag: true marks a section heading, which is printed in
            /// the bold category font. Because lines are dictionary keys, identical lines cannot
            /// appear twice.
            /// </summary>
            private Dictionary<string, bool> data = new Dictionary<string, bool>();
            /// <summary>
            /// Pagination cursor: the index of the last line drawn on the previous page. It is
            /// reset to 0 before each print job.
            /// </summary>
            private int currentIndex = -1;

            public SpvExportUnitAndPrint(VSUnit _parent)
            {
                this._parent = _parent;
            }

            /// <summary>
            /// Asks for a target file and writes the unit's lines as text. Cancelling the dialog
            /// writes nothing.
            /// </summary>
            internal void ExportSelectedUnit()
            {
                using (SaveFileDialog saveFileDialog = new SaveFileDialog())
                {
                    saveFileDialog.AddExtension = true;
                    saveFileDialog.CheckFileExists = false;
                    saveFileDialog.CheckPathExists = true;
                    saveFileDialog.CreatePrompt = false;
                    saveFileDialog.DefaultExt = "txt";
                    saveFileDialog.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
                    saveFileDialog.DereferenceLinks = true;
                    saveFileDialog.FilterIndex = 1;
                    saveFileDialog.InitialDirectory = FxFramework.Framework.OpenSaveDialogPath;
                    saveFileDialog.OverwritePrompt = true;
                    saveFileDialog.RestoreDirectory = true;
                    saveFileDialog.ShowHelp = false;
                    saveFileDialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strGeneralExportTitle");
                    saveFileDialog.ValidateNames = true;

                    // On OK the chosen folder is stored back in the framework, so the next dialog
                    // opens there.
                    if (saveFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        FxFramework.Framework.OpenSaveDialogPath = Path.GetDirectoryName(saveFileDialog.FileName);
                        // FileMode.Create truncates an existing file. The dialog's OverwritePrompt
                        // has already asked the user to confirm.
                        using (FileStream stream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using (TextWriter writer = new StreamWriter(stream, Encoding.Default))
                            {
                                // The data is rebuilt just before writing so the file reflects the
                                // unit's current values. A null print argument selects the
                                // text-writer path.
                                InitializeData();
                                PrintOrExportData(null, writer);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Rebuilds the line list from the parent unit in three sections (location, hardware,
            /// devices). Names and labels are localized, and detail lines are indented by three or
            /// six spaces.
            /// </summary>
            private void InitializeData()
            {
                FxTranslator translator = FxFramework.Framework.Translator;

                // Clearing first lets the same instance build the list again for each export or
                // print without keeping earlier lines.
                data.Clear();
                data.Add(translator.GetLocalizedString("!strSectionSpvUnitLocation"), true);
                // Fixed label lines are added without a duplicate check. Each must differ from
                // every earlier key, or Dictionary.Add throws ArgumentException.
                data.Add("   " + translator.GetLocalizedString("!strPropertyFxDBObjectNameLabel") + ": " + _parent.Name, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertyFxDBObjectNameAndDescriptionDescriptionLabel") + ": " + _parent.Description, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitCommentLabel") + ": " + _parent.Comment, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitInstructionsLabel") + ": " + _parent.Instructions, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitClientLabel") + ": " + _parent.Client, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitAddressLabel") + ": " + _parent.Address, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitCityLabel") + ": " + _parent.City, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitRegionLabel") + ": " + _parent.Region, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitCountryLabel") + ": " + _parent.Country, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitZipCodeLabel") + ": " + _parent.ZipCode, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitLastConnectionDateLabel") + ": " + _parent.LastConnectionDate, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitLastConnectionDateTryLabel") + ": " + _parent.LastConnectionDateTry, false);
                data.Add("   " + translator.GetLocalizedString("!strClassSpvUnitGroupConnectionPanelObjectName"), false);
                data.Add("      " + translator.GetLocalizedString("!strPropertyVSPasswordPasswordTypeLabel") + ": " + _parent.PasswordType, false);
                // The connection address collection is loaded before it is enumerated. The primary
                // address gets an extra localized marker after its value.
                _parent.ConnectionAddresses.GetObjects();
                foreach (SpvConnectionAddress spvConnectionAddress in _parent.ConnectionAddresses.Objects)
                {
                    string s = "      " + spvConnectionAddress.Name + ": " +
                        spvConnectionAddress.UnitAddress +
                        (spvConnectionAddress.Equals(_parent.PrimaryAddress) ? "  " + translator.GetLocalizedString("!strPropertySpvSingleUnitPrimaryAddressLabel") : "");
                    // Variable lines from collections are checked before adding, so a line
                    // identical to an earlier one is dropped instead of throwing.
                    if (!data.ContainsKey(s))
                    {
                        data.Add(s, false);
                    }
                }
                // StateText is passed through the translator, so the stored state is a resource
                // key resolved at export time.
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvVirtualUnitUnitDetailStateLabel") + ": " + translator.GetLocalizedString(_parent.StateText), false);
                // The anomaly header and entries appear only when the unit has at least one
                // anomaly.
                if (_parent.AnomalyList != null && _parent.AnomalyList.Anomalies.Count > 0)
                {
                    data.Add("   " + translator.GetLocalizedString("!strPropertyFxDBObjectNameAndDescriptionAnomalyListLabel"), false);
                    foreach (string anomaly in _parent.AnomalyList.Anomalies)
                    {
                        string s = "      " + anomaly;
                        if (!data.ContainsKey(s))
                        {
                            data.Add(s, false);
                        }
                    }
                }
                // Hardware section: model, serial, version, customization, port, qualities,
                // temperatures, disk and clock data in a fixed order.
                data.Add(translator.GetLocalizedString("!strSectionSpvUnitHardware"), true);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvSingleUnitModelLabel") + ": " + _parent.Model, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvSingleUnitSerialNumLabel") + ": " + _parent.SerialNum, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertySpvSingleUnitStateVersionLabel") + ": " + _parent.Version, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertyVSUnitCustomizationLabel") + ": " + _parent.Customization, false);
                data.Add("   " + translator.GetLocalizedString("!strPropertyVSUnitRtspPortLabel") + ": " + _parent.RtspPort, false);
                // Enum values are shown as their localized value labels, not as raw member names.
                FxEnumInfo enumInfo = FxFramework.Framework.Reflector.GetEnumInfo(typeof(VSVideoQualityRange));
                data.Add("   " + translator.GetLocalizedString("!strPropertyVSUnitLiveVideoQualityLabel") + ": " + translator.GetLocalizedString(enumInfo.GetValueLabel(_parent.LiveVideoQuality)), false);
                data.Add("   " + translator.GetLocalizedString("!strPropertyVSUnitRecordedVideoQualityLabel") + ": " + translator.GetLocalizedString(enumInfo.GetValueLabel(_parent.RecordedVideoQuality)), false);
                // A temperature line appears only when the reference resolves to an
                // SpvTemperature. The maximum-temperature date is listed only together with the
                // maximum temperature.
                if(_parent.LocalTemperature != null)
                {
                    SpvTemperature temperature = _parent.LocalTemperature.GetObject() as SpvTemperature;
                    if (temperature != null)
                        data.Add("   " + translator.GetLocalizedString("!strPropertySpvSingleUnitLocalTemperatureLabel") + ": " + temperature.Temperature, false);
                }
                if (_parent.MaxLocalTemperature != null)
                {
                    SpvTemperature temperature = _parent.MaxLocalTemperature.GetObject() as SpvTemperature;
                    if (temperature != null)
                    {
                        data.Add("   " + translator.GetLocalizedString("!strPropertySpvSingleUnitMaxLocalTemperatureLabel") + ": " + temperature.Temperature, false);
                        data.Add("   " + translator.GetLocalizedString("!strPropertySpvSingleUnitMaxLocalTemperatureDateLabel") + ": " + _parent.MaxLocalTemperatureDate, false);
                    }
                }
                enumInfo = FxFramework.Framework.Reflector.GetEnumInfo(typeof(VSDiskFailValues));
                data.Add("   " + translator.GetLocalizedString("!strPropertyVSUnitDiskFailLabel") + ": " + translator.GetLocalizedString(enumInfo.GetValueLabel(_parent.DiskFail)), false);
                data.Add("   " + translator.GetLocalizedString("!strPropertyVSUnitDiskCapacityLabel") + ": " + _parent.DiskCapacity, false);
                enumInfo = FxFramework.Framework.Reflector.GetEnumInfo(typeof(VSCustodyKeyStateValues));
                data.Add("   " + translator.GetLocalizedString("!strPropertyVSUnitCustodyKeyStateLabel") + ": " + translator.GetLocalizedString(enumInfo.GetValueLabel(_parent.CustodyKeyState)), false);
                data.Add("   " + translator.GetLocalizedString("!strPropertyVSUnitDesfaseLabel") + ": " + _parent.TimeDifference, false);
                // Devices section: cameras, inputs and outputs, each with a subheader only when
                // the collection loads and has objects.
                data.Add(translator.GetLocalizedString("!strSectionSpvUnitGroupDevices"), true);
                if (_parent.Cameras != null)
                {
                    _parent.Cameras.GetObjects();
                    if (_parent.Cameras.HaveObjects())
                    {
                        data.Add("   " + translator.GetLocalizedString("!strClassSpvUnitGroupCameraCollectionName"), false);
                        foreach (SpvCamera camera in _parent.Cameras.Objects)
                        {
                            enumInfo = FxFramework.Framework.Reflector.GetEnumInfo(typeof(VSCameraState));
                            // The device's State is converted to its string and parsed
                            // case-insensitively into the unit-specific state enum so that its
                            // localized label can be shown, for example "3 -> name: label".
                            string s = "      " + camera.IdInUnit + " -> " +
                                translator.GetLocalizedString(camera.Name + ": " + translator.GetLocalizedString(enumInfo.GetValueLabel(Enum.Parse(typeof(VSCameraState), camera.State.ToString(), true))));
                            if (!data.ContainsKey(s))
                            {
                                data.Add(s, false);
                            }
                        }
                    }
                }
                // Binary inputs follow the camera pattern, using VSInputState for the label.
                if (_parent.BinaryInputs != null)
                {
                    _parent.BinaryInputs.GetObjects();
                    if (_parent.BinaryInputs.HaveObjects())
                    {
                        data.Add("   " + translator.GetLocalizedString("!strPropertySpvConfigurationInputsLabelLabel"), false);
                        foreach (SpvBinaryInput binaryInput in _parent.BinaryInputs.Objects)
                        {
                            enumInfo = FxFramework.Framework.Reflector.GetEnumInfo(typeof(VSInputState));
                            string s = "      " + binaryInput.IdInUnit + " -> " +
                                translator.GetLocalizedString(binaryInput.Name + ": " + translator.GetLocalizedString(enumInfo.GetValueLabel(Enum.Parse(typeof(VSInputState), binaryInput.State.ToString(), true))));
                            if (!data.ContainsKey(s))
                            {
                                data.Add(s, false);
                            }
                        }
                    }
                }
                // Binary outputs follow the camera pattern, using VSOutputState for the label.
                if (_parent.BinaryOutputs != null)
                {
                    _parent.BinaryOutputs.GetObjects();
                    if (_parent.BinaryOutputs.HaveObjects())
                    {
                        data.Add("   " + translator.GetLocalizedString("!strPropertySpvConfigurationOutputsLabelLabel"), false);
                        foreach (SpvBinaryOutput binaryOutput in _parent.BinaryOutputs.Objects)
                        {
                            enumInfo = FxFramework.Framework.Reflector.GetEnumInfo(typeof(VSOutputState));
                            string s = "      " + binaryOutput.IdInUnit + " -> " +
                                translator.GetLocalizedString(binaryOutput.Name + ": " + translator.GetLocalizedString(enumInfo.GetValueLabel(Enum.Parse(typeof(VSOutputState), binaryOutput.State.ToString(), true))));
                            if (!data.ContainsKey(s))
                            {
                                data.Add(s, false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Writes the prepared lines. With page event arguments it draws one page and sets up
            /// the next. Otherwise it writes every line to the writer, and with neither it does
            /// nothing.
            /// </summary>
            private void PrintOrExportData(PrintPageEventArgs e, TextWriter writer)
            {
                Graphics graphics = null;
                int leftMargin = 0;
                int topMargin = 0;
                int marginSpace = 0;
                int inc = 0;
                int smallInc = 0;
                // Print path: logo, rule line and date header, then as many lines as fit, starting
                // after the previous page's last line.
                if (e != null)
                {
                    graphics = e.Graphics;
                    leftMargin = e.MarginBounds.X;
                    topMargin = e.MarginBounds.Y;
                    marginSpace = 0;
                    inc = 0;
                    smallInc = 0;

                    // The logo comes from an embedded resource in the SpvRoot assembly. The next
                    // element starts 5 pixels below the image.
                    using (Stream imageStream = typeof(SpvRoot).Assembly.GetManifestResourceStream("CymeNix.Supervisor.Events.Images.ReportLogo.png"))
                    {
                        using (Bitmap image = new Bitmap(imageStream))
                        {
                            graphics.DrawImage(image, leftMargin, topMargin);
                            topMargin += image.Height + 5;
                        }
                    }

                    using (Pen lineColor = new Pen(Color.Black, 2))
                    {
                        // Draw the solid line.
                        graphics.DrawLine(lineColor, leftMargin, topMargin, e.MarginBounds.Right, topMargin);
                    }

                    // 20 pixels of space between the rule line and the date header.
                    topMargin += 20;

                    using (Font categoryFont = new Font(FontFamily.GenericSerif, 10, FontStyle.Bold))
                    {
                        using (Font normalFont = new Font(FontFamily.GenericSerif, 9, FontStyle.Regular))
                        {
                            if (e != null)
                            {
                                if (smallInc == 0)
                                {
                                    SizeF measure = graphics.MeasureString("Measure", normalFont);
                                    smallInc = (int)measure.Height + 1;
                                }
                                if (inc == 0)
                                {
                                    // The line step is the category font's measured height plus 1.
                                    // Example: a measured 15.6 gives 16.
                                    inc = (int)graphics.MeasureString("Measure", categoryFont).Height + 1;
                                }
                                if (marginSpace == 0)
                                {
                                    // The bottom reserve is two line steps. Example: a step of 16
                                    // gives 32 pixels.
                                    marginSpace = inc * 2;
                                }
                            }

                            // The current date and time is drawn on every page, not just the
                            // first.
                            graphics.DrawString(FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxEventDateLabel") + ": " + DateTime.Now, normalFont, Brushes.Black, leftMargin, topMargin);
                            topMargin += 20;
                            // Lines up to and including selectIndex were drawn on earlier pages.
                            // With selectIndex 0, as reset before a job, the "selectIndex <= 0"
                            // test lets every line through.
                            int selectIndex = currentIndex;
                            int index = 0;
                            foreach (string key in data.Keys)
                            {
                                if (index > selectIndex || selectIndex <= 0)
                                {
                                    graphics.DrawString(key, data[key] ? categoryFont : normalFont, Brushes.Black, leftMargin, topMargin);
                                    // The line is drawn before the bounds check, so the line that
                                    // triggers the page break is on this page, and the loop stops
                                    // there.
                                    if (IncrementYpos(ref topMargin, marginSpace, inc, e, index))
                                        break;
                                }
                                index++;
                            }
                        }
                    }
                }
                else if (writer != null)
                {
                    // Text export writes the date line and then every line in enumeration order.
                    // Headings and entries differ only by their leading spaces.
                    writer.WriteLine(FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxEventDateLabel") + ": " + DateTime.Now);
                    foreach (string key in data.Keys)
                    {
                        writer.WriteLine(key);
                    }
                }
            }

            /// <summary>
            /// Advances y by one line step and reports whether the next line would enter the bottom
            /// reserve. If so, it records the last drawn index and requests another page.
            /// </summary>
            private bool IncrementYpos(ref int y, int marginSpace, int inc, PrintPageEventArgs e, int lastIndex)
            {
                bool outOfBounds = false;
                y = y + inc;
                // Example: bottom 1000, y 960, step 16 and reserve 32 give 976 + 32 = 1008 > 1000,
                // so the page ends here.
                if (y + marginSpace > e.MarginBounds.Bottom)
                {
                    // Stores the index of the line just drawn. The next page skips everything up
                    // to it through the selectIndex test.
                    currentIndex = lastIndex;
                    e.HasMorePages = true;
                    outOfBounds = true;
                }

                return outOfBounds;
            }

            /// <summary>
            /// Builds the line list once, then prints through FxPrintControl with page events
            /// routed to PrintOrExportData.
            /// </summary>
            internal void PrintSelectedUnit()
            {
                using (FxPrintControl fxPrintControl = new FxPrintControl(null))
                {
                    InitializeData();
                    // The handlers are attached only for this job and removed afterwards, so the
                    // same control never calls back into this object later.
                    fxPrintControl.BeforePrintDocument += new PrintEventHandler(this.printControl_BeforePrintDocument);
                    fxPrintControl.BeginPrintDocument += new PrintPageEventHandler(this.printControl_BeginPrintDocument);
                    fxPrintControl.PrintDocument();
                    fxPrintControl.BeforePrintDocument -= new PrintEventHandler(this.printControl_BeforePrintDocument);
                    fxPrintControl.BeginPrintDocument -= new PrintPageEventHandler(this.printControl_BeginPrintDocument);
                }
            }

            private void printControl_BeforePrintDocument(object sender, PrintEventArgs e)
            {
                currentIndex = 0;
            }

            /// <summary>
            /// One call per page. The page arguments select the drawing path, and HasMorePages set
            /// during drawing asks for another call.
            /// </summary>
            private void printControl_BeginPrintDocument(object sender, PrintPageEventArgs e)
            {
                PrintOrExportData(e, null);
            }
        }

        /// <summary>
        /// Command object shown in a viewer window while the user chooses how to export.
        /// ExportSelected holds the choice after the window closes.
        /// </summary>
        [FxClass(UIClass=true, Translate=false)]
        internal class SpvExportUnit : SpvExportUnitAndPrint
        {
            /// <summary>
            /// -1 until a command runs: 1 means this unit was exported, 0 means export all, -1
            /// means closed.
            /// </summary>
            private int exportSelected = -1;

            public SpvExportUnit(VSUnit _parent) : base(_parent) { }

            [FxProperty(NoUI = true)]
            public int ExportSelected
            {
                get
                {
                    return exportSelected;
                }
            }

            /// <summary>
            /// Writes this unit to a file chosen by the user, then closes the window. The value 1
            /// makes ExportObject return false.
            /// </summary>
            [FxCommand]
            public void ExportThis()
            {
                this.exportSelected = 1;
                ExportSelectedUnit();
                CloseViewers();
            }

            /// <summary>
            /// Only records the choice and closes. Exporting all units is left to the caller, which
            /// sees ExportObject return true.
            /// </summary>
            [FxCommand]
            public void ExportAll()
            {
                this.exportSelected = 0;
                CloseViewers();
            }

            /// <summary>
            /// Resets the choice to -1 before closing, so the viewer result reads as cancelled.
            /// </summary>
            [FxCommand(Caption = "!strMethodFxFormToolBarControlsCloseCaption")]
            public void CloseWindow()
            {
                this.exportSelected = -1;
                CloseViewers();
            }
        }

        /// <summary>
        /// Print counterpart of SpvExportUnit. PrintSelected holds the choice after the viewer
        /// closes.
        /// </summary>
        [FxClass(UIClass=true, Translate=false)]
        internal class SpvPrintUnit : SpvExportUnitAndPrint
        {
            /// <summary>
            /// -1 until a command runs: 1 means this unit was printed, 0 means print all, -1 means
            /// closed.
            /// </summary>
            private int printSelected = -1;

            public SpvPrintUnit(VSUnit _parent) : base(_parent) { }

            [FxProperty(NoUI = true)]
            public int PrintSelected
            {
                get
                {
                    return printSelected;
                }
            }

            /// <summary>
            /// Prints this unit immediately, then closes the viewer. PrintObject returns false for
            /// this choice.
            /// </summary>
            [FxCommand]
            public void PrintThis()
            {
                this.printSelected = 1;
                PrintSelectedUnit();
                CloseViewers();
            }

            /// <summary>
            /// Only records 0 and closes. No printing happens here, and PrintObject returns true.
            /// </summary>
            [FxCommand]
            public void PrintAll()
            {
                this.printSelected = 0;
                CloseViewers();
            }

            /// <summary>
            /// Sets -1 and closes, so PrintObject returns false.
            /// </summary>
            [FxCommand(Caption = "!strMethodFxFormToolBarControlsCloseCaption")]
            public void CloseWindow()
            {
                this.printSelected = -1;
                CloseViewers();
            }

        }
    }
}
