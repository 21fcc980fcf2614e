/*
 * Parses a 24-digit license string into numeric fields, checks them against the three-digit
 * checksum inside the string, and can write them back in the same layout. ToLicense fills the
 * fields. ValidateIntegrity then recomputes the checksum from those fields through GetChecksum.
 * ToString reverses the parse. The checksum field is set only by parsing, so an unparsed license
 * fails validation: its default fields give a = 0 and c = 7, a single digit, so GetChecksum
 * returns -1, which does not equal 0.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace CymeNix.Framework.Licenses
{
	/// <summary>
	/// Summary description for FxLicense.
	/// </summary>		
	[FxClass(Viewers = FxClassViewers.Viewer, DBTable = false, FormWidth = 900, FormHeight = 300, CommandDock = DockStyle.Bottom)]
	public class FxLicense: FxObject
	{
		#region Fields
		string			licenseOwner = null;
		int				version = 0;
		int				personalization = 0;
		int				unitsNumber = 0;
		int				softwareOptions = 0;
		int				serialNumber = 0;
		DateTime		licenseDate = DateTime.MinValue;
		/// <summary>
		/// Filled only by ToLicense; no property exposes it, and ToString treats 0 as no license.
		/// </summary>
		int				checksum = 0;
		#endregion
	
		#region Public Properties
		[FxProperty(Label="!strPropertyFxLicenseManagementLicenseOwnerLabel")]
		public string LicenseOwner
		{
		    get
		    {
		        return(licenseOwner);
		    }
		    set
		    {
		        licenseOwner=value;
		    }
		}
		public int Version
		{
			get
			{
				return(version);
			}
			set
			{
				version=value;
			}
		}
		[FxProperty(NoUI=true)]
		public int Personalization
		{
			get
			{
				return(personalization);
			}
			set
			{
				personalization=value;
			}
		}

		/// <summary>
		/// Codes 1 to 3 each map to their own CustomerTypes value; 0 and any other code give
		/// NoCustom.
		/// </summary>
		CustomerTypes Customer
		{
			get
			{
				switch (personalization)
				{
					case 0: return CustomerTypes.NoCustom;
					case 1: return CustomerTypes.ZalleRen;
					case 2: return CustomerTypes.Honeywell;
					case 3: return CustomerTypes.Lorvivo;
					default: return CustomerTypes.NoCustom;
				}
			}
		}
		
		public int UnitsNumber
		{
			get
			{
				return(unitsNumber);
			}
			set
			{
				unitsNumber=value;
			}
		}
		
		[FxProperty(NoUI=true)]
		public int SoftwareOptions
		{
			get
			{
				return(softwareOptions);
			}
			set
			{
				softwareOptions=value;
			}
		}

		/// <summary>
		/// Two-digit form of softwareOptions, matching its width in the license string, e.g. 5
		/// gives "05".
		/// </summary>
		string Options
		{
			get
			{
				return(softwareOptions.ToString().PadLeft(2,'0'));
			}
		}
		
		[FxProperty(NoUI=true)]
		public int SerialNumber
		{
			get
			{
				return(serialNumber);
			}
			set
			{
				serialNumber=value;
			}
		}	
		
		/// <summary>
		/// Four-digit form of serialNumber, e.g. 42 gives "0042".
		/// </summary>
		string Serial
		{
			get
			{
				return(serialNumber.ToString().PadLeft(4,'0'));
			}
		}
		
		public DateTime LicenseDate
		{
			get
			{
				return(licenseDate);
			}
			set
			{
				licenseDate=value;
			}
		}
		#endregion

		#region Constructors
		public FxLicense():base()
		{
		}

		public FxLicense(string license, string owner)
		{
			if (license!=null)
				ToLicense(license, owner);
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Returns null on success and an FxException on bad input instead of throwing. Character
		/// offsets: version 0-1, personalization 2-3, units 4-6, options 7-8, serial 9-12, year
		/// 13-16, month 17-18, day 19-20, checksum 21-23. If a parse or date fails partway, the
		/// fields already assigned keep their new values.
		/// </summary>
		public FxException ToLicense(string license, string owner)
		{
			FxException exception=null;
			
			try
			{
				if (license!=null && license.Length==24)
				{	
					LicenseOwner		= owner;				
					Version				= int.Parse(license.Substring(0,2));
					Personalization		= int.Parse(license.Substring(2, 2));
					UnitsNumber			= int.Parse(license.Substring(4,3)); 
					SoftwareOptions		= int.Parse(license.Substring(7,2));
					SerialNumber		= int.Parse(license.Substring(9,4));
					LicenseDate			= new DateTime(int.Parse(license.Substring(13,4)), int.Parse(license.Substring(17,2)), int.Parse(license.Substring(19,2))); 
					checksum			= int.Parse(license.Substring(21,3));
				}
				else
				{
					if (license == null)
						Trace.WriteLine("License is null");
					else
						Trace.WriteLine("License string length is " + license.Length + ", and must be 24");
					exception = new FxException("!strExceptionBadLicenseFormat");
				}
			}
			catch(Exception ex)
			{
				Trace.WriteLine("Error parsing license: " + license);
				exception = new FxException("!strExceptionBadLicenseFormat", ex);
			}

			return(exception);
		}
		
		public bool ValidateIntegrity()
		{
			bool			valid=true;

			// Options above 63 fail even when the checksum matches; both checks always run, so
			// each failure is traced.
			if (softwareOptions > 63)
			{
				Trace.WriteLine("Error checking software options in license: " + softwareOptions);
				valid = false;
			}

			int computedChecksum = GetChecksum();

			if (checksum != computedChecksum)
			{
				Trace.WriteLine("Error checking checksum in license: " + checksum + " != " + computedChecksum);
				valid = false;
			}

			return(valid);
		}

		int GetChecksum()
		{
			// Example: a = 16 and b = 2040 give c = 32647, so the checksum is 647.
			int a = version + unitsNumber + serialNumber;
			int b = personalization + softwareOptions + licenseDate.Year + licenseDate.Month + licenseDate.Day;
			int c = (a * b) + 7;
			
			string s = c.ToString();
			// A result under three digits returns -1, which a checksum parsed from three plain
			// digits cannot equal.
			if (s != null && s.Length >= 3) {
			    return int.Parse(s.Substring(s.Length - 3, 3));
			}
			else 
			{
			    return -1;
			}
		}

		public override string ToString()
		{
			// A checksum of 0 gives an empty string, so a parsed license whose checksum field is
			// 000 also prints empty.
			if (checksum == 0)
				return(string.Empty);

			// Widths 2+2+3+2+4+8+3 rebuild the 24-character layout that ToLicense reads; a value
			// wider than its width makes the string longer.
			return
				version.ToString().PadLeft(2,'0') + 
				personalization.ToString().PadLeft(2,'0') + 
				unitsNumber.ToString().PadLeft(3,'0') + 
				softwareOptions.ToString().PadLeft(2,'0') +
				serialNumber.ToString().PadLeft(4,'0') +
				string.Format("{0:yyyyMMdd}", licenseDate) +
				checksum.ToString().PadLeft(3,'0');
		}
		
		
		/// <summary>
		/// Toolbar command placed at the end of the layout that closes the viewers showing this
		/// license.
		/// </summary>
		[FxCommand(LayoutAtEnd=true, Caption = "!strMethodFxFormToolBarControlsCloseCaption")]
		public void CloseWindow()
		{
			CloseViewers();
		}
		#endregion
	}
}
