using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.DirectoryServices;
using System.Management;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml.Serialization;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.Licenses
{
	/// <summary>
	/// License management object of the framework.
	/// </summary>
	[FxClass(Viewers = FxClassViewers.DeferredEditor, DBTable = false, FormWidth = 900, FormHeight = 300, CommandDock = DockStyle.Right, ShowInTaskBar = true)]
	public class FxLicenseManagement : FxObject
	{
		FxLicense license; //license information.
		string licenseString;
		string hardwareKey;
		string licenseOwner;
		string activationInstructions;
		string activationCode;
		#region Fields
		bool exportLicenseInformationEnabled = true;
		bool importLicenseInformationEnabled = true;
		bool showLicenseInformationEnabled = true;
		bool licenseStringEnabled;
		bool licenseOwnerEnabled;
		bool activationCodeEnabled;
		int remainingDaysForActivation;
		bool remainingDaysForActivationVisible;
		/// <summary>
		/// Set by UpdateExpirationTime and cleared only by a successful LicenseActivation.
		/// </summary>
		bool activationRequired = false;
		Type limitedType;
		/// <summary>
		/// Holds a resource key, not display text; see UpdateFreewareModeCaption.
		/// </summary>
		string updateFreewareModeCaption = "!strMethodFxLicenseManagementUpdateFreewareModeCaption";
		bool updateFreewareModeEnabled = true;
		bool updateFreewareModeVisible = true;
		#endregion
		#region Events
		/// <summary>
		/// LicenseStringChanged event publisher.
		/// </summary>
		public event EventHandler LicenseStringChanged;
		/// <summary>
		/// LicenceStringEnabledChanged event publisher.
		/// </summary>
		public event EventHandler LicenseStringEnabledChanged;
		/// <summary>
		/// HardwareKeyChanged event publisher.
		/// </summary>
		public event EventHandler HardwareKeyChanged;
		/// <summary>
		/// LicenseOwnerChanged event publisher.
		/// </summary>
		public event EventHandler LicenseOwnerChanged;
		/// <summary>
		/// LicenseOwnerEnabledChanged event publisher.
		/// </summary>
		public event EventHandler LicenseOwnerEnabledChanged;
		/// <summary>
		/// ActivationCodeChanged event publisher.
		/// </summary>
		public event EventHandler ActivationCodeChanged;
		/// <summary>
		/// ActivationCodeEnabledChanged event publisher.
		/// </summary>
		public event EventHandler ActivationCodeEnabledChanged;
		/// <summary>
		/// RemainingDaysForActivationChanged event publisher.
		/// </summary>
		public event EventHandler RemainingDaysForActivationChanged;
		/// <summary>
		/// RemainingDaysForActivationVisibleChanged event publisher.
		/// </summary>
		private event EventHandler RemainingDaysForActivationVisibleChanged;
		/// <summary>
		/// ExportLicenseInformationEnabled event publisher.
		/// </summary>
		public event EventHandler ExportLicenseInformationEnabledChanged;
		/// <summary>
		/// ImportLicenseInformationEnabled event publisher.
		/// </summary>
		public event EventHandler ImportLicenseInformationEnabledChanged;
		/// <summary>
		/// ShowLicenseInformationEnabled event publisher.
		/// </summary>
		public event EventHandler ShowLicenseInformationEnabledChanged;
		/// <summary>
		/// UpdateFreewareModeChanged event publisher.
		/// </summary>
		public event FxFreewareEventHandler UpdateFreewareModeChanged;
		/// <summary>
		/// UpdateFreewareModeCaptionChanged event publisher.
		/// </summary>
		public event EventHandler UpdateFreewareModeCaptionChanged;
		/// <summary>
		/// UpdateFreewareModeEnabledChanged event publisher.
		/// </summary>
		public event EventHandler UpdateFreewareModeEnabledChanged;
		/// <summary>
		/// UpdateFreewareModeVisibleChanged event publisher.
		/// </summary>
		public event EventHandler UpdateFreewareModeVisibleChanged;
		#endregion
		#region Constructors
		/// <summary>
		/// Constructor of the FxLicenseManagement class.
		/// </summary>
		public FxLicenseManagement()
		{
			// Version 2 selects the MAC-based key. 30 matches the trial window used by
			// UpdateExpirationTime. Properties rather than fields are set so the change events
			// fire.
			this.hardwareKey = GetHardwareKey(2);
			this.ExportLicenseInformationEnabled = false;
			this.ShowLicenseInformationEnabled = false;
			this.UpdateFreewareModeEnabled = true;
			this.remainingDaysForActivation = 30;
		}
		/// <summary>
		/// Constructor of the FxLicenseManagement class.
		/// </summary>
		/// <param name="license">The license to associate to this management object.</param>
		public FxLicenseManagement(FxLicense license)
		{
			// A null license falls back to the MAC-based key.
			if (license != null)
				{this.hardwareKey = GetHardwareKey(license.Version);}
			else
				{this.hardwareKey = GetHardwareKey(2);}
			this.license = license;
			this.ExportLicenseInformationEnabled = false;
			this.ShowLicenseInformationEnabled = false;
			this.UpdateFreewareModeEnabled = true;
			this.remainingDaysForActivation = 30;
		}
		#endregion
		#region Overridden Methods

		/// <summary>
		/// Determines how to prepare an object for view in the client from the InfoService.
		/// </summary>
		protected override void PrepareForView()
		{
			base.PrepareForView();
			// In freeware mode the caption switches to its "off" key, and all license fields and
			// commands are disabled and cleared.
			if(FxFramework.Client.FreewareModeActivated)
			{
				this.UpdateFreewareModeCaption = "!strMethodFxLicenseManagementUpdateFreewareModeCaptionOff";
				this.DisableLicenses();
				this.ChangeTexts();
			}
			else
				{this.UpdateFreewareModeCaption = "!strMethodFxLicenseManagementUpdateFreewareModeCaption";}
		}
		/// <summary>
		/// Disables the license fields and commands in the property sheet.
		/// </summary>
		private void DisableLicenses()
		{
			this.LicenseStringEnabled = false;
			this.LicenseOwnerEnabled = false;
			this.ActivationCodeEnabled = false;
			this.ExportLicenseInformationEnabled = false;
			this.ImportLicenseInformationEnabled = false;
			this.ShowLicenseInformationEnabled = false;
			this.RemainingDaysForActivationVisible = false;
		}
		/// <summary>
		/// Changes some texts when application is working in freeware mode.
		/// </summary>
		private void ChangeTexts()
		{
			this.LicenseString = string.Empty;
			this.LicenseOwner = string.Empty;
			// Written to the field directly, so no ActivationCodeChanged event fires and no code
			// check runs.
			this.activationCode = string.Empty;
			this.ActivationInstructions = FxFramework.Framework.Translator.GetLocalizedString("!strTextBoxFreewareModeInstructions");
		}
		#endregion
		#region Exported Properties

		/// <summary>
		/// Gets or sets the license.
		/// </summary>
		/// <value>The license.</value>
		[FxProperty(NoUI=true)]
		public FxLicense License
		{
			get {return this.license;}
			set
			{ 
				// Reference comparison. Assigning null keeps the previous license string and
				// hardware key.
				if(this.license != value)
				{
					this.license = value;
					if(license != null)
					{
						this.LicenseString = license.ToString();
						this.HardwareKey = GetHardwareKey(license.Version);
					}
				}
			}
		}
		/// <summary>
		/// Gets or sets the license string typed into the box.
		/// </summary>
		/// <value>The license string.</value>
		[FxProperty(MaxPerRow = 2, EditInViewers = true)]
		public string LicenseString
		{
			get {return this.licenseString;}
			set 
			{
				if(this.licenseString != value)
				{
					this.licenseString = value;
					// Export and Show commands are enabled only for a non-empty string outside
					// freeware mode. Clearing the string disables them.
					if(licenseString != null && licenseString != string.Empty && !FxFramework.Client.FreewareModeActivated)
					{
						this.ExportLicenseInformationEnabled = true;
						this.ShowLicenseInformationEnabled = true;
					}
					else
					{
						this.ExportLicenseInformationEnabled = false;
						this.ShowLicenseInformationEnabled = false;
					}
					if(this.LicenseStringChanged != null)
						this.LicenseStringChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Gets or sets whether the user can write into license string box.
		/// </summary>
		/// <value>If the user can write into license string box.</value>
		public bool LicenseStringEnabled
		{
			get {return this.licenseStringEnabled;}
			set 
			{
				// Raises the event on every assignment, even when the value is unchanged. The
				// other ...Enabled setters here do the same, except the freeware-mode ones, which
				// fire only on change.
				this.licenseStringEnabled = value;
				if(LicenseStringEnabledChanged != null)
					LicenseStringEnabledChanged(this, EventArgs.Empty);			
			}
		}
		/// <summary>
		/// Gets or sets the hardware key associated to the machine.
		/// </summary>
		/// <value>The hardware key.</value>
		[FxProperty(MaxPerRow = 2, ReadOnly = true)]
		public string HardwareKey
		{
			get {return this.hardwareKey;}
			set 
			{
				if(this.hardwareKey != value)
				{
					this.hardwareKey = value;
					if(HardwareKeyChanged != null)
						HardwareKeyChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Gets or sets the name of license owner.
		/// </summary>
		/// <value>The license owner.</value>
		[FxProperty(MaxPerRow = 1, EditInViewers = true, Length = 80)]
		public string LicenseOwner
		{
			get {return this.licenseOwner;}
			set
			{
				if(this.licenseOwner != value)
				{
					this.licenseOwner = value;
					if(LicenseOwnerChanged != null)
						LicenseOwnerChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Gets or sets whether the user can write into owner's box.
		/// </summary>
		/// <value>If the user can write into owner's box.</value>
		public bool LicenseOwnerEnabled
		{
			get {return this.licenseOwnerEnabled;}
			set 
			{
				licenseOwnerEnabled = value;
				if(LicenseOwnerEnabledChanged != null)
					LicenseOwnerEnabledChanged(this, EventArgs.Empty);			
			}
		}
		/// <summary>
		/// Gets or sets the activation instructions.
		/// </summary>
		/// <value>The activation instructions.</value>
		[FxProperty(ReadOnly = true, Multiline = true, IsHeightVariable = true, MaxPerRow = 1, Length = 1000)]
		public string ActivationInstructions
		{
			get {return this.activationInstructions;}
			set {this.activationInstructions = value;}
		}
		/// <summary>
		/// Gets or sets the license activation code.
		/// </summary>
		/// <value>The activation code.</value>
		[FxProperty(EditInViewers = true)]
		public string ActivationCode
		{
			get {return this.activationCode;}
			set
			{
				if(this.activationCode != value)
				{
					this.activationCode = value;
					// The check uses the hardware key, owner and license string held at this
					// moment. Set those first if a valid code is meant to hide the freeware
					// command.
					if(activationCode != null && CheckActivationCode(activationCode))
						UpdateFreewareModeVisible = false;
					if(ActivationCodeChanged != null)
						ActivationCodeChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Gets or sets whether the user can write into activation code box.
		/// </summary>
		/// <value>If the user can write into activation code box.</value>
		public bool ActivationCodeEnabled
		{
			get {return this.activationCodeEnabled;}
			set 
			{
				activationCodeEnabled = value;
				if(ActivationCodeEnabledChanged != null)
					ActivationCodeEnabledChanged(this, EventArgs.Empty);			
			}
		}
		/// <summary>
		/// Gets or sets the remaining days for activation.
		/// </summary>
		/// <value>The remaining days for activation.</value>
		[FxProperty(ReadOnly = true)]
		public int RemainingDaysForActivation
		{
			get {return this.remainingDaysForActivation;}
			set
			{
				if(this.remainingDaysForActivation != value)
				{
					this.remainingDaysForActivation = value;
					if(RemainingDaysForActivationChanged != null)
						RemainingDaysForActivationChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Gets or sets whether remaining days for activation box is visible.
		/// </summary>
		/// <value>If remaining days for activation box is visible.</value>
		public bool RemainingDaysForActivationVisible
		{
			get {return this.remainingDaysForActivationVisible;}
			set
			{
				this.remainingDaysForActivationVisible = value;
				if(RemainingDaysForActivationVisibleChanged != null)
					RemainingDaysForActivationVisibleChanged(this, EventArgs.Empty);
			}
		}
		#endregion
		#region License Activation
		/// <summary>
		/// Checks the activation code to see if its true.
		/// </summary>
		/// <param name="activationCode">The activation code to compare.</param>
		/// <returns>True if activation code is correct.</returns>
		public bool CheckActivationCode(string activationCode)
		{
			// Exact, case-sensitive comparison against the code computed from the current hardware
			// key, owner and license string. A null argument never matches, because the computed
			// code is never null.
			if(activationCode == GetActivationCode())
				return true;
			else
				return false;
		}
		/// <summary>
		/// Gives the true activation code.
		/// </summary>
		/// <returns>The true activation code.</returns>
		public string GetActivationCode()
		{
			//keyword
			string keyword = "<activation-keyword>";
			// The code depends on the exact concatenation order, the keyword, UTF-7 encoding and
			// MD5. Changing any of them makes every issued activation code stop matching. A null
			// field concatenates as an empty string.
			string toEncrypt = this.hardwareKey + this.licenseOwner + this.licenseString + keyword;
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] clear = null;
			using (MemoryStream stream = new MemoryStream(Encoding.UTF7.GetBytes(toEncrypt)))
			{
				clear = md5.ComputeHash(stream);
			}
			return MapBytesToChars(clear);
		}
		/// <summary>
		/// Maps array of bytes to string.
		/// </summary>
		/// <param name="message">The message to map to array of bytes.</param>
		/// <returns>The encrypted message.</returns>
		private string MapBytesToChars(byte[] message)
		{
			// Turns the 16-byte MD5 digest into 26 characters of 5 bits each. It reads the bytes
			// in pairs as 16-bit big-endian words. 128 bits / 5 = 25.6, so the last character
			// carries only the 3 leftover bits. The array needs at least 16 bytes, since
			// message[index + 2] is read while index is below 14.
			byte mask = 31;
			int buffer = -1;
			int index = 0;
			int bitCount = 0;
			string activationCode = string.Empty;
			// bitCount is the number of bits in the current word not yet emitted. Each step takes
			// the next 5 of them from the top.
			bitCount = 16;
			do
			{
				if( buffer == -1 )
				{
					buffer = message[index];
					buffer <<= 8;
					buffer |= message[index + 1];
				}
				int u = 0 ;
				bitCount -= 5;
				// The word has fewer than 5 bits left (c of them, 0 to 4). Those low bits become
				// the top of the character, and the rest come from the top of the next byte.
				// Example for the first word: after taking 5 bits three times (11, 6 and 1 bits
				// left), c is 1. That 1 bit is shifted left by 4 and joined with the top 4 bits of
				// byte 2.
				if( bitCount < 0 )
				{
					int c = 5 + bitCount;
					int u1;
					int u2;
					// c can be 0, on the fifth word. No case matches, so u stays 0 and all 5 bits
					// come from the next byte.
					switch( c )
					{
						case 1:
						{
							u = buffer & 1;
							break;
						}
						case 2:
						{
							u = buffer & 3;
							break;
						}
						case 3:
						{
							u = buffer & 7;
							break;
						}
						case 4:
						{
							u = buffer & 15;
							break;
						}
					}
					// The last word (bytes 14 and 15) has no next byte. Its remaining c bits are
					// emitted unshifted as the final character, and the loop then ends.
					if( index < 14 )
					{
						u <<= 5 - c;
						u1 = 8 - ( 5 - c );
						u2 = message[index+2] >> u1 & mask;
						u |= u2;
					}
					index += 2;
					buffer = -1;
					// The next word starts at the byte just borrowed from, so its top (5 - c) bits
					// are skipped by starting below 16. Example: c = 1 borrowed 4 bits, so the
					// next word starts with 12 unread bits.
					bitCount = 16 - ( 5 - c );
				}
				else
				{
					u = buffer >> bitCount & mask;
				}
				activationCode = activationCode + MapBlock((byte)u);
			}
			while( index <= 14 );
			return activationCode;
		}
		/// <summary>
		/// Maps a block to avoid decimal digits.
		/// </summary>
		/// <param name="block">The block to map.</param>
		/// <returns>The mapped block.</returns>
		private char MapBlock(byte block)
		{
			// Values 0 to 9 map to '0'..'9'. Values 10 to 31 map to 'A'..'V' (55 + 10 = 65 = 'A',
			// 55 + 31 = 86 = 'V').
			if (block < 10)
				return (char) (48 + block);
			return (char) (55 + block);
		}
		#endregion
		#region License Expiration
		/// <summary>
		/// Gets whether this is a demo license.
		/// </summary>
		/// <value>If this is a demo license.</value>
		public bool DemoLicense
		{
			get
			{
				if(license == null)
					return false;
				return IsDemoLicense(license.SoftwareOptions);
			}
		}
		/// <summary>
		/// Gets whether the software options belong to a demo license.
		/// </summary>
		/// <param name="softOptions">The softwareOptions of the license.</param>
		/// <returns>If it is a demo license.</returns>
		public static bool IsDemoLicense(int softOptions)
		{			
			// Only the exact value 32 counts. Any other option value is not a demo license.
			return (softOptions == 32);
		}
		#endregion	
		#region Hardware Key Management

		/// <summary>
		/// Gets the hardware key associated to the current machine.
		/// </summary>
		/// <returns>The hardware key associated to the machine, or null when it can't be determined.</returns>
		private static string CurrentHardwareKey()
		{
			FxStartupManager startupControl = null;
			FxStartupSettings startupSettings = null;
			string hardwareKey = null;
			try
			{
				startupControl = new FxStartupManager();
				startupSettings = startupControl.ReadFromStartupConfig();
				hardwareKey = startupSettings.HardwareKey;
			}
			catch (Exception ex)
			{
				// Shows the error and returns null. GetHardwareKey then picks an adapter by IP
				// state instead of the saved key.
				MessageBox.Show(@"No se ha encontrado el archivo Startup.config, chequea si existe instalado el Supervisor." + Environment.NewLine +
					"Can not find Startup.config file, check if Supervisor installation exists." + Environment.NewLine + ex.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			return hardwareKey;
		}
		/// <summary>
		/// Obtains the hardware key related to the local machine.
		/// </summary>
		/// <param name="version">Teh license version</param>
		/// <returns>The hardware key.</returns>
		public static string GetHardwareKey(int version)
		{
			string hardwareKey = string.Empty;
			try
			{

				// Version 1 keys come from the processor ID. All other versions, including the
				// default 2, use a network adapter MAC address with the colons removed.
				if (version != 1)
				{
					string currentHardwareKey = CurrentHardwareKey();
					string macKey = null;
					string macKeyForCurrentKey = null;
					using(ManagementClass mcAdapters = 
							        new ManagementClass(@"Win32_NetworkAdapterConfiguration"))
					{
						using(ManagementObjectCollection iObjectCollection = 
							        mcAdapters.GetInstances())
						{
							foreach (ManagementObject objAdapter in iObjectCollection)
							{
								try
								{
									object currentKey = objAdapter["MacAddress"];
									if (currentKey != null)
									{
										string key = currentKey.ToString();
										key = key.Replace(":","");
										// Prefers the adapter whose MAC equals the key in the
										// startup config or, when none is saved, the first
										// IP-enabled adapter. The first adapter reporting a MAC is
										// kept as a fallback.
										if(macKey == null)
										{
											if(!string.IsNullOrEmpty(currentHardwareKey))
											{
												if(key == currentHardwareKey)
													macKey = key;
											}
											else
											{
												if((bool)objAdapter["IPEnabled"])
													macKey = key;
											}
											if (macKeyForCurrentKey == null)
												macKeyForCurrentKey = key;
										}
									}
								}
								catch(System.Exception ex)
								{
									// An adapter whose properties can't be read is logged and
									// skipped, and the remaining adapters are still examined.
									Trace.WriteLine(@"Error getting MAC address: " + ex.Message);
								}
								finally
								{
									objAdapter.Dispose();
								}
							}
						}
					}
					// Null when no adapter reports a MAC address.
					if(string.IsNullOrEmpty(macKey))
						macKey = macKeyForCurrentKey;
					hardwareKey = macKey;
				}
				else
				{
					string keyID = string.Empty;
					using (ManagementObjectSearcher procSearcher = 
						new ManagementObjectSearcher( "select ProcessorID from Win32_Processor" ))
					{
						using (ManagementObjectCollection procCollection = procSearcher.Get())
						{
							foreach ( ManagementObject proc in procCollection )
							{
								// With several processors, the last one enumerated wins.
								keyID = (string)proc.GetPropertyValue("ProcessorID");
								proc.Dispose();
							}
						}
					}
					// Stays empty when no processor ID is reported.
					if (keyID != string.Empty && keyID != null)
					{
						hardwareKey = keyID;
					}
				}
			}
			catch(Exception e)
			{
				Trace.WriteLine(FxFramework.Framework.Translator.GetLocalizedString("!strExceptionCantGetHardwareKey") + "  " + e.Message + "  " + e.InnerException);
				// Any other failure is logged and rethrown wrapped, so both constructors can throw
				// as well.
				throw new FxException("!strExceptionCantGetHardwareKey", e);
			}
			return hardwareKey;
		}
		#endregion
		#region Expiration Date

		/// <summary>
		/// Updates the time remaining for expiration date.
		/// </summary>
		/// <param name="currentDate">The current date.</param>
		public void UpdateExpirationTime(DateTime currentDate)
		{
			object firstDateObtained = null;
			firstDateObtained = FxFramework.GetFirstExecutionDate ();
			// A missing first execution date is treated as an expired trial.
			if(firstDateObtained != null)
			{
				DateTime firstDate = (DateTime)firstDateObtained;
				int daysOfDifference = DaysOfDifference(currentDate, firstDate);
				// The trial window is 30 days from the first execution. A negative difference
				// (current date before the first run) or more than 30 days ends it. Example: first
				// run on day 10, today day 25 of the same year, leaves 30 - 15 = 15 days.
				if(daysOfDifference < 0 || daysOfDifference > 30)
				{
					this.activationRequired = true;
					// Fields are written directly, so RemainingDaysForActivationChanged is not
					// raised here. At exactly 30 days the remaining count is 0 but
					// activationRequired is left as it was.
					this.remainingDaysForActivation = 0;
				}
				else
					this.remainingDaysForActivation = 30 - daysOfDifference;
			}
			else
			{
				this.activationRequired = true;
				this.remainingDaysForActivation = 0;
			}
		}
		/// <summary>
		/// Compares two dates to determine how many days are difference between.
		/// </summary>
		/// <param name="day1">The current day.</param>
		/// <param name="day2">The day to compare to current day.</param>
		/// <returns>Quantity of days difference between.</returns>
		private int DaysOfDifference(DateTime day1, DateTime day2)
		{
			int result = 0;
			// Counts every year as 365 days. Example: day 365 of one year to day 1 of the next
			// gives 1 - 365 + 365 = 1. The result is negative when day1 is earlier than day2.
			result = (day1.DayOfYear) - (day2.DayOfYear);
			if(day1.Year != day2.Year)
				result = result + ((day1.Year - day2.Year) * 365);
			return result;
		}
		/// <summary>
		/// Sets the type which will be limited by current license
		/// </summary>
		public Type LimitedType
		{
			set {limitedType = value;}
		}
		#endregion
		#region Save Actions
		/// <summary>
		/// Checks if the license is valid or not.
		/// </summary>
		/// <returns>An exception if the license information is not valid.</returns>
		public FxException ValidateSemantic()
		{
			FxException fex = null;
			// Comprueba que haya introducido un nº de licencia
			if(string.IsNullOrEmpty(licenseString))
				fex = new FxException("!strExceptionInvalidLicense");
			else
			{
				#region Comprueba si el numero introducido corresponde a una licencia
				// Requires license to be set. ToLicense parses the typed string and owner into the
				// existing license object.
				FxException error = license.ToLicense(licenseString, this.licenseOwner);
				if(error != null || !license.ValidateIntegrity())
				{
					if(error != null)
						fex = new FxException("!strExceptionInvalidLicense", error);
					else
						fex = new FxException("!strExceptionInvalidLicense");
				}
				#endregion
				//Comprueba si corresponde a una licencia valida comprobando versión.
				else if(license.Version == 1)
					fex = new FxException("!strExceptionBadLicenseVersion");
				else
				{
					// Version 1 licenses were rejected above. The license is rebuilt from the
					// string and owner before its unit count is read.
					license = new FxLicense(licenseString, this.licenseOwner);
					#region Comprueba si el nº de maquinas permitido ha sido excedido
					int unitsNumber = 0;
					unitsNumber = this.license.UnitsNumber;
					int objects = 0;
					if(FxFramework.IsServer)
						objects = FxFramework.Framework.FrameworkSession.GetObjectsNumber(new FxFilter(limitedType));
					else
						objects = FxFramework.Client.GetObjectsNumber(new FxFilter(limitedType));
					// A unit count of 0 means no limit. Objects of limitedType are counted through
					// the server session on the server and through the client otherwise.
					if((unitsNumber != 0) && (objects > unitsNumber))
					{
						fex = new FxException("!strExceptionNumUnitsExceeded");
					}
					#endregion
						// Comprueba si el campo de activación está vacío
					else if(string.IsNullOrEmpty(this.activationCode))
					{
						// With no activation code the license is stored under the trial rules.
						// Otherwise the code is checked.
						fex = LaterActivation();
					}
					else
						fex = LicenseActivation();
				}
			}
			// Null means the license was accepted. Errors are returned, never thrown.
			return fex;
		}
		/// <summary>
		/// The method which saves information about the license.
		/// </summary>
		/// <param name="checkVersion">True if the version must be checked.</param>
		public override void Save(bool checkVersion)
		{
			// In freeware mode nothing is validated or stored.
			if(!FxFramework.Client.FreewareModeActivated)
			{
				FxException fex = null;
				fex = ValidateSemantic();
				if(fex != null)
				{
					Trace.WriteLine("Error saving license information: " + fex.Message + "  " + fex.InnerException);
					throw fex;
				}
				// Client state is copied only after validation succeeds. The unit limit comes from
				// the rebuilt license.
				FxFramework.Client.LicenseString = this.licenseString;
				FxFramework.Client.HardwareKey = this.hardwareKey;
				FxFramework.Client.LicenseOwner = this.licenseOwner;
				FxFramework.Client.ActivationCode = this.activationCode;
				FxFramework.Client.MaximumNumberOfUnits = license.UnitsNumber;
			}
		}
		#endregion
		#region Export License Information
		/// <summary>
		/// Exports the license information (number, owner, hardware key, activation code) to 
		/// a specified file.
		/// </summary>
		[FxCommand]
		public void ExportLicenseInformation()
		{
			using (SaveFileDialog saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strTitleSaveInformationLicense");
				saveFileDialog.DefaultExt = "xml";
				saveFileDialog.Filter =  "XML Files (*.xml)|*.xml|Text Files (*.txt)|*.txt|All Files (*.*)|*.*" ;
				saveFileDialog.FilterIndex = 1 ;
				saveFileDialog.RestoreDirectory = true ;
				saveFileDialog.ShowDialog();
				// A cancelled dialog leaves FileName empty, so nothing is written. An existing
				// file is overwritten.
				if(saveFileDialog.FileName != "")
				{
					XmlSerializer xmls = new XmlSerializer(typeof(FxLicenseFile));
					FxLicenseFile licFile = new FxLicenseFile();
					licFile.License_Number = this.licenseString;
					licFile.License_Owner = this.licenseOwner;
					licFile.Hardware_Key = this.hardwareKey;
					licFile.Activation_Code = this.activationCode;
					using (StreamWriter reader = 
							   new StreamWriter(saveFileDialog.FileName))
					{				
						xmls.Serialize(reader, licFile);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets whether ExportLicenseInformation method is enabled.
		/// </summary>
		/// <value>If ExportLicenseInformation method is enabled.</value>
		public bool ExportLicenseInformationEnabled
		{
			get {return this.exportLicenseInformationEnabled;}
			set
			{
				exportLicenseInformationEnabled = value;
				if(ExportLicenseInformationEnabledChanged != null)
					ExportLicenseInformationEnabledChanged(this, EventArgs.Empty);
			}
		}
		#endregion
		#region Import License Information
		/// <summary>
		/// Imports the license information (number, owner, hardware key, activation code) from 
		/// a specified file.
		/// </summary>
		[FxCommand]
		public void ImportLicenseInformation()
		{
			using (OpenFileDialog saveFileDialog = new OpenFileDialog())
			{
				saveFileDialog.Title = FxFramework.Framework.Translator.GetLocalizedString("!strMethodFxLicenseManagementImportLicenseInformationCaption");
				saveFileDialog.DefaultExt = "xml";
				saveFileDialog.Filter =  "XML Files (*.xml)|*.xml|Text Files (*.txt)|*.txt|All Files (*.*)|*.*" ;
				saveFileDialog.FilterIndex = 1;
				saveFileDialog.ShowDialog();
				XmlSerializer xmls = new XmlSerializer(typeof(FxLicenseFile));
				FxLicenseFile licFile = null;
				if (!string.IsNullOrEmpty(saveFileDialog.FileName))
				{
					using (StreamReader reader = new StreamReader(saveFileDialog.FileName))
					{
						try
						{
							licFile = (FxLicenseFile)xmls.Deserialize(reader);
							// The imported key must equal the colon-free MAC address of an adapter
							// on this machine. A failure here leaves all four values unchanged and
							// is shown in the message box below, not rethrown.
							if(licFile.Hardware_Key == null || !HWKeyBelongToMachine(licFile.Hardware_Key))
								throw new FxException("!strExceptionHWKeynotValid");
							// Values go through the property setters so change events fire.
							// ActivationCode is set last because its setter checks the code
							// against the other three values.
							this.LicenseString = licFile.License_Number;
							this.LicenseOwner = licFile.License_Owner;
							this.HardwareKey = licFile.Hardware_Key;
							this.ActivationCode = licFile.Activation_Code;
						}
						catch (Exception e)
						{
							FxFramework.Client.ApplicationMessages.ShowMessageBox(e.Message, e.InnerException, 
								"!strErrorImportingLicenseFile", MessageBoxIcon.Error, MessageBoxButtons.OK, 
								0);
						}
					}
				}
			}
		}
		/// <summary>
		/// Gets or sets whether ImportLicenseInformation method is enabled.
		/// </summary>
		/// <value>If ImportLicenseInformation method is enabled.</value>
		public bool ImportLicenseInformationEnabled
		{
			get {return this.importLicenseInformationEnabled;}
			set
			{
				importLicenseInformationEnabled = value;
				if(ImportLicenseInformationEnabledChanged != null)
					ImportLicenseInformationEnabledChanged(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Determines if hw key imported belongs to the local machine.
		/// </summary>
		/// <param name="hwKey">The hardware key to check.</param>
		/// <returns>If hardware key belongs to the machine.</returns>
		private bool HWKeyBelongToMachine(string hwKey)
		{
			bool found = false;
			using (ManagementClass mcAdapters = 
					   new ManagementClass(@"Win32_NetworkAdapterConfiguration"))
			{
				using(ManagementObjectCollection iObjectCollection = 
						  mcAdapters.GetInstances())
				{
					foreach (ManagementObject objAdapter in iObjectCollection)
					{
						try
						{
							object currentKey = objAdapter["MacAddress"];
							if (currentKey != null)
							{
								string key = currentKey.ToString();
								key = key.Replace(":","");
								// Exact, case-sensitive comparison. The scan continues after a
								// match without changing the result.
								if(hwKey == key)
									found = true;
							}
						}
						catch(System.Exception ex)
						{
							Trace.WriteLine(@"Error getting MAC address: " + ex.Message);
						}
						finally
						{
							objAdapter.Dispose();
						}
					}
				}
			}
			return found;
		}
		#endregion
		#region Show License Information
		/// <summary>
		/// Shows the license information (user, software options, maximum number of units).
		/// </summary>
		[FxCommand]
		public void ShowLicenseInformation()
		{
			FxException error = null;
			if(licenseString != null || licenseString != string.Empty || licenseString != "")
				error = license.ToLicense(licenseString, this.licenseOwner);
			if(error == null)
			{
				ArrayList licenses = new ArrayList();
				licenses.Add(this.License);
				using(IFxForm form = FxFramework.Client.GetObjectViewerForm(FxViewerStyle.Viewer, 
						   licenses, null, false))
				{
					form.ShowDialog();
				}
			}
			else
			{
				Trace.WriteLine("Error showing license information: " + error.Message + "  " + error.InnerException);
				FxFramework.Client.ApplicationMessages.ShowMessageBox(error.Message, error.InnerException, 
					"", MessageBoxIcon.Error, MessageBoxButtons.OK, 0);
			}
		}
		/// <summary>
		/// Gets or sets whether ShowLicenseInformation method is enabled.
		/// </summary>
		/// <value>If ShowLicenseInformation method is enabled.</value>
		public bool ShowLicenseInformationEnabled
		{
			get {return this.showLicenseInformationEnabled;}
			set
			{
				showLicenseInformationEnabled = value;
				if(ShowLicenseInformationEnabledChanged != null)
					ShowLicenseInformationEnabledChanged(this, EventArgs.Empty);
			}
		}
		#endregion
		#region Activation Methods
		/// <summary>
		/// License activation.
		/// </summary>
		/// <returns>The exception if the license can not be activated.</returns>
		public FxException LicenseActivation()
		{
			FxException fex = null;
			// If license string, activation code and owner all equal what the client already
			// holds, nothing is checked or written and null is returned.
			if(!(licenseString == FxFramework.Client.LicenseString && 
				this.activationCode == FxFramework.Client.ActivationCode &&
				this.licenseOwner == FxFramework.Client.LicenseOwner))
			{
				// The startup config is written before the client state. If writing it throws, the
				// client state stays untouched.
				if(CheckActivationCode(activationCode))
				{
					FxStartupManager scm = new FxStartupManager();
					FxStartupSettings ss = scm.ReadFromStartupConfig();
					ss.ActivationCode = this.activationCode;
					ss.LicenseNumber = this.LicenseString;
					ss.LicenseOwner = this.licenseOwner;
					ss.HardwareKey = this.hardwareKey;
					scm.WriteToStartupConfig(ss);
					Trace.WriteLine("License activated.");
					Trace.WriteLine("License: " + this.licenseString);
					Trace.WriteLine("License owner: " + this.licenseOwner);
					Trace.WriteLine("Hardware key: " + this.hardwareKey);
					FxFramework.Client.ApplicationLicenseActivated = true;
					this.activationRequired = false;
					FxFramework.Client.LicenseString = this.licenseString;
					FxFramework.Client.HardwareKey = this.hardwareKey;
					FxFramework.Client.ActivationCode = this.activationCode;
					FxFramework.Client.LicenseOwner = this.licenseOwner;
					FxFramework.Client.ApplicationMessages.ShowMessageBox(
						"!strMessageBoxTextActivationOk", "!strMessageBoxTitleActivationOk", 
						MessageBoxIcon.Information, MessageBoxButtons.OK, 0);
				}
				else
				{
					// On a wrong code nothing is stored, and the exception is returned rather than
					// thrown.
					fex = new FxException("!strExceptionInvalidCode");
					Trace.WriteLine(FxFramework.Framework.Translator.GetLocalizedString("!strExceptionInvalidCode") 
						+ "  " + fex.Message + "  " + fex.InnerException);
				}
			}
			return fex;
		}
		/// <summary>
		/// Updates the license in case activation is not required (demonstration or department license).
		/// </summary>
		/// <returns>The exception if the license can not be altered.</returns>
		public FxException LaterActivation()
		{
			FxException fex = null;
			// Refreshes activationRequired and remainingDaysForActivation from today's date before
			// they are tested.
			this.UpdateExpirationTime(DateTime.Today);
			// Expired when activation is required and the client has not been activated, or when
			// no days remain whatever the activation state.
			if((this.activationRequired && !FxFramework.Client.ApplicationLicenseActivated) || 
				this.remainingDaysForActivation == 0)
			{
				fex = new FxException("!strExceptionExpiredLicense");
				Trace.WriteLine(FxFramework.Framework.Translator.GetLocalizedString("!strExceptionExpiredLicense") 
					+ "  " + fex.Message + "  " + fex.InnerException);
			}
			// The expiry exception does not stop this step. Changed values are still stored, and
			// the exception is returned afterwards.
			if(!(licenseString == FxFramework.Client.LicenseString && 
				this.activationCode == FxFramework.Client.ActivationCode &&
				this.licenseOwner == FxFramework.Client.LicenseOwner))
			{
				if(!FxFramework.Client.ApplicationLicenseActivated ||
					(FxFramework.Client.ApplicationLicenseActivated && string.IsNullOrEmpty(this.activationCode)))
				{
					// An empty activation code is stored so the saved settings record a license
					// without activation. The client is then marked not activated.
					this.activationCode = string.Empty;
					FxStartupManager scm = new FxStartupManager();
					FxStartupSettings ss = scm.ReadFromStartupConfig();
					ss.LicenseNumber = this.licenseString;
					ss.HardwareKey = this.hardwareKey;
					ss.LicenseOwner = this.licenseOwner;
					ss.ActivationCode = this.activationCode;
					scm.WriteToStartupConfig(ss);
					Trace.WriteLine("License without activation.");
					Trace.WriteLine("License: " + this.licenseString);
					Trace.WriteLine("License owner: " + this.licenseOwner);
					Trace.WriteLine("Hardware key: " + this.hardwareKey);
					FxFramework.Client.ApplicationLicenseActivated = false;
					FxFramework.Client.LicenseString = this.licenseString;
					FxFramework.Client.HardwareKey = this.hardwareKey;
					FxFramework.Client.ActivationCode = this.activationCode;
					FxFramework.Client.LicenseOwner = this.licenseOwner;
				}
			}
			return fex;
		}
		#endregion
		#region UpdateFreewareMode Method
		/// <summary>
		/// Utility method to update the freeware mode of application.
		/// </summary>
		[FxCommand]
		public void UpdateFreewareMode()
		{
			bool changedFlag = false;
			bool limitExceeded = false;
			FxStartupManager ssc = new FxStartupManager();
			FxStartupSettings ss = ssc.ReadFromStartupConfig();
			// The startup config holds freeware mode as "1" or "0".
			if(ss.FreewareMode == "1")
			{
				DialogResult dr = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextFreewareModeOff",
					"!strMessageBoxTitleFreewareMode", MessageBoxIcon.Information, MessageBoxButtons.YesNo, 0);
				if(dr == DialogResult.Yes)
				{
					Trace.WriteLine("Application now is working in Normal (not Freeware) mode.");
					ss.FreewareMode = "0";
					FxFramework.Client.FreewareModeActivated = false;
					changedFlag = true;
				}
			}
			else
			{
				// Resolved by name at run time, so renaming or moving that type breaks this
				// lookup.
				Type supervisedType = FxFramework.Framework.Reflector.GetType("CymeNix.Supervisor.Objects.SpvSingleUnit, Supervisor.Core");
				int supervisedObjects = FxFramework.Client.GetObjectsNumber(new FxFilter(supervisedType));
				// Freeware mode is offered normally with at most one supervised unit. With more, a
				// stop warning is shown, but the user can still switch and the event reports
				// limitExceeded.
				if(supervisedObjects <= 1)
				{
					DialogResult dr = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextFreewareModeOn",
						"!strMessageBoxTitleFreewareMode", MessageBoxIcon.Warning, MessageBoxButtons.YesNo, 0);
					if(dr == DialogResult.Yes)
					{
						Trace.WriteLine("Application now is working in Freeware mode.");
						ss.FreewareMode = "1";
						FxFramework.Client.FreewareModeActivated = true;
						changedFlag = true;
					}
				}
				else
				{
					DialogResult dr = FxFramework.Client.ApplicationMessages.ShowMessageBox("!strMessageBoxTextFreewareModeStop",
						"!strMessageBoxTitleFreewareModeStop", MessageBoxIcon.Stop, MessageBoxButtons.YesNo, 0);
					if(dr == DialogResult.Yes)
					{
						Trace.WriteLine("Application now is working in Freeware mode.");
						ss.FreewareMode = "1";
						FxFramework.Client.FreewareModeActivated = true;
						limitExceeded = true;
						changedFlag = true;
					}
				}
			}
			if(changedFlag)
			{
				// Any change is saved and announced, then requires a client restart, and the open
				// viewers are closed.
				ssc.WriteToStartupConfig(ss);
				if(UpdateFreewareModeChanged != null)
					this.UpdateFreewareModeChanged(this, new FxFreewareEventArgs(limitExceeded));
				FxFramework.Client.MustRestartClient = true;
				CloseViewers();
			}
		}
		/// <summary>
		/// Gets or sets the caption shown for the freeware mode command.
		/// </summary>
		public string UpdateFreewareModeCaption
		{
			// Stores a resource key and returns its localized text. The setter must be given a key
			// such as the "!str" values above, not translated text.
			get {return FxFramework.Framework.Translator.GetLocalizedString(this.updateFreewareModeCaption);}
			set
			{
				if(this.updateFreewareModeCaption != value)
				{
					updateFreewareModeCaption = value;
					if(UpdateFreewareModeCaptionChanged != null)
						UpdateFreewareModeCaptionChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Gets or sets whether UpdateFreewareMode method is enabled.
		/// </summary>
		/// <value>If UpdateFreewareMode method is enabled.</value>
		public bool UpdateFreewareModeEnabled
		{
			get {return this.updateFreewareModeEnabled;}
			set
			{
				if(this.updateFreewareModeEnabled != value)
				{
					updateFreewareModeEnabled = value;
					if(UpdateFreewareModeEnabledChanged != null)
						UpdateFreewareModeEnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Gets or sets whether UpdateFreewareMode method is visible.
		/// </summary>
		/// <value>If UpdateFreewareMode method is visible.</value>
		public bool UpdateFreewareModeVisible
		{
			get {return this.updateFreewareModeVisible;}
			set
			{
				if(this.updateFreewareModeVisible != value)
				{
					updateFreewareModeVisible = value;
					if(UpdateFreewareModeVisibleChanged != null)
						UpdateFreewareModeVisibleChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
	}
}
