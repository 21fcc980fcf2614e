/*
 * Base persistent object that holds the shared Id, Version, Type, Name, Description and State
 * fields, and provides serialization, property access by name, validation, icon lookup and
 * tree-node behaviour. A setter calls SetDirty only when the new value differs from the stored
 * one. Name, Description and State also raise their change events, while Version never marks the
 * object dirty. The serialization constructor reads back the same six keys that GetObjectData
 * writes. GetPropertyValue and SetPropertyValue handle these six names and pass any other name to
 * the base class, so subclasses chain the same way. The stored Type records the full class behind
 * a partial instance, and IsExcerpt, icon lookup and GetExcerptTree depend on it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Security.Principal;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using CymeNix.Framework.UI;
using CymeNix.Framework.Security;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Events;

namespace CymeNix.Framework
{
	/// <summary>
	/// Descrizione di riepilogo per FxDBObject.
	/// </summary>
	[Serializable()]
	[FxClass()]
	public class FxDBObject: FxObject, IFxNode
	{
		public FxDBObject(): base()
		{	
			// Assigns the field directly, so a new object starts at state -1 without being marked
			// dirty or raising StateChanged.
			state = -1;
		}
		
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base entries are written first, and the subclass keys below must match the names
			// the deserialization constructor reads.
			base.GetObjectData(info,context);
			info.AddValue("Id", this.Id, typeof(int));
			info.AddValue("Name", this.Name, typeof(string));
			info.AddValue("Description", this.Description, typeof(string));
			info.AddValue("State", this.State, typeof(int));
			info.AddValue("Type", this.Type, typeof(System.Type));
			info.AddValue("Version", this.Version, typeof(int));
		}
		
		// Il costruttore speciale è necessario per la deserializzazione
		public FxDBObject(SerializationInfo info, StreamingContext context): base(info, context)
		{	
			// Values go through the public setters, so SetDirty and the change events fire for
			// every value that differs from the field's default. AfterSerializeConstructor runs
			// even when info is null.
			if(info != null)
			{
				this.Id = (int) info.GetValue("Id", typeof(int));
				this.Name = info.GetValue("Name", typeof(string)) as string;
				this.Description = info.GetValue("Description", typeof(string)) as string;
				this.State = (int) info.GetValue("State", typeof(int));
				this.Type = (System.Type) info.GetValue("Type", typeof(System.Type));
				this.Version = (int) info.GetValue("Version", typeof(int));			
			}
			this.AfterSerializeConstructor(info, typeof(FxDBObject));		
		}
		
		/// <summary>
		/// Returns this instance when it already is, or derives from, the requested type. Otherwise
		/// the object is reloaded by type and id, through the server session on the server or
		/// through the client elsewhere. For example, asking an FxEvent for an FxDBObject tree
		/// returns the FxEvent itself.
		/// </summary>
		public FxDBObject GetExcerptTree(System.Type excerptType)
		{
			FxDBObject retVal;
			if(excerptType.IsAssignableFrom(GetType()))
				retVal = this;
			else
			{
				if(FxFramework.IsServer)
					retVal = (FxDBObject) FxFramework.Framework.FrameworkSession.SelectObject(this.type, this.id, excerptType);
				else
					retVal = (FxDBObject) FxFramework.Client.SelectObject(this.type, this.id, excerptType);
			}
			return retVal;
		}
		
		[FxProperty(NoDB = true, NoUI = true)]
		public override System.Type RealObjectType
		{
			get
			{
				// The first read caches the runtime class, so on a fully loaded object
				// RealObjectType and GetType() agree.
				if(this.type == null)
					this.type = this.GetType();
				return this.type;
			}
		}
        
		[FxProperty(NoDB = true, NoUI = true)]
		public override bool IsExcerpt
		{
			get
			{
				// True only when Type was set to a class other than the runtime one. Once the lazy
				// initialisation above has run on a full object, this is false.
				return !this.GetType().Equals(this.RealObjectType);
			}
		}
		
		/// <summary>
		/// A null object converts to a null reference instead of throwing.
		/// </summary>
		public static implicit operator FxReference(FxDBObject fxObject)
		{
			FxReference retVal = null;
			
			if(fxObject != null)
				retVal = new FxReference(fxObject);

			return retVal;
		}
        
		/// <summary>
		/// Id
		/// </summary>
		private int id;
		/// <summary>
		/// Id is the single key returned by GetKeys. It is marked dirty only when it actually
		/// changes.
		/// </summary>
		[FxProperty(Key=true, Id=true, NoUI=true)]
		public virtual int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				if(this.id != value)
				{
					this.id = value;
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Version
		/// </summary>
		private int version;
		[FxProperty(Version=true, NoUI=true, ForceAccessLevel = true)]
		public virtual int Version
		{
			get
			{
				return this.version;
			}
            
			set
			{
				if(this.version != value)
				{
					this.version = value;
					// la versione è un caso particolare, in quanto non viene considerata sporca
				}
			}
		}
        
		/// <summary>
		/// Type
		/// </summary>
		[FxProperty(Type=true, NoUI=true)]
		internal System.Type Type
		{
			get
			{
				return this.type;
			}
			// Changing Type changes what RealObjectType reports, and therefore IsExcerpt and which
			// class info the icon methods use.
			set
			{
				if(this.type != value)
				{
					this.type = value;
					this.SetDirty();
				}
			}
		}
		private System.Type type;
        
		/// <summary>
		/// Name
		/// </summary>
		[FxProperty(Length=100, Sites=FxPropertySites.All)]
		public virtual string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if(this.name != value)
				{
					this.name = value;
					this.SetDirty();
					// The event is raised after the field and the dirty flag are updated, so
					// handlers read the new Name.
					if(NameIsChangedEventHandler != null)
						NameIsChangedEventHandler(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Backing delegate for the explicit event accessors below. The Name setter invokes it
		/// directly.
		/// </summary>
		private System.EventHandler NameIsChangedEventHandler;
		public event System.EventHandler NameIsChanged
		{
			add{NameIsChangedEventHandler += value;}
			remove{NameIsChangedEventHandler -= value;}
		}
		private string name;
        
		/// <summary>
		/// Description
		/// </summary>
		[FxProperty(MinHeight=true, Multiline=true)]
		public virtual string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				if(this.description != value)
				{
					this.description = value;
					this.SetDirty();
					if(DescriptionChangedEventHandler != null)
						DescriptionChangedEventHandler(this, EventArgs.Empty);
				}
			}
		}
		private System.EventHandler DescriptionChangedEventHandler;
		public event System.EventHandler DescriptionChanged
		{
			add{DescriptionChangedEventHandler += value;}
			remove{DescriptionChangedEventHandler -= value;}
		}
		private string description;
        
		/// <summary>
		/// State
		/// </summary>
		[FxProperty(NoUI=true)]
		public virtual int State
		{
			get
			{
				return this.state;
			}
			set
			{
				if(this.state != value)
				{
					this.state = value;
					this.SetDirty();
					if(StateChangedEventHandler != null)
						StateChangedEventHandler(this, EventArgs.Empty);
				}
			}
		}
		private System.EventHandler StateChangedEventHandler;
		public event System.EventHandler StateChanged
		{
			add{StateChangedEventHandler += value;}
			remove{StateChangedEventHandler -= value;}
		}
		private int state;
        
		/// <summary>
		/// Riporta la chiave unica del record
		/// </summary>
		/// <returns></returns>
		public override object[]GetKeys()
		{
			// The key is always a one-element array that holds Id.
			object[] retVal = new object[1];
			retVal[0] = this.Id;
			return retVal;
		}
		
		/// <summary>
		/// Cancella l'oggetto
		/// </summary>
		public override void Delete(bool checkVersion)
		{
			base.Delete(checkVersion);
		}
		
		/// <summary>
		/// Gestisce l'evento click
		/// </summary>
		public virtual void OnClick()
		{
		}
        
		[FxProperty(NoDB = true, NoUI = true)]
		public virtual int ColumnNumber
		{
			get
			{
				// Reads the attribute of RealObjectType, so a partial instance reports the value
				// of its full class.
				FxClassInfo classInfo = FxFramework.Framework.Reflector.GetClassInfo(this.RealObjectType);
				return classInfo.FxClassAttribute.ColumnNumber;
			}
		}

		#region IFxNode Members

		[FxProperty(NoDB = true, NoUI = true)]
		int IFxNode.ImageIndex
		{
			get
			{
				return this.GetIconIndex();
			}
		}
        
		[FxProperty(NoDB = true, NoUI = true)]
		string IFxNode.Name
		{
			get
			{
				// Reads the field directly, so the node name has no side effects.
				return this.name;
			}
		}
        
		[FxProperty(NoDB = true, NoUI = true)]
		public virtual bool CanCollapse
		{
			get
			{
				return true;
			}
		}
        
		IFxNode IFxNode.GetFullNode(bool forceToRead)
		{
			// ForceToRead is set only for the duration of GetFullObject and is then put back to
			// false.
			ForceToRead = forceToRead;
			IFxNode retVal = (IFxNode) GetFullObject();
			ForceToRead = false;
			return retVal;
		}
        
		[FxProperty(NoDB = true, NoUI = true)]
		public virtual ICollection Children
		{
			get
			{
				return GetChildren();
			}
		}
        
		[FxProperty(NoDB = true, NoUI = true)]
		bool IFxNode.HasChildren
		{
			get
			{
				bool retVal = false;
				// Children are reported only on a client. On the server this is always false. On a
				// client it is true when the class defines at least one node property.
				if(FxFramework.IsClient)				
					retVal = FxFramework.Client.Reflector.GetClassInfo(this.RealObjectType).ClientSessionInfo.NodeProperties.Count > 0;
				return retVal;
			}
		}
        
		public virtual ICollection GetChildren()
		{
			ArrayList retVal = new ArrayList();

			// Each node property of the class is read in turn. Null values are skipped, so the
			// result can be empty but is never null.
			foreach(FxClientClassPropertyInfo propertyInfo in ((FxClientClassSessionInfo) ClassSessionInfo).NodeProperties)
			{
				object val = propertyInfo.GetValue(this);
				if(val != null)
					retVal.Add(val);
			}
			return retVal;
		}
        
		/// <summary>
		/// Handlers are accepted and then discarded, so this event never fires for plain objects.
		/// </summary>
		public virtual event FxRecordUpdatedEventHandler ChildAdded
		{
			add
			{
				// Gli oggetti non possono innestare dei figli, casomai gli geava figli chi lì ha come property definita
			}
			remove
			{
			}
		}
        
        
		public virtual event FxRecordUpdatedEventHandler NodeUpdated
		{
			add
			{
				// Node subscribers are attached directly to ObjectUpdated, so they receive every
				// object update.
				this.ObjectUpdated += value;
			}
			remove
			{
				this.ObjectUpdated -= value;
			}
		}
        
		public event FxRecordUpdatedEventHandler NodeDeleted
		{
			add
			{
				this.ObjectDeleted += value;
			}
			remove
			{
				this.ObjectDeleted -= value;
			}
		}
        
		/// <summary>
		/// Always returns -1.
		/// </summary>
		public virtual int GetChildInsertIndex(IFxNode child, ICollection nodesList)
		{
			// -1 means no inserterror
			return -1;
		}
		
		public virtual object GetDragObject()
		{
			return null;
		}
		
		#endregion

	/// <summary>
	/// Riporta una immagine che rappresente la classe
	/// <param name="size">Dimensione dell'immagine da riportare</param>
	/// <returns>Immagine ottenuta</returns>
	/// </summary>
	public override Image GetIcon(int size)
	{
            // A partial instance uses the class info of its stored Type, so it shows the full
            // class's icon. The icon also varies with state.
            FxClassInfo classInfo = this.IsExcerpt ? FxFramework.Framework.Reflector.GetClassInfo(this.Type) : this.ClassInfo;
            return classInfo.GetIcon(this.state, size);
	}
        
        
        
        /// <summary>
		/// Riporta l'indice dell'immagine da associare al gestore delle immagini di gestion
		/// </summary>
		/// <returns>Indice dell'immagine</returns>
		public override int GetIconIndex()
		{
		    FxClassInfo classInfo = this.IsExcerpt ? FxFramework.Framework.Reflector.GetClassInfo(this.Type) : this.ClassInfo;
			// The index depends on the current state, so a change to State can change the icon
			// shown in image lists.
			int retVal = classInfo.GetIconIndex(this.state);
			return retVal;
		}
        

		/// <summary>
		/// Effettua eventuali controlli sull'oggetto
		/// </summary>
		/// <param name="throwException">Indica se deve essere sollevata un'eccezione in caso di errore</param>
		/// <returns>Descrizione dell'errore, null in caso di successo</returns>
		public override FxException Validate(bool throwException)
		{			
			// The base validation runs first. The name check runs only if the base validation
			// passed, so a base error takes precedence.
			FxException retVal = base.Validate(throwException);
			
			if(retVal == null)
			{
				// A null or zero-length Name gives an error identified by a resource key. The
				// error is thrown only when throwException is true.
				if(this.name == null || this.name.Length <= 0)
				{
					retVal = new FxException("!strExceptionEmptyObjectName");
				}
				
				if(throwException && retVal != null)
					throw retVal;
			}
			return retVal;
		}
        
		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts as true and is cleared only by the default case.
			find = true;
			object retVal = null;
            switch(property)
			{    
                            
				case "Id":
					retVal = this.Id;
					break;
				case "Name":
					retVal = this.Name;
					break;
				case "Description":
					retVal = this.Description;
					break;
				case "State":
					retVal = this.State;
					break;
				case "Type":
					retVal = this.Type;
					break;
				case "Version":
					retVal = this.Version;
					break;
                            
				default:
					find = false;
					break;
			}
            // For an unknown name, the base class sets find itself and supplies the value.
            if(!find)
                retVal = base.GetPropertyValue(property, ref find);
            return retVal;
		}		

		public override bool SetPropertyValue(string property, object value)
		{
			bool found = true;
			switch(property)
			{
                            
				case "Id":
					// The casts unbox directly. A null or differently typed value for an int
					// property throws, while a null string is accepted for Name and Description.
					this.Id = (int) value;
					break;
				case "Name":
					this.Name = (string) value;
					break;
				case "Description":
					this.Description = (string) value;
					break;
				case "State":
					this.State = (int) value;
					break;
				case "Type":
					this.Type = (System.Type) value;
					break;
				case "Version":
					this.Version = (int) value;
					break;
                            
				default:
					found = false;
					break;
			}
            // An unrecognised name returns whatever the base class reports, so false means no
            // class in the chain handled it.
            if(!found)
                found = base.SetPropertyValue(property, value);
            return found;
		}
	}
}
