using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.UI;
using CymeNix.Framework.Objects;
using CymeNix.Framework.Database;
using System.Data;

namespace CymeNix.Framework
{
	/// <summary>
	/// Base class for all framework objects.
	/// </summary>
	[Serializable]
	public class FxObject : ISerializable, IConvertible, ICloneable
	{
		static public bool EqualsVersions(Version version1,Version version2)
		{
			bool result=false;
			if( version1!=null && version2!=null)
			{
				Version versionA=version1;
				Version versionB=version2;
				if (version1.Revision<0)
				{
					versionA=new Version(version1.Major,version1.Minor,Math.Max(0,version1.Build),0);
				}
				if (version2.Revision<0)
				{
					versionB=new Version(version2.Major,version2.Minor,Math.Max(0,version2.Build),0);
				}
				return versionA.Equals(versionB);
			}
			else
			{
				result=(version1==null && version2==null);
			}
			return result;
		}
		
		#region Properties
		
		[NonSerialized]
		private FxClassInfo realObjectTypeInfo;

		/// <summary>
		/// Post-increment, so the first call returns 0.
		/// </summary>
		private static int nextObjectId;

		/// <summary>
		/// Real FxObject type.
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public FxClassInfo RealObjectTypeInfo
		{
			get
			{
				// This is computed once. With a TypeProperty the real type comes from a stored
				// value, and a later change to that value is not reflected here.
				if (realObjectTypeInfo == null)
				{
					realObjectTypeInfo = FxFramework.Framework.Reflector.GetClassInfo(RealObjectType);
				}
				return realObjectTypeInfo;
			}
		}
		/// <summary>
		/// Info of the class owner of the Id attribute 
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public FxClassInfo TopTableTypeInfo
		{
			get
			{
				return RealObjectTypeInfo.TopTableInfo;
			}
		}
		/// <summary>
		/// True if the object can be stored in DataBase.
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public bool IsPersistent
		{
			get
			{
				return (TopTableTypeInfo!=null);
			}
		}
		/// <summary>
		/// True if the object represents a row in DataBase.
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public bool IsPersisted
		{
			get
			{
				return IsPersistent && !IsNew && !Deleted;
			}
		}
		/// <summary>
		/// True if the object can be cached.
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public bool CanBeCached
		{
			get
			{
				return IsPersistent && !IsNew && !Deleted;
			}
		}
		/// <summary>
		/// True if the object represents a row that wasn't stored in DataBase, yet
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public bool IsNew
		{
			// Deleted objects count as new, and objects without a top table never do. Keys must be
			// ints or FxReferences, and a negative value marks a row not yet inserted.
			get
			{
				bool result=deleted;
				if (!result )
				{
					if(IsPersistent)
					{
						foreach(object key in GetKeys())
						{
							if (key is int)
							{
								int idkey=(int)key;
								if (idkey<0)
								{
									result=true;
									break;
								}
							}
							else
							{
								FxReference fxKey=key as FxReference;
								if (fxKey.Key<0)
								{
									result=true;
									break;
								}
							}
						}
						if (TopTableTypeInfo.IdProperty!=null)
						{
							int id=(int)TopTableTypeInfo.IdProperty.GetValue(this);
							result= (id==-1);
						}
					}
					else
					{
						result=false;
					}
				}
				return result;
			}
		}

		#endregion Properties

		internal static int GetNextObjectId()
		{
			return nextObjectId++;
		}

		#region Major methods

		/// <summary>
		/// Compare the current object with another one.
		/// </summary>
		/// <param name="obj">Object to compare with.</param>
		/// <returns>Returns true if the objects represent the same database row.</returns>
		public override bool Equals(object obj)
		{
			bool result=base.Equals(obj);
			if (!result && obj!=null)
			{
				// The comparison is handed to FxReference so that reference-to-object and
				// object-to-reference comparisons agree.
				if (obj is FxReference)
				{
					result=obj.Equals(this);
				}
				else
				{
					FxObject otherObj=obj as FxObject;
					// Objects of different real types are never equal, even with identical keys.
					if (otherObj!=null && RealObjectType==otherObj.RealObjectType)
					{
						object[] keys=GetKeys();
						// Keyless objects are equal only to themselves, through the base reference
						// check.
						if (keys.Length>0)
						{
							object[] otherkeys=otherObj.GetKeys();
							if (keys.Length==otherkeys.Length)
							{
								// FxReference keys are flattened to ints so that composite keys
								// compare element by element.
								int[] intKeys=KeyArrayToIntArray(keys);
								int[] intOtherkeys=KeyArrayToIntArray(otherkeys);
								result=true;
								for(int i=0;i<intKeys.Length;i++)
								{
									// A negative key marks a row not yet inserted, so two new
									// objects with the same temporary key are never equal.
									if (intKeys[i]!=intOtherkeys[i] || intKeys[i]<0 || intOtherkeys[i]<0) 
									{
										result=false;
										break;
									}
								}
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Hash Code usable by HashTables. If 2 HashCodes of 2 objects are equal, the two objects must be equal,
		/// and 2 objects that are different must have a different Has Code. 
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			//first of all we wont use the reference, but the database info itself to calculate the HashCode
			FxClassInfo rootTableInfo=FxFramework.Framework.Reflector.GetClassInfo(RealObjectType);
			// The hash is built from the top table's type name plus the flattened keys, so an
			// excerpt and a full object of the same row hash alike. For example, type "A.B" with
			// keys {5, 26} gives "A.B#5#1a", and a key of -1 gives "#ffffffff".
			Type rootRealType=(rootTableInfo.TopTableInfo==null ? RealObjectType : rootTableInfo.TopTableInfo.ClassType);
			StringBuilder identifier=new StringBuilder();
			//we start in the root
			identifier.Append(rootRealType.FullName);
		
			object[] objectKeys=GetKeys();
			
            // With no keys, the instance hash is used, so the hash changes once keys are assigned.
            // A new object should not sit in a Hashtable across Insert.
            if (objectKeys == null || objectKeys.Length <= 0)
			{
				//if we have no keys yet just calculate the hashcode using the instance HashCode
				identifier.Append("#"+base.GetHashCode().ToString("x"));//hexadecimal representation
			}
            else
			{
                int[] intKeys = KeyArrayToIntArray(objectKeys);
                foreach (int intkey in intKeys)
                {
                    identifier.Append("#" + intkey.ToString("x"));//hexadecimal representation
                }
			}

			return identifier.ToString().GetHashCode();
  		}

		/// <summary>
		///  Text representation of the FxObject
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			Type realType=RealObjectType;
			FxClassInfo realTypeInfo=FxFramework.Framework.Reflector.GetClassInfo(realType);
			Type realTypeTopTable=(realTypeInfo.TopTableInfo==null ? null : realTypeInfo.TopTableInfo.ClassType);
			//if the current type is not a subclass of RealObjectType (subclass or not of my top table)
			Type currentType=GetType();
			// "Excerpt" is shown only when the instance type differs from both the real type and
			// the top table.
			if (currentType==realType || currentType==realTypeTopTable )
			{
				currentType=null;
			}
			if (realType==realTypeTopTable)//if my Real Type is not a subclass of my Top Table
			{
				realType=null;
			}
			//if the realType is a subclass of my realType, identify wich one is
			StringBuilder result=new StringBuilder();
			// For example: "Foo#1a2b (Base: Foo, Real: Bar, 5v3, Dirty)". The version follows the
			// keys with no separator.
			result.Append(GetType().Name+"#"+GetHashCode().ToString("x"));
			result.Append(" (");
			bool hasPrefix=false;
			if (realTypeTopTable!=null)
			{
				result.Append("Base: ");
				result.Append(realTypeTopTable.Name);
				hasPrefix=true;
			}
			if (currentType!=null)
			{
				if (hasPrefix)
				{
					result.Append(", ");
				}
				result.Append("Excerpt: ");
				result.Append(currentType.Name);
				hasPrefix=true;
			}
			if (realType!=null)
			{
				if (hasPrefix)
				{
					result.Append(", ");
				}
				result.Append("Real: ");
				result.Append(realType.Name);
			}

			object[] keys=GetKeys();
			foreach (object key in keys)
			{
				if (key!=null)
				{
					result.Append(", ");
					result.Append(key.ToString());
				}
			}
			// The version property comes from the top table when there is one; otherwise it comes
			// from this class.
			FxClassInfo classInfoForVersionProperty=(classInfo.TopTableInfo==null ? classInfo : classInfo.TopTableInfo);
			if (classInfoForVersionProperty.VersionProperty!=null)
			{
                result.Append("v" + classInfoForVersionProperty.VersionProperty.GetValueAsText(this)); 
			}
			if (deleted)
			{
				result.Append(", Deleted");
			}
			if (dirty)
			{
				result.Append(", Dirty");
			}
            if (isEditClone)
            {
                result.Append(", IsEditClone");
            }
            if (isLocked)
			{
				result.Append(", Locked");	
			}
			result.Append(")");
			return result.ToString();
		}

		#endregion Major methods

        /// <summary>
        /// Determine if the object can be shown in some stablishments, as the navigation lists
        /// </summary>
        /// <returns></returns>
        public virtual bool ShowNode()
        {
            return true;
        }

		/// <summary>
		/// Class info object for this FxObject
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public FxClassInfo ClassInfo
		{
			get
			{
				return classInfo;
			}
		}

		/// <summary>
		/// Determine if the objet deals with a version Number
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public bool HasVersionProperty
		{
			get
			{
				return ClassInfo.VersionProperty!=null || (TopTableTypeInfo!=null && TopTableTypeInfo.VersionProperty!=null );
			}
		}

		#region Section handling

		/// <summary>
		/// Observers can fire this event. 
		/// </summary>
		public virtual bool CancelSectionChange()
		{
			return false;
		}

		[NonSerialized]
		private string selectedSection;
		/// <summary>
		/// Used by UI.
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public string SelectedSection
		{
			get
			{
				return selectedSection;
			}
			set
			{
				// A section with no recorded state can be selected. An explicit state other than
				// Enabled is refused with a trace line and no event. A null value throws, because
				// Hashtable rejects null keys.
				if (selectedSection != value)
				{
					bool valid=true;
					object objState=SectionStates[value];
					if (objState!=null)
					{
						FxObjectSectionStates state=(FxObjectSectionStates)objState;
						valid=state==FxObjectSectionStates.Enabled;
					}
					if (!valid)
					{
						Trace.WriteLine("Trying to select disabled section: "+this.GetType().Name+"."+value);
						return;
					}
					selectedSection=value;
					if (selectedSectionChanged!=null)
					{
						selectedSectionChanged(this,EventArgs.Empty);
					}
				}
			}
		}
		private  EventHandler selectedSectionChanged;
		public  event EventHandler SelectedSectionChanged
		{
			add
			{
				selectedSectionChanged+=value;
			}
			remove
			{
				selectedSectionChanged-=value;
			}
		}
        public virtual void FireSpecialKeyPressed()
        {
        }

		/// <summary>
		/// Used by UI.
		/// </summary>
		/// <param name="sectionName">Section name</param>
		/// <param name="newSectionState">New state for the section</param>
		public void SetSectionState(string sectionName,FxObjectSectionStates newSectionState)
		{
			// The event fires only on an actual change. The first registration fires with the old
			// and new states equal.
			if (SectionStates.Contains(sectionName))
			{
				FxObjectSectionStates currentState=(FxObjectSectionStates)SectionStates[sectionName];
				if (currentState!=newSectionState)
				{
					SectionStates[sectionName]=newSectionState;
					if (sectionStateChanged!=null)
					{
						sectionStateChanged(this,new FxSectionChangeStateEventArgs(sectionName,newSectionState,currentState));
					}
				}
			}
			else
			{
				SectionStates.Add(sectionName,newSectionState);
				if (sectionStateChanged!=null)
				{
					sectionStateChanged(this,new FxSectionChangeStateEventArgs(sectionName,newSectionState,newSectionState));
				}
			}
		}

		private Hashtable sectionStates;
		/// <summary>
		/// Used by UI.
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public Hashtable SectionStates
		{
			get
			{
				if (sectionStates==null)
				{
					sectionStates=new Hashtable();
				}
				return sectionStates;
			}
		}
		private  FxSectionChangeStateEventHandler sectionStateChanged;
		public  event FxSectionChangeStateEventHandler SectionStateChanged
		{
			add
			{
				sectionStateChanged+=value;
			}
			remove
			{
				sectionStateChanged-=value;
			}
		}
		#endregion Section handling

		#region Constructor
		[NonSerialized]
		private FxClassInfo topTableInfo;
		[NonSerialized]
		private FxClassSessionInfo classSessionInfo;
		[NonSerialized]
		private FxClassInfo classInfo;

		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		internal FxClassSessionInfo ClassSessionInfo
		{
			get
			{
				return classSessionInfo;
			}
		}

		/// <summary>
		/// New objects start dirty and as edit clones. When the session lacks CreateNewAccess, an
		/// FxException is thrown before any property is initialised.
		/// </summary>
		public FxObject()
		{
			classInfo=FxFramework.Framework.Reflector.GetClassInfo(GetType());
			// Without class info nothing is initialised, and members that read classInfo will
			// fail.
			if (classInfo != null)
			{
				topTableInfo = (classInfo.TopTableInfo != null) ? classInfo.TopTableInfo : classInfo;
				this.classSessionInfo = (classInfo.ClientSessionInfo != null )  ? 
					classInfo.ClientSessionInfo : FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(GetType());
				if ((classSessionInfo.AccessLevel & FxAccessLevel.CreateNewAccess) != FxAccessLevel.CreateNewAccess) 
				{
					throw new FxException("!strExceptionCreateDenied",classInfo.FxClassAttribute.CollectionName);
				}

				classInfo.InitProperties(this);

				SetDirty ();
				IsEditClone = true;
			}
		}

		public virtual void QueryBeforeClose(DialogResult dialogResult,CancelEventArgs e,bool closeByUser)
		{
		}
  
		/// <summary>
		/// A null object converts to null instead of throwing.
		/// </summary>
		public static implicit operator FxReference(FxObject fxObject)
		{
			FxReference result=null;
			if (fxObject != null)
			{
				result=new FxReference(fxObject);
			}
			return result;
		}
		#endregion Constructor

		#region Dirty methods

		private  bool dirty;
		/// <summary>
		/// True if the object has been modified since it was read from database
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public bool Dirty
		{
			get
			{
				return dirty;
			}
		}
		private  bool deleted;
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public bool Deleted
		{
			get
			{
				 return deleted;
			}
 
		}

		protected internal void SetDeleted(bool deleted)
		{
			this.deleted=deleted;
		}
		/// <summary>
		/// Marks the object as modified
		/// </summary>
		protected internal void SetDirty()
		{
			// Marking dirty also clears deleted. DirtyChanged fires only on the clean-to-dirty
			// transition.
			if (!dirty)
			{
				dirty=true;
				deleted=false;
				if (dirtyChanged != null)
				{
					dirtyChanged(this,EventArgs.Empty);
				}
			}
		}
        
		/// <summary>
		/// Reverts the object's changes after last save.
		/// </summary>
		public void DiscardChanges()
		{
			// Only the dirty flag and the pending child command are dropped. Property values are
			// left as they are.
			if (dirty)
			{
				dirty=false;
				databaseCommand=null;
				if (dirtyChanged != null)
				{
					dirtyChanged(this,EventArgs.Empty);
				}
			}
		}


		private EventHandler dirtyChanged;
		public event EventHandler DirtyChanged
		{
			add
			{
				dirtyChanged += value;
			}
			remove
			{
				dirtyChanged -= value; 
			}
		}
		#endregion Dirty methods
		#region Keys

		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public virtual bool ReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Get the keys in a primary key is made of more than one key, this method must be redefined
		/// </summary>
		/// <returns>An array of integers, one for each key. FxReferences are valid keys</returns>
		public virtual object[] GetKeys()
		{
			// Keys follow the order of topTableInfo.DBFields, which is the order Equals and
			// GetHashCode compare. Without a top table the result is an empty array.
			ArrayList result=new ArrayList();
			if (topTableInfo!=null)
			{
				result=new ArrayList();
				foreach(FxClassPropertyInfo decorator in topTableInfo.DBFields)
				{
					if (decorator.IsKey)
					{
						result.Add(decorator.GetValue(this));
					}
				}
			}
			if (result!=null)
			{
				return result.ToArray();
			}
			return null;
		}

        

        /// <summary>
        /// FxReference keys are expanded recursively in place. For example, {3, ref(7,8)} gives
        /// {3,7,8}. A null keys array or an entry that is neither int nor FxReference throws.
        /// </summary>
        public static int[] KeyArrayToIntArray(object[] keys)
        {
            List<int> result = new List<int>();
            foreach (object objectKey in keys)
            {
                if (objectKey is int)
                {
                    int key = (int)objectKey;
                    result.Add(key);
                }
                else
                {
                    FxReference reference = objectKey as FxReference;
                    result.AddRange(KeyArrayToIntArray(reference.Keys));
                }
            }
            return result.ToArray();
        }

		#endregion Keys
		#region SQL Methods

		/// <summary>
		/// Saves an object into DataBase independently if already exists or not. (Insert or Update)
		/// </summary>
		public void Save()
		{
            Save(true);
        }
        /// <summary>
        /// An id below zero means an Insert; otherwise the call is an Update. This requires an
        /// IdProperty on the top table.
        /// </summary>
        public virtual void Save(bool checkVersion)
        {
			// un objeto sin tabla (los de los dialogos de configuracion) no tiene nada que guardar
			if(classInfo.TopTableInfo==null) return;
			int id=(int)classInfo.TopTableInfo.IdProperty.GetValue(this);
			if(id<0)
			{
                Insert(checkVersion);
				return;
			}
			Update(checkVersion);
		}

		/// <summary>
		/// Insert a new row in DataBase, reading database generated columns.
		/// </summary>
		public virtual void Insert(bool checkVersion)
		{
			FxDatabaseCommand databaseCommand=new FxDatabaseCommand();
			databaseCommand.InsertObject(this);
            // The server writes through its own session, and a client sends the command to the
            // server.
            if (FxFramework.IsServer)
            {
                FxFramework.Framework.FrameworkSession.UpdateDatabase(databaseCommand, checkVersion);
            }
            else
            {
                FxFramework.Client.UpdateDatabase(databaseCommand, checkVersion);
            }
			// los ficheros (FxFile) del objeto se nombran con el id que acaba de recibir
			InitializeFxFileProperties();
			if ((ClassSessionInfo.AccessLevel & FxAccessLevel.ReadAccess)==FxAccessLevel.ReadAccess)
			{
				// para no formar un jaleo sólo enviamos el evento de creación, si se puede leer
				FxFramework.Framework.ObjectChanged(new FxDBUpdatedEventData(FxDBOperation.RecordInserted,this));
			}
		}
        /// <summary>
        /// Insert a new row in DataBase, reading database generated columns with checkVersion
        /// </summary>
        public void Insert()
        {
            Insert(true);
        }
        /// <summary>
        /// Updates a row in DataBase
        /// </summary>
        public void Update()
        {
            Update(true);
        }
		/// <summary>
		/// Updates a row in DataBase
		/// </summary>
		public virtual void Update(bool checkVersion)
		{
			
			// A clean object does nothing here and raises no event.
			if (dirty)
			{
				if (classInfo.TopTableInfo!=null)
				{
					FxDatabaseCommand databaseCommand=new FxDatabaseCommand();
					databaseCommand.UpdateObject(null,this);
                    if (FxFramework.IsServer)
                    {
                        FxFramework.Framework.FrameworkSession.UpdateDatabase(databaseCommand, checkVersion);
                    }
                    else
                    {
                        FxFramework.Client.UpdateDatabase(databaseCommand, checkVersion);
                        // como en el servidor: la cache del cliente toma ya la version guardada de un clon de edicion
                        if (isEditClone && IsPersistent) FxFramework.Framework.FrameworkCache.AddFxObject(GetCacheableClone());
                    }
				}
				else
				{
					// With no table, only the version is bumped locally (for example 4 becomes 5)
					// and the flags are cleared.
					if(topTableInfo.VersionProperty!=null)
					{
						topTableInfo.VersionProperty.SetValue(this, (int)topTableInfo.VersionProperty.GetValue(this)+1);
						dirty=false;
						deleted=false;
					}
				}
				// RecordUpdated is raised on both paths.
				FxFramework.Framework.ObjectChanged(new FxDBUpdatedEventData(FxDBOperation.RecordUpdated,this));
			}
		}

		/// <summary>
		/// Delete a row in DataBase
		/// </summary>
		[FxCommandAttribute(Sites=FxCommandSites.Menu)]
		public virtual void Delete()
		{
           Delete(true);
        }
        
		public virtual void Delete(bool checkVersion)
        {
			if(!deleted)
			{
				FxReference reference=this;
				FxDatabaseCommand databaseCommand=new FxDatabaseCommand();
				databaseCommand.DeleteObject(reference);
                if (FxFramework.IsServer)
                {
                    FxFramework.Server.FrameworkSession.UpdateDatabase(databaseCommand, checkVersion);
                }
                else
                {
                    FxFramework.Client.UpdateDatabase(databaseCommand, checkVersion);
                }

				//Mark the collection attributes as dirty
				ICollection collections;
				// Every member of each collection gets its own event so that views of the children
				// refresh.
				if (classInfo.ClientSessionInfo!=null)
				{
					collections=classInfo.ClientSessionInfo.ReadProperties;
				}
				else
				{
					collections=FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(classInfo).WriteProperties;
				}

				foreach(FxClassPropertyInfo attributeInfo in collections)
				{
					if (attributeInfo.IsDBFieldOrCollection && attributeInfo.IsCollection)
					{
						FxCollection collection=attributeInfo.GetValue(this) as FxCollection ;
						collection.GetObjects();
						if (collection.HaveObjects())
						{
							// A copy is taken so that handlers which change the collection do not
							// break this loop.
							FxObject[] objects= new FxObject[collection.Objects.Count];
							collection.Objects.CopyTo(objects,0);
							foreach(FxObject collectionobject in objects)
							{
								FxDBUpdatedEventData eventData=new FxDBUpdatedEventData((FxReference)collectionobject);
								FxFramework.Framework.ObjectChanged(eventData);
							}
						}
					}
				}
                FxDBUpdatedEventData eventDataObject = new FxDBUpdatedEventData(reference);
				FxFramework.Framework.ObjectChanged(eventDataObject);
			}
		}
		#endregion SQL Methods

		#region Serializable

		/// <summary>
		/// This walks from this class up to, but not including, FxDBObject. Every FxFile property
		/// gets a new FxFile named from the property name and Id, so it must run after the Id is
		/// known.
		/// </summary>
		internal void InitializeFxFileProperties()
		{
			FxDBObject dbObject=this as FxDBObject;
			if (dbObject!=null)
			{
				for(FxClassInfo classInfo=ClassInfo;classInfo.ClassType != typeof(FxDBObject);classInfo=classInfo.BaseClassInfo)
				{
					foreach(FxClassPropertyInfo attrInfo in classInfo.PropertiesByCreationOrder)
					{
						if (attrInfo.Property.PropertyType==typeof(FxFile))
						{
							if (FxFile.HaveDateTimeFolder(attrInfo.FxPropertyAttribute.FileType))
							{
								// The event date property is looked up in the current class, then
								// in its base. When none exists or the full object cannot be read,
								// the current time is used. DateTime.MinValue is only the fallback
								// passed to the conversion.
								DateTime eventDate=DateTime.Now;
								bool found=false;
								foreach(FxClassPropertyInfo attrSearch in classInfo.PropertiesByCreationOrder)
								{
									if (attrSearch.FxPropertyAttribute.IsEventDateProperty)
									{
										FxObject obj=dbObject.GetFullObject();
										if (obj!=null)
										{
											eventDate=FxStringOperation.ConvertObjectToDateTime(attrSearch.GetValue(obj),DateTime.MinValue);
										}
										found=true;
										break;
									}
								}
								if (!found)
								{
									foreach(FxClassPropertyInfo attrSearch in classInfo.BaseClassInfo.PropertiesByCreationOrder)
									{
										if (attrSearch.FxPropertyAttribute.IsEventDateProperty)
										{
											FxObject obj=dbObject.GetFullObject();
											if (obj!=null)
											{
												eventDate=FxStringOperation.ConvertObjectToDateTime(attrSearch.GetValue(obj),DateTime.MinValue);
											}
											found=true;
											break;
										}
									}
								}
								attrInfo.SetValue(this,new FxFile(attrInfo.FxPropertyAttribute.FileType,eventDate,attrInfo.Property.Name,dbObject.Id,attrInfo.GetFxPropertyAttribute(classInfo).FileExtension));
							}
							else
							{
								attrInfo.SetValue(this,new FxFile(attrInfo.FxPropertyAttribute.FileType,attrInfo.Property.Name,dbObject.Id,attrInfo.GetFxPropertyAttribute(classInfo).FileExtension));
							}
						}
					}
				}
			}
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the client sends its pending child command. The server reads it back in
			// AfterSerializeConstructor.
			if (FxFramework.IsClient)
			{
				info.AddValue("databaseCommand",databaseCommand,typeof(FxDatabaseCommand));
			}
		}

		public FxObject(SerializationInfo info, StreamingContext context)
		{
            // When a real stream is being read, construction waits until the reflector exists,
            // since GetClassInfo needs it.
            if (info!=null && FxFramework.Framework != null && FxFramework.Framework.FrameWorkReflectorConstructed!=null)
            {
                FxFramework.Framework.FrameWorkReflectorConstructed.WaitOne();
            }
			classInfo=FxFramework.Framework.Reflector.GetClassInfo(GetType());
			if (classInfo!=null)
			{
				topTableInfo = (classInfo.TopTableInfo != null ) ? classInfo.TopTableInfo : classInfo;
				// On the server, classSessionInfo stays null here until SetClassSessionInfo or
				// CloneTo sets it.
				if (classInfo.ClientSessionInfo!=null)
				{
					classSessionInfo = classInfo.ClientSessionInfo;
				}
				if (info!=null)
				{
					classInfo.InitProperties(this);
				}
			}
		}

		/// <summary>
		/// Used by the constructors in classes whose properties may accept NULL values
		/// </summary>
		/// <param name="objType">The type is going to be initialized</param>
		/// <param name="propertyName">The property name is going to be initialized</param>
		public void InitCollectionFromObject(Type objType,string propertyName)
		{
			FxClassInfo classInfo=FxFramework.Framework.Reflector.GetClassInfo(objType);
			BindingFlags bindingFlags=BindingFlags.DeclaredOnly|BindingFlags.Public|BindingFlags.Instance;
			if (objType.Assembly==typeof(FxClassInfo).Assembly)
			{
				bindingFlags |= BindingFlags.NonPublic ;
			}

			PropertyInfo property=objType.GetProperty(propertyName,bindingFlags);
			
			FxClassPropertyInfo attrInfo= FxFramework.IsServer ? 
				new FxClassPropertyInfo(classInfo,property) :
				new FxClientClassPropertyInfo(classInfo,property);

			attrInfo.InitProperty(this);
		}

		/// <summary>
		/// This runs only for the most-derived type, so the constructors of base classes in the
		/// chain do not repeat it.
		/// </summary>
		public void AfterSerializeConstructor(SerializationInfo info, System.Type classType)
		{
			if (classInfo != null && classType==GetType())
			{
				if (info!=null)
				{
					// The server treats an arriving object as a dirty edit clone carrying the
					// client's pending command. The client treats it as a locked, clean read copy.
					if (FxFramework.IsServer)
					{
						isEditClone=true;
						isLocked=false;
						dirty=true;
						deleted=false;
						// The key must match the one written by GetObjectData on the client.
						databaseCommand=(FxDatabaseCommand)info.GetValue("databaseCommand",typeof(FxDatabaseCommand));
					}
					else
					{
						isEditClone=false;
						isLocked=true;
						dirty=false;
						deleted=false;
					}
				}
				InitializeFxFileProperties();
				AfterRead();
			}
		}

        /// <summary>
        /// Must be paired with DeserializeMarshalReferenceType using the same propertyType, since
        /// both sides swap a MarshalByRef type for byte[].
        /// </summary>
        public void SerializeMarshalReferenceType(string propertyName, object propertyValue, Type propertyType, SerializationInfo info)
        {
            if (propertyType.IsMarshalByRef)
            {
                propertyType = typeof(Byte[]);
                if (propertyValue != null)
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        formatter.Serialize(memStream, propertyValue);
                        propertyValue = memStream.GetBuffer();
                    }
                }
            }
            info.AddValue(propertyName, propertyValue, propertyType);
        }

        public object DeserializeMarshalReferenceType(string propertyName, Type propertyType, SerializationInfo info)
        {
            object result = null;
            if (propertyType.IsMarshalByRef)
            {
                propertyType = typeof(Byte[]);
                result = info.GetValue(propertyName, propertyType);
                if (result != null)
                {
                    using (MemoryStream memStream = new MemoryStream((Byte[])result))
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        result = formatter.Deserialize(memStream);
                    }
                }
            }
            else
            {
                result = info.GetValue(propertyName, propertyType);
            }
            return result;
        }

		/// <summary>
		/// Only DB fields declared exactly on objType are written, so each class in the hierarchy
		/// serializes its own level. Names and types must match DeserializeByReflexion.
		/// </summary>
		public void SerializeByReflexion(SerializationInfo info,Type objType)
		{
			ICollection attributes;
			if (classInfo.ClientSessionInfo!=null)
			{
				attributes=classInfo.ClientSessionInfo.WriteProperties;
			}
			else
			{
				attributes=classSessionInfo.Reflector.GetClassSessionInfo(classInfo).ReadProperties;
			}
			foreach(FxClassPropertyInfo attrInfo in attributes)
			{
				if (attrInfo.IsDBField &&  attrInfo.DeclaringClassInfo.ClassType==objType)
				{
					object val=attrInfo.GetValue(this);
                    // MarshalByRef values are stored as BinaryFormatter bytes so that they travel
                    // by value.
                    Type propType = (attrInfo.Type == FxPropertyType.Serializable && attrInfo.Property.PropertyType.IsMarshalByRef) ?
                        typeof(Byte[]) : attrInfo.Property.PropertyType;
					if (val!=null && attrInfo.Type==FxPropertyType.Serializable)
					{
						if (attrInfo.Property.PropertyType.IsMarshalByRef)
						{
							using(MemoryStream memStream=new MemoryStream())
							{
								BinaryFormatter formatter = new BinaryFormatter();
								formatter.Serialize(memStream,val);
								// GetBuffer can include unused trailing capacity. Deserialize
								// stops at the end of the serialized graph.
								val=memStream.GetBuffer();
							}
						}
					}
                    info.AddValue(attrInfo.Property.Name, val, propType);
				}
			}
		}

		public void DeserializeByReflexion(SerializationInfo info,Type objType)
		{
			if (info!=null)
			{
				ICollection attributes;
				if (classInfo.ClientSessionInfo!=null)
				{
					attributes=classInfo.ClientSessionInfo.ReadProperties;
				}
				else
				{
					attributes=FxFramework.Framework.FrameworkSession.SessionReflector.GetClassSessionInfo(classInfo).WriteProperties;
				}
			
				foreach(FxClassPropertyInfo attrInfo in attributes)
				{
					if (attrInfo.IsDBFieldOrCollection &&  attrInfo.DeclaringClassInfo.ClassType==objType)
					{
						// Collections are not read from the stream; InitProperty rebuilds them
						// empty.
						if (attrInfo.IsCollection)
						{
							attrInfo.InitProperty(this);
						}
						else
						{
                            Type propType = (attrInfo.Type == FxPropertyType.Serializable && attrInfo.Property.PropertyType.IsMarshalByRef) ?
                                typeof(Byte[]) : attrInfo.Property.PropertyType;
							object val=info.GetValue(attrInfo.Property.Name,propType);
							// A null in the stream leaves the value set by InitProperties.
							if (val!=null)
							{
								if (attrInfo.Type==FxPropertyType.Serializable)
								{
									if (attrInfo.Property.PropertyType.IsMarshalByRef)
									{
										using(MemoryStream memStream = new MemoryStream((byte[])val))
										{
											BinaryFormatter formatter = new BinaryFormatter();
											val=formatter.Deserialize(memStream);
										}
									}
								}
								attrInfo.SetValue(this,val);
							}
						}
					}
				}
			}
		}

		internal void SetClassSessionInfo(FxServerClassSessionInfo classSessionInfo)
		{
			this.classSessionInfo=classSessionInfo;
		}

		#endregion Serializable

		#region  Graphic Utils
		/// <summary>
		/// Return an Icon for this object.
		/// </summary>
		/// <param name="size"></param>
		/// <returns></returns>
		public virtual Image GetIcon(int size)
		{
			return classInfo.GetIcon(-1,size);
		}

		public virtual int GetIconIndex()
		{
			return classInfo.GetIconIndex(-1);
		}
		#endregion Graphic Utils

		#region Validation utils
		/// <summary>
		/// Data Object must override this method to make validation.
		/// </summary>
		public virtual FxException Validate(bool throwException)
		{
			return null;
		}
		/// <summary>
		/// Data Object should override this method to provide a visual object deletion control. This method should return a string saying why deletion is faild. If visual component call this method this is the form in which FxObjects should be deleted
		/// </summary>
		/// <returns>The resolution returned is a string to inform user the fail reason in deleting the object</returns>
		public virtual string DenyDeletionMessage()
		{
			return null;
		}
		#endregion Validation utils
		#region Convertible
		/// <summary>
		/// Only ToType to FxReference succeeds. Every other conversion, GetTypeCode included,
		/// throws InvalidCastException.
		/// </summary>
		ulong IConvertible.ToUInt64(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		sbyte IConvertible.ToSByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		double IConvertible.ToDouble(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		DateTime IConvertible.ToDateTime(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		float IConvertible.ToSingle(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		bool IConvertible.ToBoolean(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		int IConvertible.ToInt32(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		ushort IConvertible.ToUInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		short IConvertible.ToInt16(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		string IConvertible.ToString(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		byte IConvertible.ToByte(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		char IConvertible.ToChar(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		long IConvertible.ToInt64(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		TypeCode IConvertible.GetTypeCode()
		{
			throw new InvalidCastException();
		}

		decimal IConvertible.ToDecimal(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		object IConvertible.ToType(Type conversionType, IFormatProvider provider)
		{
			if (conversionType==typeof(FxReference))
			{
				return (FxReference)this;
			}
			throw new InvalidCastException();
		}

		uint IConvertible.ToUInt32(IFormatProvider provider)
		{
			throw new InvalidCastException();
		}

		#endregion Convertible

		#region Clonable

		/// <summary>
		/// Copies the simple properties in the destination object  that are declared in the same type as the source one.
		/// </summary>
		/// <param name="target">Target object. Should be a subclass of the source object.</param>
		public virtual void CloneTo(FxObject target)
		{
			// Only the properties of the class shared by both objects are copied, and the session
			// info is shared rather than copied.
			FxClassInfo commonBaseClassInfo=FxClassInfo.GetCommonBase(ClassInfo,target.ClassInfo);
			commonBaseClassInfo.CloneObject(this,target);
			target.classSessionInfo=classSessionInfo;
		}
		public object Clone()
		{
			ConstructorInfo deserializationConstructor= ClassInfo.DeserializationConstructor;
			// Passing null info makes the deserialization constructor skip the reflector wait and
			// InitProperties. CloneTo then fills the values, and the state flags start at their
			// defaults.
			FxObject result=(FxObject)deserializationConstructor.Invoke(new object[]{null,null});
			this.CloneTo(result);
			return result;
		}

		#endregion Clonable
		#region Locking
		/// <summary>
		/// This property informs about if the object has the Dirty an not saved to database
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public virtual bool IsEditClone
		{
			get
			{
				return isEditClone;
			}
			protected set
			{
				isEditClone=value;
			}
		}
		private bool isEditClone;
		
		[NonSerialized]
		private  bool isDeprecated;
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public bool IsDeprecated
		{
			get
			{
				return isDeprecated;
			}
			internal set
			{
				isDeprecated=value;
			}
		}
		[NonSerialized]
		private  bool isLocked;
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public bool IsLocked
		{
			get
			{
				return isLocked;
			}
		}
      
		[FxCommandAttribute(Sites=FxCommandSites.None)]
		internal  void LockObject()
		{
			this.isLocked=true;
		}
    
		[FxCommandAttribute(Sites=FxCommandSites.None)]
		internal  void UnlockObject()
		{
			isLocked=false;
		}

		[FxCommandAttribute(Sites=FxCommandSites.None)]
		public FxObject GetEditClone()
		{
			// The cached copy is cloned when there is one, so edits start from the last stored
			// state rather than from this instance's unsaved changes.
			FxObject obj=GetCachedVersion();
			if (obj==null)
			{
				obj=this;
			}
			FxObject result=(FxObject)obj.Clone();
			result.isLocked=false;
			result.IsEditClone=true;
			// The returned clone is unlocked, clean and marked as an edit clone.
			result.dirty=false;
			return result;
		}

		//the read-only clone is a cloned of the current object, for ensuring that the returned is the not-dirty object, since the
		// clonation action could be used by other instances in the framework namespace,		
		[FxCommandAttribute(Sites=FxCommandSites.None)]
		internal FxObject GetCacheableClone()
		{
			//si el tipo no es con tabla no puedo tener unclon de únicamente lectura
			FxObject target;
			// Only edit clones of table types are copied. Every other object is returned itself,
			// not a copy.
			FxClassInfo ownerClassInfo=FxFramework.Framework.Reflector.GetClassInfo(RealObjectType);
			if (ownerClassInfo.TopTableInfo==null)
			{
				target=this;
			}
			else if (!isEditClone)
			{
				target=this;
			}
			else
			{
				target=(FxObject)Clone();
				target.dirty=false;
				target.isLocked=true;
				target.IsEditClone=false;
			}
			return target;
		}
		#endregion Locking

		#region Cache management
		private bool forceToRead;
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		internal  bool ForceToRead
		{
			get
			{
				return forceToRead;
			}
			set
			{
				forceToRead=value;
			}
		}
		[FxCommandAttribute(Sites=FxCommandSites.None)]
		public FxObject GetCachedVersion()
		{
			FxObject result;
			// On a miss, a store read is forced through GetFullObject and the cache is checked
			// again. The result can still be null.
			FxFramework.Framework.FrameworkCache.GetFxObject(this,GetType(),out result);
			if (result==null)
			{
				// forceToRead must be reset afterwards, or every later GetExcerpt call would read
				// from the store.
				forceToRead=true;
				this.GetFullObject();//cache read at client, forcing to hit
				forceToRead=false;
				FxFramework.Framework.FrameworkCache.GetFxObject(this,GetType(),out result);
			}
			return result;
		}

		[NonSerialized]
		private int keepUpToDateCount=0;
		[NonSerialized]
		private bool mustKeepUpToDate=false;
		/// <summary>
		/// This is reference counted: listeners are attached on the first call and removed when the
		/// count returns to zero. Calls must be balanced, because below zero the count is non-zero
		/// again and the listeners are re-added.
		/// </summary>
		public void KeepUpToDate()
		{
			keepUpToDateCount++;
			MustKeepUpToDate=(keepUpToDateCount!=0);
		}
		public void DontKeepUpToDate()
		{
			keepUpToDateCount--;
			MustKeepUpToDate=(keepUpToDateCount!=0);
		}
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public virtual bool MustKeepUpToDate
		{
			get
			{
				return mustKeepUpToDate;
			}
			set
			{
				if (mustKeepUpToDate!=value)
				{
					// Listeners exist only for table types. Removing before flipping the flag
					// keeps a single registration per object.
					if (mustKeepUpToDate && ClassInfo.TopTableInfo!=null)
					{
						FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordDeleted,this,RecordDeletedHandler,null);
						FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordUpdated,this,RecordUpdatedHandler,null);
					}
					mustKeepUpToDate=value;
					if (mustKeepUpToDate  && ClassInfo.TopTableInfo!=null)
					{
						FxFramework.Framework.AddEventListener(FxDBOperation.RecordDeleted,this,RecordDeletedHandler,null);
						FxFramework.Framework.AddEventListener(FxDBOperation.RecordUpdated,this,RecordUpdatedHandler,null);
					}
				}
			}
		}

		/// <summary>
		/// The record is reloaded as the same excerpt type and copied over this instance, which
		/// discards local edits.
		/// </summary>
		private void RecordUpdatedHandler(object sender, FxRecordUpdatedEventArgs e)
		{
			Type excerptType=GetType();
			FxReference record=e.Record;
			record.GetExcerpt(excerptType);
			FxObject newObject=record.GetObject();
			newObject.CloneTo(this);
			dirty=false;
			deleted=false;
		}

		private void RecordDeletedHandler(object sender, FxRecordUpdatedEventArgs e)
		{
			isLocked=false;

			// A version of -1 marks the row as gone. The object ends dirty, deleted and locked.
			if (topTableInfo.VersionProperty!=null)
			{
				topTableInfo.VersionProperty.Property.SetValue(this,-1,null);
			}
			dirty=true;
			deleted=true;
			isLocked=true;
		}
		#endregion Cache management

		/// <summary>
		/// Event to be triggered when the associated record is deleted
		/// </summary>
		public virtual event FxRecordUpdatedEventHandler ObjectDeleted
		{
			add
			{
				FxFramework.Framework.AddEventListener(FxDBOperation.RecordDeleted,this,value,null);						
			}
			remove
			{
				FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordDeleted,this,value,null);						
			}
		}
		/// <summary>
		/// Event to be triggered when the associated record is updated
		/// </summary>
		public virtual event FxRecordUpdatedEventHandler ObjectUpdated
		{
			add
			{
				FxFramework.Framework.AddEventListener(FxDBOperation.RecordUpdated,this,value,null);						
			}
			remove
			{
				FxFramework.Framework.RemoveEventListener(FxDBOperation.RecordUpdated,this,value,null);						
			}
		}

		#region Object Viewers handling

        public void CloseViewers()
        {
            if (viewers != null)
            {
                foreach (IFxViewer viewer in viewers)
                {
                    IFxForm form = viewer.ContainerForm;
                    if (form != null)
                    {
                        form.Close(DialogResult.Cancel);
                    }
                }
            }
        }

        public void CloseUser()
        {
            if (viewers != null)
            {
                foreach (IFxViewer viewer in viewers)
                {
                    IFxForm form = viewer.ContainerForm;
                    if (form != null)
                    {
                        form.Close(DialogResult.OK);
                    }

                }
            }
        }
        /// <summary>
        /// Returns the current object viewers collection.
        /// </summary>
        [FxPropertyAttribute(NoUI=true,NoDB=true)]
		public IList Viewers
		{
			get
			{
				return viewers;
			}
		}
		[NonSerialized]
		private ArrayList viewers;
		/// <summary>
		/// Called from FxObjectViewer to inform when viewing an object. This method calls to PrepareForView for allowing
		/// the object to load its sons if necesary before the UI does it
		/// </summary>
		/// <param name="viewer">FxObjectViewer object the request comes from</param>
		public void AddViewer(object viewer)
		{
			// PrepareForView runs only for the first viewer. RemoveViewer calls UnprepareForView
			// when the last one leaves, and it needs AddViewer to have run first.
			if (viewers==null)
			{
				viewers=new ArrayList();
			}
			viewers.Add(viewer);
			if (viewers.Count==1)
			{
				PrepareForView();
			}
		}

		/// <summary>
		/// Called from FxObjectViewer to inform when a viewer stops viewing an object. This method calls to UnprepareForView
		/// when no viewers are left
		/// </summary>
		/// <param name="viewer">FxObjectViewer object the request comes from</param>
		public virtual void RemoveViewer(object viewer)
		{
			viewers.Remove(viewer);
			if (viewers.Count<=0)
			{
				UnprepareForView();
			}
		}

		/// <summary>
		/// Data Objects shoult override this method to prepare itself for its properties being viewed. Inside is where
		/// you should read the childs if necesary
		/// </summary>
		protected virtual void PrepareForView()
		{
		}
		/// <summary>
		/// Opposite to PrepareForView. If the object is reused could be usefull to dispose its sons
		/// </summary>
		protected virtual void UnprepareForView()
		{
		}


        public FxViewerStyle GetViewerStyle()
        {
            FxViewerStyle style = FxViewerStyle.Viewer;
            if (viewers != null && viewers.Count >0)
            {
                // The first viewer decides the style and must be an IFxObjectViewer. Without
                // viewers the style is Viewer.
                IFxObjectViewer viewer = (IFxObjectViewer)viewers[0];
                style = viewer.ViewerStyle;
            }
            return style;
        }
		#endregion  Object Viewers handling

		public virtual void AfterRead()
		{
		}

		/// <summary>
		/// This property informs about the real class of the object.
		/// 
		/// For an instance of Domicilio:
		/// - In the case of a Excerpt of Person: return is the same Excerpt of Person
		/// - In the case a Excerpt of typeof Person which has the property Type filled by a subclass of Person "Person Fisica" it will return the subclass "Person Fisica"
		/// - In an instance of an exceprt of subclass "Person Fisica" it will return the Excerpt class "Person Fisica"
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public virtual Type RealObjectType
		{
			// With a TypeProperty, the value stored in the object decides the type, not the CLR
			// type of the instance.
			get
			{
				if (classInfo.TypeProperty==null)
				{
					return this.GetType();
				}
				else
				{
					return (Type)classInfo.TypeProperty.GetValue(this);
				}
			}
		}
		/// <summary>
		/// This property informs about if the object is a excerpt, it means if the typeof(this) == typeof(realType)
		/// </summary>
		[FxPropertyAttribute(NoDB=true,NoUI=true)]
		public virtual bool IsExcerpt
		{
			get
			{
				if (classInfo.TypeProperty==null)
				{
					return false;
				}
				else
				{
					Type classType=(Type)classInfo.TypeProperty.GetValue(this);
					Type refType=this.GetType();
					return !refType.Equals(classType);
				}
			}
		}
		/// <summary>
		/// return an instance of the FxObject the current instance points to.
		/// </summary>
		/// <returns></returns>
		public FxObject GetFullObject()
		{
			return GetExcerpt(RealObjectType);
		}

		public void RefreshObjectFromDB()
		{
			// The object is removed from the cache and a read is forced. If it was locked, the
			// lock is restored, and then listeners are notified.
			bool itemLocked=FxFramework.Framework.FrameworkCache.RemoveFxObject(this);
			this.forceToRead=true;
			this.GetFullObject();
			forceToRead=false;
			if (itemLocked && this is FxDBObject)
			{
				FxFramework.Framework.FrameworkCache.LockObject(this as FxDBObject);
			}

			//then, the associated object to the past cached object needs to be updated
			FxFramework.Framework.ObjectChanged(new FxDBUpdatedEventData(FxDBOperation.RecordUpdated,this));

		}

    	/// <summary>
		/// return an instance of the FxObject passed type, referenced by this .
		/// </summary>
		/// <returns></returns>
		public FxObject GetExcerpt(Type excerptType)
		{
			// Operator precedence makes this (IsPersistent && subclass) || forceToRead. A read
			// happens only when asking for a subclass of the current type, or when forced;
			// otherwise this instance is returned as is, and GetFullObject does the same when the
			// real type is the instance type.
			if(IsPersistent && excerptType.IsSubclassOf(this.GetType()) || this.forceToRead)
			{
				FxObject result;
				if (FxFramework.IsServer)
				{
					result= FxFramework.Framework.FrameworkSession.SelectObject(this.RealObjectType,GetKeys(),excerptType);
				}
				else
				{
					result= FxFramework.Client.SelectObject(RealObjectType,GetKeys(),excerptType);
				}
				return result;
			}
			else
			{
				return this;
			}
		}
		#region Child Objects Management
        private FxDatabaseCommand databaseCommand;
        [FxPropertyAttribute(NoDB = true, NoUI = true)]
        internal FxDatabaseCommand DatabaseCommand
        {
            get
            {
                return databaseCommand;
            }
        }
		internal FxDatabaseCommand GetDatabaseCommand()
		{
			// The first child change creates the command and marks this object dirty, so that
			// Update will run. Child changes accumulate until the save, and DiscardChanges drops
			// them.
			if (databaseCommand==null)
			{
				databaseCommand=new FxDatabaseCommand();
				SetDirty();
			}
			return databaseCommand;
		}
		[System.Diagnostics.Conditional("DEBUG")]
		private void CheckChildObjectReferences(FxObject _object)
		{
		}

		public void InsertChildObject(FxObject _object)
		{
			this.GetDatabaseCommand().InsertObject(_object);
		}
		public bool UpdateChildObject(FxObject originalObject, FxObject updatedObject)
		{
			return this.GetDatabaseCommand().UpdateObject(originalObject,updatedObject);
		}			
		public void DeleteChildObject(FxObject _object)
		{
			this.GetDatabaseCommand().DeleteObject((FxReference)_object);
		}
		public virtual void ModifyObjectByUser()
		{
		}
		/// <summary>
		/// Inform about if an object is Inserted into the global transaction managed by current object and its childs
		/// </summary>
		/// <param name="_object">Checked object.</param>
		/// <returns>true if the object has been already inserted in the current object DatabaseCommand event</returns>
		public bool IsChildInserted(FxObject _object)
		{
			return this.databaseCommand!=null && databaseCommand.IsObjectInserted(_object);
		}
		public IList GetInsertedObjectsOfType(Type type)
		{
			// Returns null, not an empty list, when there are no pending child changes.
			if (databaseCommand==null)
			{
				return null;
			}
			return this.databaseCommand.GetInsertedObjectsOfType(type);
		}
		public IList GetDeletedObjectsOfType(Type type)
		{
			if (databaseCommand==null)
			{
				return null;
			}
			return this.databaseCommand.GetDeletedObjectsOfType(type);
		}
		public IList GetUpdatedObjectsOfType(Type type)
		{
			if (databaseCommand==null)
			{
				return null;
			}
			return this.databaseCommand.GetUpdatedObjectsOfType(type);
		}
		/// <summary>
		/// Inform about if an object is Updated into the global transaction managed by current object and its childs
		/// </summary>
		/// <param name="_object">Checked object.</param>
		/// <returns>true if the object has been already updated in the current object DatabaseCommand event</returns>
		public bool IsChildUpdated(FxObject _object)
		{
			return this.databaseCommand!=null && databaseCommand.IsObjectUpdated(_object);
		}
		/// <summary>
		/// Inform about if an object is Deleted into the global transaction managed by current object and its childs
		/// </summary>
		/// <param name="_object">Checked object.</param>
		/// <returns>true if the object has been already deleted in the current object DatabaseCommand event</returns>
		public bool IsChildDeleted(FxObject _object)
		{
			return this.databaseCommand!=null && databaseCommand.IsObjectDeleted(_object);
		}
		#endregion Child Objects Management

		#region Properties Value
		public virtual object GetPropertyValue(string property,ref bool find)
		{
			find=false;
			return null;
		}
		public virtual bool SetPropertyValue(string property,object value)
		{
			return false;
		}
		#endregion Properties Value
	}
}
