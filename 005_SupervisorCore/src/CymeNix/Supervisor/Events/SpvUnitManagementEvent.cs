/*
 * Defines a stored unit-management event that adds three strings to the base unit event: primary
 * address, serial number and unit name. The strings travel two ways. Custom serialization writes
 * them after the base data in GetObjectData and reads them back under the same keys in the
 * serialization constructor. Name-based GetPropertyValue and SetPropertyValue handle the three
 * names and pass any other name to the base class. Each setter marks the object dirty and raises
 * its own change event, but only when the value really changes.
 */
using System;
using System.Runtime.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.Reflection;

namespace CymeNix.Supervisor.Events
{
    /// <summary>
    /// The FxClass attribute ties this type to the UnitManagementEvents table, and Serializable
    /// together with the serialization constructor below lets it round-trip through a formatter.
    /// </summary>
    [Serializable]
    [FxClass(TableName = "UnitManagementEvents")]
    public class SpvUnitManagementEvent : SpvUnitEvent
     {
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
			// These key strings must match the ones read in the serialization constructor;
			// renaming a key on one side only stops previously stored data from being read back.
			info.AddValue("PrimaryAddress", this.PrimaryAddress, typeof(string));
			info.AddValue("SerialNumber", this.SerialNumber, typeof(string));
			info.AddValue("UnitName", this.UnitName, typeof(string));
        }

        public SpvUnitManagementEvent(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // A null info leaves the three fields null, but AfterSerializeConstructor still runs.
            if (info != null)
            {
				this.PrimaryAddress = info.GetValue("PrimaryAddress", typeof(string)) as string;
				this.SerialNumber = info.GetValue("SerialNumber", typeof(string)) as string;
				this.UnitName = info.GetValue("UnitName", typeof(string)) as string;
            }
            // Inicialize events
            base.AfterSerializeConstructor(info, typeof(SpvUnitManagementEvent));
        }

        /// <summary>
        /// Constructor for creating new events in code; all three fields start as null.
        /// </summary>
        public SpvUnitManagementEvent()
        {
        }

		string primaryAddress;
		/// <summary>
		/// NonSerialized keeps subscribers out of the serialized data, so a deserialized object
		/// starts with no handlers.
		/// </summary>
		[field: NonSerialized()] event EventHandler _PrimaryAddressChanged;
        public string PrimaryAddress
        {
            get { return this.primaryAddress; }
            set
            {
                // Assigning an equal string does nothing: the object is not marked dirty and no
                // event fires. SerialNumber and UnitName repeat this pattern.
                if (this.primaryAddress != value)
                {
                    this.primaryAddress = value;
                    this.SetDirty();
                    if (_PrimaryAddressChanged != null)
                        _PrimaryAddressChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler PrimaryAddressChanged
        {
            // Synchronized makes add and remove lock on this instance, so concurrent subscriptions
            // do not lose handlers; raising the event does not take that lock.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _PrimaryAddressChanged += value; }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _PrimaryAddressChanged -= value; }
        }
		string serialNumber;
		[field: NonSerialized()] event EventHandler _SerialNumberChanged;
        public string SerialNumber
        {
            get { return this.serialNumber; }
            set
            {
                if (this.serialNumber != value)
                {
                    this.serialNumber = value;
                    this.SetDirty();
                    if (_SerialNumberChanged != null)
                        _SerialNumberChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler SerialNumberChanged
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _SerialNumberChanged += value; }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _SerialNumberChanged -= value; }
        }
		string unitName;
		[field: NonSerialized()] event EventHandler _UnitNameChanged;
        public string UnitName
        {
            get { return this.unitName; }
            set
            {
                if (this.unitName != value)
                {
                    this.unitName = value;
                    this.SetDirty();
                    if (_UnitNameChanged != null)
                        _UnitNameChanged(this, EventArgs.Empty);
                }
            }
        }
        public event EventHandler UnitNameChanged
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _UnitNameChanged += value; }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _UnitNameChanged -= value; }
        }
        public override object GetPropertyValue(string property, ref bool find)
        {
            // find starts true and is cleared only by the default branch, so the base is asked
            // only for names not handled here; for example "UnitName" returns the field, while
            // "Foo" goes to the base, which sets find itself.
            find = true;
            object result = null;
            switch (property)
            {
                case "PrimaryAddress":
					result = this.PrimaryAddress;
                    break;
                case "SerialNumber":
					result = this.SerialNumber;
                    break;
                case "UnitName":
					result = this.UnitName;
                    break;
                default:
                    find = false;
                    break;
            }
            if (!find)
                result = base.GetPropertyValue(property, ref find);
            return result;
        }
        public override bool SetPropertyValue(string property, object value)
        {
            bool result = true;
            switch (property)
            {
                case "PrimaryAddress":
					// A non-string value makes this cast throw InvalidCastException; null is
					// accepted and clears the field.
					this.PrimaryAddress = (string) value;
                    break;
                case "SerialNumber":
					this.SerialNumber = (string) value;
                    break;
                case "UnitName":
					this.UnitName = (string) value;
                    break;
                default:
                    result = false;
                    break;
            }
            // The result is false only when neither this class nor the base recognises the name.
            if (!result)
                result = base.SetPropertyValue(property, value);
            return result;
        }
	}
}
