/*
 * Builds and caches the reflection metadata that the framework keeps for each persistent or UI
 * class. The constructor works out the class attribute defaults, collects the class's own readable
 * or writable properties, and decides which ones are stored depending on access level. It then
 * links the new info to its base class info, its nearest and top-most table infos and every
 * ancestor's descendant list, and loads embedded icons. Base infos are created before derived
 * ones, because the constructor copies inherited fields, keys and special properties from an
 * already finished base info. Later calls use the finished info to create or extend database
 * tables, allocate ids, initialize and clone objects, and pick icons.
 */
namespace CymeNix.Framework.Reflection {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Resources;
    using System.Diagnostics;
    using System.Runtime.Serialization;

    using CymeNix.Framework;
    using CymeNix.Framework.UI;
    using CymeNix.Framework.Security;
    using CymeNix.Framework.Database;

    /// <summary>
    /// Each instance describes one class in an inheritance chain rooted at FxObject, and it holds
    /// only the properties that class declares itself. Inherited data is reached through
    /// baseClassInfo or was merged in when the instance was built.
    /// </summary>
    public class FxClassInfo {
        /// <summary>
        /// Holds every class built later beneath this one, not only direct subclasses, because each
        /// new info adds itself to all of its ancestors' lists.
        /// </summary>
        private ArrayList    descendantClasses = new ArrayList();
        private Type         classType;
        private FxClassInfo  baseClassInfo;
        /// <summary>
        /// bottomTableInfo is the nearest table in the chain, counting this class; baseTableInfo is
        /// the nearest table among the ancestors only; topTableInfo is the table closest to the
        /// root. All three stay null while no such table exists.
        /// </summary>
        private FxClassInfo  bottomTableInfo;
        private FxClassInfo  baseTableInfo;
        private FxClassInfo  topTableInfo;
        private FxClassAttribute
                             fxClassAttribute;
        /// <summary>
        /// Only properties that kept update access, in the order reflection returned them;
        /// InitProperties walks this list.
        /// </summary>
        private ArrayList    propertiesByCreationOrder;
        private Hashtable    propertiesByName;
        private FxClassPropertyInfo[]
                             fxFileProperties;
        /// <summary>
        /// Stored fields and collections for this class's table row: those merged from a non-table
        /// base come first, then this class's own.
        /// </summary>
        private ArrayList    dbFields;
        private bool         hasKey;
        /// <summary>
        /// Ancestors from the root down, ending with this instance itself, so two chains line up
        /// index by index.
        /// </summary>
        private ArrayList    baseClasses;
        private ArrayList    baseTables;
        private FxClassPropertyInfo
                             fxIdProperty;
        /// <summary>
        /// Stays -1 until FindNextId reads the table's maximum id.
        /// </summary>
        private int          nextId = -1;
        private FxClassPropertyInfo
                             fxVersionProperty;
        private FxClassPropertyInfo fxTypeProperty;
        private ArrayList    fxSortProperties;
        private FxItemPermissions 
                             permissions;
        private FxClientClassSessionInfo
                             clientSessionInfo;
        private bool         requiresInitialization;
        private ConstructorInfo 
                             deserializationConstructor;
        /// <summary>
        /// Maps an icon state (-1 for the default form icon) to the index returned by the client
        /// reflector's AddIcon; stays null when no image resources match.
        /// </summary>
        private Hashtable     icons;
        private Bitmap       formIcon;
        private bool		 haveSpecialAccessProperties;

        // We save overridenProperties to be able later to get the attributes of morefield properties which don't have class attribute
        private Hashtable    overridenProperties = new Hashtable();

        /// <summary>
        /// Both lists run root-first, so the deepest shared entry is found by walking down from the
        /// shorter length. Example: A,B,C against A,B,D starts at level 3, C differs from D, level
        /// 2 gives B. Returns null if even the roots differ.
        /// </summary>
        public static FxClassInfo GetCommonBase(FxClassInfo class1, FxClassInfo class2) {
            int level = Math.Min(class1.baseClasses.Count, class2.baseClasses.Count);
            while (level > 0 && class1.baseClasses[level - 1] != class2.baseClasses[level - 1]) {
                level--;
            }
            if (level > 0) {
                return (FxClassInfo)class1.baseClasses[level - 1];
            }
            return null;
        }

        /// <summary>
        /// The equality and subclass checks handle the cases where one type is itself the answer.
        /// After that, only strict ancestors need comparing.
        /// </summary>
        public static Type GetCommonBase(Type type1, Type type2) {
            Type commonBase;
            if (type1 == type2) {
                commonBase = type1;
            }
            else if (type1.IsSubclassOf(type2)) {
                commonBase = type2;
            }
            else if (type2.IsSubclassOf(type1)) {
                commonBase = type1;
            }
            else {
                // Inserting at index 0 builds each chain root-first, excluding the type itself, so
                // matching depths share an index.
                ArrayList bases1 = new ArrayList();
                for (Type baseType = type1.BaseType; baseType != null; baseType = baseType.BaseType) {
                    bases1.Insert(0, baseType);
                }
                ArrayList bases2 = new ArrayList();
                for (Type baseType = type2.BaseType; baseType != null; baseType = baseType.BaseType) {
                    bases2.Insert(0, baseType);
                }
                int index = Math.Min(bases1.Count, bases2.Count) - 1;
                while (index >= 0 && bases1[index] != bases2[index]) {
                    index--;
                }
                commonBase = index < 0 ? null : (Type)bases1[index];
            }
            return commonBase;
        }

        /// <summary>
        /// Reads objects[0], so the list must not be empty. A null first item gives null without
        /// looking further, and any later null item also gives null. Two items with no shared class
        /// info throw.
        /// </summary>
        public static FxClassInfo GetCommonBase(IList objects) {
            FxClassInfo commonBase = null;
            object first = objects[0];
            if (first != null) {
                commonBase = FxFramework.Framework.Reflector.GetClassInfo(first.GetType());
                for (int i = 1; i < objects.Count; i++) {
                    object item = objects[i];
                    if (item == null) {
                        commonBase = null;
                        break;
                    }
                    FxClassInfo itemClassInfo = FxFramework.Framework.Reflector.GetClassInfo(item.GetType());
                    commonBase = GetCommonBase(commonBase, itemClassInfo);
                    if (commonBase == null) {
                        throw new FxException("!strExceptionUnrelatedObjects");
                    }
                }
            }
            return commonBase;
        }

        /// <summary>
        /// Needs the base type's info while it runs, and it registers itself with the reflector
        /// only at the end, after all validation has passed. Any FxException thrown on the way
        /// leaves the class unregistered.
        /// </summary>
        internal FxClassInfo(Type classType, FxClassAttribute fxClassAttribute) {
            Debug.Assert(classType != null);

            this.classType = classType;
            // Permission classes get "Permission" in their generated string keys and no collection
            // name. Every other class gets "Class".
            bool isPermission = classType == typeof(FxPermission) || classType.IsSubclassOf(typeof(FxPermission));
            string 
              classTypeName = isPermission ? "Permission" : "Class";

            deserializationConstructor = 
                classType.GetConstructor(new Type[] {typeof(SerializationInfo), typeof(StreamingContext)});

            if (classType != typeof(FxObject)) {
                // This may recursively build the whole ancestor chain first. FxObject is the only
                // class with no base info.
                baseClassInfo = FxFramework.Framework.Reflector.GetOrCreateClassInfo(classType.BaseType, null);
                // Takes the base itself when it is a table, otherwise the base's own nearest
                // ancestor table, so a gap of non-table classes is skipped.
                baseTableInfo = baseClassInfo.IsTable ? baseClassInfo : baseClassInfo.baseTableInfo;
            }

            if (fxClassAttribute == null) {
                fxClassAttribute = 
                  (FxClassAttribute)Attribute.GetCustomAttribute(classType, typeof(FxClassAttribute), false);
            }
            if (fxClassAttribute == null) {
                fxClassAttribute = new FxClassAttribute();
            }
            // A DBTable class with no explicit name gets a table named after the class; IsTable
            // depends on this.
            if (fxClassAttribute.DBTable && fxClassAttribute.TableName == null) { 
                fxClassAttribute.TableName = classType.Name;
            }
            if (fxClassAttribute.ObjectName == null) {
                // For a class named Order the key is LocalizablePrefix + "ClassOrderObjectName".
                // Each key is registered with the translator so a translation can be provided.
                fxClassAttribute.ObjectName = FxTranslator.LocalizablePrefix + classTypeName + classType.Name + "ObjectName";
            }
            FxFramework.Framework.Translator.AddNeededString(fxClassAttribute.ObjectName);
            if (fxClassAttribute.ClassDescription == null) {
                fxClassAttribute.ClassDescription = FxTranslator.LocalizablePrefix + classTypeName + classType.Name + "ClassDescription";
            }
            FxFramework.Framework.Translator.AddNeededString(fxClassAttribute.ClassDescription);
            if (! isPermission) {
                if (fxClassAttribute.CollectionName == null) {
                    fxClassAttribute.CollectionName = FxTranslator.LocalizablePrefix + classTypeName + classType.Name + "CollectionName";
                }
                FxFramework.Framework.Translator.AddNeededString(fxClassAttribute.CollectionName);
            }
            // A table class with no UI flags and no viewers becomes a UI class by default.
            if (fxClassAttribute.DBTable && !fxClassAttribute.UIClass && !fxClassAttribute.NoUI && fxClassAttribute.Viewers == FxClassViewers.None)  {
                fxClassAttribute.UIClass = true;
            }
            // Any UI class, explicit or defaulted, has its Viewers replaced by DeferredEditor
            // here, so a Viewers value set alongside UIClass does not survive.
            if (fxClassAttribute.UIClass) {
                // set deferred editor by default
                fxClassAttribute.Viewers = FxClassViewers.DeferredEditor;
            }
            if (fxClassAttribute.Viewers == FxClassViewers.None) {
                fxClassAttribute.NoUI = true;
            }
            else {
                fxClassAttribute.UIClass = true;
            }
            // Matrix commands, form width and form height are taken from the base when left unset,
            // so a whole chain shares them unless a class overrides them.
            if (fxClassAttribute._MatrixCommands == null) {
                if (baseClassInfo != null) {
                    fxClassAttribute._MatrixCommands = baseClassInfo.fxClassAttribute._MatrixCommands;
                }
                else {
                    fxClassAttribute._MatrixCommands = FxMatrixCommands.Default;
                }
            }
            if (fxClassAttribute.FormWidth == 0 && baseClassInfo != null) {
                fxClassAttribute.FormWidth = baseClassInfo.fxClassAttribute.FormWidth;
            }
            if (fxClassAttribute.FormHeight == 0 && baseClassInfo != null) {
                fxClassAttribute.FormHeight = baseClassInfo.fxClassAttribute.FormHeight;
            }

            this.fxClassAttribute = fxClassAttribute;

            Trace.WriteLineIf(FxFramework.Traces.TraceReflection, FxFramework.Traces.TraceReflection, 
                        "Getting information for " + classType.Name + "(" + TableName + ")");

            // Permissions
            permissions = new FxItemPermissions(classType);
            // An empty permission set is stored as null, so callers test Permissions for null
            // rather than for emptiness.
            if (permissions.IsEmpty) {
                permissions = null;
            }

            // Security attributes
            if (FxFramework.IsClient) {
                clientSessionInfo = new FxClientClassSessionInfo(this, FxFramework.Client.Identity);
            }

            propertiesByCreationOrder  = new ArrayList();
            propertiesByName = new Hashtable();
            List<FxClassPropertyInfo> fileproperties = new List<FxClassPropertyInfo>();
            dbFields = new ArrayList();
            baseClasses = new ArrayList();
            baseTables = new ArrayList();

            // DeclaredOnly keeps each info to its own properties, and inherited ones stay in the
            // base infos. Non-public properties are read only for classes in the framework's own
            // assembly.
            BindingFlags bindingFlags = BindingFlags.Public
                                        | BindingFlags.Instance
                                        | BindingFlags.DeclaredOnly;
            if (classType.Assembly == typeof(FxClassInfo).Assembly) {
                bindingFlags |= BindingFlags.NonPublic;
            }
            PropertyInfo[] classProperties = classType.GetProperties(bindingFlags);
            foreach (PropertyInfo classProperty in classProperties) {
                // Optimized according to expected properties
                if (classProperty.CanRead || classProperty.CanWrite) {
					// Properties whose names end in these suffixes are skipped completely and
					// never become FxClassPropertyInfo entries.
					if ( ! ( classProperty.Name.EndsWith("Visible") 
						  || classProperty.Name.EndsWith("Enabled") 
						  || classProperty.Name.EndsWith("Properties") 
						  || classProperty.Name.EndsWith("Caption")
						  || classProperty.Name.EndsWith("ForeColor"))) {
                        // Removing DeclaredOnly from the flags lets the lookup find the property
                        // anywhere above the declaring type, which identifies an override or a
                        // redeclaration. Hashtable.Add throws if the same name is added twice.
                        if (classProperty.DeclaringType != typeof(FxObject) && classProperty.DeclaringType.BaseType.GetProperty(classProperty.Name, bindingFlags ^ BindingFlags.DeclaredOnly) != null) {
							// The property is overriden, so we save its attributes
							overridenProperties.Add(classProperty.Name,(FxPropertyAttribute)Attribute.GetCustomAttribute(classProperty, typeof(FxPropertyAttribute)));
							FxClassPropertyInfo fxClassProperty =  FxFramework.IsServer ? new FxClassPropertyInfo(this, classProperty) : new FxClientClassPropertyInfo(this, classProperty);
							// Overridden properties stay out of this class's name and
							// creation-order tables and out of dbFields. They can still join the
							// sort property list, and their attribute stays available through
							// GetOverriddenFxPropertyAttribute.
							if (fxClassProperty.IsDBFieldOrCollection || 
							   ((FxFramework.Framework.Reflector.UIInfo && !fxClassProperty.FxPropertyAttribute.NoUI) ||
							   fxClassProperty.FxPropertyAttribute.Cloned)) {
								FxAccessLevel accessLevel = FxAccessLevel.UpdateAccess;
								if ((accessLevel & FxAccessLevel.UpdateAccess) != 0 && fxClassProperty.IsSort) {
									if (fxSortProperties == null) {
										fxSortProperties =  new ArrayList();
									}
									fxSortProperties.Add(fxClassProperty);
								}
							}
						} else {
							FxClassPropertyInfo fxClassProperty = FxFramework.IsServer ? new FxClassPropertyInfo(this, classProperty) : new FxClientClassPropertyInfo(this, classProperty);
							// FxFile properties are collected before any access filtering, so they
							// appear in FxFileProperties even when the session cannot update them.
							if (classProperty.DeclaringType == classType && classProperty.PropertyType == typeof(FxFile))
								fileproperties.Add(fxClassProperty);
							// A property is kept if it is stored or a collection, if UI info is
							// loaded and the property allows UI, or if it is cloned.
							if (fxClassProperty.IsDBFieldOrCollection || ((FxFramework.Framework.Reflector.UIInfo && !fxClassProperty.FxPropertyAttribute.NoUI) || fxClassProperty.FxPropertyAttribute.Cloned)) {
								FxAccessLevel accessLevel = FxAccessLevel.UpdateAccess;
								// On the server there is no client session, so accessLevel stays
								// UpdateAccess. On a client it is narrowed by the class session's
								// level and then by the property's own permissions.
								if (clientSessionInfo != null) {
									accessLevel &= clientSessionInfo.AccessLevel;
									if (fxClassProperty.Permissions != null) {
										// With ForceAccessLevel the property's permission result
										// is OR-ed in, so it can grant more than the class allows.
										// Without it the result is AND-ed and can only restrict.
										if (fxClassProperty.FxPropertyAttribute.ForceAccessLevel) {
											accessLevel |= fxClassProperty.Permissions.GetAccessLevelFor(FxFramework.Client.Identity, accessLevel, fxClassProperty.FxPropertyAttribute.ForceAccessLevel);
										}
										else {
											accessLevel &= fxClassProperty.Permissions.GetAccessLevelFor(FxFramework.Client.Identity, accessLevel, fxClassProperty.FxPropertyAttribute.ForceAccessLevel);
										}
									}
									((FxClientClassPropertyInfo)fxClassProperty).AccessLevel = accessLevel;
								}
								// Properties left with none of the UpdateAccess bits are dropped
								// from every list here, and they do not count toward
								// requiresInitialization.
								if ((accessLevel & FxAccessLevel.UpdateAccess) != 0) {
									requiresInitialization = requiresInitialization || fxClassProperty.RequiresInitialization;

									propertiesByCreationOrder.Add(fxClassProperty);
									propertiesByName.Add(fxClassProperty.Property.Name, fxClassProperty);

									// Id, sort, type, version and key roles are recorded only for
									// classes with no ancestor table. A second Id, Type or Version
									// throws. Below a table, any key, id, type or version property
									// throws, because those roles belong to the top table.
									if (baseTableInfo == null) {
										if (fxClassProperty.IsId) {
											if (fxIdProperty != null) {
												throw new FxException("There can be only one Id property");
											}
											fxIdProperty = fxClassProperty;
										}
										if (fxClassProperty.IsSort) {
											if (fxSortProperties == null) {
												fxSortProperties =  new ArrayList();
											}
											fxSortProperties.Add(fxClassProperty);
										}
										if (fxClassProperty.IsType) {
											if (fxTypeProperty != null) {
												throw new FxException("There can be only one Type property");
											}
											fxTypeProperty = fxClassProperty;
										}
										if (fxClassProperty.IsVersion) {
											if (fxVersionProperty != null) {
												throw new FxException("There can be only one Version property");
											}
											fxVersionProperty = fxClassProperty;
										}
										if (fxClassProperty.IsKey) {
											this.hasKey = true;
										}
									}
									else if (fxClassProperty.IsKey | fxClassProperty.IsId | fxClassProperty.IsType | fxClassProperty.IsVersion) {
										throw new FxException("Only top tables can have key, id, type, or version properties");
									}
								}
							}
						}
					}
                }
            }
            // Only FxFile properties declared by this class are listed. A subclass does not
            // inherit its base's file properties here.
            this.fxFileProperties = fileproperties.ToArray();
            if (baseClassInfo == null) {
                if (IsTable) {
                    topTableInfo = this;
                    bottomTableInfo = this;
                }
            }
            else {
                // Example: with Item as a table and Book deriving from it as a non-table, Book's
                // bottom table is Item and its top table is Item's top table. A class gets no top
                // table until some ancestor or the class itself is a table.
                bottomTableInfo = IsTable ? this : baseClassInfo.bottomTableInfo;
                topTableInfo = baseClassInfo.topTableInfo ?? (IsTable ? this : null);
                baseClasses.AddRange(baseClassInfo.baseClasses);
                baseTables.AddRange(baseClassInfo.baseTables);
                // Only a non-table base passes down its fields and special properties, because a
                // table base keeps them in its own table. Finding a special property on both sides
                // throws. Sort properties are appended after the class's own.
                if (! baseClassInfo.IsTable) {
                    dbFields.AddRange(baseClassInfo.dbFields);
                    hasKey |= baseClassInfo.hasKey;
                    if (baseClassInfo.fxIdProperty != null) {
                        if (fxIdProperty != null) {
                            throw new FxException("There can be only one Id property");
                        }
                        fxIdProperty = baseClassInfo.fxIdProperty;
                    }
                    if (baseClassInfo.fxSortProperties != null) {
                        if (fxSortProperties == null) {
                            fxSortProperties = new ArrayList();
                        }
                        fxSortProperties.AddRange(baseClassInfo.fxSortProperties);
                    }
                    if (baseClassInfo.fxTypeProperty != null) {
                        if (fxTypeProperty != null) {
                            throw new FxException("There can be only one Type property");
                        }
                        fxTypeProperty = baseClassInfo.fxTypeProperty;
                    }
                    if (baseClassInfo.fxVersionProperty != null) {
                        if (fxVersionProperty != null) {
                            throw new FxException("There can be only one Version property");
                        }
                        fxVersionProperty = baseClassInfo.fxVersionProperty;
                    }
                }

                // Any class below a table needs a Type property on the top table, which records
                // each row's concrete class.
                if (baseTableInfo != null && topTableInfo.fxTypeProperty == null) {
                    throw new FxException("Only tables with Type properties can have descendant tables");
                }
            }
            // Runs before this is appended, so each ancestor gets this class in its descendant
            // list but never itself.
            foreach (FxClassInfo uci in baseClasses) {
                uci.descendantClasses.Add(this);
            }
            // After copying the base's list, appending this keeps the root-first order ending with
            // the class itself, which GetCommonBase depends on.
            baseClasses.Add(this);
            if (IsTable) {
                baseTables.Add(this);
            }
            
            // Added after the inherited fields, so a table's own stored properties follow those
            // merged from non-table ancestors.
            foreach (FxClassPropertyInfo fpi in propertiesByCreationOrder) {
                if (fpi.IsDBFieldOrCollection) {
                    dbFields.Add(fpi);
                }
            }
            // Every top table must have at least one key property, from itself or from a non-table
            // ancestor. Descendant tables reuse the top table's key.
            if (IsTable && baseTableInfo == null && ! hasKey) {
                throw new FxException("!strExceptionTableWithoutKey", classType.Name);
            }

            if (FxFramework.Framework.Reflector.UIInfo) {
                // Images resource
                string[] resNames = classType.Assembly.GetManifestResourceNames();
                // Image resources are matched by name under "<namespace>.Images.<class name>" in
                // the class's assembly.
                string resourceBase = classType.Namespace + ".Images." + classType.Name;
                foreach (string resourceName in resNames) {
                    // Without the second check, a class named Order would also take the images of
                    // a class named OrderLine in the same namespace.
                    if (resourceName.StartsWith(resourceBase) && !BelongsToLongerClassName(resourceName)) {
                        bool isIco = false;
                        // Only .ico and .png files are used, and the command and palette images
                        // are skipped.
                        if (resourceName.EndsWith(".ico")) {
                            isIco = true;
                        }
                        else if (!resourceName.EndsWith(".png") || resourceName.EndsWith("Commands.png") || resourceName.EndsWith("CommandPalette.png") || resourceName.EndsWith("CommandPalette0.png") || resourceName.EndsWith("CommandPalette1.png")) {
                            continue;
                        }

                        // Both extensions are four characters long, so cutting ".ico".Length works
                        // for .png too. Example: base "Ns.Images.Order" and resource
                        // "Ns.Images.Order2.png" give "2", which is state 2. "Ns.Images.Order.ico"
                        // gives an empty string, which stays state -1.
                        string index = resourceName.Substring(resourceBase.Length, resourceName.Length - resourceBase.Length - ".ico".Length);
                        int state = -1;
                        if (index.Length > 0) {
                            // A suffix that starts with a digit is parsed as the state. If parsing
                            // fails, for example "2a", the state stays -1.
                            if (index[0] < '0' || index[0] > '9') {
								// A name doesn't start with a number. Those icons are assigned state 0
								state = 0;
                            } else {
                                try {
                                    state = int.Parse(index);
                                } catch {}
                            }
                        }
                        if (icons == null) {
                            icons = new Hashtable();
                        }
                        string resDir = @"\Images\";
                        // Takes everything after ".Images." (eight characters), such as
                        // "Order2.png", as the resource file name inside the images folder.
                        string assemblyPath = resourceName.Substring(resourceName.IndexOf(".Images.") + 8);
                        Stream iconStream;
                        
                        iconStream = 
                          FxFramework.Framework.GetResourceStream(classType.Assembly, 
                                        classType.Namespace + ".Images", assemblyPath, resDir, false);
                        try {
                            // The unnumbered image also becomes the form icon. The stream position
                            // is restored so AddIcon reads the same image from its start.
                            if (state == -1) {
                                // No state gets the default icon assigned for forms
                                long savedPosition = iconStream.Position;
                                formIcon = isIco ? 
                                           FxClientReflector.ReadIcon(iconStream, 16, 16).ToBitmap() : LoadBitmapCopy(iconStream);
                                iconStream.Position = savedPosition;
                            }
                            // The client reflector keeps the image and returns an index, so only
                            // that index is stored for each state.
                            icons.Add(state, ((FxClientReflector)FxFramework.Client.Reflector).AddIcon(iconStream, isIco));
                        }
                        finally {
                            if (iconStream != null) {
                                iconStream.Dispose();
                            }
                        }
                    }
                }
            }

            // Registration happens last, so a class that failed validation is never visible to the
            // reflector. Client property filtering needs the completed property tables.
            FxFramework.Framework.Reflector.AddClass(this);
            if (clientSessionInfo != null) {
                clientSessionInfo.FilterClassProperties(FxFramework.Framework.Reflector.UIInfo);
            }
        }

        /// <summary>
        /// Returns true when a resource name starts with the images prefix of a longer class name
        /// in the same namespace that begins with this class's name.
        /// </summary>
        private bool BelongsToLongerClassName(string resourceName) {
            string imagesBase = classType.Namespace + ".Images.";
            foreach (Type other in classType.Assembly.GetTypes()) {
                if (other.Namespace == classType.Namespace && other.Name.Length > classType.Name.Length
                    && other.Name.StartsWith(classType.Name) && resourceName.StartsWith(imagesBase + other.Name)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// GDI+ needs the source stream for as long as a Bitmap built from it is alive. Copying
        /// into a second Bitmap lets the caller dispose the stream afterwards.
        /// </summary>
        internal static Bitmap LoadBitmapCopy(Stream stream) {
            using (Bitmap source = new Bitmap(stream)) {
                return new Bitmap(source);
            }
        }

        /// <summary>
        /// True for any class with a table name, whether set explicitly or defaulted in the
        /// constructor for DBTable classes.
        /// </summary>
        public bool IsTable {
            get {
                return fxClassAttribute.TableName != null;
            }
        }

        public bool HaveSpecialAccessProperties {
            get {
                return haveSpecialAccessProperties;
            }
            set {
                haveSpecialAccessProperties = value;
            }
        }
        
        public Type ClassType {
            get {
                return classType;
            }
        }

        internal FxClassInfo BaseClassInfo {
            get {
                return baseClassInfo;
            }
        }

        internal FxClassInfo BottomTableInfo {
            get {
                return bottomTableInfo;
            }
        }

        public FxClassInfo BaseTableInfo {
            get {
                return baseTableInfo;
            }
        }

        public FxClassInfo TopTableInfo {
            get {
                return topTableInfo;
            }
        }

        public FxClassAttribute FxClassAttribute {
            get {
                return fxClassAttribute;
            }
        }

        internal string TableName {
            get {
                return fxClassAttribute.TableName;
            }
        }

        public ICollection PropertiesByCreationOrder {
            get {
                return propertiesByCreationOrder;
            }
        }

        public IDictionary PropertiesByName {
            get {
                return propertiesByName;
            }
        }

        public FxClassPropertyInfo[] FxFileProperties {
            get {
                return fxFileProperties;
            }
        }

        public ICollection DBFields {
            get {
                return dbFields;
            }
        }

        public IList BaseClasses {
            get {
                return baseClasses;
            }
        }

        public IList DescendantClasses {
            get {
                return descendantClasses;
            }
        }

        /// <summary>
        /// Includes this class itself, and because descendantClasses is transitive, every concrete
        /// class at any depth below it.
        /// </summary>
        internal ArrayList GetNonAbstractDescendantClasses() {
            ArrayList result = new ArrayList();
            if (!fxClassAttribute.Abstract)
                result.Add(ClassType);
            foreach (FxClassInfo descendantclassinfo in descendantClasses) {
                if (!descendantclassinfo.fxClassAttribute.Abstract)
                    result.Add(descendantclassinfo.ClassType);
            }
            return result;
        }

        /// <summary>
        /// An abstract class counts as selectable only when more than one concrete class lies below
        /// it. Example: an abstract class with a single concrete subclass returns false.
        /// </summary>
        internal bool IsSelectable() {
            bool result = !fxClassAttribute.Abstract;
            if (!result) {
                result = GetNonAbstractDescendantClasses().Count > 1;
            }
            return result;
        }

        public ICollection BaseTables {
            get {
                return baseTables;
            }
        }

        internal FxClassPropertyInfo IdProperty {
            get {
                return fxIdProperty;
            }
        }

        /// <summary>
        /// Returns the current value and then increments it. Example: after FindNextId reads a
        /// maximum of 41, calls return 42, then 43. Before FindNextId it starts at -1.
        /// </summary>
        internal int GetNextId() {
            int nextid = nextId;
            nextId++;
            return nextid;
        }

        /// <summary>
        /// Needs an Id property and a table name. The next id is stored as one more than the
        /// current maximum, or 0 when the table is empty, which gives a DBNull maximum.
        /// </summary>
        internal void FindNextId(OleDbConnection connection) {
            using (OleDbCommand getCmd = new OleDbCommand("SELECT MAX([" + fxIdProperty.FieldName + "]) FROM [" + TableName + "]", connection)) {
                object nextIdObj = FxDatabase.ExecuteScalar(getCmd);
                nextId = (nextIdObj is DBNull) ? 0 : (int)nextIdObj + 1;
            }
        }

        public FxClassPropertyInfo VersionProperty {
            get {
                return fxVersionProperty;
            }
        }

        internal FxClassPropertyInfo TypeProperty {
            get {
                return fxTypeProperty;
            }
        }

        internal IList SortProperties {
            get {
                return fxSortProperties;
            }
        }

        internal FxItemPermissions Permissions {
            get {
                return permissions;
            }
        }

        public FxClientClassSessionInfo ClientSessionInfo {
            get {
                return clientSessionInfo;
            }
        }

        /// <summary>
        /// A client keeps its session info from construction. The server asks the current framework
        /// session's reflector every time.
        /// </summary>
        public FxClassSessionInfo SessionInfo {
            get {
                if (clientSessionInfo == null) {
                    return FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(this);
                } else {
                    return clientSessionInfo;
                }
            }
        }

        internal bool RequiresInitialization {
            get {
                return requiresInitialization;
            }
        }

        internal ConstructorInfo DeserializationConstructor {
            get {
                return deserializationConstructor;
            }
        }

        /// <summary>
        /// Lookup order is the exact state, then the default state -1, then state 0, then the same
        /// search on the base class. Example: state 3 with only -1 and 0 stored returns the index
        /// for -1.
        /// </summary>
        public int GetIconIndex(int state) {
            object icon = null;
            if (icons != null) {
                icon = icons[state];
                if (icon == null) {
                    if (state != -1) {
                        icon = icons[-1];
                    }
                    if (icon == null && icons.Count > 0) {
                        icon = icons[0];
                    }
                }
            }
            if (icon == null && baseClassInfo != null) {
                icon = baseClassInfo.GetIconIndex(state);
            }
            return (int)icon;
        }

        internal Image GetIcon(int state, int size) {
            return ((FxClientReflector)FxFramework.Client.Reflector).GetIcon(GetIconIndex(state), size);
        }

        /// <summary>
        /// Falls back up the chain, so a subclass without its own unnumbered image shows its
        /// nearest ancestor's form icon.
        /// </summary>
        public Bitmap FormIcon {
            get {
                if (formIcon != null) {
                    return formIcon;
                } else if (baseClassInfo != null) {
                    return baseClassInfo.FormIcon;
                }
                return null;
            }
        }

        /// <summary>
        /// Reads the table's existing column names from the OLE DB schema and issues a single ALTER
        /// TABLE for the stored fields that are missing.
        /// </summary>
        private void CheckDBProperties(OleDbConnection connection) {
            using (DataTable columnsTable = 
                   connection.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Columns, new object[] {null, null, TableName})) {
                ArrayList existingcolumnnames = new ArrayList();
                foreach (DataRow foundColumnInfo in columnsTable.Rows) {
                    existingcolumnnames.Add(foundColumnInfo["COLUMN_NAME"]);
                }
                string alterTableQuery = GetAlterTableQuery(existingcolumnnames);
                if (alterTableQuery != null) {
                    using (OleDbCommand createCommand = new OleDbCommand(alterTableQuery, connection)) {
                        FxDatabase.ExecuteNonQuery(createCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Joins one creation clause for each non-collection field missing from existingFields,
        /// separated by commas. Passing null means every field is missing. Returns null when
        /// nothing needs adding.
        /// </summary>
        private string GetFieldCreationClauses(ArrayList existingFields) {
            string sqlclauses = null;
            // A descendant table repeats the top table's key columns first, so its rows carry the
            // same key as the top table.
            if (this != topTableInfo) {
                foreach (FxClassPropertyInfo fieldInfo in topTableInfo.dbFields) {
                    if (!fieldInfo.IsCollection && fieldInfo.IsKey) {
                        if (existingFields == null || !existingFields.Contains(fieldInfo.FieldName)) {
                            if (sqlclauses != null) {
                                sqlclauses += ", ";
                            }
                            sqlclauses += fieldInfo.GetFieldCreationClause(baseTableInfo);
                        }
                    }
                }
            }
            foreach (FxClassPropertyInfo fieldInfo in dbFields) {
                if (!fieldInfo.IsCollection) {
                    if (existingFields == null || !existingFields.Contains(fieldInfo.FieldName)) {
                        if (sqlclauses != null) {
                            sqlclauses += ", ";
                        }
                        sqlclauses += fieldInfo.GetFieldCreationClause(baseTableInfo);
                    }
                }
            }
            return sqlclauses;
        }

        /// <summary>
        /// Builds the full column list and a primary key over the top table's key fields, so every
        /// table in a hierarchy shares the same primary key columns.
        /// </summary>
        private string GetCreateTableQuery() {
            string sqlclause = "CREATE TABLE [" + TableName + "] (" + GetFieldCreationClauses(null); 
            string primarykeyclause = null;
            foreach (FxClassPropertyInfo fieldInfo in topTableInfo.dbFields) {
                if (!fieldInfo.IsCollection && fieldInfo.IsKey) {
                    if (primarykeyclause != null) {
                        primarykeyclause += ", ";
                    }
                    primarykeyclause += "[" +  fieldInfo.FieldName + "]";
                }
            }
            // Example: keys A and B produce "PRIMARY KEY ([A], [B]))", and the last parenthesis
            // closes the column list.
            sqlclause += ", PRIMARY KEY (" + primarykeyclause + "))";

            return sqlclause;
        }

        /// <summary>
        /// Adds "ALTER TABLE [name] ADD " in front of the missing-column clauses, or returns null
        /// so the caller skips the command.
        /// </summary>
        private string GetAlterTableQuery(ArrayList existingFields) {
            string alterClauses = GetFieldCreationClauses(existingFields);
            if (alterClauses != null) {
                alterClauses = "ALTER TABLE [" + TableName + "] ADD " + alterClauses;
            }
            return alterClauses;
        }

        /// <summary>
        /// Looks up a base table with this name. If it exists, missing columns are added; otherwise
        /// the whole table is created.
        /// </summary>
        internal void CheckDBTable(OleDbConnection connection) {
            using (DataTable tableInfo = 
                   connection.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, 
                                                  new object[] {null, null, TableName, "TABLE"})) {
                if (tableInfo.Rows.Count > 0) {
                    CheckDBProperties(connection);
                }
                else {
                    string createQuery = GetCreateTableQuery();
                    using (OleDbCommand createCommand = new OleDbCommand(createQuery, connection)) {
                        FxDatabase.ExecuteNonQuery(createCommand);
                    }
                }
            }
        }

        /// <summary>
        /// Each info holds only its declared properties, so the walk goes from this class up to the
        /// root. The per-class flag skips classes with nothing to initialize, and derived
        /// properties are initialized before base ones.
        /// </summary>
        internal void InitProperties(FxObject _object) {
            FxClassInfo classInfo = this;
            while (classInfo != null) {
                if (classInfo.RequiresInitialization) {
                    foreach (FxClassPropertyInfo fpi in classInfo.propertiesByCreationOrder) {
                        if (fpi.RequiresInitialization) {
                            fpi.InitProperty(_object);
                        }
                    }
                }
                classInfo = classInfo.baseClassInfo;
            }
        }

        public override string ToString() {
            return GetType().Name + ": " + classType.Name;
        }

        /// <summary>
        /// The cloned property list comes from session info: the server asks the session reflector,
        /// and a client uses its own cached session info.
        /// </summary>
        internal void CloneObject(FxObject source, FxObject target) {
            FxClassSessionInfo classSessionInfo = FxFramework.IsServer ? FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(this) : ClientSessionInfo;
            foreach (FxClassPropertyInfo fpi in classSessionInfo.CloneProperties) {
                fpi.Clone(source, target);
            }
        }

		/// <summary>
		/// Returns null for a name that was never overridden, and also when the overriding property
		/// has no FxPropertyAttribute.
		/// </summary>
		internal FxPropertyAttribute GetOverriddenFxPropertyAttribute(string propertyName) {
			return (FxPropertyAttribute)overridenProperties[propertyName];
		}
    }
}
