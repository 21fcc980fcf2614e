/*
 * Finds the startup configuration file and converts it to and from an FxStartupSettings object
 * with XmlSerializer. A constructor fixes the full path once, and ReadFromStartupConfig and
 * WriteToStartupConfig both use that path. Errors from the serializer are rethrown wrapped in
 * FxException, with the stream attached.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using CymeNix.Framework;

namespace CymeNix.Framework
{
	public class FxStartupManager
	{
		private string fullStartupFileName;
        
		public string FullStartupFileName
		{
			get { return fullStartupFileName; }
		}
		
		public FxStartupManager()
		{
            Assembly localAssembly = Assembly.GetExecutingAssembly();
            // Default name: Startup.config in the folder of the running framework assembly, joined
            // with a backslash rather than Path.Combine.
            fullStartupFileName = System.IO.Path.GetDirectoryName(localAssembly.Location) + @"\Startup.config";
		}

		public FxStartupManager(string startupFileName)
		{
			Assembly localAssembly = Assembly.GetExecutingAssembly();
			fullStartupFileName = System.IO.Path.GetDirectoryName(localAssembly.Location) + @"\" + startupFileName;
		}
        
        public FxStartupManager(string startupFilePath, string startupFileName)
        {
            Assembly localAssembly = Assembly.GetExecutingAssembly();
            // Here the caller supplies the folder, so the assembly location plays no part in the
            // path.
            fullStartupFileName = System.IO.Path.Combine(startupFilePath, startupFileName);
        }
		
		public FxStartupSettings ReadFromStartupConfig()
		{
			XmlSerializer  xmlSerializer = new XmlSerializer(typeof(FxStartupSettings));
			FxStartupSettings startupSettings = new FxStartupSettings();
			// A missing file is not an error: the caller gets a fresh FxStartupSettings that holds
			// only its field defaults.
			if (File.Exists(fullStartupFileName))
			{
				using (FileStream fs = new FileStream(fullStartupFileName, FileMode.Open, FileAccess.Read))
				{
					try 
					{
						XmlReaderSettings readerSettings = new XmlReaderSettings();
						// DTDs are skipped and no resolver is set, so the reader fetches no
						// external documents while it parses.
						readerSettings.DtdProcessing = DtdProcessing.Ignore;
						readerSettings.XmlResolver = null;
						using (XmlReader reader = XmlReader.Create(fs, readerSettings))
							startupSettings = (FxStartupSettings) xmlSerializer.Deserialize(reader);
					} 
					catch (Exception ex) 
					{
						throw new FxException("!strExceptionXmlDeserializing", ex, fs);
					}
			
				}
			}
			return startupSettings;
		}
		
		public void WriteToStartupConfig(FxStartupSettings startupSettings)
		{
			XmlSerializer  xmlSerializer = new XmlSerializer(typeof(FxStartupSettings));
			// FileMode.Create replaces any existing file, so every write stores the whole settings
			// object anew.
			using (FileStream fs = new FileStream(fullStartupFileName, FileMode.Create, FileAccess.ReadWrite))
			{
				try 
				{
					xmlSerializer.Serialize(fs, startupSettings);
				} 
				catch (Exception ex) 
				{
					throw new FxException("!strExceptionXmlDeserializing", ex, fs);
				}
			}
		}
	}
}
