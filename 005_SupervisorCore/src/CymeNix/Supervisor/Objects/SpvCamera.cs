/*
 * Persisted camera record in the Cameras table: owning unit, index within that unit, enabled flag,
 * dome id, reference image and its file, last refresh time, an images-removed flag and a link to a
 * calibration image pair. Each persisted setter compares with the current value and calls SetDirty
 * only on a change; RefImage also raises RefImageChanged afterwards, while RefImageFile only
 * stores its field and ChangeImage only calls SetDirty. The video-stream, diagnostic and
 * monitor-string members return null or an empty string here and are virtual so derived camera
 * types can supply results. DisposeCache releases the held reference image once, and
 * GetPropertyValue and SetPropertyValue expose all nine properties by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Security.Permissions;

using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.Objects
{		
	/// <summary>
	/// Class for representing a camera in the system.
	/// </summary>
	[FxClass(TableName="Cameras", MatrixView= View.List, MatrixCommands=FxMatrixCommands.None)]
	[Serializable()]
	[FxAccessPermissions(FxAccessLevel.User)] 
	[FxAccessPermissions(FxAccessLevel.Administrator, new Type[]{typeof(FxApplicationConfigurationPermission)})] 
	public class SpvCamera : FxDBObject, ISpvVideoStreamGenerator, IInfoProvider, ICacheDisposable
	{
		#region Declarations

		#region Camera information
        FxReference unit;
        int idInUnit;
        bool enabled;
        short domeId;
        // Held image behind RefImage; DisposeCache disposes it and clears the field without going
        // through the setter.
        Image refImage;
        EventHandler refImageChangedEvent;
        FxFile refImageFile;
        int lastRefTime;
        bool imagesRemoved;
        FxReference recCameraImage;
        #endregion

        #region ICacheDisposable Members

        // Set to true by DisposeCache and never reset in this class, so the image can be released
        // only once per instance.
        private bool cacheDisposed = false;

        #endregion

        #endregion

        #region Constructor methods

        #region ISerializable Members

        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Unit", Unit, typeof(FxReference));
            info.AddValue("IdInUnit", IdInUnit, typeof(int));
            info.AddValue("Enabled", Enabled, typeof(bool));
            info.AddValue("DomeId", DomeId, typeof(short));
            // The image goes through the base marshalling helper instead of AddValue and is read
            // back with DeserializeMarshalReferenceType under the same "RefImage" key.
            base.SerializeMarshalReferenceType("RefImage", RefImage, typeof(Image), info);
            info.AddValue("LastRefTime", LastRefTime, typeof(int));
            info.AddValue("ImagesRemoved", ImagesRemoved, typeof(bool));
            info.AddValue("RecCameraImage", RecCameraImage, typeof(FxReference));
        }

        /// <summary>
        /// Initializes a new SpvCamera instance with a serializing info.
        /// </summary>
        /// <param name="info">Serializing info.</param>
        /// <param name="context">Serializing context.</param>
        public SpvCamera(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Values are assigned through the setters, so any value that differs from its field
            // default calls SetDirty; for example, a stored IdInUnit of 3 differs from 0 and marks
            // the object dirty, while 0 does not.
            if (info != null)
            {
                Unit = info.GetValue("Unit", typeof(FxReference)) as FxReference;
                // Unboxing casts need the exact stored type, and GetValue throws a
                // SerializationException if a key is missing, so these keys must match
                // GetObjectData.
                IdInUnit = (int)info.GetValue("IdInUnit", typeof(int));
                Enabled = (bool)info.GetValue("Enabled", typeof(bool));
                DomeId = (short)info.GetValue("DomeId", typeof(short));
                RefImage = DeserializeMarshalReferenceType("RefImage", typeof(Image), info) as Image;
                LastRefTime = (int)info.GetValue("LastRefTime", typeof(int));
                ImagesRemoved = (bool)info.GetValue("ImagesRemoved", typeof(bool));
                RecCameraImage = info.GetValue("RecCameraImage", typeof(FxReference)) as FxReference;
            }
            AfterSerializeConstructor(info, typeof(SpvCamera));
        }

        #endregion

        /// <summary>
		/// Initializes a new SpvCAmera instance.
		/// </summary>
		public SpvCamera() : base()
		{
		}		
		
		#endregion

		#region Access methods

		#region Camera information
		/// <summary>
		/// Gets/Sets the unit belonging to the camera.
		/// </summary>
		[FxPropertyAttribute(ReferencedClass = typeof(SpvSingleUnit), NoUI=true)]
		public FxReference Unit
		{
			get
			{
				return unit;
			}
			set
			{
				// Only a real change marks the object dirty; reassigning the same value leaves the
				// dirty state untouched.
				if (unit != value)
				{
					unit = value; 
					SetDirty();
				}
			}
		}
		
		/// <summary>
		/// Gets/Sets the camera id in unit.
		/// </summary>
		[FxPropertyAttribute(NoUI=true, Sort=true)]
		public virtual int IdInUnit
		{
			get
			{
				return idInUnit;
			}
			set
			{
				if (idInUnit != value)
				{
					idInUnit = value; 
					SetDirty();
				}
			}
		}

        /// <summary>
        /// Gets/Sets if the camera is enabled.
        /// </summary>
        [FxPropertyAttribute]
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    SetDirty();
                }
            }
        }

		/// <summary>
		/// Gets/Sets the dome id.
        /// </summary>
		[FxPropertyAttribute(NoUI=true)]
		public short DomeId
		{
			get
			{
				return domeId;
			}
			set
			{
				if (domeId != value)
				{
					domeId = value; 
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Gets/Sets the image used like reference.
		/// </summary>
		[FxPropertyAttribute(NoUI=true)]
		public Image RefImage
		{
			get
			{
				return refImage;
			}
			set
			{
				// Image does not overload equality, so this is a reference comparison: a different
				// Image object with identical pixels still counts as a change.
				if (refImage != value)
				{
					refImage = value; 
					SetDirty();
					// The event follows SetDirty, so handlers see the object already marked dirty.
					if (refImageChangedEvent != null)
                    {
                        refImageChangedEvent(this, System.EventArgs.Empty);
                    }
                }
			}
		}

        public event EventHandler RefImageChanged
        {
            add
            {
                refImageChangedEvent += value;
            }
            remove
            {
                refImageChangedEvent -= value;
            }
        }

		/// <summary>
		/// Gets/Sets the sefile containing the image used like reference.
		/// </summary>
		[FxPropertyAttribute(NoDB=true, NoUI=true, Cloned=true, FileType=FxFileType.RefImage, FileExtension="jpg")]
		public FxFile RefImageFile
		{
			get
			{
				return refImageFile;
			}
			set
			{
				// Stores the file without SetDirty, so replacing the file alone does not mark the
				// camera dirty; ChangeImage is the call that does.
				if (refImageFile != value)
				{
					refImageFile = value; 
				}
			}
		}

        // Marks the object dirty without changing any field.
        public void ChangeImage()
        {
            SetDirty();
        }

		/// <summary>
		/// Gets/Sets the last refresh time.
		/// </summary>
		[FxPropertyAttribute(NoUI=true)]
		public int LastRefTime
		{
			get
			{
				return lastRefTime;
			}
			set
			{
				if (lastRefTime != value)
				{
					lastRefTime = value; 
					SetDirty();
				}
			}
		}

        /// <summary>
        /// Gets/Sets if the refference images must be removed.
        /// </summary>
		[FxPropertyAttribute(NoUI=true)]
        public bool ImagesRemoved
		{
			get
			{
				return imagesRemoved;
			}
			set
			{
				if (imagesRemoved != value)
				{
					imagesRemoved = value; 
					SetDirty();
				}
			}
		}

		// The base version writes a trace line and returns null, so callers must handle null when
		// a derived class does not override it.
		public virtual string GetDiagnosticRowHtml(string imgFolder, ref Dictionary<string, string> files)
		{
			Trace.WriteLine("GetDiagnosticRowHtml method should be called in derived classes only");
			return null;
		}

        /// <summary>
        /// Gets/Sets the SpvRecCameraImage that represent the two refference image of calibration. 
        /// </summary>
        [FxPropertyAttribute(ReferencedClass=typeof(SpvRecCameraImage), NoUI=true)]
        public FxReference RecCameraImage
        {
            get
            {
                return recCameraImage;
            }
            set
            {
                if (recCameraImage != value)
                {
                    recCameraImage = value;
                    SetDirty();
                }
            }
        }
     
        #endregion

        #endregion

        #region Methods

        #region ISpvVideoStreamGenerator Members

        // All three stream members return null at this level; callers get no stream and no async
        // handle unless a derived camera overrides them.
        public virtual ISpvVideoStream GetVideoStream()
        {
            return null;
        }

        public virtual IAsyncResult BeginGetVideoStream(AsyncCallback callback, object asyncState)
        {
            return null;
        }

        public virtual ISpvVideoStream EndGetVideoStream(IAsyncResult asyncResult)
        {
            return null;
        }

        #endregion

        #region IInfoProvider Members

        // Builds a new SpvCameraInfo around this camera on every call; nothing is cached.
        public FxObject GetInfoObject()
        {
            SpvCameraInfo info = new SpvCameraInfo(this);
            return info;
        }

        public override object GetDragObject()
        {
            return this;
        }

        // Returns an empty string for any index here; derived classes can override it.
        public virtual string GetMonitorString(int index, bool usedTochangeCamera)
        {
            return String.Empty;
        }

        #endregion

        #region ICacheDisposable Members

        public void DisposeCache()
        {
            // Guarded so a second call does nothing, which keeps an already disposed image from
            // being disposed again.
            if (!cacheDisposed)
            {
                cacheDisposed = true;
                if (refImage != null)
                {
                    refImage.Dispose();
                }
                // The field is cleared directly rather than through RefImage, so disposal neither
                // marks the object dirty nor raises RefImageChanged; afterwards RefImage returns
                // null.
                refImage = null;
            }
        }

        [FxProperty(NoUI=true, NoDB=true)]
        public bool CacheDisposed
        {
            get
            {
                return cacheDisposed;
            }
        }

        #endregion

        #region FxObject Members

        // Same lookup pattern as the other framework objects: for example "DomeId" returns the
        // short boxed as an object with find true, and any unlisted name sets find false and
        // defers to the base class.
        public override object GetPropertyValue(string property, ref bool find)
        {
            find = true;
            object objProperty = null;
            switch(property)
            {
                case "DomeId":
                    objProperty = this.DomeId;
                    break;
                case "Enabled":
                    objProperty = this.Enabled;
                    break;
                case "IdInUnit":
                    objProperty = this.IdInUnit;
                    break;
                case "Unit":
                    objProperty = this.Unit;
                    break;
                case "LastRefTime":
                    objProperty = this.LastRefTime;
                    break;
                case "RefImage":
                    objProperty = this.RefImage;
                    break;
                case "RefImageFile":
                    objProperty = this.RefImageFile;
                    break;
                case "ImagesRemoved":
                    objProperty = this.ImagesRemoved;
                    break;
                case "RecCameraImage":
                    objProperty = this.RecCameraImage;
                    break;
               default:
                    find = false;
                    break;
            }
            if (!find)
            {
                objProperty = base.GetPropertyValue(property, ref find);
            }
            return objProperty;
        }

        // Casts are unboxings, so types must match exactly: passing a boxed int such as 5 for
        // "DomeId" throws InvalidCastException even though 5 fits in a short, and null for DomeId,
        // Enabled, IdInUnit, LastRefTime or ImagesRemoved throws NullReferenceException.
        public override bool SetPropertyValue(string property, object value)
		{
			bool ret = true;
			switch(property)
			{
                case "DomeId":
                    this.DomeId = (short)value;
                    break;
                case "Enabled":
                    this.Enabled = (bool)value;
                    break;
                case "IdInUnit":
                    this.IdInUnit = (int)value;
                    break;
                case "Unit":
                    this.Unit = (FxReference)value;
                    break;
                case "LastRefTime":
                    this.LastRefTime = (int)value;
                    break;
                case "RefImage":
                    this.RefImage = (Image)value;
                    break;
                case "RefImageFile":
                    this.RefImageFile = (FxFile)value;
                    break;
                case "ImagesRemoved":
                    this.ImagesRemoved = (bool)value;
                    break;
				case "RecCameraImage":
                    this.RecCameraImage = (FxReference)value;
                    break;
                default:
                    ret = false;
                    break;
            }
            if (!ret)
            {
                ret = base.SetPropertyValue(property, value);
            }
            return ret;
        }
        #endregion
        #endregion
    }
}
