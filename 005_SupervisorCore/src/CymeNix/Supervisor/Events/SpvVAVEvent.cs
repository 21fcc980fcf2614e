/*
 * Camera event recorded for VAV input and stored in the VAVEvents table. It adds the VAV time and
 * input text, a processing time, serial, unit and camera names, an error text and an
 * images-removed flag. Most setters compare, store, call SetDirty and raise a matching Changed
 * event, but SerialNumber, UnitName, CameraName and ImagesRemoved raise none. Processed has no
 * column of its own and only views the object State. Save fills in a localized Description when
 * none is set, and names not handled here fall back to the base class.
 */
using System;
using System.Data;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;
 
namespace CymeNix.Supervisor.Events
{
	#region SpvVAVEvent
	[Serializable]
	[FxClass (TableName="VAVEvents")]
	public class SpvVAVEvent : SpvCameraEvent
	{
		#region private variables

		private DateTime		vavTime;
		/// <summary>
		/// ProcessingTime starts at DateTime.MinValue, vavInput and errorDescription start as null,
		/// and the three name strings start empty.
		/// </summary>
		private DateTime		processingTime = DateTime.MinValue;
		private string			vavInput;
		private string			serialNumber = string.Empty;
		private string			unitName = string.Empty;
		private string			cameraName = string.Empty;
		private string			errorDescription;
		private bool			imagesRemoved;

		#endregion

		#region Serialization

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue ("VAVTime", VAVTime, typeof (DateTime));
			info.AddValue ("VAVInput", VAVInput, typeof (string));
			info.AddValue ("ProcessingTime", ProcessingTime, typeof (DateTime));
			info.AddValue ("SerialNumber", SerialNumber, typeof (string));
			info.AddValue ("UnitName", UnitName, typeof (string));
			info.AddValue ("CameraName", CameraName, typeof (string));
			info.AddValue ("ErrorDescription", ErrorDescription, typeof (string));
			info.AddValue ("ImagesRemoved", ImagesRemoved, typeof (bool));
		}


		/// <summary>
		/// The keys read here must match those written in GetObjectData, and GetValue throws when a
		/// key is missing. Each assignment goes through its setter, so SetDirty and any Changed
		/// handlers run during deserialization.
		/// </summary>
		public SpvVAVEvent (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context)
		{
			// Serialization begin
			if (info != null)
			{
				VAVTime = (DateTime) info.GetValue ("VAVTime", typeof (DateTime));
				VAVInput = info.GetValue ("VAVInput", typeof (string)) as string;
				ProcessingTime = (DateTime)info.GetValue ("ProcessingTime", typeof (DateTime));
				SerialNumber = info.GetValue ("SerialNumber", typeof (string)) as string;
				UnitName = info.GetValue ("UnitName", typeof (string)) as string;
				CameraName = info.GetValue ("CameraName", typeof (string)) as string;
                ErrorDescription = info.GetValue("ErrorDescription", typeof(string)) as string;
                ImagesRemoved = (bool)info.GetValue("ImagesRemoved", typeof(bool));
			}
			// Serialization end

			AfterSerializeConstructor (info, typeof (SpvVAVEvent));
		}

		#endregion

        public SpvVAVEvent() : base(){}

		#region Properties

        [FxProperty (NoUI = true, IsEventDateProperty = true)]
        public DateTime VAVTime
		{
			get {return vavTime;}
			set
			{
				if (vavTime != value)
				{
					vavTime = value;

                    SetDirty();

					if (VAVTimeChanged != null)
                        VAVTimeChanged(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler VAVTimeChanged;

		[FxProperty (NoUI = true)]
		public string VAVInput
		{
			get {return vavInput;}
			set
			{
				if (vavInput != value)
				{
					vavInput = value;
					SetDirty ();

					if (VAVInputChanged != null)
						VAVInputChanged (this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler VAVInputChanged;

		[FxProperty (NoUI = true)]
		public DateTime ProcessingTime
		{
			get {return processingTime;}
			set
			{
				if (processingTime != value)
				{
					processingTime = value;
					SetDirty ();

					if (ProcessingTimeChanged != null)
						ProcessingTimeChanged (this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler		ProcessingTimeChanged;

		/// <summary>
		/// Processed is not persisted (NoDB). Reading returns true only when State is
		/// PersistentState, so any other state reads as false. Writing true sets PersistentState,
		/// and writing false always overwrites the current state with Saved.
		/// </summary>
		[FxProperty (NoUI = true, NoDB = true)]
		public bool Processed
		{
			get
			{
				if (State == FxObjectState.PersistentState)
					return true;

				return false;
			}
			set
			{
				if (value == true)
					State = FxObjectState.PersistentState;
				else
					State = FxObjectState.Saved;
			}
		}

		[FxProperty (NoUI = true)]
		public string SerialNumber
		{
			get
			{
				return serialNumber;
			}
			set
			{
				// Unlike VAVTime, this setter calls SetDirty before the new value is stored, and
				// the property has no change event.
				if (serialNumber != value)
				{
					SetDirty ();
					serialNumber = value;
				}
			}
		}

		[FxProperty (NoUI = true)]
		public string UnitName
		{
			get
			{
				return unitName;
			}
			set
			{
				if (unitName != value)
				{
					SetDirty ();
					unitName = value;
				}
			}
		}

		[FxProperty (NoUI = true)]
		public string CameraName
		{
			get
			{
				return cameraName;
			}
			set
			{
				if (cameraName != value)
				{
					SetDirty ();
					cameraName = value;
				}
			}
		}

		public event EventHandler		ErrorDescriptionChanged;

		/// <summary>
		/// Length 500 is declared for the column, but the setter itself neither trims nor checks
		/// the length.
		/// </summary>
		[FxProperty (NoUI = true, Length = 500)]
		public string ErrorDescription
		{
			get {return errorDescription;}
			set
			{
				if (errorDescription != value)
				{
					errorDescription = value;
					SetDirty ();

					if (ErrorDescriptionChanged != null)
						ErrorDescriptionChanged (this, EventArgs.Empty);
				}
			}
		}

		[FxProperty (NoUI = true)]
		public bool ImagesRemoved
		{
			get {return imagesRemoved;}
			set
			{
				if (imagesRemoved != value)
				{
					imagesRemoved = value;
					SetDirty ();
				}
			}
		}
		#endregion

		/// <summary>
		/// A null or empty Description is replaced with the localized class description before the
		/// base save runs, so the base save sees a non-empty description. A description that is
		/// already set is kept.
		/// </summary>
		public override void Save (bool checkVersion)
		{
			if (Description == null || Description == string.Empty)
				Description = FxFramework.Framework.Translator.GetLocalizedString ("!strClassSpvVAVEventClassDescription");
			
			base.Save (checkVersion);
		}

		#region FxPropertySupport
		/// <summary>
		/// Processed can be read by name here even though it has no column. Names not matched
		/// below, including Camera, go to the base class.
		/// </summary>
		public override object GetPropertyValue (string property, ref bool find)
		{
			find = true;
			object	v = null;

			switch (property)
			{
				case "VAVTime":
					v = VAVTime;
				break;

				case "VAVInput":
					v = VAVInput;
				break;

				case "CameraName":
					v = CameraName;
				break;

                case "ErrorDescription":
                    v = ErrorDescription;
                    break;

                case "ImagesRemoved":
                    v = ImagesRemoved;
                    break;

                case "Processed":
                    v = Processed;
                    break;

                case "ProcessingTime":
                    v = ProcessingTime;
                    break;

                case "SerialNumber":
                    v = SerialNumber;
                    break;

                case "UnitName":
                    v = UnitName;
                    break;

				default:
					find = false;
				break;
			}

			if (find == false)
				v = base.GetPropertyValue (property, ref find);

			return v;
		}

		/// <summary>
		/// Returns true when this class or a base class accepted the name. The casts unbox
		/// directly, so null for VAVTime, ProcessingTime, ImagesRemoved or Processed throws
		/// NullReferenceException. A value of the wrong type throws InvalidCastException.
		/// </summary>
		public override bool SetPropertyValue (string property, object value)
		{
			bool	finded = true;


			switch (property)
			{
				case "VAVTime":
                    VAVTime = (DateTime)value;
				break;

				case "VAVInput":
					VAVInput = (string) value;
				break;

				case "CameraName":
					CameraName = (string) value;
				break;

                case "ErrorDescription":
                    ErrorDescription = (string)value;
                    break;

                case "ImagesRemoved":
                    ImagesRemoved = (bool)value;
                    break;

                case "Processed":
                    Processed = (bool)value;
                    break;

                case "ProcessingTime":
                    ProcessingTime = (DateTime)value;
                    break;

                case "SerialNumber":
                    SerialNumber = (string)value;
                    break;

                case "UnitName":
                    UnitName = (string)value;
                    break;

				default:
					finded = false;
				break;
			}

			if (finded == false)
				finded = base.SetPropertyValue (property, value);
	

			return finded;
		}
		#endregion
	}
	#endregion
}
