using System;
using System.Runtime.Serialization;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.Events
{
	/// <summary>
	/// Event that records a change of a binary output. It holds a reference to an SpvBinaryOutput
	/// and is stored in the OutputChangedEvents table.
	/// </summary>
	[Serializable()]
	[FxClass(TableName="OutputChangedEvents")]
	public class SpvOutputChangedEvent: SpvUnitEvent
	{
		private FxReference output;

		/// <summary>
		/// Updates the object with the serialized information.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base class writes its own fields first. The "Output" key must match the one read
			// back in the deserialization constructor.
			base.GetObjectData(info,context);

			info.AddValue("Output",this.Output,typeof(FxReference));
		}

		/// <summary>
		/// Constructor invoked when the object is serialized and loaded again.
		/// </summary>
		public SpvOutputChangedEvent (SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				this.Output = info.GetValue("Output",typeof(FxReference)) as FxReference;
			}
			// This runs even when info is null, so Output keeps its default null in that case.
			AfterSerializeConstructor(info,typeof(SpvOutputChangedEvent));
		}

		/// <summary>
		/// Constructor invoked when a new instance of the object is created.
		/// </summary>
		public SpvOutputChangedEvent() : base()
		{
		}


		/// <include file='FxCamelEvent.xml' path='code/SpvOutputChangedEvent/Properties/Property[@name="Output"]/*' />
		[FxProperty(ReferencedClass = typeof(SpvBinaryOutput), Cascade=FxReferenceCascadeType.Reference)]
		public FxReference Output 
		{
			get 
			{ 
				return this.output;
			}
			set
			{
				// Only a real change assigns the value, marks the object dirty and raises
				// OutputChanged. Setting null over null, or an equal reference, does nothing.
				// Setting null over a value counts as a change.
				if (output == null ? value != null : output.Equals(value) == false)
				{
					output = value;
					SetDirty();
     			 
					if (this.OutputChanged != null)
					{
						this.OutputChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		#region Events code
		/// <include file='FxCamelEvent.xml' path='code/SpvOutputChangedEvent/Events/Event[@name="OutputChanged"]/*' />
		public event EventHandler OutputChanged;
		#endregion

		/// <summary>
		/// Gets the value of a certain property.
		/// </summary>
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;

			object				val = null;

			switch(property)
			{
				case "Output":
					val = Output;
					break;
    			
				// Any other name is passed to the base class, which decides the final value of
				// find.
				default:
					find = false;
					break;
			}
			if (find == false)
			{
				val = base.GetPropertyValue(property, ref find);
			}

			return val;
		}
		
		/// <summary>
		/// Sets the value of a certain property.
		/// </summary>
		public override bool SetPropertyValue(string property, object value)
		{
			bool				found = true;

			switch(property)
			{
				case "Output":
					// A value that is not an FxReference throws InvalidCastException here. Null is
					// accepted and clears the output.
					Output = (FxReference)value;
					break;
      			
				default:
					found = false;
					break;
			}

			if (found == false)
			{
				found = base.SetPropertyValue(property, value);
			}
			return found;
		}
	}
}
