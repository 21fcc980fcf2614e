/*
 * Stores one server record with the time of last access and the highest upgrade version recorded
 * so far, in the ServerIdentity table. The values get to and from the database and remoting in two
 * ways: through the serialization pair (GetObjectData and the serialization constructor) and
 * through string-keyed GetPropertyValue and SetPropertyValue. Both setters mark the object dirty
 * only when the stored value actually changes.
 */
using System;
using System.Resources;
using System.Runtime.Serialization;
using System.Security.Permissions;
using CymeNix.Framework.Database;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;
using CymeNix.Framework.UI;

namespace CymeNix.Framework {
    [FxClass(TableName = "ServerIdentity", CanFilter = true)]
	public class FxServerIdentity : FxDBObject {
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			// These key names must match the ones read back in the serialization constructor.
			info.AddValue("LastAccess", LastAccess, typeof(DateTime));
			info.AddValue("LastUpgradeVersion", LastUpgradeVersion, typeof(string));
		}

		public FxServerIdentity(SerializationInfo info, StreamingContext context) : base(info, context) {
			if(info != null) {
				LastAccess = (DateTime)info.GetValue("LastAccess", typeof(DateTime));
				LastUpgradeVersion = info.GetValue("LastUpgradeVersion", typeof(string)) as string;
			}
			AfterSerializeConstructor(info, typeof(FxServerIdentity));
		}

		public FxServerIdentity() {
		}

		private DateTime lastAccess;

		public DateTime LastAccess {
			get {
				return this.lastAccess;
			}
			set {
				if(this.lastAccess != value) {
					this.lastAccess = value;
					SetDirty();
				}
			}
		}

		private string lastUpgradeVersion;

		public string LastUpgradeVersion {
			get {
				return this.lastUpgradeVersion;
			}
			set {
				if(this.lastUpgradeVersion != value) {
					// The version only moves forward: a first non-empty value is always taken.
					bool isNewVersion = string.IsNullOrEmpty(this.lastUpgradeVersion) && !string.IsNullOrEmpty(value);
					// With both values present they are compared as Version objects, e.g. old
					// "2.1" and new "2.0.5" gives a negative CompareTo, so the value is kept at
					// "2.1". An empty or null new value is never stored.
					if(!isNewVersion && !string.IsNullOrEmpty(this.lastUpgradeVersion) && !string.IsNullOrEmpty(value)) {
						Version oldVersion = new Version(this.lastUpgradeVersion);
						Version newVersion = new Version(value);
						isNewVersion = (newVersion.CompareTo(oldVersion) > 0);
					}
					if(isNewVersion) {
						this.lastUpgradeVersion = value;
						SetDirty();
					}
				}
			}
		}

		/// <summary>
		/// gets the value of the property.
		/// </summary>
		public override object GetPropertyValue(string property, ref bool find) {
			find = true;
			object result = null;
			switch(property) {
				case "LastAccess":
					result = this.LastAccess;
					break;
				case "LastUpgradeVersion":
					result = this.LastUpgradeVersion;
					break;
				// Unknown names set find to false so the base class gets a chance to resolve them.
				default:
					find = false;
					break;
			}
			if(!find) {
				result = base.GetPropertyValue(property, ref find);
			}
			return result;
		}

		/// <summary>
		/// sets the value of the specified property.
		/// </summary>
		public override bool SetPropertyValue(string property, object value) {
			bool result = true;
			switch(property) {
				case "LastAccess":
					this.LastAccess = (DateTime)value;
					break;
				case "LastUpgradeVersion":
					this.LastUpgradeVersion = (string)value;
					break;
				// Names not handled here are passed on to the base class, whose result is
				// returned.
				default:
					result = false;
					break;
			}
			if(!result) {
				result = base.SetPropertyValue(property, value);
			}
			return result;
		}
	}
}
