/*
 * Records a login and adds a logout time to FxEvent's data. The time is serialized under
 * "LogoutDateTime" and restored in the deserialization constructor. The property setter marks the
 * object dirty and raises LogoutDateTimeChanged, but only when the value actually changes.
 * GetPropertyValue and SetPropertyValue give access to the property by name and pass any other
 * name on to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace CymeNix.Framework.Events
{
	/// <summary>
	/// Descrizione di riepilogo per DbLoginEvent.
	/// </summary>
	[Serializable()]
	[FxClass(TableName="LoginEvents")]
	public class FxLoginEvent : FxEvent
	{
		public FxLoginEvent()
		{
		}
        		
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);
			info.AddValue("LogoutDateTime", this.LogoutDateTime, typeof(System.DateTime));
		}
		
		// Il costruttore speciale è necessario per la deserializzazione
		public FxLoginEvent(SerializationInfo info, StreamingContext context): base(info, context)
		{
			if(info != null)
			{
				// Assigning the field directly restores the value without marking the object dirty
				// or raising the change event.
				this.logoutDateTime = (System.DateTime) info.GetValue("LogoutDateTime", typeof(System.DateTime));
			}
			this.AfterSerializeConstructor(info, typeof(FxLoginEvent));
		}        
        
		/// <summary>
		/// LogoutDateTime
		/// </summary>
		private System.DateTime logoutDateTime;
		[FxProperty(MaxPerRow=3)]
		public System.DateTime LogoutDateTime
		{
			get
			{
				return this.logoutDateTime;
			}
			set
			{
				// Assigning the current value again does nothing, so it neither dirties the object
				// nor raises the event.
				if(this.logoutDateTime != value)
				{
					this.logoutDateTime = value;
					this.SetDirty();
					// The delegate is null when nobody has subscribed.
					if(LogoutDateTimeChangedEventHandler != null)
						LogoutDateTimeChangedEventHandler(this, EventArgs.Empty);
				}
			}
		}
		private System.EventHandler LogoutDateTimeChangedEventHandler;
		public event System.EventHandler LogoutDateTimeChanged
		{
			add{LogoutDateTimeChangedEventHandler += value;}
			remove{LogoutDateTimeChangedEventHandler -= value;}
		}

		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts as true and is cleared only when the name is not handled here.
			find = true;
			object retVal = null;
            switch(property)
			{    
                            
				case "LogoutDateTime":
					retVal = this.LogoutDateTime;
					break;
                            
				default:
					find = false;
					break;
			}
            // On a miss, the base class supplies both the value and the final find flag.
            if(!find)
                retVal = base.GetPropertyValue(property, ref find);
            return retVal;
		}		

		public override bool SetPropertyValue(string property, object value)
		{
			bool found = true;
			switch(property)
			{
                            
				case "LogoutDateTime":
					// A value that is not a boxed DateTime throws an InvalidCastException, and a
					// null value throws a NullReferenceException.
					this.LogoutDateTime = (System.DateTime) value;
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
