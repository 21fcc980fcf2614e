/*
 * Holds a configuration record covering general data, network, cameras, motion detection, time
 * table, events, access and MISAREL settings. Most values are plain strings or string arrays
 * exposed through properties tagged with FxPropertyAttribute. Scalar settings are simple get/set
 * pairs. Each tabular group is a set of NoUI String[] properties gathered by a lazily built
 * SpvViewArrays property, which registers those arrays by name through reflection and points back
 * at this instance. The Boolean ...Visible properties raise a matching event on every assignment.
 * Serialization goes through the framework's reflection helpers, and PrepareForView shows or hides
 * the MISAREL section from a flag set by ShowMisarelSection or HideMisarelSection.
 */
#region "Using"

using System;
using System.Drawing;
using System.Runtime.Serialization;

using CymeNix.Framework;
using CymeNix.Framework.Database;
using CymeNix.Framework.UI;

using CymeNix.Supervisor.UI;
using CymeNix.Supervisor;

#endregion

namespace CymeNix.Supervisor.Objects
{
	/// <summary>
	/// class SpvConfiguration
	/// </summary>
    [FxClassAttribute(Viewers = FxClassViewers.WinUI, Translate = false)]

    public class SpvConfiguration: FxObject		
	{
		#region Attributes

        /// <summary>
        /// Stays at DateTime.MinValue, the default for DateTime, until RecordingDateTime is
        /// assigned; it and uploadDateTime are exposed only through properties marked NoUI.
        /// </summary>
        private DateTime recordingDateTime;
        private DateTime uploadDateTime;

        /// <summary>
        /// Assigned only by the parameterless constructor, which passes this instance to
        /// MainInfoControls; the deserializing constructor does not create it itself.
        /// </summary>
        private MainInfoControls mainInfo;

        //Principal
        private String unitName;
        /// <summary>
        /// The address, city, postal code, region and country fields are free text; the setters
        /// only assign, so any string, including null or empty, is stored as given.
        /// </summary>
        private String address;
        private String city;
        private String postalCode;
        private String region;
        private String country;
        private String liveVideoQuality;
        private String recordedVideoQuality;
        /// <summary>
        /// Like every ...Visible flag in this class except the MISAREL user flag, this one starts
        /// true and changes only through its property, whose setter raises the matching event.
        /// </summary>
        private Boolean audioSettingsLabelVisible = true;
        private String inputDevice;
        private Boolean inputDeviceVisible = true;
        private String inputVolume;
        private Boolean inputVolumeVisible = true;
        private String outputVolume;
        private Boolean outputVolumeVisible = true;
        private String emailLanguage;

        //Red
        private String ipAddress;
        /// <summary>
        /// The network values from ipAddress to gateway are kept as strings and never parsed here,
        /// so any conversion to an address is left to code that reads them.
        /// </summary>
        private String mask;
        private String dns1;
        private String dns2;
        private String gateway;

        /// <summary>
        /// The VAV block, from vavFrom to vavSupervisorPort2, is stored as text too; a port such as
        /// "8080" stays a string because this class never converts it to a number.
        /// </summary>
        private String vavFrom;
        private String vavDestination;
        private String smtpServer; 

        private String vavSendEmail;

        private String vavSupervisorIp1;
        private String vavSupervisorPort1;

        private String vavSupervisorIp2;
        private String vavSupervisorPort2;
                
        /// <summary>
        /// Bandwidth, upload and port values are all strings with no range check, so "70000" or an
        /// empty string is kept unchanged.
        /// </summary>
        private String lanBandwidth;
        private String maxNetWorkUpload;
        private String videoPort;
        private String httpPort;
        private String rtpPort;
        private Boolean rtpPortVisible = true;
        private String sipPort;
        private Boolean sipPortVisible = true;

        private String dynamicIp;
        private String connectionType;
        private String ntpServer;
        /// <summary>
        /// validIps and validIpRanges are single strings; any separator between several entries
        /// inside them is not interpreted by this class.
        /// </summary>
        private String validIps;
        private String validIpRanges; 

        //Camaras

        private SpvViewArrays camerasList;

        /// <summary>
        /// The camera arrays are independent references with no length coupling here. CamerasList
        /// receives them only as PropertyInfo entries, so nothing in this class keeps their lengths
        /// consistent.
        /// </summary>
        private String[] camerasName;
        private String[] sensorName;
        private String[] sensorCost;
        private String[] workingFrecs;
        private String[] nonWorkingFrecs;
        private String[] trigguer;
        private String[] eventFrecs;
        private String[] preEvents;
        private String[] postEvents;
        private String[] domeId;
        private String[] presetNames;
        private String[] camPermissions;

        private String vgaMonitor;

        /// <summary>
        /// domeProtocol and domeBaudrate are scalar strings shown under the cameras section, not
        /// columns of CamerasList.
        /// </summary>
        private String domeProtocol; 
        private String domeBaudrate;

        private String remoteSequence;
        private String localSequence; 

        //Deteccin de movimiento
        private SpvViewArrays vmdList;

        /// <summary>
        /// Backing arrays for the seven columns VMDList registers; VMDList adds VmdGrid before
        /// Sensitivity, the reverse of the field order here.
        /// </summary>
        private String[] vmdNumber;
        private String[] vmdCamera;
        private String[] vmdActivate;
        private String[] vmdEvent;
        private String[] vmdSendEmail;
        private String[] sensitivity;
        private String[] vmdGrid;

        //Tabla de tiempo
        private String input8Label = "";
        private String openContact;
        private Boolean openContactVisible = true;
        private String closeContact;
        private Boolean closeContactVisible = true;
        
        /// <summary>
        /// Built on first read of ShiftsList from the nine shift arrays below; null until then.
        /// </summary>
        private SpvViewArrays shiftsList;

        private String[] shiftInitHour;
        private String[] shiftEndHour;
        private String[] shiftMonday; 
        private String[] shiftTuesday;
        private String[] shiftWednesday; 
        private String[] shiftThursday; 
        private String[] shiftFriday; 
        private String[] shiftSaturday; 
        private String[] shiftSunday;

        /// <summary>
        /// A string, so the amount and any unit it contains are left to whoever reads it.
        /// </summary>
        private String deleteImgsOlderThan;
        private String timeregion;
        private String timezone;

        //Eventos
        private SpvViewArrays inputsList;

        /// <summary>
        /// Backing arrays for the six columns InputsList registers, in the same order as declared
        /// here.
        /// </summary>
        private String[] inputName;
        private String[] inputType;
        private String[] inputEnabledValue; 
        private String[] inputCameras;
        private String[] inputIsAlarm;
        private String[] inputSendEmail; 

        /// <summary>
        /// Built on first read of OutputsList with two columns, OutputName then OutputFunction.
        /// </summary>
        private SpvViewArrays outputsList;

        private String[] outputName;
        private String[] outputFunction; 
        
        //Acceso

        private String administratorUser;
        private String supervisorUser;
        private String operatorUser;
        private String misarelUser;
        /// <summary>
        /// Holds the value of MisarelUserVisible, which is separate from the event of the same
        /// name. It starts false, whereas the other visibility flags start true.
        /// </summary>
        private Boolean misarelUserVisibleChanged;
        /// <summary>
        /// Read only by PrepareForView. Because it defaults to false, the MISAREL section is set
        /// Hidden unless ShowMisarelSection ran before the view is prepared.
        /// </summary>
        private Boolean showMisarel = false;

        //Configure MISAREL.
        
        private SpvViewArrays pecosList;

        /// <summary>
        /// Backing arrays for the eleven columns PecosList registers, added there in this same
        /// order.
        /// </summary>
        private String[] misarelNumber;
        private String[] misarelName;
        private String[] misarelCamera;
        private String[] misarelActivate;
        private String[] misarelInOut;
        private String[] misarelLineOrigin;
        private String[] misarelLinePersonWidth;
        private String[] misarelPersonWidth;
        private String[] misarelSensibility;
        private String[] misarelCost;
        private String[] misarelMode;

		#endregion

		#region Constructors

        /// <summary>
        /// Writes the base class's data first and then this class's members through the framework's
        /// reflection helper. The type is passed as typeof(SpvConfiguration), not GetType().
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Runs before the reflection pass so the base entries go in first; the deserializing
            // constructor reads them back in the same order.
            base.GetObjectData(info, context);

            base.SerializeByReflexion(info, typeof(SpvConfiguration));

            return;
        }

        /// <summary>
        /// Mirror of GetObjectData. base(info, context) restores the base state, then
        /// DeserializeByReflexion reads this class's members, and only after that
        /// AfterSerializeConstructor runs. Keep this sequence aligned with GetObjectData when
        /// adding members or steps.
        /// </summary>
        public SpvConfiguration(SerializationInfo info, StreamingContext context)
            :
            base(info, context)
        {

            DeserializeByReflexion(info, typeof(SpvConfiguration));

            // Called after the members are read, so it sees the restored values; MainInfo is not
            // created here as it is in the parameterless constructor.
            AfterSerializeConstructor(info, typeof(SpvConfiguration));
            return;
        }

		/// <summary>
		/// Only MainInfo is created eagerly. The SpvViewArrays lists appear on the first read of
		/// their properties, and every string and array field starts null.
		/// </summary>
		public SpvConfiguration() : base()
		{
            // Passes this object to MainInfoControls, so the control set is tied to this
            // particular configuration instance.
            MainInfo = new MainInfoControls(this);
            return;
		}

		#endregion

        #region Properties

        /// <summary>
        /// Marked NoUI and given no Section; the setter stores the DateTime exactly as passed, with
        /// no conversion of its Kind.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public DateTime RecordingDateTime
        {
            get
            {
                return recordingDateTime;
            }
            set
            {
                recordingDateTime = value;
            }
        }

        /// <summary>
        /// Same pattern as RecordingDateTime: a NoUI timestamp with a plain setter.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public DateTime UploadDateTime
        {
            get
            {
                return uploadDateTime;
            }
            set
            {
                uploadDateTime = value;
            }
        }

        /// <summary>
        /// Flagged NoDB with the Collection wrapper style, the same pair used by the list
        /// properties. The setter replaces the reference outright, and nothing recreates MainInfo,
        /// so assigning null leaves it null.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection)]
        public MainInfoControls MainInfo
        {
            get
            {
                return mainInfo;
            }
            set
            {
                mainInfo = value;
            }
        }

        /// <summary>
        /// A read-only heading entry. The getter always returns an empty string and there is no
        /// setter, so only its attribute carries information. The other ...Label properties that
        /// return "" follow the same pattern.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionGeneralData", Label = "!strClassSpvUnitGroupSingleUnitCollectionName",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String UnitLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Labelled with a generic object-name key rather than a SpvVirtualUnit key, unlike the
        /// address entries that follow.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionGeneralData", Label = "!strPropertyFxDBObjectNameLabel", MaxPerRow = 2)]
        public String UnitName
        {
            get
            {
                return unitName;
            }
            set
            {
                unitName = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionGeneralData", Label = "!strPropertySpvVirtualUnitAddressLabel", MaxPerRow = 2)]
        public String Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionGeneralData", Label = "!strPropertySpvVirtualUnitCityLabel", MaxPerRow = 2)]
        public String City
        {
            get
            {
                return city;
            }
            set
            {
                city = value;
            }
        }

        /// <summary>
        /// Declared with the lowercase string alias, which is the same type as String.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionGeneralData", Label = "!strPropertySpvVirtualUnitZipCodeLabel", MaxPerRow = 2)]
        public string PostalCode
        {
            get
            {
                return postalCode;
            }
            set
            {
                postalCode = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionGeneralData", Label = "!strPropertySpvVirtualUnitRegionLabel", MaxPerRow = 2)]
        public String Region
        {
            get
            {
                return region;
            }
            set
            {
                region = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionGeneralData", Label = "!strPropertySpvVirtualUnitCountryLabel", MaxPerRow = 2)]
        public String Country
        {
            get
            {
                return country;
            }
            set
            {
                country = value;
            }
        }

        /// <summary>
        /// A heading with no Label key, unlike UnitLabel; it always returns an empty string.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionGeneralData",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String VideoSettingsLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Stored as free text; no list of allowed quality values is checked here, and the same
        /// holds for RecordedVideoQuality.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionGeneralData", MaxPerRow = 2)]
        public String LiveVideoQuality
        {
            get
            {
                return liveVideoQuality;
            }
            set
            {
                liveVideoQuality = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionGeneralData", MaxPerRow = 2)]
        public String RecordedVideoQuality
        {
            get
            {
                return recordedVideoQuality;
            }
            set
            {
                recordedVideoQuality = value;
            }
        }

        [FxPropertyAttribute(NoDB = true, Section = "!strSectionGeneralData",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String AudioSettingsLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// A NoUI flag. The setter stores the new value and then raises
        /// AudioSettingsLabelVisibleChanged, even when the value did not change, so a handler
        /// reading the property sees the new value.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public Boolean AudioSettingsLabelVisible
        {
            get
            {
                return audioSettingsLabelVisible;
            }
            set
            {
                audioSettingsLabelVisible = value;
                // The null check skips raising when nothing is subscribed. A handler receives this
                // object as sender and EventArgs.Empty.
                if (AudioSettingsLabelVisibleChanged != null)
                {
                    AudioSettingsLabelVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised only from the AudioSettingsLabelVisible setter.
        /// </summary>
        public event EventHandler AudioSettingsLabelVisibleChanged;

        /// <summary>
        /// InputDevice, InputVolume and OutputVolume are the only entries tagged MaxPerRow = 3.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionGeneralData", MaxPerRow = 3)]
        public String InputDevice
        {
            get
            {
                return inputDevice;
            }
            set
            {
                inputDevice = value;
            }
        }

        /// <summary>
        /// Same store-then-raise pattern as AudioSettingsLabelVisible, here with
        /// InputDeviceVisibleChanged.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public Boolean InputDeviceVisible
        {
            get
            {
                return inputDeviceVisible;
            }
            set
            {
                inputDeviceVisible = value;
                if (InputDeviceVisibleChanged != null)
                {
                    InputDeviceVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler InputDeviceVisibleChanged;

        /// <summary>
        /// Volume is kept as a string with no numeric range enforced, so "150" or "-1" is stored as
        /// given.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionGeneralData", MaxPerRow = 3)]
        public String InputVolume
        {
            get
            {
                return inputVolume;
            }
            set
            {
                inputVolume = value;
            }
        }

        /// <summary>
        /// Store-then-raise flag paired with InputVolume; raises InputVolumeVisibleChanged on every
        /// set.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public Boolean InputVolumeVisible
        {
            get
            {
                return inputVolumeVisible;
            }
            set
            {
                inputVolumeVisible = value;
                if (InputVolumeVisibleChanged != null)
                {
                    InputVolumeVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler InputVolumeVisibleChanged;

        [FxPropertyAttribute(Section = "!strSectionGeneralData", MaxPerRow = 3)]
        public String OutputVolume
        {
            get
            {
                return outputVolume;
            }
            set
            {
                outputVolume = value;
            }
        }

        /// <summary>
        /// Store-then-raise flag paired with OutputVolume; raises OutputVolumeVisibleChanged on
        /// every set.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public Boolean OutputVolumeVisible
        {
            get
            {
                return outputVolumeVisible;
            }
            set
            {
                outputVolumeVisible = value;
                if (OutputVolumeVisibleChanged != null)
                {
                    OutputVolumeVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler OutputVolumeVisibleChanged;

        [FxPropertyAttribute(NoDB = true, Section = "!strSectionGeneralData",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String EmailLanguageLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// The only non-heading general entry with MaxPerRow = 1; stored as free text.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionGeneralData", MaxPerRow = 1)]
        public String EmailLanguage
        {
            get
            {
                return emailLanguage;
            }
            set
            {
                emailLanguage = value;
            }
        }

        /// <summary>
        /// The first entry tagged with the network Section key; it returns an empty string like the
        /// other headings.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionNetwork",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String NetworkLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// The setter only assigns, so a value with an out-of-range octet or plain words is stored
        /// unchanged.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String IpAddress
        {
            get
            {
                return ipAddress;
            }
            set
            {
                ipAddress = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String Mask
        {
            get
            {
                return mask;
            }
            set
            {
                mask = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String Dns1
        {
            get
            {
                return dns1;
            }
            set
            {
                dns1 = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String Dns2
        {
            get
            {
                return dns2;
            }
            set
            {
                dns2 = value;
            }
        }

        /// <summary>
        /// Tagged MaxPerRow = 1, while the four address entries before it use 2.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 1)]
        public String Gateway
        {
            get
            {
                return gateway;
            }
            set
            {
                gateway = value;
            }
        }

        [FxPropertyAttribute(NoDB = true, Section = "!strSectionNetwork",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String VAVSettingsLabel
        {
            get
            {
                return "";
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String VavFrom
        {
            get
            {
                return vavFrom;
            }
            set
            {
                vavFrom = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String VavDestination
        {
            get
            {
                return vavDestination;
            }
            set
            {
                vavDestination = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String SmtpServer
        {
            get
            {
                return smtpServer;
            }
            set
            {
                smtpServer = value;
            }
        }

        /// <summary>
        /// A String rather than a Boolean, so whatever yes/no encoding the caller uses is kept as
        /// text.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String VavSendEmail
        {
            get
            {
                return vavSendEmail;
            }
            set
            {
                vavSendEmail = value;
            }
        }

        /// <summary>
        /// The two supervisor endpoints are independent pairs; nothing ties Ip1 to Port1 or checks
        /// that one is set when the other is.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String VavSupervisorIp1
        {
            get
            {
                return vavSupervisorIp1;
            }
            set
            {
                vavSupervisorIp1 = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String VavSupervisorPort1
        {
            get
            {
                return vavSupervisorPort1;
            }
            set
            {
                vavSupervisorPort1 = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String VavSupervisorIp2
        {
            get
            {
                return vavSupervisorIp2;
            }
            set
            {
                vavSupervisorIp2 = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String VavSupervisorPort2
        {
            get
            {
                return vavSupervisorPort2;
            }
            set
            {
                vavSupervisorPort2 = value;
            }
        }

        /// <summary>
        /// A heading entry for the bandwidth and port settings; it always returns an empty string.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionNetwork",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String AdvancedNetLabel
        {
            get
            {
                return "";
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String LanBandwidth
        {
            get
            {
                return lanBandwidth;
            }
            set
            {
                lanBandwidth = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String MaxNetWorkUpload
        {
            get
            {
                return maxNetWorkUpload;
            }
            set
            {
                maxNetWorkUpload = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String VideoPort
        {
            get
            {
                return videoPort;
            }
            set
            {
                videoPort = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String HttpPort
        {
            get
            {
                return httpPort;
            }
            set
            {
                httpPort = value;
            }
        }

        /// <summary>
        /// Has its own Label key and a companion RTPPortVisible flag; the port value itself raises
        /// no event.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionNetwork", Label = "!strPropertySpvMiscellaneousPersistentAudioRTPPortLabel", MaxPerRow = 2)]
        public String RTPPort
        {
            get
            {
                return rtpPort;
            }
            set
            {
                rtpPort = value;
            }
        }

        /// <summary>
        /// Store-then-raise flag for the RTP port entry; it defaults to true.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public Boolean RTPPortVisible
        {
            get
            {
                return rtpPortVisible;
            }
            set
            {
                rtpPortVisible = value;
                // Raised after the field is updated, so a handler sees the new value.
                if (RTPPortVisibleChanged != null)
                {
                    RTPPortVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler RTPPortVisibleChanged;

        /// <summary>
        /// Mirrors RTPPort with its own Label key and a SIPPortVisible flag.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionNetwork", Label = "!strPropertySpvMiscellaneousPersistentAudioSIPPortLabel", MaxPerRow = 2)]
        public String SIPPort
        {
            get
            {
                return sipPort;
            }
            set
            {
                sipPort = value;
            }
        }

        /// <summary>
        /// Store-then-raise flag for the SIP port entry; it defaults to true.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public Boolean SIPPortVisible
        {
            get
            {
                return sipPortVisible;
            }
            set
            {
                sipPortVisible = value;
                if (SIPPortVisibleChanged != null)
                {
                    SIPPortVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler SIPPortVisibleChanged;

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String DynamicIp
        {
            get
            {
                return dynamicIp;
            }
            set
            {
                dynamicIp = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String ConnectionType
        {
            get
            {
                return connectionType;
            }
            set
            {
                connectionType = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork", MaxPerRow = 2)]
        public String NtpServer
        {
            get
            {
                return ntpServer;
            }
            set
            {
                ntpServer = value;
            }
        }

        /// <summary>
        /// No MaxPerRow is given here or on ValidIpRanges, unlike the other network entries.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionNetwork")]
        public String ValidIps
        {
            get
            {
                return validIps;
            }
            set
            {
                validIps = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionNetwork")]
        public String ValidIpRanges
        {
            get
            {
                return validIpRanges;
            }
            set
            {
                validIpRanges = value;
            }
        }


        


        /// <summary>
        /// The heading for the cameras section; it always returns an empty string.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionCamerasInfo",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String CamerasLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Height = 250 is set here, as on VMDList and PecosList but not on ShiftsList, InputsList
        /// or OutputsList.
        /// </summary>
        [FxPropertyAttribute(Height = 250, NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection,
         Section = "!strSectionCamerasInfo", MaxPerRow = 1)]
        public SpvViewArrays CamerasList
        {
            get
            {
                // Built lazily: the first read creates the SpvViewArrays and fills it, and later
                // reads return the same instance. Columns are therefore registered once per
                // instance, unless the field is reset to null through the setter.
                if (this.camerasList == null)
                {
                    this.camerasList = new SpvViewArrays();

                    // Columns are found with Type.GetProperty by exact name, which returns null
                    // when no public property matches. Renaming one of these properties without
                    // changing its string adds a null entry. The order of the Add calls is the
                    // registered order, ten entries for this list.
                    this.camerasList.Properties.Add(this.GetType().GetProperty("CamerasName"));
                    this.camerasList.Properties.Add(this.GetType().GetProperty("WorkingFrecs"));
                    this.camerasList.Properties.Add(this.GetType().GetProperty("NonWorkingFrecs"));
                    this.camerasList.Properties.Add(this.GetType().GetProperty("Trigguer"));
                    this.camerasList.Properties.Add(this.GetType().GetProperty("EventFrecs"));
                    this.camerasList.Properties.Add(this.GetType().GetProperty("PreEvents"));
                    this.camerasList.Properties.Add(this.GetType().GetProperty("PostEvents"));
                    this.camerasList.Properties.Add(this.GetType().GetProperty("DomeId"));
                    this.camerasList.Properties.Add(this.GetType().GetProperty("PresetNames"));
                    this.camerasList.Properties.Add(this.GetType().GetProperty("CamPermissions"));                    

                    // ClassType comes from GetType(), so for a derived class it is the derived
                    // type, not SpvConfiguration. ClassUsed points the list back at this instance.
                    this.camerasList.ClassType = this.GetType();
                    this.camerasList.ClassUsed = this;
                }

                return this.camerasList;
            }
            set
            {
                // Stores the value whenever it differs by !=. Assigning null clears the field, so
                // the next get builds a fresh list with the default columns.
                if (camerasList != value)
                {
                    camerasList = value;
                }
            }
        }

        /// <summary>
        /// A NoUI column array reached through CamerasList. The getter returns the stored array
        /// itself, so a caller writing elements changes this object's data directly.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] CamerasName
        {
            get
            {
                return this.camerasName;
            }
            set
            {
                this.camerasName = value;
            }
        }

        /// <summary>
        /// A NoUI array with its own field and plain get/set; CamerasList does not register it by
        /// name.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] SensorName
        {
            get
            {
                return this.sensorName;
            }
            set
            {
                this.sensorName = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] SensorCost
        {
            get
            {
                return this.sensorCost;
            }
            set
            {
                this.sensorCost = value;
            }
        }

        /// <summary>
        /// Registered in CamerasList by this exact name; any rename must update that string.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] WorkingFrecs
        {
            get
            {
                return this.workingFrecs;
            }
            set
            {
                this.workingFrecs = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] NonWorkingFrecs
        {
            get
            {
                return this.nonWorkingFrecs;
            }
            set
            {
                this.nonWorkingFrecs = value;
            }
        }

        /// <summary>
        /// Registered in CamerasList under this exact spelling, so changing the property name
        /// breaks that lookup.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] Trigguer
        {
            get
            {
                return this.trigguer;
            }
            set
            {
                this.trigguer = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] EventFrecs
        {
            get
            {
                return this.eventFrecs;
            }
            set
            {
                this.eventFrecs = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] PreEvents
        {
            get
            {
                return this.preEvents;
            }
            set
            {
                this.preEvents = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] PostEvents
        {
            get
            {
                return this.postEvents;
            }
            set
            {
                this.postEvents = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] DomeId
        {
            get
            {
                return this.domeId;
            }
            set
            {
                this.domeId = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] PresetNames
        {
            get
            {
                return this.presetNames;
            }
            set
            {
                this.presetNames = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] CamPermissions
        {
            get
            {
                return this.camPermissions;
            }
            set
            {
                this.camPermissions = value;
            }
        }

        /// <summary>
        /// A scalar string in the cameras section, outside CamerasList.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionCamerasInfo", MaxPerRow = 1)]
        public String VgaMonitor
        {
            get
            {
                return vgaMonitor;
            }
            set
            {
                vgaMonitor = value;
            }
        }

        [FxPropertyAttribute(NoDB = true, Section = "!strSectionCamerasInfo",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String DomesLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Free text like DomeBaudrate; no protocol list or numeric baud check exists here.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionCamerasInfo", MaxPerRow = 2)]
        public String DomeProtocol
        {
            get
            {
                return domeProtocol;
            }
            set
            {
                domeProtocol = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionCamerasInfo", MaxPerRow = 2)]
        public String DomeBaudrate
        {
            get
            {
                return domeBaudrate;
            }
            set
            {
                domeBaudrate = value;
            }
        }

        [FxPropertyAttribute(NoDB = true, Section = "!strSectionCamerasInfo",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String SequenceLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// RemoteSequence and LocalSequence are each one string, not arrays, and each sits on its
        /// own row with MaxPerRow = 1.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionCamerasInfo", MaxPerRow = 1)]
        public String RemoteSequence
        {
            get
            {
                return remoteSequence;
            }
            set
            {
                remoteSequence = value;
            }
        }

        [FxPropertyAttribute(Section = "!strSectionCamerasInfo", MaxPerRow = 1)]
        public String LocalSequence
        {
            get
            {
                return localSequence;
            }
            set
            {
                localSequence = value;
            }
        }
       


        /// <summary>
        /// The motion-detection table; same lazy build and setter behaviour as CamerasList.
        /// </summary>
        [FxPropertyAttribute(Height = 250, NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection,
         Section = "!strSectionVMDsInfo", MaxPerRow = 1)]
        public SpvViewArrays VMDList
        {
            get
            {
                // The first read creates and fills the list, and later reads reuse it.
                if (this.vmdList == null)
                {
                    this.vmdList = new SpvViewArrays();

                    // Seven entries are added by name. VmdGrid is added before Sensitivity, so the
                    // registered order differs from the declaration order of these properties.
                    this.vmdList.Properties.Add(this.GetType().GetProperty("VmdNumber"));
                    this.vmdList.Properties.Add(this.GetType().GetProperty("VmdCamera"));
                    this.vmdList.Properties.Add(this.GetType().GetProperty("VmdActivate"));
                    this.vmdList.Properties.Add(this.GetType().GetProperty("VmdEvent"));
                    this.vmdList.Properties.Add(this.GetType().GetProperty("VmdSendEmail"));
                    this.vmdList.Properties.Add(this.GetType().GetProperty("VmdGrid"));
                    this.vmdList.Properties.Add(this.GetType().GetProperty("Sensitivity"));                    

                    this.vmdList.ClassType = this.GetType();
                    this.vmdList.ClassUsed = this;
                }

                return this.vmdList;
            }
            set
            {
                if (vmdList != value)
                {
                    vmdList = value;
                }
            }
        }

        /// <summary>
        /// A NoUI column array returned by reference, like the other VMD arrays.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] VmdNumber
        {
            get
            {
                return this.vmdNumber;
            }
            set
            {
                this.vmdNumber = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] VmdCamera
        {
            get
            {
                return this.vmdCamera;
            }
            set
            {
                this.vmdCamera = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] VmdActivate
        {
            get
            {
                return this.vmdActivate;
            }
            set
            {
                this.vmdActivate = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] VmdEvent
        {
            get
            {
                return this.vmdEvent;
            }
            set
            {
                this.vmdEvent = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] VmdSendEmail
        {
            get
            {
                return this.vmdSendEmail;
            }
            set
            {
                this.vmdSendEmail = value;
            }
        }

        /// <summary>
        /// Registered last in VMDList, though declared before VmdGrid.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] Sensitivity
        {
            get
            {
                return this.sensitivity;
            }
            set
            {
                this.sensitivity = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] VmdGrid
        {
            get
            {
                return this.vmdGrid;
            }
            set
            {
                this.vmdGrid = value;
            }
        }



        /// <summary>
        /// Unlike the other headings, this one has a backing field and a setter and starts as an
        /// empty string, so its text can be changed at run time.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionTimeTable",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String Input8Label
        {
            get
            {
                return input8Label;
            }
            set
            {
                input8Label = value;
            }
        }

        /// <summary>
        /// Declared with the lowercase string alias; it is paired with the OpenContactVisible flag.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionTimeTable", MaxPerRow = 1)]
        public string OpenContact
        {
            get
            {
                return openContact;
            }
            set
            {
                openContact = value;
            }
        }

        /// <summary>
        /// Store-then-raise flag; raises OpenContactVisibleChanged on every set, changed or not.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public Boolean OpenContactVisible
        {
            get
            {
                return openContactVisible;
            }
            set
            {
                openContactVisible = value;
                if (OpenContactVisibleChanged != null)
                {
                    OpenContactVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler OpenContactVisibleChanged;

        /// <summary>
        /// Paired with CloseContactVisible, in the same way as OpenContact.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionTimeTable", MaxPerRow = 1)]
        public String CloseContact
        {
            get
            {
                return closeContact;
            }
            set
            {
                closeContact = value;
            }
        }

        /// <summary>
        /// Store-then-raise flag; raises CloseContactVisibleChanged on every set.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public Boolean CloseContactVisible
        {
            get
            {
                return closeContactVisible;
            }
            set
            {
                closeContactVisible = value;
                if (CloseContactVisibleChanged != null)
                {
                    CloseContactVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler CloseContactVisibleChanged;



        /// <summary>
        /// The heading for the shift table; it always returns an empty string.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionTimeTable",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String TimeTableLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// The shift table with no Height given; otherwise built and replaced like CamerasList.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection,
         Section = "!strSectionTimeTable", MaxPerRow = 1)]
        public SpvViewArrays ShiftsList
        {
            get
            {
                // Created and filled on first read only.
                if (this.shiftsList == null)
                {
                    this.shiftsList = new SpvViewArrays();

                    // Nine entries: the start and end hour arrays, then one array per weekday from
                    // Monday to Sunday.
                    this.shiftsList.Properties.Add(this.GetType().GetProperty("ShiftInitHour"));
                    this.shiftsList.Properties.Add(this.GetType().GetProperty("ShiftEndHour"));
                    this.shiftsList.Properties.Add(this.GetType().GetProperty("ShiftMonday"));
                    this.shiftsList.Properties.Add(this.GetType().GetProperty("ShiftTuesday"));
                    this.shiftsList.Properties.Add(this.GetType().GetProperty("ShiftWednesday"));
                    this.shiftsList.Properties.Add(this.GetType().GetProperty("ShiftThursday"));
                    this.shiftsList.Properties.Add(this.GetType().GetProperty("ShiftFriday"));
                    this.shiftsList.Properties.Add(this.GetType().GetProperty("ShiftSaturday"));
                    this.shiftsList.Properties.Add(this.GetType().GetProperty("ShiftSunday"));                    

                    this.shiftsList.ClassType = this.GetType();
                    this.shiftsList.ClassUsed = this;
                }

                return this.shiftsList;
            }
            set
            {
                if (shiftsList != value)
                {
                    shiftsList = value;
                }
            }
        }

        /// <summary>
        /// Hours are strings. No format is checked, and nothing compares a start hour with the
        /// matching ShiftEndHour element.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] ShiftInitHour
        {
            get
            {
                return this.shiftInitHour;
            }
            set
            {
                this.shiftInitHour = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] ShiftEndHour
        {
            get
            {
                return this.shiftEndHour;
            }
            set
            {
                this.shiftEndHour = value;
            }
        }

        /// <summary>
        /// One of the seven weekday arrays. Each is a separate reference, so their lengths can
        /// differ from the hour arrays.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] ShiftMonday
        {
            get
            {
                return this.shiftMonday;
            }
            set
            {
                this.shiftMonday = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] ShiftTuesday
        {
            get
            {
                return this.shiftTuesday;
            }
            set
            {
                this.shiftTuesday = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] ShiftWednesday
        {
            get
            {
                return this.shiftWednesday;
            }
            set
            {
                this.shiftWednesday = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] ShiftThursday
        {
            get
            {
                return this.shiftThursday;
            }
            set
            {
                this.shiftThursday = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] ShiftFriday
        {
            get
            {
                return this.shiftFriday;
            }
            set
            {
                this.shiftFriday = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] ShiftSaturday
        {
            get
            {
                return this.shiftSaturday;
            }
            set
            {
                this.shiftSaturday = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] ShiftSunday
        {
            get
            {
                return this.shiftSunday;
            }
            set
            {
                this.shiftSunday = value;
            }
        }


        /// <summary>
        /// The heading for the image deletion setting; it always returns an empty string.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionTimeTable",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String AutoDeletingLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Stored as a single string with no numeric validation in the setter.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionTimeTable", MaxPerRow = 1)]
        public String DeleteImgsOlderThan
        {
            get
            {
                return deleteImgsOlderThan;
            }
            set
            {
                deleteImgsOlderThan = value;
            }
        }

        [FxPropertyAttribute(NoDB = true, Section = "!strSectionTimeTable",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String TimeZoneLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Backed by timeregion and stored separately from TimeZone; nothing here checks that the
        /// two agree.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionTimeTable", MaxPerRow = 1)]
        public String TimeRegion
        {
            get
            {
                return timeregion;
            }
            set
            {
                timeregion = value;
            }
        }

        /// <summary>
        /// Its type is String; it is not the System.TimeZone class, despite sharing the name.
        /// </summary>
        [FxPropertyAttribute(Section = "!strSectionTimeTable", MaxPerRow = 1)]
        public String TimeZone
        {
            get
            {
                return timezone;
            }
            set
            {
                timezone = value;
            }
        }




        /// <summary>
        /// The heading for the inputs table; it always returns an empty string.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionEvents",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String InputsLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// The inputs table with no Height given; built lazily and replaced through the != setter
        /// like the other lists.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection,
         Section = "!strSectionEvents", MaxPerRow = 1)]
        public SpvViewArrays InputsList
        {
            get
            {
                // Created and filled on first read only.
                if (this.inputsList == null)
                {
                    this.inputsList = new SpvViewArrays();

                    // Six entries added by name, in the same order as the backing fields.
                    this.inputsList.Properties.Add(this.GetType().GetProperty("InputName"));
                    this.inputsList.Properties.Add(this.GetType().GetProperty("InputType"));
                    this.inputsList.Properties.Add(this.GetType().GetProperty("InputEnabledValue"));
                    this.inputsList.Properties.Add(this.GetType().GetProperty("InputCameras"));
                    this.inputsList.Properties.Add(this.GetType().GetProperty("InputIsAlarm"));
                    this.inputsList.Properties.Add(this.GetType().GetProperty("InputSendEmail"));
                    

                    this.inputsList.ClassType = this.GetType();
                    this.inputsList.ClassUsed = this;
                }

                return this.inputsList;
            }
            set
            {
                if (inputsList != value)
                {
                    inputsList = value;
                }
            }
        }

        /// <summary>
        /// A NoUI column array returned by reference.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] InputName
        {
            get
            {
                return this.inputName;
            }
            set
            {
                this.inputName = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] InputType
        {
            get
            {
                return this.inputType;
            }
            set
            {
                this.inputType = value;
            }
        }

        /// <summary>
        /// A string per input, so the enabled value is kept as text whatever form it takes.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] InputEnabledValue
        {
            get
            {
                return this.inputEnabledValue;
            }
            set
            {
                this.inputEnabledValue = value;
            }
        }
        
        /// <summary>
        /// One String per input; how several cameras might be encoded in one element is not defined
        /// here.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] InputCameras
        {
            get
            {
                return this.inputCameras;
            }
            set
            {
                this.inputCameras = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] InputIsAlarm
        {
            get
            {
                return this.inputIsAlarm;
            }
            set
            {
                this.inputIsAlarm = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] InputSendEmail
        {
            get
            {
                return this.inputSendEmail;
            }
            set
            {
                this.inputSendEmail = value;
            }
        }


        /// <summary>
        /// The heading for the outputs table; it always returns an empty string.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionEvents",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String OutputsLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// The smallest table, with only two columns; no Height given.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection,
         Section = "!strSectionEvents", MaxPerRow = 1)]
        public SpvViewArrays OutputsList
        {
            get
            {
                if (this.outputsList == null)
                {
                    this.outputsList = new SpvViewArrays();

                    // Two entries, name then function, found by exact property name.
                    this.outputsList.Properties.Add(this.GetType().GetProperty("OutputName"));
                    this.outputsList.Properties.Add(this.GetType().GetProperty("OutputFunction"));

                    this.outputsList.ClassType = this.GetType();
                    this.outputsList.ClassUsed = this;
                }

                return this.outputsList;
            }
            set
            {
                if (outputsList != value)
                {
                    outputsList = value;
                }
            }
        }

        /// <summary>
        /// A NoUI column array returned by reference, like OutputFunction.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] OutputName
        {
            get
            {
                return this.outputName;
            }
            set
            {
                this.outputName = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] OutputFunction
        {
            get
            {
                return this.outputFunction;
            }
            set
            {
                this.outputFunction = value;
            }
        }



        /// <summary>
        /// The heading for the access section; it always returns an empty string.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionAccess",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String UsersLabel
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Multiline with Length = 500, as on the other three user entries; none of them sets
        /// MaxPerRow.
        /// </summary>
        [FxPropertyAttribute(Multiline = true, Length = 500, Label = "!strUserAdministrator", Section = "!strSectionAccess")]
        public String AdministratorUser
        {
            get
            {
                return administratorUser;
            }
            set
            {
                administratorUser = value;
            }
        }

        [FxPropertyAttribute(Multiline = true, Length = 500, Label = "!strUserSupervisor", Section = "!strSectionAccess")]
        public String SupervisorUser
        {
            get
            {
                return supervisorUser;
            }
            set
            {
                supervisorUser = value;
            }
        }

        [FxPropertyAttribute(Multiline = true, Length = 500, Label = "!strUserOperator", Section = "!strSectionAccess")]
        public String OperatorUser
        {
            get
            {
                return operatorUser;
            }
            set
            {
                operatorUser = value;
            }
        }

        /// <summary>
        /// Tagged with the access Section key, not the MISAREL one, so the section state set in
        /// PrepareForView targets a different key. Its own visibility goes through
        /// MisarelUserVisible.
        /// </summary>
        [FxPropertyAttribute(Multiline = true, Length = 500, Label = "!strUserMisarel", Section = "!strSectionAccess")]
        public String MisarelUser
        {
            get
            {
                return misarelUser;
            }
            set
            {
                misarelUser = value;
            }
        }

        /// <summary>
        /// Reads and writes misarelUserVisibleChanged, which defaults to false. The setter then
        /// raises MisarelUserVisibleChanged, as the other flags do.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public Boolean MisarelUserVisible
        {
            get
            {
                return misarelUserVisibleChanged;
            }
            set
            {
                misarelUserVisibleChanged = value;
                if (MisarelUserVisibleChanged != null)
                {
                    MisarelUserVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised only from the MisarelUserVisible setter.
        /// </summary>
        public event EventHandler MisarelUserVisibleChanged;

        #region "MISAREL params."

        /// <summary>
        /// Sets the MISAREL section state from showMisarel before calling base.PrepareForView, so
        /// the base step runs with the state already chosen. ShowMisarelSection and
        /// HideMisarelSection affect a view only when this runs again.
        /// </summary>
        protected override void PrepareForView()
        {
            if (showMisarel)
            {
                SetSectionState("!strSectionMisarel", FxObjectSectionStates.Visible);
            }
            else
            {
                SetSectionState("!strSectionMisarel", FxObjectSectionStates.Hidden);
            }

            base.PrepareForView();
        }

        /// <summary>
        /// Only clears the flag; nothing is redrawn or raised here, and the section stays as it is
        /// until PrepareForView runs.
        /// </summary>
        public void HideMisarelSection()
        {
            showMisarel = false;
        }
        /// <summary>
        /// Only sets the flag; the section becomes Visible on the next PrepareForView.
        /// </summary>
        public void ShowMisarelSection()
        {
            showMisarel = true;
        }

        /// <summary>
        /// The heading for the MISAREL section; it always returns an empty string.
        /// </summary>
        [FxPropertyAttribute(NoDB = true, Section = "!strSectionMisarel",
            ForeColor = KnownColor.LightBlue, Transparent = true, MaxPerRow = 1)]
        public String MisarelLabel
        {
            get
            {
                return "";
            }
        }

        

        /// <summary>
        /// The MISAREL table, the largest list; same lazy build and setter behaviour as
        /// CamerasList.
        /// </summary>
        [FxPropertyAttribute(Height = 250, NoDB = true, Wrapper = FxPropertyWrapperStyle.Collection,
         Section = "!strSectionMisarel", MaxPerRow = 1)]
        public SpvViewArrays PecosList
        {
            get
            {
                // Created and filled on first read only.
                if (this.pecosList == null)
                {
                    this.pecosList = new SpvViewArrays();

                    // Eleven entries found by exact property name, from MisarelNumber to
                    // MisarelMode.
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelNumber"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelName"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelCamera"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelActivate"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelInOut"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelLineOrigin"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelLinePersonWidth"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelPersonWidth"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelSensibility"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelCost"));
                    this.pecosList.Properties.Add(this.GetType().GetProperty("MisarelMode"));

                    this.pecosList.ClassType = this.GetType();
                    this.pecosList.ClassUsed = this;
                }

                return this.pecosList;
            }
            set
            {
                if (pecosList != value)
                {
                    pecosList = value;
                }
            }
        }

        /// <summary>
        /// A NoUI column array returned by reference, like the other MISAREL arrays.
        /// </summary>
        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelNumber
        {
            get
            {
                return this.misarelNumber;
            }
            set
            {
                this.misarelNumber = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelName
        {
            get
            {
                return this.misarelName;
            }
            set
            {
                this.misarelName = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelCamera
        {
            get
            {
                return this.misarelCamera;
            }
            set
            {
                this.misarelCamera = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelActivate
        {
            get
            {
                return this.misarelActivate;
            }
            set
            {
                this.misarelActivate = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelInOut
        {
            get
            {
                return this.misarelInOut;
            }
            set
            {
                this.misarelInOut = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelLineOrigin
        {
            get
            {
                return this.misarelLineOrigin;
            }
            set
            {
                this.misarelLineOrigin = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelLinePersonWidth
        {
            get
            {
                return this.misarelLinePersonWidth;
            }
            set
            {
                this.misarelLinePersonWidth = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelPersonWidth
        {
            get
            {
                return this.misarelPersonWidth;
            }
            set
            {
                this.misarelPersonWidth = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelSensibility
        {
            get
            {
                return this.misarelSensibility;
            }
            set
            {
                this.misarelSensibility = value;
            }
        }

        /// <summary>
        /// The only column array with a Label, reusing a sensor-cost key; the other columns carry
        /// only NoUI.
        /// </summary>
        [FxPropertyAttribute(NoUI = true, Label = "!strPropertySpvConfigurationSensorCostLabel")]
        public String[] MisarelCost
        {
            get
            {
                return this.misarelCost;
            }
            set
            {
                this.misarelCost = value;
            }
        }

        [FxPropertyAttribute(NoUI = true)]
        public String[] MisarelMode
        {
            get
            {
                return this.misarelMode;
            }
            set
            {
                this.misarelMode = value;
            }
        }

        #endregion


        /// <summary>
        /// Overrides the base lookup by name to report nothing: for every property name, find is
        /// set to false and null is returned. Values have to be read through the typed properties
        /// or reflection instead.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {            
            find = false;
            return null;
        }
        /// <summary>
        /// Returns false for every name and value without storing anything, so assignments have to
        /// go through the property setters.
        /// </summary>
        public override bool SetPropertyValue(string property, object value)
        {
            return false;
        }


        #endregion
    }
}
