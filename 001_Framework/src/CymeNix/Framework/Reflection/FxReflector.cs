/*
 * Builds the framework's metadata catalogue from the types loaded in the current application
 * domain. Reflect scans every assembly for enums marked with FxEnumAttribute, FxObject subclasses
 * and FxPermission subclasses, then passes them to GetOrCreateEnumInfo, GetOrCreateClassInfo and
 * AddPermission. The class and enum tables are filled through AddClass and AddEnum, which also
 * check database tables on a server. Reflect stores the dbInfo, uiInfo and checkDB flags, and
 * these steer both the scan and those later additions. Statements queued in DeferredDMLQueries
 * during the scan run on the server once the scan ends.
 */
using System;
using System.Data.OleDb;
using System.Collections;
using System.Diagnostics;
using CymeNix.Framework.Database;

namespace CymeNix.Framework.Reflection
{
    public class FxReflector
    {
        /// <summary>
        /// Two views of the same classes: the hashtable gives lookup by Type, and the list keeps
        /// the order in which they were added, which Classes returns.
        /// </summary>
        private Hashtable classesByType = new Hashtable();
        private ArrayList classesByCreationOrder = new ArrayList();
        private Hashtable enums = new Hashtable();
        private ArrayList permissions = new ArrayList();
        
        /// <summary>
        /// Set by name through the application's diagnostics switch configuration. When it is on,
        /// Reflect scans even if checkDB is false.
        /// </summary>
        public static BooleanSwitch ReflectOnStartUp = new BooleanSwitch("ReflectOnStartUp", null);
        
        private bool dbInfo;
        private bool uiInfo;
        private bool checkDB;
        private ArrayList deferredDMLQueries;
        
        public bool DBInfo
        {
            get { return dbInfo; }
        }
        
        public bool UIInfo
        {
            get { return uiInfo; }
        }
        
        public void Reflect(bool dbInfo, bool uiInfo, bool checkDB)
        {
            this.dbInfo = dbInfo;
            this.uiInfo = uiInfo;
            this.checkDB = checkDB;
			// Without checkDB or the switch nothing is scanned, but the flags are still stored for
			// later AddClass and AddEnum calls.
			if (checkDB || ReflectOnStartUp.Enabled)
			{
				if (FxFramework.Traces.TraceReflection)
				{
					Trace.WriteLine("Searching for framework objects...");
					Trace.Indent();
				}
				System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
				foreach (System.Reflection.Assembly a in assemblies)
				{
					if (FxFramework.Traces.TraceReflection)
					{
						Trace.WriteLine("Searching " + a.GetName().Name + "...");
						Trace.Indent();
					}
					Type[] types = a.GetTypes();
					foreach (Type type in types)
					{
						if (type.IsEnum)
						{
							if (uiInfo)
							{
								FxEnumAttribute fxEnumAttribute = (FxEnumAttribute) Attribute.GetCustomAttribute(type, typeof(FxEnumAttribute), false);
								if (fxEnumAttribute != null)
								{
									this.GetOrCreateEnumInfo(type, fxEnumAttribute);
								}
							}
						}
						// A class is taken when its FxClassAttribute marks it as a database table,
						// or when UI info is wanted and the attribute is either absent or does not
						// set NoUI.
						if (type.IsSubclassOf(typeof(FxObject)) && (GetClassInfo(type) == null))
						{
							FxClassAttribute fxClassAttribute = (FxClassAttribute) Attribute.GetCustomAttribute(type, typeof(FxClassAttribute), false);
							if ((fxClassAttribute != null && fxClassAttribute.DBTable) || (uiInfo && (fxClassAttribute == null || !fxClassAttribute.NoUI)))
							{
								this.GetOrCreateClassInfo(type, fxClassAttribute);
							}
						}
						if (this.dbInfo && type.IsSubclassOf(typeof(FxPermission)))
						{
							this.AddPermission(type);
						}
					}
					if (FxFramework.Traces.TraceReflection)
						Trace.Unindent();
				}
				if (FxFramework.Traces.TraceReflection)
				{
					Trace.Unindent();
					Trace.Unindent();
				}
				// Queued statements run only on a server, and all share one connection, after
				// every assembly has been scanned.
				if (FxFramework.IsServer && deferredDMLQueries != null)
				{
					using (FxDbConnection connection = FxFramework.Server.Database.GetConnection())
						foreach (string query in deferredDMLQueries)
							using (OleDbCommand command = new OleDbCommand(query, connection.Connection))
								FxDatabase.ExecuteNonQuery(command);
				}
			}
        }
        
        internal FxClassInfo GetOrCreateClassInfo(Type classType, FxClassAttribute fxClassAttribute)
        {
            // Looks up the info and constructs it if needed, but does not add the result to
            // classesByType itself.
            FxClassInfo fxClass = (FxClassInfo) classesByType[classType];
            if (fxClass == null)
				fxClass = new FxClassInfo(classType, fxClassAttribute);
            return fxClass;
        }
        
        internal void AddClass(FxClassInfo fxClass)
        {
            // A type already present is ignored, so the server-side setup runs at most once per
            // type.
            if (classesByType[fxClass.ClassType] == null)
            {
                classesByType.Add(fxClass.ClassType, fxClass);
                classesByCreationOrder.Add(fxClass);
                if (FxFramework.IsServer)
                {
					FxFramework.Server.CreateClassSessionInfo(fxClass);
					if (fxClass.IsTable)
					{
						if (checkDB)
							using (FxDbConnection connection = FxFramework.Server.Database.GetConnection())
								fxClass.CheckDBTable(connection.Connection);
						// The next id is searched only for the top class of a table hierarchy that
						// has an id property. Each database step opens its own connection.
						if (fxClass.TopTableInfo == fxClass && fxClass.IdProperty != null)
							using (FxDbConnection connection = FxFramework.Server.Database.GetConnection())
								fxClass.FindNextId(connection.Connection);
					}
                }
            }
        }
        
        internal FxEnumInfo GetOrCreateEnumInfo(Type enumType, FxEnumAttribute fxEnumAttribute)
        {
            FxEnumInfo fxEnum = (FxEnumInfo) enums[enumType];
            if (fxEnum == null)
                fxEnum = new FxEnumInfo(this, enumType, fxEnumAttribute);
            return fxEnum;
        }
        
        internal void AddEnum(FxEnumInfo fxEnum)
        {
            // Hashtable.Add throws ArgumentException if the same enum type is added twice.
            enums.Add(fxEnum.EnumType, fxEnum);
            if (fxEnum.IsTable && FxFramework.IsServer && checkDB)
            {
                using (FxDbConnection connection = FxFramework.Server.Database.GetConnection())
                    fxEnum.CheckDBTable(connection.Connection);
            }
        }
        
        internal void AddPermission(Type permissionType)
        {
            // Duplicates are skipped by a linear Contains search.
            if (permissions.Contains(permissionType) == false)
            {
                permissions.Add(permissionType);
                Attribute.GetCustomAttribute(permissionType, typeof(FxClassAttribute), false);
            }
        }
        
        internal ArrayList DeferredDMLQueries
        {
            get 
            {
                // The list is created on first access, so it stays null, and Reflect runs no
                // queries, when nothing was queued.
                if (deferredDMLQueries == null)
                    deferredDMLQueries = new ArrayList();
                return deferredDMLQueries; 
            }
        }
        
        public ICollection Classes
        {
            get { return classesByCreationOrder; }
        }
        
        public ICollection Enums
        {
            // The hashtable itself is exposed, so enumerating it yields DictionaryEntry items
            // keyed by enum type, not the info objects directly.
            get { return enums; }
        }
        
        internal ICollection Permissions
        {
            get { return permissions; }
        }
        
        public FxClassInfo GetClassInfo(Type classType)
        {
            FxClassInfo fxClass = (FxClassInfo) classesByType[classType];
            // Types outside the FxObject hierarchy return null instead of being created.
            if (fxClass == null && classType.IsSubclassOf(typeof(FxObject)))
                fxClass = this.GetOrCreateClassInfo(classType, null);
            return fxClass;
        }
		
		public FxEnumInfo GetEnumInfo(Type enumType)
		{
			FxEnumInfo fxEnum = (FxEnumInfo) enums[enumType];
			if (fxEnum == null)
				fxEnum = this.GetOrCreateEnumInfo(enumType, null);
			return fxEnum;
		}
        
		public Type GetType(string fullName)
		{
			// The true argument makes an unknown name throw instead of returning null.
			Type c = Type.GetType(fullName, true);
			return c;
		}
    
    }
}
