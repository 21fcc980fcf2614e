/*
 * Holds a camera event for a local recording, stored in table "LocalRecordingEvents", and adds
 * start and end times, a patrol reference, an identifier string and a video file to its
 * SpvCameraEvent base. Values move three ways: binary serialization through GetObjectData and the
 * matching constructor, the string-keyed GetPropertyValue/SetPropertyValue pair that passes
 * unknown names to the base, and the property setters. The setters for the two times, Patrol and
 * EventIdentify call SetDirty when the value changes. LocalRecording and DownloadRemoteFile both
 * read and write the inherited State, so setting one overwrites the other.
 */
namespace CymeNix.Supervisor.Events
{
	using System;
	using System.Data;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization;
	using CymeNix.Framework;
	using CymeNix.Supervisor.Video;
	using CymeNix.Supervisor.Monitors;
	using CymeNix.Supervisor.Patrol;

	[Serializable, FxClass(TableName = "LocalRecordingEvents")]
	public class SpvLocalRecordingEvent : SpvCameraEvent
	{
		/// <summary>
		/// This class's GetObjectData does not write this field, and SetDirty is not called when it
		/// changes.
		/// </summary>
		private FxFile videoFile;
        private DateTime startTime;
        private event EventHandler startTimeChangedEvent;
        private DateTime endTime;
        private event EventHandler endTimeChangedEvent;
        private FxReference patrol;
        private string eventIdentify;
		
		#region Propiedades Serializacion
		/// <summary>
		/// The keys written here must match the ones the serialization constructor reads, and the
		/// base values go first.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("StartTime", this.StartTime, typeof(DateTime));
			info.AddValue("EndTime", this.EndTime, typeof(DateTime));
			info.AddValue("Patrol", this.Patrol, typeof(FxReference));
			info.AddValue("EventIdentify", this.EventIdentify, typeof(string));
		}

		/// <summary>
		/// The values are read back through the property setters, so each one that differs from the
		/// default calls SetDirty. AfterSerializeConstructor runs even when info is null.
		/// </summary>
		public SpvLocalRecordingEvent(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				this.StartTime = (DateTime)info.GetValue("StartTime", typeof(DateTime));	
				this.EndTime = (DateTime)info.GetValue("EndTime", typeof(DateTime));
				// The "as" cast gives null when the stored value is null or is not an FxReference.
				this.Patrol = info.GetValue("Patrol", typeof(FxReference)) as FxReference;
				this.EventIdentify = info.GetValue("EventIdentify", typeof(string)) as string;
			}

			base.AfterSerializeConstructor(info, typeof(SpvLocalRecordingEvent));
		}

		#endregion

		public SpvLocalRecordingEvent() : base()
		{
		}

		/// <summary>
		/// Valores de State: 1 grabación local, 2 fichero de vídeo remoto descargado (procesado por la ronda)
		/// </summary>
		public enum States
		{
			/// <summary>
			/// This is the value that DownloadRemoteFile writes into State.
			/// </summary>
			Processed = 2
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool LocalRecording
		{
			// This is true only when State is 1. Setting it to false writes 0 whatever State was,
			// so with State 2, LocalRecording = false also clears DownloadRemoteFile.
			get { return this.State == 1; }
			set { this.State = (value) ? 1 : 0; }
		}

		[FxProperty(NoUI = true, NoDB = true)]
		public bool DownloadRemoteFile
		{
			// This is true only when State is 2. Setting it to true replaces a State of 1, so
			// LocalRecording turns false.
			get { return this.State == 2; }
			set { this.State = (value) ? 2 : 0; }
		}

		[FxProperty(NoDB = true, NoUI = true, Cloned = true, FileType = FxFileType.VideoFile, FileExtension = "mpg")]
		public FxFile VideoFile
		{
			get { return this.videoFile; }
			set
			{
				// Unlike the other setters, this one does not call SetDirty.
				if (this.videoFile != value)
				{
					this.videoFile = value;
				}
			}
		}

		#region StartTime

		[FxProperty(IsEventDateProperty = true)]
		public DateTime StartTime
		{
			get { return this.startTime; }
			set
			{
				// SetDirty is called and the event is raised only on a real change, so assigning
				// the same time twice does nothing the second time.
				if (this.startTime != value)
				{
					this.startTime = value;
					this.SetDirty();
					// The field stays null until a handler subscribes, so the check avoids a
					// NullReferenceException.
					if (this.startTimeChangedEvent != null)
					{
						this.startTimeChangedEvent(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler StartTimeChanged
		{
			// Synchronized makes the accessor lock the instance, so handlers added from several
			// threads are not lost. Raising the event in the setter does not take that lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.startTimeChangedEvent += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.startTimeChangedEvent -= value;
			}
		}
		#endregion

		#region EndTime

		public DateTime EndTime
		{
			get { return this.endTime; }
			set
			{
				if (this.endTime != value)
				{
					this.endTime = value;
					this.SetDirty();
					if (this.endTimeChangedEvent != null)
					{
						this.endTimeChangedEvent(this, EventArgs.Empty);
					}
				}
			}
		}

		public event EventHandler EndTimeChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.endTimeChangedEvent += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.endTimeChangedEvent -= value;
			}
		}
		#endregion

        [FxProperty(ReferencedClass = typeof(SpvPatrol), NoUI = true, DBNullValue = -1)]
        public FxReference Patrol
        {
            get { return this.patrol; }
            set
            {
                // Object.Equals treats two nulls as equal and uses FxReference's own Equals
                // otherwise, so an equal reference does not mark the object dirty.
                if (!Object.Equals(this.patrol, value))
                {
                    this.patrol = value;
                    this.SetDirty();
                }
            }
        }

        [FxProperty(NoUI = true)]
        public string EventIdentify
        {
            get { return this.eventIdentify; }
            set
            {
                if (this.eventIdentify != value)
                {
                    this.eventIdentify = value;
                    this.SetDirty();
                }
            }
        }

        /// <summary>
        /// Unit must resolve to a database object, because its Name is read with no null check. The
        /// class description is passed to the translator along with the user name and the unit
        /// name.
        /// </summary>
        public void DefaultDescription()
        {
            FxDBObject unit = this.Unit.GetDBObject();
            this.Description = FxFramework.Framework.Translator.GetLocalizedString(this.ClassInfo.FxClassAttribute.ClassDescription, this.UserName, unit.Name);
        }

		#region Save
		public override void Save(bool checkVersion)
		{
			base.Save(checkVersion);
		}
		#endregion

		#region GetPropertyValue

		public override object GetPropertyValue(string property, ref bool find)
		{
			// find starts as true and only the default branch clears it, which hands the name on
			// to the base class.
			find = true;
			object obj = null;

			switch (property)
			{
				case "StartTime":
					obj = this.StartTime;
					break;
				case "EndTime":
					obj = this.EndTime;
					break;
				case "VideoFile":
					obj = this.VideoFile;
					break;
				case "Patrol":
					obj = this.Patrol;
					break;
				case "EventIdentify":
					obj = this.EventIdentify;
					break;
				default:
					find = false;
					break;
			}

			// When the name is not one of the five handled here, the base sets find itself, so the
			// caller can tell an unknown property from a null value.
			if (!find) obj = base.GetPropertyValue(property, ref find);

			return obj;
		}

		#endregion

		#region SetPropertyValue
		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			switch (property)
			{
				case "StartTime":
					// Unboxing throws InvalidCastException for a value of another type and
					// NullReferenceException for null.
					this.StartTime = (DateTime)value;
					break;
				case "EndTime":
					this.EndTime = (DateTime)value;
					break;
				case "VideoFile":
					this.VideoFile = (FxFile)value;
					break;
				case "Patrol":
					this.Patrol = (FxReference)value;
					break;
				case "EventIdentify":
					this.EventIdentify = (string)value;
					break;
				default:
					find = false;
					break;
			}

			// The result is true only when this class or a base class accepted the name.
			if (!find) find = base.SetPropertyValue(property, value);

			return find;
		}
		#endregion
	}
}
