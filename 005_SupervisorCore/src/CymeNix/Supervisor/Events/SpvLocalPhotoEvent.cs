/*
 * Represents a camera event for a photo taken locally. It holds the image, its photo file, the
 * photo time, a flag for removed images and a number linking it to a local recording event.
 * GetObjectData writes the base data and then four values under fixed keys, and the serialization
 * constructor reads the same keys back before calling AfterSerializeConstructor. Save rebuilds
 * Description from the current camera, unit and recording link before the base save runs.
 * GetPropertyValue and SetPropertyValue map the five property names onto these members and hand
 * every other name to the base class.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using CymeNix.Framework;
using CymeNix.Framework.Reflection;
using CymeNix.Supervisor;

namespace CymeNix.Supervisor.Events
{
	[Serializable()]
	[CymeNix.Framework.FxClass(TableName="LocalPhotoEvents")]
	public class SpvLocalPhotoEvent : SpvCameraEvent
	{
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);

			// The image goes through the base class marshalling helper rather than AddValue, and
			// its key and type must match the read in the constructor. PhotoFile is not written
			// here.
			base.SerializeMarshalReferenceType ("PhotoViewer", photoViewer, typeof(Image), info);
			info.AddValue ("ImagesRemoved", imagesRemoved, typeof(bool));
			info.AddValue ("PhotoTime", photoTime, typeof(DateTime));
			info.AddValue ("LocalRecordingEvent", localRecordingEvent, typeof(int));
		}
		
		public SpvLocalPhotoEvent( SerializationInfo info, StreamingContext context ) : base( info, context )
		{
			// With a null info the fields keep their defaults, yet AfterSerializeConstructor is
			// still called.
			if ( info != null )
			{
				// Values are assigned through the property setters, so those that call SetDirty
				// mark the restored object dirty.
				PhotoViewer = this.DeserializeMarshalReferenceType("PhotoViewer", typeof(Image), info) as Image;
				ImagesRemoved = (bool)info.GetValue ("ImagesRemoved", typeof(bool));
				PhotoTime = (DateTime)info.GetValue ("PhotoTime", typeof(DateTime));
				LocalRecordingEvent = (int)info.GetValue("LocalRecordingEvent", typeof(int));
			}
			base.AfterSerializeConstructor(info, typeof(SpvLocalPhotoEvent));
		}
		
		public SpvLocalPhotoEvent() : base()
		{
		}

		/// <summary>
		/// A positive LocalRecordingEvent selects one fixed localized text. Otherwise the class
		/// description is formatted with UserName, the camera name and the unit name. For example,
		/// 0 with no Camera set gives "unknown" as the camera name, while 5 ignores camera and unit
		/// entirely.
		/// </summary>
		private void RefreshDescription()
		{
			if(this.LocalRecordingEvent > 0)
			{
				this.Description = FxFramework.Framework.Translator.GetLocalizedString("!strClassSpvLocalPhotoEventInVideoEventDescription");
			}
			else
			{
				string strCameraName = "unknown";
				string strUnitText = "unknown";

				if(Camera != null)
				{
					FxDBObject dbCamera = Camera.GetDBObject ();
					strCameraName = dbCamera.Name;
				}
				if(Unit != null)
				{
					FxDBObject dbUnit = Unit.GetDBObject ();
					strUnitText = dbUnit.Name;
				}
				this.Description = FxFramework.Framework.Translator.GetLocalizedString(base.ClassInfo.FxClassAttribute.ClassDescription, this.UserName, strCameraName, strUnitText);
			}
		}

		public override void Save(bool checkVersion)
		{
			// Description is recomputed on every save, so it follows the camera, unit and
			// recording link as they are at that moment.
			RefreshDescription();
			base.Save (checkVersion);
		}

		//*************************************
		//		Implementación Propiedades
		//*************************************
		private Image photoViewer;
		private EventHandler photoViewerChanged;

		[FxProperty(NoUI=true)]
		public Image PhotoViewer
		{
			get
			{
				return photoViewer;
			}
			set
			{
				if ( photoViewer != value )
				{
					photoViewer = value;
					SetDirty();
					if (photoViewerChanged != null)
					{
						photoViewerChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler PhotoViewerChanged
		{
			// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
			// calls on one object do not overwrite each other's handler list.
			[MethodImpl(MethodImplOptions.Synchronized)] add
			{
				photoViewerChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)] remove
			{
				photoViewerChanged -= value;
			}
		}

		private FxFile photoFile;
		/// <summary>
		/// NoDB keeps the file out of the table, and the setter neither calls SetDirty nor raises
		/// an event.
		/// </summary>
		[FxProperty(NoDB=true,NoUI=true,Cloned=true,FileType=FxFileType.PhotoFile, FileExtension="jpg")]
		public FxFile PhotoFile
		{
			get
			{
				return photoFile;
			}
			set
			{
				if(photoFile != value)
					photoFile = value;
			}
		}

		private bool imagesRemoved;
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

		private DateTime photoTime;
		private EventHandler photoTimeChanged;

		[FxProperty (NoUI=true,IsEventDateProperty=true)]
		public DateTime PhotoTime
		{
			get
			{
				return photoTime;
			}
			set
			{
				if (photoTime != value)
				{
					photoTime = value;
					if (photoTimeChanged != null)
					{
						photoTimeChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler PhotoTimeChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add
			{
				photoTimeChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)] remove
			{
				photoTimeChanged -= value;
			}
		}

		private int localRecordingEvent;
		
		/// <summary>
		/// DBNullValue is -1, and RefreshDescription tests for values above zero, so both -1 and 0
		/// take the camera and unit branch.
		/// </summary>
		[FxProperty(NoUI = true, DBNullValue = -1)]
		public int LocalRecordingEvent
		{
			get 
			{
				return localRecordingEvent;
			}
			set 
			{
				if (localRecordingEvent != value)
				{
					localRecordingEvent = value;
					SetDirty();
					if (localRecordingEventChanged != null)
					{
						localRecordingEventChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		
		private EventHandler localRecordingEventChanged;
		public event EventHandler LocalRecordingEventChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add
			{
				localRecordingEventChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)] remove
			{
				localRecordingEventChanged -= value;
			}
		}

		//***************************************
		//	Implementacion Propiedades y Métodos
		//***************************************
		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts true and only the default branch clears it, which sends unknown names on
			// to the base lookup.
			find = true;
			object retval = null;
		
			switch(property)
			{
				case "PhotoTime":
					retval = PhotoTime;
					break;
				case "PhotoViewer":
					retval = this.PhotoViewer;
					break;
				case "ImagesRemoved":
					retval = this.ImagesRemoved;
					break;
				case "PhotoFile":
					retval = this.PhotoFile;
					break;
				case "LocalRecordingEvent":
					retval = this.LocalRecordingEvent;
					break;
				default:
					find = false;
					break;
			};

			if(!find)
				retval = base.GetPropertyValue (property, ref find);

			return retval;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;			

			switch(property)
			{
				case "PhotoTime":
					// Each cast throws for a value of the wrong type, and unboxing null throws for
					// PhotoTime, ImagesRemoved and LocalRecordingEvent.
					PhotoTime = (DateTime)value;
					break;
				case "PhotoViewer":
					PhotoViewer = (Image)value;
					break;
				case "ImagesRemoved":
					ImagesRemoved = (bool)value;
					break;
				case "PhotoFile":
					PhotoFile = (FxFile)value;
					break;
				case "LocalRecordingEvent":
					LocalRecordingEvent = (int)value;
					break;
				default:
					find = false;
					break;
			}

			if(!find)
				find = base.SetPropertyValue (property, value);

			return find;
		}
	}
}
