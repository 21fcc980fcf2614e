using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.Objects
{
	#region SpvUnitGroupSingleUnit
	/// <summary>
	/// Link row that places one single unit in one unit group. Both references are key properties,
	/// so the pair identifies the row, and OrderNumber gives the unit's position in the group's
	/// list.
	/// </summary>
	[Serializable]
	[FxClass(MatrixView=View.Details, MatrixCommands=FxMatrixCommands.None,
		TableName="UnitGroupsSingleUnits", CanFilter=true, LogEvents=false)]
		public class SpvUnitGroupSingleUnit : FxObject
	{
		private FxReference unitGroup;
		private FxReference unit;

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			// The names written here must match those read by the serialization constructor below,
			// or a round trip loses the value.
			info.AddValue("UnitGroup", UnitGroup, typeof(FxReference));
			info.AddValue("Unit", Unit, typeof(FxReference));
			info.AddValue("OrderNumber", OrderNumber, typeof(int));
		}

		public SpvUnitGroupSingleUnit(SerializationInfo info, StreamingContext context): base(info, context)
		{
			if (info != null)
			{
				UnitGroup = info.GetValue("UnitGroup", typeof(FxReference)) as FxReference;
				Unit = info.GetValue("Unit", typeof(FxReference)) as FxReference;
				OrderNumber = (int)info.GetValue("OrderNumber", typeof(int));
			}

			AfterSerializeConstructor(info, typeof(SpvUnitGroupSingleUnit));
		}

		public SpvUnitGroupSingleUnit()
		{
		}

		[FxProperty(ReferencedClass=typeof(SpvUnitGroup), Key=true)]
			public FxReference UnitGroup
		{
			get {return unitGroup;}
			set {unitGroup = value;}
		}

		[FxProperty(ReferencedClass=typeof(SpvSingleUnit), Cascade=FxReferenceCascadeType.Cascade,
			 Key=true)]
			 public FxReference Unit
		{
			get {return unit;}
			set {unit = value;}
		}

		private int orderNumber;
		/// <summary>
		/// Position of the unit in the group's list
		/// </summary>
		[FxProperty(Sort = true, DBNullValue = 0)]
		public int OrderNumber
		{
			get {return orderNumber;}
			set
			{
				// Only a real change marks the object dirty, so writing the same position again
				// does not cause a save.
				if (orderNumber != value)
				{
					orderNumber = value;
					SetDirty();
				}
			}
		}
		/// <summary>
		/// Get the value of the specified property of this object
		/// </summary>
		/// <param name="property">Property to get the value</param>
		/// <param name="find">Indicates whether the property has been returned or not</param>
		/// <returns>Current value of the property</returns>
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object propertyValue = null;
			switch (property)
			{
				case "UnitGroup":
					propertyValue = UnitGroup;
					break;
				case "Unit":
					propertyValue = Unit;
					break;
				case "OrderNumber":
					propertyValue = OrderNumber;
					break;
				default:
					find = false;
					break;
			}
			
			// Names not handled here go to the base class, which sets the final value of find.
			if (!find)
				propertyValue = base.GetPropertyValue (property, ref find);
			
			return propertyValue;
		}
		
		/// <summary>
		/// Sets the value of the specified property of this object
		/// </summary>
		/// <param name="property">Properties target object (prefixed target name)</param>
		/// <param name="value">Value</param>
		/// <returns>Indicates if the property was set or not</returns>
		public override bool SetPropertyValue(string property, object value)
		{
			bool done = true;
			switch (property)
			{
				case "UnitGroup":
					UnitGroup = (FxReference)value;
					break;
				case "Unit":
					Unit = (FxReference)value;
					break;
				case "OrderNumber":
					// Unboxing needs a boxed int. A null or any other numeric type throws.
					OrderNumber = (int)value;
					break;
				default:
					done = false;
					break;
			}
			
			if (!done)
				done = base.SetPropertyValue (property, value);
			
			return done;
		}
	}
	#endregion
}
