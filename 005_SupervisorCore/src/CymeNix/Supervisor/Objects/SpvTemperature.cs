/*
 * Stores an integer temperature and keeps the object's Name in step with it as that number
 * followed by " ºC". The value is serialized and made reachable by name in the same way as other
 * stored objects.
 */
using System;
using System.Runtime.Serialization;
using CymeNix.Framework;

namespace CymeNix.Supervisor.Objects
{
	[Serializable]
	[FxClass (TableName = "Temperatures")]
	public class SpvTemperature : FxDBObject
	{
	
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Temperature", this.Temperature, typeof (int));
		}

		public SpvTemperature(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				// The value is assigned through the property so that Name and the dirty flag are
				// updated. A stored 0 equals the default, so it changes nothing.
				this.Temperature = (int) info.GetValue("Temperature", typeof (int));
			}
			base.AfterSerializeConstructor(info, typeof (SpvTemperature));
		}

		public SpvTemperature()
		{
		}

		[FxProperty(NoUI=true, DBNullValue=0)]
		public int Temperature
		{
			get { return temperature; }
			set
			{
				if (temperature != value)
				{
					temperature = value;
					// For example, 21 gives a Name of "21 ºC". Name is only rebuilt on a change,
					// so a new object that is set to 0 never gets this Name.
					Name = temperature.ToString() + " ºC";
					SetDirty();
					if (TemperatureChanged != null)
					{
						TemperatureChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler TemperatureChanged;

		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object result = null;
			switch (property)
			{
				case "Temperature":
					result = Temperature;
					break;
				default:
					find = false;
					break;
			}
			if (!find) { result = base.GetPropertyValue(property, ref find); }
			return result;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			switch (property)
			{
				case "Temperature":
				    // This is an unboxing cast, so value must be a boxed int; a long, for example,
				    // throws.
				    Temperature = (int) value;
					break;
				default:
					find = false;
					break;
			}
			if (!find)
				find = base.SetPropertyValue(property, value);
			return find;
		}

		private int temperature;
	}
}
