/*
 * Records a unit connection event that adds a disconnect time to the base unit event, stored in
 * the ConnectionEvents table. The time is carried through custom serialization under the key
 * "DisconnectTime". It can also be read or written by name through GetPropertyValue and
 * SetPropertyValue, which hand any other name to the base class.
 */
using System;
using System.Runtime.Serialization;

using CymeNix.Framework;
using CymeNix.Framework.Objects;
using CymeNix.Framework.Security;


namespace CymeNix.Supervisor.Events
{
	/// <summary>
	/// Connection event
	/// </summary>
	[Serializable]
	[FxClass(TableName="ConnectionEvents")]
	public class SpvConnectionEvent : SpvUnitEvent
	{
		/// <summary>
		/// Keeps default(DateTime) until the property or the serialization constructor assigns it.
		/// </summary>
		DateTime disconnectTime;

		#region "Serializable"
		// GetObjectData method for serialization
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);
			info.AddValue("DisconnectTime",DisconnectTime,typeof(DateTime));
		}
		// Serialization constructor
		public SpvConnectionEvent(SerializationInfo info,StreamingContext context) : base(info,context)
		{
			// When info is null, the disconnect time keeps its default, but the after-construction
			// hook still runs.
			if (info != null)
			{
				DisconnectTime=(DateTime)info.GetValue("DisconnectTime",typeof(DateTime));
			}
			base.AfterSerializeConstructor(info,typeof(SpvConnectionEvent));
		}
		#endregion

		public SpvConnectionEvent()
		{
		}
		[FxProperty(NoUI=true,MaxPerRow=2)]
		public DateTime DisconnectTime
		{
			get {return disconnectTime;}
			set
			{
				// Only a real change marks the object dirty and raises DisconnectTimeChanged, so
				// assigning the same time again does nothing.
				if (disconnectTime != value)
				{
					disconnectTime = value;
					SetDirty();
					if (DisconnectTimeChanged != null) DisconnectTimeChanged(this, EventArgs.Empty);
				}
			}
		}

		public event System.EventHandler DisconnectTimeChanged;

		/// <summary>
		/// find is true only for "DisconnectTime"; for any other name the base call decides both
		/// find and the returned value.
		/// </summary>
		public override object GetPropertyValue(string property,ref bool find)
		{
			find=true;
			object obj=null;
			switch (property)
			{
				case "DisconnectTime":
					obj=DisconnectTime;
					break;
				default:
					find=false;
					break;
			}
			if (!find)
				obj=base.GetPropertyValue(property,ref find);
			return obj;
		}
		public override bool SetPropertyValue(string property,object value)
		{
			bool find=true;
			switch(property)
			{
				case "DisconnectTime":
					// This unboxes directly, so a non-DateTime value throws InvalidCastException
					// and a null value throws NullReferenceException.
					DisconnectTime=(DateTime)value;
					break;
				default:
					find=false;
					break;
			}
			if (!find)
				find=base.SetPropertyValue(property,value);
			return find;
		}
	}
}
