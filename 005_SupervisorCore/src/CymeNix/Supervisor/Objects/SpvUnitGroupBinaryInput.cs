using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.Objects
{
	#region SpvUnitGroupBinaryInput
	/// <summary>
	/// Link row joining one unit group to one binary input. Both references are key properties, and
	/// only the BinaryInput reference is declared with cascade.
	/// </summary>
	[Serializable]
	[FxClass(MatrixView=View.Details, MatrixCommands=FxMatrixCommands.None,
		TableName="UnitGroupsBinaryInputs", CanFilter=true, LogEvents=false)]
		public class SpvUnitGroupBinaryInput : FxObject
	{
		private FxReference unitGroup;
		private FxReference binaryInput;

		/// <summary>
		/// These keys must match the names read back in the deserialization constructor.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			info.AddValue("UnitGroup", UnitGroup, typeof(FxReference));
			info.AddValue("BinaryInput", BinaryInput, typeof(FxReference));
		}

		/// <summary>
		/// Restores both references; a value that is not an FxReference becomes null through the as
		/// cast.
		/// </summary>
		public SpvUnitGroupBinaryInput(SerializationInfo info, StreamingContext context): base(info, context)
		{
			if (info != null)
			{
				UnitGroup = info.GetValue("UnitGroup", typeof(FxReference)) as FxReference;
				BinaryInput = info.GetValue("BinaryInput", typeof(FxReference)) as FxReference;
			}

			// Runs even when info is null, in which case both references stay unset.
			AfterSerializeConstructor(info, typeof(SpvUnitGroupBinaryInput));
		}

		public SpvUnitGroupBinaryInput()
		{
		}

		[FxProperty(ReferencedClass=typeof(SpvUnitGroup), Key=true)]
			public FxReference UnitGroup
		{
			get {return unitGroup;}
			set {unitGroup = value;}
		}

		[FxProperty(ReferencedClass=typeof(SpvBinaryInput), Cascade=FxReferenceCascadeType.Cascade,
			 Key=true)]
			 public FxReference BinaryInput
		{
			get {return binaryInput;}
			set {binaryInput = value;}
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
				case "BinaryInput":
					propertyValue = BinaryInput;
					break;
				default:
					find = false;
					break;
			}
			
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
					// A value that is not an FxReference throws InvalidCastException here; null is
					// accepted.
					UnitGroup = (FxReference)value;
					break;
				case "BinaryInput":
					BinaryInput = (FxReference)value;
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
