/*
 * Persistent event record stored in the Events table. On creation it captures the server time,
 * application name, current user and workstation, and sets its Name to the localized object name
 * of its class. One dateAndTime field backs three views: DateAndTime, Date (the day part) and Time
 * (the clock part on a fixed day). Only Date and Time are serialized, and DateAndTime is not
 * stored in the database. Serialization, property access by name and dirty tracking follow
 * FxDBObject, and unknown names are passed to it.
 */
using System;
using System.Runtime.Serialization;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using CymeNix.Framework.UI;

namespace CymeNix.Framework
{
	/// <summary>
	/// Descrizione di riepilogo per DbEvent.
	/// </summary>
	[Serializable()]
	[FxClass(TableName="Events", CanFilter=true, MatrixCommands = FxMatrixCommands.DeleteRow | FxMatrixCommands.PrintRows | FxMatrixCommands.ExportRows, MatrixView=View.Details)]
	[FxAccessPermissions(FxAccessLevel.UpdateAccess | FxAccessLevel.AddNewAccess, new Type[]{})]
	[FxAccessPermissions(FxAccessLevel.DeleteAccess, new Type[]{typeof(FxApplicationConfigurationPermission)})]
	public class FxEvent : FxDBObject
	{
		public FxEvent()
		{
			// The framework, its identity and its translator must be initialised before an FxEvent
			// is built. The deserialization constructor does not run this code.
			this.dateAndTime = FxFramework.Framework.GetServerDateTime();
			this.appName = FxFramework.Framework.ApplicationName;
			this.userName = FxFramework.Framework.CurrentIdentity.UserName;
			this.machineName = FxFramework.Framework.WorkstationName;
            // Name goes through its setter, so a new event is dirty and raises NameIsChanged.
            this.Name = FxFramework.Framework.Translator.GetLocalizedString(this.ClassInfo.FxClassAttribute.ObjectName);
		}
        		
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);
			info.AddValue("Protected", this.Protected, typeof(bool));
			// Date and Time are written separately in place of the combined DateAndTime value.
			info.AddValue("Time", this.Time, typeof(System.DateTime));
			info.AddValue("Date", this.Date, typeof(System.DateTime));
			info.AddValue("UserName", this.UserName, typeof(string));
			info.AddValue("MachineName", this.MachineName, typeof(string));
			info.AddValue("AppName", this.AppName, typeof(string));
		}
		
		// Il costruttore speciale è necessario per la deserializzazione
		public FxEvent(SerializationInfo info, StreamingContext context): base(info, context)
		{	
			if(info != null)
			{
				this.Protected = (bool) info.GetValue("Protected", typeof(bool));
				// Each of the two setters replaces only its own half of dateAndTime, so restoring
				// Time before Date still rebuilds the full timestamp.
				this.Time = (System.DateTime) info.GetValue("Time", typeof(System.DateTime));
				this.Date = (System.DateTime) info.GetValue("Date", typeof(System.DateTime));
				this.UserName = info.GetValue("UserName", typeof(string)) as string;
				this.MachineName = info.GetValue("MachineName", typeof(string)) as string;
				this.AppName = info.GetValue("AppName", typeof(string)) as string;		
			}
			this.AfterSerializeConstructor(info, typeof(FxEvent));
		}
        
		/// <summary>
		/// AppName
		/// </summary>
		private string appName;
		[FxProperty(NoUI = true)]
		public string AppName
		{
			get
			{
				return this.appName;
			}
			set
			{
				if(this.appName != value)
				{
					// Dirty is flagged before the field is assigned, and only when the value
					// changes.
					this.SetDirty();
					this.appName = value;
				}
			}
		}
        
		/// <summary>
		/// MachineName
		/// </summary>
		private string machineName;
		[FxProperty(MaxPerRow = 2)]
		public virtual string MachineName
		{
			get
			{
				return this.machineName;
			}
			set
			{
				if(this.machineName != value)
				{
					this.SetDirty();
					this.machineName = value;
				}
			}
		}
        
		/// <summary>
		/// UserName
		/// </summary>
		private string userName;
		[FxProperty(MaxPerRow=2)]
		public virtual string UserName
		{
			get
			{
				return this.userName;
			}
			set
			{
				if(this.userName != value)
				{
					this.SetDirty();
					this.userName = value;
				}
			}
		}
        
                
		/// <summary>
		/// DateAndTime
		/// </summary>
		private System.DateTime dateAndTime;
		[FxProperty(Sort = true, MaxPerRow = 2, NoDB = true, Sites = FxPropertySites.Tree | FxPropertySites.List | FxPropertySites.View | FxPropertySites.Edit)]
		public System.DateTime DateAndTime
		{
			get
			{
				return this.dateAndTime;
			}
			set
			{
				if(this.dateAndTime != value)
				{
					this.dateAndTime = value;
					this.SetDirty();
				}
			}
		}
		/// <summary>
		/// Date
		/// </summary>
		[FxProperty(Sites = FxPropertySites.Filter)]
		public System.DateTime Date
		{
			get
			{
				// Returns the same day at midnight.
				return this.dateAndTime.Date;
			}
			set
			{
				// Keeps the current time of day and takes the year, month and day from the value.
				// For example, a stored 14:30:15.250 remains 14:30:15.250 on the new day. There is
				// no equality check, so every assignment marks the object dirty.
				this.dateAndTime = new System.DateTime(value.Year, value.Month, value.Day, this.dateAndTime.Hour, this.dateAndTime.Minute, this.dateAndTime.Second, this.dateAndTime.Millisecond);
				this.SetDirty();
			}
		}
		/// <summary>
		/// Time
		/// </summary>
		[FxProperty(NoUI=true)]
		public System.DateTime Time
		{
			get
			{
				// Places the clock part on a fixed day, so two events that share a time of day
				// compare equal here.
				return new System.DateTime(2001, 1, 1, this.dateAndTime.Hour, this.dateAndTime.Minute, this.dateAndTime.Second, this.dateAndTime.Millisecond);
			}
			set
			{
				// Keeps the stored day and takes the hour, minute, second and millisecond from the
				// value, ignoring its date.
				this.dateAndTime = new System.DateTime(this.dateAndTime.Year, this.dateAndTime.Month, this.dateAndTime.Day, value.Hour, value.Minute, value.Second, value.Millisecond);
				this.SetDirty();
			}
		}

		/// <summary>
		/// Protected
		/// </summary>
		private bool	_protected;
		[FxProperty(EditInViewers=true)]
		public virtual bool Protected
		{
			get
			{
				return this._protected;
			}
			set
			{
				if(this._protected != value)
				{
					this.SetDirty();
					this._protected = value;
				}
			}
		}

		// Handles the event's own names, including the unserialized DateAndTime, and passes the
		// rest to FxDBObject.
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object retVal = null;
            switch(property)
			{    
                            
				case "Protected":
					retVal = this.Protected;
					break;
                            
				case "Time":
					retVal = this.Time;
					break;
                            
				case "Date":
					retVal = this.Date;
					break;
                            
				case "UserName":
					retVal = this.UserName;
					break;
                            
				case "MachineName":
					retVal = this.MachineName;
					break;
                            
				case "AppName":
					retVal = this.AppName;
					break;
                    
				case "DateAndTime":
					retVal = this.DateAndTime;
					break;
                    
				default:
					find = false;
					break;
			}
            if(!find)
                retVal = base.GetPropertyValue(property, ref find);
            return retVal;
		}		

		public override bool SetPropertyValue(string property, object value)
		{
			// Time and Date are cast from DateTime, so a null or non-DateTime value throws. A null
			// string is accepted.
			bool found = true;
			switch(property)
			{
                            
				case "Protected":
					this.Protected = (bool) value;
					break;
                            
				case "Time":
					this.Time = (System.DateTime) value;
					break;
                            
				case "Date":
					this.Date = (System.DateTime) value;
					break;
                            
				case "UserName":
					this.UserName = (string) value;
					break;
                            
				case "MachineName":
					this.MachineName = (string) value;
					break;
                            
				case "AppName":
					this.AppName = (string) value;
					break;

				default:
					found = false;
					break;
			}
            if(!found)
                found = base.SetPropertyValue(property, value);
            return found;
		}
	}
}
