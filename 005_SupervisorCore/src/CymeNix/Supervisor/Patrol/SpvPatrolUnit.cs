/*
 * Links a patrol to a single unit, with an order number used for sorting. The three values travel
 * together through GetObjectData and the serialization constructor, and through the name-based
 * GetPropertyValue and SetPropertyValue, each of which passes any other name on to the base class.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;


namespace CymeNix.Supervisor.Patrol {
	[Serializable]
	[FxClass(TableName = "PatrolUnits", CanFilter = true, LogEvents = false, MatrixView = View.List, MatrixCommands=FxMatrixCommands.Standard | FxMatrixCommands.Remove)]
	public class SpvPatrolUnit : FxObject {
		/// <summary>
		/// Writes the values under the names "Patrol", "Unit" and "OrderNumber". The serialization
		/// constructor reads them back by the same names, so a rename in one place must be made in
		/// the other.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("Patrol", Patrol, typeof(FxReference));
			info.AddValue("Unit", Unit, typeof(FxReference));
			info.AddValue("OrderNumber", OrderNumber, typeof(int));
		}

		public SpvPatrolUnit(SerializationInfo info, StreamingContext context): base(info, context) {
			if (info != null) {
				Patrol = info.GetValue("Patrol", typeof(FxReference)) as FxReference;
				Unit = info.GetValue("Unit", typeof(FxReference)) as FxReference;
				OrderNumber = (int)info.GetValue("OrderNumber", typeof(int));
			}
			// Runs even when info is null and the reads above were skipped.
			base.AfterSerializeConstructor(info, typeof(SpvPatrolUnit));
		}

		public SpvPatrolUnit() {
		}

		private FxReference patrol;
		[FxProperty(ReferencedClass = typeof(SpvPatrol), Key = true)]
		public FxReference Patrol {
			get {
				return patrol;
			}
			set {
				patrol = value;
			}
		}


		private FxReference unit;
		[FxProperty(ReferencedClass = typeof(SpvSingleUnit), Cascade = FxReferenceCascadeType.Association, Key = true)]
		public FxReference Unit {
			get {
				return unit;
			}
			set {
				unit = value;
			}
		}


		private int orderNumber;
		[FxProperty(Sort = true, DBNullValue = 0)]
		public int OrderNumber {
			get {
				return orderNumber;
			}
			set {
				// Only a real change marks the object dirty, so assigning 3 over 3 leaves it
				// clean.
				if (orderNumber != value) {
					orderNumber = value;
					SetDirty();
				}
			}
		}

		public override object GetPropertyValue(string property, ref bool find) {
			// find starts true and is cleared only for unknown names, which the base class then
			// resolves.
			find = true;
			object returnValue = null;
			switch(property) {
				case "Unit":
					returnValue = Unit;
					break;
				case "Patrol":
					returnValue = Patrol;
					break;
				case "OrderNumber":
					returnValue = OrderNumber;
					break;
				default:
					find = false;
					break;
			}
			if (!find) {
				returnValue = base.GetPropertyValue(property, ref find);
			}
			return returnValue;
		}
			
		/// <summary>
		/// Casts value straight to the property's type, so a wrong type throws
		/// InvalidCastException, and null for OrderNumber fails on unboxing.
		/// </summary>
		public override bool SetPropertyValue(string property, object value) {
			bool result = true;
			switch(property) {
				case "Unit":
					Unit = (FxReference)value;
					break;
				case "Patrol":
					Patrol = (FxReference)value;
					break;
				case "OrderNumber":
					OrderNumber = (int)value;
					break;
				default:
					result = false;
					break;
			}
			if (!result) {
				result = base.SetPropertyValue(property, value);
			}
			return result;
		}
		
	}
}
