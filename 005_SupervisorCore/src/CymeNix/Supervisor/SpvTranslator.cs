/*
 * Translator that registers resource managers for the core string tables. When the UseVS or UseVT
 * diagnostic switches are enabled, it also registers managers for two extra assemblies loaded from
 * the executing assembly's directory.
 */
using System.Reflection;
using System.Resources;
using System.IO;
using System.Globalization;
using System.Diagnostics;
using CymeNix.Framework;


namespace CymeNix.Supervisor
{
	public class SpvTranslator : FxTranslator
	{
		public static BooleanSwitch UseVS = new BooleanSwitch ("UseVS", null);
		public static BooleanSwitch UseVT = new BooleanSwitch ("UseVT", null);

		public SpvTranslator (CultureInfo mainCulture):base (mainCulture)
		{
			Assembly assembly = Assembly.GetExecutingAssembly ();
			string resourcePath = Path.GetDirectoryName (assembly.Location);
			Assembly assemblyVS = null;

			if (UseVS.Enabled)
			{
				string localResourcePath = Path.Combine (resourcePath, "Supervisor.VS.Core.dll");

				// Assembly.LoadFrom throws if the file is missing, so enabling a switch without
				// its DLL in place makes construction fail.
				assemblyVS = Assembly.LoadFrom (localResourcePath);
			}

			Assembly assemblyVT = null;

			if (UseVT.Enabled)
			{
				string localResourcePath = Path.Combine (resourcePath, "Supervisor.VT.Core.dll");

				assemblyVT = Assembly.LoadFrom (localResourcePath);
			}


			// Each optional manager reuses the assembly that was loaded above under the same
			// switch.
			if (TranslateMode.Enabled == false)		// Load resources on string translating.
			{
				AddResourceManager (new ResourceManager ("CymeNix.Supervisor.Intl.SpvIntl", typeof (SpvTranslator).Assembly));
				if (UseVS.Enabled)
					AddResourceManager (new ResourceManager ("CymeNix.Supervisor.VS.Intl.VSIntl", assemblyVS));
				if (UseVT.Enabled)
					AddResourceManager (new ResourceManager ("CymeNix.Supervisor.VT.Intl.VTIntl", assemblyVT));
			}
		}
	}
}
