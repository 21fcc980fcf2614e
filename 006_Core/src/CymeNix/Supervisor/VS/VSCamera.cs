/*
 * Persists per-camera recording and signal data for a supervised video unit on top of SpvCamera,
 * and turns it into diagnostics, health checks and live-stream requests. The ten extra values
 * travel three ways that must stay in step: binary serialization (GetObjectData and the
 * serialization constructor), name-based access (GetPropertyValue and SetPropertyValue), and the
 * property setters, which call SetDirty only on a real change. Recording health is judged from
 * LastRecImage and RecentRecImage. Dates in year 2000 or earlier count as unset, and the owning
 * VSUnit's LastCamerasInfoUpload is used as the reference time when it is set. Video and monitor
 * methods resolve the unit's connection or address again on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using CymeNix.Framework;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.Video;
using CymeNix.Supervisor.VS.Xml;

namespace CymeNix.Supervisor.VS
{
	[Serializable]
	[FxClass(TableName = "VSCameras")]
	public class VSCamera: SpvCamera
	{
		/// <summary>
		/// Backing fields for the persisted properties below; in the shown code they are written
		/// only through those setters, so every change passes through SetDirty.
		/// </summary>
		private int deleteAfter;
		private int recPeriod;
		private VSBool liveVideo;
		private VSRecTypeRange recType;
		private VSCameraTypeRange cameraType;
		private int signalLevel;
		private bool validSignal;
		private DateTime lastRecImage;
		private DateTime recentRecImage;
		private VSRecordingState recordingState;

		/// <summary>
		/// Adds this class's ten values after the base data; the key strings must match those read
		/// in the serialization constructor, since SerializationInfo.GetValue throws when a name is
		/// missing.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);

			info.AddValue("DeleteAfter", this.DeleteAfter, typeof(int));
			info.AddValue("RecPeriod", this.RecPeriod, typeof(int));
			info.AddValue("LiveVideo", this.LiveVideo, typeof(VSBool));
			info.AddValue("RecType", this.RecType, typeof(VSRecTypeRange));
			info.AddValue("CameraType", this.CameraType, typeof(VSCameraTypeRange));
			info.AddValue("SignalLevel", this.SignalLevel, typeof(int));
			info.AddValue("ValidSignal", this.ValidSignal, typeof(bool));
			info.AddValue("LastRecImage", this.LastRecImage, typeof(DateTime));
			info.AddValue("RecentRecImage", this.RecentRecImage, typeof(DateTime));
			info.AddValue("RecordingState", this.RecordingState, typeof(VSRecordingState));
		}

		/// <summary>
		/// Rebuilds the camera from serialized data: the base constructor runs first, then each
		/// value is read under the same key GetObjectData wrote and assigned through its property
		/// setter.
		/// </summary>
		public VSCamera(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				this.DeleteAfter = (int)info.GetValue("DeleteAfter", typeof(int));
				this.RecPeriod = (int)info.GetValue("RecPeriod", typeof(int));
				
				this.LiveVideo = (VSBool)info.GetValue("LiveVideo", typeof(VSBool));
				this.RecType = (VSRecTypeRange)info.GetValue("RecType", typeof(VSRecTypeRange));
				this.CameraType = (VSCameraTypeRange)info.GetValue("CameraType", typeof(VSCameraTypeRange));
				this.SignalLevel = (int)info.GetValue("SignalLevel", typeof(int));
				this.ValidSignal = (bool)info.GetValue("ValidSignal", typeof(bool));
				this.LastRecImage = (DateTime)info.GetValue("LastRecImage", typeof(DateTime));
				this.RecentRecImage = (DateTime)info.GetValue("RecentRecImage", typeof(DateTime));
				this.RecordingState = (VSRecordingState)info.GetValue("RecordingState", typeof(VSRecordingState));
			}
			
			// Runs even when info is null, after all values are restored, and passes this concrete
			// type to the base hook.
			this.AfterSerializeConstructor(info, typeof(VSCamera));
		}

		/// <summary>
		/// Initializes a new instance of <code>VSCamera</code>
		/// </summary>
		public VSCamera() 
		{
		}
		
		/// <summary>
		/// Builds one HTML table row for a diagnostics report and adds to files each image to copy,
		/// keyed by its current path with its destination under imgFolder as the value. Every row
		/// has the name cell plus eight more cells. The unloaded branch's eight dashes and the
		/// loaded branch's cells (state, reference image, two image-and-time pairs, days, hours)
		/// keep the columns aligned, so a change to one branch needs the same cell count in the
		/// other.
		/// </summary>
		public override string GetDiagnosticRowHtml(string imgFolder, ref Dictionary<string, string> files)
		{
			SpvRecCameraImage rci = null;
			if (this.RecCameraImage != null)
				rci = this.RecCameraImage.GetObject() as SpvRecCameraImage;

			// Relative folder used in img src attributes: only the last segment of imgFolder is
			// kept, so with imgFolder C:\report\img a file is copied to C:\report\img\a.jpg but
			// linked as .\img\a.jpg, which resolves when the HTML sits in C:\report.
			string folder = Path.Combine(".", Path.GetFileName(imgFolder));
			string lblTime = FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxEventDateLabel") + ": ";
			
			string ret = "<tr align=\"center\" valign=\"middle\">";

			ret += "  <td>" + Name + "</td>";
			
            if (this.State == FxObjectState.Unload)
            {
                for (int i = 0; i < 8; i++)
                {
                    ret += "  <td> - </td>";
                }
            }
            else
            {
                // Any state other than NoRecording or Recording, such as Unknown, shows as
                // UNKNOWN.
                ret += "  <td> " + (this.RecordingState == VSRecordingState.NoRecording ? "NO REC" : (this.RecordingState == VSRecordingState.Recording ? "REC" : "UNKNOWN")) + " </td>";
                string url;
                if (this.RefImageFile != null && File.Exists(this.RefImageFile.FileName))
                {
                    url = Path.Combine(imgFolder, Path.GetFileName(this.RefImageFile.FileName));
                    // Dictionary.Add throws if the same source path is already a key, so a
                    // dictionary shared across rows must not receive one file twice.
                    files.Add(this.RefImageFile.FileName, url);
                    url = Path.Combine(folder, Path.GetFileName(this.RefImageFile.FileName));
                    ret += "  <td><img src=\"" + url + "\"></img> </td>";
                }
                else
                {
                    ret += "  <td> - </td>";
                }

                // Without a recorded-image object, all four image and time cells become dashes.
                if (rci != null)
                {
                    if (rci.RecordedImage1 != null && File.Exists(rci.RecordedImage1.FileName))
                    {
                        url = Path.Combine(imgFolder, Path.GetFileName(rci.RecordedImage1.FileName));
                        files.Add(rci.RecordedImage1.FileName, url);
                        url = Path.Combine(folder, Path.GetFileName(rci.RecordedImage1.FileName));
                        ret += "  <td><img src=\"" + url + "\"></img> </td>";
                        ret += "  <td>" + lblTime + rci.RecImage1Time.ToString() + "</td>";
                    }
                    else
                    {
                        ret += "  <td> - </td>";
                        ret += "  <td> - </td>";
                    }

                    if (rci.RecordedImage2 != null && File.Exists(rci.RecordedImage2.FileName))
                    {
                        url = Path.Combine(imgFolder, Path.GetFileName(rci.RecordedImage2.FileName));
                        files.Add(rci.RecordedImage2.FileName, url);
                        url = Path.Combine(folder, Path.GetFileName(rci.RecordedImage2.FileName));
                        ret += "  <td><img src=\"" + url + "\"></img> </td>";
                        ret += "  <td>" + lblTime + rci.RecImage2Time.ToString() + "</td>";
                    }
                    else
                    {
                        ret += "  <td> - </td>";
                        ret += "  <td> - </td>";
                    }
                }
                else
                {
                    ret += "  <td> - </td>";
                    ret += "  <td> - </td>";
                    ret += "  <td> - </td>";
                    ret += "  <td> - </td>";
                }

                // Days since LastRecImage, formatted 00.00, so 3.5 days prints as 03.50; a year of
                // 2000 or earlier, including the default DateTime, counts as unset.
                TimeSpan elapsedt = DateTime.Now - this.LastRecImage;
                if (this.LastRecImage.Year > 2000)
                {
                    ret += "  <td> " + elapsedt.TotalDays.ToString("00.00") + " </td>";
                }
                else
                {
                    ret += "  <td> - </td>";
                }

                // Hours since RecentRecImage are measured up to the unit's last camera info upload
                // when that date is set, otherwise up to now; an upload at 10:00 and a recent
                // image at 07:30 give 02.50.
                if (this.RecentRecImage.Year > 2000)
                {
                    VSUnit u = (VSUnit)this.Unit.GetFullObject();
                    if (u != null && u.LastCamerasInfoUpload.Year > 2000)
                        elapsedt = u.LastCamerasInfoUpload - this.RecentRecImage;
                    else
                        elapsedt = DateTime.Now - this.RecentRecImage;
                    ret += "  <td> " + elapsedt.TotalHours.ToString("00.00") + " </td>";
                }
                else
                {
                    ret += "  <td> - </td>";
                }
            }

			ret += "</tr>";

			return ret;
		}

        /// <summary>
        /// Returns true only when hours is positive, the camera is loaded, its state is not
        /// NoRecording (Unknown still counts), RecentRecImage is set and at least hours have passed
        /// since it. Elapsed time runs to the unit's LastCamerasInfoUpload when that is set, else
        /// to now. With hours 24, an upload at 12:00 and a recent image 25 hours before it, the
        /// result is true.
        /// </summary>
        public bool CameraManyTimeNoRec(int hours)
        {
            bool ret = false;
            if (hours > 0)
            {
                if (this.State != FxObjectState.Unload && this.RecordingState != VSRecordingState.NoRecording)	// No cota como error si no está grabando
                {
                    if (this.RecentRecImage.Year > 2000)
                    {
                        TimeSpan elapsedTime = DateTime.Now - this.RecentRecImage;
                        VSUnit u = (VSUnit)this.Unit.GetFullObject();
                        if (u != null && u.LastCamerasInfoUpload.Year > 2000)
                            elapsedTime = u.LastCamerasInfoUpload - this.RecentRecImage;
                        if (elapsedTime.TotalHours >= hours)
                        {
                            // Ha pasado el tiempo --> fuera!!!
                            ret = true;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Three-way result: -1 when the camera is unloaded or NoRecording, so it is not judged. It
        /// is 1 when days is positive, LastRecImage is set and fewer than days have passed since
        /// it. It is 0 otherwise, including when days is zero or negative or LastRecImage is unset.
        /// With days 30 and LastRecImage 10 days ago, the result is 1.
        /// </summary>
        public int CameraNoEnoughRecDays(int days)
        {
            int ret = -1;
            if (this.State != FxObjectState.Unload && this.RecordingState != VSRecordingState.NoRecording)	// No cota como error si no está grabando
            {
                ret = 0;
                if (days > 0)
                {
                    if (this.LastRecImage.Year > 2000)
                    {
                        TimeSpan elapsedTime = DateTime.Now - this.LastRecImage;
                        if (elapsedTime.TotalDays < days)
                        {
                            // No tiene suficiente imagenes --> fuera!
                            ret = 1;
                        }
                    }
                }
            }
            return ret;
        }

		/// <summary>
		/// Each setter below compares first and calls SetDirty only when the value really changes,
		/// so assigning the current value does not mark the object dirty.
		/// </summary>
		[FxProperty(Length  = 50)]
		public int DeleteAfter
		{
			get {return this.deleteAfter;}
			set 
			{
				if(this.deleteAfter != value)
				{
					this.deleteAfter = value;
					this.SetDirty();
				}
			}
		}
		
		[FxProperty(Length  = 50)]
		public int RecPeriod
		{
			get {return this.recPeriod;}
			set 
			{
				if(this.recPeriod != value )
				{
					this.recPeriod = value;
					this.SetDirty();
				}
			}
		}

		[FxProperty(NoUI = true)]
		public VSBool LiveVideo
		{
			get {return this.liveVideo;}
			set 
			{
				if(this.liveVideo != value )
				{
					this.liveVideo = value;
					this.SetDirty();
				}
			}
		}

		[FxProperty(NoUI = true)]
		public VSRecTypeRange RecType
		{
			get {return this.recType;}
			set 
			{
				if(this.recType != value )
				{
					this.recType = value;
					this.SetDirty();
				}
			}
		}

		[FxProperty(NoUI = true)]
		public VSCameraTypeRange CameraType
		{
			get {return this.cameraType;}
			set 
			{
				if(this.cameraType != value )
				{
					this.cameraType = value;
					this.SetDirty();
				}
			}
		}

		[FxProperty(DBNullValue = 0)]
		public int SignalLevel
		{
			get {return this.signalLevel;}
			set 
			{
				if(this.signalLevel != value )
				{
					this.signalLevel = value;
					this.SetDirty();
				}
			}
		}

		[FxProperty(DBNullValue = false)]
		public bool ValidSignal
		{
			get {return this.validSignal;}
			set 
			{
				if(this.validSignal != value )
				{
					this.validSignal = value;
					this.SetDirty();
				}
			}
		}

		public DateTime LastRecImage
		{
			get {return this.lastRecImage;}
			set 
			{
				if(this.lastRecImage != value)
				{
					this.lastRecImage = value;
					this.SetDirty();
				}
			}
		}

		public DateTime RecentRecImage
		{
			get { return this.recentRecImage; }
			set
			{
				if (this.recentRecImage != value)
				{
					this.recentRecImage = value;
					this.SetDirty();
				}
			}
		}

		[FxProperty(NoUI = true, DBNullValue = VSRecordingState.Unknown)]
		public VSRecordingState RecordingState
		{
			get { return this.recordingState; }
			set
			{
				if (this.recordingState != value)
				{
					this.recordingState = value;
					this.SetDirty();
				}
			}
		}

        /// <summary>
        /// Overridden only to attach the attribute; reading and writing pass straight through to
        /// the base property.
        /// </summary>
        [FxProperty(NoUI = true, Sort = true)]
        public override int IdInUnit
        {
            get
            {
                return base.IdInUnit;
            }
            set
            {
                base.IdInUnit = value;
            }
        }

        /// <summary>
        /// Synchronous form: starts the live stream request on the unit's connection and calls End
        /// on it at once, so the result comes from EndGetLiveVideoStream. Throws FxException with
        /// the not-connected key when the framework has no connection for this unit.
        /// </summary>
        public override ISpvVideoStream GetVideoStream()
        {
            SpvClientConnection unitConnection = ((SpvClient)FxFramework.Framework).GetUnitConnection(this.Unit);
            if (unitConnection != null)
            {
                IAsyncResult iar = unitConnection.BeginGetLiveVideoStream(this, null, null);

                return unitConnection.EndGetLiveVideoStream(iar);
            }
            else
                throw new FxException("!strExceptionNotConnected");
        }

        /// <summary>
        /// Asynchronous start: callback and asyncState go unchanged to the connection, and the
        /// returned IAsyncResult must be handed to EndGetVideoStream.
        /// </summary>
        public override IAsyncResult BeginGetVideoStream(AsyncCallback callback, object asyncState)
        {
            SpvClientConnection unitConnection = ((SpvClient)FxFramework.Framework).GetUnitConnection(this.Unit);
            if (unitConnection != null)
            {
                IAsyncResult iar = unitConnection.BeginGetLiveVideoStream(this, callback, asyncState);
                return iar;
            }
            else
                throw new FxException("!strExceptionNotConnected");

        }

        public override ISpvVideoStream EndGetVideoStream(IAsyncResult result)
        {
            // The connection is looked up again here, so the unit must still have a connection at
            // End time, or FxException is thrown even though the request was started.
            SpvClientConnection unitConnection = ((SpvClient)FxFramework.Framework).GetUnitConnection(this.Unit);
            ISpvVideoStream ret = null;
            if (unitConnection != null)
            {
                ret = unitConnection.EndGetLiveVideoStream(result);
            }
            else
                throw new FxException("!strExceptionNotConnected");

            return ret;
        }

        /// <summary>
        /// Builds a query string that points a monitor at this camera: host and port from the
        /// unit's primary address, the camera's IdInUnit, the lowercased PasswordType name as user
        /// and the unit's remote password.
        /// </summary>
        public override string GetMonitorString(int index, bool usedTochangeCamera)
        {
            string ret = string.Empty;

            VSUnit u = (VSUnit)this.Unit.GetFullObject();

			SpvConnectionAddress ca = (SpvConnectionAddress)u.PrimaryAddress.GetFullObject();

			string cad = ca.UnitAddress;
			short port;

			int i = cad.IndexOf(':');

			if (i != -1)
			{
				port = short.Parse(cad.Substring(i + 1));
				cad = cad.Substring(0, i);
			}
			else
				port = u.HttpPort;

			// Changing a camera passes index as its own key with plain names. Otherwise every key
			// carries the index as a suffix, so index 2 yields ip_2=...&http_port_2=... and
			// several cameras can share one string.
			if (usedTochangeCamera)
			{
				ret = "index=" + index.ToString()
					+ "&ip=" + cad
					+ "&http_port=" + port.ToString()
					+ "&camera=" + this.IdInUnit.ToString()
					+ "&user=" + u.PasswordType.ToString().ToLower()
					+ "&passwd=" + u.GetRemotePassword();				
			}
			else
			{
				ret = "ip_" + index + "=" + cad
						+ "&http_port_" + index + "=" + port.ToString()
						+ "&camera_" + index + "=" + this.IdInUnit.ToString()
						+ "&user_" + index + "=" + u.PasswordType.ToString().ToLower()
						+ "&passwd_" + index + "=" + u.GetRemotePassword();
			}

            return ret;
        }

        /// <summary>
        /// Returns this class's ten values by property name and sets find to true; for unknown
        /// names the base decides both find and the result.
        /// </summary>
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object ret = null;

            switch(property)
            {
                case "CameraType":
                    ret = this.CameraType;
                    break;
                case "DeleteAfter":
                    ret = this.DeleteAfter;
                    break;
                case "LiveVideo":
                    ret = this.LiveVideo;
                    break;
                case "RecPeriod":
                    ret = this.RecPeriod;
                    break;
                case "RecType":
                    ret = this.RecType;
                    break;
                case "SignalLevel":
                    ret = this.SignalLevel;
                    break;
                case "ValidSignal":
                    ret = this.ValidSignal;
                    break;
                case "LastRecImage":
                    ret = this.LastRecImage;
                    break;
                case "RecentRecImage":
                    ret = this.RecentRecImage;
                    break;
                case "RecordingState":
                    ret = this.RecordingState;
                    break;
                default:
                    find = false;
                    break;
            }

            if( !find )
                ret = base.GetPropertyValue(property, ref find);

            return ret;
        }

        /// <summary>
        /// Sets one of this class's values by name through its property setter, so SetDirty still
        /// applies. Value must already have the exact type, or the unboxing casts throw. Unknown
        /// names go to the base, and its result is returned.
        /// </summary>
        public override bool SetPropertyValue(string property, object value)
        {
            bool ret = true;

            switch(property)
            {
                case "CameraType":
                    this.CameraType = (VSCameraTypeRange) value;
                    break;
                case "DeleteAfter":
                    this.DeleteAfter = (int)value;
                    break;
                case "LiveVideo":
                    this.LiveVideo = (VSBool)value;
                    break;
                case "RecPeriod":
                    this.RecPeriod = (int)value;
                    break;
                case "RecType":
                    this.RecType = (VSRecTypeRange)value;
                    break;
                case "SignalLevel":
                    this.SignalLevel = (int) value;
                    break;
                case "ValidSignal":
                    this.ValidSignal = (bool) value;
                    break;
                case "LastRecImage":
                    this.LastRecImage = (DateTime) value;
                    break;
                case "RecentRecImage":
                    this.RecentRecImage = (DateTime)value;
                    break;
                case "RecordingState":
                    this.RecordingState = (VSRecordingState)value;
                    break;
                default:
                    ret = false;
                    break;
            }

            if( !ret )
                ret = base.SetPropertyValue(property, value);

            return ret;
        }

    }
};
