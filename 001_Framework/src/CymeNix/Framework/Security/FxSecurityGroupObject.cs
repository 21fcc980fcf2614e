/*
 * Persistent framework object linking a security group to a security object through two key
 * references. It serializes both references under the names "Group" and "Object". The same names
 * are used by its generic GetPropertyValue/SetPropertyValue dispatch, which falls through to the
 * base class for any other name.
 */
using System;
using System.Runtime.Serialization;
using CymeNix.Framework.UI;

namespace CymeNix.Framework.Security {
	/// <summary>
	/// Relacion entre un grupo de seguridad y un objeto de seguridad (como FxSecurityGroupUser y FxSecurityGroupPermission).
	/// </summary>
	[Serializable]
	[FxClass(TableName = "SecurityGroupsObjects", MatrixView = System.Windows.Forms.View.Details, MatrixCommands = FxMatrixCommands.None)]
	public class FxSecurityGroupObject : FxObject {
		public FxSecurityGroupObject() {
		}

		/// <summary>
		/// Assigns the fields directly, so building a link this way does not call SetDirty.
		/// </summary>
		internal FxSecurityGroupObject(FxReference group, FxReference _object) {
			this.group = group;
			this._object = _object;
		}

		/// <summary>
		/// The "Group" and "Object" names written here must match the ones the serialization
		/// constructor reads back.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("Group", Group, typeof(FxReference));
			info.AddValue("Object", Object, typeof(FxReference));
		}

		public FxSecurityGroupObject(SerializationInfo info, StreamingContext context) : base(info, context) {
			if(info != null) {
				// Goes through the setters, so each non-null value calls SetDirty before
				// AfterSerializeConstructor runs.
				Group = info.GetValue("Group", typeof(FxReference)) as FxReference;
				Object = info.GetValue("Object", typeof(FxReference)) as FxReference;
			}
			AfterSerializeConstructor(info, typeof(FxSecurityGroupObject));
		}

		private FxReference group;
		[FxProperty(ReferencedClass = typeof(FxSecurityGroup), Key = true)]
		internal FxReference Group {
			get { return group; }
			set {
				// Only a value that differs by object.Equals marks the object dirty, so assigning
				// the same reference again does nothing.
				if(!object.Equals(group, value)) {
					group = value;
					SetDirty();
				}
			}
		}

		private FxReference _object;
		[FxProperty(ReferencedClass = typeof(FxSecurityObject), Cascade = FxReferenceCascadeType.CascadeInJet, Key = true)]
		internal FxReference Object {
			get { return _object; }
			set {
				if(!object.Equals(_object, value)) {
					_object = value;
					SetDirty();
				}
			}
		}

		public override object GetPropertyValue(string property, ref bool find) {
			// find is set before the switch so a matching name returns with it true; otherwise it
			// is reset and the base class decides.
			find = true;
			switch(property) {
				case "Group":
					return Group;
				case "Object":
					return Object;
			}
			find = false;
			return base.GetPropertyValue(property, ref find);
		}

		public override bool SetPropertyValue(string property, object value) {
			switch(property) {
				case "Group":
					// The value is cast, so anything other than an FxReference or null throws
					// InvalidCastException.
					Group = (FxReference)value;
					return true;
				case "Object":
					Object = (FxReference)value;
					return true;
			}
			return base.SetPropertyValue(property, value);
		}
	}
}
