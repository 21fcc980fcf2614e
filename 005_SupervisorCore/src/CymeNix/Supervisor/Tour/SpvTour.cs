using System;
using System.Runtime.Serialization;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.UI;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.Tour
{
	/// <summary>
	/// Ronda de video de una unidad: la secuencia de camaras (SpvTourStep) que se muestran una tras otra.
	/// </summary>
	[Serializable()]
	[FxClass(
		 TableName				=	"Tours")]
	public class SpvTour : FxDBObject, ISpvVideoStreamGenerator
	{
		#region Serialization
		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with the data needed to serialize the target object.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// These keys must match the ones read in the serialization constructor; renaming
			// either one stops tours serialized earlier from loading.
			info.AddValue("Unit", Unit, typeof(FxReference));
			info.AddValue("TourSteps", TourSteps, typeof(FxCollection));
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SpvTour"/> class.
		/// </summary>
		public SpvTour(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// A null info leaves Unit and TourSteps null, but AfterSerializeConstructor is still
			// called.
			if (info != null)
			{
				Unit = info.GetValue("Unit", typeof(FxReference)) as FxReference;
				TourSteps = info.GetValue("TourSteps", typeof(FxCollection)) as FxCollection;
			}
			// Call if relevant
			base.AfterSerializeConstructor (info, typeof(SpvTour));
		}
		#endregion

		FxReference unit;
		/// <summary>
		/// Gets or sets the unit of the tour.
		/// </summary>
		[FxProperty(ReferencedClass		=	typeof(SpvVirtualUnit),
			Nullable					=	true,
			NoUI						=	true)]
		public FxReference Unit
		{
			get
			{
				return unit;
			}
			set
			{
				// SetDirty runs only on a real change: null to null, or an equal reference, leaves
				// the object clean.
				if ((unit != null && !unit.Equals(value)) || (unit == null && value != null))
				{
					unit = value;
					SetDirty();
				}
			}
		}

		FxCollection tourSteps;
		/// <summary>
		/// Gets or sets the steps (camera and period) of the tour.
		/// </summary>
		[FxProperty(ReferencedClass		=	typeof(SpvTourStep),
			ReferencedProperty			=	"Tour",
			NoUI						=	true)]
		public FxCollection TourSteps
		{
			get
			{
				return tourSteps;
			}
			set
			{
				// Unlike Unit, replacing the collection does not call SetDirty.
				tourSteps = value;
			}
		}

		/// <summary>
		/// Get the value of someone property.
		/// </summary>
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object value = null;
			switch (property)
			{
				case "Unit":
					value = Unit;
					break;
				case "TourSteps":
					value = TourSteps;
					break;
				default:
					find = false;
					break;
			}
			// Names this class does not know go to the base class, so find ends false only if
			// neither class knows the property.
			if (!find)
				value = base.GetPropertyValue (property, ref find);
			return value;
		}
		/// <summary>
		/// Set the value of a given property
		/// </summary>
		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			switch (property)
			{
				case "Unit":
					// A value of another type throws InvalidCastException here; null is accepted
					// and clears the unit.
					Unit = (FxReference)value;
					break;
				case "TourSteps":
					TourSteps = (FxCollection)value;
					break;
				default:
					find = false;
					break;
			}
			if (!find)
				find = base.SetPropertyValue(property, value);
			return find;
		}

		// La ronda se arrastra a la rejilla de video como una camara
		public override object GetDragObject()
		{
			return this;
		}

		#region ISpvVideoStreamGenerator Members
		/// <summary>
		/// Devuelve el video de la ronda, que va cambiando de camara segun sus pasos
		/// </summary>
		public ISpvVideoStream GetVideoStream()
		{
			return new SpvTourVideoStream(this, Unit);
		}

		/// <summary>
		/// El video de la ronda se crea en local: la operacion termina en el momento y llama al callback.
		/// La unidad conectada es la de SpvGetVideoStreamInfo si el estado lo es, si no la de la ronda.
		/// </summary>
		public IAsyncResult BeginGetVideoStream(AsyncCallback callback, object asyncState)
		{
			AsyncGetVideoStreamState state = new AsyncGetVideoStreamState();
			state.userCallback = callback;
			state.userState = asyncState;
			try
			{
				SpvGetVideoStreamInfo info = asyncState as SpvGetVideoStreamInfo;
				// An exception while building the stream is stored in the state and rethrown by
				// EndGetVideoStream, never thrown from here.
				state.stream = new SpvTourVideoStream(this, (info != null && info.ConnectedUnit != null) ? info.ConnectedUnit : Unit);
			}
			catch (Exception e)
			{
				state.Exception = e;
			}
			// The work is already finished when this returns, so EndGetVideoStream never has to
			// wait.
			state.SetCompletedSynchronously();
			return state;
		}

		public ISpvVideoStream EndGetVideoStream(IAsyncResult asyncResult)
		{
			// Only the state returned by this class's BeginGetVideoStream is accepted; any other
			// IAsyncResult throws InvalidCastException.
			AsyncGetVideoStreamState state = (AsyncGetVideoStreamState)asyncResult;
			if (state.Exception != null)
				throw state.Exception;
			return state.stream;
		}

		private class AsyncGetVideoStreamState : FxAsyncState
		{
			public ISpvVideoStream stream;
		}
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SpvTour"/> class.
		/// </summary>
		public SpvTour() : base()
		{}
	}
}
