/*
 * A binary output that adds a physical value and an output function to SpvBinaryOutput. Both
 * fields are carried through runtime serialization and through the name-based property accessors.
 * State changes pass to the base only when the function is usercontrolled, and the setters mark
 * the object dirty only on a real change.
 */
using System.Runtime.Serialization;

using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.VS.Xml;

namespace CymeNix.Supervisor.VS {
	[FxClass(TableName="VSOutput")]
	[System.Serializable]
	public class VSOutput : SpvBinaryOutput {

		/// <summary>
		/// The two extra fields are written after the base data, and their names must match the
		/// ones read back in the serialization constructor.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("PhysicalValue", PhysicalValue, typeof(int));
			info.AddValue("OutputFunction", OutputFunction, typeof(VSOutputFunctionRange));
		}

		public VSOutput(SerializationInfo info, StreamingContext context) : base(info, context) {
			// A null info skips both reads, but AfterSerializeConstructor still runs.
			if (info != null) {
				PhysicalValue = (int)info.GetValue("PhysicalValue", typeof(int));
				OutputFunction = (VSOutputFunctionRange)info.GetValue("OutputFunction", typeof(VSOutputFunctionRange));
			}
			AfterSerializeConstructor(info, typeof(VSOutput));
		}

		
		public VSOutput() {}	

		


		private int physicalValue;

		[FxProperty(NoUI=true)]
		public int PhysicalValue {
			get {
				return physicalValue;
			}
			set {
				// Assigning the current value leaves the object clean, so repeated identical sets
				// never call SetDirty.
				if (physicalValue != value) {
					physicalValue = value;
					SetDirty();
				}
			}
		}

		private VSOutputFunctionRange outputFunction;

		[FxProperty(NoUI=true)]
		public VSOutputFunctionRange OutputFunction {
			get {
				return outputFunction;
			}
			set {
				if (OutputFunction != value) {
					outputFunction = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// For any function other than usercontrolled the call does nothing; for example, a
		/// diskfull output ignores ChangeState.
		/// </summary>
		public override void ChangeState() {
			if (OutputFunction == VSOutputFunctionRange.usercontrolled) 
				base.ChangeState();
		}

		public override object GetPropertyValue(string property, ref bool find) {
			find = true;
			object result = null;
			switch(property) {
				case "PhysicalValue": 
					result = PhysicalValue;
					break;
				case "OutputFunction": 
					result = OutputFunction;
					break;
				default: 
					find = false;
					break;
			}
			// Names not handled here, including every base property, fall through to the base
			// lookup, which sets find itself.
			if (!find)
				result = base.GetPropertyValue(property, ref find);
			return result;
		}

		public override bool SetPropertyValue(string property, object value) {
			bool find = true;
			switch(property) {
				case "OutputFunction":
					OutputFunction = (VSOutputFunctionRange)value;
					break;
				case "PhysicalValue":
					// The value is unboxed directly, so a boxed long or a string throws
					// InvalidCastException instead of being converted.
					PhysicalValue = (int)value;
					break;
				default:
					find = false;
					break;
			}
			if (!find)
				find = base.SetPropertyValue(property, value);
			return find;
		}

	}
}
