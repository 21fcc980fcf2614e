using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Supervisor;

namespace CymeNix.Supervisor.Events
{
	/// <summary>
	/// Informe de una foto o de una imagen de un VAV: la imagen, editable, se guarda en disco (ReportFile).
	/// Las versiones antiguas guardaban la imagen en la base de datos (Image); el servidor la pasa a disco (ImagesRemoved).
	/// </summary>
	[Serializable()]
	[CymeNix.Framework.FxClass(TableName="ReportEvents")]
	public class SpvReportEvent : SpvCameraEvent
	{
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);

			// The keys "Image", "ImagesRemoved" and "DateTime" must match the ones read in the
			// serialization constructor. ReportFile is not written here.
			base.SerializeMarshalReferenceType ("Image", image, typeof(Image), info);
			info.AddValue ("ImagesRemoved", imagesRemoved, typeof(bool));
			info.AddValue ("DateTime", dateTime, typeof(DateTime));
		}
		
		public SpvReportEvent( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
			if ( info != null )
			{
				// Values go through the property setters, so SetDirty runs for every value that
				// differs from its default.
				Image = this.DeserializeMarshalReferenceType("Image", typeof(Image), info) as Image;
				ImagesRemoved = (bool)info.GetValue ("ImagesRemoved", typeof(bool));
				DateTime = (DateTime)info.GetValue ("DateTime", typeof(DateTime));
			}
			// Runs even when info is null, after the three properties have been read.
			base.AfterSerializeConstructor(info, typeof(SpvReportEvent));
		}
		
		public SpvReportEvent() : base()
		{
		}

		//*************************************
		//		Implementación Propiedades
		//*************************************
		private Image image;

		/// <summary>
		/// Imagen del informe guardada en la base de datos (versiones antiguas)
		/// </summary>
		[FxProperty(NoUI=true)]
		public Image Image
		{
			get
			{
				return image;
			}
			set
			{
				if ( image != value )
				{
					image = value;
					SetDirty();
				}
			}
		}

		private FxFile reportFile;

		/// <summary>
		/// Fichero de la imagen del informe
		/// </summary>
		[FxProperty(NoDB=true,NoUI=true,Cloned=true,FileType=FxFileType.ReportFile, FileExtension="jpg")]
		public FxFile ReportFile
		{
			get
			{
				return reportFile;
			}
			// ReportFile is not stored in the database (NoDB). Unlike the other properties, its
			// setter does not call SetDirty.
			set
			{
				if(reportFile != value)
					reportFile = value;
			}
		}

		private bool imagesRemoved;

		/// <summary>
		/// La imagen ya no está en la base de datos sino en el fichero del informe
		/// </summary>
		[FxProperty(NoUI=true)]
		public bool ImagesRemoved
		{
			get
			{
				return imagesRemoved;
			}
			set
			{
				if (imagesRemoved != value )
				{
					imagesRemoved = value;
					SetDirty();
				}
			}
		}

		private DateTime dateTime;
		private EventHandler dateTimeChanged;

		/// <summary>
		/// Fecha y hora del informe
		/// </summary>
		[FxProperty (NoUI=true,IsEventDateProperty=true)]
		public DateTime DateTime
		{
			get
			{
				return dateTime;
			}
			set
			{
				if (dateTime != value)
				{
					dateTime = value;
					// The object is marked dirty before DateTimeChanged listeners hear of the
					// change.
					SetDirty();
					if (dateTimeChanged != null)
					{
						dateTimeChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler DateTimeChanged
		{
			// Synchronized accessors lock the instance while a handler is added or removed.
			[MethodImpl(MethodImplOptions.Synchronized)] add
			{
				dateTimeChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)] remove
			{
				dateTimeChanged -= value;
			}
		}
	}
}
