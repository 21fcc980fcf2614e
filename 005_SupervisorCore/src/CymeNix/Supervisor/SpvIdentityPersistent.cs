/*
 * Holds the workstation name and display language for the supervisor. Each setter marks the object
 * dirty and raises its change event, but only when the value actually differs. A language change
 * also sets one of the two public halt flags, which SpvPersistent combines and clears through its
 * ClientHaltRequired and ServerHaltRequired properties. GetLanguageOptions supplies the choices
 * for the language value.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using CymeNix.Framework;

namespace CymeNix.Supervisor
{
	[FxClass(
		Viewers = FxClassViewers.List)]
	public class SpvIdentityPersistent : FxObject
	{
		public bool clientHaltRequired;
		public bool serverHaltRequired;
		public SpvIdentityPersistent()
		{
			// Starts from the client's current workstation name. The language starts empty, so any
			// real selection counts as a change in the setter.
			this.workstationName = FxFramework.Client.WorkstationName;
			this.language = String.Empty;		
			this.clientHaltRequired = false;
			this.serverHaltRequired = false;
		}
		#region WorkstationName
		private string workstationName;
		[FxProperty(
		NoDB = true,
		MaxPerRow = 2)]
		public string WorkstationName
		{
			get
			{
				return this.workstationName;
			}
			set
			{
				if (this.workstationName != value)
				{
					this.workstationName = value;
					this.SetDirty();
					if (this.WorkstationNameChanged != null)
					{
						this.WorkstationNameChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler WorkstationNameChanged;
		#endregion
		#region Language
		private string language;
		[FxProperty(
		MaxPerRow = 2)]
		public string Language
		{
			get
			{
				return this.language;
			}
			set
			{
				if (this.language != value)
				{
					this.language = value;
					this.SetDirty();
					this.clientHaltRequired = true;
					// When the client runs on the server's machine, only a server halt is
					// requested, and it replaces the client halt set just above.
					if (FxFramework.Client.ComputerName == FxFramework.Client.ComputerServerName)
					{
						this.serverHaltRequired = true;
						this.clientHaltRequired = false;
					}
					if (this.LanguageChanged != null)
					{
						this.LanguageChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler LanguageChanged;

		#endregion
		#region Support methods

		public FxPropertyOption[] GetLanguageOptions()
		{
			FxStartupManager configManager = new FxStartupManager();
			FxStartupSettings startupSettings = configManager.ReadFromStartupConfig();
			ArrayList options = new ArrayList();
			string languageText;
			// Keeps the order of the startup config and drops languages that have no installed
			// culture. A language listed twice yields two options.
			foreach (string language in startupSettings.Languages)
			{
				foreach (System.Globalization.CultureInfo culture in FxFramework.Framework.Translator.InstalledCultures)
				{
					if (culture.Name == language)
					{
						// Capitalizes only the first character, so "français (France)" becomes
						// "Français (France)".
						languageText = culture.NativeName.Substring(0,1).ToUpper() + culture.NativeName.Substring(1);
						options.Add(new FxPropertyOption(culture.Name, languageText));
					}
				}
			}
			return (FxPropertyOption[])options.ToArray(typeof(FxPropertyOption));
		}
		#endregion
	}
}
