/*
 * Holds the startup settings that FxStartupManager reads from and writes to the XML configuration
 * file. XmlSerializer maps each public read-write property to a child element of a Configuration
 * root with no namespace. It builds instances through the parameterless constructor, so the field
 * initializers below are the values that remain when an element is absent. Every member is a plain
 * field-backed property except Languages, which supplies a default list.
 */
using System.Xml.Serialization;
using CymeNix.Framework;

namespace CymeNix.Framework
{		
	[XmlRoot("Configuration", Namespace = "", IsNullable = false)]
	public class FxStartupSettings
	{
		private string  licenseNumber;
		private string  hardwareKey;
		private string  licenseOwner;
		private string  activationCode;
		/// <summary>
		/// Defaults for values the file may omit: freewareMode and vavSoundOff start as the string
		/// "0", vavWorkOption as 0, and lastUser as an empty string instead of null. The other
		/// strings stay null, and executionMode takes the enum's zero value.
		/// </summary>
		private string  freewareMode = "0";
		private string applicationName;
		private string applicationDescription;
		private string distributorName;
		private string workStationName;
		private FxExecutionModes executionMode;
		private string database;
		private string protocol;
		/// <summary>
		/// Ports are held as strings, so no range or format check happens on load.
		/// </summary>
		private string clientPort;
		private string serverPort;
		private string serverName;
		private string applicationDataPath;
		private string dBculture;
		private string uIculture;
		private string[] languages;
		private string[] servers;
        private string vavSoundOff = "0";
        private int vavWorkOption = 0;
        private string lastUser = "";
		
		public FxStartupSettings()
		{}
        
		public string LicenseNumber
		{
			get { return licenseNumber; }
			set { licenseNumber = value; }
		}

		public string HardwareKey
		{
			get { return hardwareKey; }
			set { hardwareKey = value; }
		}

		public string LicenseOwner
		{
			get { return licenseOwner; }
			set { licenseOwner = value; }
		}

		public string ActivationCode
		{
			get { return activationCode; }
			set { activationCode = value; }
		}

		public string FreewareMode
		{
			get { return freewareMode; }
			set { freewareMode = value; }
		}

		public string ApplicationName
		{
			get { return applicationName; }
			set { applicationName = value; }
		}

		public string ApplicationDescription
		{
			get { return applicationDescription; }
			set { applicationDescription = value; }
		}

		public string DistributorName
		{
			get { return distributorName; }
			set { distributorName = value; }
		}

		public string WorkStationName
		{
			get { return workStationName; }
			set { workStationName = value; }
		}

		public FxExecutionModes ExecutionMode 
		{
			get { return executionMode; }
			set { executionMode = value; }
		}

		public string Database
		{
			get { return database; }
			set { database = value; }
		}

		public string Protocol
		{
			get { return protocol; }
			set { protocol = value; }
		}

		public string ClientPort
		{
			get { return clientPort; }
			set { clientPort = value; }
		}

		public string ServerPort
		{
			get { return serverPort; }
			set { serverPort = value; }
		}

		public string ServerName
		{
			get { return serverName; }
			set { serverName = value; }
		}

		public string ApplicationDataPath
		{
			get { return applicationDataPath; }
			set { applicationDataPath = value; }
		}

		public string DBculture
		{
			get { return dBculture; }
			set { dBculture = value; }
		}

		public string UIculture
		{
			get { return uIculture; }
			set { uIculture = value; }
		}

		public string[] Languages
		{
			// The getter fills a null array with six culture names and stores it, so the first
			// read also changes the object and later reads return that same array. A caller's
			// array, even an empty one, is kept as given.
			get { return languages = (languages == null) ? new string[6] {"es-ES", "en-GB", "it-IT", "fr-FR", "pt-PT", "pl-PL"} : languages; }
			set { languages = value; }
		}

		public string[] Servers
		{
			// Unlike Languages, a null server list stays null.
			get { return servers; }
			set { servers = value; }
		}
        
        public string VAVSoundOff
        {
            get { return vavSoundOff; }
            set { vavSoundOff = value; }
        }
        
        public int VAVWorkOption
        {
            get { return vavWorkOption; }
            set { vavWorkOption = value; }
        }
        
        public string LastUser
        {
            get { return lastUser; }
            set { lastUser = value; }
        }
	}
}
