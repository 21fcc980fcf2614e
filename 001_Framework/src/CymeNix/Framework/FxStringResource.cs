/*
 * Collects localizable string keys into one shared table and saves them as strings.xml in the
 * application's 'strings' folder. Load drives the work: it binds indexedStrings to the session's
 * table, which is new on the server and fetched from the server on a client. It then adds keys
 * derived from reflected classes, enums, permissions, properties and commands, and on the server
 * it also scans .cs files under the solution folder for '!str' tokens. On a client it also gathers
 * keys and culture names from resx files and writes the table to XML, which GetStrings later reads
 * back and fills with translations for two cultures. Each entry is an FxFileStringResource keyed
 * by its label, and every add is skipped when the key already exists, so the first source to
 * register a key decides its metadata.
 */
namespace CymeNix.Framework
{
	using System;
	using System.IO;
	using System.Collections;
	using System.Resources;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using System.Globalization;
	using System.Security;
	using System.Xml.Serialization;

	using CymeNix.Framework.Reflection;
	using CymeNix.Framework.Security;
	using System.Runtime.Serialization;

	/// <summary>
	/// Summary description for FxStringResource.
	/// </summary>
	public class FxStringResource
	{
		/// <summary>
		/// Label-keyed table of FxFileStringResource entries. After Load it is the same Hashtable
		/// instance as FrameworkSession.IndexedStrings, so every entry added here is also visible
		/// through the session.
		/// </summary>
		Hashtable indexedStrings;
		/// <summary>
		/// Keyed by resource key from the resx files; filled only on a client by LoadResxFiles,
		/// where the first file holding a key supplies its entry.
		/// </summary>
		Hashtable indexedResx;
		/// <summary>
		/// Two-letter culture names found in resx file names, each stored once.
		/// </summary>
		ArrayList languages;

		/// <summary>
		/// Get the string resources
		/// </summary>
		/// <param name="culture1">culture language 1</param>
		/// <param name="culture2">culture language 2</param>
		/// <returns>the array of strings</returns>
		public IList GetStrings(CultureInfo culture1,
			CultureInfo culture2)
		{
			// Returns an empty list when the strings folder is absent; otherwise it returns every
			// entry deserialized from strings.xml, each with both translations set or cleared.
			ArrayList strings = new ArrayList();

			string strResources = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
				"strings");

			if(Directory.Exists(strResources))
			{
				string fileXML = Path.Combine(strResources,
					"strings.xml");
				
				// If the folder exists but strings.xml does not, StreamReader throws
				// FileNotFoundException. The reader is closed only after Deserialize succeeds.
				TextReader reader = new StreamReader(fileXML);
				
				// XmlSerializer rebuilds entries through FxFileStringResource's public
				// parameterless constructor and its public read/write properties. The
				// [NonSerialized] attributes on that class do not affect it.
				XmlSerializer serializer = new XmlSerializer(typeof(FxFileStringResource[]));

				FxFileStringResource[] resources = (FxFileStringResource[]) serializer.Deserialize(reader);
				reader.Close();

				//Get the message for each culture/language
				for(int i=0;i<resources.Length;i++)
				{
					FxFileStringResource resource = resources[i];
					resource.TextLanguage1 = FxFramework.Framework.Translator.GetLocalizedString(
						resource.Label, culture1);
					// A result that still passes IsLocalizable is treated as having no translation
					// for culture1, so the text is set to null instead of being kept.
					if(FxTranslator.IsLocalizable(resource.TextLanguage1)) 
					{
						resource.TextLanguage1 = null;
					}
					resource.TextLanguage2 = FxFramework.Framework.Translator.GetLocalizedString(
						resource.Label, culture2);
					if(FxTranslator.IsLocalizable(resource.TextLanguage2)) 
					{
						resource.TextLanguage2 = null;
					}
				}
				
				strings.AddRange(resources);
			}

			return strings;
		}

		/// <summary>
		/// Load the string resources of several Framework components
		/// </summary>
		/// <param name="recursive">Indicates whether load the subfolders recursive</param>
		public void Load(bool recursive)
		{
			string[] subFolders = AppDomain.CurrentDomain.BaseDirectory.ToLower().Split('\\');
			string path = AppDomain.CurrentDomain.BaseDirectory.ToLower();
			// The lowercased base directory must contain 'supervisor', and the solution folder is
			// everything before its first occurrence. For example,
			// 'c:\dev\cymenix\supervisor\bin\' gives 'c:\dev\cymenix\'. Without it, IndexOf
			// returns -1 and Substring throws.
			int i = path.IndexOf("supervisor");
			string solutionFolder = path.Substring(0,i); 
			string[] solutionFile = Directory.GetFiles(solutionFolder,"*.sln");

			// The server starts from an empty table, while a client first pulls the table from the
			// server. Either way, indexedStrings then aliases the session's table, and the steps
			// below add to it in place.
			if(FxFramework.IsServer)
			{
				FxFramework.Framework.FrameworkSession.IndexedStrings = new Hashtable();
			}
			else
			{
				FxFramework.Framework.FrameworkSession.LoadStringResourceFromServer();
			}
			indexedStrings = FxFramework.Framework.FrameworkSession.IndexedStrings;
			
			// Order matters here. Reflection entries go in before source-file entries, and adds
			// skip existing keys, so a key found by both keeps its reflection category and resx
			// file.
			LoadReflection();
			bool flag = LoadSourceFiles(solutionFolder, recursive);
			
			// Only a client scans resx files and writes strings.xml. Otherwise, when no .cs file
			// was found anywhere under the solution folder, a message box is shown.
			if(FxFramework.IsClient)
			{
				indexedResx = new Hashtable();
				languages = new ArrayList();
				LoadResxFiles(solutionFolder);

				SaveInXML();
			}
			else
			{
				if(!flag)
				{
					MessageBox.Show("Impossible to run this application in client machine, you must disable 'FindTranslatableStrings' switch in configuration file."+
						Environment.NewLine + Environment.NewLine + "Deshabilita el switch 'FindTranslatableStrings' dentro del archivo de configuración para poder ejecutar el supervisor");
				}
			}
		}

		/// <summary>
		/// Save the result in XML file
		/// </summary>
		void SaveInXML()
		{
			string strResources = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
				"strings");

			// Creating the folder first lets StreamWriter succeed on the first run; an existing
			// strings.xml is overwritten.
			if(!Directory.Exists(strResources)) 
			{
				Directory.CreateDirectory(strResources);
			}

			string fileXML = Path.Combine( strResources, "strings.xml");
			TextWriter writer = new StreamWriter(fileXML);

			XmlSerializer serializer = new XmlSerializer(typeof(FxFileStringResource[]));

			// Hashtable.Values has no defined order, so the order of entries in strings.xml can
			// differ between runs.
			ArrayList arrlist = new ArrayList(indexedStrings.Values);
			FxFileStringResource[] resources = (FxFileStringResource[]) 
				arrlist.ToArray(typeof(FxFileStringResource));
			
			serializer.Serialize(writer, resources);
			writer.Close();
		}

		/// <summary>
		/// Load the string resources of sources files
		/// </summary>
		/// <param name="path">File path</param>
		/// <param name="recursive">Indicates whether load the subfolders recursive</param>
		/// <returns>Indicate whether there are .cs files in this folder</returns>
		bool LoadSourceFiles(string path, bool recursive)
		{
			// True when this folder holds a .cs file or, with recursion, any subfolder does. When
			// not on the server it returns false without touching the disk.
			bool flag = false;

			if(FxFramework.IsServer)
			{
				if(recursive)
				{
					//Subfolders
					string[] subfolders = Directory.GetDirectories(path);
					for (int i=0; i<subfolders.Length; i++) 
					{	
						// The recursive call sits on the left of ||, so it runs for every
						// subfolder even after flag is already true.
						flag = LoadSourceFiles(subfolders[i], recursive) || flag;
					}
				}

				string[] filenames = Directory.GetFiles(path,"*.cs");
				flag = (filenames.Length > 0) ? true : flag;
					
				//Source files
				for (int i=0; i<filenames.Length; i++) 
				{
					string superf = "";
					string resxfile = "";
					if(filenames[0].IndexOf(".VT.") > -1)
					{
						// Keeps the path up to and including '.VT.' (4 characters) and appends
						// 'Core\Intl'. For example, '...\Supervisor.VT.Views\a.cs' gives
						// '...\Supervisor.VT.Core\Intl\VTIntl.resx'. The other branches add 4, 12
						// and 11, the lengths of '.VS.', '\Supervisor.' and '\Framework.'. With no
						// marker, both values stay empty.
						superf = filenames[0].Substring(0,filenames[0].IndexOf(".VT.")+4)+"Core\\Intl";
						resxfile = Path.Combine(superf,"VTIntl.resx");	
					}
					else if(filenames[0].IndexOf(".VS.") > -1)
					{
						superf = filenames[0].Substring(0,filenames[0].IndexOf(".VS.")+4)+"Core\\Intl";
						resxfile = Path.Combine(superf,"VSIntl.resx");	
					}
					else if(filenames[0].IndexOf("\\Supervisor.") > -1)
					{
						superf = filenames[0].Substring(0,filenames[0].IndexOf("\\Supervisor.")+12)+"Core\\Intl";
						resxfile = Path.Combine(superf,"SpvIntl.resx");	
					}
					else if(filenames[0].IndexOf("\\Framework.") > -1)
					{
						superf = filenames[0].Substring(0,filenames[0].IndexOf("\\Framework.")+11)+"Core\\Intl";
						resxfile = Path.Combine(superf,"FxIntl.resx");	
					}
					// Matches '!str', one or more word characters, then one more non-quote
					// character. In '"!strFooBar"', \w+ gives back the final 'r' to [^"], so the
					// group is '!strFooBar'. In '!strFoo bar', the group is '!strFoo ' including
					// the space.
					Regex r = new Regex("(?<resource>!str\\w+[^\"])");
					using(TextReader reader = new StreamReader(filenames[i]))
					{
						string line;
						while((line=reader.ReadLine()) != null)
						{
							if(line != "")
							{
								for (Match m = r.Match(line); m.Success; m = m.NextMatch())
								{
									string resource = m.Groups["resource"].Value;

									// A match equal to the bare prefix is neither checked nor
									// added.
									if(resource != FxTranslator.LocalizablePrefix) 
									{
										AssertValidStringResource(resource, filenames[i]);
									}

									//Add resource only if the string doesn't exist in the collection
									if(!indexedStrings.Contains(resource) 
										&& resource != FxTranslator.LocalizablePrefix)
									{
										// Source-file entries record the file path as their
										// subcategory and '<undefined>' as class and item, because
										// no member information is available at this point.
										FxFileStringResource sr = new FxFileStringResource(resource);
										sr.ResXFileName = resxfile;
										sr.CategoryType = "Source file";
										sr.SubCategoryType = "File: "+filenames[i];																				
										sr.ClassName = "<undefined>";
										sr.ItemName = "<undefined>";

										indexedStrings.Add(resource, sr);
									}
								}
							}
						}
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// Assert that the string resource is valid
		/// </summary>
		/// <param name="stringResource">String resource</param>
		/// <param name="fileName">Path of the file</param>
		void AssertValidStringResource(string stringResource, string fileName)
		{
			string[] stringValidPatterns = new string[]{
														 "Exception",
														 "Method", 
														 "Permission", 
														 "Class", 
														 "Property", 
														 "Enum", 
														 "Group", 
														 "User", 
														 "Constant"
													 };

			// Regex matches are at least six characters long, so cutting the four-character '!str'
			// marker leaves the category part, such as 'ClassFooObjectName'.
			string stringPattern = stringResource.Substring(4);

			for(int i=0; i<stringValidPatterns.Length; i++) 
			{
				if(stringPattern.IndexOf(stringValidPatterns[i]) == 0) 
				{
					break;
				}
			}			
		}

		/// <summary>
		/// Load the string resources of the reflection elements
		/// </summary>
		void LoadReflection()
		{
			// The server registers class, enum and permission captions. A client registers enum
			// labels and per-class property and command captions.
			if(FxFramework.IsServer)
			{
				//Classes
				foreach(FxClassInfo classInfo in FxFramework.Framework.Reflector.Classes)
				{			
					Type classType = classInfo.ClassType;
					// True for FxPermission itself as well as its subclasses. This picks
					// 'Permission' instead of 'Class' as the key's category part, although
					// sr.CategoryType stays 'Class'.
					bool isPermission = classType == typeof(FxPermission) ||
						classType.IsSubclassOf(typeof(FxPermission));

					string categoryType = isPermission?"Permission":"Class";

					string resxfile = ResxFileFromNameSpace(classType.Namespace);

					bool uiClass = classInfo.FxClassAttribute.UIClass;
					if(!uiClass)
					{
						foreach(FxClassInfo descendant in classInfo.DescendantClasses)
						{
							uiClass = descendant.FxClassAttribute.UIClass;
							if(uiClass)
								break;
						}
					}

					//Localizable class caption for db or viewers objects
					if(classInfo.FxClassAttribute.DBTable || 
						classInfo.FxClassAttribute.Viewers != FxClassViewers.None)
					{
						// For class Customer this gives prefix + 'Class' + 'Customer' +
						// 'ObjectName', because an enum's ToString yields the member name.
						string resource = FxTranslator.LocalizablePrefix+categoryType+classType.Name+
							ResourcesDescriptionTypes.ObjectName.ToString();

						if(!indexedStrings.Contains(resource))
						{
							FxFileStringResource sr = new FxFileStringResource(resource);
							sr.ResXFileName = resxfile;
							sr.CategoryType = "Class";
							sr.SubCategoryType = "Name";
							sr.ClassName = classType.Name;
							sr.ItemName = classType.Name;

							indexedStrings.Add(resource, sr);
						}
					}
					//Localizable description for db, exception and permission class
					if(classInfo.FxClassAttribute.DBTable || 
						typeof(FxException).IsAssignableFrom(classType)||
						typeof(FxPermission).IsAssignableFrom(classType))
					{
						string resource = FxTranslator.LocalizablePrefix+categoryType+classType.Name+
							ResourcesDescriptionTypes.ClassDescription.ToString();

						if(!indexedStrings.Contains(resource))
						{
							FxFileStringResource sr = new FxFileStringResource(resource);
							sr.ResXFileName = resxfile;
							sr.CategoryType = "Class";
							sr.SubCategoryType = "Description";
							sr.ClassName = classType.Name;
							sr.ItemName = classType.Name;

							indexedStrings.Add(resource, sr);
						}
					}
					//Localizable collection caption for db objects
					if(classInfo.FxClassAttribute.DBTable)
                    {
						// Only database classes get a plural collection caption.
						string resource = FxTranslator.LocalizablePrefix+categoryType+classType.Name+
							ResourcesDescriptionTypes.CollectionName.ToString();

						if(!indexedStrings.Contains(resource))
						{
							FxFileStringResource sr = new FxFileStringResource(resource);
							sr.ResXFileName = resxfile;
							sr.CategoryType = "Class";
							sr.SubCategoryType = "Name in plural";
							sr.ClassName = classType.Name;
							sr.ItemName = classType.Name;

							indexedStrings.Add(resource, sr);
						}
					}
				}

				//Enums
				foreach(DictionaryEntry enumEntry in FxFramework.Framework.Reflector.Enums)
				{	
					// Reflector.Enums is a dictionary whose values are FxEnumInfo. Only enums
					// marked Localized produce keys.
					FxEnumInfo enumInfo = (FxEnumInfo) enumEntry.Value;
					
					if(enumInfo.FxEnumAttribute.Localized)
					{
						Type enumType = enumInfo.EnumType;

						string resxfile = ResxFileFromNameSpace(enumType.Namespace);

						foreach (object theEnum in Enum.GetValues(enumType))
						{
							// One key per enum member, for example prefix + 'Enum' + 'OrderState'
							// + 'Open'.
							string resource = FxTranslator.LocalizablePrefix+"Enum"+enumType.Name+
								Enum.GetName(enumType,theEnum);

							if(!indexedStrings.Contains(resource))
							{
								FxFileStringResource sr = new FxFileStringResource(resource);
								sr.ResXFileName = resxfile;
								sr.CategoryType = "Enum";
								sr.SubCategoryType = "Label name";
								sr.ClassName = enumType.Name;
								sr.ItemName = Enum.GetName(enumType, theEnum);

								indexedStrings.Add(resource, sr);
							}
						}
					}
				}

				//Permissions
				foreach(Type permissionType in FxFramework.Framework.Reflector.Permissions)
				{
					string resxfile = ResxFileFromNameSpace(permissionType.Namespace);

					// A permission class seen above may already have produced this same key
					// pattern, in which case the Contains check skips it here.
					string resource = FxTranslator.LocalizablePrefix+"Permission"+permissionType.Name+
						ResourcesDescriptionTypes.ObjectName.ToString();
						
					if(!indexedStrings.Contains(resource))
					{
						FxFileStringResource sr = new FxFileStringResource(resource);
						sr.ResXFileName = resxfile;
						sr.CategoryType = "Permission";
						sr.SubCategoryType = "Name";
						sr.ClassName =  permissionType.Name;
						sr.ItemName =  permissionType.Name;

						indexedStrings.Add(resource, sr);
					}
					resource = FxTranslator.LocalizablePrefix+"Permission"+permissionType.Name+
						ResourcesDescriptionTypes.ClassDescription.ToString();

					if(!indexedStrings.Contains(resource))
					{
						FxFileStringResource sr = new FxFileStringResource(resource);
						sr.ResXFileName = resxfile;
						sr.CategoryType = "Permission";
						sr.SubCategoryType = "Description";
						sr.ClassName =  permissionType.Name;
						sr.ItemName =  permissionType.Name;

						indexedStrings.Add(resource, sr);
					}
				}
			}
			else
			{
				//Enums
				foreach(DictionaryEntry enumEntry in FxFramework.Framework.Reflector.Enums)
				{	
					FxEnumInfo enumInfo = (FxEnumInfo) enumEntry.Value;
					
					if(enumInfo.FxEnumAttribute.Localized)
					{
						Type enumType = enumInfo.EnumType;

						string resxfile = ResxFileFromNameSpace(enumType.Namespace);

						foreach (object theEnum in Enum.GetValues(enumType))
						{
							string resource = FxTranslator.LocalizablePrefix+"Enum"+enumType.Name+
								Enum.GetName(enumType,theEnum);

							if(!indexedStrings.Contains(resource))
							{
								FxFileStringResource sr = new FxFileStringResource(resource);
								sr.ResXFileName = resxfile;
								sr.CategoryType = "Enum";
								sr.SubCategoryType = "Label name";
								sr.ClassName = enumType.Name;
								sr.ItemName = Enum.GetName(enumType, theEnum);

								indexedStrings.Add(resource, sr);
							}
						}
					}
				}

				//Classes
				foreach(FxClassInfo classInfo in FxFramework.Framework.Reflector.Classes)
				{	
					// A class counts as UI if it or any descendant is marked UIClass. The first UI
					// descendant ends the search.
					bool uiClass = classInfo.FxClassAttribute.UIClass;
					if(!uiClass)
					{
						foreach(FxClassInfo descendant in classInfo.DescendantClasses)
						{
							uiClass = descendant.FxClassAttribute.UIClass;
							if(uiClass)
								break;
						}
					}

					string resxfile = ResxFileFromNameSpace(classInfo.ClassType.Namespace);
					
					//Properties
					foreach(FxClientClassPropertyInfo propertyInfo in 
						classInfo.PropertiesByName.Values)
					{
						AddPropertyStringResource(	classInfo, 
							propertyInfo, 
							resxfile, 
							uiClass);
					}

					FxClientClassSessionInfo clientSessionInfo = 
						classInfo.ClientSessionInfo;
					
					// Command captions come only from UI classes, read from each section of the
					// client session info.
					if(uiClass)
					{	
						//Methods
						ArrayList sectionsInfo = (ArrayList)  clientSessionInfo.Sections;
						foreach(FxSectionInfo sectionInfo in sectionsInfo)
						{
							foreach(FxClassCommandInfo commandInfo in sectionInfo.Commands)
                            {
								AddMethodStringResource(	classInfo, 
									commandInfo, 
									resxfile);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Add a method string resource
		/// </summary>
		/// <param name="classInfo">Class info</param>
		/// <param name="commandInfo">Command info</param>
		/// <param name="resxFileName">ResX file name</param>
		private void AddMethodStringResource(FxClassInfo classInfo, 
			FxClassCommandInfo commandInfo, 
			string resxFileName)
		{

			// A caption key is needed when the command has no caption property or uses an image
			// row. NoUI commands are excluded, and only the declaring class registers a command,
			// so inherited commands are not repeated per subclass.
			if(commandInfo.CommandCaptionProperty == null ||
				commandInfo.FxCommandAttribute.ImageRow > -1)
			{
				if(!commandInfo.FxCommandAttribute.NoUI && 
					(commandInfo.DeclaringClassInfo.ClassType == 
					classInfo.ClassType ))
				{
					// For example, prefix + 'Method' + 'Customer' + 'Save' + 'Caption'.
					string resource = 
						FxTranslator.LocalizablePrefix+"Method"+
							classInfo.ClassType.Name+
							commandInfo.Method.Name+
							"Caption";

					if(!indexedStrings.Contains(resource) &&
						!indexedStrings.Contains(resource))
					{
						FxFileStringResource sr = 
							new FxFileStringResource(resource);
						sr.ResXFileName = resxFileName;
						sr.CategoryType = "Method";
						sr.SubCategoryType = "Name";
						sr.ClassName =  classInfo.ClassType.Name;
						sr.ItemName =  commandInfo.Method.Name;

						indexedStrings.Add(resource, sr);
					}
				}
			}
		}

		/// <summary>
		/// Add a property string resource
		/// </summary>
		/// <param name="classInfo">Class info</param>
		/// <param name="propertyInfo">Property info</param>
		/// <param name="resxFileName">Resx file name</param>
		/// <param name="UIClass">Indicates if it is a UIClass</param>
		private void AddPropertyStringResource(FxClassInfo classInfo, 
											   FxClientClassPropertyInfo propertyInfo, 
											   string resxFileName, 
											   bool UIClass)
		{
			// The property needs a label if it is stored in the database, meaning the class is a
			// DB table or FxDBObject and the property is not NoDB, or if it is shown in a UI
			// class.
			bool propertyInDB = (classInfo.FxClassAttribute.DBTable ||
				typeof(FxDBObject).IsAssignableFrom(classInfo.ClassType)
				) && !propertyInfo.FxPropertyAttribute.NoDB;
				
			bool propertyInUI = UIClass &&
				!propertyInfo.FxPropertyAttribute.NoUI;

			//Not suitable for registry search, thanks to this procedure only the
			//shown properties are going to be stored
			bool inSite = (!(propertyInfo.FxPropertyAttribute.Sites ==
				FxPropertySites.None));

			inSite &= ((propertyInfo.FxPropertyAttribute.Sites !=
				FxPropertySites.None) || 
				(((propertyInfo.FxPropertyAttribute.Sites &
				FxPropertySites.View) == FxPropertySites.View) ||
				((propertyInfo.FxPropertyAttribute.Sites & 
				FxPropertySites.Edit) == FxPropertySites.Edit))
				&& (propertyInfo.FxPropertyAttribute.Wrapper != 
				FxPropertyWrapperStyle.Transparent) 
				&& (propertyInfo.FxPropertyAttribute.Style != 
				FxControlStyles.Custom));
			//Not suitable for registry search finished
			
			propertyInUI &= inSite;
			
			if(propertyInUI || propertyInDB)
			{
				//Warnign, an extended properties rootname can contain "."
				if(propertyInfo.Property.Name.IndexOf(".", 0) < 0)
				{
					// For example, prefix + 'Property' + 'Customer' + 'Name' + 'Label'.
					string resource = 
						FxTranslator.LocalizablePrefix+"Property"+
						classInfo.ClassType.Name+
						propertyInfo.Property.Name+
						"Label";

					if(!indexedStrings.Contains(resource) &&
						!indexedStrings.Contains(resource))
					{
						FxFileStringResource sr = 
							new FxFileStringResource(resource);
						sr.ResXFileName = resxFileName;
						sr.CategoryType = "Property";
						sr.SubCategoryType = "Label";
						sr.ClassName =  classInfo.ClassType.Name;
						sr.ItemName =  propertyInfo.Property.Name;

						indexedStrings.Add(resource, sr);
					}
				}
			}
		}

		/// <summary>
		/// Load the string resources of resx files
		/// </summary>
		/// <param name="path">File path</param>
		void LoadResxFiles(string path)
		{
			// Declared outside try so the finally block can close a reader left open by an
			// exception during enumeration.
			ResXResourceReader resxReader = null;

			try
			{
				//Subfolders
				string[] subfolders = 
					Directory.GetDirectories(path);

				for (int i=0; i<subfolders.Length; i++) 
				{	
					// Both sides are lowercased, and subfolders come from the lowercased solution
					// folder, so the application's own 'strings' output folder is reliably
					// skipped.
					if(subfolders[i].ToLower() != 
						Path.Combine(AppDomain.CurrentDomain.BaseDirectory.ToLower(), 
						"strings"))
					{
						LoadResxFiles(subfolders[i]);
					}
				}

				// Picks up neutral and culture-specific files alike, such as FxIntl.resx and
				// FxIntl.es.resx.
				string[] filenames = Directory.GetFiles(path,"*intl*.resx");
				
				//Resource files
				for (int i=0; i<filenames.Length; i++) 
				{
					string c = CultureFromResxFile(filenames[i]);
					if(!languages.Contains(c))
					{
						languages.Add(c);
					}

					//Figure out what is the neutral resource file name
					string strResourceName = NeutralResourceFileName(filenames[i]);
				 
					//Load the collection of strings
					resxReader = new ResXResourceReader(filenames[i]);
				
					foreach (DictionaryEntry entry in resxReader)
					{	
						// The first file that contains a key creates its entry. Later files with
						// the same key are ignored, so culture variants do not duplicate it.
						if(!indexedResx.Contains(entry.Key))
						{
							FxFileStringResource sr = new FxFileStringResource((string) entry.Key);
							indexedResx.Add((string) entry.Key, sr);
						}
					}//foreach

					resxReader.Close();
					resxReader = null;
				}//filenames
			}
			finally
			{
				if(resxReader != null)
				{
					resxReader.Close();
				}
			}
		}

		/// <summary>
		/// Find the resx file associate with this type from its name space
		/// </summary>
		/// <param name="_namespace">The namespace</param>
		/// <returns>the associate Resx file name</returns>
		string ResxFileFromNameSpace(string _namespace)
		{
			// Requires 'cymenix' in the lowercased base directory, otherwise it returns an empty
			// string. Checks run in order .VT, .VS, .Supervisor, else framework, and they are
			// case-sensitive on the namespace. Example: base 'c:\dev\cymenix\supervisor\bin\' with
			// namespace 'CymeNix.Supervisor.VT.Core' gives
			// 'c:\dev\cymenix\supervisor\vs\supervisor.vt.core\intl\vtintl.resx'.
			string path = AppDomain.CurrentDomain.BaseDirectory.ToLower();
			string resxfile = "";
			if (path.IndexOf("cymenix") > -1)
			{
				path = path.Substring(0,path.IndexOf("cymenix"));
				if(_namespace.IndexOf(".VT") > -1)
				{
					resxfile = Path.Combine(path,"cymenix\\supervisor\\vs\\supervisor.vt.core\\intl\\vtintl.resx");
				}
				else if(_namespace.IndexOf(".VS") > -1)
				{
					resxfile = Path.Combine(path,"cymenix\\supervisor\\vs\\supervisor.vs.core\\intl\\vsintl.resx");
				}
				else if(_namespace.IndexOf(".Supervisor") > -1)
				{
					resxfile = Path.Combine(path,"cymenix\\supervisor\\supervisor.core\\intl\\spvintl.resx");
				}
				else
				{
					resxfile = Path.Combine(path,"cymenix\\framework\\framework.core\\intl\\fxintl.resx");
				}
			}
			return resxfile;
		}

		/// <summary>
		/// Find the culture associate with this resx file.
		/// </summary>
		/// <param name="filename">The Resx file name</param>
		/// <returns>The culture name</returns>
		string CultureFromResxFile(string filename)
		{
			// Uses the token before the extension. 'FxIntl.es.resx' yields 'es'. 'FxIntl.resx'
			// yields the token ending in 'FxIntl', which is not two letters, so it yields 'en'. A
			// two-letter token that is not a valid culture also falls back to 'en'.
			string strCultureName = "en";

			string[] tokens = filename.Split('.');
			if(tokens.Length >= 2)
			{
				string strNameWOExtension = tokens[tokens.Length-2];

				CultureInfo defaultLanguage = new CultureInfo("en");

				if(strNameWOExtension.Length == 2)
				{
				    //Could it be a culture name?
					try
					{
						CultureInfo culture = new CultureInfo(strNameWOExtension);
						defaultLanguage = culture;
					}
					catch{}
				}
				strCultureName = defaultLanguage.TwoLetterISOLanguageName;
			}
			return strCultureName;
		}

		/// <summary>
		/// It figures out the neutral resource file name
		/// </summary>
		/// <param name="filename">The resx file name (inc path)</param>
		/// <returns>The neutral resx resource file name</returns>
		string NeutralResourceFileName(string filename)
		{
			string neutralResxFile = filename;
			string[] tokens = filename.Split('.');
			// 'C:\a\FxIntl.es.resx' has 'es' before the extension, so it is cut at '.es.' to give
			// 'C:\a\FxIntl.resx'. Files without a valid two-letter culture token are returned
			// unchanged.
			if(tokens.Length > 2 && tokens[tokens.Length-2].Length == 2)
			{
				string strNameWOExtension = tokens[tokens.Length-2];
				try
				{
					//is it really a culture name?
					CultureInfo.CreateSpecificCulture(strNameWOExtension);
					neutralResxFile = filename.Substring(0, filename.IndexOf("."+strNameWOExtension+"."));
					neutralResxFile += ".resx";
				}
				catch {}
			}
			return neutralResxFile;
		}
	}//FxStringResource
	

	/// <summary>
	/// Summary description for StringResource.
	/// </summary>
	[Serializable]
	public class FxFileStringResource: IComparer, IComparable
	{
		/// <summary>
		/// Resource key, used as the hashtable key and as the sort key in Compare and CompareTo.
		/// </summary>
		private string label;

		/// <summary>
		/// [NonSerialized] affects only formatter serialization. XmlSerializer still writes these
		/// values through their public properties.
		/// </summary>
		[NonSerialized]
		private bool matched;

		[NonSerialized]
		private string textLanguage1;

		[NonSerialized]
		private string textLanguage2;

		/// <summary>
		/// Path of the resx file the key belongs to; it is empty when no path could be derived.
		/// </summary>
		private string resXFileName;
		private string categoryType;
		private string subCategoryType;
		private string className;
		private string itemName;

		/// <summary>
		/// Constructor
		/// </summary>
		public FxFileStringResource() {}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="info">Serialization info </param>
		/// <param name="context">Streaming context</param>
		public FxFileStringResource(SerializationInfo info, StreamingContext context)
		{
		}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="label">Label of the resource</param>
        public FxFileStringResource(string label)
		{
			this.label = label;
		}
		
		/// <summary>
		/// Label of the resource
		/// </summary>
		public string Label
		{
			get { return this.label;}
			set { this.label = value;}
		}

		/// <summary>
		/// Matched, true if the resource is contained in the client message resource
		/// </summary>
		public bool Matched
		{
			get { return this.matched;}
			set { this.matched = value;}
		}

		/// <summary>
		/// Text in language 1
		/// </summary>
		public string TextLanguage1
		{
			get { return this.textLanguage1;}
			set { this.textLanguage1 = value;}
		}
		
		/// <summary>
		/// Text in language 2
		/// </summary>
		public string TextLanguage2
		{
			get { return this.textLanguage2;}
			set { this.textLanguage2 = value;}
		}
		
		/// <summary>
		/// Associated resX file name
		/// </summary>
		public string ResXFileName
		{
			get { return this.resXFileName;}
			set { this.resXFileName = value;}
		}

		/// <summary>
		/// Category type
		/// </summary>
		public string CategoryType
		{
			get { return this.categoryType;}
			set { this.categoryType = value;}
		}
		
		/// <summary>
		/// Subcategory type
		/// </summary>
		public string SubCategoryType
		{
			get { return this.subCategoryType;}
			set { this.subCategoryType = value;}
		}
		
		/// <summary>
		/// Class name
		/// </summary>
		public string ClassName
		{
			get { return this.className;}
			set { this.className = value;}
		}
		
		/// <summary>
		/// Item's name
		/// </summary>
		public string ItemName
		{
			get { return this.itemName;}
			set { this.itemName = value;}
		}
		
		#region IComparer Members
		/// <summary>
		/// Compare the strings of the resourceS
		/// </summary>
		/// <param name="x">Client resource</param>
		/// <param name="y">Server resource</param>
		public int Compare(object x, object y)
		{			
			// String.Compare is culture-sensitive and orders a null label before any other.
			// Arguments that are not FxFileStringResource throw InvalidCastException.
			return String.Compare(((FxFileStringResource)x).Label, ((FxFileStringResource)y).Label);
		}
		#endregion

		#region IComparable Members

		/// <summary>
		/// Default comparer
		/// </summary>
		/// <param name="obj">Other resource</param>
		public int CompareTo(object obj)
		{
			// Throws NullReferenceException when this entry's label is null. A null label on the
			// other entry sorts it first.
			return label.CompareTo(((FxFileStringResource)obj).Label);
		}

		#endregion		
	}//FxFileStringResource
}//CymeNix.Framework
