/*
 * Stores one record for a video export: the path of the exported file and the id of a local
 * recording event. Both properties mark the object dirty and raise a change event when their value
 * changes. Serialization writes both values after the base data and reads them back by the same
 * keys. Save builds a localized description from the user, unit and camera names before calling
 * the base save. The name-based property map handles these two names and passes any other name to
 * the base class.
 */
#region Using directives

using System;
using System.Web;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Remoting;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Framework.WinUI;

#endregion

namespace CymeNix.Supervisor.Events
{
	/// <summary>
	/// A SpvExportVideoEvent is used to generate one event for each export video operation.
	/// </summary>

	[Serializable()]
	[FxClass(TableName="ExportVideoEvents")]
	internal class SpvExportVideoEvent : SpvUnitEvent
	{
		
		string exportedFile;
		public event EventHandler ExportedFileChanged;
			
		int localRecordingEvent;
		public event EventHandler LocalRecordingEventChanged;

		#region Constructors

		public SpvExportVideoEvent()
		{
		}


		#region Serialization support

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info,context);
			// These keys must match the ones read in the serialization constructor, or
			// deserialization fails to find them.
			info.AddValue("LocalRecordingEvent",LocalRecordingEvent,typeof(int));
			info.AddValue("ExportedFile",ExportedFile,typeof(string));
		}

		public SpvExportVideoEvent(SerializationInfo info, StreamingContext context) : base(info,context)
		{
			// With a null info, both reads are skipped and the fields keep their defaults: a null
			// file and id 0.
			if(info != null)
			{
				// Assigning through the properties means a value that differs from the default,
				// such as a nonzero id, calls SetDirty and raises the change event during
				// deserialization.
				LocalRecordingEvent = (int) info.GetValue("LocalRecordingEvent", typeof(int));
				ExportedFile = info.GetValue("ExportedFile", typeof(string)) as string;
			}

			base.AfterSerializeConstructor(info,typeof(SpvExportVideoEvent));
		}
			
		#endregion

		#endregion Constructors

		#region Public Properties



		[FxProperty(NoUI=true)]
		public string ExportedFile
		{
			get
			{
				 return exportedFile;
			}
			set
			{
				if (exportedFile != value)
				{
					exportedFile = value;
					SetDirty();

					if (ExportedFileChanged != null) 
					{
						ExportedFileChanged(this, EventArgs.Empty);
					}
				}
			}
		}


		/// <summary>
		/// The attribute declares -1 as the value stored as database null, and Save treats any
		/// negative id as having no recording.
		/// </summary>
		[FxProperty(NoUI=true,DBNullValue=-1)]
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

					if (LocalRecordingEventChanged != null) 
					{
						LocalRecordingEventChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		#endregion Public Properties

	
		#region FxObject Members

		public override void Save(bool checkVersion)
		{
			string descr = ClassInfo.FxClassAttribute.ClassDescription;
			string unitName = "unknown";
			string cameraName = "unknown";
			// For id -1, no lookup is made and both names stay "unknown". An id of 0 still
			// triggers the lookup.
			if (this.localRecordingEvent >= 0)
			{
				FxReference eventRef = new FxReference(typeof(SpvLocalRecordingEvent), localRecordingEvent);
				if (eventRef != null)
				{
					SpvLocalRecordingEvent rl = eventRef.GetFullObject() as SpvLocalRecordingEvent;
					// If the event cannot be loaded, or it lacks a unit or camera, both names fall
					// back to "unknown".
					if (rl != null && rl.Unit != null && rl.Camera != null)
					{
						unitName = rl.Unit.GetDBObject().Name;
						cameraName = rl.Camera.GetDBObject().Name;
					}
				}
			}
			// The user, unit and camera names fill the class description's placeholders in that
			// order. The description is set before base.Save so it is part of the saved record.
			Description = FxFramework.Framework.Translator.GetLocalizedString(descr,new object[3]{this.UserName,unitName,cameraName});

			base.Save(checkVersion);
		}
			
		#endregion FxObject Members

		#region FxPropertyMap Members

		public override object GetPropertyValue(string property, ref bool find)
		{

			// find starts true and is cleared only for names this class does not handle.
			find = true;
			object value = null;
			switch (property)
			{
				case "ExportedFile":
					value = this.ExportedFile;
					break;
				case "LocalRecordingEvent":
					value = this.LocalRecordingEvent;
					break;
				default:
					find = false;
					break;
			}

			if (!find)
			{
				value = base.GetPropertyValue(property,ref find);
			}

			return value;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			switch (property)
			{
				case "ExportedFile":
					// The casts throw if the value has the wrong type. For example, a boxed long
					// cannot be unboxed to int. A null is accepted for the string.
					this.ExportedFile = (string) value;
					break;
				case "LocalRecordingEvent":
					this.LocalRecordingEvent = (int) value;
					break;
				default:
					find = false;
					break;
			}

			if (!find)
			{
				find = base.SetPropertyValue(property,value);
			}

			return find;
		}

		#endregion FxPropertyMap Members
		
	}
}
