/*
 * Holds a unit event for a change to remote settings, stored in table
 * "RemoteSettingsChangedEvents", and adds a close time to its SpvUnitEvent base. The close time is
 * carried by binary serialization and by the string-keyed property accessors, and each real change
 * calls SetDirty and raises CloseDateTimeChanged.
 */
namespace CymeNix.Supervisor.Events
{
	using System;
	using System.Data;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization;
	using CymeNix.Framework;

	[Serializable, FxClass(TableName = "RemoteSettingsChangedEvents")]
	public class SpvRemoteSettingsChangedEvent : SpvUnitEvent
	{
		private DateTime closeDateTime;
		private event EventHandler closeDateTimeChangedEvent;

		public SpvRemoteSettingsChangedEvent() :
			base()
		{
			// Only new instances get this localized description built from the class description
			// and the user name. The serialization constructor does not call this constructor.
			this.Description = FxFramework.Framework.Translator.GetLocalizedString(this.ClassInfo.FxClassAttribute.ClassDescription, this.UserName);
		}

		#region Serializacion

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The key "CloseDateTime" must match the one read in the serialization constructor.
			info.AddValue("CloseDateTime", this.CloseDateTime, typeof(DateTime));
		}

		public SpvRemoteSettingsChangedEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				// The value goes through the setter, so a close time that differs from the default
				// calls SetDirty.
				this.CloseDateTime = (DateTime)info.GetValue("CloseDateTime", typeof(DateTime));					
			}

			base.AfterSerializeConstructor(info, typeof(SpvRemoteSettingsChangedEvent));		
		}		

		#endregion

		#region Propiedades

		[FxProperty(NoUI = true, MaxPerRow = 3)]
		public DateTime CloseDateTime
		{
			get { return this.closeDateTime; }
			set 
			{ 
				// SetDirty is called and the event is raised only when the time actually changes.
				if (this.closeDateTime != value)
				{
					this.closeDateTime = value;
					this.SetDirty();

					if (this.closeDateTimeChangedEvent != null)
					{
						this.closeDateTimeChangedEvent(this, EventArgs.Empty);
					}
				}
			}
		}

		#endregion

		#region Eventos

		public event EventHandler CloseDateTimeChanged
		{
			// The accessors lock the instance, so subscriptions from several threads are not lost.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.closeDateTimeChangedEvent += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.closeDateTimeChangedEvent -= value;
			}
		}

		#endregion

		#region Metodos


		
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object obj = null;

			switch(property)
			{
				// Any other name goes to the base class, which decides find.
				case "CloseDateTime":
					obj = this.CloseDateTime;
					break;
				default:
					find = false;
					break;
			}
			if (!find) obj = base.GetPropertyValue(property, ref find);

			return obj;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			switch(property)
			{
				case "CloseDateTime":
					// A null value or a value of another type makes the unbox throw rather than
					// return false.
					this.CloseDateTime = (DateTime)value;
					break;
				default:
					find = false;
					break;
			}					
			if (!find) find = base.SetPropertyValue(property, value);
			return find;

		}


		#endregion
	}


}
