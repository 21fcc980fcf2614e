using System;
using System.Runtime.Serialization;
using CymeNix.Framework.Security;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.Tour
{
	/// <summary>
	/// Summary description for SpvTourStep.
	/// </summary>
	[Serializable()]
	[FxClass(
		 TableName				=	"TourSteps")]
	public class SpvTourStep : FxDBObject
	{
		#region Serialization

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"></see>) for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first; the keys here must match the ones the deserializing
			// constructor reads.
			base.GetObjectData(info, context);
			info.AddValue("Tour", Tour, typeof(FxReference));
			info.AddValue("Camera", Camera, typeof(FxReference));
			info.AddValue("Period", Period, typeof(int));
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SpvTourStep"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		public SpvTourStep(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// When info is null nothing is restored here, but AfterSerializeConstructor below
			// still runs.
			if (info != null)
			{
				// These values are restored through the property setters, so any value that
				// differs from the defaults also calls SetDirty.
				Tour = info.GetValue("Tour", typeof(FxReference)) as FxReference;
				Camera = info.GetValue("Camera", typeof(FxReference)) as FxReference;
				// The unboxing cast throws if the stored Period is not an int.
				Period = (int)info.GetValue("Period", typeof(int));
			}
			// Call if relevant
			base.AfterSerializeConstructor (info, typeof(SpvTourStep));
		}
		#endregion
		FxReference tour;
		/// <summary>
		/// Gets or sets the tour.
		/// </summary>
		/// <value>The tour.</value>
		[FxProperty(ReferencedClass		=	typeof(SpvTour),
			NoUI						=	true)]
		public FxReference Tour
		{
			get
			{
				return tour;
			}
			set
			{
				// Assigns and marks dirty only on a real change; null replaced by null leaves the
				// object clean.
				if ((tour != null && !tour.Equals(value)) || (tour == null && value != null))
				{
					tour = value;
					SetDirty();
				}
			}
		}

		FxReference camera;
		/// <summary>
		/// Gets or sets the camera.
		/// </summary>
		/// <value>The camera.</value>
		[FxProperty(ReferencedClass				=	typeof(SpvCamera),
			Cascade								=	FxReferenceCascadeType.Both,
			NoUI								=	true)]
		public FxReference Camera
		{
			get
			{
				return camera;
			}
			set
			{
				if ((camera != null && !camera.Equals(value)) || (camera == null && value != null))
				{
					camera = value;
					SetDirty();
				}
			}
		}

		int period;
		/// <summary>
		/// Gets or sets the period.
		/// </summary>
		/// <value>The period.</value>
		[FxProperty(NoUI			=	true)]
		public int Period
		{
			get
			{
				return period;
			}
			set
			{
				if (period != value)
				{
					period = value;
					SetDirty();
				}
			}
		}
		/// <summary>
		/// Get the value of someone property.
		/// </summary>
		/// <param name="property">The name of the property.</param>
		/// <param name="find">Tells if the property is found</param>
		/// <returns>The value od the property.</returns>
		public override object GetPropertyValue(string property, ref bool find)
		{
			// Names are matched case-sensitively against the three property names.
			find = true;
			object value = null;
			switch (property)
			{
				case "Tour":
					value = Tour;
					break;
				case "Camera":
					value = Camera;
					break;
				case "Period":
					value = Period;
					break;
				default:
					find = false;
					break;
			}
			// Names not matched here fall through to the base class, which sets find itself.
			if (!find)
				value = base.GetPropertyValue (property, ref find);
			return value;
		}
		/// <summary>
		/// Set the value of a given property
		/// </summary>
		/// <param name="property">Name of the property</param>
		/// <param name="value">Value to set</param>
		/// <returns>False if property name is not found</returns>
		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			switch (property)
			{
				case "Tour":
					// These casts throw on a value of the wrong type; for Period a null value also
					// throws.
					Tour = (FxReference)value;
					break;
				case "Camera":
					Camera = (FxReference)value;
					break;
				case "Period":
					Period = (int)value;
					break;
				default:
					find = false;
					break;
			}
			if (!find)
				find = base.SetPropertyValue(property, value);
			return find;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SpvTourStep"/> class.
		/// </summary>
		public SpvTourStep() : base()
		{}
	}
}
