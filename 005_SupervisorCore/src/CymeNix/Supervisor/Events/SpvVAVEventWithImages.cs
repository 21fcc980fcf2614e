using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using CymeNix.Framework;

namespace CymeNix.Supervisor.Events
{
	#region SpvVAVEventWithImages
	/// <summary>
	/// Evento VAV (alarma de vídeo de una unidad) con sus imágenes: la imagen de la alarma y tres imágenes posteriores.
	/// Las imágenes se guardan en disco (VAVAlarmImage, VAVPostImage1-3); las versiones antiguas las guardaban en la base
	/// de datos (AlarmImage, PostImage1-3), y el servidor las pasa a disco y las borra de la base de datos (ImagesRemoved).
	/// </summary>
	[Serializable]
	[FxClass (TableName="VAVEventsWithImages")]
	public class SpvVAVEventWithImages : SpvVAVEvent
	{
		#region private variables

		private Image			alarmImage;
		private Image			postImage1;
		private Image			postImage2;
		private Image			postImage3;
		private FxFile			vavAlarmImage;
		private FxFile			vavPostImage1;
		private FxFile			vavPostImage2;
		private FxFile			vavPostImage3;

		#endregion

		#region Serialization

		/// <summary>
		/// Only the database images are serialized here. The disk files (VAVAlarmImage,
		/// VAVPostImage1-3) are not written by this method.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			base.SerializeMarshalReferenceType ("AlarmImage", alarmImage, typeof(Image), info);
			base.SerializeMarshalReferenceType ("PostImage1", postImage1, typeof(Image), info);
			base.SerializeMarshalReferenceType ("PostImage2", postImage2, typeof(Image), info);
			base.SerializeMarshalReferenceType ("PostImage3", postImage3, typeof(Image), info);
		}

		/// <summary>
		/// Images are assigned through the properties. Each non-null image calls SetDirty before
		/// AfterSerializeConstructor runs.
		/// </summary>
		public SpvVAVEventWithImages (SerializationInfo info, StreamingContext context) : base (info, context)
		{
			// Serialization begin
			if (info != null)
			{
				AlarmImage = this.DeserializeMarshalReferenceType("AlarmImage", typeof(Image), info) as Image;
				PostImage1 = this.DeserializeMarshalReferenceType("PostImage1", typeof(Image), info) as Image;
				PostImage2 = this.DeserializeMarshalReferenceType("PostImage2", typeof(Image), info) as Image;
				PostImage3 = this.DeserializeMarshalReferenceType("PostImage3", typeof(Image), info) as Image;
			}
			// Serialization end

			AfterSerializeConstructor (info, typeof (SpvVAVEventWithImages));
		}

		#endregion

		public SpvVAVEventWithImages() : base(){}

		#region Images in database

		/// <summary>
		/// Imagen de la alarma guardada en la base de datos (versiones antiguas)
		/// </summary>
		[FxProperty (NoUI = true)]
		public Image AlarmImage
		{
			get {return alarmImage;}
			set
			{
				// Image does not overload ==, so this is a reference comparison. A new instance
				// with the same pixels still marks the object dirty.
				if (alarmImage != value)
				{
					alarmImage = value;
					SetDirty ();
				}
			}
		}

		/// <summary>
		/// Primera imagen posterior a la alarma guardada en la base de datos (versiones antiguas)
		/// </summary>
		[FxProperty (NoUI = true)]
		public Image PostImage1
		{
			get {return postImage1;}
			set
			{
				if (postImage1 != value)
				{
					postImage1 = value;
					SetDirty ();
				}
			}
		}

		/// <summary>
		/// Segunda imagen posterior a la alarma guardada en la base de datos (versiones antiguas)
		/// </summary>
		[FxProperty (NoUI = true)]
		public Image PostImage2
		{
			get {return postImage2;}
			set
			{
				if (postImage2 != value)
				{
					postImage2 = value;
					SetDirty ();
				}
			}
		}

		/// <summary>
		/// Tercera imagen posterior a la alarma guardada en la base de datos (versiones antiguas)
		/// </summary>
		[FxProperty (NoUI = true)]
		public Image PostImage3
		{
			get {return postImage3;}
			set
			{
				if (postImage3 != value)
				{
					postImage3 = value;
					SetDirty ();
				}
			}
		}

		#endregion

		#region Images in disk

		/// <summary>
		/// Fichero de la imagen de la alarma
		/// </summary>
		[FxProperty (NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.VAVFile, FileExtension = "jpg")]
		public FxFile VAVAlarmImage
		{
			get {return vavAlarmImage;}
			set {vavAlarmImage = value;}
		}

		/// <summary>
		/// Fichero de la primera imagen posterior a la alarma
		/// </summary>
		[FxProperty (NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.VAVFile, FileExtension = "jpg")]
		public FxFile VAVPostImage1
		{
			get {return vavPostImage1;}
			set {vavPostImage1 = value;}
		}

		/// <summary>
		/// Fichero de la segunda imagen posterior a la alarma
		/// </summary>
		[FxProperty (NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.VAVFile, FileExtension = "jpg")]
		public FxFile VAVPostImage2
		{
			get {return vavPostImage2;}
			set {vavPostImage2 = value;}
		}

		/// <summary>
		/// Fichero de la tercera imagen posterior a la alarma
		/// </summary>
		[FxProperty (NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.VAVFile, FileExtension = "jpg")]
		public FxFile VAVPostImage3
		{
			get {return vavPostImage3;}
			set {vavPostImage3 = value;}
		}

		#endregion
	}
	#endregion
}
